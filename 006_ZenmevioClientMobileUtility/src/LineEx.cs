using System.Windows.Forms;
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility{
    /// <summary>
    /// 自定义控件，绘制底线
    /// </summary>
    public class LineEx : Control{
        #region 字段...
        int _x;
        int _y;
        #endregion

        #region 构造函数...
        /// <summary>
        /// 构造函数
        /// </summary>
        public LineEx()
        {
        }
        #endregion

        #region 属性...
        public int LocationX
        {
            get { return _x; }
            set { _x = value; }
        }

        public int LocationY
        {
            get { return _y; }
            set { _y = value; }
        }
        #endregion

        #region 绘图...
        protected override void OnPaint(PaintEventArgs e){
            base.OnPaint(e);
            // Because the move happens during painting, changes to LocationX or LocationY take
            // effect only at the next repaint.
            this.Location = new Point(_x, _y);
            // Needs a Parent whose Width exceeds _x, or the Bitmap constructor throws; for
            // example, a parent 240 pixels wide with _x 10 gives a buffer 230 pixels wide.
            Bitmap b = new Bitmap(this.Parent.Width - _x, this.Parent.Height);
            Graphics g = Graphics.FromImage(b);
            g.Clear(this.BackColor);
            DrawLine(g);//绘制底线
            e.Graphics.DrawImage(b, 0, 0);
            b.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// 绘制底线
        /// </summary>
        /// <param name="g"></param>
        private void DrawLine(Graphics g){
            Pen pen = new Pen(SystemColors.Control);
            g.DrawLine(pen, 0, 40, this.Parent.Width, 40);
            pen.Dispose();
        }
        #endregion

    }
}
