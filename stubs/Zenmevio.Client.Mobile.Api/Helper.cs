// Stand-in for the Windows Mobile device API: the language helper of the device library.
namespace Zenmevio.Client.Mobile.Api
{
    public static class helper
    {
        public static bool IsCHS()
        {
            // 2052 is Chinese (Simplified, PRC).
            return Win32Api.GetUserDefaultLCID() == 2052;
        }
    }
}
