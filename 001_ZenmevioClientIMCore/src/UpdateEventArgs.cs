/*
 * Carries an update kind and its download URL, both assigned in the constructor and kept as public
 * writable fields.
 */
using System;

namespace Zenmevio.Client.IMCore
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateType m_eUpdateType;
        public string m_sDownLoadUrl;
        public UpdateEventArgs(UpdateType eUpdateType, string sUrl)
        {
            m_sDownLoadUrl = sUrl;
            m_eUpdateType = eUpdateType;           
        }        
    }
}
