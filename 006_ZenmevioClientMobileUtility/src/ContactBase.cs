/*
 * Fields shared by contacts and groups: friend type, local and remote nicknames, the identifying
 * URI, grouping type, local-name and address-book flags, the address-book phone collection and two
 * permission options. All fields are public. Only _friendsType, _groupingType and _IsLocalName
 * have initialisers.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    using System.Collections.Specialized;

    /// <summary>
    /// Contact 的基类
    /// 包含修改MessagePool和DataProvider里好友以及组需要的相同属性。
    /// </summary>
    public class ContactBase
    {
        public FriendsType _friendsType = FriendsType.UnKnown;    //基础标准信息资料

        public string _locationName;                              //本地昵称（备注昵称） 
        public string _nickName;                                  //酷族昵称
        /// <summary>
        /// Contact.GetBuddyFetionId and _Domain parse this string as a URI.
        /// PoomLogic.GetAddressListInfoByNodeContactTag parses it with int.Parse, so there it must
        /// hold a decimal contact id.
        /// </summary>
        public string _Uri;                                       //请求是要用  "由设备类型:address@Domain”形成的（酷族号标识），这个很重要
        /// <summary>
        /// Defaults to Contacts.
        /// </summary>
        public GroupType _groupingType = GroupType.Contacts;      //分组类型，默认为联系人

        public bool _IsLocalName = false;										 // 是否设置了本地昵称
        public AddressListType _addressListType;                                 // 地址本的类型，是sim卡还是手机联系人
        public bool _isAddressListContactAndFetionBuddy;                         // 是否是本地联系人和KUKE关系人
        public HybridDictionary _AddressListPhoneColl;                           // 地址簿联系人集合
        public OptionType m_VoiceClip;									       //截取权限
        public OptionType m_SharedContent;                                     //发布权限
    }
}
