/*
 * Fixed colour settings for the client's controls, grouped into nested classes by control area:
 * tab control, tab page, tree view, output panel, task tip and list control. Every member is a
 * public static field with an initialiser, so it is set when its class is first used. Because the
 * fields are not readonly, assigning one at run time changes the colour for every later reader.
 * The values come from explicit RGB triples, named Color constants or SystemColors entries.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
    public class ColorTable
    {
        /// <summary>
        /// Colours for the tab strip: the vertical line, the arrows, and the line that marks
        /// whether a tab has new messages.
        /// </summary>
        public class TabControlColors
        {
            public static Color TabControlVlineBackColor = Color.FromArgb(61, 144, 197);
            public static Color TabControlVlineForeColor = Color.White;
            public static Color TabControlArrowLineColor = Color.FromArgb(120, 120, 120);

            /// <summary>
            /// The new-message and no-new-message line colours are a pair, and the drawing code
            /// picks one of them by message state.
            /// </summary>
            public static Color TabControlHaveNewMessageLineColor = Color.FromArgb(247, 188, 91);
            public static Color TabControlHaveNoNewMessageLineColor = Color.FromArgb(180, 180, 180);

            public static Color TabControlNewMessageForeColor = Color.White;
        }



        /// <summary>
        /// Colours for the SMS status text on a tab page and for the line beneath it.
        /// </summary>
        public class TabPageColors
        {
            public static Color SmsStatusForeColor = Color.Blue;
            public static Color SmsStatusLineColor = Color.LightBlue;
        }

        /// <summary>
        /// Tree view colours, including the tip box and text drawn over the tree.
        /// </summary>
        public class TreeViewColors
        {
            /// <summary>
            /// Same RGB as OutputPanelColors.SelectedBackColor, but the two are separate fields, so
            /// changing one leaves the other as it is.
            /// </summary>
            public static Color SelectedBackColor = Color.FromArgb(182, 232, 253);
            /// <summary>
            /// The filter text is grey on white, unlike the black tree text.
            /// </summary>
            public static Color FilterTextForeColor = Color.Gray;
            public static Color FilterTextBackColor = Color.White;
            public static Color NoExistContactForwColor = Color.Black;

            /// <summary>
            /// 提示背景色
            /// </summary>
            public static Color TipBackColor = Color.FromArgb(241, 245, 150);

            /// <summary>
            /// 提示框色
            /// </summary>
            public static Color TipRectColor = Color.LightGray;

            /// <summary>
            /// 提示文本色
            /// </summary>
            public static Color TipForeColor = SystemColors.ControlText;

            /// <summary>
            /// 矩形背景色
            /// </summary>
            public static Color TreeviewRectColor = Color.Black;

            /// <summary>
            /// 树控件基本字处
            /// </summary>
            public static Color TreeviewForeColor = Color.Black;

            /// <summary>
            /// 选择树控件基本字体色
            /// </summary>
            public static Color TreeviewSelectedForeColor = Color.Black;

            /// <summary>
            /// 树控件状态字体颜色
            /// </summary>
            public static Color TreeviewPresenceForeColor = Color.Gray;
        }

        /// <summary>
        /// Colours for the message output panel: selection, system versus normal messages, links,
        /// user tips and button outlines.
        /// </summary>
        public class OutputPanelColors
        {
            public static Color SelectedBackColor = Color.FromArgb(182, 232, 253);
            /// <summary>
            /// A dark red that sets system messages apart from the black NormalMessageForeColor.
            /// </summary>
            public static Color SystemMessageForeColor = Color.FromArgb(181, 0, 0);
            public static Color NormalMessageForeColor = Color.Black;
            public static Color LinkButtonForeColor = Color.Blue;
            public static Color UserTipForeColor = Color.FromArgb(64, 128, 128);
            public static Color ButtonRectColor = Color.Gray;
        }

        /// <summary>
        /// Blue text on a light-blue line for task tips, the same pairing as TabPageColors.
        /// </summary>
        public class TaskTipColors
        {
            public static Color ForeColor = Color.Blue;
            public static Color LineColor = Color.LightBlue;
        }

        /// <summary>
        /// List control colours. Most come from SystemColors, so list controls follow the system
        /// palette. SecondForeColor uses the same HighlightText as SelectedForeColor, and only
        /// ControlSelectedBorderColor is a fixed named colour.
        /// </summary>
        public class ListControlColors
        {
            /// <summary>
            /// 矩阵边框颜色
            /// </summary>
            public static Color RectBorderColor = SystemColors.GrayText;

            /// <summary>
            /// 选择点背景颜色
            /// </summary>
            public static Color SelectedBackColor = SystemColors.Highlight;

            /// <summary>
            /// 选择点上前景颜色
            /// </summary>
            public static Color SelectedForeColor = SystemColors.HighlightText;

            /// <summary>
            /// 普通字体前景色
            /// </summary>
            public static Color NormalForeColor = SystemColors.ControlText;

            /// <summary>
            /// 第二层字体颜色
            /// </summary>
            public static Color SecondForeColor = SystemColors.HighlightText;

            /// <summary>
            /// 上下文菜单字体色
            /// </summary>
            public static Color MenuTextForeColor = SystemColors.MenuText;

            /// <summary>
            /// 边框颜色
            /// </summary>
            public static Color BorderColor = SystemColors.ActiveBorder;

            /// <summary>
            /// 控件获得焦点边框颜色
            /// </summary>
            public static Color ControlSelectedBorderColor = Color.Red;
        }
    }
}
