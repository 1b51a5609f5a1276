/*
 * Connects the backup and restore interfaces to the POOM contact store through PoomApi. PoomBackup
 * hands out PoomContactNV objects by index, and Load reads a fixed set of nine properties of each
 * contact into name/value pairs. PoomRestore creates empty contacts whose first Save adds a new
 * store entry and reports the new id back. This lets EndRestore(false) delete exactly those
 * entries, so the expected order is BeginRestore, then the Saves, then EndRestore. Each contact
 * handle is fetched and released within the same method.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System;
    using System.Collections;

    using Zenmevio.Client.Mobile.Api.Poom;
    using Zenmevio.Client.Mobile.Utility;

    /// <summary>
    /// One POOM phone contact as name/value pairs, named as the POOM contact properties are
    /// (FirstName, MobileTelephoneNumber, ...), the names the address-book config maps.
    /// </summary>
    public class PoomContactNV : IPhoneContactNV
    {
        /// <summary>
        /// _strNames and _enmProps are parallel arrays: the name at index i maps to the property at
        /// index i, so both must be changed together.
        /// </summary>
        private static readonly string[] _strNames = { "FirstName", "LastName", "MiddleName", "Nickname", "MobileTelephoneNumber",
            "HomeTelephoneNumber", "Home2TelephoneNumber", "BusinessTelephoneNumber", "Business2TelephoneNumber" };
        private static readonly PHONEPROP[] _enmProps = { PHONEPROP.FIRST_NAME, PHONEPROP.LAST_NAME, PHONEPROP.MIDDLE_NAME, PHONEPROP.NICKNAME,
            PHONEPROP.MOBILE_TELEPHONE_NUMBER, PHONEPROP.HOME_TELEPHONE_NUMBER, PHONEPROP.HOME2_TELEPHONE_NUMBER,
            PHONEPROP.BUSINESS_TELEPHONE_NUMBER, PHONEPROP.BUSINESS2_TELEPHONE_NUMBER };

        private int _id;
        private ArrayList _arlList = new ArrayList();
        private PoomRestore _objRestore;

        /// <summary>
        /// The contact with this POOM id; 0 for a new one, which Save adds to the store.
        /// </summary>
        public PoomContactNV(int id, PoomRestore restore)
        {
            _id = id;
            _objRestore = restore;
        }

        public override void Load()
        {
            IntPtr hContact = PoomApi.GetContact_ByID(_id);
            CPhoneContact objContact = CPhoneContact.Attach(hContact);
            // Load replaces the list, so pairs set earlier through SetList are discarded.
            _arlList = new ArrayList();
            for (int i = 0; i < _enmProps.Length; i++)
                _arlList.Add(new ContactNameValue(_strNames[i], objContact.GetValue((int)_enmProps[i])));
            objContact.Detach();
            PoomApi.ReleaseContact(hContact);
        }

        public override void Save()
        {
            IntPtr hContact = _id == 0 ? PoomApi.AddContact() : PoomApi.GetContact_ByID(_id);
            foreach (ContactNameValue val in _arlList)
            {
                // Names are matched exactly against the nine names; a pair with any other name is
                // skipped and not written.
                int index = Array.IndexOf(_strNames, val.m_Name);
                if (index >= 0)
                    PoomApi.ContactSetValueEx(hContact, (int)_enmProps[index], val.m_Value);
            }
            PoomApi.SaveContact(hContact);
            // Only the first Save of a contact created with id 0 reports the new id. After that
            // _id holds the store id, so a later Save updates the same contact instead of adding
            // another.
            if (_id == 0 && _objRestore != null)
                _objRestore.Added(PoomApi.GetContactID(hContact));
            _id = PoomApi.GetContactID(hContact);
            PoomApi.ReleaseContact(hContact);
        }

        public override ArrayList GetList()
        {
            // The live list is returned, not a copy, so a caller's changes are written by the next
            // Save.
            return _arlList;
        }

        public override void SetList(ArrayList list)
        {
            _arlList = list;
        }
    }

    /// <summary>
    /// Backs up the POOM phone contacts, counted from 0 in the store's order.
    /// </summary>
    public class PoomBackup : IBackup
    {
        public override int GetCount()
        {
            return PoomInterface.ContactsCount;
        }

        public override IPhoneContactNV GetContact(int index)
        {
            // POOM indexes count from 1.
            return new PoomContactNV(PoomApi.GetContactID_ByIndex(index + 1), null);
        }
    }

    /// <summary>
    /// Restores contacts into the POOM store; EndRestore(false) deletes the ones added since
    /// BeginRestore.
    /// </summary>
    public class PoomRestore : IRestore
    {
        private ArrayList _arlAdded = new ArrayList();

        public override IPhoneContactNV CreateEmptyContact()
        {
            return new PoomContactNV(0, this);
        }

        public override bool BeginRestore()
        {
            // Ids from an earlier run are dropped, so a rollback touches only contacts added in
            // this run.
            _arlAdded.Clear();
            return true;
        }

        public override bool EndRestore(bool bCommit)
        {
            if (!bCommit)
            {
                // Rollback deletes only the added contacts; existing contacts that Save overwrote
                // keep their new values.
                foreach (int id in _arlAdded)
                {
                    IntPtr hContact = PoomApi.GetContact_ByID(id);
                    PoomApi.DeleteContact(hContact);
                    PoomApi.ReleaseContact(hContact);
                }
            }
            // The list is emptied after both commit and rollback, so a second EndRestore deletes
            // nothing.
            _arlAdded.Clear();
            return true;
        }

        internal void Added(int id)
        {
            _arlAdded.Add(id);
        }
    }
}
