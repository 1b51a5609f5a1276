// Stand-in for the Windows Mobile device API: one POOM phone contact (Poom.CPhoneContact),
// read from the in-memory store kept by PoomApi.
namespace Zenmevio.Client.Mobile.Api.Poom
{
    public class CPhoneContact
    {
        private PoomApi.PhoneRecord _record;

        private CPhoneContact(PoomApi.PhoneRecord record)
        {
            _record = record;
        }

        public static CPhoneContact Attach(System.IntPtr hContact)
        {
            lock (PoomApi.Sync)
            {
                // An unknown handle gives an empty contact.
                return new CPhoneContact(PoomApi.Lookup(hContact));
            }
        }

        public static CPhoneContact GetContactById(int id)
        {
            lock (PoomApi.Sync)
            {
                PoomApi.PhoneRecord r = PoomApi.ById(id);
                return r == null ? null : new CPhoneContact(r);
            }
        }

        public static CPhoneContact GetContactById(string id)
        {
            int n;
            return int.TryParse(id, out n) ? GetContactById(n) : null;
        }

        public string FullName
        {
            get { return GetValue((int)PHONEPROP.LAST_NAME) + GetValue((int)PHONEPROP.FIRST_NAME); }
        }

        public string MobileTelephoneNumber
        {
            get { return GetValue((int)PHONEPROP.MOBILE_TELEPHONE_NUMBER); }
        }

        public string HomeTelephoneNumber
        {
            get { return GetValue((int)PHONEPROP.HOME_TELEPHONE_NUMBER); }
        }

        public string Home2TelephoneNumber
        {
            get { return GetValue((int)PHONEPROP.HOME2_TELEPHONE_NUMBER); }
        }

        public string BusinessTelephoneNumber
        {
            get { return GetValue((int)PHONEPROP.BUSINESS_TELEPHONE_NUMBER); }
        }

        public string Business2TelephoneNumber
        {
            get { return GetValue((int)PHONEPROP.BUSINESS2_TELEPHONE_NUMBER); }
        }

        public string GetValue(int prop)
        {
            lock (PoomApi.Sync)
            {
                return _record == null ? "" : _record.Get((PHONEPROP)prop);
            }
        }

        public bool Edit()
        {
            // There is no edit dialog here: the contact is kept as it stands.
            lock (PoomApi.Sync)
            {
                return _record != null && PoomApi.IsSaved(_record);
            }
        }

        public void Detach()
        {
            _record = null;
        }

        public void Dispose()
        {
            _record = null;
        }
    }
}
