/*
 * A message-history Contact whose GetNickName hides the base property and returns its value
 * unchanged.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class MessageHistoryGroupContact : Contact
    {
        public MessageHistoryGroupContact()
        {
        }

        new public string GetNickName
        {
            get
            {
                return base.GetNickName;
            }
        }
    }
}
