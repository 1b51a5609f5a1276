/*
 * Turns XML server responses into values and objects the client uses: the outcome of starting a
 * voice chat, friend search matches, download addresses of uploaded content, the system
 * configuration, a subscription result, user URIs, SSI sign-in results, general information text
 * and system message text. Raw strings are encoded as UTF-8 into a MemoryStream and read
 * forward-only by an XmlTextReader whose XmlResolver is null, so external references such as DTDs
 * are not resolved. McpBody inputs are walked instead through RefreshReader, Read and
 * CurrentFragment. The methods share no state, but they handle failure differently: some swallow
 * exceptions and return partial results, some log them, and some let XmlException reach the
 * caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Media;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using Microsoft.VisualBasic;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

namespace Zenmevio.Client.Net.App
{
    /// <summary>
    /// MCP response builder.
    /// </summary>
    public partial class McpResponseBuilder
    {
        /// <summary>
        /// Returns true once a voice-chat element with a non-empty begin-date has been seen, and
        /// copies that date into start_date. Fills failed_sids with the sid attribute of each user
        /// element read after it, in document order. For example, &lt;results&gt;&lt;voice-chat
        /// begin-date="D"/&gt;&lt;user sid="a"/&gt;&lt;user sid="b"/&gt;&lt;/results&gt; gives
        /// start_date "D", failed_sids ["a","b"] and true. start_date is written only when a
        /// voice-chat element is met, so if none is read the caller's value stays as it was.
        /// </summary>
        public bool StartVoiceChat(string xmlStr, ref string start_date, ref string[] failed_sids)
        {
            MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader objReader = new XmlTextReader(objMemoryStream);
            objReader.XmlResolver = null;
            // WhitespaceHandling.None stops formatting whitespace from arriving as nodes, so the
            // loop sees only elements, text and similar content nodes.
            objReader.WhitespaceHandling = WhitespaceHandling.None;
            // MoveToContent leaves the reader on the root element, and the first Read in the loop
            // moves past it, so only nodes below the root are examined.
            objReader.MoveToContent();

            // Becomes true only after a voice-chat element carries a non-empty begin-date and is
            // never reset. A later voice-chat with an empty date therefore sets start_date to null
            // but keeps the result true.
            bool is_text = false;
            ArrayList sid_list = new ArrayList();

            try
            {
                while (objReader.Read())
                {
                    if (objReader.NodeType == XmlNodeType.Element)
                    {
                        if (objReader.Name == "voice-chat")
                        {
                            string begin_date = objReader.GetAttribute("begin-date");
                            // An absent or empty begin-date reaches the caller as a null
                            // start_date.
                            if (begin_date == null || begin_date == "")
                                start_date = null;
                            else
                            {
                                start_date = begin_date;
                                is_text = true;
                            }
                        }
                        // Any element reached before a voice-chat with a begin-date ends the scan.
                        // With an empty or missing date the method returns false, and failed_sids
                        // comes back as an empty array.
                        if (!is_text) { break; }	// 结果不对，结束分析
                        if (objReader.Name == "user")
                            sid_list.Add(objReader.GetAttribute("sid"));
                    }
                }
            }
            catch
            {
            }

            // Reached both after a normal end and after a swallowed parse error, so sids collected
            // before malformed XML are still returned.
            objReader.Close();
            objReader = null;
            objMemoryStream.Close();
            objMemoryStream = null;

            // Copies the collected sids into a new array sized to the list, replacing whatever
            // array the caller passed in.
            failed_sids = new string[sid_list.Count];
            for (int iListTemp = 0; iListTemp < sid_list.Count; iListTemp++)
                failed_sids[iListTemp] = sid_list[iListTemp].ToString();

            sid_list = null;

            return is_text;
        }

        //[个人信息][群成员][个人好友信息搜索]
        public Hashtable MatchFriends(McpBody p_objMcpBody)
        {
            // Collects friend search results keyed by each friend's URI, with the UserInfo built
            // from that friend's attributes as the value.
            Hashtable htFriends = new Hashtable();  // [UserUri,UserInfomation]

            UserInfo objUser = null;

            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    // Only start tags of friend elements are handled; their children and text
                    // nodes are passed over.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
                        && (Element)p_objMcpBody.CurrentFragment.Element == Element.S_MatchFriends_FRIEND)
                    {
                        // A new UserInfo is built for each friend element. Each attribute is
                        // copied only when present, so missing ones leave the UserInfo defaults
                        // untouched.
                        objUser = new UserInfo();

                        // The as string cast yields null instead of throwing when a stored
                        // attribute value is not a string.
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_URI] != null)
                            objUser.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_URI] as string;

                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_NICKNAME] != null)
                            objUser.contact._nickName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_NICKNAME] as string;

                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_AGE] != null)
                            objUser.age = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_AGE] as string;

                        // Province, city and gender are not stored as received; each is passed
                        // through a lookup helper before it is assigned.
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_PROVINCE] != null)
                            objUser.Province = ToolsUtility.GetProvinceFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_PROVINCE] as string);
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_GENDER] != null)
                            objUser.contact._genderType = SipcCodeDefine.Get_Gender(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_GENDER] as string);

                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_BIRTHDAY] != null)
                            objUser.BirthDate = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_BIRTHDAY] as string;

                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_CITY] != null)
                            objUser.City = ToolsUtility.GetCityFromCode(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_CITY] as string);
                        if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_IMPRESA] != null)
                            objUser.contact._presence = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_MatchFriends_IMPRESA] as string;
                        // When two friend elements share a URI, only the first is kept; later
                        // duplicates are dropped without replacing it.
                        if (!(htFriends.Contains(objUser.contact._Uri)))
                            htFriends.Add(objUser.contact._Uri, objUser);
                    }
                }
            }
            catch
            {
            }
            // Exceptions are swallowed, so a failure mid-scan returns the friends gathered so far.
            // An empty table can mean either no matches or an early failure.
            return htFriends;
        }

        //[上传的静态文件]
        public string ShareContentOptions(McpBody p_objMcpBody)
        {
            // Starts empty, so a body with no Uri element yields an empty string. When several Uri
            // elements occur, the Download attribute of the last one wins.
            string uri = "";
            // RefreshReader sits outside the try block, so an exception it throws reaches the
            // caller. Errors during Read are swallowed, and the value found so far is returned.
            p_objMcpBody.RefreshReader();
            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
                        && (Element)p_objMcpBody.CurrentFragment.Element == Element.Uri)
                        uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.Download] as string;
                }
            }
            catch
            {
            }

            return uri;
        }


        //[SystemConfig]
        public SystemConfig GetConfig(string xmlStr)
        {
            // Cuts everything up to and including the first "?>", which removes the XML
            // declaration. For <?xml version="1.0"?><config/>, IndexOf returns 19 and Remove(0,
            // 21) leaves <config/>. With no declaration left, the reader has no declared encoding
            // to switch to and reads the bytes as UTF-8.
            int index = xmlStr.IndexOf("?>");
            if (index >= 0)
                xmlStr = xmlStr.Remove(0, index + 2);

            // Filled in place as elements and text are read. If any exception occurs, the whole
            // object is discarded and null is returned, so callers must handle a null config.
            SystemConfig p_objSyncConfig = new SystemConfig();

            MemoryStream objMemoryStream = null;
            XmlTextReader objReader = null;

            try
            {
                objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
                objReader = new XmlTextReader(objMemoryStream);
                objReader.XmlResolver = null;
                // Holds the name of the most recent start tag and is not cleared at end tags, so
                // each text node is routed by the element it follows. Whitespace between elements
                // arrives as Whitespace nodes, not Text, and is never routed.
                string category = "";

                while (objReader.Read())
                {
                    if (objReader.NodeType == XmlNodeType.Element)
                    {
                        // Element names that neither switch handles still update category. This is
                        // how leaf elements such as sipc-proxy get their text assigned in the
                        // branch below.
                        category = objReader.Name;
                        switch (category)
                        {
                            case "config":
                                // The mobile number comes from an attribute of the config element
                                // itself. The sections below carry only a version attribute, and
                                // their values arrive as text of their child elements.
                                p_objSyncConfig.MobileNumber = objReader.GetAttribute("mobile-no");
                                break;
                            case "servers":
                                // Each section element creates a new holder object, so a repeated
                                // section element replaces the earlier holder and the values
                                // already stored in it.
                                p_objSyncConfig.Servers = new servers();
                                p_objSyncConfig.Servers.version = objReader.GetAttribute("version");
                                break;
                            case "service-no":
                                p_objSyncConfig.ServiceNo = new service_no();
                                p_objSyncConfig.ServiceNo.version = objReader.GetAttribute("version");
                                break;

                            case "parameters":
                                p_objSyncConfig.Parameters = new parameters();
                                p_objSyncConfig.Parameters.version = objReader.GetAttribute("version");
                                break;

                            case "hints":
                                p_objSyncConfig.Hints = new hints();
                                p_objSyncConfig.Hints.version = objReader.GetAttribute("version");
                                break;

                            case "http-applications":
                                p_objSyncConfig.HTTPApplications = new http_applications();
                                p_objSyncConfig.HTTPApplications.version = objReader.GetAttribute("version");
                                break;

                            case "client":
                                p_objSyncConfig.ClientInfo = new client();
                                p_objSyncConfig.ClientInfo.version = objReader.GetAttribute("version");
                                break;

                            case "client-config":
                                p_objSyncConfig.clientConfig = new ClientConfig();
                                p_objSyncConfig.clientConfig.version = objReader.GetAttribute("version");
                                break;
                            // Item elements carry key/value attribute pairs that fill
                            // clientConfig, and keys not listed below are ignored. If clientConfig
                            // is still null because no client-config element came first, the
                            // assignment throws and the whole result becomes null.
                            case "item":
                                string key = objReader.GetAttribute("key");
                                string value = objReader.GetAttribute("value");
                                switch (key)
                                {
                                    case "sms-mode-main-desc":
                                        p_objSyncConfig.clientConfig.sms_mode_main_desc = value;
                                        break;
                                    case "sms-mode-invite-buddy":
                                        p_objSyncConfig.clientConfig.sms_mode_invite_buddy = value;
                                        break;
                                    case "sms-mode-invite-ivr":
                                        p_objSyncConfig.clientConfig.sms_mode_invite_ivr = value;
                                        break;
                                    case "sms-mode-no-contact-list":
                                        p_objSyncConfig.clientConfig.sms_mode_no_contact_list = value;
                                        break;
                                    case "online-no-buddies":
                                        p_objSyncConfig.clientConfig.online_no_buddies = value;
                                        break;
                                    case "online-garden-desc":
                                        p_objSyncConfig.clientConfig.online_garden_desc = value;
                                        break;
                                    case "mobile-no-dist":
                                        p_objSyncConfig.clientConfig.mobile_no_dist = value;
                                        break;
                                    case "enable-search-service":
                                        p_objSyncConfig.clientConfig.enable_search_service = value;
                                        break;
                                    // The key enable-addressbook-v2 is stored in the
                                    // enable_addressbook field.
                                    case "enable-addressbook-v2":
                                        p_objSyncConfig.clientConfig.enable_addressbook = value;
                                        break;
                                }
                                break;
                        }
                    }
                    else if (objReader.NodeType == XmlNodeType.Text)
                    {
                        // Text is assigned to the holder created by an earlier section element. If
                        // that holder is still null, for example sipc-proxy text with no preceding
                        // servers element, the NullReferenceException ends parsing and the method
                        // returns null.
                        switch (category)
                        {
                            case "sipc-proxy":
                                p_objSyncConfig.Servers.sipc_proxy = objReader.Value;
                                break;
                            case "http-tunnel":
                                p_objSyncConfig.Servers.http_tunnel = objReader.Value;
                                break;
                            case "smartphone-adapter":
                                p_objSyncConfig.Servers.smartphone_adapter = objReader.Value;
                                break;
                            case "portal":
                                p_objSyncConfig.Servers.portal = objReader.Value;
                                break;
                            case "get-uri":
                                p_objSyncConfig.Servers.get_uri = objReader.Value;
                                break;
                            case "get-system-status":
                                p_objSyncConfig.Servers.get_system_status = objReader.Value;
                                break;
                            case "group-category":
                                p_objSyncConfig.Servers.group_category = objReader.Value;
                                break;
                            case "apply-sub-service":
                                p_objSyncConfig.Servers.apply_sub_service = objReader.Value;
                                break;
                            case "sub-service":
                                p_objSyncConfig.Servers.sub_service = objReader.Value;
                                break;
                            case "get-general-info":
                                p_objSyncConfig.Servers.get_general_info = objReader.Value;
                                break;
                            case "ssi-app-sign-in":
                                p_objSyncConfig.Servers.ssi_app_sign_in = objReader.Value;
                                break;
                            case "ssi-app-sign-out":
                                p_objSyncConfig.Servers.ssi_app_sign_out = objReader.Value;
                                break;
                            case "get-svc-order-status":
                                p_objSyncConfig.Servers.get_svc_order_status = objReader.Value;
                                break;
                            case "wap-client-sign-in":
                                p_objSyncConfig.Servers.wap_client_sign_in = objReader.Value;
                                break;
                            case "sms"://单发短信号码
                                p_objSyncConfig.ServiceNo.sms_service_no = objReader.Value;
                                break;
                            case "mms"://彩信
                                p_objSyncConfig.ServiceNo.mms_service_no = objReader.Value;
                                break;
                            case "rbt":
                                p_objSyncConfig.ServiceNo.rbt_service_no = objReader.Value;
                                break;
                            case "ivr"://IVR电话
                                p_objSyncConfig.ServiceNo.ivr_service_no = objReader.Value;
                                break;
                            case "help-desk"://帮助热线
                                p_objSyncConfig.ServiceNo.call_center_no = objReader.Value;
                                break;
                            case "max-buddies"://最大好友数
                                p_objSyncConfig.Parameters.max_buddies = objReader.Value;
                                break;
                            case "max-chat-buddies"://即时会话群成员
                                p_objSyncConfig.Parameters.max_chat_buddies = objReader.Value;
                                break;
                            case "max-buddy-list"://最大列表数
                                p_objSyncConfig.Parameters.max_buddy_list = objReader.Value;
                                break;
                            case "max-blacklist"://最大黑名单
                                p_objSyncConfig.Parameters.max_blacklist = objReader.Value;
                                break;
                            case "max-msg-length":
                                p_objSyncConfig.Parameters.max_msg_length = objReader.Value;
                                break;
                            case "max-sms-length":
                                p_objSyncConfig.Parameters.max_sms_length = objReader.Value;
                                break;
                            case "max-msg-convert-sms":
                                p_objSyncConfig.Parameters.max_msg_convert_sms = objReader.Value;
                                break;
                            case "max-sms-unicode":
                                p_objSyncConfig.Parameters.max_sms_unicode = objReader.Value;
                                break;
                            case "max-ivr-participants"://IVR通话最大人数
                                p_objSyncConfig.Parameters.max_ivr_participants = objReader.Value;
                                break;
                            case "ivr-invite-timeout"://IVR通话超时时间
                                p_objSyncConfig.Parameters.ivr_invite_timeout = objReader.Value;
                                break;
                            case "portrait-file-type":
                                p_objSyncConfig.Parameters.portrait_file_type = objReader.Value;
                                break;
                            case "forbidden-share-content-type":
                                p_objSyncConfig.Parameters.forbidden_share_content_type = objReader.Value;
                                break;
                            case "max-share-content-size":
                                p_objSyncConfig.Parameters.max_share_content_size = objReader.Value;
                                break;
                            case "offline-max-share-content-size":
                                p_objSyncConfig.Parameters.offline_max_share_content = objReader.Value;
                                break;
                            case "temp-group-max-share-content-size":
                                p_objSyncConfig.Parameters.temp_group_max_share_content_size = objReader.Value;
                                break;
                            case "batch-sms-max-receivers":// 群发短信收件人最大数目
                                p_objSyncConfig.Parameters.batch_sms_max_receivers = objReader.Value;
                                break;
                            case "groupcategory-version"://群组分类索引的介绍信息的版本号
                                p_objSyncConfig.Parameters.groupcategory_version = objReader.Value;
                                break;
                            case "searchgroup-pagesize":
                                p_objSyncConfig.Parameters.searchgroup_pagesize = objReader.Value;
                                break;
                            case "max-voice-clip-size":
                                p_objSyncConfig.Parameters.max_voice_clip_size = objReader.Value;
                                break;
                            case "voice-clip-encoding":
                                p_objSyncConfig.Parameters.voice_clip_encoding = objReader.Value;
                                break;
                            case "user-busy"://用户忙消息重发间隔
                                p_objSyncConfig.Hints.user_busy_hint = objReader.Value;
                                break;
                            case "user-sms-status"://关闭短信状态消息重发间隔
                                p_objSyncConfig.Hints.user_sms_status_hint = objReader.Value;
                                break;
                            case "user-offline"://不在线消息重发间隔
                                p_objSyncConfig.Hints.user_offline_hint = objReader.Value;
                                break;
                            case "get-portrait":
                                p_objSyncConfig.HTTPApplications.get_portrait = objReader.Value;
                                break;
                            case "set-portrait":
                                p_objSyncConfig.HTTPApplications.set_portrait = objReader.Value;
                                break;
                            case "del-portrait":
                                p_objSyncConfig.HTTPApplications.del_portrait = objReader.Value;
                                break;
                            case "upload-share-content":
                                p_objSyncConfig.HTTPApplications.upload_share_content = objReader.Value;
                                break;
                            case "get-ad":
                                p_objSyncConfig.HTTPApplications.get_ad = objReader.Value;
                                break;
                            case "set-personal-info":
                                p_objSyncConfig.HTTPApplications.set_personal_info = objReader.Value;
                                break;
                            case "get-personal-info":
                                p_objSyncConfig.HTTPApplications.get_personal_info = objReader.Value;
                                break;
                            case "get-personal-ext-info":
                                p_objSyncConfig.HTTPApplications.get_personal_ext_info = objReader.Value;
                                break;

                            case "get-group-portrait":
                                p_objSyncConfig.HTTPApplications.get_group_portrait = objReader.Value;
                                break;
                            case "get-addressbook-config":
                                p_objSyncConfig.HTTPApplications.get_addressbook_config = objReader.Value;
                                break;
                            case "set-addressbook-info":
                                p_objSyncConfig.HTTPApplications.set_addressbook_info = objReader.Value;
                                break;
                            case "get-addressbook-info":
                                p_objSyncConfig.HTTPApplications.get_addressbook_info = objReader.Value;
                                break;
                            case "phoenix-info-url":
                                p_objSyncConfig.HTTPApplications.phoenix_info_url = objReader.Value;
                                break;
                            case "compatible":
                                p_objSyncConfig.ClientInfo.compatible = objReader.Value;
                                break;
                            case "date":
                                p_objSyncConfig.ClientInfo.date = objReader.Value;
                                break;
                            case "install-uri":
                                p_objSyncConfig.ClientInfo.install_uri = objReader.Value;
                                break;

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Partial results are never returned: the caller gets null, and only the exception
                // message is kept, in the log.
                p_objSyncConfig = null;
                ToolsUtility.LogWriter("Parse SystemConfig", ex.Message);
            }
            finally
            {
                // Runs on both paths and closes the reader before the stream it reads from. The
                // null checks cover a failure before either object was created.
                if (objReader != null)
                {
                    objReader.Close();
                    objReader = null;
                }
                if (objMemoryStream != null)
                {
                    objMemoryStream.Close();
                    objMemoryStream = null;
                }
            }

            return p_objSyncConfig;
        }

        //[Subscribe]
        public SubscribeClass Subscribe(string xmlStr)
        {
            // Returns a SubscribeClass filled from a user element on success or an error element
            // on failure. If both appear, the later one sets status last. Fields that are not
            // touched keep the defaults of SubscribeClass.
            SubscribeClass p_objUserInfo = new SubscribeClass();

            try
            {
                MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
                XmlTextReader objReader = new XmlTextReader(objMemoryStream);
                objReader.XmlResolver = null;
                objReader.WhitespaceHandling = WhitespaceHandling.None;
                // MoveToContent and the first Read skip the root element, so user and error
                // elements are found only below the root.
                objReader.MoveToContent();
                while (objReader.Read())
                {
                    if (objReader.NodeType == XmlNodeType.Element)
                    {
                        if (objReader.Name == "user") //bind success
                        {
                            p_objUserInfo.status = true;
                            p_objUserInfo.sid = objReader.GetAttribute("sid");
                            p_objUserInfo.uri = objReader.GetAttribute("uri");

                            // "0" maps to true and any other present value to false; is-free-user
                            // below follows the same rule. For an absent attribute GetAttribute
                            // returns null, the ToString call throws, and the catch turns the
                            // whole result into null.
                            if (objReader.GetAttribute("is-fresh-user").ToString() == "0")
                                p_objUserInfo.is_fresh_user = true;
                            else
                                p_objUserInfo.is_fresh_user = false;
                            if (objReader.GetAttribute("is-free-user").ToString() == "0")
                                p_objUserInfo.is_free_user = true;
                            else
                                p_objUserInfo.is_free_user = false;
                            p_objUserInfo.free_end_month = objReader.GetAttribute("free-end-month");
                        }
                        else if (objReader.Name == "error")
                        {
                            p_objUserInfo.status = false;
                            p_objUserInfo.error_code = objReader.GetAttribute("code");//错误代码
                            p_objUserInfo.user_msg = objReader.GetAttribute("user-msg");	//提示信息
                        }
                    }
                }

                // These closes run only on success; on an exception, control jumps straight to the
                // catch.
                objReader.Close();
                objReader = null;
                objMemoryStream.Close();
                objMemoryStream = null;
            }
            catch
            {
                // Any exception, including malformed XML or a missing flag attribute, makes the
                // method return null instead of a partly filled object.
                p_objUserInfo = null;
            }
            return p_objUserInfo;
        }

        //[GetUserUri]
        /// <summary>
        /// 获得用户的Uri——彩信客户端
        /// </summary>
        /// <param name="xmlStr">返回的XML</param>
        /// <returns>返回用户的Uri值，多个使用逗号分隔</returns>
        public string GetUserUri(string xmlStr)
        {
            // There is no try block here, so malformed XML raises XmlException to the caller.
            string result = "";
            MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader objReader = new XmlTextReader(objMemoryStream);
            objReader.XmlResolver = null;
            // The root element is skipped by MoveToContent and the first Read, so uri and
            // mobile-no must appear below it.
            objReader.MoveToContent();
            // A uri element replaces the whole result with its value plus a comma, and a mobile-no
            // element appends its value, so order decides the output. <uri value="A"/><mobile-no
            // value="B"/> gives "A,B". With mobile-no first, the number is overwritten and the
            // result is "A,".
            while (objReader.Read())
            {
                if (objReader.NodeType == XmlNodeType.Element)
                {
                    if (objReader.Name == "uri")
                        result = objReader.GetAttribute("value") + ",";
                    else if (objReader.Name == "mobile-no")
                        result += objReader.GetAttribute("value");
                }
            }

            objReader.Close();
            objReader = null;
            objMemoryStream.Close();
            objMemoryStream = null;

            return result;
        }

        //[Response of login]
        /// <summary>
        /// 解析SSI登录的应答
        /// </summary>
        /// <param name="xmlStr">返回的XML</param>
        /// <param name="p_strStatusCode">应答的状态码</param>
        /// <param name="p_strUserStatus">用户的状态</param>
        /// <param name="p_strMobileNumber">用户的手机号码</param>
        /// <param name="p_strUri">用户的Uri地址</param>
        /// <param name="p_strCredential">登录凭证</param>
        public void GetSsiCode(string xmlStr, out string p_strStatusCode, out string p_strUserStatus, out string p_strMobileNumber
            , out string p_strUri, out string p_strCredential)
        {
            // All five outputs start as empty strings, so any value not found in the response
            // comes back empty. A matched element that lacks an attribute sets that output to
            // null, because GetAttribute returns null for absent attributes.
            p_strStatusCode = string.Empty;
            p_strUserStatus = string.Empty;
            p_strCredential = string.Empty;
            p_strMobileNumber = string.Empty;
            p_strUri = string.Empty;
            // Remembers the last start tag name so the credential text, which arrives as a
            // separate node after its start tag, can be recognised.
            string xmlTemp = string.Empty;

            MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader objReader = new XmlTextReader(objMemoryStream);
            objReader.XmlResolver = null;
            // On a newly created reader MoveToElement does not move it, so the loop's first Read
            // reaches the root. This lets a root results element supply status-code.
            objReader.MoveToElement();
            // There is no exception handling, so malformed XML raises XmlException to the caller
            // before the closes below run.
            while (objReader.Read())
            {
                switch (objReader.NodeType)
                {
                    case XmlNodeType.Element:
                        xmlTemp = objReader.Name;
                        switch (xmlTemp)
                        {
                            case "results":
                                p_strStatusCode = objReader.GetAttribute("status-code");
                                break;
                            case "user":
                                p_strUri = objReader.GetAttribute("uri");
                                p_strMobileNumber = objReader.GetAttribute("mobile-no");
                                p_strUserStatus = objReader.GetAttribute("user-status");
                                break;
                        }
                        break;
                    case XmlNodeType.Text:
                        // Only text that directly follows a credential start tag is taken; with
                        // several credential elements, the last one wins.
                        if (xmlTemp == "credential")
                            p_strCredential = objReader.Value;
                        break;
                }
            }

            objReader.Close();
            objReader = null;
            objMemoryStream.Close();
            objMemoryStream = null;
        }

        //[Response of upload share content]
        public string UploadShareContent(string xmlStr)
        {
            // Returns the download attribute of the last uri element below the root. The result is
            // an empty string if there is no such element, or null if that last element lacks the
            // attribute. Errors in the XML propagate.
            string url = "";
            MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader objReader = new XmlTextReader(objMemoryStream);
            objReader.XmlResolver = null;
            objReader.MoveToContent();
            while (objReader.Read())
            {
                if (objReader.NodeType == XmlNodeType.Element
                    && objReader.Name == "uri")
                    url = objReader.GetAttribute("download");
            }

            objReader.Close();
            objReader = null;
            objMemoryStream.Close();
            objMemoryStream = null;

            return url;
        }


        //[GetGeneralInfo]
        /// <summary>
        /// 获得GeneralInfo
        /// </summary>
        /// <param name="xmlStr">返回的内容</param>
        /// <returns>返回具体的值</returns>
        public string GeneralInfo(string xmlStr)
        {
            string temp = "";

            // Only CR LF pairs are removed, and they are removed inside text values too, so
            // "a\r\nb" is read as "ab". Lone LF characters stay.
            xmlStr = xmlStr.Replace("\r\n", "");

            MemoryStream objMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader objReader = new XmlTextReader(objMemoryStream);
            objReader.XmlResolver = null;
            // WhitespaceHandling.None drops whitespace-only nodes, so formatting between elements
            // never overwrites temp.
            objReader.WhitespaceHandling = WhitespaceHandling.None;
            objReader.MoveToContent();

            try
            {

                // temp is overwritten by every fee or agreement text attribute and by every text
                // node, so the last one in document order wins. <fee text="A">B</fee> returns "B",
                // because the text node follows the start tag.
                while (objReader.Read())
                {
                    if (objReader.NodeType == XmlNodeType.Element)
                    {
                        if (objReader.Name == "fee")
                            temp = objReader.GetAttribute("text");
                        else if (objReader.Name == "agreement")
                            temp = objReader.GetAttribute("text");
                    }
                    else if (objReader.NodeType == XmlNodeType.Text)
                        temp = objReader.Value;
                }
            }
            catch
            { }

            // Reached even after a swallowed parse error, so the last value read before the
            // failure is returned.
            objReader.Close();
            objReader = null;
            objMemoryStream.Close();
            objMemoryStream = null;

            return temp;
        }

        //[SystemMessage]
        /// <summary>
        /// 得系统消息的内容
        /// </summary>
        /// <param name="p_objMcpBody"> MCP的结构体</param>
        /// <returns>返回具体的字符串值</returns>
        public string SystemMessage(McpBody p_objMcpBody)
        {
            // Element remembers the enum value of the last start tag read, starting from 0. Text
            // is captured only when it follows an M_system_message_MSG element, and with several
            // such elements the last text wins.
            string msg = "";
            Element Element = 0;
            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                        Element = (Element)p_objMcpBody.CurrentFragment.Element;
                    else if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Text)
                        if ((int)Element == (int)Element.M_system_message_MSG)
                            msg = p_objMcpBody.CurrentFragment.Value;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, and the text read before the failure, or
                // an empty string, is returned.
                ToolsUtility.LogWriter("ResponseBuilder.SystemMessage", ex.Message);
            }
            return msg;
        }

  
    }
}
