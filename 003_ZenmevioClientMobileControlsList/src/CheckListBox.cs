/*
 * Draws a scrollable list of checkable rows, each shown as a check image plus "User<Sid>" text,
 * and lets the keyboard move the selection and toggle the selected row. Rows live in
 * CheckListItems, and their Bounds rectangles are what OnPaint and OnKeyDown read. Key handling
 * moves SelectedIndex and the vertical offset iListBoxStartY, calls DrawLayout, then invalidates.
 * OnPaint renders everything into an off-screen bitmap and copies it to the screen in one call,
 * calling DrawLayout first only while bAddItem is set. When bKeyControl is set, pressing Down past
 * the last row hands focus to a tree-view control on the same top-level form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    /// <summary>
    /// Summary description for CheckListBox.
    /// </summary>
    public partial class CheckListBox : System.Windows.Forms.Control
    {
        private int iListBoxStartX = 0;
        /// <summary>
        /// Vertical scroll offset, changed by OnKeyDown one row height at a time and clamped to
        /// zero or below after each change, so the list can only be shifted upward.
        /// </summary>
        private int iListBoxStartY = 0;
        private int iListBoxWidth = 0;
        /// <summary>
        /// When this exceeds the client height, OnPaint shows the scroll bar.
        /// </summary>
        private int iListBoxHeight = 0;
        /// <summary>
        /// Row height passed through ToolsUtility.IsVGAScale; it is also the side of the square
        /// check image and the step by which OnKeyDown scrolls.
        /// </summary>
        private int iItemHeight = ToolsUtility.IsVGAScale(17);

        private Hashtable ResourcesImage = null;

        /// <summary>
        /// True until the end of the first OnPaint, so the scroll bar is sized and placed only
        /// once.
        /// </summary>
        private bool bSize = true;
        /// <summary>
        /// Swallows one press at an end of the list: the first Down on the last row (outside
        /// keyboard-control mode) or Up on the first row only clears this flag, and any press that
        /// moves resets it, so a second press is needed before the selection is clamped (Down) or
        /// wraps (Up).
        /// </summary>
        private bool bSleep = true;
        /// <summary>
        /// OnPaint calls DrawLayout only while this is true and clears it afterwards, so setting it
        /// asks the next paint to lay the rows out again.
        /// </summary>
        public bool bAddItem = true;
        /// <summary>
        /// When true, Down past the last row moves focus to a tree-view control, the end-of-list
        /// Down is not swallowed, and OnPaint draws a border showing whether this control has
        /// focus.
        /// </summary>
        public bool bKeyControl = false;
        /// <summary>
        /// Display-only scroll bar: OnPaint sets its range and value, and its ValueChanged handler
        /// does nothing.
        /// </summary>
        VScrollBar vscroll = null;
        /// <summary>
        /// Off-screen buffer the size of the client area; OnPaint draws into it and copies it out
        /// in one call.
        /// </summary>
        private Bitmap bitmap = null;

        public CheckListBox()
            : base()
        {
            CheckListItems = new CheckListItemCollection(this);
            SelectedIndex = 0;

            // The scroll bar is hidden and parked off-screen until the first OnPaint gives it
            // bounds. Step sizes of 1 make one unit equal one row, which matches the Maximum of
            // item count set in OnPaint.
            vscroll = new VScrollBar();
            vscroll.Visible = false;
            vscroll.Location = new Point(-100, -100);
            vscroll.Parent = this;
            vscroll.LargeChange = 1;
            vscroll.SmallChange = 1;
            vscroll.Minimum = 0;
            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
        }

        void vscroll_ValueChanged(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }

        public CheckListItemCollection CheckListItems;
        public int SelectedIndex;

        public event EventHandler CheckedChanged;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs only on the first paint: the scroll bar becomes an 8-pixel strip along the
            // right edge, spanning the full client height.
            if (bSize)
            {
                vscroll.Width = 8;
                vscroll.Bounds = new Rectangle(ClientRectangle.Width - vscroll.Width, 0, vscroll.Width, ClientRectangle.Height);
            }


            // Layout is refreshed here only when bAddItem was set; the key handlers call
            // DrawLayout themselves before invalidating.
            if(bAddItem)
                DrawLayout();

            // Covers a paint that happens before any resize has created the buffer.
            if (bitmap == null)
                bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

            Graphics g = Graphics.FromImage(bitmap);
            // Clearing to BackColor takes the place of the background paint that OnPaintBackground
            // skips.
            g.Clear(this.BackColor);


            SolidBrush brush = new SolidBrush(Color.Black);
            Pen border_pen = new Pen(Color.Black);
            Font font = new Font("Nina", 9f, FontStyle.Regular);

            // The scroll range is the item count and the thumb follows the selection; for example,
            // 20 rows with row 5 selected gives Maximum 20 and Value 5.
            if (iListBoxHeight > this.ClientRectangle.Height)
            {
                vscroll.Visible = true;
                vscroll.Maximum = CheckListItems.Count;
                vscroll.Value = SelectedIndex;
            }else
                vscroll.Visible = false;

            // Counts every row, drawn or not, so that it matches the position compared with
            // SelectedIndex.
            int iIndex = 0;

            foreach (CheckListItem item in CheckListItems)
            {
                // A row is drawn only if it overlaps the client area vertically. With a 100-pixel
                // client, a row at Y -20 with height 17 (bottom -3) is skipped, while one at Y 90
                // is drawn and clipped.
                if (item.Bounds.Y + item.Bounds.Height >= 0)
                {
                    if (item.Bounds.Y < this.ClientRectangle.Height)
                    {
                        // The image that matches Checked is scaled whole into an iItemHeight
                        // square at the row's left edge.
                        Image image_nocheck = ToolsUtility.GetResourceImage("nocheck");

                        Image image_check = ToolsUtility.GetResourceImage("check");

                        // The selected row gets a highlight fill with SelectedForeColor text;
                        // other rows get a SelectedForeColor fill with NormalForeColor text, since
                        // one brush is recoloured for fill and text.
                        if (iIndex == SelectedIndex)
                        {
                            brush.Color = SystemColors.Highlight;

                            g.FillRectangle(brush, item.Bounds);

                            brush.Color = ColorTable.ListControlColors.SelectedForeColor;
                            if (item.Checked == false)
                            {
                                g.DrawImage(image_nocheck, new Rectangle(item.Bounds.X, item.Bounds.Y, iItemHeight, iItemHeight), new Rectangle(0, 0, image_nocheck.Width, image_nocheck.Height), GraphicsUnit.Pixel);
                                // The text is User<Sid>, fitted to the row width by
                                // ToolsUtility.FormatString and drawn 1 pixel right of the check
                                // image and 1 pixel below the row top.
                                g.DrawString(ToolsUtility.FormatString(g, item.User + "<" + item.Sid + ">", item.Bounds.Width, font),
                                             font,
                                             brush,
                                             item.Bounds.X + iItemHeight + 1, item.Bounds.Y + 1
                                            );
                            }
                            else
                            {
                                g.DrawImage(image_check, new Rectangle(item.Bounds.X, item.Bounds.Y, iItemHeight, iItemHeight), new Rectangle(0, 0, image_check.Width, image_check.Height), GraphicsUnit.Pixel);
                                g.DrawString(ToolsUtility.FormatString(g, item.User + "<" + item.Sid + ">", item.Bounds.Width, font),
                                             font, brush,
                                             item.Bounds.X + iItemHeight + 1, item.Bounds.Y + 1);
                            }
                        }
                        else
                        {
                            brush.Color = ColorTable.ListControlColors.SelectedForeColor;
                            g.FillRectangle(brush, item.Bounds);
                            brush.Color = ColorTable.ListControlColors.NormalForeColor;

                            if (item.Checked == false)
                            {
                                g.DrawImage(image_nocheck, new Rectangle(item.Bounds.X, item.Bounds.Y, iItemHeight, iItemHeight), new Rectangle(0, 0, image_nocheck.Width, image_nocheck.Height), GraphicsUnit.Pixel);
                                g.DrawString(ToolsUtility.FormatString(g, item.User + "<" + item.Sid + ">", item.Bounds.Width, font),
                                             font,
                                             brush, item.Bounds.X + iItemHeight + 1, item.Bounds.Y + 1
                                            );

                            }
                            else
                            {
                                g.DrawImage(image_check, new Rectangle(item.Bounds.X, item.Bounds.Y, iItemHeight, iItemHeight), new Rectangle(0, 0, image_check.Width, image_check.Height), GraphicsUnit.Pixel);
                                g.DrawString(ToolsUtility.FormatString(g, item.User + "<" + item.Sid + ">", item.Bounds.Width, font), font, brush,
                                                item.Bounds.X + iItemHeight + 1, item.Bounds.Y + 1
                                            );
                            }


                        }
                        // Every drawn row gets a black outline, whether selected or not.
                        g.DrawRectangle(border_pen, item.Bounds);
                    }
                }

                iIndex++;
            }

            // The focus border is drawn only in keyboard-control mode. The -1 on width and height
            // keeps the right and bottom edges inside the bitmap.
            if (bKeyControl && this.Focused)
            {
                border_pen.Color = ColorTable.ListControlColors.ControlSelectedBorderColor;
                g.DrawRectangle(border_pen,
                    new Rectangle(
                        ClientRectangle.X,
                        ClientRectangle.Y,
                        ClientRectangle.Width - 1,
                        ClientRectangle.Height - 1
                    )
                );
            }
            else if (bKeyControl && this.Focused == false)
            {
                border_pen.Color = Color.Black;
                g.DrawRectangle(border_pen,
                    new Rectangle(
                        ClientRectangle.X,
                        ClientRectangle.Y,
                        ClientRectangle.Width - 1,
                        ClientRectangle.Height - 1
                    )
                );
            }

            e.Graphics.DrawImage(bitmap, 0, 0);

            g.Dispose();
            g = null;

            brush.Dispose();
            border_pen.Dispose();
            font.Dispose();

            brush = null;
            border_pen = null;
            font = null;

            // Both one-shot flags are cleared, so later paints neither move the scroll bar nor
            // rerun DrawLayout until bAddItem is set again.
            bSize = false;
            bAddItem = false;
        }

        /// <summary>
        /// Left empty because OnPaint clears and fills the whole client area through the bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {

            // With no rows every key is ignored, which also keeps the indexer calls below in
            // range.
            if (CheckListItems.Count > 0)
            {
                switch (e.KeyCode)
                {
                    case Keys.Down:
                        if (SelectedIndex == CheckListItems.Count - 1 && bSleep && bKeyControl == false)
                        {
                            bSleep = false;
                            return;
                        }
                        SelectedIndex++;
                        if (SelectedIndex >= CheckListItems.Count)
                        {
                            SelectedIndex = CheckListItems.Count - 1;
                            if (bKeyControl)
                            {
                                // Focuses each top-level control whose type name equals
                                // StringTable.Control.TreeViewExType and invalidates all of them.
                                // Returning here skips this control's own repaint at the end.
                                foreach (Control item in TopLevelControl.Controls)
                                {
                                    if (item.GetType().ToString() == StringTable.Control.TreeViewExType)
                                        item.Focus();

                                    item.Invalidate();
                                }
                                return;
                            }
                        }
                        // Bounds are read before DrawLayout runs. If the newly selected row's
                        // bottom lies below the client area, the list shifts up one row: with
                        // client 100 and a row at Y 95 with height 17, the bottom is 112, so the
                        // offset drops by iItemHeight.
                        if (CheckListItems[SelectedIndex].Bounds.Y + CheckListItems[SelectedIndex].Bounds.Height > ClientRectangle.Height)
                            iListBoxStartY -= iItemHeight;
                        if (SelectedIndex == 0)
                            iListBoxStartY = 0;
                        if (iListBoxStartY > 0)
                            iListBoxStartY = 0;

                        // Any press that actually moves re-arms the end-of-list swallow.
                        bSleep = true;
                        DrawLayout();
                        this.Invalidate(ClientRectangle);

                        break;
                    case Keys.Up:
                        if (SelectedIndex == 0 && bSleep)
                        {
                            bSleep = false;
                            return;
                        }

                        SelectedIndex--;
                        if (SelectedIndex < 0)
                        {
                            // Wraps to the last row. The count is positive here, so the < 0 check
                            // only guards an empty list.
                            SelectedIndex = CheckListItems.Count - 1;
                            if (SelectedIndex < 0)
                                return;
                        }

                        // A row above the top edge shifts the list down by one row height.
                        if (CheckListItems[SelectedIndex].Bounds.Y < 0)
                            iListBoxStartY += iItemHeight;
                        // After wrapping, the offset puts the last row's bottom on the client
                        // bottom. With client 100 and a row at Y 300 with height 17, the offset is
                        // 100 - 300 - 17 = -217; a positive result from a short list is clamped to
                        // 0 below.
                        if (SelectedIndex == CheckListItems.Count - 1)
                            iListBoxStartY = ClientRectangle.Height - CheckListItems[SelectedIndex].Bounds.Y - CheckListItems[SelectedIndex].Bounds.Height;
                        if (iListBoxStartY > 0)
                            iListBoxStartY = 0;

                        bSleep = true;
                        DrawLayout();

                        break;
                    case Keys.Enter:
                        // Enter toggles the selected row and raises CheckedChanged with the new
                        // bool, boxed, as the sender and null event args.
                        CheckListItems[SelectedIndex].Checked = !CheckListItems[SelectedIndex].Checked;
                        if (CheckedChanged != null) CheckedChanged(CheckListItems[SelectedIndex].Checked, null);
                        break;
                    case Keys.Right:
                        break;
                    default:
                        break;
                }
                // Every key that does not return early ends with a full repaint; Up relies on this
                // because it does not invalidate itself.
                Invalidate(ClientRectangle);
            }
        }

    }
}
