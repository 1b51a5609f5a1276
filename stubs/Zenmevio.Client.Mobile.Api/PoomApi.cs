// Stand-in for the Windows Mobile device API: the POOM phone contact store (Poom.PoomApi).
// Contacts live in memory for the whole process and start empty; callers add them with
// AddContact, ContactSetValueEx and SaveContact. Indexes count from 1, ids from 1, 0 means none.
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenmevio.Client.Mobile.Api.Poom
{
    public static class PoomApi
    {
        internal sealed class PhoneRecord
        {
            public int Id;
            public Dictionary<int, string> Values = new Dictionary<int, string>();

            public string Get(PHONEPROP prop)
            {
                string v;
                return Values.TryGetValue((int)prop, out v) ? v : "";
            }
        }

        private static readonly PHONEPROP[] PhoneProps =
        {
            PHONEPROP.MOBILE_TELEPHONE_NUMBER,
            PHONEPROP.HOME_TELEPHONE_NUMBER,
            PHONEPROP.HOME2_TELEPHONE_NUMBER,
            PHONEPROP.BUSINESS_TELEPHONE_NUMBER,
            PHONEPROP.BUSINESS2_TELEPHONE_NUMBER
        };

        internal static readonly object Sync = new object();
        private static readonly List<PhoneRecord> Saved = new List<PhoneRecord>();
        private static readonly Dictionary<IntPtr, PhoneRecord> Handles = new Dictionary<IntPtr, PhoneRecord>();
        private static int _nextId = 1;
        private static int _nextHandle = 1;

        public static bool OpenPoom(IntPtr hwnd)
        {
            return true;
        }

        public static void ClosePoom()
        {
        }

        public static int GetContactsCount()
        {
            lock (Sync)
            {
                return Saved.Count;
            }
        }

        public static int FindContactPhoneNumber(string phone)
        {
            return Find(phone, PhoneProps);
        }

        public static int FindContactMobilePhoneNumber(string phone)
        {
            return Find(phone, new PHONEPROP[] { PHONEPROP.MOBILE_TELEPHONE_NUMBER });
        }

        public static IntPtr AddContact()
        {
            lock (Sync)
            {
                return NewHandle(new PhoneRecord());
            }
        }

        public static bool ContactSetValueEx(IntPtr hContact, int prop, string value)
        {
            lock (Sync)
            {
                PhoneRecord r = Lookup(hContact);
                if (r == null)
                {
                    return false;
                }
                r.Values[prop] = value ?? "";
                return true;
            }
        }

        public static bool SaveContact(IntPtr hContact)
        {
            lock (Sync)
            {
                PhoneRecord r = Lookup(hContact);
                if (r == null)
                {
                    return false;
                }
                if (r.Id == 0)
                {
                    r.Id = _nextId++;
                    Saved.Add(r);
                }
                return true;
            }
        }

        public static int GetContactID(IntPtr hContact)
        {
            lock (Sync)
            {
                PhoneRecord r = Lookup(hContact);
                return r == null ? 0 : r.Id;
            }
        }

        public static bool EditContact(IntPtr hContact)
        {
            // There is no edit dialog here: the contact is kept as it stands.
            lock (Sync)
            {
                return Lookup(hContact) != null;
            }
        }

        public static bool DeleteContact(IntPtr hContact)
        {
            lock (Sync)
            {
                PhoneRecord r = Lookup(hContact);
                return r != null && Saved.Remove(r);
            }
        }

        public static void ReleaseContact(IntPtr hContact)
        {
            lock (Sync)
            {
                Handles.Remove(hContact);
            }
        }

        public static IntPtr GetContact_ByID(int id)
        {
            lock (Sync)
            {
                PhoneRecord r = ById(id);
                return r == null ? IntPtr.Zero : NewHandle(r);
            }
        }

        public static int GetContactID_ByIndex(int index)
        {
            lock (Sync)
            {
                PhoneRecord r = ByIndex(index);
                return r == null ? 0 : r.Id;
            }
        }

        public static bool ContactGetImportantValues_ById(int id, StringBuilder firstName, StringBuilder lastName, StringBuilder phoneNumber)
        {
            lock (Sync)
            {
                return Fill(ById(id), firstName, lastName, phoneNumber);
            }
        }

        public static bool ContactGetImportantValues_ByIndex(int index, ref int id, StringBuilder firstName, StringBuilder lastName, StringBuilder phoneNumber)
        {
            lock (Sync)
            {
                PhoneRecord r = ByIndex(index);
                if (!Fill(r, firstName, lastName, phoneNumber))
                {
                    return false;
                }
                id = r.Id;
                return true;
            }
        }

        internal static PhoneRecord Lookup(IntPtr hContact)
        {
            PhoneRecord r;
            return Handles.TryGetValue(hContact, out r) ? r : null;
        }

        internal static PhoneRecord ById(int id)
        {
            return id == 0 ? null : Saved.Find(r => r.Id == id);
        }

        internal static bool IsSaved(PhoneRecord r)
        {
            return Saved.Contains(r);
        }

        private static PhoneRecord ByIndex(int index)
        {
            return index >= 1 && index <= Saved.Count ? Saved[index - 1] : null;
        }

        private static IntPtr NewHandle(PhoneRecord r)
        {
            IntPtr h = new IntPtr(_nextHandle++);
            Handles[h] = r;
            return h;
        }

        private static int Find(string phone, PHONEPROP[] props)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return 0;
            }
            string wanted = phone.Trim();
            lock (Sync)
            {
                foreach (PhoneRecord r in Saved)
                {
                    foreach (PHONEPROP p in props)
                    {
                        if (r.Get(p).Trim() == wanted)
                        {
                            return r.Id;
                        }
                    }
                }
            }
            return 0;
        }

        private static bool Fill(PhoneRecord r, StringBuilder firstName, StringBuilder lastName, StringBuilder phoneNumber)
        {
            if (r == null)
            {
                return false;
            }
            // The phone number is the mobile number, else the first other number set.
            string phone = "";
            foreach (PHONEPROP p in PhoneProps)
            {
                phone = r.Get(p);
                if (phone.Length > 0)
                {
                    break;
                }
            }
            firstName.Length = 0;
            firstName.Append(r.Get(PHONEPROP.FIRST_NAME));
            lastName.Length = 0;
            lastName.Append(r.Get(PHONEPROP.LAST_NAME));
            phoneNumber.Length = 0;
            phoneNumber.Append(phone);
            return true;
        }
    }
}
