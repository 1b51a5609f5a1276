/*
 * Concrete tree nodes for address-list groups and users, buddy groups and contacts, mobile
 * contacts, group-chat groups, message-history groups and entries, plus an empty root. Most OnDraw
 * overrides assert and cast Contact to the type they need, paint the background, then carve Bounds
 * into image and text rectangles with MyRect splits and shrinks. The contact nodes choose a
 * two-line layout from the configuration, but fall back to one line when the row is under 30
 * pixels high. Group nodes draw the expand glyph in a Scale(20) left column and show a count next
 * to the name.
 */
using System;
using System.Diagnostics;
using fg;
using System.Drawing;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    /// <summary>
    /// Owner is set at construction, so IsExpand changes repaint this tree from the start.
    /// </summary>
    public class AddresslistGroupTreeNodeEx : TreeNodeEx
    {
        public AddresslistGroupTreeNodeEx(TreeViewEx owner)
        {
            Owner = owner;
        }

        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is AddressListGroupContact);

            AddressListGroupContact contact = (AddressListGroupContact)Contact;

            DrawBackground(mg, bSelected);

            // Prefers the number of child nodes. When there are none it uses the contact's own
            // count, and a negative value is shown as 0. For example, with no children and
            // contact.Count of -1 the label reads "Name (0)".
            int nCount = Count;
            if (nCount == 0)
            {
                nCount = contact.Count;
            }
            if (nCount < 0)
            {
                nCount = 0;
            }
            string s = String.Format("{0} ({1})", contact.GetNickName, nCount.ToString());

            MyRect rc = new MyRect(Bounds);
            // The Scale(3) top inset and the Scale(20) glyph column match the layout used by
            // BuddyGroupTreeNodeEx.
            rc = rc.ShrinkTop(helper.Scale(3));

            mg.DrawImage(ExpandImage, rc.LeftRect(helper.Scale(20)), true);
            mg.DrawString(s, rc.ShrinkLeft(helper.Scale(20)));
        }
    }

    public class BuddyContactTreeNodeEx : TreeNodeEx
    {
        private readonly int m_nPortraitImageWidth = helper.Scale(40);
        private readonly int m_nDeviceImageWidth = helper.Scale(16);
        /// <summary>
        /// Static, so the ring image is loaded once on first use and shared by every buddy node.
        /// </summary>
        private static Image m_ImageRing = null;
        private Image GetRingImage()
        {
            if (m_ImageRing == null)
            {
                m_ImageRing = ToolsUtility.GetResourceImage("ColorRing");
            }
            return m_ImageRing;
        }

        private void DrawSingleLine(MyGraphics mg, BuddyContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcDevice = default(MyRect), rcText = default(MyRect), rcRing = MyRect.Empty;

            // Takes a Scale(16) device-icon column on the left. The rest becomes the text area
            // after a small left and top inset.
            rcItem.SplitH(this.m_nDeviceImageWidth, ref rcDevice, ref rcText);
            rcText = rcText.ShrinkLeft(helper.Scale(5));
            rcText = rcText.ShrinkTop(helper.Scale(3));

            // When ringing, the right Scale(16) of the text area is kept for the ring icon, so the
            // text cannot overlap it.
            if (contact.IsRing)
            {
                rcRing = rcText.RightRect(m_nDeviceImageWidth);
                rcText = rcText.ShrinkRight(m_nDeviceImageWidth);
            }

            mg.DrawImageAlign(contact.GetDeviceImage,
                rcDevice, AlignH.Center, AlignV.Center, true);
            Image imgStatus = contact.GetStatusImage;
            // The status badge is drawn over the device icon, anchored at its bottom-right corner.
            if (imgStatus != null)
                mg.DrawImageAlign(imgStatus, rcDevice, AlignH.Right, AlignV.Bottom, true);


            if (contact.IsRing)
                mg.DrawImage(GetRingImage(), rcRing, true);


            string strImpraseOrStatus = GetImpraseOrStatus(contact);

            // With no second string only the nickname is drawn. Otherwise the impresa or status
            // follows the nickname in the presence colour.
            if (strImpraseOrStatus.Length == 0)
            {
                mg.DrawStringSusoension(contact.GetNickName, rcText);
            }
            else
            {
                mg.DrawDoubleStringFollow(contact.GetNickName,
                    strImpraseOrStatus,
                    rcText.Left, rcText.Top, rcText.Width,
                    MyGraphicsDefault.Colors.TreeviewFore,
                    MyGraphicsDefault.Colors.TreeviewPresenceFore);
            }
        }

        /// <summary>
        /// Decides what follows a buddy's name. A separator gets nothing. An accepted buddy gets
        /// its impresa only when the configuration enables impresas. Any other relation shows the
        /// status enum's display text.
        /// </summary>
        private string GetImpraseOrStatus(BuddyContact contact)
        {
            if (contact.GetFriendType == FriendsType.Separator)
            {
                return String.Empty;
            }

            if (contact.GetRelationStatu == RelationStatus.Accept)
            {
                if (ToolsUtility._Configure.IsShowImpresa)
                {
                    return contact.GetImprase;
                }
                else
                {
                    return String.Empty;
                }
            }

            // This check reads the node's own Contact field rather than the parameter. In OnDraw
            // both refer to the same object.
            if (this.Contact._friendsType == FriendsType.Separator)
            {
                return String.Empty;
            }

            return EnumToString.ToString(contact.GetRelationStatu);
        }

        private void DrawDoubleLine(MyGraphics mg, BuddyContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcPortrait = default(MyRect), rcUserInfo = default(MyRect), rcDevice = default(MyRect),
                rcText = default(MyRect), rcImpraseOrStatus = default(MyRect), rcRing = MyRect.Empty;

            // Takes a Scale(40) portrait column, then splits the rest into top and bottom halves.
            // The top half becomes a device icon plus the rectangle named rcImpraseOrStatus, which
            // receives the nickname. The bottom half, rcText, receives the impresa or status.
            rcItem.SplitH(m_nPortraitImageWidth, ref rcPortrait, ref rcUserInfo);
            rcUserInfo.SplitV(ref rcDevice, ref rcText);
            rcDevice.SplitH(m_nDeviceImageWidth, ref rcDevice, ref rcImpraseOrStatus);
            if (contact.IsRing)
            {
                rcRing = rcImpraseOrStatus.RightRect(m_nDeviceImageWidth);
                rcImpraseOrStatus = rcImpraseOrStatus.ShrinkRight(m_nDeviceImageWidth);
            }

            // Centres a 32×32 (scaled) portrait inside the portrait column.
            rcPortrait = MyRect.FromCenterWH(rcPortrait.Center, helper.Scale(32), helper.Scale(32));
            mg.DrawImageStretch(contact.GetUserFace, rcPortrait, false);
            mg.DrawImage(contact.GetDeviceImage, rcDevice, true);
            Image imgStatus = contact.GetStatusImage;
            if (imgStatus != null)
                mg.DrawImageAlign(imgStatus, rcDevice, AlignH.Right, AlignV.Bottom, true);

            if (contact.IsRing)
                mg.DrawImage(GetRingImage(), rcRing, true);

            rcImpraseOrStatus = rcImpraseOrStatus.ShrinkLeft(helper.Scale(5));
            mg.DrawStringSusoension(contact.GetNickName, rcImpraseOrStatus);

            rcText = rcText.ShrinkLeft(helper.Scale(2));
            mg.DrawStringSusoension(GetImpraseOrStatus(contact),
                rcText, MyGraphicsDefault.Colors.TreeviewPresenceFore);
        }

        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is BuddyContact);

            DrawBackground(mg, bSelected);

            BuddyContact c = (BuddyContact)Contact;

            bool fDoubleLine = this.IsDoubleLineMode;

            // The 30-pixel threshold is compared against Bounds directly and is not scaled. Any
            // row shorter than that uses the single-line layout regardless of the setting.
            if (Bounds.Height < 30) fDoubleLine = false;


            if (fDoubleLine)
                DrawDoubleLine(mg, c);
            else
                DrawSingleLine(mg, c);
        }
    }

    public class BuddyGroupTreeNodeEx : TreeNodeEx
    {
        public BuddyGroupTreeNodeEx(TreeViewEx owner)
        {
            Owner = owner;
        }


        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is BuddyGroupContact);

            BuddyGroupContact contact = (BuddyGroupContact)Contact;

            DrawBackground(mg, bSelected);

            string sNumber;
            // Shows online and total only when the configured group type is Fetion and the online
            // count is known (non-negative). The total is the number of child nodes. For example,
            // 3 online with 10 children gives "(3/10)", while an OnlineCount of -1 gives "(10)".
            if (ToolsUtility._Configure._groupType == GroupType.Fetion &&
                contact.OnlineCount >= 0)
                sNumber = String.Format("({0}/{1})", contact.OnlineCount.ToString(), Count.ToString());
            else
                sNumber = String.Format("({0})", Count.ToString());


            MyRect rc = new MyRect(Bounds);
            rc = rc.ShrinkTop(helper.Scale(3));

            mg.DrawImage(ExpandImage, rc.LeftRect(helper.Scale(20)), true);
            mg.DrawDoubleStringFollow(contact.nickName, sNumber, rc.ShrinkLeft(helper.Scale(20)));
        }
    }

    public class MobileBuddyTreeNodeEx : TreeNodeEx
    {
        private readonly int m_nPortraitImageWidth = helper.Scale(40);
        private readonly int m_nDeviceImageWidth = helper.Scale(16);
        private string GetRelationStatus(MobileContact contact)
        {
            // An accepted relation adds no text after the name. Otherwise the status enum's
            // display text is shown.
            if (contact.GetRelationStatu == RelationStatus.Accept)
            {
                return String.Empty;
            }

            return EnumToString.ToString(contact.GetRelationStatu);
        }

        private void DrawSingleLine(MyGraphics mg, MobileContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcDevice = default(MyRect), rcText = default(MyRect);

            rcItem.SplitH(this.m_nDeviceImageWidth, ref rcDevice, ref rcText);
            rcText = rcText.ShrinkLeft(helper.Scale(5));

            // Stretches the device image to 16×16 (scaled), centred in the device column.
            mg.DrawImageStretchAlign(contact.GetDeviceImage,
                rcDevice, new Size(helper.Scale(16), helper.Scale(16)), AlignH.Center, AlignV.Center, true);
            Image imgStatus = contact.GetStatusImage;
            if (imgStatus != null)
                mg.DrawImageAlign(imgStatus, rcDevice, AlignH.Right, AlignV.Bottom, true);

            mg.DrawDoubleStringFollow(contact.GetNickName, GetRelationStatus(contact),
               rcText.Left, rcText.Top, rcText.Width,
            MyGraphicsDefault.Colors.TreeviewFore, MyGraphicsDefault.Colors.TreeviewPresenceFore);
        }

        private void DrawDoubleLine(MyGraphics mg, MobileContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcPortrait = default(MyRect), rcUserInfo = default(MyRect), rcDevice = default(MyRect),
                rcText = default(MyRect), rcImpraseOrStatus = default(MyRect);

            rcItem.SplitH(m_nPortraitImageWidth, ref rcPortrait, ref rcUserInfo);
            // The 2-pixel inset here is not passed through helper.Scale.
            rcUserInfo = rcUserInfo.ShrinkLeft(2);
            rcUserInfo.SplitV(ref rcDevice, ref rcText);
            rcDevice.SplitH(m_nDeviceImageWidth, ref rcDevice, ref rcImpraseOrStatus);
            rcText = rcText.ShrinkLeft(helper.Scale(3));

            rcPortrait = MyRect.FromCenterWH(rcPortrait.Center, helper.Scale(32), helper.Scale(32));
            mg.DrawImageStretch(contact.GetUserFace, rcPortrait, true);

            Image imgStatus = contact.GetStatusImage;
            // In this layout the status badge is drawn before the device image, so the device
            // image is painted over it.
            if (imgStatus != null)
                mg.DrawImageAlign(imgStatus, rcDevice, AlignH.Right, AlignV.Bottom, true);
            mg.DrawImage(contact.GetDeviceImage, rcDevice, true);

            // As in the buddy layout, the top-right rectangle receives the nickname and the bottom
            // half receives the relation status.
            mg.DrawStringSusoension(contact.GetNickName, rcImpraseOrStatus);

            mg.DrawStringSusoension(GetRelationStatus(contact),
                rcText, MyGraphicsDefault.Colors.TreeviewPresenceFore);
        }

        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is MobileContact);
            DrawBackground(mg, bSelected);

            MobileContact c = (MobileContact)Contact;

            bool fDoubleLine = this.IsDoubleLineMode;

            if (Bounds.Height < 30) fDoubleLine = false;


            if (fDoubleLine)
                DrawDoubleLine(mg, c);
            else
                DrawSingleLine(mg, c);
        }
    }

    public partial class FetionGroupTreeNodeEx : TreeNodeEx
    {
        /// <summary>
        /// Null when built with the parameterless constructor. In that case DrawDoubleLine skips
        /// the not-shown overlay.
        /// </summary>
        private PGGroup groupInfo;

        public FetionGroupTreeNodeEx() { }

        public FetionGroupTreeNodeEx(PGGroup groupInfo)
        {
            this.groupInfo = groupInfo;
        }

        private void DrawDoubleLine(MyGraphics mg, FetionGroupContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcPortrait = default(MyRect), rcUserInfo = default(MyRect),
                rcText = default(MyRect), rcImpraseOrStatus = default(MyRect);

            // Uses a Scale(34) portrait column. The rest is split into a name-and-count line above
            // and an introduction or apply-status line below.
            rcItem.SplitH(helper.Scale(34), ref rcPortrait, ref rcUserInfo);
            rcUserInfo.SplitV(ref rcText, ref rcImpraseOrStatus);

            rcPortrait = MyRect.FromCenterWH(rcPortrait.Center, helper.Scale(32), helper.Scale(32));

            string sCountText = string.Empty;
            // An unknown (negative) member count shows no count. An unknown online count shows
            // only the member total. For example, 5 members with 2 online gives "(2/5)", and with
            // online -1 it gives "(5)".
            if (contact.MemberCount >= 0)
            {
                if (contact.OnlineCount >= 0)
                {
                    sCountText = string.Format("({0}/{1})", contact.OnlineCount, contact.MemberCount);
                }
                else
                {
                    sCountText = string.Format("({0})", contact.MemberCount);
                }
            }
            mg.DrawDoubleString(contact.GetNickName, sCountText, rcText);
            mg.DrawImageStretch(contact.GetUserFace, rcPortrait, true);
            // Overlays the not-shown image on the portrait only when group info exists and its
            // IsInceptOrNoIncept flag is false.
            if (groupInfo != null && !groupInfo.IsInceptOrNoIncept)
            {
                mg.DrawImageStretch(contact.GetUnShow, rcPortrait.ShrinkTopLeft(rcPortrait.Width - helper.Scale(33),
                    rcPortrait.Height - helper.Scale(33)), true);
            }
            // The second line is drawn in gray, and the brush is left gray after this method
            // returns.
            mg.SolidBrush.Color = Color.Gray;
            // An accepted application shows the group introduction. Any other status shows that
            // status's display text.
            if (contact.GetApplyStatu == RelationStatus.Accept)
            {
                mg.DrawStringSusoension(contact.Introduction, rcImpraseOrStatus);
            }
            else
            {
                mg.DrawStringSusoension(EnumToString.ToString(contact.GetApplyStatu), rcImpraseOrStatus);
            }
        }
    }

    public class MessageHistoryGroupTreeNodeEx : TreeNodeEx
    {
        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is MessageHistoryGroupContact);

            MessageHistoryGroupContact contact = (MessageHistoryGroupContact)Contact;

            DrawBackground(mg, bSelected);

            MyRect rc = new MyRect(Bounds);

            // The count is the number of direct child nodes, shown as "(n)" after the group name.
            string s = "(" + Count.ToString() + ")";

            mg.DrawImage(ExpandImage, rc.LeftRect(helper.Scale(20)), true);
            mg.DrawDoubleString(contact.GetNickName, s, rc.ShrinkLeft(helper.Scale(20)));
        }
    }

    public class MessageHistoryTreeNodeEx : TreeNodeEx
    {
        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is MessageHistoryBuddyContact);

            MessageHistoryBuddyContact contact = (MessageHistoryBuddyContact)Contact;


            DrawBackground(mg, bSelected);



            MyRect rc = new MyRect(Bounds);


            // The user face takes the same Scale(20) left column that group nodes use for the
            // expand glyph.
            mg.DrawImage(contact.GetUserFace, rc.LeftRect(helper.Scale(20)), true);
            mg.DrawStringSusoension(contact.GetNickName, rc.ShrinkLeft(helper.Scale(20)));
        }
    }

    public class AddreslistTreeNodeEx : TreeNodeEx
    {
        private readonly int m_nPortraitImageWidth = helper.Scale(40);
        private readonly int m_nDeviceImageWidth = helper.Scale(16);

        /// <summary>
        /// Declared virtual rather than override, so it hides the base property. Only calls made
        /// through an AddreslistTreeNodeEx-typed reference see false.
        /// </summary>
        public virtual bool CanShowTip
        {
            get { return false; }
        }

        private void DrawSingleLine(MyGraphics mg, AddressListUserContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcDevice = default(MyRect), rcText = default(MyRect);

            rcItem.SplitH(m_nDeviceImageWidth, ref rcDevice, ref rcText);
            mg.DrawImageAlign(contact.GetDeviceImage, rcDevice, AlignH.Center, AlignV.Center, true);
            rcText = rcText.ShrinkLeft(helper.Scale(5));
            rcText = rcText.ShrinkTop(helper.Scale(3));
            mg.DrawStringSusoension(contact.GetNickName, rcText);
        }

        private void DrawDoubleLine(MyGraphics mg, AddressListUserContact contact)
        {
            MyRect rcItem = new MyRect(Bounds);

            MyRect rcPortrait = default(MyRect), rcTextInfo = default(MyRect), rcNameLine = default(MyRect),
                rcPhone = default(MyRect), rcDevice = default(MyRect), rcText = default(MyRect);

            // Takes a Scale(40) portrait column and insets the rest by Scale(5). The top half then
            // holds the device icon and nickname, and the bottom half holds the phone number.
            rcItem.SplitH(m_nPortraitImageWidth, ref rcPortrait, ref rcTextInfo);
            rcTextInfo = rcTextInfo.ShrinkLeft(helper.Scale(5));
            rcTextInfo.SplitV(ref rcNameLine, ref rcPhone);
            rcNameLine.SplitH(m_nDeviceImageWidth, ref rcDevice, ref rcText);
            rcText = rcText.ShrinkLeft(helper.Scale(5));

            mg.DrawImage(contact.GetUserFace, rcPortrait, true);
            mg.DrawStringSusoension(contact.GetPhoneNumber, rcPhone, 2, 0);
            mg.DrawImage(contact.GetDeviceImage, rcDevice, true);
            mg.DrawStringSusoension(contact.GetNickName, rcText);
        }

        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is AddressListUserContact);

            DrawBackground(mg, bSelected);

            AddressListUserContact c = (AddressListUserContact)Contact;

            bool fDoubleLine = this.IsDoubleLineMode;

            // Same unscaled 30-pixel cut-off as the other contact nodes.
            if (Bounds.Height < 30) fDoubleLine = false;


            if (fDoubleLine)
                DrawDoubleLine(mg, c);
            else
                DrawSingleLine(mg, c);
        }
    }

    public class RootTreeNodeEx : TreeNodeEx
    {
        public RootTreeNodeEx()
        {
        }

        /// <summary>
        /// Draws nothing.
        /// </summary>
        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
        }
    }
}
