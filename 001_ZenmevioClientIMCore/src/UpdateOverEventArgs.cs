/*
 * Reports how an update finished; the constructor starts from failure with an empty path, error
 * code and URL, so unassigned strings read as empty rather than null.
 */
using System;

namespace Zenmevio.Client.IMCore
{
    public class UpdateOverEventArgs : EventArgs
    {
        public bool m_bSuccess;
        public string m_sCabFilePath;
        public string m_sErrCode;
        public string m_sUrl;
        public UpdateOverEventArgs() {
            m_bSuccess = false;
            m_sCabFilePath = string.Empty;
            m_sErrCode = string.Empty;
            m_sUrl = string.Empty;
        }
    }
}
