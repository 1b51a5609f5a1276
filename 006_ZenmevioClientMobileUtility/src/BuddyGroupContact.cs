/*
 * Group entry whose nickName mirrors the inherited GetNickName and whose online count lives in the
 * inherited field.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class BuddyGroupContact : Contact
    {
        public string nickName
        {
            get { return GetNickName; }
        }

        public int OnlineCount
        {
            get
            {
                // Chat groups always report -1 whatever was set, while the setter still stores the
                // value.
                if (_friendsType == FriendsType.ChatGroup)
                    return -1;
                return _onlineCount;
            }
            set { _onlineCount = value; }
        }

    }
}
