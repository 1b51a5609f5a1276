/*
 * Parses profile XML strings into user objects, using one forward-only XmlTextReader pass each.
 * SetPersonalInfo reads only the personal element into a UserInfo. GetPersonalInfo also gathers
 * services, phrases and mobile-device data into a UserInfoConfig; it builds lists while reading
 * and copies them into the result after the loop. Both parsers read attributes only and map coded
 * values through SipcCodeDefine and ToolsUtility. Errors inside the loop are caught, then the
 * reader and stream are closed and whatever was filled is returned. Two private helpers map IVR
 * codes to an enum and pull a value out of a semicolon-separated string.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections;
using Zenmevio.Client.Mobile.Utility;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Net.App
{
    public partial class McpResponseBuilder
    {
        /// <summary>
        /// A shared instance, created once when the type is initialized.
        /// </summary>
        public static McpResponseBuilder objResponseBuilder = new McpResponseBuilder();

        public UserInfo SetPersonalInfo(string xmlStr)
        {
            UserInfo UserInfoobj = new UserInfo();

            // The string is re-encoded as UTF-8 bytes so the reader can work on a stream; a null
            // xmlStr throws here, outside the try, and reaches the caller.
            MemoryStream list = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader reader = new XmlTextReader(list);
            // With no resolver, the reader fetches no external DTDs or entities that the document
            // refers to.
            reader.XmlResolver = null;
            // Insignificant whitespace is not returned as nodes, and only element nodes are
            // inspected anyway.
            reader.WhitespaceHandling = WhitespaceHandling.Significant;

            // This is a plain text search for a declaration. MoveToContent skips the declaration
            // and stops on the first content node, and the loop's first Read then moves past that
            // node, so matching starts with the node after it.
            if (xmlStr.IndexOf("?xml") >= 0)
            {
                reader.MoveToContent();
            }

            // Any exception while reading is swallowed and the fields set so far are kept; the
            // cleanup after the try runs either way.
            try
            {

                while (reader.Read())
                {

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Only the personal element is used and every field comes from its
                        // attributes; all other elements are passed over.
                        if (reader.Name == "personal")
                        {
                            UserInfoobj.version = reader.GetAttribute("version");
                            UserInfoobj.Name = reader.GetAttribute("name");

                            UserInfoobj.contact._nickName = reader.GetAttribute("nickname");
                            // Gender here, and province, city and blood-type below, go through
                            // converter calls instead of being stored as read.
                            UserInfoobj.contact._genderType = SipcCodeDefine.Get_Gender(reader.GetAttribute("gender"));
                            UserInfoobj.contact._presence = reader.GetAttribute("impresa");
                            UserInfoobj.PhotoCRC = reader.GetAttribute("portrait-crc");
                            UserInfoobj.BirthDate = reader.GetAttribute("birth-date");
                            string temp = reader.GetAttribute("birth-valid");
                            // birthday_valid starts false and becomes true only when
                            // Information.IsDate accepts the birth-date text; age is computed only
                            // in that case.
                            UserInfoobj.birthday_valid = false;
                            if (Information.IsDate(UserInfoobj.BirthDate))
                            {
                                UserInfoobj.birthday_valid = true;
                                UserInfoobj.age = SipcCodeDefine.getAgeFromBirthday(UserInfoobj.BirthDate);
                            }

                            UserInfoobj.Nation = reader.GetAttribute("nation");
                            UserInfoobj.Province = ToolsUtility.GetProvinceFromCode(reader.GetAttribute("province"));
                            UserInfoobj.City = ToolsUtility.GetCityFromCode(reader.GetAttribute("city"));
                            UserInfoobj.Memo = reader.GetAttribute("profile");
                            UserInfoobj.lunar_animal = reader.GetAttribute("lunar-animal");
                            UserInfoobj.horoscope = reader.GetAttribute("horoscope");
                            // BloodType is converted only when the attribute exists, so a missing
                            // one leaves it at its default; GetPersonalInfo passes the attribute
                            // on even when it is absent.
                            if (reader.GetAttribute("blood-type") != null)
                                UserInfoobj.BloodType = SipcCodeDefine.Get_BloodType(reader.GetAttribute("blood-type"));
                            UserInfoobj.occupation = reader.GetAttribute("occupation");
                            UserInfoobj.hobby = reader.GetAttribute("hobby");
                            UserInfoobj.job_title = reader.GetAttribute("job-title");
                            // ivr-enabled has three states: a missing attribute gives NONE, "0"
                            // gives DISABLED, and any other value, such as "1", gives ENABLED.
                            temp = reader.GetAttribute("ivr-enabled");
                            if (temp == null) { UserInfoobj.ivr_enabled = RelationStatus.NONE; }
                            else
                            {
                                UserInfoobj.ivr_enabled = RelationStatus.ENABLED;
                                if (temp == "0") UserInfoobj.ivr_enabled = RelationStatus.DISABLED;
                            }
                            UserInfoobj.work_phone = reader.GetAttribute("work-phone");
                            UserInfoobj.home_phone = reader.GetAttribute("home-phone");
                            UserInfoobj.other_phone = reader.GetAttribute("other-phone");
                            UserInfoobj.personal_email = reader.GetAttribute("personal-email");
                            UserInfoobj.work_email = reader.GetAttribute("work-email");
                            UserInfoobj.other_email = reader.GetAttribute("other-email");
                            // primary-email picks which address is primary: "1" copies
                            // personal-email, "2" copies work-email, and any other value, a
                            // missing attribute included, copies other-email. For example,
                            // primary-email="2" with work-email="x" gives primary_email "x".
                            if (reader.GetAttribute("primary-email") == "1")
                            { UserInfoobj.primary_email = reader.GetAttribute("personal-email"); }
                            else if (reader.GetAttribute("primary-email") == "2")
                            { UserInfoobj.primary_email = reader.GetAttribute("work-email"); }
                            else
                            { UserInfoobj.primary_email = reader.GetAttribute("other-email"); }
                            UserInfoobj.Company = reader.GetAttribute("company");
                            UserInfoobj.Company_website = reader.GetAttribute("company-website");

                        }//end personal

                    }
                }
            }
            catch
            {
            }
            // Cleanup comes after the try, so it also runs after a swallowed error.
            reader.Close();
            reader = null;
            list.Close();
            list = null;
            return UserInfoobj;
        }


        /// <summary>
        /// Fills a UserInfoConfig from a full profile document in one pass. Elements are matched by
        /// name wherever they appear; the services and phrases lists are started by their container
        /// element and filled by each child element that follows it.
        /// </summary>
        public UserInfoConfig GetPersonalInfo(string xmlStr)
        {
            MemoryStream list = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlStr));
            UserInfoConfig UserInfoConfigobj = new UserInfoConfig();

            // These stay null unless the matching container element appears, and that decides
            // whether serviceInfo and phrases are assigned after the loop.
            ArrayList list_services = null;
            ArrayList list_phrases = null;

            XmlTextReader reader = new XmlTextReader(list);
            reader.XmlResolver = null;
            // MoveToContent runs outside the try, so malformed input that fails here goes to the
            // caller instead of being logged.
            reader.MoveToContent();
            try
            {

                while (reader.Read())
                {

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // The result wrapper supplies nothing used here, so the remaining name
                        // checks are skipped for it.
                        if (reader.Name == "result")
                        {
                            continue;
                        }

                        if (reader.Name == "personal")
                        {
                            string tempStr = "";
                            // Each personal element replaces userInfo with a fresh UserInfo, so a
                            // later personal element discards earlier data, including
                            // mobile-device details already attached.
                            UserInfoConfigobj.userInfo = new UserInfo();

                            UserInfoConfigobj.userInfo.version = reader.GetAttribute("version");
                            UserInfoConfigobj.userInfo.Name = reader.GetAttribute("name");

                            UserInfoConfigobj.userInfo.contact._nickName = reader.GetAttribute("nickname");
                            UserInfoConfigobj.userInfo.contact._genderType = SipcCodeDefine.Get_Gender(reader.GetAttribute("gender"));
                            UserInfoConfigobj.userInfo.contact._presence = reader.GetAttribute("impresa");
                            UserInfoConfigobj.userInfo.PhotoCRC = reader.GetAttribute("portrait-crc");
                            UserInfoConfigobj.userInfo.BirthDate = reader.GetAttribute("birth-date");
                            // The raw birth-date goes through ParseBirthdayDate before the IsDate
                            // check, whereas SetPersonalInfo tests the raw text.
                            UserInfoConfigobj.userInfo.BirthDate = ParseBirthdayDate(UserInfoConfigobj.userInfo.BirthDate);
                            if (Information.IsDate(UserInfoConfigobj.userInfo.BirthDate))
                            {
                                UserInfoConfigobj.userInfo.birthday_valid = true;
                                UserInfoConfigobj.userInfo.age = SipcCodeDefine.getAgeFromBirthday(UserInfoConfigobj.userInfo.BirthDate);
                            }
                            else
                                UserInfoConfigobj.userInfo.birthday_valid = false;

                            UserInfoConfigobj.userInfo.Nation = reader.GetAttribute("nation");
                            UserInfoConfigobj.userInfo.Province = ToolsUtility.GetProvinceFromCode(reader.GetAttribute("province"));
                            UserInfoConfigobj.userInfo.City = ToolsUtility.GetCityFromCode(reader.GetAttribute("city"));
                            UserInfoConfigobj.userInfo.Memo = reader.GetAttribute("profile");
                            UserInfoConfigobj.userInfo.lunar_animal = reader.GetAttribute("lunar-animal");
                            UserInfoConfigobj.userInfo.horoscope = reader.GetAttribute("horoscope");
                            // Get_BloodType is called even when blood-type is missing, so it
                            // receives null in that case.
                            UserInfoConfigobj.userInfo.BloodType = SipcCodeDefine.Get_BloodType(reader.GetAttribute("blood-type"));
                            UserInfoConfigobj.userInfo.occupation = reader.GetAttribute("occupation");
                            UserInfoConfigobj.userInfo.hobby = reader.GetAttribute("hobby");
                            UserInfoConfigobj.userInfo.job_title = reader.GetAttribute("job-title");
                            tempStr = reader.GetAttribute("ivr-enabled");
                            if (tempStr == null) UserInfoConfigobj.userInfo.ivr_enabled = RelationStatus.NONE;
                            else
                            {
                                UserInfoConfigobj.userInfo.ivr_enabled = RelationStatus.ENABLED;
                                // "0" gives DISABLED, as in SetPersonalInfo.
                                if (tempStr == "0") UserInfoConfigobj.userInfo.ivr_enabled = RelationStatus.DISABLED;
                            }
                            UserInfoConfigobj.userInfo.home_phone = reader.GetAttribute("home-phone");
                            UserInfoConfigobj.userInfo.other_phone = reader.GetAttribute("other-phone");
                            UserInfoConfigobj.userInfo.work_phone = reader.GetAttribute("work-phone");
                            UserInfoConfigobj.userInfo.personal_email = reader.GetAttribute("personal-email");
                            UserInfoConfigobj.userInfo.work_email = reader.GetAttribute("work-email");
                            UserInfoConfigobj.userInfo.other_email = reader.GetAttribute("other-email");
                            if (reader.GetAttribute("primary-email") == "1")
                            { UserInfoConfigobj.userInfo.primary_email = reader.GetAttribute("personal-email"); }
                            else if (reader.GetAttribute("primary-email") == "2")
                            { UserInfoConfigobj.userInfo.primary_email = reader.GetAttribute("work-email"); }
                            else
                            { UserInfoConfigobj.userInfo.primary_email = reader.GetAttribute("other-email"); }
                            UserInfoConfigobj.userInfo.Company = reader.GetAttribute("company");
                            UserInfoConfigobj.userInfo.Company_website = reader.GetAttribute("company-website");

                            UserInfoConfigobj.userInfo.Photo_Path = reader.GetAttribute("PhotoPath");

                            tempStr = reader.GetAttribute("IsPhotoDefault");
                            // Only the exact string "1" marks the photo as default; a missing
                            // attribute or any other value gives false.
                            if (tempStr != null && tempStr == "1")
                                UserInfoConfigobj.userInfo._Is_Photo_Default = true;
                            else
                                UserInfoConfigobj.userInfo._Is_Photo_Default = false;

                        }//end personal

                        // The else chain only stops further name tests once services matches; the
                        // names are distinct, so each element reaches at most one branch.
                        if (reader.Name == "services")
                        {
                            UserInfoConfigobj.ServiceInfoVersion = reader.GetAttribute("version");
                            // A services element starts a new list, so when there are two such
                            // elements only the services after the last one are kept.
                            list_services = new ArrayList();

                        }
                        else
                        {
                            if (reader.Name == "service")
                            {
                                ServiceInfo serviceInfoInstanse = new ServiceInfo();
                                // A service element must follow a services element, because
                                // list_services is created only there; one with no services before
                                // it throws into the catch below and ends the parse.
                                serviceInfoInstanse.id = SipcCodeDefine.Get_ServiceType(reader.GetAttribute("id"));
                                serviceInfoInstanse.name = reader.GetAttribute("name");
                                serviceInfoInstanse.desc = reader.GetAttribute("desc");
                                list_services.Add(serviceInfoInstanse);
                            }
                            if (reader.Name == "phrases")
                            {
                                UserInfoConfigobj.PhrasesVersion = reader.GetAttribute("version");
                                list_phrases = new ArrayList();

                            }
                            else
                            {
                                // Each phrase adds its content attribute, null if missing, to the
                                // list started by the preceding phrases element, under the same
                                // ordering rule as service.
                                if (reader.Name == "phrase")
                                    list_phrases.Add(reader.GetAttribute("content"));



                                if (reader.Name == "mobile-device")
                                {
                                    // This writes into whatever userInfo currently holds, which
                                    // the personal branch sets, so its details survive only if no
                                    // personal element comes after it.
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo = new MobilePhoneInfo();
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.version = reader.GetAttribute("version");

                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.brand = reader.GetAttribute("brand");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.type_mode = reader.GetAttribute("type-mode");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.os_version = reader.GetAttribute("os-version");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.screen_size = reader.GetAttribute("screen-size");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.sms = reader.GetAttribute("sms");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.mms = reader.GetAttribute("mms");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.gprs = reader.GetAttribute("gprs");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.clientarea = reader.GetAttribute("clientarea");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.color_depth = reader.GetAttribute("color-depth");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.sms_esms = reader.GetAttribute("sms-esms");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.sms_tsms = reader.GetAttribute("sms-tsms");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.sms_wbsms = reader.GetAttribute("sms-wbsms");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.gprs_class = reader.GetAttribute("gprs-class");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.camera = reader.GetAttribute("camera");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.camera_zoom = reader.GetAttribute("camera-zoom");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.camera_pixels = reader.GetAttribute("camera-pixels");
                                    UserInfoConfigobj.userInfo.mobilePhoneInfo.ua = reader.GetAttribute("ua");



                                }
                            }
                        }


                    }
                }
                // The ArrayList is copied into a typed array; the as cast cannot yield null here,
                // because only ServiceInfo objects are added.
                if (list_services != null)
                {
                    UserInfoConfigobj.serviceInfo = new ServiceInfo[list_services.Count];
                    for (int i = 0; i < list_services.Count; i++)
                        UserInfoConfigobj.serviceInfo[i] = list_services[i] as ServiceInfo;
                }
                // phrases receives the list itself, not a copy.
                if (list_phrases != null)
                    UserInfoConfigobj.phrases = list_phrases;
            }
            catch (Exception ex)
            {
                // The exception message is logged and the partly filled object is still returned.
                ToolsUtility.LogWriter("ResponseBuilder.GetUserInfoConfig", ex.Message);
            }
            reader.Close();
            reader = null;
            list_services = null;
            list_phrases = null;
            list.Close();
            list = null;
            return UserInfoConfigobj;
        }

        /// <summary>
        /// Maps the codes "0" through "5" onto relation statuses; any other string, null included,
        /// falls to default. For example, "3" gives CN_STRANGER and "7" gives NONE.
        /// </summary>
        private IvrRelationStatus GetIvrRelationStatus(string str)
        {
            IvrRelationStatus tmpValue = IvrRelationStatus.NONE;
            switch (str)
            {
                case "0":
                    tmpValue = IvrRelationStatus.ALL_FRIEND;
                    break;
                case "1":
                    tmpValue = IvrRelationStatus.ALL_STRANGER;
                    break;
                case "2":
                    tmpValue = IvrRelationStatus.CN_FRIEND;
                    break;
                case "3":
                    tmpValue = IvrRelationStatus.CN_STRANGER;
                    break;
                case "4":
                    tmpValue = IvrRelationStatus.HK_TW_MAC_FRIEND;
                    break;
                case "5":
                    tmpValue = IvrRelationStatus.HK_TW_MAC_STRANGER;
                    break;
                default:
                    tmpValue = IvrRelationStatus.NONE;
                    break;
            }
            return tmpValue;
        }

        /// <summary>
        /// Returns the text between the first '=' after type and the next ';', or empty when type
        /// is not found. For example, with str "a=1;b=2" and type "a": type is at 0 and '=' at 1,
        /// so the start is 2; ';' is at 3, the length is 1, and the result is "1".
        /// </summary>
        private string GetValueByTypeName(string str, string type)
        {
            int position1 = str.IndexOf(type);
            if (position1 < 0)
                return "";
            position1 = str.IndexOf("=", position1);
            position1++;
            int position2 = str.IndexOf(";", position1);
            // When no ';' follows, the end position is taken from the string length instead.
            if ((position2 <= 0))
            {
                position2 = str.Length - 1;
            }
            int position3 = position2 - position1;
            str = str.Substring(position1, position3);
            return str;
        }
    }

}
