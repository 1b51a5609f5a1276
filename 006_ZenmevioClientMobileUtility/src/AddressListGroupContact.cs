/*
 * Group entry of the address list whose Count is looked up once from the PoomLogic singleton and
 * then cached, unless it is set directly.
 */
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
    public class AddressListGroupContact : Contact
    {
        private int _count;
        public string GetNickName
        {
            get { return base.GetNickName; }
        }
        public int Count
        {
            get 
            {
                // Zero means not yet loaded, so a real count of zero repeats the lookup on every
                // read, and setting Count to 0 forces a new lookup.
                if (_count == 0)
                    _count = Zenmevio.Client.Mobile.Poom.PoomLogic.GetPoomLogicInstance().GetAddressListCount;
                return _count;
            }
            set { _count = value; }
        }
    }
}
