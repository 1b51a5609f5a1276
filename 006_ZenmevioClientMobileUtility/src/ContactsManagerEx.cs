/*
 * Static helpers that choose a contact's display name and extract the number part of a contact
 * uri. GetNickName falls back through local name, nick name and Sid to GetFemooNumber.
 * GetFemooNumber picks the parsing rule of GetFetionId from the uri prefix.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
    public class ContactsManagerEx
    {
        public ContactsManagerEx()
        {

        }
        /// <summary>
        /// 获得fetionid
        /// </summary>
        public static string GetFetionId(string uri, FriendsType friendType)
        {
            if (uri != null && uri != "")
            {
                int colonIndex = uri.IndexOf(':');
                int atIndex = uri.IndexOf('@');
                // Mobile friends take exactly 11 characters after the first ':', so
                // "tel:12345678901" gives "12345678901"; others take the text between ':' and the
                // first '@', so "sip:123456@host" gives "123456".
                if (friendType == FriendsType.MobileFriend)
                    return uri.Substring(colonIndex + 1, 11);
                else
                    return uri.Substring(colonIndex + 1, atIndex - colonIndex - 1);
            }
            else
                return null;
        }

        

        public static string GetNickName(Contact c)
        {
            if (c == null)
                return string.Empty;
            // The first non-empty of local name, nick name and Sid wins; only then is the uri
            // parsed, and a null uri yields string.Empty.
            if (c._locationName != null && c._locationName != "")
                return c._locationName;//本地备注名
            if (c._nickName != null && c._nickName != "")
                return c._nickName;
            if (c._Sid != null && c._Sid != "")
                return c._Sid;

            return c._Uri == null ? string.Empty : GetFemooNumber(c._Uri);
        }

        /// <summary>
        /// 获得飞信号
        /// </summary>
        public static string GetFemooNumber(string uri)
        {
            // Any uri beginning with "tel" uses the fixed 11-character rule.
            if (uri.StartsWith("tel"))
                return GetFetionId(uri, FriendsType.MobileFriend);
            return GetFetionId(uri, FriendsType.Buddy);
        }
    }
}
