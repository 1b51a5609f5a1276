using System;
using System.Collections;


namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// One name/value pair of a phone contact field.
    /// </summary>
    public struct ContactNameValue
    {
        public string m_Name;
        public string m_Value;

        public ContactNameValue(string name, string value)
        {
            m_Name = name;
            m_Value = value;
        }
    };

    /// <summary>
    /// Contract for one phone contact: Load reads it from the device, and Save writes it back.
    /// </summary>
    public abstract class IPhoneContactNV
    {
        public abstract void Load(); // from phone to Phone
        public abstract void Save(); // from Phone to phone

        public abstract ArrayList GetList();
        /// <summary>
        /// The list holds ContactNameValue entries.
        /// </summary>
        public abstract void SetList(ArrayList list);// store ContactNameValue by a property
    }

    /// <summary>
    /// Read side of a contact backup. Indexes run from zero to GetCount() minus one.
    /// </summary>
    public abstract class IBackup
    {
        public abstract int GetCount();

        //Index is from zero! zero is the first, the same as IRestore! 
        public abstract IPhoneContactNV GetContact(int index);
    }

    /// <summary>
    /// Write side of a restore. Call BeginRestore first, then EndRestore with bCommit to keep or
    /// drop the changes.
    /// </summary>
    public abstract class IRestore
    {
        public abstract IPhoneContactNV CreateEmptyContact();

        public abstract bool BeginRestore();
        public abstract bool EndRestore(bool bCommit);
    }
}
