/*
 * Static wrapper over PoomApi for the phone contact store. It opens and closes the connection,
 * counts contacts, looks up contact ids by phone number and adds contacts. _bOpened records
 * whether Open succeeded, so Close calls ClosePoom only once per successful open. Add_Edit_Contact
 * creates a contact, fills in the values it is given, saves it, passes it to PoomApi.EditContact,
 * and deletes it if every name and phone field is empty. It then loads the result through
 * CFetionContact.GetById.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System;
    using System.Windows.Forms;

    using Zenmevio.Client.Mobile.Api.Poom;

    public class PoomInterface
    {
        private static int _dllVersion;   //dll版本
        private static bool _bOpened;     // 是否打开了

        public static bool Open(IntPtr hwnd)
        {
            if (PoomApi.OpenPoom(hwnd))
            {
                _bOpened = true;
                return true;
            }
            else
                return false;
        }

        public static void Close()
        {
            // Skips ClosePoom when no open succeeded or when Close has already run.
            if (_bOpened)
            {
                PoomApi.ClosePoom();
                _bOpened = false;
            }
        }

        public static int ContactsCount
        {
            get
            {
                return PoomApi.GetContactsCount();
            }
        }

        public static int QueryContactIdByPhoneNumber(string phone)
        {
            // PoomLogic treats a returned id of 0 as no match.
            return PoomApi.FindContactPhoneNumber(phone);
        }

        public static int QueryContactIdByMobilePhoneNumber(string phone)
        {
            return PoomApi.FindContactMobilePhoneNumber(phone);
        }

        public static CFetionContact Add_Edit_Contact(string mobilephonenumber, string name)
        {
            // Both an id of 0 and any exception end in null.
            try
            {
                int id = _Add_Edit(mobilephonenumber, name);
                if (id != 0)
                    return CFetionContact.GetById(id, true);
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Reads nine fields: first, last, middle and nick names plus five phone numbers. The
        /// contact counts as empty only when all nine are empty. Detach is called before returning;
        /// the handle is released by _Add_Edit.
        /// </summary>
        private static bool IsEmptyContact(IntPtr hc)
        {
            CPhoneContact c = CPhoneContact.Attach(hc);
            string s = c.GetValue((int)PHONEPROP.FIRST_NAME) + c.GetValue((int)PHONEPROP.LAST_NAME) +
                c.GetValue((int)PHONEPROP.MIDDLE_NAME) + c.GetValue((int)PHONEPROP.NICKNAME) +
                c.GetValue((int)PHONEPROP.MOBILE_TELEPHONE_NUMBER) + c.GetValue((int)PHONEPROP.HOME_TELEPHONE_NUMBER) +
                c.GetValue((int)PHONEPROP.HOME2_TELEPHONE_NUMBER) + c.GetValue((int)PHONEPROP.BUSINESS_TELEPHONE_NUMBER) +
                c.GetValue((int)PHONEPROP.BUSINESS2_TELEPHONE_NUMBER);
            c.Detach();

            return s.Length == 0;
        }

        private static int _Add_Edit(string mobilephonenumber, string name)
        {
            IntPtr hContact = PoomApi.AddContact();
            if (hContact != IntPtr.Zero)
            {
                // Null arguments leave the matching field untouched, so Add_Edit_Contact(null,
                // null) creates a contact with no pre-filled values.
                if (mobilephonenumber != null)
                    PoomApi.ContactSetValueEx(hContact,
                        (int)PHONEPROP.MOBILE_TELEPHONE_NUMBER, mobilephonenumber);

                if (name != null)
                    PoomApi.ContactSetValueEx(hContact, (int)PHONEPROP.FIRST_NAME, name);

                // The id is read after SaveContact and before EditContact. The emptiness check
                // runs after EditContact, so it judges the contact as it stands once EditContact
                // returns.
                PoomApi.SaveContact(hContact);
                int id = PoomApi.GetContactID(hContact);
                PoomApi.EditContact(hContact);

                if (IsEmptyContact(hContact))
                {
                    // Deletes the empty contact, shows a message box, and sets id to 0, so
                    // Add_Edit_Contact returns null.
                    PoomApi.DeleteContact(hContact);
                    MessageBox.Show("您的输入缺少必要信息。添加联系人失败！");
                    id = 0;
                }

                // The handle is released on both the kept and the deleted path.
                PoomApi.ReleaseContact(hContact);
                hContact = IntPtr.Zero;

                return id;
            }
            else
                return 0;
        }
    }
}
