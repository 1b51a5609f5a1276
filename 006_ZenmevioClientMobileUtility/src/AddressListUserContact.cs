/*
 * Person entry of the address list that picks a phone number from the inherited phone collection,
 * returns fixed device and face images, and shows placeholder text when the nick name is empty.
 */
using System.Collections;
using System.Drawing;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
    public class AddressListUserContact : Contact
    {

        public string GetPhoneNumber
        {
            get
            {
                // Returns the first non-empty string value in enumeration order; a null or empty
                // collection, or one with no non-empty string, yields string.Empty.
                if (_AddressListPhoneColl != null && _AddressListPhoneColl.Count != 0)
                {
                    foreach (DictionaryEntry entry in _AddressListPhoneColl)
                    {
                        if (entry.Value is string && (entry.Value as string).Length > 0)
                            return entry.Value as string;
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
        }

        public Image GetDeviceImage
        {
            get { return ToolsUtility.GetResourceImage("d_sms"); }
        }

        public Image GetUserFace
        {
            get { return ToolsUtility.GetResourceImage("Chat_Single"); }
        }
        public string GetNickName
        {
            get
            {
                // A null or empty base name falls back to the fixed placeholder text.
                if(base.GetNickName != null && base.GetNickName.Length > 0)
                    return base.GetNickName;
                return "<未命名>";
            }
        }
    }
}
