/*
 * Turns McpBody message bodies into client values: registration results written to ref arguments,
 * subscribe and unsubscribe status, a presence score, and a full personal-info configuration. Each
 * public method calls RefreshReader on the body and then loops on Read. It matches
 * CurrentFragment.Element against fixed Element constants and copies the Attributes values it
 * needs. The methods share no fields; the only shared state is the body passed in, and
 * ParseBirthdayDate is a helper used by the two personal-info parsers. Failures are swallowed or
 * only logged, so callers always get a result object or unchanged ref values, possibly only partly
 * filled.
 */
using System;
using System.Xml;
using System.Collections;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App
{
	public partial class McpResponseBuilder
	{		

        /// <summary>
        /// Walks the body once and writes what it finds into the ref arguments: the public IP from
        /// R_USER_INFO, three version strings from R_CONFIG and the result code from R_PRESENCE. A
        /// ref argument is written only when its element appears, so the caller's value survives
        /// when the element is absent. If an element repeats, the last one wins. Because `as
        /// string` yields null for a null or non-string value, a present element with a missing
        /// value overwrites the caller's value with null.
        /// </summary>
        public void REG(
            McpBody p_objMcpBody,
            ref string public_ip,
            ref string presence_result_code,
            ref string personal_info_version,
            ref string contact_version,
            ref string permission_version)
        {
            // The empty catch discards any exception. Ref arguments written before the failure
            // keep their new values, the others keep what the caller passed, and the caller gets
            // no signal that parsing stopped.
            try
            {
                // Every method here calls RefreshReader on the body before its first Read. Keep
                // that order when adding a parser, since all of them walk the same body object.
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    // Only fragments whose NodeType is Element are matched. Other node types
                    // returned by Read, such as end tags or text, fall through untouched.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == Element.R_USER_INFO)
                            public_ip = p_objMcpBody.CurrentFragment.Attributes[Attribute.R_PUBLIC_IP] as string;
                        // The three version strings come from the same element and are overwritten
                        // together; any one missing from it becomes null even if the others are
                        // present.
                        if (p_objMcpBody.CurrentFragment.Element == Element.R_CONFIG)
                        {
                            personal_info_version = p_objMcpBody.CurrentFragment.Attributes[Attribute.R_PERSONAL_INFO_VERSION] as string;
                            contact_version = p_objMcpBody.CurrentFragment.Attributes[Attribute.R_CONTACT_VERSION] as string;
                            permission_version = p_objMcpBody.CurrentFragment.Attributes[Attribute.R_PERMISSION_VERSION] as string;
                        }
                        // The presence result code is kept as the raw attribute string; nothing
                        // here parses or checks it.
                        if (p_objMcpBody.CurrentFragment.Element == Element.R_PRESENCE)
                            presence_result_code = p_objMcpBody.CurrentFragment.Attributes[Attribute.R_RESULT] as string;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the id and status of the first BN_SubscribeService_Service fragment and returns
        /// them in a new SubscribeStatus, with the status parsed as an int. Unlike REG there is no
        /// NodeType check. The break ends the walk at the first match, so any later service
        /// elements in the body are ignored.
        /// </summary>
        public SubscribeStatus OnNTF_SubscribeResult(McpBody p_objMcpBody)
        {
            SubscribeStatus subscribeStatus = new SubscribeStatus();
            // The empty starting values decide the no-match case. With no matching element
            // service_status stays "", int.Parse throws FormatException, and the catch returns an
            // object whose Service_id is "" and whose Service_status keeps its constructed value.
            string service_id = string.Empty;
            string service_status = string.Empty;
            Element ele = new Element();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    ele = p_objMcpBody.CurrentFragment.Element;

                    if (ele == Element.BN_SubscribeService_Service)
                    {
                        // ToString is used instead of `as string`, so a null value here throws
                        // NullReferenceException. That skips both assignments below and returns
                        // subscribeStatus exactly as constructed.
                        service_id = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_SubscribeService_ID].ToString();
                        service_status = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_SubscribeService_Status].ToString();
                        break;
                    }
                }
                // The id is stored before the status is parsed, so a non-numeric status such as
                // "ok" still leaves the id in the result. A status of "200" becomes 200.
                subscribeStatus.Service_id = service_id;
                subscribeStatus.Service_status = int.Parse(service_status);
            }
            catch
            { }
            // The method always returns a non-null object. A parse failure looks the same to the
            // caller as a result whose status equals the type's default.
            return subscribeStatus;
        }
        /// <summary>
        /// Mirrors OnNTF_SubscribeResult but matches the BN_UnsubscribeService constants, returning
        /// the same SubscribeStatus shape. The first-match rule and the same failure behaviour
        /// apply here.
        /// </summary>
        public SubscribeStatus OnNTF_UnsubscribeResult(McpBody p_objMcpBody)
        {
            SubscribeStatus subscribeStatus = new SubscribeStatus();
            string service_id = string.Empty;
            string service_status = string.Empty;
            Element ele = new Element();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    ele = p_objMcpBody.CurrentFragment.Element;
                    // As in the subscribe parser, only the first matching fragment is read, and no
                    // NodeType check is made.
                    if (ele == Element.BN_UnsubscribeService_Service)
                    {
                        service_id = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_UnsubscribeService_ID].ToString();
                        service_status = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_UnsubscribeService_Status].ToString();
                        break;
                    }
                }
                // As above, the id is set before int.Parse, so a bad status keeps the id and
                // leaves Service_status at its default.
                subscribeStatus.Service_id = service_id;
                subscribeStatus.Service_status = int.Parse(service_status);
            }
            catch
            { }
            return subscribeStatus;
        }

        /// <summary>
        /// Reads value, level and level score from the first BN_PersonalScore_SCORE fragment and
        /// parses each with Int32.Parse into a new Score. Any failure is swallowed and the partly
        /// filled Score is returned.
        /// </summary>
        public Score OnNTF_PresenceScore(McpBody p_objMcpBody)
        {
            Score score=new Score();
            string score_value = string.Empty;
            string score_level = string.Empty;
            string level_score = string.Empty;
            Element ele = new Element();
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    ele = p_objMcpBody.CurrentFragment.Element;
                    if (ele == Element.BN_PersonalScore_SCORE)
                    {
                        // A null attribute value makes ToString throw before any field of score is
                        // assigned, so the returned Score is exactly as constructed.
                        score_value = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalScore_VALUE].ToString();
                        score_level = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalScore_LEVEL].ToString();
                        level_score = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalScore_LEVEL_SCORE].ToString();
                        break;
                    }
                }
                // The parse order matters because the first failure skips the rest. For value
                // "850", level "abc" and level score "30", level_score becomes 30 while
                // score_level and score_value keep their defaults. An out-of-range value such as
                // "3000000000" throws OverflowException and is handled the same way.
                score.level_score = Int32.Parse(level_score) ;
                score.score_level = Int32.Parse(score_level);
                score.score_value = Int32.Parse(score_value);
              
              }
            catch
            { }
            return score;
        }

        /// <summary>
        /// Builds a UserInfoConfig from a body keyed on S_GetPersonalInfo constants. A PERSONAL
        /// element creates the UserInfo with profile fields. SERVICES and SERVICE build a service
        /// list, PHRASES and PHRASE build a list of phrase descriptions, and MOBILE_DEVICE attaches
        /// device details to the current userInfo. The lists are collected during the walk and
        /// copied into retInfo only after the loop ends.
        /// </summary>
        public UserInfoConfig GetPersonalInfo(McpBody p_objMcpBody)
        {
            UserInfoConfig retInfo = new UserInfoConfig();

            // Both lists stay null until their container element appears. Null after the loop
            // means the container was absent, and the matching retInfo fields keep whatever the
            // UserInfoConfig constructor gave them.
            ArrayList serviceInfos = null;
            ArrayList phrasesDesc = null;
            // This call sits outside the try, so an exception from it reaches the caller instead
            // of being logged as the later failures are.
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_PERSONAL)
                        {
                            string ivrStatus = "";
                       
                            // Each PERSONAL element gets a fresh UserInfo. A second PERSONAL
                            // element replaces the first completely, including any mobilePhoneInfo
                            // already attached by an earlier MOBILE_DEVICE element.
                            retInfo.userInfo = new UserInfo();

                            retInfo.userInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_VERSION] as string;
                            retInfo.userInfo.Name = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_NAME] as string;
                            retInfo.userInfo.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_NICKNAME] as string;
                            retInfo.userInfo.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_GENDER] as string);
                            retInfo.userInfo.contact._presence = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_IMPRESA] as string;
                            retInfo.userInfo.PhotoCRC = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PORTRAIT_CRC] as string;
                            retInfo.userInfo.BirthDate = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_BIRTH_DATE] as string;
                            // Stores the trimmed form. For example, "1988-03-21." is kept as
                            // "1988-03-21", and that trimmed text is what IsDate checks below.
                            retInfo.userInfo.BirthDate = ParseBirthdayDate(retInfo.userInfo.BirthDate);
                            // Visual Basic's IsDate decides validity, and it returns false for
                            // null. Age is computed only for accepted dates; otherwise
                            // birthday_valid is false and age keeps its default.
                            if (Microsoft.VisualBasic.Information.IsDate(retInfo.userInfo.BirthDate))
                            {
                                retInfo.userInfo.birthday_valid = true;
                                retInfo.userInfo.age = SipcCodeDefine.getAgeFromBirthday(retInfo.userInfo.BirthDate);

                            }
                            else
                            {
                                retInfo.userInfo.birthday_valid = false;
                            }

                            retInfo.userInfo.Nation = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_NATION] as string;

                            // Province and city are stored only after the code lookups, so the raw
                            // codes from the body are not kept on userInfo.
                            retInfo.userInfo.Province = ToolsUtility.GetProvinceFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PROVINCE] as string);

                            retInfo.userInfo.City = ToolsUtility.GetCityFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_CITY] as string);

                            retInfo.userInfo.Memo = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PROFILE] as string;

                            retInfo.userInfo.lunar_animal = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_LUNAR_ANIMAL] as string;
                            retInfo.userInfo.horoscope = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_HOROSCOPE] as string;
                            retInfo.userInfo.BloodType = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_BLOOD_TYPE] as string;
                            retInfo.userInfo.occupation = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_OCCUPATION] as string;
                            retInfo.userInfo.hobby = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_HOBBY] as string;

                            retInfo.userInfo.job_title = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_JOB_TITLE] as string;

                            // IVR becomes a three-way status: a null value gives None, "0" gives
                            // False, and any other string, including "" or "1", gives True.
                            ivrStatus = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_IVR_ENABLED] as string;
                            if (ivrStatus == null)
                            {
                                retInfo.userInfo.ivr_enabled = RelationStatus.None;
                            }
                            else
                            {
                                retInfo.userInfo.ivr_enabled = RelationStatus.True;
                                if (ivrStatus == "0")
                                    retInfo.userInfo.ivr_enabled = RelationStatus.False;
                            }

                            retInfo.userInfo.home_phone   = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_HOME_PHONE] as string;
                            retInfo.userInfo.other_phone  = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_OTHER_PHONE] as string;
                            retInfo.userInfo.work_phone   = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_WORK_PHONE] as string;
                            retInfo.userInfo.personal_email  = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PERSONAL_EMAIL] as string;
                            retInfo.userInfo.work_email  = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_WORK_EMAIL] as string;
                            retInfo.userInfo.other_email  = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_OTHER_EMAIL] as string;

                            // The primary email is chosen by code: "1" gives personal, "2" gives
                            // work, and anything else, null included, falls to other_email. It
                            // copies addresses already read, so this must stay after the three
                            // email reads above.
                            if ((p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PRIMARY_EMAIL] as string) == "1")
                                retInfo.userInfo.primary_email = retInfo.userInfo.personal_email;
                            else if ((p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_PRIMARY_EMAIL] as string) == "2")
                                retInfo.userInfo.primary_email = retInfo.userInfo.work_email;
                            else
                                retInfo.userInfo.primary_email = retInfo.userInfo.other_email;

                            retInfo.userInfo.Company = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_COMPANY] as string;

                            retInfo.userInfo.Company_website = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_COMPANY_WEBSITE] as string;

                            // The default-photo flag is always cleared here, whatever PhotoCRC
                            // holds.
                            retInfo.userInfo._Is_Photo_Default = false;

                            retInfo.userInfo.address_enabled = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_ADDRESS_ENABLED] as string;
                        }
                        // SERVICES records the version and starts a new list. A second SERVICES
                        // element throws away the services collected before it.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_SERVICES)
                        {
                            retInfo.ServiceInfoVersion = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_VERSION] as string;

                            serviceInfos = new ArrayList();
                        }


                        // SERVICE depends on the list created by an earlier SERVICES element. If a
                        // SERVICE comes first, serviceInfos is null and Add throws. The catch then
                        // logs and the whole parse stops, leaving services, phrases and any later
                        // fields unset.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_SERVICE)
                        {
                            ServiceInfo serviceItemInfo = new ServiceInfo();

                            serviceItemInfo.id = SipcCodeDefine.Get_ServiceType(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_ID] as string);
                            // The same NAME attribute key used for the personal name is read here
                            // from the SERVICE fragment, so the value depends on which element is
                            // current.
                            serviceItemInfo.name = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_NAME] as string; ;
                            serviceItemInfo.desc = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_DESC] as string;

                            serviceInfos.Add(serviceItemInfo);
                        }


                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_PHRASES)
                        {
                            retInfo.PhrasesVersion = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_VERSION] as string;

                            phrasesDesc = new ArrayList();
                        }
                        // PHRASE has the same rule: it needs an earlier PHRASES element to create
                        // the list. A null or non-string DESC adds a null entry rather than being
                        // skipped.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_PHRASE)
                        {
                            phrasesDesc.Add(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_DESC] as string);
                        }


                        // Device details are written into retInfo.userInfo, so they attach to the
                        // UserInfo built by the most recent PERSONAL element, or to whatever
                        // UserInfoConfig's constructor supplied if none came first. Every device
                        // value is kept as the raw attribute string.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_GetPersonalInfo_MOBILE_DEVICE)
                        {
                            retInfo.userInfo.mobilePhoneInfo = new MobilePhoneInfo();

                            retInfo.userInfo.mobilePhoneInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_VERSION] as string;
                            retInfo.userInfo.mobilePhoneInfo.brand = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_BRAND] as string;
                            retInfo.userInfo.mobilePhoneInfo.type_mode = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_TYPE_MODE] as string;
                            retInfo.userInfo.mobilePhoneInfo.os_version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_OS_VERSION] as string;
                            retInfo.userInfo.mobilePhoneInfo.screen_size = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_SCREEN_SIZE] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_SMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.mms = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_MMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.gprs = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_GPRS] as string;
                            retInfo.userInfo.mobilePhoneInfo.clientarea = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_CLIENTAREA] as string;
                            retInfo.userInfo.mobilePhoneInfo.color_depth = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_COLOR_DEPTH] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_esms = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_SMS_ESMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_tsms = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_SMS_TSMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_wbsms = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_SMS_WBSMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.gprs_class = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_GPRS_CLASS] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_CAMERA] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera_zoom = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_CAMERA_ZOOM] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera_pixels = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_CAMERA_PIXELS] as string;
                            retInfo.userInfo.mobilePhoneInfo.ua = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetPersonalInfo_UA] as string;
                        }
                    }
                }

                if (serviceInfos != null)
                {
                    // The list is copied into a typed array in document order. SERVICES with no
                    // SERVICE children gives an empty array, not null.
                    retInfo.serviceInfo = new ServiceInfo[serviceInfos.Count];
                    for (int i = 0; i < serviceInfos.Count; ++i)
					{
                        // The cast cannot produce null, because only ServiceInfo objects are added
                        // to this list.
                        retInfo.serviceInfo[i] = serviceInfos[i] as ServiceInfo;
					}
                }

                if (phrasesDesc != null)
                {
                    // phrases receives the ArrayList itself, not a copy.
                    retInfo.phrases = phrasesDesc;
                }

            }
            catch (Exception ee)
            {
                // Only the tag and message are logged. retInfo is returned with whatever was
                // filled before the failure, and lists collected so far are not copied because the
                // copy steps sit after the loop inside the try.
                ToolsUtility.LogWriter("ResponseBuilder.GetUserInfoConfig",ee.Message);
            }
            // Clearing these locals only drops the method's references; retInfo.phrases still
            // refers to the same list.
            serviceInfos = null;
            phrasesDesc = null;
            return retInfo;
        }

        /// <summary>
        /// Performs the same parse as GetPersonalInfo, keyed on BN_PersonalInfo constants instead
        /// of S_GetPersonalInfo ones. The ordering rules, defaults, IVR and primary-email mapping,
        /// and failure behaviour described there apply line for line, so a change to one parser
        /// normally needs the same change in the other.
        /// </summary>
        public UserInfoConfig NTF_PersonalInfo(McpBody p_objMcpBody)
        {
            UserInfoConfig retInfo = new UserInfoConfig();

            ArrayList serviceInfos = null;
            ArrayList phrasesDesc = null;
            // As in GetPersonalInfo, this call is outside the try, so its exceptions reach the
            // caller unlogged.
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_PERSONAL)
                        {
                            string ivrStatus = "";

                            // A later BN_PersonalInfo_PERSONAL element replaces this UserInfo
                            // along with any device info attached to it.
                            retInfo.userInfo = new UserInfo();

                            retInfo.userInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_VERSION] as string;
                            retInfo.userInfo.Name = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_NAME] as string;
                            retInfo.userInfo.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_NICKNAME] as string;
                            retInfo.userInfo.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_GENDER] as string);
                            retInfo.userInfo.contact._presence = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_IMPRESA] as string;
                            retInfo.userInfo.PhotoCRC = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PORTRAIT_CRC] as string;
                            retInfo.userInfo.BirthDate = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_BIRTH_DATE] as string;
                            // The trailing dot is removed before IsDate runs, and the trimmed
                            // string is what gets stored.
                            retInfo.userInfo.BirthDate = ParseBirthdayDate(retInfo.userInfo.BirthDate);                           
                            if (Microsoft.VisualBasic.Information.IsDate(retInfo.userInfo.BirthDate))
                            {
                                retInfo.userInfo.birthday_valid = true;
                                retInfo.userInfo.age = SipcCodeDefine.getAgeFromBirthday(retInfo.userInfo.BirthDate);

                            }
                            else
                            {
                                retInfo.userInfo.birthday_valid = false;
                            }
                            
                            retInfo.userInfo.Nation = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_NATION] as string;

                            retInfo.userInfo.Province = ToolsUtility.GetProvinceFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PROVINCE] as string);

                            retInfo.userInfo.City = ToolsUtility.GetCityFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_CITY] as string);

                            retInfo.userInfo.Memo = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PROFILE] as string;

                            retInfo.userInfo.lunar_animal = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_LUNAR_ANIMAL] as string;
                            retInfo.userInfo.horoscope = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_HOROSCOPE] as string;
                            retInfo.userInfo.BloodType = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_BLOOD_TYPE] as string;
                            retInfo.userInfo.occupation = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_OCCUPATION] as string;
                            retInfo.userInfo.hobby = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_HOBBY] as string;

                            retInfo.userInfo.job_title = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_JOB_TITLE] as string;

                            // null gives None, "0" gives False, and any other string gives True.
                            ivrStatus = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_IVR_ENABLED] as string;
                            if (ivrStatus == null)
                            {
                                retInfo.userInfo.ivr_enabled = RelationStatus.None;

                            }
                            else
                            {
                                retInfo.userInfo.ivr_enabled = RelationStatus.True;
                                if (ivrStatus == "0")
                                    retInfo.userInfo.ivr_enabled = RelationStatus.False;
                            }

                            retInfo.userInfo.home_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_HOME_PHONE] as string;
                            retInfo.userInfo.other_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_OTHER_PHONE] as string;
                            retInfo.userInfo.work_phone = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_WORK_PHONE] as string;
                            retInfo.userInfo.personal_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PERSONAL_EMAIL] as string;
                            retInfo.userInfo.work_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_WORK_EMAIL] as string;
                            retInfo.userInfo.other_email = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_OTHER_EMAIL] as string;

                            // "1" selects personal_email, "2" selects work_email, and anything
                            // else, including null, selects other_email; the three email reads
                            // above must come first.
                            if ((p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PRIMARY_EMAIL] as string) == "1")
                                retInfo.userInfo.primary_email = retInfo.userInfo.personal_email;
                            else if ((p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_PRIMARY_EMAIL] as string) == "2")
                                retInfo.userInfo.primary_email = retInfo.userInfo.work_email;
                            else
                                retInfo.userInfo.primary_email = retInfo.userInfo.other_email;

                            retInfo.userInfo.Company = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_COMPANY] as string;

                            retInfo.userInfo.Company_website = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_COMPANY_WEBSITE] as string;

                            retInfo.userInfo._Is_Photo_Default = false;


                            retInfo.userInfo.address_enabled = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_ADDRESS_ENABLED] as string;
                        }
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_SERVICES)
                        {
                            retInfo.ServiceInfoVersion = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_VERSION] as string;

                            serviceInfos = new ArrayList();
                        }


                        // A SERVICE before any SERVICES element makes Add throw on the null list,
                        // which ends the parse through the catch below.
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_SERVICE)
                        {
                            ServiceInfo serviceItemInfo = new ServiceInfo();

                            serviceItemInfo.id = SipcCodeDefine.Get_ServiceType(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_ID] as string);
                            serviceItemInfo.name = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_NAME] as string;  ;
                            serviceItemInfo.desc = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_DESC] as string;

                            serviceInfos.Add(serviceItemInfo);
                        }


                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_PHRASES)
                        {
                            retInfo.PhrasesVersion = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_VERSION] as string;

                            phrasesDesc = new ArrayList();
                        }
                        // Needs an earlier PHRASES element; a null DESC adds a null entry.
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_PHRASE)
                        {
                            phrasesDesc.Add(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_DESC] as string);
                        }

                        // Attaches to the UserInfo from the latest PERSONAL element, so a PERSONAL
                        // element later in the body drops these details.
                        if (p_objMcpBody.CurrentFragment.Element == Element.BN_PersonalInfo_MOBILE_DEVICE)
                        {
                            retInfo.userInfo.mobilePhoneInfo = new MobilePhoneInfo();

                            retInfo.userInfo.mobilePhoneInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_VERSION] as string;
                            retInfo.userInfo.mobilePhoneInfo.brand = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_BRAND] as string;
                            retInfo.userInfo.mobilePhoneInfo.type_mode = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_TYPE_MODE] as string;
                            retInfo.userInfo.mobilePhoneInfo.os_version = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_OS_VERSION] as string;
                            retInfo.userInfo.mobilePhoneInfo.screen_size = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_SCREEN_SIZE] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_SMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.mms = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_MMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.gprs = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_GPRS] as string;
                            retInfo.userInfo.mobilePhoneInfo.clientarea = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_CLIENTAREA] as string;
                            retInfo.userInfo.mobilePhoneInfo.color_depth = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_COLOR_DEPTH] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_esms = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_SMS_ESMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_tsms = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_SMS_TSMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.sms_wbsms = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_SMS_WBSMS] as string;
                            retInfo.userInfo.mobilePhoneInfo.gprs_class = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_GPRS_CLASS] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_CAMERA] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera_zoom = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_CAMERA_ZOOM] as string;
                            retInfo.userInfo.mobilePhoneInfo.camera_pixels = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_CAMERA_PIXELS] as string;
                            retInfo.userInfo.mobilePhoneInfo.ua = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PersonalInfo_UA] as string;
                        }

                    }
                }

                if (serviceInfos != null)
                {
                    retInfo.serviceInfo = new ServiceInfo[serviceInfos.Count];
                    for (int i = 0; i < serviceInfos.Count; ++i)
                    {
                        retInfo.serviceInfo[i] = serviceInfos[i] as ServiceInfo;
                    }
                }

                if (phrasesDesc != null)
                {
                    retInfo.phrases = phrasesDesc;
                }
            }
            catch (Exception ee)
            {
                // Logs under the same tag as GetPersonalInfo, so the tag alone does not show which
                // parser failed.
                ToolsUtility.LogWriter("ResponseBuilder.GetUserInfoConfig",ee.Message);
            }
            serviceInfos = null;
            phrasesDesc = null;
            return retInfo;
        }

        /// <summary>
        /// Removes exactly one trailing '.' and otherwise returns the input unchanged. null and ""
        /// pass through, "." becomes "", and "1990.1.1.." becomes "1990.1.1.". The null and length
        /// checks come first so EndsWith and Substring are never called on null.
        /// </summary>
        private string ParseBirthdayDate(string birthDate)
        {
            if (birthDate != null && birthDate.Length > 0 && birthDate.EndsWith(".")) return birthDate.Substring(0, birthDate.Length-1);
            return birthDate;
        }

	}
}
