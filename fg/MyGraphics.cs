using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace fg
{
    /// <summary>
    /// Drawing helper over a System.Drawing.Graphics it does not own: text is drawn with Font and
    /// Brush, images are placed, stretched and clipped inside layout rectangles.
    /// </summary>
    public class MyGraphics : IDisposable
    {
        /// <summary>
        /// When true, controls paint straight to the screen instead of through an off-screen bitmap.
        /// </summary>
        public static bool IsDebug = false;

        private const string Ellipsis = "...";

        private readonly Graphics m_G;
        private readonly SolidBrush m_SolidBrush;
        private readonly Font m_DefaultFont;
        private Brush m_Brush;
        private Font m_Font;

        private MyGraphics(Graphics g)
        {
            m_G = g;
            m_SolidBrush = new SolidBrush(Color.Black);
            m_DefaultFont = new Font(FontFamily.GenericSansSerif, helper.Scale(12), FontStyle.Regular, GraphicsUnit.Pixel);
            m_Brush = m_SolidBrush;
            m_Font = m_DefaultFont;
        }

        /// <summary>
        /// Wraps g; Dispose releases only what MyGraphics made, never g itself.
        /// </summary>
        public static MyGraphics Attach(Graphics g)
        {
            return new MyGraphics(g);
        }

        public void Dispose()
        {
            m_SolidBrush.Dispose();
            m_DefaultFont.Dispose();
        }

        public Graphics G
        {
            get { return m_G; }
        }

        /// <summary>
        /// The brush MyGraphics owns; it is the text brush until Brush is set to another one.
        /// </summary>
        public SolidBrush SolidBrush
        {
            get { return m_SolidBrush; }
        }

        /// <summary>
        /// Brush for text drawn without an explicit colour.
        /// </summary>
        public Brush Brush
        {
            get { return m_Brush; }
            set { m_Brush = value; }
        }

        public Font Font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public void Clear(Color color)
        {
            m_G.Clear(color);
        }

        public void FillRect(Rectangle rc, Color color)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                m_G.FillRectangle(brush, rc);
            }
        }

        #region Text

        /// <summary>
        /// One line from the top-left of rc, neither wrapped nor cut.
        /// </summary>
        public void DrawString(string s, Rectangle rc)
        {
            DrawString(s, rc, AlignH.Left);
        }

        /// <summary>
        /// One line at the top of rc, placed across rc by align; it may run outside rc.
        /// </summary>
        public void DrawString(string s, Rectangle rc, AlignH align)
        {
            if (String.IsNullOrEmpty(s))
                return;

            int width = MeasureWidth(s);
            m_G.DrawString(s, m_Font, m_Brush, AlignX(rc, width, align), rc.Top);
        }

        /// <summary>
        /// Wraps s at word breaks to the width of rc; each line is placed by align and lines that
        /// do not fit the height of rc are cut.
        /// </summary>
        public void DrawMultiLineString(string s, Rectangle rc, AlignH align)
        {
            if (String.IsNullOrEmpty(s))
                return;

            using (StringFormat format = new StringFormat())
            {
                if (align == AlignH.Center)
                    format.Alignment = StringAlignment.Center;
                else if (align == AlignH.Right)
                    format.Alignment = StringAlignment.Far;
                else
                    format.Alignment = StringAlignment.Near;
                m_G.DrawString(s, m_Font, m_Brush, rc, format);
            }
        }

        /// <summary>
        /// One line from the top-left of rc; text wider than rc ends in "...".
        /// Example: "Zhang San Feng" in a narrow rectangle draws as "Zhang Sa...".
        /// </summary>
        public void DrawStringSusoension(string s, Rectangle rc)
        {
            DrawText(Suspend(s, rc.Width), rc.Left, rc.Top, m_Brush);
        }

        /// <summary>
        /// As DrawStringSusoension(s, rc), in the given colour.
        /// </summary>
        public void DrawStringSusoension(string s, Rectangle rc, Color color)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                DrawText(Suspend(s, rc.Width), rc.Left, rc.Top, brush);
            }
        }

        /// <summary>
        /// As DrawStringSusoension(s, rc), starting dx right of and dy below the top-left of rc;
        /// the right edge of rc stays the limit.
        /// </summary>
        public void DrawStringSusoension(string s, Rectangle rc, int dx, int dy)
        {
            DrawText(Suspend(s, rc.Width - dx), rc.Left + dx, rc.Top + dy, m_Brush);
        }

        /// <summary>
        /// Draws s1 and right after it s2 on one line; s2 is kept whole and s1 is cut with "..."
        /// to leave room for it. Example: a long group name with "(4)" draws as "Fri...(4)".
        /// </summary>
        public void DrawDoubleString(string s1, string s2, Rectangle rc)
        {
            string t2 = Suspend(s2, rc.Width);
            int w2 = MeasureWidth(t2);
            string t1 = Suspend(s1, rc.Width - w2);
            int w1 = MeasureWidth(t1);

            DrawText(t1, rc.Left, rc.Top, m_Brush);
            DrawText(t2, rc.Left + w1, rc.Top, m_Brush);
        }

        /// <summary>
        /// Draws s1 and lets s2 follow it in what is left of the line, both with Brush.
        /// </summary>
        public void DrawDoubleStringFollow(string s1, string s2, Rectangle rc)
        {
            DrawFollow(s1, s2, rc.Left, rc.Top, rc.Width, m_Brush, m_Brush);
        }

        /// <summary>
        /// Draws s1 in color1 from (x, y) and lets s2 follow it in color2 in what is left of width.
        /// s1 has priority: when it must be cut with "...", s2 is not drawn; s2 is cut to the rest.
        /// </summary>
        public void DrawDoubleStringFollow(string s1, string s2, int x, int y, int width, Color color1, Color color2)
        {
            using (SolidBrush brush1 = new SolidBrush(color1))
            {
                using (SolidBrush brush2 = new SolidBrush(color2))
                {
                    DrawFollow(s1, s2, x, y, width, brush1, brush2);
                }
            }
        }

        private void DrawFollow(string s1, string s2, int x, int y, int width, Brush brush1, Brush brush2)
        {
            string t1 = Suspend(s1, width);
            DrawText(t1, x, y, brush1);
            if (t1 != (s1 ?? String.Empty))
                return;

            int w1 = MeasureWidth(t1);
            DrawText(Suspend(s2, width - w1), x + w1, y, brush2);
        }

        private void DrawText(string s, int x, int y, Brush brush)
        {
            if (String.IsNullOrEmpty(s))
                return;
            m_G.DrawString(s, m_Font, brush, x, y);
        }

        private int MeasureWidth(string s)
        {
            if (String.IsNullOrEmpty(s))
                return 0;
            return (int)Math.Ceiling(m_G.MeasureString(s, m_Font).Width);
        }

        /// <summary>
        /// s itself when it fits in width; else the longest head of s followed by "..." that fits;
        /// an empty string when not even "..." fits.
        /// </summary>
        private string Suspend(string s, int width)
        {
            if (String.IsNullOrEmpty(s))
                return String.Empty;
            if (MeasureWidth(s) <= width)
                return s;

            for (int n = s.Length - 1; n >= 0; n--)
            {
                string t = s.Substring(0, n) + Ellipsis;
                if (MeasureWidth(t) <= width)
                    return t;
            }
            return String.Empty;
        }

        #endregion Text

        #region Images

        /// <summary>
        /// The image at its own size from the top-left of rc, cut to rc.
        /// </summary>
        public void DrawImage(Image img, Rectangle rc, bool bTransparent)
        {
            DrawImageAlign(img, rc, AlignH.Left, AlignV.Top, bTransparent);
        }

        /// <summary>
        /// The image at its own size with its top-left corner at pt.
        /// </summary>
        public void DrawImage(Image img, Point pt, bool bTransparent)
        {
            if (img == null)
                return;
            DrawImagePart(img, new Rectangle(pt, img.Size), new Rectangle(Point.Empty, img.Size), bTransparent);
        }

        /// <summary>
        /// The image at its own size, placed in rc by alignH and alignV and cut to rc.
        /// </summary>
        public void DrawImageAlign(Image img, Rectangle rc, AlignH alignH, AlignV alignV, bool bTransparent)
        {
            if (img == null)
                return;

            Rectangle rcImage = new Rectangle(AlignX(rc, img.Width, alignH), AlignY(rc, img.Height, alignV),
                img.Width, img.Height);
            Rectangle rcDest = Rectangle.Intersect(rcImage, rc);
            if (rcDest.Width <= 0 || rcDest.Height <= 0)
                return;

            Rectangle rcSrc = new Rectangle(rcDest.X - rcImage.X, rcDest.Y - rcImage.Y, rcDest.Width, rcDest.Height);
            DrawImagePart(img, rcDest, rcSrc, bTransparent);
        }

        /// <summary>
        /// The whole image stretched to fill rc.
        /// </summary>
        public void DrawImageStretch(Image img, Rectangle rc, bool bTransparent)
        {
            if (img == null)
                return;
            DrawImagePart(img, rc, new Rectangle(0, 0, img.Width, img.Height), bTransparent);
        }

        /// <summary>
        /// The whole image stretched to size, placed in rc by alignH and alignV.
        /// </summary>
        public void DrawImageStretchAlign(Image img, Rectangle rc, Size size, AlignH alignH, AlignV alignV, bool bTransparent)
        {
            if (img == null)
                return;

            Rectangle rcDest = new Rectangle(AlignX(rc, size.Width, alignH), AlignY(rc, size.Height, alignV),
                size.Width, size.Height);
            DrawImagePart(img, rcDest, new Rectangle(0, 0, img.Width, img.Height), bTransparent);
        }

        /// <summary>
        /// With bTransparent, an opaque bitmap's top-left pixel colour is keyed out (the usual
        /// transparent colour of device images); images with their own alpha are drawn as they are.
        /// </summary>
        private void DrawImagePart(Image img, Rectangle rcDest, Rectangle rcSrc, bool bTransparent)
        {
            if (rcDest.Width <= 0 || rcDest.Height <= 0 || rcSrc.Width <= 0 || rcSrc.Height <= 0)
                return;

            Bitmap bmp = img as Bitmap;
            if (bTransparent && bmp != null)
            {
                Color key = bmp.GetPixel(0, 0);
                if (key.A == 255)
                {
                    using (ImageAttributes attrib = new ImageAttributes())
                    {
                        attrib.SetColorKey(key, key);
                        m_G.DrawImage(img, rcDest, rcSrc.X, rcSrc.Y, rcSrc.Width, rcSrc.Height,
                            GraphicsUnit.Pixel, attrib);
                    }
                    return;
                }
            }
            m_G.DrawImage(img, rcDest, rcSrc, GraphicsUnit.Pixel);
        }

        #endregion Images

        private static int AlignX(Rectangle rc, int width, AlignH align)
        {
            if (align == AlignH.Center)
                return rc.Left + (rc.Width - width) / 2;
            if (align == AlignH.Right)
                return rc.Right - width;
            return rc.Left;
        }

        private static int AlignY(Rectangle rc, int height, AlignV align)
        {
            if (align == AlignV.Center)
                return rc.Top + (rc.Height - height) / 2;
            if (align == AlignV.Bottom)
                return rc.Bottom - height;
            return rc.Top;
        }
    }
}
