// Stand-in for the Windows Mobile device API: the cellcore IMSI query (Other.OtherApi).
// This host has no SIM, so the IMSI stays empty and the operator check answers false.
using System.Text;

namespace Zenmevio.Client.Mobile.Api.Other
{
    public static class OtherApi
    {
        public static bool GetIMSI(StringBuilder imsi)
        {
            imsi.Length = 0;
            return false;
        }
    }
}
