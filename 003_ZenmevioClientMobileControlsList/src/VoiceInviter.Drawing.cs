/*
 * Lays out and paints the rows of VoiceInviter. DrawLayout gives each list item its row bounds and
 * three option rectangles. OnPaint reruns DrawLayout only while bAddItem is set, draws the visible
 * rows into an off-screen bitmap and then copies that bitmap to the screen. Both bSize and
 * bAddItem are cleared at the end of every paint, so a change to the size or the items must set
 * them again before the next paint for it to take effect.
 */
using System.Drawing;
using System.Windows.Forms;

using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public partial class VoiceInviter
    {
        /// <summary>
        /// Each row is split into four lines: the invitee, then the tap areas of options 1 to 3.
        /// Rows start at the scroll offset iListBoxStartY.
        /// </summary>
        private void DrawLayout()
        {
            iListBoxHeight = ListItems.Count * iItemHeight;
            iListBoxWidth = ClientRectangle.Width - 1;
            // Rows lose the scrollbar width only when all rows together overflow the control; for
            // example, 5 items of 40 pixels in a 180-pixel control (200 > 180).
            if (iListBoxHeight > ClientRectangle.Height)
                iListBoxWidth -= vscroll.Width;

            // Integer division: a 60-pixel row gives 15-pixel lines, and a 62-pixel row also gives
            // 15 with 2 spare pixels at the bottom.
            int iLineHeight = iItemHeight / 4;
            int iIndex = 0;
            foreach (ListItem item in ListItems)
            {
                item.Bounds = new Rectangle(iListBoxStartX, iListBoxStartY + iIndex * iItemHeight, iListBoxWidth, iItemHeight);
                item.Rect1 = new Rectangle(item.Bounds.X, item.Bounds.Y + iLineHeight, iListBoxWidth, iLineHeight);
                item.Rect2 = new Rectangle(item.Bounds.X, item.Bounds.Y + 2 * iLineHeight, iListBoxWidth, iLineHeight);
                item.Rect3 = new Rectangle(item.Bounds.X, item.Bounds.Y + 3 * iLineHeight, iListBoxWidth, iLineHeight);
                iIndex++;
            }
        }

        /// <summary>
        /// Drawn like CheckListBox: the selected row highlighted, each option shown with the check
        /// image when it is the row's SelectedOptionIndex.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (bSize)
            {
                // Places the 8-pixel scrollbar flush against the right edge at full height.
                vscroll.Width = 8;
                vscroll.Bounds = new Rectangle(ClientRectangle.Width - vscroll.Width, 0, vscroll.Width, ClientRectangle.Height);
            }

            if (bAddItem)
                DrawLayout();

            if (bitmap == null)
                bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(this.BackColor);

            SolidBrush brush = new SolidBrush(Color.Black);
            Pen border_pen = new Pen(Color.Black);

            if (iListBoxHeight > this.ClientRectangle.Height)
            {
                vscroll.Visible = true;
                // Maximum counts items rather than pixels, so the thumb follows the selected
                // index.
                vscroll.Maximum = ListItems.Count;
                vscroll.Value = SelectedIndex;
            }
            else
                vscroll.Visible = false;

            Image image_nocheck = ToolsUtility.GetResourceImage("nocheck");
            Image image_check = ToolsUtility.GetResourceImage("check");
            int iLineHeight = iItemHeight / 4;

            int iIndex = 0;
            foreach (ListItem item in ListItems)
            {
                // Skips rows lying wholly above or below the view; a row whose bottom is exactly 0
                // still passes.
                if (item.Bounds.Y + item.Bounds.Height >= 0 && item.Bounds.Y < this.ClientRectangle.Height)
                {
                    if (iIndex == SelectedIndex)
                    {
                        brush.Color = SystemColors.Highlight;
                        g.FillRectangle(brush, item.Bounds);
                        brush.Color = ColorTable.ListControlColors.SelectedForeColor;
                    }
                    else
                        brush.Color = ColorTable.ListControlColors.NormalForeColor;

                    g.DrawString(ToolsUtility.FormatString(g, item.User + "<" + item.Sid + ">", item.Bounds.Width, font),
                                 font, brush, item.Bounds.X + 1, item.Bounds.Y + 1);

                    Rectangle[] options = new Rectangle[] { item.Rect1, item.Rect2, item.Rect3 };
                    for (int i = 0; i < options.Length; i++)
                    {
                        // SelectedOptionIndex is 1-based, so 0 or any value outside 1 to 3 leaves
                        // all three options unchecked.
                        Image image = item.SelectedOptionIndex == i + 1 ? image_check : image_nocheck;
                        // The image is scaled into a square one line high, indented one line from
                        // the left; the option number follows after another line.
                        g.DrawImage(image, new Rectangle(options[i].X + iLineHeight, options[i].Y, iLineHeight, iLineHeight), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                        g.DrawString((i + 1).ToString(), font, brush, options[i].X + 2 * iLineHeight + 1, options[i].Y + 1);
                    }
                    g.DrawRectangle(border_pen, item.Bounds);
                }
                iIndex++;
            }

            // Only the finished bitmap reaches the screen, so a paint never shows partial drawing.
            e.Graphics.DrawImage(bitmap, 0, 0);

            g.Dispose();
            brush.Dispose();
            border_pen.Dispose();

            bSize = false;
            bAddItem = false;
        }
    }
}
