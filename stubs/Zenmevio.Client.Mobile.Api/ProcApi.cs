// Stand-in for the Windows Mobile device API: process start (Proc.ProcApi), via System.Diagnostics.Process.
using System;
using System.Diagnostics;

namespace Zenmevio.Client.Mobile.Api.Proc
{
    public static class ProcApi
    {
        public static bool StartProcess(string path, string arguments)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path, arguments);
                info.UseShellExecute = false;
                using (Process.Start(info))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
