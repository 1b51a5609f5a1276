/*
 * A singleton that handles phone address-book work. The private constructor opens the phone store
 * through PoomInterface when GetPoomLogicInstance first creates the instance. Lookups go through
 * CPhoneContact, loaded by a numeric or string id, and read FullName or the five phone fields from
 * it. Additions go through PoomInterface.Add_Edit_Contact, and the result is then filled in by
 * _InitContactBase. Most public methods catch every exception and return an empty string, null,
 * false or a partly built collection.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System;
    using System.Collections.Specialized;

    using Zenmevio.Client.Mobile.Api.Poom;
    using Zenmevio.Client.Mobile.Utility.ZenmevioUtil;
    using Zenmevio.Client.Mobile.Utility;
    using StringTable = Zenmevio.Client.Mobile.Utility.StringTable;

    public class PoomLogic
    {
        /// <summary>单例模式的全局变量
        /// </summary>
        static PoomLogic _poomLogic;

        /// <summary>构造函数: 连接Poom数据源
        /// </summary>
        private PoomLogic()
        {
            // Connects to the phone store once for the life of the singleton and passes a zero
            // window handle.
            PoomInterface.Open(IntPtr.Zero);
        }

        /// <summary>获得本类的实例
        /// </summary>
        /// <returns>PoomLogic实例</returns>
        public static PoomLogic GetPoomLogicInstance()
        {
            if (_poomLogic == null)
                _poomLogic = new PoomLogic();
            return _poomLogic;
        }

        /// <summary>根据手机号,执行查询PIM数据库中是否存在
        /// </summary>
        /// <param name="phone">要查询的手机号</param>
        /// <returns>假如查询到返回通讯录名字，否则返回empty</returns>
        public string GetAddressListNameByPhoneNumber(string phone)
        {
            string name = string.Empty;
            try
            {
                // An id of 0 means no contact matched, and the name stays empty.
                int id = PoomInterface.QueryContactIdByPhoneNumber(phone);
                if (id != 0)
                {
                    CPhoneContact photogrp = CPhoneContact.GetContactById(id);
                    if (photogrp != null)
                    {
                        name = photogrp.FullName;
                        photogrp.Dispose();
                    }
                }
            }
            catch
            { }

            return name;
        }

        /// <summary>返回通讯录持有联系人的数目
        /// </summary>
        public int GetAddressListCount
        {
            get
            {
                int totalcount = PoomInterface.ContactsCount;
                return totalcount;
            }
        }

        /// <summary>
        /// 将一个Poom联系人初始化为本地使用的联系人，填充所有字段
        /// </summary>
        /// <param name="contact">初始化对象</param>
        private void _InitContactBase(CFetionContact contact)
        {
            // A null contact is ignored.
            if (contact != null)
            {
                // Copies the lazily loaded values into the inherited fields; reading FullName
                // loads the contact if it is not loaded yet. _PhoneColl can end up null, because
                // GetContactAllPhoneNumberById returns null when it catches an exception.
                contact.name = contact.FullName;
                contact._type = AddressListType.addressList;
                contact._id = contact.Id;
                contact._PhoneColl = GetContactAllPhoneNumberById(contact._id.ToString());
            }
        }

        /// <summary>创建通讯录联系人集合
        /// </summary>
        public HybridDictionary CreateAddressListContactColl()
        {
            int totalcount = PoomInterface.ContactsCount;
            // An empty store returns null instead of an empty dictionary, so callers must handle
            // both null and empty.
            if (totalcount == 0)
                return null;
            HybridDictionary localAddressListcoll = new HybridDictionary();
            try
            {
                // Indexes are 1-based and run up to totalcount inclusive: three contacts give
                // indexes 1, 2 and 3.
                int i = 1;
                CFetionContact contact;
                for (; i <= totalcount; i++)
                {
                    // Contacts whose load fails come back null and are skipped, so the dictionary
                    // can hold fewer than totalcount entries.
                    contact = CFetionContact.GetByIndex(i, true);
                    if (contact != null)
                    {
                        _InitContactBase(contact);
                        // Keyed by the id as a string. HybridDictionary.Add throws
                        // ArgumentException on a duplicate key, which the catch below absorbs.
                        localAddressListcoll.Add(contact.Id.ToString(), contact);

                    }
                }
            }
            catch (Exception e)
            {
                string str = e.Message;
            }
            // Any exception ends the loop, and the dictionary built up to that point is still
            // returned.
            return localAddressListcoll;
        }

        /// <summary>执行查询PIM数据库是否存在该KeyID对应的手机联系人
        /// </summary>
        /// <param name="strid">要查询的KeyId</param>
        /// <returns>存在or不存在</returns>
        public bool IsHadMobileNumberById(string strid)
        {
            bool find = false;
            try
            {
                CPhoneContact photogrp = CPhoneContact.GetContactById(strid);
                if (photogrp != null)
                {
                    // Only the mobile field counts here. IsHadPhoneNumberById also accepts
                    // business and home numbers.
                    if (!ZenmevioStringUtil.IsStringEmpty(photogrp.MobileTelephoneNumber))
                        find = true;

                    photogrp.Dispose();
                }
            }
            catch
            { }
            return find;
        }

        /// <summary>执行查询PIM数据库是否存在该KeyID对应的手机联系人
        /// </summary>
        /// <param name="keyid">要查询的KeyId</param>
        /// <returns>存在or不存在</returns>
        public bool IsHadPhoneNumberById(string keyid)
        {
            try
            {
                CPhoneContact contactitem = CPhoneContact.GetContactById(keyid);
                if (contactitem != null)
                {
                    // Checks mobile, business, business2, home and home2 in that order and returns
                    // true at the first non-empty one. Any exception gives false.
                    if (!ZenmevioStringUtil.IsStringEmpty(contactitem.MobileTelephoneNumber))
                        return true;
                    if (!ZenmevioStringUtil.IsStringEmpty(contactitem.BusinessTelephoneNumber))
                        return true;
                    if (!ZenmevioStringUtil.IsStringEmpty(contactitem.Business2TelephoneNumber))
                        return true;
                    if (!ZenmevioStringUtil.IsStringEmpty(contactitem.HomeTelephoneNumber))
                        return true;
                    if (!ZenmevioStringUtil.IsStringEmpty(contactitem.Home2TelephoneNumber))
                        return true;
                    contactitem.Dispose();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>获得指定节点Botton画圆圈代表的cotact数据结构
        /// </summary>
        /// <param name="nodeContactTag">指定的绑定数据结构节点</param>
        public AddressListContactBase GetAddressListInfoByNodeContactTag(Contact nodeContactTag)
        {
            AddressListContactBase contact = new AddressListContactBase();
            // The contact's _Uri must hold a decimal contact id. int.Parse throws otherwise, and
            // this method has no catch, so the exception reaches the caller.
            int id = int.Parse(nodeContactTag._Uri);
            CPhoneContact photogrp = CPhoneContact.GetContactById(id);
            if (photogrp != null)
            {
                // Only name and _id are filled in. phoneNumber and _PhoneColl stay unset.
                contact.name = photogrp.FullName;
                contact._id = id;
                photogrp.Dispose();
                return contact;
            }
            else
                return null;
        }

        /// <summary>从联系人信息中取出指定的电话号码
        /// </summary>
        /// <param name="phonenumber">指定的电话号码</param>
        /// <param name="type">电话号码的类型</param>
        /// <param name="myPhoneNumberColl">电话号码集合</param>
        private void GetPhoneNumberFormLocation(string phonenumber, ContactPhoneNumberType type, HybridDictionary myPhoneNumberColl)
        {
            // Skips null and empty numbers. The key is the label from MakeUpPhoneString. Add
            // throws if the collection already holds that label, for example when the same coll is
            // passed to DisplayAddressListEdit twice.
            if (phonenumber != "" && phonenumber != null)
                myPhoneNumberColl.Add(MakeUpPhoneString(type), phonenumber);
        }


        /// <summary>获得联系人的所有电话号码,返回HybridDictionary 键为string 值为string
        /// </summary>
        /// <param name="keyId">编号</param>
        public HybridDictionary GetContactAllPhoneNumberById(string keyId)
        {
            HybridDictionary addressListCollection = new HybridDictionary();
            try
            {
                // A missing contact gives an empty collection, and an exception gives null.
                // Example: a contact with a mobile and a home number gives two entries, keyed by
                // the mobile and home labels.
                CPhoneContact photogrp = CPhoneContact.GetContactById(keyId);
                if (photogrp != null)
                {
                    GetPhoneNumberFormLocation(photogrp.MobileTelephoneNumber, ContactPhoneNumberType.MobileTelephoneNumber, addressListCollection);
                    GetPhoneNumberFormLocation(photogrp.BusinessTelephoneNumber, ContactPhoneNumberType.BusinessTelephoneNumber, addressListCollection);
                    GetPhoneNumberFormLocation(photogrp.Business2TelephoneNumber, ContactPhoneNumberType.Business2TelephoneNumber, addressListCollection);
                    GetPhoneNumberFormLocation(photogrp.HomeTelephoneNumber, ContactPhoneNumberType.HomeTelephoneNumber, addressListCollection);
                    GetPhoneNumberFormLocation(photogrp.Home2TelephoneNumber, ContactPhoneNumberType.Home2TelephoneNumber, addressListCollection);
                    photogrp.Dispose();
                }

                return addressListCollection;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>形成匹配MessageSurf的电话组合项
        /// </summary>
        /// <param name="type">电话号码类型</param>
        private string MakeUpPhoneString(ContactPhoneNumberType type)
        {
            // A type not listed in the switch leaves the label empty.
            string str = string.Empty;
            switch (type)
            {
                case ContactPhoneNumberType.MobileTelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Mobile_Telephone_Number;
                    break;
                case ContactPhoneNumberType.CompanyTelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Company_Telephone_Number;
                    break;
                case ContactPhoneNumberType.BusinessTelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Business_Telephone_Number;
                    break;
                case ContactPhoneNumberType.Business2TelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Business2_Telephone_Number;
                    break;
                case ContactPhoneNumberType.HomeTelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Home_Telephone_Number;
                    break;
                case ContactPhoneNumberType.Home2TelephoneNumber:
                    str = StringTable.frmPhoneSelectText.Combox_Home2_Telephone_Number;
                    break;
            }
            return str;
        }

        /// <summary>
        /// 显示指定联系人
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="coll">返回添加的多个联系方式选项</param>
        /// <returns>返回联系人姓名</returns>
        public string DisplayAddressListEdit(string keyId, HybridDictionary coll)
        {
            try
            {
                CPhoneContact photogrp = CPhoneContact.GetContactById(keyId);
                if (photogrp != null)
                {
                    // If Edit returns false, the method returns null and coll is untouched. If it
                    // returns true, the numbers as they stand after editing are added to coll and
                    // the contact's FullName is returned.
                    if (photogrp.Edit())
                    {
                        GetPhoneNumberFormLocation(photogrp.MobileTelephoneNumber, ContactPhoneNumberType.MobileTelephoneNumber, coll);
                        GetPhoneNumberFormLocation(photogrp.BusinessTelephoneNumber, ContactPhoneNumberType.BusinessTelephoneNumber, coll);
                        GetPhoneNumberFormLocation(photogrp.Business2TelephoneNumber, ContactPhoneNumberType.Business2TelephoneNumber, coll);
                        GetPhoneNumberFormLocation(photogrp.HomeTelephoneNumber, ContactPhoneNumberType.HomeTelephoneNumber, coll);
                        GetPhoneNumberFormLocation(photogrp.Home2TelephoneNumber, ContactPhoneNumberType.Home2TelephoneNumber, coll);
                        return photogrp.FullName;
                    }
                }
            }
            catch
            { }

            return null;
        }

        /// <summary>检验这个电话号码是否合法
        /// </summary>
        /// <param name="strTel">检验的电话号</param>
        private bool IsTelNumberVaild(string strTel)
        {
            // Accepts only strings made of the digits 0–9: "123" passes, while "+123", "12-3" and
            // "" fail. A null argument throws, because the method has no try block.
            if (strTel.Length == 0)
                return false;
            int i = 0;
            for (i = 0; i < strTel.Length; i++)
            {
                if (strTel[i] > '9' || strTel[i] < '0')
                    return false;
            }
            return true;
        }

        /// <summary>建立通讯薄联系人 对话框
        /// </summary>
        public CFetionContact AddContactAddressList(bool isSaveToSim)
        {
            try
            {
                // 可选择保存在手机软件还是SIM卡
                if(isSaveToSim)
                {
                    // Saving to the SIM returns null at once, and nothing is written.
                    return  null;
                }
                // No pre-filled values, so the contact holds whatever is entered during
                // EditContact.
                CFetionContact addresslistcontact = PoomInterface.Add_Edit_Contact(null, null);
                if (addresslistcontact != null)
                {
                    _InitContactBase(addresslistcontact);
                    return addresslistcontact;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>从底层调用添加联系人到通讯录
        /// </summary>
        /// <param name="name">姓名</param>
        /// <param name="mobile">手机号</param>
        public CFetionContact AddContactToAddressList(string name, string mobile)
        {
            try
            {
                // Add_Edit_Contact takes the mobile number first and the name second, the reverse
                // of this method's parameter order.
                CFetionContact addresslistcontact = PoomInterface.Add_Edit_Contact(mobile, name);
                if (addresslistcontact != null)
                {
                    _InitContactBase(addresslistcontact);
                    return addresslistcontact;
                }
            }
            catch
            { }
            return null;

        }

        /// <summary>从通话记录添加联系人,默认名称为手机号
        /// </summary>
        /// <param name="mobile">手机号</param>
        public string AddContactToAddressListFromCalledHistory(string mobile)
        {
            try
            {
                // The number is used as both name and mobile number. Since the name goes into the
                // first-name field, FullName returns that number unless it is changed during
                // editing.
                CFetionContact addresslistcontact = AddContactToAddressList(mobile, mobile);
                if (addresslistcontact != null)
                    return addresslistcontact.FullName;
            }
            catch
            { }
            return string.Empty;
        }

        /// <summary>从通讯录中删除指定的通讯录联系人
        /// </summary>
        /// <param name="baseContact">通讯录联系人基类信息</param>
        public bool DeleteContactFromAddressList(AddressListContactBase baseContact)
        {
            try
            {
                // Only phone-store entries are deleted. Any other type, such as a SIM entry,
                // returns true without touching anything.
                if (baseContact._type == AddressListType.addressList)
                {
                    IntPtr hContact = PoomApi.GetContact_ByID(baseContact._id);
                    if (hContact != IntPtr.Zero)
                    {
                        bool bdelete = false;
                        bdelete = PoomApi.DeleteContact(hContact);
                        // The handle is released whether or not the delete succeeded, and the
                        // delete result is returned.
                        PoomApi.ReleaseContact(hContact);
                        hContact = IntPtr.Zero;
                        return bdelete;
                    }
                }
                else // 暂时不提供SIM卡联系人操作
                    return true;
            }
            catch
            { }
            // A zero handle or any exception gives false.
            return false;
        }
    }
}
