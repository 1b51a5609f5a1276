using System;
using System.Drawing;

namespace fg
{
    /// <summary>
    /// Scales layout sizes written for a 96 DPI screen to the DPI of the screen in use.
    /// </summary>
    public static class helper
    {
        private static int s_nDpi = 0;

        /// <summary>
        /// Example: Scale(10) is 10 at 96 DPI and 20 at 192 DPI (VGA devices).
        /// </summary>
        public static int Scale(int n)
        {
            return n * Dpi / 96;
        }

        private static int Dpi
        {
            get
            {
                if (s_nDpi == 0)
                {
                    // With no screen (no X display) the layout keeps its 96 DPI sizes.
                    int dpi = 96;
                    try
                    {
                        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            dpi = (int)Math.Round(g.DpiX);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    s_nDpi = dpi > 0 ? dpi : 96;
                }
                return s_nDpi;
            }
        }
    }
}
