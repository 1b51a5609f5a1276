using System;
using System.Drawing;
using System.Windows.Forms;

namespace fg
{
    /// <summary>
    /// A panel with a moving progress bar and a line of progress text. Painting goes through an
    /// off-screen bitmap to OnPaintOffScreen; subclasses place the bar in ResizeProgressBar.
    /// </summary>
    public class ProgressPanel : Control
    {
        protected MarqueeBar m_ProgressBar;
        protected string m_strProgressText = String.Empty;
        protected Font m_fontText;
        protected Font m_fontDebug;

        public ProgressPanel()
        {
            BackColor = Color.White;
            m_fontText = new Font(FontFamily.GenericSansSerif, helper.Scale(12), FontStyle.Regular, GraphicsUnit.Pixel);
            m_fontDebug = new Font(FontFamily.GenericSansSerif, helper.Scale(12), FontStyle.Bold, GraphicsUnit.Pixel);

            m_ProgressBar = new MarqueeBar();
            Controls.Add(m_ProgressBar);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_fontText.Dispose();
                m_fontDebug.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default place of the bar: 9 units high along the bottom, 10 in from each side and 10 up.
        /// </summary>
        protected virtual void ResizeProgressBar()
        {
            MyRect rc = new MyRect(ClientRectangle);
            m_ProgressBar.Bounds = rc.BottomRect(helper.Scale(9)).ShrinkH(helper.Scale(10)).MoveUp(helper.Scale(10));
        }

        /// <summary>
        /// Default painting: the progress text centred 30 units above the bar.
        /// </summary>
        protected virtual void OnPaintOffScreen(MyGraphics mg, Rectangle ClipRectangle)
        {
            mg.Clear(BackColor);
            mg.Font = m_fontText;
            mg.DrawString(m_strProgressText, new MyRect(m_ProgressBar.Bounds).MoveUp(helper.Scale(30)), AlignH.Center);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeProgressBar();
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // OnPaint covers the whole area; erasing first would only flicker.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0)
                return;

            if (MyGraphics.IsDebug)
            {
                using (MyGraphics mg = MyGraphics.Attach(e.Graphics))
                {
                    OnPaintOffScreen(mg, e.ClipRectangle);
                }
                return;
            }

            using (Bitmap bmpBack = new Bitmap(ClientRectangle.Width, ClientRectangle.Height))
            {
                using (Graphics gBack = Graphics.FromImage(bmpBack))
                {
                    using (MyGraphics mg = MyGraphics.Attach(gBack))
                    {
                        OnPaintOffScreen(mg, e.ClipRectangle);
                    }
                }
                e.Graphics.DrawImage(bmpBack, 0, 0);
            }
        }

        /// <summary>
        /// Progress bar of unknown length: a block runs from left to right and starts again until
        /// Stop is called.
        /// </summary>
        protected class MarqueeBar : Control
        {
            private readonly Timer m_Timer;
            private int m_nBlockX = 0;

            public MarqueeBar()
            {
                BackColor = Color.White;
                ForeColor = Color.FromArgb(61, 144, 197);
                m_Timer = new Timer();
                m_Timer.Interval = 200;
                m_Timer.Tick += new EventHandler(OnTimerTick);
                m_Timer.Enabled = true;
            }

            /// <summary>
            /// Stops the block; the bar then shows only its frame.
            /// </summary>
            public void Stop()
            {
                m_Timer.Enabled = false;
                Invalidate();
            }

            private void OnTimerTick(object sender, EventArgs e)
            {
                m_nBlockX += Math.Max(1, Width / 10);
                if (m_nBlockX >= Width)
                    m_nBlockX = 0;
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.Clear(BackColor);
                using (Pen pen = new Pen(ForeColor))
                {
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
                if (m_Timer.Enabled)
                {
                    using (SolidBrush brush = new SolidBrush(ForeColor))
                    {
                        g.FillRectangle(brush, m_nBlockX, 0, Math.Max(1, Width / 5), Height);
                    }
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    m_Timer.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
