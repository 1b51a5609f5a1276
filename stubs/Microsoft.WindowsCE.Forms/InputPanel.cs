// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (.NET Compact Framework host library):
// the soft input panel. There is none on this host; Enabled only records the value.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        public bool Enabled { get; set; }
    }
}
