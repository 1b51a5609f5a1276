// Stand-in for Microsoft.WindowsCE.Forms.Message (.NET Compact Framework host library).
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public int Msg { get; set; }

        public IntPtr LParam { get; set; }
    }
}
