/*
 * Buddy entry that turns the inherited relation, device, friend-type and status fields into
 * display values. The device image comes from an ordered chain of checks where the first match
 * wins. The status image is null for any state without its own icon. The constructor marks every
 * new instance as FriendsType.Buddy.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
    public class BuddyContact : Contact
    {
        public string GetNickName
        {
            get { return base.GetNickName; }
        }
        public Image GetUserFace
        {//获得buddy用户的头像
            get
            {
                return _userFace;
            }
        }
        
        public string GetImprase
        {
            // A set presence comes back with one leading space, so "hi" becomes " hi"; null gives
            // an empty string.
            get { return _presence == null ? string.Empty : _presence.Insert(0, " "); }
        }

        public bool IsRing
        {//是否有个性铃音
            get
            {
                if (this.ColorRing != null && this.ColorRing.Length > 0)
                    return true;
                return false;
            }
        }
        public RelationStatus GetRelationStatu
        {
            get { return _relation_status; }
        }
        public Image GetDeviceImage
        {
            get
            {
                // Checks run top to bottom and the first match wins, so a declined non-mobile
                // friend shows the SMS icon even when its device type is PC.
                if (_relation_status == RelationStatus.Decline && _friendsType != FriendsType.MobileFriend)
                    return ToolsUtility.GetResourceImage("d_sms");//对方拒绝添加好友，用sms表示
                if (_deviceType == DeviceType.PC)
                    return ToolsUtility.GetResourceImage("d_pc");
                if (_deviceType == DeviceType.Mobile)
                    return ToolsUtility.GetResourceImage("d_smartphone");
                if (_deviceType == DeviceType.Wap)
                    return ToolsUtility.GetResourceImage("d_wap");
                if (_friendsType == FriendsType.MobileFriend || BlockPrevType == FriendsType.MobileFriend)
                    return ToolsUtility.GetResourceImage("d_mobilebuddy");
                // && binds tighter than ||, so this reads as (unknown or online status with SMS
                // accepted or unknown) or a declined relation; anything else falls through to the
                // offline icon.
                if ((_statuType == StatusType.UnKnown || _statuType == StatusType.OnLine) && (AcceptSMS==RelationStatus.Accept || AcceptSMS==RelationStatus.Unknown)
                    || _relation_status == RelationStatus.Decline)
                    return ToolsUtility.GetResourceImage("d_sms");
                return ToolsUtility.GetResourceImage("d_offline");
            }
        }
        
        public Image GetStatusImage
        {
            get
            {
                // Block is tested first, so a blocked buddy shows the block icon whatever its
                // status; callers must handle null for every other state.
                if (_friendsType == FriendsType.Block)
                    return ToolsUtility.GetResourceImage("Status_Block");
                if (_statuType == StatusType.Busy)
                    return ToolsUtility.GetResourceImage("Status_Busy");
                if (_statuType == StatusType.Away)
                    return ToolsUtility.GetResourceImage("Status_Away");

                return null;
            }
        }
        public FriendsType GetFriendType
        {
            get { return _friendsType; }
        }

        public BuddyContact()
        {
            _friendsType = FriendsType.Buddy;
        }
    }
}
