/*
 * Turns MCP response and notification bodies into client objects: the personal profile, personal
 * configuration entries, presence state, and the contact list with its groups, buddies, mobile
 * buddies, pending entries and blocked entries. Each method calls RefreshReader on the body and
 * then makes one forward pass with Read. It picks out elements by their Element value and copies
 * attributes into the result, converting some of them through the SipcCodeDefine and ToolsUtility
 * helpers. No state is shared between the methods; each builds its own result object and returns
 * it. Exceptions raised inside each reading loop are swallowed. Most methods return whatever was
 * filled in before the failure, while SVC_RSP_SetPresence returns an empty OnlinePresence instead.
 */
using System;
using System.Collections;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

namespace Zenmevio.Client.Net.App
{

    public partial class McpResponseBuilder
    {
        /// <summary>
        /// Builds one UserInfo from the RESULTS element of a personal-info body. If several
        /// matching elements occur, each one overwrites the same object, so the last one wins. If
        /// there is none, the caller gets a default UserInfo.
        /// </summary>
        public UserInfo SetPersonalInfo(McpBody p_objMcpBody)
        {
            UserInfo objUserInfo = new UserInfo();
            // RefreshReader runs outside the try, so an exception it raises reaches the caller,
            // unlike exceptions from the loop below.
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if ((p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element) && (p_objMcpBody.CurrentFragment.Element == Element.S_SetPersonalInfo_RESULTS))
                    {
                        // Attributes are read with "as string", so a value that is absent as a
                        // string arrives as null rather than throwing.
                        objUserInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_VERSION] as string;
                        objUserInfo.Name = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_NAME] as string;
                        objUserInfo.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_NICKNAME] as string;
                        objUserInfo.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_GENDER] as string);
                        objUserInfo.contact._presence = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_IMPRESA] as string;
                        objUserInfo.BirthDate = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_BIRTH_DATE] as string;

                        // The raw attribute is replaced by its parsed form before validation, so
                        // the IsDate check below tests the parsed text, not the wire value.
                        objUserInfo.BirthDate = ParseBirthdayDate(objUserInfo.BirthDate);

                        // Reset to false first so that an unparseable or null birthday leaves
                        // birthday_valid false and age untouched.
                        objUserInfo.birthday_valid = false;
                        // Visual Basic's IsDate accepts any string that converts to a date and
                        // returns false for null. Age is therefore derived only from a birthday
                        // that passes this check.
                        if (Microsoft.VisualBasic.Information.IsDate(objUserInfo.BirthDate))
                        {
                            objUserInfo.birthday_valid = true;
                            objUserInfo.age = SipcCodeDefine.getAgeFromBirthday(objUserInfo.BirthDate);
                        }

                        objUserInfo.Nation = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_NATION] as string;
                        // Province and city arrive as codes and are stored as the names
                        // ToolsUtility maps them to, not as the raw codes.
                        objUserInfo.Province = ToolsUtility.GetProvinceFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_PROVINCE] as string);
                        objUserInfo.City = ToolsUtility.GetCityFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_CITY] as string);
                        objUserInfo.Memo = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_PROFILE] as string;
                        objUserInfo.lunar_animal = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_LUNAR_ANIMAL] as string;
                        objUserInfo.horoscope = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_HOROSCOPE] as string;
                        // Blood type is converted only when the attribute is actually a string.
                        // Otherwise BloodType keeps the default of the new UserInfo.
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_BLOOD_TYPE] is string)
                            objUserInfo.BloodType = SipcCodeDefine.Get_BloodType(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_BLOOD_TYPE] as string);
                        objUserInfo.occupation = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_OCCUPATION] as string;
                        objUserInfo.hobby = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_HOBBY] as string;
                        objUserInfo.job_title = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_JOB_TITLE] as string;
                        // This field gets a fixed value here rather than anything read from the
                        // body.
                        objUserInfo.ivr_enabled = RelationStatus.Forward;
                        objUserInfo.work_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_WORK_PHONE] as string;
                        objUserInfo.home_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_HOME_PHONE] as string;
                        objUserInfo.other_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_OTHER_PHONE] as string;
                
                        objUserInfo.personal_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_PERSONAL_EMAIL] as string;
                        objUserInfo.work_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_WORK_EMAIL] as string;
                        objUserInfo.other_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_OTHER_EMAIL] as string;
                        // The primary-email flag selects which of the three addresses just read is
                        // copied. "1" picks personal_email and "2" picks work_email. Any other
                        // value, including a missing attribute, picks other_email, even if that
                        // address is null.
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_PRIMARY_EMAIL] as string == "1")
                            objUserInfo.primary_email = objUserInfo.personal_email;
                        else if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_PRIMARY_EMAIL] as string == "2")
                            objUserInfo.primary_email = objUserInfo.work_email;
                        else
                            objUserInfo.primary_email = objUserInfo.other_email;
                        objUserInfo.Company = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_COMPANY] as string;
                        objUserInfo.Company_website = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalInfo_COMPANY_WEBSITE] as string;

                    }
                }

            }
            catch
            {

            }

            // Reached both after a full pass and after a swallowed exception, so a partly
            // populated UserInfo is possible.
            return objUserInfo;
        }

        /// <summary>
        /// Collects the CONTENT attribute of every CONFIG element, in document order, into an
        /// ArrayList of strings.
        /// </summary>
        public ArrayList SetPersonalConfig(McpBody p_objMcpBody)
        {
            p_objMcpBody.RefreshReader();
            ArrayList arrList = new ArrayList();
            try
            {
                // The inner catch swallows read errors and the outer finally is empty, so the list
                // gathered up to a failure is still returned.
                try
                {
                    while (p_objMcpBody.Read())
                    {
                        if ((p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element) && (p_objMcpBody.CurrentFragment.Element == Element.S_SetPersonalConfig_CONFIG))
                        {
                            string name=p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPersonalConfig_CONTENT] as string;
                            // Elements without a string CONTENT value are skipped, so the list
                            // holds no nulls and may be shorter than the number of CONFIG
                            // elements.
                            if (name != null)
                                arrList.Add(name);
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
            }

            return arrList;
        }
        /// <summary>
        /// Reads a presence body into a Presence. It pairs the service name of each EXTENDED
        /// element with the text values found in the body, matching them by position.
        /// </summary>
        public Presence SetPresence(McpBody p_objMcpBody)
        {
            Presence objPresence=new Presence();
            // Parallel lists: arrExtended[i] holds the service of the i-th EXTENDED element and
            // arrValue[i] holds the i-th text node anywhere in the body.
            ArrayList arrExtended=new ArrayList();
            ArrayList arrValue=new ArrayList();
            p_objMcpBody.RefreshReader();
            
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_SetPresence_BASIC)
                        {
                            // The BASIC element supplies both the mapped status type and the raw
                            // networkAvailabilityState string used as the extended presence type.
                            string basic_presence_type = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPresence_VALUE] as string;
                            objPresence.presence_type = SipcCodeDefine.Get_StatusType(basic_presence_type);
                            objPresence.extended_presence_type = p_objMcpBody.CurrentFragment.Attributes[Attribute.networkAvailabilityState] as string;
                        }
						if (p_objMcpBody.CurrentFragment.Element == Element.S_SetPresence_EXTENDED)
							arrExtended.Add(p_objMcpBody.CurrentFragment.Attributes[Attribute.service] as string);
                    }
                    else if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        // Every text node is collected, not only those inside EXTENDED elements.
                        // The positional pairing below therefore relies on the text nodes lining
                        // up with the EXTENDED elements.
                        arrValue.Add(p_objMcpBody.CurrentFragment.Value);
                    }

                }

                // Pairs by index. With services ["sms"] and values ["1"], Get_SMSStatusType("1")
                // sets the SMS status. If arrValue has fewer entries than arrExtended, the
                // ArrayList indexer throws ArgumentOutOfRangeException. A null service makes
                // ToString throw. Both exceptions land in the catch, which keeps the fields
                // already set.
                for (int i = 0; i < arrExtended.Count; i++)
                {
                    // Only the "sms" service is interpreted; any other service name is collected
                    // but ignored.
                    if (arrExtended[i].ToString() == "sms")
                        objPresence.extended_sms_status_value = SipcCodeDefine.Get_SMSStatusType(arrValue[i].ToString());

                }
            }
            catch
            {
            }
            arrExtended = null;
            arrValue = null;

            return objPresence;
        }


        /// <summary>
        /// Fills an OnlinePresence with raw strings, without converting them. Text nodes are
        /// attributed to the service named by the most recent EXTENDED element.
        /// </summary>
        public OnlinePresence SVC_RSP_SetPresence(McpBody p_objMcpBody)
        {
            OnlinePresence objOnlinePresence = new OnlinePresence();
            // Holds the service of the last EXTENDED element seen across iterations. Text before
            // any EXTENDED element sees the empty string and matches no case.
            string _sservice = String.Empty;
            
            try
            {
                // Here RefreshReader is inside the try, so its failures are also absorbed.
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    switch (p_objMcpBody.CurrentFragment.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            switch (p_objMcpBody.CurrentFragment.Element)
                            {
                                case Element.S_SetPresence_BASIC:
                                    // BASIC gives the raw status value and the raw
                                    // networkAvailabilityState, stored as they arrive.
                                    objOnlinePresence.BasicPresence = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetPresence_VALUE] as string;
                                    objOnlinePresence.ExtendedPresence = p_objMcpBody.CurrentFragment.Attributes[Attribute.networkAvailabilityState] as string;
                                    break;
                                case Element.S_SetPresence_EXTENDED:
                                    // Remembered so the following text node can be routed. A null
                                    // service matches no case in the switch below.
                                    _sservice = p_objMcpBody.CurrentFragment.Attributes[Attribute.service] as string;
                                    break;

                            }
                            break;
                        case System.Xml.XmlNodeType.Text:

                            switch (_sservice)
                            {
                                // Because _sservice persists, every later text node also
                                // overwrites ExtendedSMS until another EXTENDED element changes
                                // the service. The last such text wins.
                                case "sms":
                                    objOnlinePresence.ExtendedSMS = p_objMcpBody.CurrentFragment.Value;
                                    break;
                            }
                            break;
                    }
                }
            }
            catch
            {
                
                // Any exception discards partial data and yields a blank OnlinePresence.
                objOnlinePresence = new OnlinePresence();
            }
            return objOnlinePresence;
        }

        /// <summary>
        /// Parses a full contact-list response into RspContacts. Groups go to GroupList keyed by
        /// id, buddies, mobile buddies and pending entries go to UserInfoList keyed by URI, and
        /// blocked entries go to BlockList keyed by URI.
        /// </summary>
        public RspContacts GetContactList(McpBody p_objMcpBody)
        {
            RspContacts objRspContact = new RspContacts();
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // The RESULTS version string is kept as DeltaNumber.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetContactList_RESULTS)
                        {
                            objRspContact.DeltaNumber = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_VERSION] as string;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.S_GetContactList_BUDDY_LIST)
                        {
                            Group objGroup = new Group();
                            objGroup.id = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_ID] as string;
                            objGroup.name = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_NAME] as string;
                            objGroup.type = FriendsType.Group_;
                            // Keyed by the group id. A duplicate or null id depends on how
                            // GroupList.Add handles it; any exception it throws ends the parse
                            // through the catch, with the result kept.
                            objRspContact.GroupList.Add(objGroup.id, objGroup);
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.S_GetContactList_BUDDY)
                        {
                            // Each contact gets a fresh UserInfo wrapper, and the typed contact
                            // object is attached as its contact.
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            // The group-membership list is semicolon-separated on the wire and is
                            // stored space-separated, so "1;3" becomes "1 3". The value is read
                            // with ToString rather than "as string", so a null lookup throws
                            // NullReferenceException and stops the parse.
                            objBuddy._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_BUDDY_LISTS].ToString().Replace(";", " ");
                            objBuddy._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_RELATION_STATUS] as string);
                            // Notification is off only for the exact string "0". A missing
                            // attribute or any other value turns it on.
                            if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_ONLINE_NOTIFY] as string == "0")
                                objBuddy.online_notify = false;
                            else
                                objBuddy.online_notify = true;
                          
                            objUserInfo.contact = objBuddy;
                            // Pending and regular contacts share UserInfoList and its URI keys, so
                            // the same URI under two element kinds collides in this one
                            // collection.
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.S_GetContactList_MOBILE_BUDDY)
                        {
                            // Mobile contacts carry no online-notify value here and no
                            // _friendsType assignment, unlike the notification parser. Their
                            // device type is forced to Mobile.
                            UserInfo objUserInfo = new UserInfo();
                            MobileContact objBuddy = new MobileContact();
                            
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            objBuddy._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_BUDDY_LISTS].ToString().Replace(";", " ");
                            objBuddy._relation_status=SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_RELATION_STATUS] as string);
                            objBuddy._deviceType = DeviceType.Mobile;
                          
                            objUserInfo.contact = objBuddy;
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.pending_buddy)
                        {
                            // Pending entries take only a URI. They are marked Pending_ and given
                            // the fixed parent list id "-1" rather than a real group id.
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._friendsType = FriendsType.Pending_;
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_URI] as string;
                            objBuddy._parentContactListId = "-1";
                           
                            objUserInfo.contact = objBuddy;
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.S_GetContactList_BLOCKED)
                        {
                            // Blocked entries are marked Blocked_ and given the fixed parent id
                            // "-2". They go to BlockList instead of UserInfoList.
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._friendsType = FriendsType.Blocked_;
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            objBuddy._parentContactListId = "-2";
                           
                            objUserInfo.contact = objBuddy;
                            objRspContact.BlockList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }
                    
                    }
                }
            }
            catch
            {
         

            }
            // Returned after a full pass or after a swallowed exception, so the collections may
            // hold only the entries read before the failure.
            return objRspContact;
        }


        /// <summary>
        /// Parses a contact-list notification body into RspContacts with the same routing as
        /// GetContactList. It reads the BN_ element and attribute set instead.
        /// </summary>
        public RspContacts NTF_ContactList(McpBody p_objMcpBody)
        {

            RspContacts objRspContact = new RspContacts();
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // In notifications the version comes from the CONTACTS element rather than
                        // a RESULTS element.
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_ContactList_CONTACTS)
                        {
                            objRspContact.DeltaNumber = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_VERSION] as string;
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.BN_ContactList_BUDDY_LIST)
                        {
                            Group objGroup = new Group();
                            objGroup.id = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_ID] as string;
                            objGroup.name = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_NAME] as string;
                            objGroup.type = FriendsType.Group_;
                            objRspContact.GroupList.Add(objGroup.id, objGroup);
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.BN_ContactList_BUDDY)
                        {
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            // Same conversion as in GetContactList: semicolons become spaces, and
                            // a null lookup throws before the contact is added.
                            objBuddy._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_BUDDY_LISTS].ToString().Replace(";", " ");

                            objBuddy._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_RELATION_STATUS] as string);
                            // Only "0" disables notification; absent or other values enable it.
                            if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_ONLINE_NOTIFY] as string == "0")
                                objBuddy.online_notify = false;
                            else
                                objBuddy.online_notify = true;
                          
                            objUserInfo.contact = objBuddy;
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.BN_ContactList_MOBILE_BUDDY)
                        {
                            UserInfo objUserInfo = new UserInfo();
                            MobileContact objBuddy = new MobileContact();
                            // Unlike the response parser, notification mobile contacts are
                            // explicitly marked Mobile_ as well as getting the Mobile device type.
                            objBuddy._friendsType = FriendsType.Mobile_;
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            objBuddy._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_BUDDY_LISTS].ToString().Replace(";", " ");

                            objBuddy._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_RELATION_STATUS] as string);
                            objBuddy._deviceType = DeviceType.Mobile;
                       
                            objUserInfo.contact = objBuddy;
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);
                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.add_pending_buddy)
                        {
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._friendsType = FriendsType.Pending_;
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_URI] as string;
                            objBuddy._parentContactListId = "-1";

                            objUserInfo.contact = objBuddy;
                            objRspContact.UserInfoList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }
                        else if (p_objMcpBody.CurrentFragment.Element == Element.BN_ContactList_BLOCKED)
                        {
                            UserInfo objUserInfo = new UserInfo();
                            BuddyContact objBuddy = new BuddyContact();
                            objBuddy._friendsType = FriendsType.Blocked_;
                            objBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_URI] as string;
                            objBuddy._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_ContactList_LOCAL_NAME] as string;
                            objBuddy._IsLocalName = true;

                            // The same "-2" parent id as in GetContactList marks blocked entries,
                            // which are stored in BlockList.
                            objBuddy._parentContactListId = "-2";
            
                            objUserInfo.contact = objBuddy;
                            objRspContact.BlockList.Add(objUserInfo.contact._Uri, objUserInfo);

                        }

                    }
                }
            }
            catch
            {
            
            }
            // As in the other parsers, any exception inside the loop is swallowed and the partly
            // filled result is returned.
            return objRspContact;
        }
       


    }
}
