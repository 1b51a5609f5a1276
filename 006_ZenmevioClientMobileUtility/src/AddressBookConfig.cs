/*
 * Holds one address-book configuration: a version string, a state code and a Hashtable mFiedHas.
 * The constructor creates mFiedHas empty, so callers can add entries to it without a null check.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    using System;
    using System.Collections;

    public class AddressBookConfig
    {
        private String _sVersion;
        private int _nStateCode;
        public Hashtable mFiedHas;

        public String sVersion
        {
            get { return _sVersion; }
            set { this._sVersion = value; }
        }
        public int nStateCode
        {
            get { return _nStateCode; }
            set { this._nStateCode = value; }
        }

        public AddressBookConfig()
        {
            mFiedHas = new Hashtable();
        }
    }
}
