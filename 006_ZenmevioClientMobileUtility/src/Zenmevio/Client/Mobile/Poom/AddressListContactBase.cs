/*
 * A minimal address-book entry used for both phone-store and SIM contacts. _type records the
 * source: PoomLogic sets addressList and SimInterface sets sim.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System.Collections.Specialized;
    using Zenmevio.Client.Mobile.Utility;

    public class AddressListContactBase
    {
        public string phoneNumber;
        public string name;
        public int _id;
        public AddressListType _type;                    //源于sim?  还是  手机       

        public HybridDictionary _PhoneColl;
        public AddressListContactBase()
        {
        }
    }
}
