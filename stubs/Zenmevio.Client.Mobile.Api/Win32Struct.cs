// Stand-in for the Windows Mobile device API: the aygshell SHRGINFO structure (gesture request).
using System;
using System.Runtime.InteropServices;

namespace Zenmevio.Client.Mobile.Api.Win32Struct
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SHRGINFO
    {
        public uint cbSize;
        public IntPtr hwndClient;
        public int x;
        public int y;
        public uint dwFlags;
    }
}
