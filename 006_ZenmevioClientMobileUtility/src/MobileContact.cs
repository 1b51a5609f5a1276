/*
 * Mobile-friend entry with a fixed device icon, a status icon only for blocked contacts, and a
 * face that falls back to a default portrait chosen by gender.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
    public class MobileContact : Contact
    {
        
        public string GetNickName
        {
            get { return base.GetNickName; }
        }

        public RelationStatus GetRelationStatu
        {
            get { return _relation_status; }
        }
        public Image GetDeviceImage
        {
            get { return ToolsUtility.GetResourceImage("d_mobilebuddy"); }
        }

        public Image GetUserFace
        {
            get
            {
                // The default portrait is chosen by _genderType and cached in _userFace, so it is
                // loaded only while _userFace is null; the returned path is discarded.
                if (_userFace == null)
                {
                    string path = string.Empty;
                    _userFace = ToolsUtility.ioManager.LoadDefaultPortrait(_genderType, out path);
                }
                return _userFace;
            }
        }

        public Image GetStatusImage
        {
            get
            {
                // Only blocked contacts get a status icon; all others return null.
                if (_friendsType == FriendsType.Block)
                    return ToolsUtility.GetResourceImage("Status_Block");
                return null;
            }
        }
        public MobileContact()
        {
            _friendsType = FriendsType.MobileFriend;
        }
    }
}
