/*
 * Keyboard- and touch-driven list of invitee rows in which each row carries an option index from 0
 * to 3. Rows live in ListItems; OnKeyDown and OnMouseDown change SelectedIndex, the row's
 * SelectedOptionIndex and the vertical offset iListBoxStartY, then call DrawLayout and invalidate.
 * Up and Down first step through a row's options, and only once those run out do they move to the
 * neighbouring row, wrapping at both ends. The font is created once in the constructor and
 * disposed together with the buffer bitmap in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zenmevio.Client.Mobile.Utility;
namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public partial class VoiceInviter : System.Windows.Forms.Control
    {
        private int iListBoxStartX = 0;
        /// <summary>
        /// Vertical scroll offset, moved one row height per step and clamped to zero or below.
        /// </summary>
        private int iListBoxStartY = 0;
        private int iListBoxWidth = 0;
        private int iListBoxHeight = 0;

        private Font font;
        /// <summary>
        /// Row height after ToolsUtility.IsVGAScale; it is also the scroll step.
        /// </summary>
        private int iItemHeight = ToolsUtility.IsVGAScale(85);
        /// <summary>
        /// Highest option that Down steps to within a row before moving to the next row.
        /// </summary>
        private int iOptionCount = 2;

        private bool bSize = true;
        private bool bSleep = true;
        public bool bAddItem = true;

        private Bitmap bitmap = null;

        public VoiceInviter()
            : base()
        {
            ListItems = new ListItemCollection(this);
            SelectedIndex = 0;


            vscroll = new VScrollBar();
            vscroll.Visible = false;
            vscroll.Location = new Point(-100, -100);
            vscroll.Parent = this;
            vscroll.LargeChange = 1;
            vscroll.SmallChange = 1;
            vscroll.Minimum = 0;
            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

            font = new Font("Nina", 9f, FontStyle.Regular);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (font != null)
            {
                font.Dispose();
                font = null;
            }

            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }

        void vscroll_ValueChanged(object sender, EventArgs e)
        {
        }
        VScrollBar vscroll = null;
        public ListItemCollection ListItems;
        public int SelectedIndex;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The buffer is recreated at the new client size.
            bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {

            if (ListItems.Count > 0)
            {
                switch (e.KeyCode)
                {
                    case Keys.Down:
                        // Down raises the option first (0 to 1 to 2), and the next press moves to
                        // the next row. A row already at 3, set by key or tap, moves at once.
                        if (ListItems[SelectedIndex].SelectedOptionIndex < iOptionCount)
                        {
                            ListItems[SelectedIndex].SelectedOptionIndex += 1;
                            Invalidate(ClientRectangle);
                            return;
                        }

                        SelectedIndex++;
                        // Past the last row the selection wraps to the first, and the offset is
                        // reset to 0 below.
                        if (SelectedIndex >= ListItems.Count)
                            SelectedIndex = 0;

                        // A row whose bottom is below the client area shifts the list up one row
                        // height, and the offset never rises above 0.
                        if (ListItems[SelectedIndex].Bounds.Y + ListItems[SelectedIndex].Bounds.Height > ClientRectangle.Height)
                            iListBoxStartY -= iItemHeight;
                        if (SelectedIndex == 0)
                            iListBoxStartY = 0;
                        if (iListBoxStartY > 0)
                            iListBoxStartY = 0;
                        DrawLayout();
                        this.Invalidate(ClientRectangle);
                        break;
                    case Keys.Up:
                        // Up lowers the option while it is above 1 (3 to 2 to 1); at 1 or 0 the
                        // selection moves to the previous row.
                        if (ListItems[SelectedIndex].SelectedOptionIndex > 1)
                        {
                            ListItems[SelectedIndex].SelectedOptionIndex -= 1;
                            Invalidate(ClientRectangle);
                            return;
                        }

                        SelectedIndex--;
                        if (SelectedIndex < 0)
                        {
                            SelectedIndex = ListItems.Count - 1;
                            if (SelectedIndex < 0)
                                return;
                        }

                        if (ListItems[SelectedIndex].Bounds.Y < 0)
                            iListBoxStartY += iItemHeight;
                        // After wrapping to the last row, the offset aligns its bottom with the
                        // client bottom. With client 200 and a row at Y 500 with height 85, the
                        // offset is 200 - 500 - 85 = -385.
                        if (SelectedIndex == ListItems.Count - 1)
                            iListBoxStartY = ClientRectangle.Height - ListItems[SelectedIndex].Bounds.Y - ListItems[SelectedIndex].Bounds.Height;
                        if (iListBoxStartY > 0)
                            iListBoxStartY = 0;

                        DrawLayout();
                        this.Invalidate(ClientRectangle);
                        break;
                    // These keys change nothing and only fall through to the repaint below.
                    case Keys.Enter:
                    case Keys.F20:
                    case Keys.F21:
                    case Keys.F22:
                    case Keys.F23:
                    case Keys.F24:
                        break;
                    case Keys.D1:
                        // D1 first clears option 1 from every row, so after this press only the
                        // selected row holds it; D2 and D3 set their option without touching other
                        // rows.
                        foreach (ListItem item in ListItems)
                            if (item.SelectedOptionIndex == 1)
                                item.SelectedOptionIndex = 0;

                        ListItems[SelectedIndex].SelectedOptionIndex = 1;
                        break;
                    case Keys.D2:
                        ListItems[SelectedIndex].SelectedOptionIndex = 2;
                        break;
                    case Keys.D3:
                        ListItems[SelectedIndex].SelectedOptionIndex = 3;
                        break;
                    default:
                        // Any other key resets the selected row to option 0.
                        ListItems[SelectedIndex].SelectedOptionIndex = 0;
                        break;
                }
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// A tap selects the first row whose Bounds contain the point and picks option 1 inside
        /// Rect1, 2 inside Rect2, and 3 anywhere else in the row. Taps outside every row do
        /// nothing.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int iIndex = 0;
            foreach (ListItem item in ListItems)
            {
                if (item.Bounds.Contains(e.X, e.Y))
                {
                    SelectedIndex = iIndex;
                    if (item.Rect1.Contains(e.X, e.Y))
                        item.SelectedOptionIndex = 1;
                    else if (item.Rect2.Contains(e.X, e.Y))
                        item.SelectedOptionIndex = 2;
                    else
                        item.SelectedOptionIndex = 3;

                    DrawLayout();
                    Invalidate();
                    return;
                }
                iIndex++;
            }
        }
    }
}
