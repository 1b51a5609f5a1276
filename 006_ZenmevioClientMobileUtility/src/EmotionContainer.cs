/*
 * Custom control that lays out every entry of ToolsUtility.alEmotion as a grid of square image
 * cells inside its owner SelectExpressionFrm and moves a selection frame with the arrow keys or a
 * tap. Init must run before the first paint or any input, because it creates the scroll bar, the
 * expression table and the key list. The selection is kept in SelectXY as (column, row), and
 * iStartY shifts the drawn grid upward when the grid is taller than the control. Each paint
 * publishes the selected text to SelectedEmotion and to the owner's status label. Enter or a tap
 * closes the owner with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// 添加表情列表控件
    /// </summary>
    public class EmotionContainer : Control
    {
        private int iImageWidth;
        private int iRectWidth;// 行列数，以及边距，滚动条宽度
        private int iImageSpace;
        public int StatusBarHeight = 0;
        public Point SelectXY = new Point(0, 0);//选择框位置


        /// <summary>
        /// X holds how many items sit on the last row, which is one past its last column, and Y
        /// holds the last row's index; a full last row gives X equal to iColsCount.
        /// </summary>
        public Point MaxXY = new Point(0, 0);//最后一个单元格的位置

        private int iRowsCount;
        private int iColsCount;//文字列数
        private int iCount;//表情总数

        private bool bSize;

        private SelectExpressionFrm OwnerForm;

        /// <summary>
        /// Expression text per cell, indexed [row, column]; unused trailing cells of the last row
        /// stay null.
        /// </summary>
        private string[,] sExpression;

        private VScrollBar vscroll; // 垂直滚动条

        /// <summary>
        /// Vertical drawing offset of the grid: 0 or negative, counting the pixels of grid scrolled
        /// above the top edge.
        /// </summary>
        private int iStartY;
        /// <summary>
        /// Top of the selected row as tracked by key moves, compared with the control height to
        /// decide when Down must scroll.
        /// </summary>
        private int iCurrentY;

        private ArrayList imagekeys;//当前控件中显示的所有表情的key值
        /// <summary>
        /// Cell rectangles from the last paint, which OnMouseDown hit-tests, so taps only register
        /// after a paint.
        /// </summary>
        private ArrayList imagerect;
        public string SelectedEmotion;

        /// <summary>
        /// 按窗体大小排列 ToolsUtility.alEmotion 中的全部表情
        /// </summary>
        public void Init(int iStatusBarHeight, SelectExpressionFrm ownerForm)
        {
            StatusBarHeight = iStatusBarHeight;
            OwnerForm = ownerForm;
            iImageWidth = fg.helper.Scale(18);
            iImageSpace = fg.helper.Scale(3);
            // Cell side is the image plus a margin on each side.
            iRectWidth = iImageWidth + 2 * iImageSpace;
            this.Location = new Point(0, 0);
            this.Size = new Size(ownerForm.ClientRectangle.Width, ownerForm.ClientRectangle.Height - StatusBarHeight);

            vscroll = new VScrollBar();
            vscroll.Parent = this;
            vscroll.Bounds = new Rectangle(this.Width - vscroll.Width, 0, vscroll.Width, this.Height);
            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

            iCount = ToolsUtility.alEmotion == null ? 0 : ToolsUtility.alEmotion.Count;
            // Space for the scroll bar is kept free, and at least one column is used. With
            // iRectWidth 24 and 200 free pixels there are 8 columns, and 25 emoticons give
            // (25+7)/8 = 4 rows and MaxXY = (25-3*8, 3) = (1, 3).
            iColsCount = Math.Max(1, (this.Width - vscroll.Width) / iRectWidth);
            iRowsCount = (iCount + iColsCount - 1) / iColsCount;
            MaxXY = new Point(iCount - (iRowsCount - 1) * iColsCount, iRowsCount - 1);
            vscroll.Minimum = 0;
            // Maximum is the part of the grid height that does not fit, or 0 when all of it fits.
            vscroll.Maximum = Math.Max(0, iRowsCount * iRectWidth - this.Height);

            sExpression = new string[iRowsCount, iColsCount];
            imagekeys = new ArrayList(iCount);
            imagerect = new ArrayList(iCount);
            for (int i = 0; i < iCount; i++)
            {
                // 每个表情取第一种写法; 图片键为其在 alEmotion 中从 1 开始的两位序号
                sExpression[i / iColsCount, i % iColsCount] = ToolsUtility.alEmotion[i].ToString().Split('\0')[0];
                imagekeys.Add((i + 1).ToString("00"));
            }
            iStartY = 0;
            iCurrentY = 0;
            SelectXY = new Point(0, 0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            // Rebuilt on every paint in alEmotion order, keeping index i in step with imagekeys
            // and sExpression.
            imagerect.Clear();
            for (int i = 0; i < iCount; i++)
            {
                Rectangle r = new Rectangle((i % iColsCount) * iRectWidth, iStartY + (i / iColsCount) * iRectWidth, iRectWidth, iRectWidth);
                imagerect.Add(r);
                Image img = ToolsUtility.GetResourceImage(imagekeys[i].ToString());
                // Each image is scaled into its cell, inset by iImageSpace; a missing resource
                // leaves the cell blank.
                if (img != null)
                    g.DrawImage(img, new Rectangle(r.X + iImageSpace, r.Y + iImageSpace, iImageWidth, iImageWidth), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
            }
            // The frame is drawn only when the selected cell holds an expression. Painting is also
            // where SelectedEmotion and the owner's status text are updated, so the key handlers
            // only invalidate. With no emoticons there are zero rows and nothing is selected.
            if (SelectXY.Y < iRowsCount && SelectXY.X < iColsCount && sExpression[SelectXY.Y, SelectXY.X] != null)
            {
                using (Pen pen = new Pen(Color.Blue))
                    g.DrawRectangle(pen, SelectXY.X * iRectWidth, iStartY + SelectXY.Y * iRectWidth, iRectWidth - 1, iRectWidth - 1);
                SelectedEmotion = sExpression[SelectXY.Y, SelectXY.X];
                OwnerForm.lblStatus.Text = SelectedEmotion;
            }
        }

        #region 滚动条事件

        /// <summary>
        /// Scroll bar changes are not read; the drawn offset comes only from iStartY.
        /// </summary>
        private void vscroll_ValueChanged(object sender, EventArgs e)
        {
        }
        #endregion
        public void Dispose()
        {
            this.Dispose(true);

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Left empty because OnPaint clears the whole surface to white itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        #region 键盘，鼠标事件

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left://向左键
                    // Left wraps within the row: to the last column on full rows, or to the last
                    // filled cell (MaxXY.X - 1) on the last row.
                    SelectXY.X -= 1;
                    if (SelectXY.Y < MaxXY.Y)//不是最后一行
                    {
                        if (SelectXY.X < 0)
                            SelectXY.X = iColsCount - 1;
                    }
                    else//是最后一行
                    {
                        if (SelectXY.X < 0)
                            SelectXY.X = MaxXY.X - 1;
                    }
                    break;
                case Keys.Right://向右键
                    // Right wraps to column 0 after the last column, or after the last filled cell
                    // on the last row; with MaxXY = (1, 3), Right on row 3 stays at column 0.
                    SelectXY.X += 1;
                    if (SelectXY.Y < MaxXY.Y)//不是最后一行
                    {
                        if (SelectXY.X >= iColsCount)
                            SelectXY.X = 0;
                    }
                    else//是最后一行
                    {
                        if (SelectXY.X >= MaxXY.X)
                            SelectXY.X = 0;
                    }
                    break;
                case Keys.Up://向上键
                    SelectXY.Y -= 1;
                    iCurrentY -= iRectWidth;
                    // Moving above row 0 wraps to the bottom: to the last row if this column
                    // exists there, otherwise to the row before it. That row is aligned with the
                    // control's bottom edge and the scroll bar is set to its end.
                    if (SelectXY.Y < 0)
                    {

                        if (SelectXY.X < MaxXY.X)//不是最后一列
                        {
                            SelectXY.Y = iRowsCount - 1;
                            iCurrentY = this.ClientRectangle.Height - iRectWidth;
                            // With height 100, iRectWidth 24 and 10 rows, iStartY = 100 - 240 =
                            // -140, which puts the last row at 76 to 100.
                            iStartY = this.ClientRectangle.Height - iRowsCount * iRectWidth;
                        }
                        else
                        {
                            SelectXY.Y = iRowsCount - 2;
                            iCurrentY = this.ClientRectangle.Height - iRectWidth;
                            iStartY = this.ClientRectangle.Height - (iRowsCount - 1) * iRectWidth;
                        }
                        vscroll.Value = vscroll.Maximum;
                    }
                    else if (SelectXY.Y == 0)
                        vscroll.Value = vscroll.Minimum;
                    // A grid shorter than the control would get a positive offset, so the offset
                    // is pinned to the top.
                    if (iStartY > 0)
                        iStartY = 0;
                    // A row above the view scrolls it back so that the row sits at the top.
                    if (iStartY + SelectXY.Y * iRectWidth < 0)
                        iStartY = -SelectXY.Y * iRectWidth;
                    break;
                case Keys.Down://向下键
                    SelectXY.Y += 1;
                    iCurrentY += iRectWidth;
                    // A column that exists on the last row wraps after the last row; any other
                    // column wraps when it would land on the last row, where that cell is empty.
                    if (SelectXY.X < MaxXY.X)
                    {
                        if (SelectXY.Y > iRowsCount - 1)
                        {
                            SelectXY.Y = 0;
                            iStartY = 0;
                            iCurrentY = 0;
                            vscroll.Value = vscroll.Minimum;
                        }
                        // Once the selected row would extend past the bottom edge, the grid shifts
                        // up by one row. iCurrentY is not reduced, so each later Down shifts again
                        // until the wrap resets it.
                        if (iCurrentY + iRectWidth > this.ClientRectangle.Height)
                        {
                            iStartY -= iRectWidth;
                            vscroll.Value = vscroll.Maximum;
                        }
                    }
                    else
                    {
                        if (SelectXY.Y >= iRowsCount - 1)
                        {
                            SelectXY.Y = 0;
                            iStartY = 0;
                            iCurrentY = 0;
                            vscroll.Value = vscroll.Minimum;
                        }
                        if (iCurrentY + iRectWidth > this.ClientRectangle.Height)
                        {
                            iStartY -= iRectWidth;
                            vscroll.Value = vscroll.Maximum;
                        }
                    }

                    if (iStartY > 0)
                        iStartY = 0;
                    break;
                case Keys.Enter://回车键
                    // The owner closes with the SelectedEmotion published by the last paint.
                    this.OwnerForm.DialogResult = DialogResult.OK;
                    break;
            }
            this.Invalidate();
        }
        //事件
        protected override void OnMouseDown(MouseEventArgs e)
        {
            foreach (Rectangle r in imagerect)
            {
                if (r.Contains(e.X, e.Y))
                {
                    SelectXY.X = e.X / iRectWidth;
                    // The scroll offset is removed from the row: with iStartY -48 and a cell of
                    // 24, a tap at y 10 gives (10+48)/24 = row 2.
                    SelectXY.Y = (e.Y - iStartY) / iRectWidth;
                    // Refresh paints at once, so SelectedEmotion and the status label hold the
                    // tapped expression before the owner's dialog result is set.
                    this.Refresh();
                    this.OwnerForm.DialogResult = DialogResult.OK;
                    break;
                }
            }
        }
        #endregion
    }
}
