/*
 * Parses server replies and notifications into client objects: online presence, contact presence
 * with its ring-back-tone details, global and per-contact permission settings, temporary group
 * chat membership and join or leave events, plus a value pulled from a session description. Two
 * methods read a raw XML string with XmlTextReader. Most of the rest walk an McpBody by calling
 * RefreshReader and then Read, and match CurrentFragment.Element against Element constants and its
 * Attributes against Attribute keys. No state is shared between methods. Each one holds its
 * current record in locals and adds finished or started records to an ArrayList. Every parse loop
 * sits in a catch that swallows all exceptions, so a failure part way through returns whatever was
 * collected before it.
 */
using System;
using System.Net; 
using System.IO; 
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Text;

using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Zenmevio.Client.Mobile.Utility;
using Authorization = Zenmevio.Client.Mobile.Utility.Authorization;

namespace Zenmevio.Client.Net.App
{
    public partial class McpResponseBuilder
    {
        /******************************  presence  *****************************/
        /// <summary>
        /// 获取在线好友状态
        /// </summary>
        /// <returns>Presence[]</returns>
        public Presence[] GetPresence(string xmlStr)
        {
            // The string is encoded to UTF-8 bytes and read from memory. These setup lines sit
            // outside the try, so an exception from MoveToContent on malformed input reaches the
            // caller instead of giving an empty array.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader xmlReader = new XmlTextReader(ms);
            // With no resolver, the reader does not fetch external DTDs or entities that the
            // document refers to.
            xmlReader.XmlResolver = null;
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            // MoveToContent stops on the root element, and the first Read moves past it. So the
            // root is never tested as a presence element itself. Only its descendants can start a
            // record.
            xmlReader.MoveToContent();
            ArrayList temp = new ArrayList();
            Presence presence;
            string status_code;

            try
            {
                // presence holds the record opened by the most recent accepted presence element
                // until a mobile-device-status element completes it.
                presence = null;
                while(xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name=="presence")
                        {
                            status_code = xmlReader.GetAttribute("status-code");//只获取没有status-code的presence信息
                            // A skipped element leaves any record still pending from an earlier
                            // presence element in place. That record can then be completed by the
                            // next mobile-device-status.
                            if (status_code != null)
                            {
                                continue;
                            }
                            presence = new Presence();
                            presence.uri = xmlReader.GetAttribute("uri");
                        }
                        else if (xmlReader.Name=="mobile-device-status")
                        {
                            // A mobile-device-status element with no open record is ignored rather
                            // than creating an empty entry.
                            if (presence==null)
                            {
                                continue;
                            }
                            presence.mobile_device_status_value = SipcCodeDefine.Get_MobileDeviceStatus(xmlReader.GetAttribute("mobile-device-status"));
                            // Records are added only here. For example, with the sequence presence
                            // A, presence B, mobile-device-status, A is replaced by B before it
                            // completes, and only B is returned. A trailing presence element with
                            // no status is also dropped.
                            temp.Add(presence);
                            presence = null;
                        }
                    }
                }  
            }
            catch
            {
                // Any reader exception, such as malformed XML after the root, ends the loop
                // silently. Records already added to temp are kept and returned.
                ;
            }
            
            // This cleanup runs on both the normal and the swallowed-failure paths, because the
            // catch does not rethrow.
            xmlReader.Close();
            xmlReader = null;
            ms.Close();
            ms = null;
            
