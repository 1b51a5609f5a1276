/*
 * A message-history Contact that hides GetNickName with a pass-through to the base property and
 * hides GetUserFace with the fixed "d_sms" resource image.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    using System.Drawing;

    public class MessageHistoryBuddyContact : Contact
    {
        public MessageHistoryBuddyContact()
        { }
        new public string GetNickName
        {
            get
            {
                return base.GetNickName;
            }
        }
        new public Image GetUserFace
        {
            get
            {
                return ToolsUtility.GetResourceImage("d_sms");
            }
        }
    }
}
