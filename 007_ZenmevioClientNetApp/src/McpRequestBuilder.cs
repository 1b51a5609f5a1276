/*
 * Builds the argument bodies for the client's requests, one public method per request kind. Most
 * methods create a fresh McpBody, open elements, attach attributes to the element just opened,
 * close the elements in reverse order, call Flush and return the body; the nesting comes only from
 * the order of those calls. Four methods instead write XML with XmlTextWriter into a MemoryStream
 * and return a string. The Invite_* methods put line-based session-description text into the body
 * with Assign. The class keeps no per-call state, so its methods can be called in any order and
 * each returns an independent result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Element = Zenmevio.Client.Net.Mcp.Element;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Net.App 
{
	/// <summary>
	/// Stateless builder: every method takes only its arguments and returns a new body or string,
	/// so a single instance can be shared across callers.
	/// </summary>
	public class McpRequestBuilder
	{
		/// <summary>
		/// Shared instance for callers that do not construct their own builder; since the class
		/// holds no fields besides this one, using it or a new instance gives the same output.
		/// </summary>
		public static McpRequestBuilder objRequestBuilder = new McpRequestBuilder();

		#region service

		/// <summary>
		/// Nothing to set up, because each builder method allocates everything it needs locally.
		/// </summary>
		public McpRequestBuilder()
		{
		}

		#region SubscribeService
		/// <summary>
		/// Wraps the service id in three nested elements: service, then resource use, then
		/// presence, with the id as an attribute of the innermost one.
		/// </summary>
		public McpBody SubscribeService(string service_id)
		{
			McpBody mcbody=new McpBody();
			mcbody.AddElement(Element.S_SubscribeService_SERVICE);
			mcbody.AddElement(Element.USE_RESOURCE);
			mcbody.AddElement(Element.S_SubscribeService_PRESENCE);
			mcbody.AddAttribute(Attribute.S_SubscribeService_ID,service_id);
			mcbody.AddElementEnd(Element.S_SubscribeService_PRESENCE);
			mcbody.AddElementEnd(Element.USE_RESOURCE);
			mcbody.AddElementEnd(Element.S_SubscribeService_SERVICE);
			// Each McpBody builder in this class ends with Flush before returning, after the last
			// AddElementEnd has closed the outermost element; keep that order when adding new
			// builders.
			mcbody.Flush();
			return mcbody;
		}
		#endregion

		#region REG
		/// <summary>
		/// Builds the full registration argument block: client identity, the services and contact
		/// events to listen on, the relation lists and auth items to expose, and the initial
		/// presence taken from the two parameters.
		/// </summary>
		public McpBody REG(StatusType p_enmType,string strExtendedType)
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			McpBody p_mcbody = new McpBody();
			// R_ARGS stays open until the very end of the method; every block below is nested
			// inside it.
			p_mcbody.AddElement(Element.R_ARGS);
			p_mcbody.AddElement(Element.R_CLIENT);
			p_mcbody.AddAttribute(Attribute.CLIENT_TYPE,"PocketPC");
			p_mcbody.AddAttribute(Attribute.ATTRI_SUPPORT,"0");
			p_mcbody.AddAttribute(Attribute.R_VERSION,"2.2");
			p_mcbody.AddElementEnd(Element.R_CLIENT);
			p_mcbody.AddElement(Element.RESOURCE);
			// Semicolon-separated list of services to listen on; in this overload personal-group
			// appears twice.
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE,"simple-im;temp-group;personal-group;im-session;personal-group");
			p_mcbody.AddElementEnd(Element.RESOURCE);
			p_mcbody.AddElement(Element.R_CONTACTS);
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE, "contact");
			p_mcbody.AddElementEnd(Element.R_CONTACTS);
			p_mcbody.AddElement(Element.RELATION);
			p_mcbody.AddElement(Element.R_BUDDIES);
			p_mcbody.AddAttribute(Attribute.EXPOSE,"all");
			p_mcbody.AddElementEnd(Element.R_BUDDIES);
			p_mcbody.AddElement(Element.R_BLACKLIST);
			p_mcbody.AddAttribute(Attribute.EXPOSE ,"all");
			p_mcbody.AddElementEnd(Element.R_BLACKLIST);
			// Only this overload asks for the chat-friends list, and it exposes "phrases" rather
			// than "all".
			p_mcbody.AddElement(Element.R_CHAT_FRIENDS);
			p_mcbody.AddAttribute(Attribute.EXPOSE ,"phrases");
			p_mcbody.AddElementEnd(Element.R_CHAT_FRIENDS);
			p_mcbody.AddElementEnd(Element.RELATION);
			

			// The AUTH block lists password, identity, phone number, permission and email; only
			// identity and phone number carry an EXPOSE attribute.
			p_mcbody.AddElement(Element.AUTH);
			p_mcbody.AddElement(Element.R_PASSWORD);
			p_mcbody.AddElementEnd(Element.R_PASSWORD);
			p_mcbody.AddElement(Element.IDENTITY);
			p_mcbody.AddAttribute(Attribute.EXPOSE , "all");
			p_mcbody.AddElementEnd(Element.IDENTITY);
			p_mcbody.AddElement(Element.PHONENUMBER);
			p_mcbody.AddAttribute(Attribute.EXPOSE, "all");
			p_mcbody.AddElementEnd(Element.PHONENUMBER);
			p_mcbody.AddElement(Element.PERMISSION);
			p_mcbody.AddElementEnd(Element.PERMISSION);
            p_mcbody.AddElement(Element.EMAIL);
            p_mcbody.AddElementEnd(Element.EMAIL);
			p_mcbody.AddElementEnd(Element.AUTH);
			p_mcbody.AddElement(Element.R_EVENTS);
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE, "personal;contacts");
			p_mcbody.AddElementEnd(Element.R_EVENTS);
			p_mcbody.AddElement(Element.USESECRET);
			p_mcbody.AddElementEnd(Element.USESECRET);


			p_mcbody.AddElement(Element.R_PRESENCE);
			p_mcbody.AddElement(Element.R_BASIC);
			// The presence value is sent as the enum's underlying integer, so the order and values
			// of StatusType directly change what goes on the wire.
			p_mcbody.AddAttribute(Attribute.BASIC_TYPE,((int)p_enmType).ToString());
			// A null extended type becomes an empty attribute value, and any other value is
			// trimmed; the attribute is written in both cases.
			p_mcbody.AddAttribute(Attribute.EXTEND_TYPE,strExtendedType==null? string.Empty:strExtendedType.Trim());
			p_mcbody.AddElementEnd(Element.R_BASIC);
			p_mcbody.AddElementEnd(Element.R_PRESENCE);
			p_mcbody.AddElementEnd(Element.R_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region REG2
		/// <summary>
		/// Same layout as REG with these differences: client version "3", personal-group moved from
		/// the resource listener to the contacts listener, no chat-friends relation, and USESECRET
		/// carrying value and expose attributes.
		/// </summary>
		public McpBody REG2(StatusType p_enmType,string strExtendedType)
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.R_ARGS);
			p_mcbody.AddElement(Element.R_CLIENT);
			p_mcbody.AddAttribute(Attribute.CLIENT_TYPE,"PocketPC");
			p_mcbody.AddAttribute(Attribute.ATTRI_SUPPORT,"0");

			// Version "3" here against "2.2" in REG is the main switch between the two
			// registration bodies.
			p_mcbody.AddAttribute(Attribute.R_VERSION,"3");
			p_mcbody.AddElementEnd(Element.R_CLIENT);
			p_mcbody.AddElement(Element.RESOURCE);
			// personal-group is listed once here and then added to the contacts listener on the
			// next element instead.
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE,"simple-im;temp-group;im-session;personal-group");

			p_mcbody.AddElementEnd(Element.RESOURCE);
			p_mcbody.AddElement(Element.R_CONTACTS);
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE, "contact;personal-group");
			p_mcbody.AddElementEnd(Element.R_CONTACTS);

			p_mcbody.AddElement(Element.RELATION);
			p_mcbody.AddElement(Element.R_BUDDIES);
			p_mcbody.AddAttribute(Attribute.EXPOSE,"all");
			p_mcbody.AddElementEnd(Element.R_BUDDIES);

			p_mcbody.AddElement(Element.R_BLACKLIST);
			p_mcbody.AddAttribute(Attribute.EXPOSE ,"all");
			p_mcbody.AddElementEnd(Element.R_BLACKLIST);
			p_mcbody.AddElementEnd(Element.RELATION);
			



			p_mcbody.AddElement(Element.AUTH);
			p_mcbody.AddElement(Element.R_PASSWORD);
			p_mcbody.AddElementEnd(Element.R_PASSWORD);
			p_mcbody.AddElement(Element.IDENTITY);
			p_mcbody.AddAttribute(Attribute.EXPOSE , "all");
			p_mcbody.AddElementEnd(Element.IDENTITY);
			p_mcbody.AddElement(Element.PHONENUMBER);
			p_mcbody.AddAttribute(Attribute.EXPOSE, "all");
			p_mcbody.AddElementEnd(Element.PHONENUMBER);
			p_mcbody.AddElement(Element.PERMISSION);
			p_mcbody.AddElementEnd(Element.PERMISSION);
             p_mcbody.AddElement(Element.EMAIL);
            p_mcbody.AddElementEnd(Element.EMAIL);
			p_mcbody.AddElementEnd(Element.AUTH);
			p_mcbody.AddElement(Element.R_EVENTS);
			p_mcbody.AddAttribute(Attribute.LISTEN_SERVICE, "personal;contacts");
			p_mcbody.AddElementEnd(Element.R_EVENTS);
            // Unlike REG, USESECRET gets both R_VALUE and EXPOSE set to "all" rather than being
            // left empty.
            p_mcbody.AddElement(Element.USESECRET);
            p_mcbody.AddAttribute(Attribute.R_VALUE, "all");
            p_mcbody.AddAttribute(Attribute.EXPOSE, "all");
            p_mcbody.AddElementEnd(Element.USESECRET);

			p_mcbody.AddElement(Element.R_PRESENCE);
			p_mcbody.AddElement(Element.R_BASIC);
			p_mcbody.AddAttribute(Attribute.BASIC_TYPE,((int)p_enmType).ToString());
			p_mcbody.AddAttribute(Attribute.EXTEND_TYPE,strExtendedType==null? string.Empty:strExtendedType.Trim());
			p_mcbody.AddElementEnd(Element.R_BASIC);
			p_mcbody.AddElementEnd(Element.R_PRESENCE);
			p_mcbody.AddElementEnd(Element.R_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region REG1
		/// <summary>
		/// Minimal registration body: only the client element with type, attribute-support flag and
		/// version "3", with no listeners, relations or presence.
		/// </summary>
		public McpBody REG1()
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.R_ARGS);
			p_mcbody.AddElement(Element.R_CLIENT);
			p_mcbody.AddAttribute(Attribute.CLIENT_TYPE,"PocketPC");
			p_mcbody.AddAttribute(Attribute.ATTRI_SUPPORT,"0");
			p_mcbody.AddAttribute(Attribute.R_VERSION,"3");
			p_mcbody.AddElementEnd(Element.R_CLIENT);
            p_mcbody.AddElementEnd(Element.R_ARGS);
            p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region GetPersonalInfo
		/// <summary>
		/// Asks for personal data, services and config, each with attributes "all"; the first three
		/// version arguments are optional per section.
		/// </summary>
		public McpBody GetPersonalInfo(string ver_personal,string ver_service,string ver_config,string ver_device)
		{
			McpBody mcbody=new McpBody();
			mcbody.AddElement(Element.S_GetPersonalInfo_ARGS);
			mcbody.AddElement(Element.S_GetPersonalInfo_PERSONAL);
			// The version attribute is added only for a non-blank value and is sent trimmed; null,
			// "" or "  " leave it out, so that section is requested without a version.
			if(ver_personal!=null && ver_personal.Trim().Length>0)
				mcbody.AddAttribute(Attribute.S_GetPersonalInfo_VERSION, ver_personal.Trim());
			mcbody.AddAttribute(Attribute.S_GetPersonalInfo_ATTRIBUTES, "all");
			mcbody.AddElementEnd(Element.S_GetPersonalInfo_PERSONAL);
			mcbody.AddElement(Element.S_GetPersonalInfo_SERVICES);
			if(ver_service!=null && ver_service.Trim().Length>0)
				mcbody.AddAttribute(Attribute.S_GetPersonalInfo_VERSION, ver_service.Trim());
			mcbody.AddAttribute(Attribute.S_GetPersonalInfo_ATTRIBUTES, "all");
			mcbody.AddElementEnd(Element.S_GetPersonalInfo_SERVICES);
			mcbody.AddElement(Element.S_GetPersonalInfo_CONFIG);
			if(ver_config!=null && ver_config.Trim().Length>0)
				mcbody.AddAttribute(Attribute.S_GetPersonalInfo_VERSION, ver_config.Trim());
			mcbody.AddAttribute(Attribute.S_GetPersonalInfo_ATTRIBUTES, "all");
			mcbody.AddElementEnd(Element.S_GetPersonalInfo_CONFIG);
			mcbody.AddElementEnd(Element.S_GetPersonalInfo_ARGS);
			mcbody.Flush();
			return mcbody;
		}
		#endregion

		#region GetPersonalServiceStatus
		/// <summary>
		/// Returns the XML text of an args element holding one services element with version "0"
		/// and attributes "all".
		/// </summary>
		public string GetPersonalServiceStatus()
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			MemoryStream mstream=new MemoryStream();
			// Encoding.GetEncoding("UTF-8") returns a UTF-8 encoding that emits a byte-order mark,
			// so the stream starts with that mark ahead of the first element; no XML declaration
			// is written because WriteStartDocument is never called.
			XmlTextWriter writer=new  XmlTextWriter(mstream,Encoding.GetEncoding("UTF-8"));
			try
			{
				writer.WriteStartElement("args");

				writer.WriteStartElement("services");
				writer.WriteAttributeString("version","0");
				writer.WriteAttributeString("attributes","all");
				writer.WriteEndElement();
				writer.WriteEndElement();
				// Flush moves the buffered XML into the MemoryStream; the string below is read
				// before Close, so only what has been flushed is included.
				writer.Flush();
            }
            catch
            {
            }
			// GetBuffer returns the whole internal array, which can be longer than the data, so
			// decoding is bounded by mstream.Length.
			string strRet=Encoding.UTF8.GetString ( mstream.GetBuffer() ,0 ,(int)mstream.Length);
			writer.Close();
			mstream.Close();
			writer=null;
			mstream=null;
			// Removing the first character drops the decoded byte-order mark, leaving text that
			// starts at "<args".
			return strRet.Remove(0,1);
		}
		#endregion

		#region SetPersonalInfo_Http
		/// <summary>
		/// String counterpart of SetPersonalInfo: writes a personal element under args with one
		/// attribute per non-null profile field, and converts several fields to codes before
		/// writing them.
		/// </summary>
		public string SetPersonalInfo_Http(Zenmevio.Client.Mobile.Utility.UserInfo userInfo)
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			MemoryStream mstream=new MemoryStream();
			XmlTextWriter writer=new  XmlTextWriter(mstream,Encoding.GetEncoding("UTF-8"));
			try
			{
				writer.WriteStartElement("args");

				writer.WriteStartElement("personal");
				
                // Nickname is left out only when it equals the empty string; the other fields are
                // tested against null instead.
                if (userInfo.contact._nickName != "")
                    writer.WriteAttributeString("nickname", userInfo.contact._nickName);
                if (userInfo.Name!=null) writer.WriteAttributeString("name", userInfo.Name);
                // Gender is written in every case, mapped through SipcCodeDefine.Set_Gender, while
                // the other attributes are optional.
                writer.WriteAttributeString("gender", SipcCodeDefine.Set_Gender(userInfo.contact._genderType));
                if (userInfo.contact._presence != null)
                    writer.WriteAttributeString("impresa", userInfo.contact._presence);
                // When a birth date is present, the raw string is sent together with
                // birthday-valid, which is "1" when Information.IsDate can read the string as a
                // date and "0" otherwise; with a null birth date neither attribute is written.
                if (userInfo.BirthDate != null)
                {
                    writer.WriteAttributeString("birth-date", userInfo.BirthDate);
                    if (Information.IsDate(userInfo.BirthDate))
                    {
                        writer.WriteAttributeString("birthday-valid", "1");
                    }
                    else
                    {
                        writer.WriteAttributeString("birthday-valid", "0");
                    }
                }
                
                if (userInfo.age != null)
                    writer.WriteAttributeString("age", userInfo.age);
                if (userInfo.Nation != null)
                    writer.WriteAttributeString("nation", userInfo.Nation);
                // Province and city names are turned into codes here, whereas the McpBody version
                // below sends the raw names.
                if (userInfo.Province != null)
                    writer.WriteAttributeString("province", ToolsUtility.GetProvinceCodeFromName(userInfo.Province));
                if (userInfo.City != null)
                    writer.WriteAttributeString("city", ToolsUtility.GetCityCodeFromName(userInfo.City));
                if (userInfo.Memo != null)
                    writer.WriteAttributeString("profile", userInfo.Memo);
                if (userInfo.address != null)
                    writer.WriteAttributeString("address", userInfo.address);
                // Lunar animal, horoscope and blood type pass through SipcCodeDefine mappings in
                // this version; the McpBody version maps only blood type.
                if (userInfo.lunar_animal != null)
                    writer.WriteAttributeString("lunar-animal", SipcCodeDefine.Set_Lunar_animal(userInfo.lunar_animal));
                if (userInfo.job_title != null)
                    writer.WriteAttributeString("job-title", userInfo.job_title);
                if (userInfo.horoscope != null)
                    writer.WriteAttributeString("horoscope", SipcCodeDefine.Set_Horoscope(userInfo.horoscope));
                if (userInfo.BloodType != null)
                    writer.WriteAttributeString("blood-type", SipcCodeDefine.Set_BloodType(userInfo.BloodType));
                if (userInfo.occupation != null)
                    writer.WriteAttributeString("occupation", userInfo.occupation);
                if (userInfo.hobby != null)
                    writer.WriteAttributeString("hobby", userInfo.hobby);
                if (userInfo.home_phone != null)
                    writer.WriteAttributeString("home-phone", userInfo.home_phone);
                if (userInfo.work_phone != null)
                    writer.WriteAttributeString("work-phone", userInfo.work_phone);
                if (userInfo.other_phone != null)
                    writer.WriteAttributeString("other-phone", userInfo.other_phone);
                if (userInfo.personal_email != null)
                    writer.WriteAttributeString("personal-email", userInfo.personal_email);
                if (userInfo.work_email != null)
                    writer.WriteAttributeString("work-email", userInfo.work_email);
                if (userInfo.other_email != null)
                    writer.WriteAttributeString("other-email", userInfo.other_email);
                if (userInfo.primary_email != null)
                    writer.WriteAttributeString("primary-email", userInfo.primary_email);

                if (userInfo.Company != null)
                    writer.WriteAttributeString("company", userInfo.Company);
                if (userInfo.Company_website != null)
                    writer.WriteAttributeString("company-website", userInfo.Company_website);

                writer.WriteEndElement();
				writer.WriteEndElement();
			}
            catch
            {
            }
			// Flush comes after the catch, so if an attribute write throws, the elements written
			// before the failure are still flushed into the stream.
			writer.Flush();
			
			string strRet=Encoding.UTF8.GetString ( mstream.GetBuffer() ,0 ,(int)mstream.Length);
			writer.Close();
			mstream.Close();
			writer=null;
			mstream=null;
			// Strips the leading byte-order mark, as in GetPersonalServiceStatus.
			return strRet.Remove(0,1);
		}
		#endregion

		#region SetPersonalInfo
		/// <summary>
		/// Sends the profile as attributes of one personal element; a field is omitted when it is
		/// null, and most values go through unchanged.
		/// </summary>
		public McpBody SetPersonalInfo(Zenmevio.Client.Mobile.Utility.UserInfo p_objUserInfo)
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetPersonalInfo_ARGS);
			p_mcbody.AddElement(Element.S_SetPersonalInfo_PERSONAL);
            // Here a null nickname is skipped, but an empty one is sent, which differs from
            // SetPersonalInfo_Http.
            if (p_objUserInfo.contact._nickName !=null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_NICKNAME,p_objUserInfo.contact._nickName);
            if (p_objUserInfo.Name!=null) p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_NAME, p_objUserInfo.Name);
            // Gender is always written, mapped through SipcCodeDefine.Set_Gender, so contact must
            // be non-null even when no other contact field is set.
            p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_GENDER, SipcCodeDefine.Set_Gender(p_objUserInfo.contact._genderType));
            if (p_objUserInfo.contact._presence != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_IMPRESA, p_objUserInfo.contact._presence);
            if (p_objUserInfo.BirthDate != null)
            {
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_BIRTH_DATE, p_objUserInfo.BirthDate);
                if (Information.IsDate(p_objUserInfo.BirthDate))
                {
                    p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_BIRTHDAY_VALID, "1");
                }
                else
                {
                    p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_BIRTHDAY_VALID, "0");
                }
            }

            if (p_objUserInfo.Nation!=null) p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_NATION, p_objUserInfo.Nation);
            // Province and city are sent as given, not converted to codes.
            if (p_objUserInfo.Province!=null) p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_PROVINCE, p_objUserInfo.Province);
            if (p_objUserInfo.City != null) p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_CITY, p_objUserInfo.City);

            if (p_objUserInfo.Memo != null) p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_PROFILE, p_objUserInfo.Memo);
            
            // Lunar animal and horoscope go out raw, unlike the string version, which maps both
            // through SipcCodeDefine.
            if (p_objUserInfo.lunar_animal != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_LUNAR_ANIMAL, p_objUserInfo.lunar_animal);
            if (p_objUserInfo.job_title != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_JOB_TITLE, p_objUserInfo.job_title);
            if (p_objUserInfo.horoscope != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_HOROSCOPE, p_objUserInfo.horoscope);
            // Blood type is the only coded field here: it is mapped through
            // SipcCodeDefine.Set_BloodType.
            if (p_objUserInfo.BloodType != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_BLOOD_TYPE, SipcCodeDefine.Set_BloodType(p_objUserInfo.BloodType));
            if (p_objUserInfo.occupation != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_OCCUPATION, p_objUserInfo.occupation);
            if (p_objUserInfo.hobby != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_HOBBY, p_objUserInfo.hobby);
            if (p_objUserInfo.home_phone != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_HOME_PHONE, p_objUserInfo.home_phone);
            if (p_objUserInfo.work_phone != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_WORK_PHONE, p_objUserInfo.work_phone);
            if (p_objUserInfo.other_phone != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_OTHER_PHONE, p_objUserInfo.other_phone);
            if (p_objUserInfo.personal_email != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_PERSONAL_EMAIL, p_objUserInfo.personal_email);
            if (p_objUserInfo.work_email != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_WORK_EMAIL, p_objUserInfo.work_email);
            if (p_objUserInfo.other_email != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_OTHER_EMAIL, p_objUserInfo.other_email);
            if (p_objUserInfo.primary_email != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_PRIMARY_EMAIL, p_objUserInfo.primary_email);


            if (p_objUserInfo.Company != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_COMPANY, p_objUserInfo.Company);
            if (p_objUserInfo.Company_website != null)
                p_mcbody.AddAttribute(Attribute.S_SetPersonalInfo_COMPANY_WEBSITE, p_objUserInfo.Company_website);
            
			p_mcbody.AddElementEnd(Element.S_SetPersonalInfo_PERSONAL);
			p_mcbody.AddElementEnd(Element.S_SetPersonalInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetPersonalConfig
		/// <summary>
		/// Writes the user's phrase list as a config element holding a phrases container with one
		/// phrase element per array entry.
		/// </summary>
		public McpBody SetPersonalConfig(string [] p_strArrPhase)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetPersonalConfig_ARGS);
			p_mcbody.AddElement(Element.S_SetPersonalConfig_CONFIG);
			p_mcbody.AddElement(Element.S_SetPersonalConfig_PHRASES);
			// The null test sits in the loop condition, so a null array yields an empty phrases
			// element instead of an exception.
			for(int i=0;p_strArrPhase!=null && i<p_strArrPhase.Length;i++)
			{
				p_mcbody.AddElement(Element.S_SetPersonalConfig_PHRASE);
				// A null entry still produces a phrase element, with an empty content attribute,
				// so the count of phrase elements always equals the array length.
				p_mcbody.AddAttribute(Attribute.S_SetPersonalConfig_CONTENT,p_strArrPhase[i]==null?string.Empty:p_strArrPhase[i]);
				p_mcbody.AddElementEnd(Element.S_SetPersonalConfig_PHRASE);
			}
			p_mcbody.AddElementEnd(Element.S_SetPersonalConfig_PHRASES);
			p_mcbody.AddElementEnd(Element.S_SetPersonalConfig_CONFIG);
			p_mcbody.AddElementEnd(Element.S_SetPersonalConfig_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetPassword
		/// <summary>
		/// Builds a password-change body; the third parameter is not read by this method.
		/// </summary>
		public McpBody SetPassword(string oldpassword,string newpassword,string encrypted_value)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetPassword_ARGS);
			p_mcbody.AddElement(Element.S_SetPassword_PASSWORD);
			// Both attributes are written only when the old password is non-blank, and otherwise
			// the password element stays empty; inside the branch oldpassword is known to be
			// non-null, and a null newpassword is sent as an empty string.
			if(oldpassword!=null && oldpassword.Trim().Length>0)
			{
				p_mcbody.AddAttribute(Attribute.S_SetPassword_OLD_VALUE,oldpassword==null?string.Empty:oldpassword.Trim());
				p_mcbody.AddAttribute(Attribute.S_SetPassword_VALUE,newpassword==null?string.Empty:newpassword.Trim());
			}
			p_mcbody.AddElementEnd(Element.S_SetPassword_PASSWORD);
			p_mcbody.AddElementEnd(Element.S_SetPassword_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetPresence
		/// <summary>
		/// Sets presence: the status enum's integer goes in the value attribute and the trimmed
		/// extended type, or an empty string for null, goes in networkAvailabilityState.
		/// </summary>
		public McpBody SetPresence(Zenmevio.Client.Mobile.Utility.StatusType type,string extend_type)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetPresence_ARGS);
			p_mcbody.AddElement(Element.S_SetPresence_PRESENCE);
			p_mcbody.AddElement(Element.S_SetPresence_BASIC);
			p_mcbody.AddAttribute(Attribute.S_SetPresence_VALUE,((int)type).ToString());
			// The attribute is always present; passing null clears it to an empty value instead of
			// leaving it out.
			p_mcbody.AddAttribute(Attribute.networkAvailabilityState,extend_type==null?string.Empty:extend_type.Trim());
			p_mcbody.AddElementEnd(Element.S_SetPresence_BASIC);
			p_mcbody.AddElementEnd(Element.S_SetPresence_PRESENCE);
			p_mcbody.AddElementEnd(Element.S_SetPresence_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetPresence
		/// <summary>
		/// Overload that changes only the SMS channel setting: an extended element with channel
		/// "sms" whose text content is chosen by the flag.
		/// </summary>
		public McpBody SetPresence(bool p_blnAcceptSMS)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetPresence_ARGS);
			p_mcbody.AddElement(Element.S_SetPresence_PRESENCE);
			p_mcbody.AddElement(Element.S_SetPresence_EXTENDED);
			p_mcbody.AddAttribute(Attribute.CHANNEL,"sms");
			// true writes "0.0:0:0" and false writes "36500.0:0:0" as the element text; these are
			// the only two values this method can send.
			if(p_blnAcceptSMS)
				p_mcbody.AddText("0.0:0:0");
			else
				p_mcbody.AddText("36500.0:0:0");
			p_mcbody.AddElementEnd(Element.S_SetPresence_EXTENDED);
			p_mcbody.AddElementEnd(Element.S_SetPresence_PRESENCE);
			p_mcbody.AddElementEnd(Element.S_SetPresence_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region GetAddBuddyHistory
		/// <summary>
		/// Returns XML text asking for the add-buddy history between two times, built the same way
		/// as the other string methods.
		/// </summary>
		public string GetAddBuddyHistory(DateTime start_time,DateTime end_time)
		{
			//生成SIPC协议逻辑按照c#中的转换来走
			MemoryStream mstream=new MemoryStream();
			XmlTextWriter writer=new  XmlTextWriter(mstream,Encoding.GetEncoding("UTF-8"));
			try
			{
				writer.WriteStartElement("args");
				writer.WriteStartElement("history");
				// DateTime.ToString() with no format uses the current culture, so the exact text
				// of start-time and end-time depends on the device's regional settings.
				writer.WriteAttributeString("start-time",start_time.ToString());
				writer.WriteAttributeString("end-time",end_time.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.Flush();
            }
            catch
            {
            }
			
			string strRet=Encoding.UTF8.GetString ( mstream.GetBuffer() ,0 ,(int)mstream.Length);
			writer.Close();
			mstream.Close();
			writer=null;
			mstream=null;
			return strRet.Remove(0,1);
		}
		#endregion
	
		#region GetContactList
		/// <summary>
		/// Requests the contact list: buddies are always asked for, mobile buddies, chat friends
		/// and the blacklist only when their flags are set.
		/// </summary>
		public McpBody GetContactList(string contacts_version,bool mobile_buddies,bool chat_friend,bool blacklist)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_GetContactList_ARGS);
			p_mcbody.AddElement(Element.S_GetContactList_CONTACTS);
			// A version that Information.IsNumeric rejects, including null, is sent as "0": "abc"
			// becomes "0", while "5" is sent as "5".
			p_mcbody.AddAttribute(Attribute.S_GetContactList_VERSION,Information.IsNumeric(contacts_version)?contacts_version.Trim():"0");
			p_mcbody.AddElement(Element.USER_PROFILES_ATTRIBUTE_LIST);
			p_mcbody.AddElementEnd(Element.USER_PROFILES_ATTRIBUTE_LIST);
			p_mcbody.AddElement(Element.S_GetContactList_BUDDIES);
			p_mcbody.AddAttribute(Attribute.S_GetContactList_ATTRIBUTES,"all");
			p_mcbody.AddElementEnd(Element.S_GetContactList_BUDDIES);
			// Mobile buddies are asked for with attributes "all"; the chat-friend and blacklist
			// elements below carry no attributes.
			if (mobile_buddies) {
				p_mcbody.AddElement(Element.S_GetContactList_MOBILE_BUDDIES);
				p_mcbody.AddAttribute(Attribute.S_GetContactList_ATTRIBUTES,"all");
				p_mcbody.AddElementEnd(Element.S_GetContactList_MOBILE_BUDDIES);
			}
			if (chat_friend) {
				p_mcbody.AddElement(Element.S_GetContactList_CHAT_FRIENDS);
				p_mcbody.AddElementEnd(Element.S_GetContactList_CHAT_FRIENDS);
			}
			if (blacklist) {
				p_mcbody.AddElement(Element.S_GetContactList_BLACKLIST);
				p_mcbody.AddElementEnd(Element.S_GetContactList_BLACKLIST);
			}
			p_mcbody.AddElementEnd(Element.S_GetContactList_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_GetContactList_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region GetContactsInfo
		/// <summary>
		/// Requests details for specific contacts: the attribute names are joined onto the contacts
		/// element, and each user becomes one contact element.
		/// </summary>
		public McpBody GetContactsInfo(string[] contact_attribute_list,string[] mobile_attribute_list,UserInfo[] users)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_GetContactsInfo_ARGS);
			p_mcbody.AddElement(Element.S_GetContactsInfo_CONTACTS);

			// The list is joined with ";" into one attribute, so {"a","b"} is sent as "a;b"; a
			// null or empty list leaves the attribute out.
			if(contact_attribute_list!=null && contact_attribute_list.Length>0)
				p_mcbody.AddAttribute(Attribute.S_GetContactsInfo_ATTRIBUTES, string.Join(";",contact_attribute_list));

			if(mobile_attribute_list!=null && mobile_attribute_list.Length>0)
				p_mcbody.AddAttribute(Attribute.S_GetContactsInfo_MOBILE_DEVICE_ATTRS,string.Join(";",mobile_attribute_list));

			// A null users array gives a contacts element with no children; a null entry inside
			// the array would throw when its contact is read.
			for(int i=0;users!=null && i<users.Length;i++)
			{
				p_mcbody.AddElement(Element.S_GetContactsInfo_CONTACT);
				p_mcbody.AddAttribute(Attribute.S_GetContactsInfo_URI,users[i].contact._Uri);
                // The version is fixed at "0" here, while GetLocalContactsInfo sends each user's
                // own version.
                p_mcbody.AddAttribute(Attribute.S_GetContactsInfo_VERSION, "0");
				p_mcbody.AddElementEnd(Element.S_GetContactsInfo_CONTACT);
			}
			p_mcbody.AddElementEnd(Element.S_GetContactsInfo_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_GetContactsInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region GetLocalContactsInfo
		/// <summary>
		/// Like GetContactsInfo but with one attribute list and each contact's stored version, so
		/// the reply can be checked against what is held locally.
		/// </summary>
		public McpBody GetLocalContactsInfo(string[] attribute_list,UserInfo[] users)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_GetLocalContactsInfo_ARGS);
			p_mcbody.AddElement(Element.S_GetLocalContactsInfo_CONTACTS);

			if(attribute_list!=null && attribute_list.Length>0)
				p_mcbody.AddAttribute(Attribute.S_GetLocalContactsInfo_ATTRIBUTES, string.Join(";",attribute_list));
				
			for(int i=0;users!=null && i<users.Length;i++)
			{
				p_mcbody.AddElement(Element.S_GetLocalContactsInfo_CONTACT);
				// The contact is cast to ContactBase before its URI is read, so any contact object
				// that is not a ContactBase makes this cast throw.
				p_mcbody.AddAttribute(Attribute.S_GetLocalContactsInfo_URI,((ContactBase)users[i].contact)._Uri);
				p_mcbody.AddAttribute(Attribute.S_GetLocalContactsInfo_VERSION,users[i].version);
				p_mcbody.AddElementEnd(Element.S_GetLocalContactsInfo_CONTACT);
			}
			p_mcbody.AddElementEnd(Element.S_GetLocalContactsInfo_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_GetLocalContactsInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region AddBuddy
		/// <summary>
		/// Adds one buddy: URI, list ids, local name and description are included only when
		/// non-blank, and the three flags are always sent as "1" or "0".
		/// </summary>
		public McpBody AddBuddy(string uri,string[] buddy_lists,string local_name,string desc,bool online_notify,bool expose_mobile_no,bool expose_name)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_AddBuddy_ARGS);
			p_mcbody.AddElement(Element.S_AddBuddy_CONTACTS);
			p_mcbody.AddElement(Element.S_AddBuddy_BUDDIES);
			p_mcbody.AddElement(Element.S_AddBuddy_BUDDY);
			if(uri!=null && uri.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_URI, uri.Trim());
			if(buddy_lists!=null && buddy_lists.Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_BUDDY_LISTS, string.Join(";",buddy_lists));
			if(local_name!=null && local_name.Trim().Length>0 )
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_LOCAL_NAME, local_name.Trim());
			if(desc!=null && desc.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_DESC, desc.Trim());
			// Each boolean maps to "1" for true and "0" for false, so all three flag attributes
			// appear in every body built by this overload.
			if(online_notify)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_ONLINE_NOTIFY, "1");
			else
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_ONLINE_NOTIFY, "0");
			if(expose_mobile_no)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_EXPOSE_MOBILE_NO, "1");
			else
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_EXPOSE_MOBILE_NO, "0");
			if(expose_name)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_EXPOSE_NAME, "1");
			else
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_EXPOSE_NAME, "0");
			// Both overloads append CO_STATUS "1" and BIT "0" as fixed values after the optional
			// attributes.
			p_mcbody.AddAttribute(Attribute.CO_STATUS, "1");
			p_mcbody.AddAttribute(Attribute.BIT, "0");
			p_mcbody.AddElementEnd(Element.S_AddBuddy_BUDDY);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		/// <summary>
		/// Short overload: only URI, list ids and description, plus the same fixed CO_STATUS and
		/// BIT, with no local name and no notify or expose flags.
		/// </summary>
		public McpBody AddBuddy(string uri,string[] buddy_lists,string desc)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_AddBuddy_ARGS);
			p_mcbody.AddElement(Element.S_AddBuddy_CONTACTS);
			p_mcbody.AddElement(Element.S_AddBuddy_BUDDIES);
			p_mcbody.AddElement(Element.S_AddBuddy_BUDDY);
			if(uri!=null && uri.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_URI, uri.Trim());
			if(buddy_lists!=null && buddy_lists.Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_BUDDY_LISTS, string.Join(";",buddy_lists));
			if(desc!=null && desc.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_AddBuddy_DESC, desc.Trim());
			p_mcbody.AddAttribute(Attribute.CO_STATUS, "1");
			p_mcbody.AddAttribute(Attribute.BIT, "0");
			p_mcbody.AddElementEnd(Element.S_AddBuddy_BUDDY);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_AddBuddy_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region DeleteBuddy
		/// <summary>
		/// Removes a buddy by URI; a blank or null URI still yields the full nested structure, only
		/// without the uri attribute.
		/// </summary>
		public McpBody DeleteBuddy(string uri)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_DeleteBuddy_ARGS);
			p_mcbody.AddElement(Element.S_DeleteBuddy_CONTACTS);
			p_mcbody.AddElement(Element.S_DeleteBuddy_BUDDIES);
			p_mcbody.AddElement(Element.S_DeleteBuddy_BUDDY);
			// The URI is trimmed before sending, so " sip:x " and "sip:x" produce the same body.
			if (uri!=null && uri.Trim().Length > 0)
				p_mcbody.AddAttribute(Attribute.S_DeleteBuddy_URI, uri.Trim());
			p_mcbody.AddElementEnd(Element.S_DeleteBuddy_BUDDY);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddy_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddy_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddy_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region DeleteChatFriend
		/// <summary>
		/// Same shape as DeleteBuddy, but under the chat-friends container, with its own element
		/// and attribute names.
		/// </summary>
		public McpBody DeleteChatFriend(string uri)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_DeleteChatFriend_ARGS);
			p_mcbody.AddElement(Element.S_DeleteChatFriend_CONTACTS);
			p_mcbody.AddElement(Element.S_DeleteChatFriend_CHAT_FRIENDS);
			p_mcbody.AddElement(Element.CHAT_FRIENDS_ATTR);
			if (uri!=null && uri.Trim().Length > 0)
				p_mcbody.AddAttribute(Attribute.S_DeleteChatFriend_URI, uri.Trim());
			p_mcbody.AddElementEnd(Element.CHAT_FRIENDS_ATTR);
			p_mcbody.AddElementEnd(Element.S_DeleteChatFriend_CHAT_FRIENDS);
			p_mcbody.AddElementEnd(Element.S_DeleteChatFriend_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_DeleteChatFriend_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region DeleteMobileBuddy
		/// <summary>
		/// Same shape as DeleteBuddy, but under the mobile-buddies container.
		/// </summary>
		public McpBody DeleteMobileBuddy(string uri)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_DeleteMobileBuddy_ARGS);
			p_mcbody.AddElement(Element.S_DeleteMobileBuddy_CONTACTS);
			p_mcbody.AddElement(Element.S_DeleteMobileBuddy_MOBILE_BUDDIES);
			p_mcbody.AddElement(Element.MOBILE_BUDDIES_ATTR);
			if (uri!=null && uri.Trim().Length > 0)
				p_mcbody.AddAttribute(Attribute.S_DeleteMobileBuddy_URI, uri.Trim());
			p_mcbody.AddElementEnd(Element.MOBILE_BUDDIES_ATTR);
			p_mcbody.AddElementEnd(Element.S_DeleteMobileBuddy_MOBILE_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_DeleteMobileBuddy_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_DeleteMobileBuddy_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetBuddyInfo
		/// <summary>
		/// Updates a buddy's stored details: the URI is required, and each other field is added
		/// trimmed when non-null.
		/// </summary>
		public McpBody SetBuddyInfo(UserInfo userinfo)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetBuddyInfo_ARGS);
			p_mcbody.AddElement(Element.S_SetBuddyInfo_CONTACTS);
			p_mcbody.AddElement(Element.S_SetBuddyInfo_BUDDIES);
			p_mcbody.AddElement(Element.S_SetBuddyInfo_BUDDY);
			// The URI is trimmed without a null check, so contact and its _Uri must both be
			// non-null.
			p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_URI, userinfo.contact._Uri.Trim());
			if(userinfo.contact._locationName!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_LOCAL_NAME, userinfo.contact._locationName.Trim());
			if(userinfo.BirthDate !=null)
			{
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_BIRTH_DATE,userinfo.BirthDate.Trim());
			
				// The validity flag is computed from the untrimmed birth date, while the trimmed
				// string is what gets sent.
				if(Information.IsDate(userinfo.BirthDate))
					p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_BIRTHDAY_VALID, "1");
				else
					p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_BIRTHDAY_VALID, "0");
			}
			if(userinfo.Nation!=null) 
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_NATION, userinfo.Nation.Trim());
			if(userinfo.job_title!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_JOB_TITLE, userinfo.job_title.Trim());
			// Blood type is mapped through SipcCodeDefine.Set_BloodType here, whereas
			// SetMobileBuddyInfo sends it raw.
			if(userinfo.BloodType!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_BLOOD_TYPE, SipcCodeDefine.Set_BloodType(userinfo.BloodType.Trim()));
			if(userinfo.home_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_HOME_PHONE, userinfo.home_phone.Trim());
			if(userinfo.other_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_OTHER_PHONE, userinfo.other_phone.Trim());
			if(userinfo.work_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_WORK_PHONE, userinfo.work_phone.Trim());
			if(userinfo.personal_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_PERSONAL_EMAIL, userinfo.personal_email.Trim());
			if(userinfo.work_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_WORK_EMAIL, userinfo.work_email.Trim());
			if(userinfo.other_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_OTHER_EMAIL, userinfo.other_email.Trim());
			if(userinfo.primary_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_PRIMARY_EMAIL, userinfo.primary_email.Trim());
			if(userinfo.Company!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_COMPANY,userinfo.Company.Trim());
			if(userinfo.Company_website!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_COMPANY_WEBSITE ,userinfo.Company_website.Trim());
			if(userinfo.Memo!=null)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyInfo_PROFILE ,userinfo.Memo.Trim());

			p_mcbody.AddElementEnd(Element.S_SetBuddyInfo_BUDDY);
			p_mcbody.AddElementEnd(Element.S_SetBuddyInfo_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_SetBuddyInfo_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_SetBuddyInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetMobileBuddyInfo
		/// <summary>
		/// Mobile-buddy counterpart of SetBuddyInfo with the same fields and null checks, nested
		/// under the mobile-buddies elements.
		/// </summary>
		public McpBody SetMobileBuddyInfo(UserInfo userinfo)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetMobileBuddyInfo_ARGS);
			p_mcbody.AddElement(Element.S_SetMobileBuddyInfo_CONTACTS);
			p_mcbody.AddElement(Element.S_SetMobileBuddyInfo_MOBILE_BUDDIES);
			p_mcbody.AddElement(Element.S_SetMobileBuddyInfo_MOBILE_BUDDY);
			p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_URI, userinfo.contact._Uri.Trim());
			if(userinfo.contact._locationName!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_LOCAL_NAME, userinfo.contact._locationName.Trim());
			if(userinfo.BirthDate !=null)
			{
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_BIRTH_DATE,userinfo.BirthDate.Trim());
			
				if(Information.IsDate(userinfo.BirthDate))
					p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_BIRTHDAY_VALID, "1");
				else
					p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_BIRTHDAY_VALID, "0");
			}
			if(userinfo.Nation!=null) 
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_NATION, userinfo.Nation.Trim());
			if(userinfo.job_title!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_JOB_TITLE, userinfo.job_title.Trim());
			// Blood type is sent as the trimmed raw string, without the code mapping SetBuddyInfo
			// applies.
			if(userinfo.BloodType!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_BLOOD_TYPE, userinfo.BloodType.Trim());
			if(userinfo.home_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_HOME_PHONE, userinfo.home_phone.Trim());
			if(userinfo.other_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_OTHER_PHONE, userinfo.other_phone.Trim());
			if(userinfo.work_phone!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_WORK_PHONE, userinfo.work_phone.Trim());
			if(userinfo.personal_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_PERSONAL_EMAIL, userinfo.personal_email.Trim());
			if(userinfo.work_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_WORK_EMAIL, userinfo.work_email.Trim());
			if(userinfo.other_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_OTHER_EMAIL, userinfo.other_email.Trim());
			if(userinfo.primary_email!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_PRIMARY_EMAIL, userinfo.primary_email.Trim());
			if(userinfo.Company!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_COMPANY,userinfo.Company.Trim());
			if(userinfo.Company_website!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_COMPANY_WEBSITE ,userinfo.Company_website.Trim());
			if(userinfo.Memo!=null)
				p_mcbody.AddAttribute(Attribute.S_SetMobileBuddyInfo_PROFILE ,userinfo.Memo.Trim());

			p_mcbody.AddElementEnd(Element.S_SetMobileBuddyInfo_MOBILE_BUDDY);
			p_mcbody.AddElementEnd(Element.S_SetMobileBuddyInfo_MOBILE_BUDDIES);
			p_mcbody.AddElementEnd(Element.S_SetMobileBuddyInfo_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_SetMobileBuddyInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetBuddyLists
		/// <summary>
		/// Moves a contact into buddy lists; AllFriends is first resolved to a concrete list type
		/// from the URI before the body is built.
		/// </summary>
		public McpBody SetBuddyLists(string uri,string[] groups,FriendsType type)
		{
			McpBody p_mcbody = new McpBody();
			// With AllFriends, the URI is trimmed and lower-cased before the null check below, so
			// uri must not be null in that case: "TEL:x" becomes MobileBuddies and "sip:x" becomes
			// Buddies.
			if (type == FriendsType.AllFriends)
			{
				if (uri.Trim().ToLower().StartsWith("tel"))
					type =FriendsType.MobileBuddies;
				else
					type =FriendsType.Buddies;
			}
			p_mcbody.AddElement(Element.S_SetBuddyLists_ARGS);
			p_mcbody.AddElement(Element.S_SetBuddyLists_CONTACTS);
			// Only Buddies and MobileBuddies emit anything; any other FriendsType leaves the
			// contacts element empty.
			switch(type)
			{
				case FriendsType.Buddies:
					p_mcbody.AddElement(Element.S_SetBuddyLists_BUDDIES);
					p_mcbody.AddElement(Element.S_SetBuddyLists_BUDDY);
					if(uri!=null && uri.Trim().Length>0)
						p_mcbody.AddAttribute(Attribute.S_SetBuddyLists_URI, uri.Trim());
					if(groups!=null && groups.Length>0)
						p_mcbody.AddAttribute(Attribute.S_SetBuddyLists_BUDDY_LISTS, string.Join(";",groups));
					p_mcbody.AddElementEnd(Element.S_SetBuddyLists_BUDDY);
					p_mcbody.AddElementEnd(Element.S_SetBuddyLists_BUDDIES);
					break;
				case FriendsType.MobileBuddies:
					p_mcbody.AddElement(Element.S_SetBuddyLists_MOBILE_BUDDIES);
					p_mcbody.AddElement(Element.S_SetBuddyLists_MOBILE_BUDDY);
					if(uri!=null && uri.Trim().Length>0)
						p_mcbody.AddAttribute(Attribute.S_SetBuddyLists_URI, uri.Trim());
					if(groups!=null && groups.Length>0)
						p_mcbody.AddAttribute(Attribute.S_SetBuddyLists_BUDDY_LISTS, string.Join(";",groups));
					p_mcbody.AddElementEnd(Element.S_SetBuddyLists_MOBILE_BUDDY);
					p_mcbody.AddElementEnd(Element.S_SetBuddyLists_MOBILE_BUDDIES);
					break;
			}
			p_mcbody.AddElementEnd(Element.S_SetBuddyLists_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_SetBuddyLists_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion
		
		#region CreateBuddyList
		/// <summary>
		/// Creates a buddy list whose name, trimmed, is sent only when non-blank.
		/// </summary>
		public McpBody CreateBuddyList(string buddy_list_name)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_CreateBuddyList_ARGS);
			p_mcbody.AddElement(Element.S_CreateBuddyList_CONTACTS);
			p_mcbody.AddElement(Element.S_CreateBuddyList_BUDDY_LIST);
			p_mcbody.AddElement(Element.BUDDY_LIST_ATTR);
			if(buddy_list_name!=null && buddy_list_name.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_CreateBuddyList_NAME, buddy_list_name.Trim());
			p_mcbody.AddElementEnd(Element.BUDDY_LIST_ATTR);
			p_mcbody.AddElementEnd(Element.S_CreateBuddyList_BUDDY_LIST);
			p_mcbody.AddElementEnd(Element.S_CreateBuddyList_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_CreateBuddyList_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region DeleteBuddyList
		/// <summary>
		/// Deletes a buddy list by id; the id is trimmed and omitted when blank.
		/// </summary>
		public McpBody DeleteBuddyList(string buddy_list_id)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_DeleteBuddyList_ARGS);
			p_mcbody.AddElement(Element.S_DeleteBuddyList_CONTACTS);
			p_mcbody.AddElement(Element.S_DeleteBuddyList_BUDDY_LISTS);
			p_mcbody.AddElement(Element.S_DeleteBuddyList_BUDDY_LIST);
			if(buddy_list_id!=null && buddy_list_id.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_DeleteBuddyList_ID, buddy_list_id.Trim());
			p_mcbody.AddElementEnd(Element.S_DeleteBuddyList_BUDDY_LIST);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddyList_BUDDY_LISTS);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddyList_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_DeleteBuddyList_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region SetBuddyListInfo
		/// <summary>
		/// Renames a buddy list: id and name are each added trimmed and only when non-blank.
		/// </summary>
		public McpBody SetBuddyListInfo(string id,string name)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_SetBuddyListInfo_ARGS);
			p_mcbody.AddElement(Element.S_SetBuddyListInfo_CONTACTS);
			p_mcbody.AddElement(Element.S_SetBuddyListInfo_BUDDY_LISTS);
			p_mcbody.AddElement(Element.S_SetBuddyListInfo_BUDDY_LIST);
			if(id!=null && id.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyListInfo_ID, id.Trim());
			if(name!=null && name.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_SetBuddyListInfo_NAME, name.Trim());
			p_mcbody.AddElementEnd(Element.S_SetBuddyListInfo_BUDDY_LIST);
			p_mcbody.AddElementEnd(Element.S_SetBuddyListInfo_BUDDY_LISTS);
			p_mcbody.AddElementEnd(Element.S_SetBuddyListInfo_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_SetBuddyListInfo_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region InviteMobileUser
		/// <summary>
		/// Invites a user by URI with an optional description; each value is trimmed and left out
		/// when blank.
		/// </summary>
		public McpBody InviteMobileUser(string uri,string desc)
		{
			McpBody p_mcbody = new McpBody();
			p_mcbody.AddElement(Element.S_InviteMobileUser_ARGS);
			p_mcbody.AddElement(Element.S_InviteMobileUser_CONTACTS);
			p_mcbody.AddElement(Element.S_InviteMobileUser_CONTACT);
			if(uri!=null && uri.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_InviteMobileUser_URI, uri.Trim());
			if(desc!=null && desc.Trim().Length>0)
				p_mcbody.AddAttribute(Attribute.S_InviteMobileUser_DESC, desc.Trim());
			p_mcbody.AddElementEnd(Element.S_InviteMobileUser_CONTACT);
			p_mcbody.AddElementEnd(Element.S_InviteMobileUser_CONTACTS);
			p_mcbody.AddElementEnd(Element.S_InviteMobileUser_ARGS);
			p_mcbody.Flush();
			return p_mcbody;
		}
		#endregion

		#region HandleContactRequest
		/// <summary>
		/// Answers an incoming contact request; the accept code and extra attributes depend on the
		/// contact's relation status.
		/// </summary>
		public McpBody HandleContactRequest(UserInfo info)
		{
			McpBody mcbody=new McpBody();
			mcbody.AddElement(Element.S_HandleContactRequest_ARGS);
			mcbody.AddElement(Element.S_HandleContactRequest_CONTACTS);
			mcbody.AddElement(Element.S_HandleContactRequest_BUDDIES);
			mcbody.AddElement(Element.S_HandleContactRequest_BUDDY);
			mcbody.AddAttribute(Attribute.S_HandleContactRequest_URI,info.contact._Uri);
			// WE_AGREED sends "1" plus local name, lists and online notify, WE_REJETCED sends "0",
			// and any other status sends "2".
			switch(info.contact._relation_status)
			{
				case RelationStatus.WE_AGREED:
					mcbody.AddAttribute(Attribute.ACCEPT,"1");
					if(info.contact._locationName!=null) mcbody.AddAttribute(Attribute.S_HandleContactRequest_LOCAL_NAME ,info.contact._locationName);
					// Space-separated list ids are rewritten as semicolon-separated ones, so "1 3"
					// is sent as "1;3".
					if(info.contact._parentContactListId!=null) mcbody.AddAttribute(Attribute.S_HandleContactRequest_BUDDY_LISTS  ,info.contact._parentContactListId.Replace(" ",";"));
					mcbody.AddAttribute(Attribute.S_HandleContactRequest_ONLINE_NOTIFY,"1");
					break;
				case RelationStatus.WE_REJETCED:
					mcbody.AddAttribute(Attribute.ACCEPT,"0");
					break;
				// Every status other than the two above, including unset ones, falls here and is
				// sent as "2".
				default:
					mcbody.AddAttribute(Attribute.ACCEPT,"2");
					break;
			}
			mcbody.AddElementEnd(Element.S_HandleContactRequest_BUDDY);
			mcbody.AddElementEnd(Element.S_HandleContactRequest_BUDDIES);
			mcbody.AddElementEnd(Element.S_HandleContactRequest_CONTACTS);
			mcbody.AddElementEnd(Element.S_HandleContactRequest_ARGS);
			mcbody.Flush();
			return mcbody;
		}
		#endregion

		#region AddToBlacklist
		/// <summary>
		/// Blacklists contacts by adding their URIs and local names as attributes of one shared
		/// BLACKLIST_ATTR element.
		/// </summary>
		public McpBody AddToBlacklist(UserInfo[] contacts)
		{
			McpBody objMcpBody = new McpBody();
			objMcpBody.AddElement(Element.S_AddToBlacklist_ARGS);
			objMcpBody.AddElement(Element.S_AddToBlacklist_CONTACTS);
			objMcpBody.AddElement(Element.S_AddToBlacklist_BLACKLIST);
			objMcpBody.AddElement(Element.BLACKLIST_ATTR);
			// Each contact's attributes go onto the same element, so with two or more contacts the
			// same attribute names are added again to it; a null array leaves the element bare.
			for(int i=0;contacts!=null && i<contacts.Length;i++)
			{
				objMcpBody.AddAttribute(Attribute.S_AddToBlacklist_URI, contacts[i].contact._Uri);
				if(contacts[i].contact._locationName!=null && contacts[i].contact._locationName.Trim().Length>0 )
					objMcpBody.AddAttribute(Attribute.S_AddToBlacklist_LOCAL_NAME, contacts[i].contact._locationName);
	
			}
			objMcpBody.AddElementEnd(Element.BLACKLIST_ATTR);
			objMcpBody.AddElementEnd(Element.S_AddToBlacklist_BLACKLIST);
			objMcpBody.AddElementEnd(Element.S_AddToBlacklist_CONTACTS);
			objMcpBody.AddElementEnd(Element.S_AddToBlacklist_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region RemoveFromBlacklist
		/// <summary>
		/// Removes one URI from the blacklist; the URI is trimmed and left out when blank.
		/// </summary>
		public McpBody RemoveFromBlacklist(string uri)
		{
			McpBody objMcpBody = new McpBody();
			objMcpBody.AddElement(Element.S_RemoveFromBlacklist_ARGS);
			objMcpBody.AddElement(Element.S_RemoveFromBlacklist_CONTACTS);
			objMcpBody.AddElement(Element.S_RemoveFromBlacklist_BLACKLIST);
			objMcpBody.AddElement(Element.S_RemoveFromBlacklist_BLOCKED);
			if(uri!=null && uri.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_RemoveFromBlacklist_URI, uri.Trim());
			objMcpBody.AddElementEnd(Element.S_RemoveFromBlacklist_BLOCKED);
			objMcpBody.AddElementEnd(Element.S_RemoveFromBlacklist_BLACKLIST);
			objMcpBody.AddElementEnd(Element.S_RemoveFromBlacklist_CONTACTS);
			objMcpBody.AddElementEnd(Element.S_RemoveFromBlacklist_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion
		
		#region GetGlobalPermission
		/// <summary>
		/// Asks for global permissions for all objects, passing the caller's version string through
		/// unchanged.
		/// </summary>
		public McpBody GetGlobalPermission(string version)
		{
			McpBody objMcpBody = new McpBody();
			objMcpBody.AddElement(Element.S_GetGlobalPermission_ARGS);
			objMcpBody.AddElement(Element.AUTHORIZE);
			// The version is added without trimming or a null check, unlike most optional values
			// in this class.
			objMcpBody.AddAttribute(Attribute.S_GetGlobalPermission_VERSION,version);
			objMcpBody.AddAttribute(Attribute.S_GetGlobalPermission_OBJECTS,"all");
			objMcpBody.AddElementEnd(Element.AUTHORIZE);
			objMcpBody.AddElementEnd(Element.S_GetGlobalPermission_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region GetContactPermission
		/// <summary>
		/// Asks for per-contact permissions: one permission element per URI, with a default flag
		/// telling whether any URIs were given.
		/// </summary>
		public McpBody GetContactPermission(string[] uri)
		{
			McpBody objMcpBody = new McpBody();
			objMcpBody.AddElement(Element.S_GetContactPermission_ARGS);
			objMcpBody.AddElement(Element.AUTHORIZES);
			// A null or empty array sets DEFAULT_FLAG "1" and emits no permission children; one or
			// more URIs set it to "0".
			if(uri==null || uri.Length<1)
				objMcpBody.AddAttribute(Attribute.DEFAULT_FLAG,"1");
			else 
				objMcpBody.AddAttribute(Attribute.DEFAULT_FLAG,"0");
			objMcpBody.AddAttribute(Attribute.S_GetContactPermission_OBJECTS,"all");
			for(int i=0;uri!=null && i<uri.Length;i++)
			{
				objMcpBody.AddElement(Element.S_GetContactPermission_PERMISSION);
				objMcpBody.AddAttribute(Attribute.S_GetContactPermission_URI,uri[i]);
				objMcpBody.AddElementEnd(Element.S_GetContactPermission_PERMISSION);
			}
			objMcpBody.AddElementEnd(Element.AUTHORIZES);
			objMcpBody.AddElementEnd(Element.S_GetContactPermission_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region SetGlobalPremission
		/// <summary>
		/// Encodes the global permission settings as a semicolon-separated key=value string and
		/// sends it as one values attribute.
		/// </summary>
		public McpBody SetGlobalPremission(Authorization auth)
		{
			StringBuilder sb=new StringBuilder();
			// Phone, email and business are "1" only for YES; anything else, including an
			// unconfirmed status, gives "0".
			if(auth.PhoneNumber==BuddyRelationStatus.YES)
				sb.Append("phone=1;");
			else
				sb.Append("phone=0;");

			if(auth.Email==BuddyRelationStatus.YES)
				sb.Append("email=1;");
			else
				sb.Append("email=0;");

			// Birthday and contact are inverted: "0" only for NO, so any other status gives "1".
			if(auth.Birthay==BuddyRelationStatus.NO)
				sb.Append("birthday=0;");
			else
				sb.Append("birthday=1;");

			if(auth.Business==BuddyRelationStatus.YES)
				sb.Append("business=1;");
			else
				sb.Append("business=0;");

			if(auth.Contact==BuddyRelationStatus.NO)
				sb.Append("contact=0;");
			else
				sb.Append("contact=1;");

			// buddy is appended only when GlobalAddedMe is not UNCONFIRMED, and its value is the
			// enum's integer.
			if(auth.GlobalAddedMe!=BuddyRelationStatus.UNCONFIRMED)
				sb.Append("buddy="+((int)auth.GlobalAddedMe).ToString()+";");

			// ivr is appended only when BuddyMobileChat is not UNKNOWN, again as the enum's
			// integer.
			if(auth.BuddyMobileChat!=IvrRelationStatus.UNKNOWN)
				sb.Append("ivr="+((int)auth.BuddyMobileChat).ToString()+";");

			string value=sb.ToString();
			// Every entry ends with ";", so the last one is trimmed: with all YES and both
			// optional keys skipped the result is
			// "phone=1;email=1;birthday=1;business=1;contact=1".
			if(value.EndsWith(";"))
				value=value.Remove(value.Length-1,1);

			McpBody objMcpBody = new McpBody();
			objMcpBody.AddElement(Element.S_SetGlobalPermission_ARGS);
			objMcpBody.AddElement(Element.S_SetGlobalPermission_PERMISSIONS);
			objMcpBody.AddAttribute(Attribute.S_SetGlobalPermission_VALUES,value);
			objMcpBody.AddElementEnd(Element.S_SetGlobalPermission_PERMISSIONS);
			objMcpBody.AddElementEnd(Element.S_SetGlobalPermission_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region SetContactPermission
		/// <summary>
		/// For each Authorization, a USER element with its USER_URI and VALUE pair is added.
		/// </summary>
		public McpBody SetContactPermission(Authorization[] auths)
		{
			// Each Authorization produces one permission element with its URI and a values string
			// built by the same key=value rules as SetGlobalPremission, plus identity and presence
			// keys.
			McpBody objMcpBody = new McpBody();
			StringBuilder sb=null;
			string value=null;
			objMcpBody.AddElement(Element.S_SetContactPermission_ARGS);
			objMcpBody.AddElement(Element.S_SetContactPermission_PERMISSIONS);
			// A null array leaves the permissions element empty; a null entry would throw when its
			// fields are read.
			for(int i=0;auths!=null && i<auths.Length;i++)
			{
				objMcpBody.AddElement(Element.S_SetContactPermission_PERMISSION);
				sb=new StringBuilder();
				value=string.Empty;

				// identity, business and presence are "1" only for YES; phone, email, birthday and
				// contact are "0" only for NO.
				if(auths[i].identity==BuddyRelationStatus.YES)
					sb.Append("identity=1;");
				else
					sb.Append("identity=0;");

				// Unlike SetGlobalPremission, phone and email here default to "1" for any status
				// other than NO.
				if(auths[i].PhoneNumber==BuddyRelationStatus.NO)
					sb.Append("phone=0;");
				else
					sb.Append("phone=1;");

				if(auths[i].Email==BuddyRelationStatus.NO)
					sb.Append("email=0;");
				else
					sb.Append("email=1;");

				if(auths[i].Birthay==BuddyRelationStatus.NO)
					sb.Append("birthday=0;");
				else
					sb.Append("birthday=1;");
					
				if(auths[i].Business==BuddyRelationStatus.YES)
					sb.Append("business=1;");
				else
					sb.Append("business=0;");

				// presence is a key that only the per-contact string carries.
				if(auths[i].Presence==BuddyRelationStatus.YES)
					sb.Append("presence=1;");
				else
					sb.Append("presence=0;");

				if(auths[i].Contact==BuddyRelationStatus.NO)
					sb.Append("contact=0;");
				else
					sb.Append("contact=1;");

				if(auths[i].BuddyMobileChat!=IvrRelationStatus.UNKNOWN)
					sb.Append("ivr="+((int)auths[i].BuddyMobileChat).ToString()+";");

				// The builder is rebuilt for each element, so values never leak between contacts;
				// the trailing ";" is trimmed as in the global case.
				value=sb.ToString();
				if(value.EndsWith(";"))
					value=value.Remove(value.Length-1,1);
				objMcpBody.AddAttribute(Attribute.S_SetContactPermission_URI,auths[i].uri);
				objMcpBody.AddAttribute(Attribute.S_SetContactPermission_VALUES,value);
				objMcpBody.AddElementEnd(Element.S_SetContactPermission_PERMISSION);
			}
			objMcpBody.AddElementEnd(Element.S_SetContactPermission_PERMISSIONS);
			objMcpBody.AddElementEnd(Element.S_SetContactPermission_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region InfoShareContent_UAC
		/// <summary>
		/// Offers a file to a peer: an action and status of "request", the transfer type, and the
		/// file's name, size and URL.
		/// </summary>
		public McpBody Info_ShareContent_UAC(Zenmevio.Client.Mobile.Utility.TransmitType type,string fileName,string size,string url)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.IN_ARGS);
			objMcpBody.AddAttribute(Attribute.IN_ACTION,"share-content");
			objMcpBody.AddAttribute(Attribute.STATUS,"request");
			objMcpBody.AddElement(Element.TYPE);
			// The type element reuses the IN_ACTION attribute and fills it with the enum member's
			// name from ToString, not its number.
			objMcpBody.AddAttribute(Attribute.IN_ACTION,type.ToString());
			objMcpBody.AddElementEnd(Element.TYPE);
			objMcpBody.AddElement(Element.IN_SHARE_CONTENT);
			objMcpBody.AddAttribute(Attribute.IN_NAME,fileName);
			objMcpBody.AddAttribute(Attribute.IN_SIZE,size);
			objMcpBody.AddAttribute(Attribute.IN_URL,url);
			objMcpBody.AddElementEnd(Element.IN_SHARE_CONTENT);
			objMcpBody.AddElementEnd(Element.IN_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region MsgShareContent
		/// <summary>
		/// Builds the message body announcing shared content, with file name, size, URL and
		/// description as attributes of one inner element.
		/// </summary>
		public McpBody Msg_ShareContent(string fileName,string size,string url,string desc)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.CONVERSATION);
			objMcpBody.AddAttribute(Attribute.SECFLAG,"share-content");
			
			objMcpBody.AddElement(Element.IMDN);
			objMcpBody.AddAttribute(Attribute.M_ShareContent_NAME,fileName);
			objMcpBody.AddAttribute(Attribute.M_ShareContent_SIZE,size);
			objMcpBody.AddAttribute(Attribute.M_ShareContent_URL,url);
			objMcpBody.AddAttribute(Attribute.M_ShareContent_DESC,desc);
			objMcpBody.AddElementEnd(Element.IMDN);
			objMcpBody.AddElementEnd(Element.CONVERSATION);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region CancelShareContent_UAC
		/// <summary>
		/// Cancels a shared content offer identified by its URL, with status "cancel"; the id
		/// argument does not reach the body.
		/// </summary>
		public McpBody INFO_CancelShareContent_UAC(string url,string id)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.CANCEL);
			objMcpBody.AddAttribute(Attribute.STATUS,"cancel");
			objMcpBody.AddElement(Element.IN_SHARE_CONTENT);
			objMcpBody.AddAttribute(Attribute.IN_URL,url);
			objMcpBody.AddElementEnd(Element.IN_SHARE_CONTENT);
			objMcpBody.AddElementEnd(Element.CANCEL);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region CreateTemporaryGroup
		/// <summary>
		/// Creates a temporary group with one participant element per URI; a null list gives an
		/// empty participants element.
		/// </summary>
		public McpBody CreateTemporaryGroup(string[] uriList)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.S_CreateTemporaryGroup_ARGS);
			objMcpBody.AddElement(Element.S_CreateTemporaryGroup_PARTICIPANTS);
			for(int i=0;uriList!=null && i<uriList.Length;i++)
			{
				objMcpBody.AddElement(Element.S_CreateTemporaryGroup_PARTICIPANT);
				objMcpBody.AddAttribute(Attribute.S_CreateTemporaryGroup_URI,uriList[i]);
				objMcpBody.AddElementEnd(Element.S_CreateTemporaryGroup_PARTICIPANT);
			}
			objMcpBody.AddElementEnd(Element.S_CreateTemporaryGroup_PARTICIPANTS);
			objMcpBody.AddElementEnd(Element.S_CreateTemporaryGroup_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region AddParticipant
		/// <summary>
		/// The group URI and the buddy URI go into the same attribute name, on the group element
		/// and on the nested participant element.
		/// </summary>
		public McpBody AddParticipant(string group_uri,string buddy_uri)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.S_AddParticipant_ARGS);
			objMcpBody.AddElement(Element.S_AddParticipant_TEMPORARY_GROUP);
			objMcpBody.AddAttribute(Attribute.S_AddParticipant_URI,group_uri);
			objMcpBody.AddElement(Element.S_AddParticipant_PARTICIPANT);
			objMcpBody.AddAttribute(Attribute.S_AddParticipant_URI,buddy_uri);
			objMcpBody.AddElementEnd(Element.S_AddParticipant_PARTICIPANT);
			objMcpBody.AddElementEnd(Element.S_AddParticipant_TEMPORARY_GROUP);
			objMcpBody.AddElementEnd(Element.S_AddParticipant_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region UpgradeSession
		/// <summary>
		/// Lists the URIs to bring into an upgraded session, one participant element each, in array
		/// order.
		/// </summary>
		public McpBody UpgradeSession(string[] uriList)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.IN_UPGRADE_SESSION);
			objMcpBody.AddElement(Element.IN_PARTICIPANTS);
			for(int i=0;uriList!=null && i<uriList.Length;i++)
			{
				objMcpBody.AddElement(Element.IN_PARTICIPANT);
				objMcpBody.AddAttribute(Attribute.IN_URI , uriList[i]);
				objMcpBody.AddElementEnd(Element.IN_PARTICIPANT);
			}
			objMcpBody.AddElementEnd(Element.IN_PARTICIPANTS);
			objMcpBody.AddElementEnd(Element.IN_UPGRADE_SESSION);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region Invite
		#region Invite_uac
		/// <summary>
		/// Builds session-description text with CRLF line breaks: version, origin, session name,
		/// connection, timing and a message media line naming the port and the caller's URI.
		/// </summary>
		public McpBody Invite_uac(string my_uri,string ipaddress,string port)
		{
			McpBody objMcpBody= new McpBody();
			StringBuilder sb=new StringBuilder();

			sb.Append("v=0");
			sb.Append("\r\n");
			sb.Append("o=- 0 0 IN IP4 ");  
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			// "s=session " followed by " \r\n" leaves two spaces before the line break.
			sb.Append("s=session ");	
			sb.Append(" \r\n"); 
			sb.Append("c=IN IP4 ");
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			sb.Append("t=0 0");
			sb.Append("\r\n"); 
			// The media line reads "m=message <port> sip <uri>" and closes the text with no final
			// CRLF.
			sb.Append("m=message ");
			sb.Append(port); 
			sb.Append(" sip ");
			sb.Append(my_uri);
			// Assign sets the body from the finished text instead of building it from elements.
			objMcpBody.Assign(sb.ToString());
			objMcpBody.Flush();
			return objMcpBody;
		}	
		#endregion

		#region Invite_VoiceClip_uac
		/// <summary>
		/// Same text as Invite_uac, plus a final CRLF and an "a=voiceclip:" line carrying the clip
		/// type.
		/// </summary>
		public McpBody Invite_VoiceClip_uac(string my_uri,string ipaddress,string port,string sVoiceClipType)
		{
			McpBody objMcpBody = new McpBody();
			StringBuilder sb=new StringBuilder();

			sb.Append("v=0");
			sb.Append("\r\n");
			sb.Append("o=- 0 0 IN IP4 ");  
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			sb.Append("s=session ");	
			sb.Append(" \r\n"); 
			sb.Append("c=IN IP4 ");
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			sb.Append("t=0 0");
			sb.Append("\r\n"); 
			sb.Append("m=message ");
			sb.Append(port); 
			sb.Append(" sip ");
			sb.Append(my_uri);
			// The CRLF here ends the media line, so the voiceclip attribute begins a line of its
			// own.
			sb.Append("\r\n");
			sb.Append("a=voiceclip:" + sVoiceClipType);


			objMcpBody.Assign(sb.ToString());
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region Invite_ivr_uac
		/// <summary>
		/// Builds a voice-chat session description: one "a=user:" line per invited URI, placed
		/// before an "m=ivr" media line.
		/// </summary>
		public McpBody Invite_ivr_uac(string my_uri,string[] uris,string ipaddress,string port)
		{
			McpBody objMcpBody= new McpBody();
			StringBuilder sb=new StringBuilder();

			sb.Append("v=0");
			sb.Append("\r\n");
			sb.Append("o=- 0 0 IN IP4 ");
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			// The session name is "VoiceChat" with no trailing spaces, unlike the other two Invite
			// builders.
			sb.Append("s=VoiceChat");	
			sb.Append("\r\n"); 
			sb.Append("c=IN IP4 ");
			sb.Append(ipaddress+":"+port);
			sb.Append("\r\n"); 
			sb.Append("t=0 0");
			sb.Append("\r\n"); 
			// foreach on a null array throws, so uris must be non-null; {"a","b"} adds
			// "a=user:a\r\na=user:b\r\n".
			foreach(string u in uris)
			{
				sb.Append("a=user:"+u);
				sb.Append("\r\n");
			}
			sb.Append("m=ivr ");
			sb.Append(port); 
			sb.Append(" sip ");
			sb.Append(my_uri);
			objMcpBody.Assign(sb.ToString());
			objMcpBody.Flush();
			return objMcpBody;
		}	
		#endregion

		#region Invite_others
		/// <summary>
		/// Starts a voice chat: a user element carrying the begin date, then a users container with
		/// one user element per URI.
		/// </summary>
		public McpBody StartVoiceChat(string begin_date,string[] uris)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.S_StartVoiceChat_ARGS);
			// The same element name is used for the begin-date entry and for each listed user;
			// they differ only in their attribute and parent.
			objMcpBody.AddElement(Element.S_StartVoiceChat_USER);
			objMcpBody.AddAttribute(Attribute.S_StartVoiceChat_BEGIN_DATE,begin_date==null?string.Empty:begin_date.Trim());
			objMcpBody.AddElementEnd(Element.S_StartVoiceChat_USER);
			objMcpBody.AddElement(Element.S_StartVoiceChat_USERS);
			for(int i=0;uris!=null && i<uris.Length;i++)
			{
				// Each URI is sent in the SID attribute without trimming; a null uris array gives
				// an empty users container.
				objMcpBody.AddElement(Element.S_StartVoiceChat_USER);
				objMcpBody.AddAttribute(Attribute.S_StartVoiceChat_SID,uris[i]);
				objMcpBody.AddElementEnd(Element.S_StartVoiceChat_USER);
			}
			objMcpBody.AddElementEnd(Element.S_StartVoiceChat_USERS);
			objMcpBody.AddElementEnd(Element.S_StartVoiceChat_ARGS);
			objMcpBody.Flush();
			return objMcpBody;			
		}
		#endregion
		#endregion
		
		#region MatchFriends
		/// <summary>
		/// Builds a friend search: the page size, the match conditions that are set, and a fixed
		/// list of fields to return.
		/// </summary>
		public McpBody MatchFriends(int pagesize,
			string nickname,string start_age,string end_age,
			GenderType gender,string birthday,string province,string city,ExBool online,ExBool hasPortrait)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.S_MatchFriends_ARGS);
			objMcpBody.AddElement(Element.S_MatchFriends_PAGE_SIZE);
			objMcpBody.AddAttribute(Attribute.PAGE_SIZE, pagesize.ToString());
			objMcpBody.AddElementEnd(Element.S_MatchFriends_PAGE_SIZE);
			objMcpBody.AddElement(Element.S_MatchFriends_CONDITIONS);
			// Text conditions are included when non-blank but are sent untrimmed, so " Li " keeps
			// its spaces.
			if(nickname!=null && nickname.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_NICKNAME, nickname);
			if(start_age!=null && start_age.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_START_AGE, start_age);
			if(end_age!=null && end_age.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_END_AGE, end_age);
			// GenderType.UNKOWN leaves gender out of the conditions; any other value goes through
			// SipcCodeDefine.Set_Gender.
			if(gender!=GenderType.UNKOWN)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_GENDER, SipcCodeDefine.Set_Gender(gender));
			if (birthday != null && birthday.Trim().Length > 0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_BIRTHDAY, birthday);
			if(province!=null && province.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_PROVINCE, province);
			if(city!=null && city.Trim().Length>0)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_CITY, city);
			// ExBool is three-valued: FALSE sends "0", TRUE sends "1", and any other value leaves
			// the attribute out.
			if (online == ExBool.FALSE)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_SMART_CLIENT_ONLINE, "0");
			else if(online == ExBool.TRUE)
				objMcpBody.AddAttribute(Attribute.S_MatchFriends_SMART_CLIENT_ONLINE, "1");
			// hasPortrait maps the other way round: FALSE sends MATCH_ONLY_BUDDY "1" and TRUE
			// sends "0"; other values omit it.
			if (hasPortrait == ExBool.FALSE)
				objMcpBody.AddAttribute(Attribute.MATCH_ONLY_BUDDY, "1");
			else if(hasPortrait == ExBool.TRUE)
				objMcpBody.AddAttribute(Attribute.MATCH_ONLY_BUDDY, "0");
			objMcpBody.AddElementEnd(Element.S_MatchFriends_CONDITIONS);
			objMcpBody.AddElement(Element.S_MatchFriends_RETURN_FIELDS);
			// The list of returned fields is fixed and ends with a trailing ";".
			objMcpBody.AddAttribute(Attribute.MATCH_ATTRIBUTE_LIST, "nickname;age;gender;province;city;birthday;impresa;");
			objMcpBody.AddElementEnd(Element.S_MatchFriends_RETURN_FIELDS);
			objMcpBody.AddElementEnd(Element.S_MatchFriends_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion
		
		#region ShareContentOptions
		/// <summary>
		/// Describes share-content options: a fixed policy "block" and max size "200", plus the
		/// server's outer and inner IPs and port.
		/// </summary>
		public McpBody ShareContentOptions(string outerip,string innerip,string port)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.O_ARGS);
			objMcpBody.AddElement(Element.O_SHARE_CONTENT);
			objMcpBody.AddAttribute(Attribute.POLICY,"block");
			objMcpBody.AddAttribute(Attribute.O_MAX_SIZE,"200");
			objMcpBody.AddElementEnd(Element.O_SHARE_CONTENT);
			objMcpBody.AddElement(Element.SERVERADDR);
			objMcpBody.AddAttribute(Attribute.O_OUTER_IP,outerip);
			objMcpBody.AddAttribute(Attribute.O_INNER_IP,innerip);
			objMcpBody.AddAttribute(Attribute.O_PORT,port);
			objMcpBody.AddElementEnd(Element.SERVERADDR);
			objMcpBody.AddElementEnd(Element.O_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

		#region VoiceClipOption
		/// <summary>
		/// Returns an empty body; no element or attribute is added before Flush.
		/// </summary>
		public McpBody VoiceClipOption()
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion
		
		#region SVC_PGApplyGroup
		/// <summary>
		/// Applies to join a group: the URI and description are sent as given, including null
		/// values.
		/// </summary>
		public McpBody SVC_PGApplyGroup(string p_strUri, string p_strDescription)
		{
			McpBody objMcpBody= new McpBody();
			objMcpBody.AddElement(Element.S_PGApplyGroup_ARGS);
			objMcpBody.AddElement(Element.S_PGApplyGroup_GROUP);
			objMcpBody.AddAttribute(Attribute.S_PGApplyGroup_URI, p_strUri);
			objMcpBody.AddAttribute(Attribute.S_PGApplyGroup_DESC, p_strDescription);
			objMcpBody.AddElementEnd(Element.S_PGApplyGroup_GROUP);
			objMcpBody.AddElementEnd(Element.S_PGApplyGroup_ARGS);
			objMcpBody.Flush();
			return objMcpBody;
		}
		#endregion

        #region ConfigXMLString
        /// <summary>
        /// 请求配置XML
        /// </summary>
        /// <returns></returns>
        public string GetConfig(string ClientVersion,string v_server,string v_serviceno,string v_parameters,string v_hints,string v_app,string v_clientConfig)
        {
            //生成SIPC协议逻辑按照c#中的转换来走
            MemoryStream mstream = new System.IO.MemoryStream();
            // Same UTF-8 writer setup as the other string builders, but with no try/catch, so any
            // write error reaches the caller.
            XmlTextWriter writer = new XmlTextWriter(mstream, Encoding.GetEncoding("UTF-8"));

            // One config root holding a client element and six section elements, each carrying the
            // caller's version for that section.
            writer.WriteStartElement("config");
            writer.WriteStartElement("client");
            writer.WriteAttributeString("type","PocketPC");
            writer.WriteAttributeString("version", ClientVersion);
            // The platform attribute comes from StringTable.Help.AboutPlatForm rather than from a
            // parameter.
            writer.WriteAttributeString("platform", StringTable.Help.AboutPlatForm);
            writer.WriteEndElement();
            writer.WriteStartElement("servers");
            writer.WriteAttributeString("version", v_server);
            writer.WriteEndElement();
            writer.WriteStartElement("service-no");
            writer.WriteAttributeString("version", v_serviceno);
            writer.WriteEndElement();
            writer.WriteStartElement("parameters");
            writer.WriteAttributeString("version", v_parameters);
            writer.WriteEndElement();
            writer.WriteStartElement("hints");
            writer.WriteAttributeString("version", v_hints);
            writer.WriteEndElement();
            writer.WriteStartElement("http-applications");
            writer.WriteAttributeString("version", v_app);
            writer.WriteEndElement();
            writer.WriteStartElement("client-config");
            writer.WriteAttributeString("version", v_clientConfig);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            // Decodes only the bytes written so far, as bounded by the stream length, before the
            // writer and stream are closed.
            string strRet = Encoding.UTF8.GetString(mstream.GetBuffer(), 0, (int)mstream.Length);
            writer.Close();
            mstream.Close();
            writer = null;
            mstream = null;
            // Removes the leading byte-order mark so the result starts at "<config".
            return strRet.Remove(0, 1);
        }
        #endregion
		#endregion
	}
}
