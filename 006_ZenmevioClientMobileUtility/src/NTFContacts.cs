/*
 * Holds a contact change notification: a delta number, one UserInfo array per kind of change, and
 * buddy applications that each carry a URI, description, type and time.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class AddBuddyApplicationClass
    {
        public string uri;
        public string desc;
        public string type;
        public System.DateTime time;
    }

    public class NTFContacts
    {
        public string DeltaNum;
        /// <summary>
        /// Each array stays null until it is filled, so a handler must check for null before
        /// reading any kind of change.
        /// </summary>
        public UserInfo[] AddedContact;
        public UserInfo[] ModifiedContact;
        public UserInfo[] DeletedContact;
        public UserInfo[] AddMobileBuddy;
        public UserInfo[] UpdateMobileBuddy;
        public UserInfo[] DeleteMobileBuddy;
        public UserInfo[] AddChatFriend;
        public UserInfo[] DeleteChatFriend;
        public UserInfo[] AddToBlackList;
        public UserInfo[] RemoveFromBlackList;
        public AddBuddyApplicationClass[] AddBuddyApplication;
        public UserInfo[] SmsInviteSucceded;
    }
}