            // The collected records are copied into a typed array in document order. If nothing
            // matched, a zero-length array is returned rather than null.
            Presence[] presenceList = new Presence[temp.Count];
            for (int i=0 ; i < temp.Count ; i++)
            {
                presenceList[i] = temp[i] as Presence;
            }
            temp = null;
            return presenceList;
        }

        /// <summary>
        /// 取消订阅好友状态
        /// </summary>
        /// <returns>string[]</returns>
        public string[] UNSUB_Presence(string xmlStr)
        {
            // The setup matches GetPresence: in-memory UTF-8 bytes, no resolver, whitespace
            // dropped, and the root skipped by the first Read.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader xmlReader = new XmlTextReader(ms);
            xmlReader.XmlResolver = null;
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlReader.MoveToContent();
            ArrayList temp = new ArrayList();
            try
            {
                while(xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Every contact element at any depth below the root adds its uri
                        // attribute, in document order. Duplicates are kept.
                        if (xmlReader.Name == "contact")
                            temp.Add(xmlReader.GetAttribute("uri"));
                    }
                } 
            }
            catch
            {
                // A parse failure stops the scan but keeps the uris already collected.
                ;
            }

            xmlReader.Close();
            xmlReader = null;
            ms.Close();
            ms = null;
 
            // The untyped list is converted entry by entry into the string array that is returned.
            string[] contactList = new string[temp.Count];
            for (int i=0 ; i < temp.Count ; i++)
            {
                contactList[i] = temp[i].ToString();
            }
            temp = null;
            return contactList;
        }

        /// <summary>
        /// 收到联系人状态
        /// </summary>
        /// <param name="p_objMcpBody">MCP Body</param>
        /// <returns>OnlinePresence[]</returns>
        public OnlinePresence[] OnNTF_Presence(McpBody p_objMcpBody)
        {
            // temp collects one OnlinePresence per presence element. presence points at the last
            // one so that the child elements after it can fill it in.
            ArrayList temp = new ArrayList();
            OnlinePresence presence = null;
            // type starts empty so the Trim and ToLower below have a value before any setting
            // element is seen.
            string type = string.Empty;
            // l_eElement starts as the zero enum value and then always holds the element of the
            // last element fragment read.
            Element l_eElement = 0;

            try
            {
                // RefreshReader is called before the loop, as in every McpBody parser in this
                // file, so reading begins from the body's first fragment.
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    switch (p_objMcpBody.CurrentFragment.NodeType)
                    {
                        case XmlNodeType.Element:
                            l_eElement = p_objMcpBody.CurrentFragment.Element;

                            // The record is added to temp as soon as it is created. Later basic,
                            // personal and setting fragments therefore change an object that is
                            // already in the list. A presence element with no children still
                            // yields an entry holding only Uri and StatusCode.
                            if (l_eElement == Element.BN_presence_PRESENCE)
                            {
                                presence = new OnlinePresence();
                                temp.Add(presence);
                                presence.Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_URI] as string;
                                // Unlike GetPresence, elements that carry a status code are kept,
                                // and the code is stored raw on the record.
                                presence.StatusCode = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_StatusCode] as string;
                            }
                            
                            // Basic attributes are kept as raw strings on the most recent record.
                            // This includes the basic type, with no mapping to an enum.
                            if (l_eElement == Element.BN_presence_BASIC)
                            {
                                presence.Device_ID = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_ID] as string;
                                presence.BasicPresence = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_TYPE] as string;
                                presence.ExtendedPresence = p_objMcpBody.CurrentFragment.Attributes[Attribute.extended_presence_type] as string;
                                presence.DeviceCaps = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_CAPS] as string;
                                presence.DeviceType = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_TYPE] as string;
                            }
                            
                            // Personal attributes (nickname, impresa, portrait CRC) also go to the
                            // most recent record.
                            if (l_eElement == Element.BN_presence_PERSONAL)
                            {
                                presence.NickName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_NICKNAME] as string;
                                presence.Impresa = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_IMPRESA] as string;
                                presence.ThumbNailCRC = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_PORTRAIT_CRC] as string;
                            }

                            // type keeps the name of the last setting element. It stays in force
                            // for every later text fragment until another setting element replaces
                            // it.
                            if (l_eElement == Element.BN_presence_SETTING)
                                type = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_NAME] as string;
                            break;
                        case XmlNodeType.Text:
                            // Text is routed by the last setting name after trimming and
                            // lowercasing. For example, a name of " SMS " still matches "sms".
                            // Text whose setting name is anything else is ignored.
                            switch (type.Trim().ToLower())
                            {
                                case "sms"://扩展短信状态
                                    presence.ExtendedSMS = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case "mobile-no"://手机号码
                                    presence.MobileNumber = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case "score-level"://手机等级
                                    presence.ScoreLevel = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                }
            }
            catch
            {
                // A failure, such as a fragment arriving before any presence element, ends
                // parsing. The records added so far are kept.
                ;
            }

            // ToArray with the element type gives a typed OnlinePresence array. An empty body
            // gives a zero-length array.
            return (OnlinePresence[])temp.ToArray(typeof(OnlinePresence));
        }

        /// <summary>
        /// 收到联系人状态
        /// </summary>
        /// <param name="p_objMcpBody">MCP Body</param>
        /// <returns>Presence[]</returns>
        public Presence[] NTF_Presence(McpBody p_objMcpBody)
        {
            // This is the same walk as OnNTF_Presence, but it fills Presence, converts status
            // values with SipcCodeDefine, and also collects ring-back-tone details.
            ArrayList temp = new ArrayList();
            Presence presence = null;
            string type = string.Empty;
            Element l_eElement = 0;

            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    switch (p_objMcpBody.CurrentFragment.NodeType)
                    {
                        case XmlNodeType.Element:
                            
                            l_eElement = p_objMcpBody.CurrentFragment.Element;

                            if (l_eElement == Element.BN_presence_PRESENCE)
                            {
                                // As in OnNTF_Presence, the record joins temp at once and its
                                // later children fill it in place.
                                presence = new Presence();
                                temp.Add(presence);
                                presence.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_URI] as string;
                            }

                            if (l_eElement == Element.BN_presence_BASIC)
                            {
                                presence.basic_device_id = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_ID] as string;
                                String sTempPreValue= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_TYPE] as string;
                                // The raw basic type string is converted to a status enum with
                                // Get_StatusType, whereas OnNTF_Presence keeps it as a string.
                                presence.presence_type = SipcCodeDefine.Get_StatusType(sTempPreValue);
                                presence.extended_presence_type = p_objMcpBody.CurrentFragment.Attributes[Attribute.extended_presence_type] as string;
                                presence.basic_device_caps = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_CAPS] as string;
                                presence.basic_device_type = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_DEVICE_TYPE] as string;
                            }

                            if (l_eElement == Element.BN_presence_PERSONAL)
                            {
                                presence.personal_nickname = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_NICKNAME] as string;
                                presence.personal_impresa = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_IMPRESA] as string;
                                presence.personal_portrait_crc = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_PORTRAIT_CRC] as string;
                            }

                            if (l_eElement==Element.BN_presence_SETTING)
                            {
                                type=p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_NAME] as string;
                                // Only a setting named exactly "ring-back-tone" creates the
                                // ColorRing object that the tone-name, tone-code, prelisten-url,
                                // singer and sp-name text below writes into.
                                if(type=="ring-back-tone")//彩铃
                                    presence.colorRing = new ColorRing();
                            }

                            // The type attribute of an extended element is parsed as an integer
                            // and cast straight to MobileDeviceStatus. For example, "2" becomes
                            // enum value 2. A non-numeric value throws FormatException, which the
                            // catch swallows, ending the parse.
                            if (l_eElement == Element.BN_presence_EXTENDED)
                                presence.mobile_device_status_value = (MobileDeviceStatus)Int32.Parse(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_presence_TYPE].ToString());    
                              
                            break;
                        case XmlNodeType.Text:
                            // Text is routed by the element most recently opened, not by a tracked
                            // parent. For setting elements it is routed further by the remembered
                            // setting name.
                            switch (l_eElement)
                            {
                                case Element.BN_presence_SETTING:
                                    // This match is exact and case-sensitive, unlike the trimmed,
                                    // lowercased match in OnNTF_Presence.
                                    switch (type)
                                    {
                                        case "sms"://扩展短信状态
                                            // SMS text is converted through Get_SMSStatusType
                                            // instead of being stored raw.
                                            presence.extended_sms_status_value = SipcCodeDefine.Get_SMSStatusType(p_objMcpBody.CurrentFragment.Value);
                                            break;
                                        // The "listening" and "extend-presence-type" settings are
                                        // recognised but store nothing.
                                        case "listening"://彩铃
                                            break;
                                        case "extend-presence-type"://彩铃玩家状态
                                            break;
                                        case "mobile-no"://手机号码
                                            // The mobile number is trimmed of surrounding
                                            // whitespace before it is stored.
                                            presence.mobile_no = p_objMcpBody.CurrentFragment.Value.Trim();
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case Element.BN_presence_TONE_NAME://彩铃名称
                                    // This and the next four cases write into the ColorRing
                                    // created when a ring-back-tone setting was seen for this
                                    // record.
                                    presence.colorRing.tone_name = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case Element.BN_presence_TONE_CODE://彩铃编号
                                    presence.colorRing.id = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case Element.BN_presence_PRELISTEN_URL://彩铃试听地址
                                    presence.colorRing.prelisten_url = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case Element.BN_presence_SINGER://歌手
                                    presence.colorRing.singer = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                case Element.BN_presence_SP_NAME://提供彩铃服务的服务商名称
                                    presence.colorRing.sp_name = p_objMcpBody.CurrentFragment.Value;
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                }
            }
            catch
            {
                ;
            }

            // The records are returned in document order as a typed array. If a failure stopped
            // the walk, the array holds only what came before it.
            return (Presence[])temp.ToArray(typeof(Presence));
        }
        /******************************  presence  *****************************/


        /******************************  Authorization  *****************************/
        /// <summary>
        /// 获取全局权限配置
        /// </summary>
        /// <returns>Authorization</returns>
        public Authorization GetGlobalPermission(McpBody p_objMcpBody)
        {
            // A fresh Authorization is returned even when no matching element appears, so callers
            // always get an object, with fields at their initial values.
            Authorization authorization = new Authorization();
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    // The loop stops at the first GetGlobal element because of the break below.
                    // Any later ones are ignored.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == Element.GetGlobal)
                    {
                        authorization.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetGlobalPermission_VERSION] as string;
                        // The single type attribute holds every permission item. Each item is
                        // pulled out by name with GetValueByTypeName and converted to a relation
                        // status.
                        string type = p_objMcpBody.CurrentFragment.Attributes[Attribute.GetGlobal_type] as string;
                        authorization.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "phone"));
                        authorization.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "email"));
                        authorization.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "birthday"));
                        authorization.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "business"));
                        authorization.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "contact"));
                        authorization.GlobalAddedMe = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "buddy"));
                        // The ivr item is mapped with GetIvrRelationStatus, not the buddy relation
                        // mapping, because BuddyMobileChat is an IvrRelationStatus.
                        authorization.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(type, "ivr"));
                        // Items that come back as Default get fixed fallbacks: phone and business
                        // become PermitAll; email, birthday and contact become DenyAll; buddy
                        // becomes Agree; ivr becomes DenyAll. For example, a type that yields
                        // Default for email leaves Email as DenyAll.
                        if (authorization.PhoneNumber == BuddyRelationStatus.Default)
                            authorization.PhoneNumber = BuddyRelationStatus.PermitAll;
                        if (authorization.Email == BuddyRelationStatus.Default)
                            authorization.Email = BuddyRelationStatus.DenyAll;
                        if (authorization.Birthay == BuddyRelationStatus.Default)
                            authorization.Birthay = BuddyRelationStatus.DenyAll;
                        if (authorization.Business == BuddyRelationStatus.Default)
                            authorization.Business = BuddyRelationStatus.PermitAll;
                        if (authorization.Contact == BuddyRelationStatus.Default)
                            authorization.Contact = BuddyRelationStatus.DenyAll;
                        if (authorization.GlobalAddedMe == BuddyRelationStatus.Default)
                            authorization.GlobalAddedMe = BuddyRelationStatus.Agree;
                        if (authorization.BuddyMobileChat == IvrRelationStatus.Default)
                            authorization.BuddyMobileChat = IvrRelationStatus.DenyAll;
                        // This break ends the whole read loop, not just this element, so the
                        // reader is not advanced further.
                        break;
                    }
                }
            }
            catch
            {
                // If reading fails, the object is returned with only the fields set before the
                // failure. Because the fallbacks come last, they may not have been applied.
                ;
            }
            return authorization;
        }

        /// <summary>
        /// 设置全局权限配置
        /// </summary>
        /// <returns>Authorization</returns>
        public Authorization SetGlobalPermission(McpBody p_objMcpBody)
        {
            // This parses exactly as GetGlobalPermission does, except that it matches SetGlobal
            // and reads the Set attribute keys. The fallback values are the same, so a change to
            // one method's defaults must be mirrored here.
            Authorization authorization = new Authorization();
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == Element.SetGlobal)
                    {
                        authorization.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetGlobalPermission_VERSION] as string;
                        string type = p_objMcpBody.CurrentFragment.Attributes[Attribute.SetGlobal_type] as string;
                        authorization.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "phone"));
                        authorization.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "email"));
                        authorization.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "birthday"));
                        authorization.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "business"));
                        authorization.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "contact"));
                        authorization.GlobalAddedMe = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "buddy"));
                        authorization.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(type, "ivr"));
                        // These are the same Default fallbacks as in GetGlobalPermission, applied
                        // after every item has been mapped.
                        if (authorization.PhoneNumber == BuddyRelationStatus.Default)
                            authorization.PhoneNumber = BuddyRelationStatus.PermitAll;
                        if (authorization.Email == BuddyRelationStatus.Default)
                            authorization.Email = BuddyRelationStatus.DenyAll;
                        if (authorization.Birthay == BuddyRelationStatus.Default)
                            authorization.Birthay = BuddyRelationStatus.DenyAll;
                        if (authorization.Business == BuddyRelationStatus.Default)
                            authorization.Business = BuddyRelationStatus.PermitAll;
                        if (authorization.Contact == BuddyRelationStatus.Default)
                            authorization.Contact = BuddyRelationStatus.DenyAll;
                        if (authorization.GlobalAddedMe == BuddyRelationStatus.Default)
                            authorization.GlobalAddedMe = BuddyRelationStatus.Agree;
                        if (authorization.BuddyMobileChat == IvrRelationStatus.Default)
                            authorization.BuddyMobileChat = IvrRelationStatus.DenyAll;
                        break;
                    }
                }
            }
            catch
            {
                ;
            }

            return authorization;
        }

        /// <summary>
        /// 获取某个联系人对我的权限配置
        /// </summary>
        /// <returns>Authorization[]</returns>
        public Authorization[] GetContactPermission(McpBody p_objMcpBody)
        {
            // This method returns one Authorization per GetBuddy element, in document order.
            string key = string.Empty;
            ArrayList temp = new ArrayList();
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    // Each matching element makes its own record. Unlike the global parsers, no
                    // Default fallbacks are applied here, so items missing from type keep whatever
                    // the mapping returns.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == Element.GetBuddy)
                    {
                        Authorization contact = new Authorization();
                        string type = p_objMcpBody.CurrentFragment.Attributes[Attribute.GetBuddy_type] as string;
                        contact.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_GetContactPermission_URI] as string;
                        // Per-contact records add identity and presence items and leave out the
                        // buddy (GlobalAddedMe) item that the global parsers read.
                        contact.identity = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "identity"));
                        contact.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "phone"));
                        contact.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "email"));
                        contact.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "birthday"));
                        contact.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "business"));
                        contact.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "contact"));
                        contact.Presence = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "presence"));
                        contact.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(type, "ivr"));
                        // A record is added only after all its fields are set, so an exception
                        // part way through an element drops that element's record.
                        temp.Add(contact);
                    }
                }
            }
            catch
            {
                ;
            }
            return (Authorization[])temp.ToArray(typeof(Authorization));
        }

        /// <summary>
        /// 设置某个联系人对我的权限配置
        /// </summary>
        /// <returns>Authorization[]</returns>
        public Authorization[] SetContactPermission(McpBody p_objMcpBody)
        {
            // This mirrors GetContactPermission but matches SetBuddy elements and reads the Set
            // attribute keys. It likewise applies no defaults.
            string key = string.Empty;
            ArrayList temp = new ArrayList();
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == Element.SetBuddy)
                    {
                        Authorization contact = new Authorization();
                        string type = p_objMcpBody.CurrentFragment.Attributes[Attribute.SetBuddy_type] as string;
                        contact.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetContactPermission_URI] as string;
                        contact.identity = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "identity"));
                        contact.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "phone"));
                        contact.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "email"));
                        contact.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "birthday"));
                        contact.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "business"));
                        contact.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "contact"));
                        contact.Presence = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(type, "presence"));
                        contact.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(type, "ivr"));
                        // Records from earlier SetBuddy elements remain in the result even if a
                        // later one fails.
                        temp.Add(contact);
                    }
                }
            }
            catch
            {
                ;
            }
            return (Authorization[])temp.ToArray(typeof(Authorization));
        }

        /// <summary>
        /// 联系人对自己的全局权限或自己对某个联系人的个人权限变化
        /// </summary>
        /// <returns>Authorization[]</returns>
        public Authorization[] NTF_Permission(McpBody p_objMcpBody)
        {
            // type is the change kind taken from the permissions element. It decides whether the
            // items that follow are read as global or per-contact records.
            ArrayList temp = new ArrayList();
            Authorization authorization = null;
            string type = string.Empty;
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    // NodeType is not checked here, so the match relies only on
                    // CurrentFragment.Element. type stays set until another permissions element
                    // replaces it.
                    if (p_objMcpBody.CurrentFragment.Element == Element.BN_permission_PERMISSIONS)
                        type = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_permission_TYPE] as string;
                    // A global item counts only while type is exactly "GlobalPermissionChanged".
                    // It yields a record with a version and no uri, and, unlike
                    // GetGlobalPermission, no Default fallbacks.
                    if (p_objMcpBody.CurrentFragment.Element == Element.NTF_Permission_global && type == "GlobalPermissionChanged")
                    {
                        authorization = new Authorization();
                        authorization.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_permission_VERSION] as string;
                        string key = p_objMcpBody.CurrentFragment.Attributes[Attribute.NTF_Permission_item_type] as string;
                        authorization.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "phone"));
                        authorization.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "email"));
                        authorization.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "birthday"));
                        authorization.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "business"));
                        authorization.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "contact"));
                        authorization.GlobalAddedMe = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "buddy"));
                        authorization.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(key, "ivr"));
                        temp.Add(authorization);
                    }
                    // A buddy item counts only while type is exactly "BuddyPermissionChanged". It
                    // yields a record with a uri plus identity and presence items, and no version.
                    if (p_objMcpBody.CurrentFragment.Element == Element.BN_permission_PERMISSION && type == "BuddyPermissionChanged")
                    {
                        authorization = new Authorization();
                        string key = p_objMcpBody.CurrentFragment.Attributes[Attribute.NTF_Permission_item_type] as string;
                        authorization.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_permission_URI] as string;
                        authorization.identity = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "identity"));
                        authorization.PhoneNumber = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "phone"));
                        authorization.Email = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "email"));
                        authorization.Birthay = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "birthday"));
                        authorization.Business = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "business"));
                        authorization.Contact = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "contact"));
                        authorization.Presence = SipcCodeDefine.Get_BuddyRelationStatus(GetValueByTypeName(key, "presence"));
                        authorization.BuddyMobileChat = GetIvrRelationStatus(GetValueByTypeName(key, "ivr"));
                        temp.Add(authorization);
                    }
                }
            }
            catch
            {
                ;
            }
            // Global and buddy records can appear together in one result, in the order their
            // elements were read.
            return (Authorization[])temp.ToArray(typeof(Authorization));
        }
        /******************************  Authorization  *****************************/

        /******************************  Group  *****************************/
        /// <summary>
        /// 创建一个临时群聊会话
        /// </summary>
        /// <param name="p_objMcpBody">MCP Body</param>
        /// <param name="uriList">返回群聊参与者groupmesslist</param>
        /// <returns>返回群uri</returns>
        public string CreateTemporaryGroup(McpBody p_objMcpBody, out string[] uriList)
        {
            // uri starts as an empty string, not null, so a reply without a temporary-group
            // element returns "".
            string uri = "";
            uriList = null;
            ArrayList temp = new ArrayList();
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // A later temporary-group element overwrites the uri, so the last one read
                        // wins.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_CreateTemporaryGroup_TEMPORARY_GROUP)
                            uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_CreateTemporaryGroup_URI] as string;
                        // Each Addition element adds a participant uri, read with the same
                        // attribute key as the group uri. A missing attribute adds a null entry.
                        if (p_objMcpBody.CurrentFragment.Element == Element.Addition)
                            temp.Add(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_CreateTemporaryGroup_URI] as string);
                    }
                }
            }
            catch
            {
                ;
            }
            // This runs after the try, so uriList is always a non-null array, possibly empty, even
            // when parsing failed.
            uriList = (string[])temp.ToArray(typeof(string));
            return uri;
        }

        /// <summary>
        /// 群里添加用户
        /// </summary>
        /// <param name="p_objMcpBody"></param>
        /// <param name="group_uri"></param>
        /// <param name="buddy_uri"></param>
        public void AddParticipant(McpBody p_objMcpBody, out string group_uri, out string buddy_uri)
        {
            // Both outputs start as null and stay null if their element never appears or reading
            // fails before it.
            group_uri = null;
            buddy_uri = null;
            p_objMcpBody.RefreshReader();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        // Group and participant elements share the one uri attribute key. Each
                        // later match overwrites the earlier value, so only the last group and
                        // last participant are reported.
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_AddParticipant_TEMPORARY_GROUP)
                            group_uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_AddParticipant_URI] as string;
                        if (p_objMcpBody.CurrentFragment.Element == Element.S_AddParticipant_PARTICIPANT)
                            buddy_uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_AddParticipant_URI] as string;
                    }
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// 邀请单聊成群聊
        /// </summary>
        /// <param name="p_objMcpBody"></param>
        /// <returns></returns>
        public string[] UpgradeSession(McpBody p_objMcpBody)
        {
            // The body is rewound and every participant element contributes its uri to the
            // returned list.
            p_objMcpBody.RefreshReader();
            ArrayList temp = new ArrayList();
            
            try
            {
                while (p_objMcpBody.Read())
                {
                    // Each participant element adds its uri attribute, which can be null.
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element && p_objMcpBody.CurrentFragment.Element == Element.IN_PARTICIPANT)
                        temp.Add(p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_URI] as string);
                }
            }
            catch
            {
                ;
            }

            // The result is the participant uris in document order, and it is empty when there are
            // none.
            return (string[])temp.ToArray(typeof(string));
        }

        /// <summary>
        /// 有人进入过离开过群聊
        /// </summary>
        /// <returns>NTFGroupChat</returns>
        public NTFGroupChat[] NTF_Group(McpBody p_objMcpBody)
        {
            p_objMcpBody.RefreshReader();
            ArrayList temp = new ArrayList();
            // key starts as an empty record, so a SendTempgP that comes before any NTM_TempgP
            // copies default group and InOrOut values.
            NTFGroupChat key = new NTFGroupChat();

            try
            {
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        if (p_objMcpBody.CurrentFragment.Element == Element.NTM_TempgP)
                        {
                            // Each NTM_TempgP starts a new event and holds its group and direction
                            // for the SendTempgP elements that follow it.
                            key = new NTFGroupChat();
                            key.group = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_Group_GROUP] as string;
                            // The comparison is exact and case-sensitive: only "UserEntered" sets
                            // InOrOut to true, and any other type value sets it to false.
                            if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_Group_TYPE].ToString() == "UserEntered")
                                key.InOrOut = true;
                            else
                                key.InOrOut = false;
                        }
                        // The SendTempgP element completes the event begun by the last NTM_TempgP.
                        // Each SendTempgP adds an entry of its own with that event's group and
                        // type.
                        if (p_objMcpBody.CurrentFragment.Element == Element.SendTempgP)
                        {
                            key = new NTFGroupChat { group = key.group, InOrOut = key.InOrOut };
                            key.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_Group_URI] as string;
                            temp.Add(key);
                        }
                    }
                }
            }
            catch
            {
                // A failure keeps the events already added and drops the rest of the notification.
                ;
            }
            return (NTFGroupChat[])temp.ToArray(typeof(NTFGroupChat));
        }
        /******************************  Group  *****************************/

        /******************************  IVR  *****************************/
        /// <summary>
        /// 获取o=参数
        /// </summary>
        /// <param name="str">The session description</param>
        /// <returns>userName</returns>
        public string IVR_uac(string str)
        {
            // The session description is scanned line by line until the first line that begins
            // with "o=".
            StringReader sr = new StringReader(str);
            string sOutput;
            string sUserName=null;

            try
            {
                while ((sOutput = sr.ReadLine()) != null)
                {
                    // Only the first "o=" line is used, because of the break below.
                    if (sOutput.StartsWith("o="))
                    {
                        // The start position skips "IP4" and the one character after it. For
                        // example, in "o=- 0 0 IN IP4 host" IndexOf gives 11, plus 4 is 15, and
                        // the substring is "host". If "IP4" is absent, IndexOf returns -1 and the
                        // position becomes 3.
                        int iPosition = sOutput.IndexOf("IP4") + 4;
                        // The result is everything from that position to the end of the line,
                        // trailing text included.
                        sUserName = sOutput.Substring(iPosition, sOutput.Length - iPosition);
                        break;
                    }
                }            
            }catch
            {
                // A line too short for the computed position, such as a bare "o=", makes Substring
                // throw. The exception is swallowed and null is returned.
                ;
            }

            // The reader is closed after both success and a swallowed failure. The result is null
            // when no "o=" line exists.
            sr.Close();
            sr = null;
            return sUserName;
        }
        /******************************  IVR  *****************************/
    }
}
