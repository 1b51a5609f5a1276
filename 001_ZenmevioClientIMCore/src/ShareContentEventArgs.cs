/*
 * Mutable payload for content-sharing events, grouping the shared item's description, its bytes
 * and thumbnail, call identifiers, and status and error details. The parameterless constructor
 * sets nothing, so any field left unassigned stays null, zero or false.
 */
using System;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Http;

namespace Zenmevio.Client.IMCore
{
    public class ShareContentEventArgs : EventArgs
    {
        public SendItemType type;
        public ShareContentEventType StatusType;
        public String filename;
        public string size;
        public string url;
        public byte[] filestream;
        public System.Drawing.Image ThumbNail;
        public string uri;
        public string m_sSoUir;
        public long CallID;
        public String ID;
        public Boolean multiParty;
        public string photo_crc;
        public int fileid;
        public string tag;
        public int ErrorCode;
        /// <summary>
        /// Unlike the other fields, this one is visible only inside its assembly.
        /// </summary>
        internal object obj;
        public ActionType actionType;
        public ShareContentEventArgs()
        {
        }

    }
}
