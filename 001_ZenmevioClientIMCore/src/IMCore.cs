/*
 * Declares plain holders for the data carried with contact responses, contact notifications,
 * presence changes and nickname changes.
 */
using System;
using System.Timers;
using System.Security.Cryptography;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Net.Mcp;

namespace Zenmevio.Client.IMCore
{
    public class IMContactEventArgs
    {
        public long CallID;
        public Event Event;
        public int Status;
        public String tag;
        public RspContacts Data;
    }

    public class IMContactNotifyArgs
    {
        public NTFContacts UserInfos;
    }

    public class IMPresenceEventArgs
    {
        public UserInfo[] TargetUserInfoList;

        /// <summary>
        /// Stores the given array reference as is; the array is not copied.
        /// </summary>
        public IMPresenceEventArgs(UserInfo[] p_objTargetUserInfoList)
        {
            TargetUserInfoList = p_objTargetUserInfoList;
        }
    }

    public class IMNickNameEventArgs
    {
        /// <summary>
        /// Holds the contact's URI and its name before and after the change.
        /// </summary>
        public string uri;
        public string oldname;
        public string newname;
    }
}
