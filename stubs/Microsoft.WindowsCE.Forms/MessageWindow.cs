// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow (.NET Compact Framework host library).
// A plain object with a unique handle value; no native window exists, so it receives no
// messages unless a caller hands one to WndProc itself.
using System;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow
    {
        private static int _lastHwnd = 0x1000;
        private readonly IntPtr _hwnd;

        public MessageWindow()
        {
            _hwnd = new IntPtr(Interlocked.Increment(ref _lastHwnd));
        }

        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }
    }
}
