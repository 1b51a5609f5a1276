/*
 * Turns contact-related MCP response bodies into client objects. Each public method calls
 * RefreshReader, walks the body with Read, and acts only on element nodes whose Element matches a
 * constant for that response. Contact lists come back as Hashtables keyed by contact URI, keeping
 * the first entry for each URI. Deletions come back as string arrays of URIs in document order,
 * with the list version passed out through a ref parameter, and add and set responses fill a
 * single UserInfo. Every method wraps its scan in an empty catch, so a failure partway returns
 * whatever was gathered before it.
 */
using System;
using System.Collections;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using McpAttribute = Zenmevio.Client.Net.Mcp.Attribute;
using McpElement = Zenmevio.Client.Net.Mcp.Element;
namespace Zenmevio.Client.Net.App
{
    public partial class McpResponseBuilder
    {
        /// <summary>
        /// 获取联系人
        /// </summary>
        public Hashtable GetContactsInfo(McpBody p_objMcpBody)
        {
            // Builds a table from URI to UserInfo for a full contacts-info response. A CONTACT
            // element starts a new UserInfo, and the PERSONAL and MOBILE_DEVICE elements after it
            // fill that same object. So a contact is only complete when the next CONTACT begins or
            // the scan ends, which is why it is stored at those two points rather than when it is
            // created.
            Hashtable returnData = new Hashtable();
            // Every parser here calls RefreshReader before its first Read. Here the call sits
            // outside the try, so anything it throws is not swallowed by the empty catch.
            p_objMcpBody.RefreshReader();
            // has_item turns true at the first CONTACT and never turns back, so it is true exactly
            // when userInfo_temp holds a contact waiting to be stored.
            bool has_item = false;
            UserInfo userInfo_temp = null;
            try
            {
                // Read advances one fragment at a time, and each fragment's data is taken from
                // CurrentFragment.Attributes. Non-element nodes are skipped by the check below.
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // A new CONTACT closes the previous one: the pending UserInfo is added
                        // before it is replaced. Trace A, B, A: A is stored when B starts, B is
                        // stored when the second A starts, and the second A is dropped after the
                        // loop because its URI is already a key. So the first occurrence wins.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetContactsInfo_CONTACT)
                        {
                            if (has_item == true)
                            {
                                // Contains guards the Add, since Hashtable.Add throws on a
                                // duplicate key. A pending contact with a null URI makes Contains
                                // throw, which the empty catch turns into an early end of the
                                // scan.
                                if (!returnData.Contains(userInfo_temp.contact._Uri))
                                    returnData.Add(userInfo_temp.contact._Uri, userInfo_temp);
                            }
                            userInfo_temp = new UserInfo();
                            has_item = true;
                            // as string gives null when the lookup yields nothing or a non-string
                            // value, so a missing URI attribute leaves _Uri null.
                            userInfo_temp.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_URI] as string;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetContactsInfo_PERSONAL)
                        {
                            // PERSONAL writes into the contact opened by the last CONTACT. If one
                            // arrives before any CONTACT, userInfo_temp is still null, the
                            // assignment throws, and the scan ends with what was already
                            // collected.
                            userInfo_temp.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_VERSION] as string;
                            userInfo_temp.Name = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_NAME] as string;
                            userInfo_temp.contact.MobileNo = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_MOBILE_NO] as string;
                            userInfo_temp.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_NICKNAME] as string;
                            // Gender, lunar animal, horoscope and blood type arrive as codes and
                            // are mapped to client values by SipcCodeDefine before being stored.
                            userInfo_temp.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_GENDER] as string);
                            // A birthday-valid flag of exactly "0" blanks the date. A missing flag
                            // or any other value keeps the BIRTH_DATE text, so validity is then
                            // decided from the date text itself.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_BIRTHDAY_VALID] != null && p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_BIRTHDAY_VALID].ToString() == "0")
                            {
                                userInfo_temp.BirthDate = string.Empty;
                            }
                            else
                            {
                                userInfo_temp.BirthDate = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_BIRTH_DATE] as string;
                            }
                            // IsDate is the final test: an empty or null date, or text that does
                            // not parse as a date, gives birthday_valid false and leaves age
                            // unset. Example: flag "1" with BIRTH_DATE "1990-05-01" parses, so age
                            // is computed and birthday_valid is true. Flag "0" with the same date
                            // gives an empty string and false.
                            if (Microsoft.VisualBasic.Information.IsDate(userInfo_temp.BirthDate))
                            {
                                userInfo_temp.age = SipcCodeDefine.getAgeFromBirthday(userInfo_temp.BirthDate);
                                userInfo_temp.birthday_valid = true;
                            }
                            else
                                userInfo_temp.birthday_valid = false;

                            userInfo_temp.Nation = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_NATION] as string;
                            // Province and city arrive as codes and are turned into stored values
                            // by ToolsUtility.GetProvinceFromCode and GetCityFromCode.
                            string p_Province = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PROVINCE] as string;
                            userInfo_temp.Province = ToolsUtility.GetProvinceFromCode(p_Province);
                            userInfo_temp.City = ToolsUtility.GetCityFromCode(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_CITY] as string);
                            userInfo_temp.contact._presence = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_IMPRESA] as string;
                            userInfo_temp.job_title = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_JOB_TITLE] as string;
                            userInfo_temp.lunar_animal = SipcCodeDefine.Get_Lunar_animal(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_LUNAR_ANIMAL] as string);
                            userInfo_temp.horoscope = SipcCodeDefine.Get_Horoscope(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_HOROSCOPE] as string);
                            userInfo_temp.BloodType = SipcCodeDefine.Get_BloodType(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_BLOOD_TYPE] as string);
                            userInfo_temp.occupation = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_OCCUPATION] as string;
                            userInfo_temp.hobby = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_HOBBY] as string;
                            userInfo_temp.PhotoCRC = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PORTRAIT_CRC] as string;
                            // IVR and provisioning are three-state. A missing attribute gives
                            // None, the text "0" gives Reject, and any other value, such as "1" or
                            // an empty string, gives Accept.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_IVR_ENABLED] != null)
                            {
                                if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_IVR_ENABLED].ToString() == "0")
                                    userInfo_temp.ivr_enabled = RelationStatus.Reject;
                                else
                                    userInfo_temp.ivr_enabled = RelationStatus.Accept;
                            }
                            else
                                userInfo_temp.ivr_enabled = RelationStatus.None;
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PROVISIONING] != null)
                            {
                                if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PROVISIONING].ToString() == "0")
                                    userInfo_temp.provsioning = RelationStatus.Reject;
                                else
                                    userInfo_temp.provsioning = RelationStatus.Accept;
                            }
                            else
                                userInfo_temp.provsioning = RelationStatus.None;
                            // The four Enable_ flags are not read from this element, and are set
                            // to None explicitly for every contact.
                            userInfo_temp.Enable_Group = RelationStatus.None;
                            userInfo_temp.Enable_Im_Session = RelationStatus.None;
                            userInfo_temp.Enable_Poc = RelationStatus.None;
                            userInfo_temp.Enable_Simple_Im = RelationStatus.None;
                            userInfo_temp.home_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_HOME_PHONE] as string;
                            userInfo_temp.work_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_WORK_PHONE] as string;
                            userInfo_temp.other_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_OTHER_PHONE] as string;
                            userInfo_temp.personal_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PERSONAL_EMAIL] as string;
                            userInfo_temp.work_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_WORK_EMAIL] as string;
                            userInfo_temp.other_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_OTHER_EMAIL] as string;
                            // The primary email attribute is a selector, not an address. "1"
                            // copies personal_email, "2" copies work_email, and anything else,
                            // including a missing attribute, copies other_email, which may itself
                            // be null. It copies whatever was read just above, so those three
                            // fields must be set first.
                            string p_primary_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PRIMARY_EMAIL] as string;
                            if (p_primary_email == "1")
                                userInfo_temp.primary_email = userInfo_temp.personal_email;
                            else if (p_primary_email == "2")
                                userInfo_temp.primary_email = userInfo_temp.work_email;
                            else
                                userInfo_temp.primary_email = userInfo_temp.other_email;
                            userInfo_temp.Company = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_COMPANY] as string;
                            userInfo_temp.Company_website = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_COMPANY_WEBSITE] as string;
                        }
                        // MOBILE_DEVICE replaces the current contact's mobilePhoneInfo with a
                        // fresh object, so if two appear for one contact only the second is kept.
                        // Like PERSONAL, it needs a CONTACT before it.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetContactsInfo_MOBILE_DEVICE)
                        {
                            userInfo_temp.mobilePhoneInfo = new MobilePhoneInfo();
                            userInfo_temp.mobilePhoneInfo.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_MOBILE_DEVICE_VERSION] as string;
                            userInfo_temp.mobilePhoneInfo.brand = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_BRAND] as string;
                            userInfo_temp.mobilePhoneInfo.type_mode = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_TYPE_MODE] as string;
                            userInfo_temp.mobilePhoneInfo.os_version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_OS_VERSION] as string;
                            userInfo_temp.mobilePhoneInfo.screen_size = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_SCREEN_SIZE] as string;
                            userInfo_temp.mobilePhoneInfo.clientarea = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_CLIENT_AREA] as string;
                            userInfo_temp.mobilePhoneInfo.sms = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_SMS] as string;
                            userInfo_temp.mobilePhoneInfo.mms = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_MMS] as string;
                            userInfo_temp.mobilePhoneInfo.gprs = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_GPRS] as string;
                        }
                    }
                }
            }
            catch
            {
            }
            // The last contact is never followed by another CONTACT, so it is stored here after
            // the loop. This also runs when the catch ended the scan early, storing the contact
            // that was being filled at that moment.
            if (userInfo_temp != null)
            {
                if (!returnData.Contains(userInfo_temp.contact._Uri))
                    returnData.Add(userInfo_temp.contact._Uri, userInfo_temp);
            }
            // An empty body, or one with no CONTACT element, yields an empty table rather than
            // null.
            return returnData;
        }
        /// <summary>
        /// 获取联系人简要信息
        /// </summary>
        public Hashtable GetContactsSimpleInfo(McpBody p_objMcpBody)
        {
            // Uses the same collect-on-next-CONTACT scheme as GetContactsInfo. Here the PERSONAL
            // element supplies only name, nickname, mobile number, gender and the IVR and
            // provisioning states. Version, birthday, mobile device and the other profile fields
            // stay as a new UserInfo leaves them.
            Hashtable returnData = new Hashtable();
            bool has_item = false;
            UserInfo userInfo_temp = null;
            // RefreshReader is outside the try here as well, so its failure reaches the caller.
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // A CONTACT stores the previous pending contact, if any, and starts the
                        // next. As in GetContactsInfo, the first contact with a given URI is kept.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetContactsInfo_CONTACT)
                        {
                            if (has_item == true)
                            {
                                if (!returnData.Contains(userInfo_temp.contact._Uri))
                                    returnData.Add(userInfo_temp.contact._Uri, userInfo_temp);
                            }
                            userInfo_temp = new UserInfo();
                            has_item = true;
                            userInfo_temp.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_URI] as string;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetContactsInfo_PERSONAL)
                        {
                            // These fields use the same S_GetContactsInfo attribute constants as
                            // GetContactsInfo, so both parsers read one element layout.
                            userInfo_temp.Name = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_NAME] as string;
                            userInfo_temp.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_NICKNAME] as string;
                            userInfo_temp.contact.MobileNo = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_MOBILE_NO] as string;
                            userInfo_temp.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_GENDER] as string);
                            // Same three-state mapping as in GetContactsInfo: absent gives None,
                            // "0" gives Reject, and anything else gives Accept.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_IVR_ENABLED] != null)
                            {
                                if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_IVR_ENABLED].ToString() == "0")
                                    userInfo_temp.ivr_enabled = RelationStatus.Reject;
                                else
                                    userInfo_temp.ivr_enabled = RelationStatus.Accept;
                            }
                            else
                                userInfo_temp.ivr_enabled = RelationStatus.None;
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PROVISIONING] != null)
                            {
                                if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetContactsInfo_PROVISIONING].ToString() == "0")
                                    userInfo_temp.provsioning = RelationStatus.Reject;
                                else
                                    userInfo_temp.provsioning = RelationStatus.Accept;
                            }
                            else
                                userInfo_temp.provsioning = RelationStatus.None;
                        }
                    }
                }
            }
            catch
            {
            }
            // Stores the final contact, which no later CONTACT element would have flushed.
            if (userInfo_temp != null)
            {
                if (!returnData.Contains(userInfo_temp.contact._Uri))
                    returnData.Add(userInfo_temp.contact._Uri, userInfo_temp);
            }
            return returnData;
        }
        /// <summary>
        /// 获取手机联系人
        /// </summary>
        public Hashtable GetLocalContactsInfo(McpBody p_objMcpBody)
        {
            // Each local CONTACT element carries all of its fields as attributes. So a UserInfo is
            // built and stored from one element, with no pending state between iterations. The
            // first element with a given URI wins and later ones are dropped.
            Hashtable returnData = new Hashtable();

            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_GetLocalContactsInfo_CONTACT)
                        {
                            // A fresh UserInfo per element, declared inside the if, so nothing
                            // carries over between contacts.
                            UserInfo userInfo_temp = new UserInfo();
                            userInfo_temp.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_URI] as string;
                            userInfo_temp.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_VERSION] as string;
                            // The local name is flagged with _IsLocalName, as AddBuddy and both
                            // Set methods also do.
                            userInfo_temp.contact._locationName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_LOCAL_NAME] as string;
                            userInfo_temp.contact._IsLocalName = true;
                            userInfo_temp.BirthDate = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_BIRTH_DATE] as string;
                            // Birthday handling differs from GetContactsInfo. With no flag,
                            // birthday_valid and age keep their defaults, and "0" gives false. Any
                            // other value gives true and computes age from BIRTH_DATE with no
                            // IsDate check, so the date text is passed on as it is.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_BIRTHDAY_VALID] != null)
                            {
                                if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_BIRTHDAY_VALID].ToString() == "0")
                                    userInfo_temp.birthday_valid = false;
                                else
                                {
                                    userInfo_temp.birthday_valid = true;
                                    userInfo_temp.age =SipcCodeDefine.getAgeFromBirthday( userInfo_temp.BirthDate);
                                }
                            }
                            userInfo_temp.Nation = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_NATION] as string;
                            userInfo_temp.job_title = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_JOB_TITLE] as string;
                            // Blood type is stored as the raw attribute text, not mapped through
                            // Get_BloodType as in the other parsers, and is left unchanged when
                            // the attribute is absent.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_BLOOD_TYPE] != null)
                                userInfo_temp.BloodType = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_BLOOD_TYPE] as string;
                            userInfo_temp.home_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_HOME_PHONE] as string;
                            userInfo_temp.work_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_WORK_PHONE] as string;
                            userInfo_temp.other_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_OTHER_PHONE] as string;
                            userInfo_temp.personal_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_PERSONAL_EMAIL] as string;
                            userInfo_temp.work_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_WORK_EMAIL] as string;
                            userInfo_temp.Company = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_COMPANY] as string;
                            userInfo_temp.Company_website = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_GetLocalContactsInfo_COMPANY_WEBSITE] as string;
                            // Stored at once. A duplicate URI is skipped, and a null URI makes
                            // Contains throw, ending the scan with the contacts already stored.
                            if (!returnData.Contains(userInfo_temp.contact._Uri))
                                returnData.Add(userInfo_temp.contact._Uri, userInfo_temp);
                        }
                    }
                }
            }
            catch
            {
            }

            // Contacts stored before any exception are still returned, and an empty table is
            // returned when none were found.
            return returnData;
        }
        /// <summary>
        /// 增加联系人
        /// </summary>
        public UserInfo AddBuddy(McpBody p_objMcpBody)
        {
            // Parses an add-buddy result into one UserInfo. The default contact gets relation
            // status None, which remains if no buddy element is read or if reading one fails.
            UserInfo userInfo_temp = new UserInfo();
            userInfo_temp.contact._relation_status = RelationStatus.None;
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // RESULTS only supplies the version, and continue moves straight on to the
                        // next fragment.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_AddBuddy_RESULTS)
                        {
                            userInfo_temp.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_VERSION] as string; ;
                            continue;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_AddBuddy_BUDDY)
                        {
                            // A regular buddy is built as a BuddyContact held through a Contact
                            // variable. The break after it ends the scan, so only the first BUDDY
                            // or MOBILE_BUDDY counts, and a RESULTS element after it is never
                            // read.
                            Contact buddy_temp = new BuddyContact();
                            buddy_temp._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_URI] as string;
                            buddy_temp._locationName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_LOCAL_NAME] as string;
                            buddy_temp._IsLocalName = true;
                            // Buddy-list ids are separated by semicolons in the attribute and
                            // stored separated by spaces; for example "1;4" becomes "1 4".
                            // ToString is called directly, so a missing attribute throws. Because
                            // the contact is assigned to userInfo_temp only at the end, such a
                            // failure leaves the default contact in place.
                            buddy_temp._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_BUDDY_LISTS].ToString().Replace(";", " ");
                            buddy_temp._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_RELATION_STATUS] as string);
                            buddy_temp.online_notify = false;
                            // Only the text "1" turns online notification on; any other value
                            // leaves it false. A missing attribute throws here, with the same
                            // result as above.
                            if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_ONLINE_NOTIFY].ToString() == "1")
                                buddy_temp.online_notify = true;
                            userInfo_temp.contact = buddy_temp;
                            break;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_AddBuddy_MOBILE_BUDDY)
                        {
                            // A mobile buddy takes its local name from the abnum attribute and
                            // gets fixed friend and device types. Its online_notify is always
                            // false, since no attribute is read for it.
                            MobileContact mobileContact_temp = new MobileContact();
                            mobileContact_temp._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_URI] as string;
                            mobileContact_temp._locationName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.abnum] as string;
                            mobileContact_temp._IsLocalName = true;
                            // Same semicolon-to-space conversion, and the same behaviour on a
                            // missing attribute, as for a regular buddy.
                            mobileContact_temp._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_BUDDY_LISTS].ToString().Replace(";", " ");
                            mobileContact_temp._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_AddBuddy_RELATION_STATUS] as string);
                            mobileContact_temp.online_notify = false;
                            mobileContact_temp._friendsType = FriendsType.MegWap;
                            mobileContact_temp._deviceType = DeviceType.common;
                            userInfo_temp.contact = mobileContact_temp;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            // The returned object is never null. On an empty or failed parse it carries the
            // default contact with status None, and possibly only a version.
            return userInfo_temp;
        }
        /// <summary>
        /// 删除联系人
        /// </summary>
        public string[] DeleteBuddy(McpBody p_objMcpBody, ref string version)
        {
            // Collects the URIs of deleted buddies in document order and reports the list version
            // through the ref parameter.
            ArrayList returnData = new ArrayList();
            try
            {
                // Here RefreshReader is inside the try, so its failure yields an empty array
                // instead of an exception.
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // version is written only when a RESULTS element appears, so without one
                        // the caller's value is kept; with several, the last one wins.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.S_DeleteBuddy_RESULTS)
                            version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteBuddy_VERSION] as string;
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_DeleteBuddy_BUDDY)
                            returnData.Add(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteBuddy_URI] as string);
                    }
                }
            }
            catch
            {
            }
            // ToArray with typeof(string) produces a string[]. A BUDDY without a URI contributes a
            // null entry, and two BUDDY elements give a two-element array in the order they were
            // read.
            return (string[])returnData.ToArray(typeof(string));
        }
        /// <summary>
        /// 删除手机联系人
        /// </summary>
        public string[] DeleteMobileBuddy(McpBody p_objMcpBody, ref string version)
        {
            // Same scheme as DeleteBuddy for mobile buddies, with the version read from the
            // friends_list element.
            ArrayList returnData = new ArrayList();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // The version and the URIs come from different elements, and the else-if
                        // keeps one element from supplying both.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.friends_list)
                            version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteMobileBuddy_VERSION] as string;
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_DeleteMobileBuddy_MOBILE_BUDDY)
                            returnData.Add(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteMobileBuddy_URI] as string);
                    }
                }
            }
            catch
            {
            }
            // Returns an empty array, not null, when nothing matched or the scan failed before the
            // first match.
            return (string[])returnData.ToArray(typeof(string));
        }
        /// <summary>
        /// 删除聊天会友
        /// </summary>
        public string[] DeleteChatFriend(McpBody p_objMcpBody, ref string version)
        {
            // Same scheme for chat friends, with the version taken from the nickname_list element.
            ArrayList returnData = new ArrayList();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // Without a nickname_list element, the version passed in by the caller is
                        // left as it was.
                        if (p_objMcpBody.CurrentFragment.Element == McpElement.nickname_list)
                            version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteChatFriend_VERSION] as string;
                        else if (p_objMcpBody.CurrentFragment.Element == McpElement.S_DeleteChatFriend_CHAT_FRIEND)
                            returnData.Add(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_DeleteChatFriend_URI] as string);
                    }
                }
            }
            catch
            {
            }
            // URIs stay in document order, and duplicates are not removed.
            return (string[])returnData.ToArray(typeof(string));
        }
        /// <summary>
        /// 设置联系人信息
        /// </summary>
        public UserInfo SetBuddyInfo(McpBody p_objMcpBody)
        {
            // If more than one buddy element appears, later ones overwrite earlier fields, and the
            // last one wins.
            UserInfo returnUserInfo = new UserInfo();
            try
            {
                // RefreshReader is inside the try, as in the Delete methods, so a failure returns
                // the unchanged UserInfo.
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    // Only the BUDDY element is read: version, URI and every profile field come
                    // from its own attributes.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == McpElement.S_SetBuddyInfo_BUDDY)
                    {
                        returnUserInfo.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_VERSION] as string;
                        // returnUserInfo.contact is the object the new UserInfo already holds, and
                        // it is filled in place rather than replaced.
                        returnUserInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_URI] as string;
                        returnUserInfo.contact._locationName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_LOCAL_NAME] as string;
                        returnUserInfo.contact._IsLocalName = true;
                        returnUserInfo.BirthDate = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_BIRTH_DATE] as string;
                        // Any value other than "0", or none, counts as a real birthday, and age is
                        // computed without checking that the text is a date.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_BIRTHDAY_VALID] as string != "0")
                        {
                            returnUserInfo.birthday_valid = true;
                            returnUserInfo.age = SipcCodeDefine.getAgeFromBirthday(returnUserInfo.BirthDate);
                        }
                        else
                            returnUserInfo.birthday_valid = false;
                        returnUserInfo.Nation = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_NATION] as string;
                        returnUserInfo.job_title = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_JOB_TITLE] as string;
                        // Blood type is mapped through Get_BloodType and set only when the
                        // attribute exists, so an absent one keeps the default.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_BLOOD_TYPE] != null)
                            returnUserInfo.BloodType = SipcCodeDefine.Get_BloodType(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_BLOOD_TYPE] as string);
                        returnUserInfo.home_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_HOME_PHONE] as string;
                        returnUserInfo.work_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_WORK_PHONE] as string;
                        returnUserInfo.other_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_OTHER_PHONE] as string;
                        returnUserInfo.personal_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_PERSONAL_EMAIL] as string;
                        returnUserInfo.work_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_WORK_EMAIL] as string;
                        returnUserInfo.other_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_OTHER_EMAIL] as string;
                        // Same primary-email selector as GetContactsInfo: "1" copies personal, "2"
                        // copies work, and otherwise other_email is copied.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_PRIMARY_EMAIL] as string == "1")
                            returnUserInfo.primary_email = returnUserInfo.personal_email;
                        else if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_PRIMARY_EMAIL] as string == "2")
                            returnUserInfo.primary_email = returnUserInfo.work_email;
                        else
                            returnUserInfo.primary_email = returnUserInfo.other_email;
                        returnUserInfo.Company = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_COMPANY] as string;
                        returnUserInfo.Company_website = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_COMPANY_WEBSITE] as string;
                        // The PROFILE attribute is stored as Memo. This is a field the
                        // contact-list parsers do not fill.
                        returnUserInfo.Memo = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetBuddyInfo_PROFILE] as string;
                    }
                }
            }
            catch
            {
            }
            // Never null. If no BUDDY element is found, the object is returned as it was
            // constructed.
            return returnUserInfo;
        }
        /// <summary>
        /// 设置手机联系人信息
        /// </summary>
        public UserInfo SetMobileBuddyInfo(McpBody p_objMcpBody)
        {
            // Like SetBuddyInfo, but it reads the mobile buddy element and takes the version from
            // the results element instead of from the account element.
            UserInfo returnUserInfo = new UserInfo();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    // Non-element fragments are skipped up front, so the two checks below only
                    // ever see elements.
                    if (p_objMcpBody.CurrentFragment.NodeType != XmlNodeType.Element)
                        continue;
                    // Not else-if, so the version is read wherever the results element appears,
                    // before or after the account.
                    if (p_objMcpBody.CurrentFragment.Element == McpElement.S_SetMobileBuddyInfo_RESULTS)
                        returnUserInfo.version = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_VERSION] as string;
                    // Fields match SetBuddyInfo one for one, but are taken from the
                    // SetMobileBuddyInfo attribute constants. A second mobile buddy element
                    // overwrites the first.
                    if (p_objMcpBody.CurrentFragment.Element == McpElement.S_SetMobileBuddyInfo_MOBILE_BUDDY)
                    {
                        returnUserInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_URI] as string;
                        returnUserInfo.contact._locationName = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_LOCAL_NAME] as string;
                        returnUserInfo.contact._IsLocalName = true;
                        returnUserInfo.BirthDate = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_BIRTH_DATE] as string;
                        // Same birthday rule as SetBuddyInfo: only "0" marks the birthday invalid,
                        // and any other value triggers the age computation.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_BIRTHDAY_VALID] as string != "0")
                        {
                            returnUserInfo.birthday_valid = true;
                            returnUserInfo.age = SipcCodeDefine.getAgeFromBirthday(returnUserInfo.BirthDate);
                        }
                        else
                            returnUserInfo.birthday_valid = false;
                        returnUserInfo.Nation = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_NATION] as string;
                        returnUserInfo.job_title = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_JOB_TITLE] as string;
                        // An absent blood type leaves the default; a present one goes through
                        // Get_BloodType.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_BLOOD_TYPE] != null)
                            returnUserInfo.BloodType = SipcCodeDefine.Get_BloodType(p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_BLOOD_TYPE] as string);
                        returnUserInfo.home_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_HOME_PHONE] as string;
                        returnUserInfo.work_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_WORK_PHONE] as string;
                        returnUserInfo.other_phone = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_OTHER_PHONE] as string;
                        returnUserInfo.personal_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_PERSONAL_EMAIL] as string;
                        returnUserInfo.work_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_WORK_EMAIL] as string;
                        returnUserInfo.other_email = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_OTHER_EMAIL] as string;
                        // Same primary-email selector: "1" copies personal, "2" copies work, and
                        // anything else copies other_email.
                        if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_PRIMARY_EMAIL] as string == "1")
                            returnUserInfo.primary_email = returnUserInfo.personal_email;
                        else if (p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_PRIMARY_EMAIL] as string == "2")
                            returnUserInfo.primary_email = returnUserInfo.work_email;
                        else
                            returnUserInfo.primary_email = returnUserInfo.other_email;
                        returnUserInfo.Company = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_COMPANY] as string;
                        returnUserInfo.Company_website = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_COMPANY_WEBSITE] as string;
                        returnUserInfo.Memo = p_objMcpBody.CurrentFragment.Attributes[McpAttribute.S_SetMobileBuddyInfo_PROFILE] as string;
                    }
                }
            }
            catch
            {
            }
            // Returned even when nothing matched. The version stays unset unless a results element
            // was read.
            return returnUserInfo;
        }
    }
}
