/*
 * Gives actions simple process control: starting a program named in its arguments, and ending a
 * running process by name. Each argument carries a keyword prefix that selects its meaning, and
 * CommonTools extracts the value after it. Both methods report failure through their return value.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;
    using System.IO;

    public class ProcessDealer
    {
        public ProcessDealer() { }

        /// <summary>
        /// Each argument is checked for a FILEPATH or PARAMETERS prefix, ignoring case, so the two
        /// may come in either order. When both arguments carry the same keyword, the second one
        /// wins. The program must exist on disk, and it succeeds only when the started process
        /// reports an ID above zero.
        /// </summary>
        public bool CreateProcess(string p_strArgOne, string p_strArgTwo)
        {
            bool blnReturn = false;
            string strFilePath = "";
            string strParameters = "";
            int intProcessId = -1;
            if (p_strArgOne != null && p_strArgOne.Trim().ToUpper().StartsWith("FILEPATH")) strFilePath = CommonTools.strGetAbsolutePath(CommonTools.strGetParameterValue(p_strArgOne.Trim()));
            if (p_strArgOne != null && p_strArgOne.Trim().ToUpper().StartsWith("PARAMETERS")) strParameters = CommonTools.strGetParameterValue(p_strArgOne.Trim());
            if (p_strArgTwo != null && p_strArgTwo.Trim().ToUpper().StartsWith("FILEPATH")) strFilePath = CommonTools.strGetParameterValue(p_strArgTwo.Trim());
            if (p_strArgTwo != null && p_strArgTwo.Trim().ToUpper().StartsWith("PARAMETERS")) strParameters = CommonTools.strGetParameterValue(p_strArgTwo.Trim());
            // With no file path given, nothing is started.
            if (strFilePath.Length < 1) return blnReturn;
            strFilePath = CommonTools.strGetAbsolutePath(strFilePath);
            if (!File.Exists(strFilePath)) return blnReturn;
            try
            {
                // An empty parameter string uses the overload without arguments.
                if (strParameters.Length > 0)
                    intProcessId = CommonTools.ProcessStart(strFilePath, strParameters);
                else
                    intProcessId = CommonTools.ProcessStart(strFilePath);
                blnReturn = (intProcessId > 0 ? true : false);
            }
            catch
            {
                blnReturn = false;
            }
            return blnReturn;
        }

        /// <summary>
        /// The argument must begin with PROCESSNAME, ignoring case. Otherwise the name to match
        /// stays empty and only a process with an empty name would match.
        /// </summary>
        public bool KillProcess(string p_strProcessName)
        {
            bool blnReturn = false;
            if (p_strProcessName == null || p_strProcessName.Trim().Length < 1) return blnReturn;
            string strRealProcessName = "";
            if (p_strProcessName.Trim().ToUpper().StartsWith("PROCESSNAME")) strRealProcessName = CommonTools.strGetParameterValue(p_strProcessName.Trim());
            Process[] aProcesses = Process.GetProcesses();
            if (aProcesses == null || aProcesses.Length < 1) return blnReturn;
            for (int intIndex = 0; intIndex < aProcesses.Length; intIndex++)
            {
                // Names are compared trimmed and case-insensitively, and only the first matching
                // process is killed.
                if (aProcesses[intIndex].ProcessName.Trim().ToUpper() == strRealProcessName.Trim().ToUpper())
                {
                    aProcesses[intIndex].Kill();
                    break;
                }
            }
            // Returns true once the process list was read, whether or not a match was found and
            // killed.
            blnReturn = true;
            return blnReturn;
        }
    }
}
