using System;
using System.Drawing;

namespace fg
{
    /// <summary>
    /// Immutable rectangle for layout: every method returns a new rectangle and leaves this one as
    /// it is. Widths and heights never go below 0.
    /// </summary>
    public struct MyRect
    {
        private readonly int m_nLeft;
        private readonly int m_nTop;
        private readonly int m_nWidth;
        private readonly int m_nHeight;

        public static readonly MyRect Empty = new MyRect(0, 0, 0, 0);

        public MyRect(Rectangle rc)
            : this(rc.X, rc.Y, rc.Width, rc.Height)
        {
        }

        private MyRect(int left, int top, int width, int height)
        {
            m_nLeft = left;
            m_nTop = top;
            m_nWidth = Math.Max(0, width);
            m_nHeight = Math.Max(0, height);
        }

        public static MyRect FromXYXY(int left, int top, int right, int bottom)
        {
            return new MyRect(left, top, right - left, bottom - top);
        }

        public static MyRect FromCenterWH(Point center, int width, int height)
        {
            return new MyRect(center.X - width / 2, center.Y - height / 2, width, height);
        }

        public static implicit operator Rectangle(MyRect rc)
        {
            return new Rectangle(rc.m_nLeft, rc.m_nTop, rc.m_nWidth, rc.m_nHeight);
        }

        public int Left
        {
            get { return m_nLeft; }
        }

        public int Top
        {
            get { return m_nTop; }
        }

        public int Width
        {
            get { return m_nWidth; }
        }

        public int Height
        {
            get { return m_nHeight; }
        }

        public Point Center
        {
            get { return new Point(m_nLeft + m_nWidth / 2, m_nTop + m_nHeight / 2); }
        }

        /// <summary>
        /// The strip of the given width along the left edge.
        /// </summary>
        public MyRect LeftRect(int width)
        {
            return new MyRect(m_nLeft, m_nTop, Math.Min(width, m_nWidth), m_nHeight);
        }

        /// <summary>
        /// The strip of the given width along the right edge.
        /// </summary>
        public MyRect RightRect(int width)
        {
            width = Math.Min(width, m_nWidth);
            return new MyRect(m_nLeft + m_nWidth - width, m_nTop, width, m_nHeight);
        }

        /// <summary>
        /// The strip of the given height along the top edge.
        /// </summary>
        public MyRect TopRect(int height)
        {
            return new MyRect(m_nLeft, m_nTop, m_nWidth, Math.Min(height, m_nHeight));
        }

        /// <summary>
        /// The strip of the given height along the bottom edge.
        /// </summary>
        public MyRect BottomRect(int height)
        {
            height = Math.Min(height, m_nHeight);
            return new MyRect(m_nLeft, m_nTop + m_nHeight - height, m_nWidth, height);
        }

        public MyRect ShrinkLeft(int n)
        {
            return new MyRect(m_nLeft + n, m_nTop, m_nWidth - n, m_nHeight);
        }

        public MyRect ShrinkTop(int n)
        {
            return new MyRect(m_nLeft, m_nTop + n, m_nWidth, m_nHeight - n);
        }

        public MyRect ShrinkRight(int n)
        {
            return new MyRect(m_nLeft, m_nTop, m_nWidth - n, m_nHeight);
        }

        /// <summary>
        /// Takes n off the left and n off the right, so the width drops by 2 * n.
        /// </summary>
        public MyRect ShrinkH(int n)
        {
            return new MyRect(m_nLeft + n, m_nTop, m_nWidth - 2 * n, m_nHeight);
        }

        /// <summary>
        /// Moves the top-left corner by (dx, dy) and keeps the bottom-right corner; negative values
        /// grow the rectangle up and to the left.
        /// </summary>
        public MyRect ShrinkTopLeft(int dx, int dy)
        {
            return new MyRect(m_nLeft + dx, m_nTop + dy, m_nWidth - dx, m_nHeight - dy);
        }

        public MyRect MoveUp(int n)
        {
            return new MyRect(m_nLeft, m_nTop - n, m_nWidth, m_nHeight);
        }

        public MyRect MoveDown(int n)
        {
            return new MyRect(m_nLeft, m_nTop + n, m_nWidth, m_nHeight);
        }

        /// <summary>
        /// Splits side by side: left gets the given width, right gets the rest. This rectangle may
        /// itself be passed as left or right.
        /// </summary>
        public void SplitH(int leftWidth, ref MyRect left, ref MyRect right)
        {
            MyRect rc = this;
            left = rc.LeftRect(leftWidth);
            right = rc.ShrinkLeft(Math.Min(leftWidth, rc.m_nWidth));
        }

        /// <summary>
        /// Splits into an upper and a lower half; an odd pixel goes to the lower half. This
        /// rectangle may itself be passed as top or bottom.
        /// </summary>
        public void SplitV(ref MyRect top, ref MyRect bottom)
        {
            MyRect rc = this;
            top = rc.TopRect(rc.m_nHeight / 2);
            bottom = rc.ShrinkTop(rc.m_nHeight / 2);
        }

        /// <summary>
        /// True when rc shares at least one row with this rectangle; left and right are ignored.
        /// </summary>
        public bool IsInterSectV(Rectangle rc)
        {
            return rc.Top < m_nTop + m_nHeight && rc.Bottom > m_nTop;
        }
    }
}
