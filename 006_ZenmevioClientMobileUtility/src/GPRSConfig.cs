/*
 * Configures GPRS connections on the device by reading connection manager registry keys and
 * submitting provisioning XML built from string templates. The one-step methods call the public
 * helpers in a fixed order: find or create an APN connection entry for a destination, disable
 * other entries that point to that destination, then add proxy entries for it. Templates are
 * filled by replacing named placeholder keys, and each result goes to
 * ConfigurationManager.ProcessConfigXml. Query replies are parsed back with XmlTextReader. Static
 * caches hold the destination table, the active destination ID and the last destination
 * configured, so each is worked out once per process unless it is still blank. The bool-returning
 * methods signal failure with false plus an error message out parameter.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Collections;
using Microsoft.Win32;

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// Summary description for GPRSConfig.
    /// </summary>
    public class GPRSConfig
    {
        #region About CMWAP

        #region CMWAP Constants

        //CMWAP Constants
        public const string strCMWAPWapProxy = "10.0.0.172:9201";
        /// <summary>
        /// Proxy strings are written verbatim into the Proxy parameter of new proxy entries: this
        /// one for HTTP-type entries, the WAP one above for WAP-type entries.
        /// </summary>
        public const string strCMWAPHttpProxy = "10.0.0.172:80";
        /// <summary>
        /// APN values are compared case-insensitively with GPRSInfoAccessPointName when searching
        /// existing entries, and written into new entries.
        /// </summary>
        public const string strWapApn = "CMWAP";
        public const string strNetApn = "CMNET";
        /// <summary>
        /// Connection IDs here are GUID strings without braces. The code adds braces when writing
        /// or comparing DestId and SrcId values, and strips the first and last characters when
        /// reading them back.
        /// </summary>
        public const string strWapConnID = @"7022E968-5A97-4051-BC1C-C578E2FBA5D9";
        public const string strWapConnIDEX = @"79B360D3-C015-442C-898C-F432CF456BD7";
        public const string strSecureWapConnID = @"F28D1F74-72BE-4394-A4A7-4E296219390C";
        public const string strInternetConnID = @"ADB0B001-10B5-3F39-27C6-9742E785FCD4";
        public const string strDefaultInternetConnID = @"436EF144-B4FB-4863-A041-8F905A62C572";
        public const string strMyWorkConnID = @"18AD9FBD-F716-ACB6-FD8A-1965DB95B814";
        public const string strDefaultWorkConnID = @"A1182988-0D73-439E-87AD-2A5B369F808B";
        /// <summary>
        /// Fixed entry name used by blnOneStepCofnigCMNETToInetnetConn, so each run deletes and
        /// recreates the same entry.
        /// </summary>
        private const string _strNetConnName = "FetionNetConn";
        /// <summary>
        /// Placeholder keys replaced with string.Replace in the templates below, so each key's text
        /// must appear in a template exactly as written here. Replace substitutes every occurrence.
        /// _strSrcIDSarchKey holds "SrcIDSearchKey", which matches the template despite the field's
        /// spelling.
        /// </summary>
        private const string _strConnNameSearchKey="ConnNameSearchKey";
        private const string _strProxyNameSearchKey ="ProxyNameSearchKey";
        private const string _strProxySearchKey ="ProxySearchKey";
        private const string _strProxyTypeSearchKey="ProxyTypeSearchKey";
        private const string _strSrcIDSarchKey="SrcIDSearchKey";
        private const string _strDestIDSearchKey="DestIDSearchKey";
        private const string _strAPNSearchKey="APNSearchKey";

        #region CommConfigration XML Constants
        /// <summary>
        /// Query document: for the entry named by ConnNameSearchKey, parm-query asks for its DestId
        /// and access point name. _blnAnalyzeResultXml parses the reply.
        /// </summary>
        private const string _strGetAPNXML = "<wap-provisioningdoc>"
                                            + @"<characteristic type=""CM_GPRSEntries"">"
                                            + @"<characteristic type=""ConnNameSearchKey"">"
                                            + @"<parm-query name=""DestId"" />"
                                            + @"<characteristic type=""DevSpecificCellular"">"
                                            + @"<parm-query name=""GPRSInfoAccessPointName"" />"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + "</wap-provisioningdoc>";
        /// <summary>
        /// The braces around {DestIDSearchKey} survive replacement, so an ID "X" becomes the DestId
        /// value "{X}".
        /// </summary>
        private const string _strAddNewAPNConnXML = "<wap-provisioningdoc>"
                                            + @"<characteristic type=""CM_GPRSEntries"">"
                                            + @"<characteristic type=""ConnNameSearchKey"">"
                                            + @"<parm name=""DestId"" value=""{DestIDSearchKey}"" />"
                                            + @"<characteristic type=""DevSpecificCellular"">"
                                            + @"<parm name=""GPRSInfoAccessPointName"" value=""APNSearchKey"" />"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + "</wap-provisioningdoc>";
        /// <summary>
        /// nocharacteristic removes the entry of that name under CM_GPRSEntries.
        /// </summary>
        private const string _strDeleteAPNConnXML = "<wap-provisioningdoc>"
                                            + @"<characteristic type=""CM_GPRSEntries"">"
                                            + @"<nocharacteristic type=""ConnNameSearchKey""/>"
                                            + @"</characteristic>"
                                            + "</wap-provisioningdoc>";
		/// <summary>
		/// Maps the braced destination ID to a connection name under CM_Planner
		/// PreferredConnections. Only _GetSetPreferedConnXmlDocument fills this template.
		/// </summary>
		private const string _strSetPrefConnXML = "<wap-provisioningdoc>"
                                            + @"<characteristic type=""CM_Planner"">"
                                            + @"<characteristic type=""PreferredConnections"">"
                                            + @"<parm name=""{DestIDSearchKey}"" value=""ConnNameSearchKey"" />"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + "</wap-provisioningdoc>";
		/// <summary>
		/// Enable is fixed to 1, which is the value blnCheckExitingProxyConfiguration requires when
		/// matching. Type receives the integer value of enmProxyType.
		/// </summary>
		private const string _strAddNewProxyXML = "<wap-provisioningdoc>"
                                            + @"<characteristic type=""CM_ProxyEntries"">"
                                            + @"<characteristic type=""ProxyNameSearchKey"">"
                                            + @"<parm name=""SrcId"" value=""{SrcIDSearchKey}""/>"
                                            + @"<parm name=""DestId"" value=""{DestIDSearchKey}""/>"
                                            + @"<parm name=""Proxy"" value=""ProxySearchKey""/>"
                                            + @"<parm name=""Type"" value=""ProxyTypeSearchKey"" />"
                                            + @"<parm name=""Enable"" value=""1"" />"
                                            + @"</characteristic>"
                                            + @"</characteristic>"
                                            + "</wap-provisioningdoc>";
        #endregion

        #endregion

        #endregion	

        #region Cache Field
        /// <summary>
        /// Filled on first read of hstDestinations and never reset, so a table left empty by a
        /// failed registry read stays empty for the process.
        /// </summary>
        private static Hashtable _hstDestinations = null;
		/// <summary>
		/// Destination last set up by blnOneStepConfigCMWAPToActiveConn. It is never null, because
		/// the setter maps null to empty.
		/// </summary>
		private static string _strCacheDestinationConnID = string.Empty; 
		/// <summary>
		/// Resolved on first use by strActiveDestinationConnID and recomputed only while it is null
		/// or blank.
		/// </summary>
		private static string _strActiveDestinationConnID;
		/// <summary>
		/// Prefix compared case-insensitively with each proxy entry's Proxy value in
		/// _GetActiveWorkDestinationConnID. The first Type 0 entry that matches ends the scan.
		/// </summary>
		private static string _strActiveDestinationProxyIdentity ="new-corp:1118";
		#endregion

		#region Enum
		/// <summary>
		/// Written as integers into the proxy Type parameter, so Http yields "1" and Wap yields
		/// "2". blnCheckExitingProxyConfiguration casts the stored Type back to this enum.
		/// </summary>
		public enum enmProxyType
		{
			Http = 1,
			Wap = 2,
			Socket4 = 4,
			Socket5 = 8
		}
		#endregion
        
        #region CacheProperty

        /// <summary>
        /// Keys are destination IDs without braces, in upper case; values are the destination
        /// registry subkey names. _GetDestinations builds the table on first access.
        /// </summary>
        public static Hashtable hstDestinations
		{
			get
			{
				if(null == _hstDestinations)
					_hstDestinations = _GetDestinations();
				return _hstDestinations;
			}
		}

		public static string strCacheDestinationConnID
		{
			get {return _strCacheDestinationConnID; }
			// Trims input and stores empty for null, so readers never see null.
			set { _strCacheDestinationConnID = ((null == value)?string.Empty:value.Trim());}
		}

		public static string strActiveDestinationConnID
		{
			get 
			{
				// Once a non-blank ID is cached, later registry changes are not picked up.
				if(null == _strActiveDestinationConnID ||_strActiveDestinationConnID.Trim().Length < 1)
					_strActiveDestinationConnID = _GetActiveWorkDestinationConnID();
				return _strActiveDestinationConnID;
			}
		}
		#endregion

		#region Function Get GPRSConn
		
		/// <summary>
		/// Selects by ToolsUtility.m_sGPRSConnType. "0", null or any unknown value gives
		/// strWapConnID, "1" gives ToolsUtility.m_sGPRSConnGuid, and "2" gives
		/// strActiveDestinationConnID, which may trigger the registry scan.
		/// </summary>
		public static string GetGPRSConn()
		{
			if(ToolsUtility.m_sGPRSConnType == "0")
				return GPRSConfig.strWapConnID;
			else if(ToolsUtility.m_sGPRSConnType == "1")
				return ToolsUtility.m_sGPRSConnGuid;
			else if(ToolsUtility.m_sGPRSConnType == "2")
				return GPRSConfig.strActiveDestinationConnID;
			else
				return GPRSConfig.strWapConnID;
		}
		#endregion

		#region Func String GetProxyName
		private static string _strGetHttpProxyName(string p_strDestinationConnID)
		{
			// Produces names like "HTTP-{ID}". The ID is inserted as passed, without trimming, and
			// the WAP variant below differs only in its prefix.
			return @"HTTP-{" + p_strDestinationConnID + "}";
		}

		private static string _strGetWapProxyName(string p_strDestinationConnID)
		{
			return @"WAP-{" + p_strDestinationConnID + "}";
		}

		private static string _strMyWrkToNetHttpProxyName
		{
			// Equals _strGetHttpProxyName(strMyWorkConnID), written out as a literal.
			get{return @"HTTP-{18AD9FBD-F716-ACB6-FD8A-1965DB95B814}";}
		}

		#endregion

		#region Func String _strGetWapConnName
		private static string _strGetWapConnName(string p_strDestinationConnID)
		{
			// Uses the first four characters of the ID, so "ABCD1234-..." gives a name ending in
			// "ABCD". IDs that share their first four characters map to the same name, and IDs
			// shorter than four characters throw ArgumentOutOfRangeException.
			return ("FetionWapConn" + p_strDestinationConnID.Substring(0, 4));
		}
		#endregion

		/// <summary>
		/// Private constructor, because every member is static.
		/// </summary>
		private GPRSConfig()
        {
        }
        #region Function About CMWAP

		#region Func Bool blnOneStepConfigCMWAPToActiveConn
		/// <summary>
		/// One step to config CMWAP to active connection
		/// </summary>

		public static bool blnOneStepConfigCMWAPToActiveConn(out string p_strErrorMessage)
		{
			#region Var Define

			p_strErrorMessage="";
			string			strAPNConnName;
			string			strDestinationConnID;
			
			#endregion

			#region If blnCheckExistingAPNConnConfiguration Is False Then Configration It
			
			// Reuses an enabled GPRS entry with this APN whose DestId is a known destination. That
			// entry supplies both the destination ID and the entry name used below.
			if (!blnCheckExistingAPNConnConfiguration(strWapApn,out strDestinationConnID,out strAPNConnName,out p_strErrorMessage))
			{
				// If no such entry exists, creates one for the active destination. Reading
				// strActiveDestinationConnID may run the proxy-registry scan here.
				strDestinationConnID = strActiveDestinationConnID;
				strAPNConnName = _strGetWapConnName(strDestinationConnID);
				if(!blnAddNewAPNConnConfiguration(strAPNConnName,strWapApn,strDestinationConnID,out p_strErrorMessage))
					return false;
			}
			// Recorded as soon as an entry exists and before the later steps, so it stays set even
			// if the preferred-connection or proxy steps fail.
			strCacheDestinationConnID = strDestinationConnID;
			#endregion

			#region Set Prefered GPRS Connection
			// Must follow entry creation: blnSetPreferedConn skips the entry with this name and
			// disables the other entries pointing to the same destination.
			if(!blnSetPreferedConn(strDestinationConnID,strAPNConnName,out p_strErrorMessage))
				return false;
			#endregion

			#region Config Proxy For CMWAP
			// Adds two proxy entries from this destination: HTTP traffic toward
			// strDefaultInternetConnID through the HTTP proxy, then WAP traffic toward
			// strWapConnID through the WAP proxy. A failure in the first call stops before the
			// second.
			if(!blnAddNewProxyConfiguration(_strGetHttpProxyName(strDestinationConnID),strDestinationConnID,strDefaultInternetConnID,enmProxyType.Http,strCMWAPHttpProxy,out p_strErrorMessage))
				return false;
			if(!blnAddNewProxyConfiguration(_strGetWapProxyName(strDestinationConnID),strDestinationConnID,strWapConnID,enmProxyType.Wap,strCMWAPWapProxy,out p_strErrorMessage))
				return false;
			#endregion
			return true;
		}

		#endregion

        #region Func Bool blnOneStepConfigCMWAPToMyWorkConn

		public static bool blnOneStepConfigCMWAPToMyWorkConn(out string p_strErrorMessage)
		{
			p_strErrorMessage = "";
			string			strAPNConnName;

			#region Config APNConn For CMWAP To MyWork


			// The name is derived from strMyWorkConnID, so reruns target the same entry. Any error
			// message from the delete below is overwritten by the add call's out parameter.
			strAPNConnName = _strGetWapConnName(GPRSConfig.strMyWorkConnID);
			//Firstly ,try to delete a existing apnconn whose name is the same with 'strAPNConnName'

			blnDeleteAPNConnConfiguration(strAPNConnName,out p_strErrorMessage); //No matter whether the operation is succeed or not ,we need add new Apnconn for CMWAP
			
			//Then we add a apn for the destination GPRSConfig.strMyWorkConnID
			if(!blnAddNewAPNConnConfiguration(strAPNConnName,strWapApn,GPRSConfig.strMyWorkConnID,out p_strErrorMessage))
				return false;
			#endregion

			#region Set Prefered GPRS Connection
			// Disables other entries for the MyWork destination, keeping the one just added.
			if(!blnSetPreferedConn(GPRSConfig.strMyWorkConnID,strAPNConnName,out p_strErrorMessage))
				return false;
			#endregion

			#region Config Proxy For CMWAP To MyWork (Http Profile Only)

			// Only an HTTP proxy is added here, from strMyWorkConnID toward
			// strDefaultInternetConnID. No WAP proxy entry is created for this destination.
			if(!blnAddNewProxyConfiguration(_strMyWrkToNetHttpProxyName,GPRSConfig.strMyWorkConnID, strDefaultInternetConnID,enmProxyType.Http,strCMWAPHttpProxy,out p_strErrorMessage))
				return false;


			#endregion
			return true;
		}

		#endregion

		#endregion

		#region Function About CMNET

		#region Func Bool blnOneStepCofnigCMNETToInetnetConn
		/// <summary>
		/// One Step Config SELMELIN CMNET To Fetion Well-Known NetInternet Connection
		/// </summary>
		public static bool blnOneStepCofnigCMNETToInetnetConn(out string p_strErrorMessage)
		{
			// Recreates the fixed-name entry with strNetApn for strInternetConnID. Unlike the WAP
			// methods, it sets no preferred connection and adds no proxy.
			p_strErrorMessage =  "";
			string  p_strAPNConnName;

			#region Config APNConn For Fetion Net Inter Connection
			//Firstly ,try to delete a existing apnconn whose name is the same with 'p_strAPNConnName'
			p_strAPNConnName = _strNetConnName;
			blnDeleteAPNConnConfiguration(p_strAPNConnName,out p_strErrorMessage); //No matter whether the operation is succeed or not ,we need add new Apnconn for CMNET

			//Then we add a apn for the destination strInternetConnID
			if(!blnAddNewAPNConnConfiguration(p_strAPNConnName,strNetApn,strInternetConnID,out p_strErrorMessage))
				return false;

			#endregion
		
			return true;
		}
		#endregion

		#endregion

		#region Func bool blnCheckExistingAPNConnConfiguration(string p_strAPN, out string p_strDestID,out string p_strName, out string p_strErrorMessage)
		/// <summary>
		/// Checks the filtered GPRS entry names in registry order and stops at the first whose
		/// queried APN matches (case-insensitive) and whose DestId is a key of hstDestinations. It
		/// returns that DestId and name. On false, p_strName is empty, but p_strDestID may still
		/// hold the DestId parsed from the last entry tried. A registry read failure gives false
		/// with an empty message.
		/// </summary>
		public static bool blnCheckExistingAPNConnConfiguration(string p_strAPN, out string p_strDestID,out string p_strName, out string p_strErrorMessage)
		{
			p_strDestID =string.Empty;
			p_strName = string.Empty;
			p_strErrorMessage = string.Empty;
			bool blnRet = false;
			if(null == p_strAPN || p_strAPN.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strAPN, public static bool blnCheckExistingAPNConnConfiguration(string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			string[] arrNames = _GetExistingAPNConnConfigurationNameArr();
			if(null != arrNames && arrNames.Length > 0)
				for(int i =0;i < arrNames.Length ;i++)
				{
					blnRet = _blnCheckExistingAPNConnConfiguration(arrNames[i].Trim(),p_strAPN.Trim(),out p_strDestID);
					if(blnRet)
					{
						p_strName = arrNames[i].Trim();
						break;
					}
				}
			return blnRet;
		}
		#endregion

		#region Func bool blnCheckExistingAPNConnConfiguration(string p_strAPN, string p_strDestID, out string p_strName, out string p_strErrorMessage)
		/// <summary>
		/// Same scan, but an entry matches only when both its APN and its DestId equal the given
		/// values, compared trimmed and case-insensitively. p_strDestID must be given without
		/// braces, because the parsed value has its braces stripped.
		/// </summary>
		public static bool blnCheckExistingAPNConnConfiguration(string p_strAPN, string p_strDestID, out string p_strName, out string p_strErrorMessage)
		{
			p_strName = string.Empty;
			p_strErrorMessage = string.Empty;
			bool blnRet = false;
			if(null == p_strAPN || p_strAPN.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strAPN, public static bool blnCheckExistingAPNConnConfiguration(string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			if(null == p_strDestID || p_strDestID.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strDestID, public static bool blnCheckExistingAPNConnConfiguration(string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			string[] arrNames = _GetExistingAPNConnConfigurationNameArr();
			if(null != arrNames && arrNames.Length > 0)
				for(int i =0;i < arrNames.Length ;i++)
				{
					blnRet = _blnCheckExistingAPNConnConfiguration(arrNames[i].Trim(),p_strAPN.Trim(),p_strDestID.Trim());
					if(blnRet)
					{
						p_strName = arrNames[i].Trim();
						break;
					}
				}
			return blnRet;
		}
		#endregion

		#region Func bool blnDeleteAPNConnConfiguration(string p_strName, out string p_strErrorMessage)
		/// <summary>
		/// True means ProcessConfigXml returned without an exception for the trimmed name.
		/// </summary>
		public static bool blnDeleteAPNConnConfiguration(string p_strName, out string p_strErrorMessage)
		{
			p_strErrorMessage = string.Empty;
			bool blnRet = false;
			if(null == p_strName || p_strName.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strName, public static bool blnDeleteAPNConnConfiguration(string p_strName, out string p_strErrorMessage)";
				return blnRet;
			}
			try
			{
				ConfigurationManager.ProcessConfigXml(_GetDeleteAPNConnConfigurationXmlDocument(p_strName.Trim()),ConfigXmlFlags.Process);
				blnRet = true;
			}
			catch(Exception ex)
			{
				blnRet = false;
				p_strErrorMessage = ex.Message;
			}
			return blnRet;
		}
		#endregion

		#region Func  bool blnAddNewAPNConnConfiguration(string p_strName,string p_strAPN,string p_strDestID,out string p_strErrorMessage)

		/// <summary>
		/// All three inputs must be non-blank. Values are trimmed while the template is filled, and
		/// any exception from ProcessConfigXml is returned as its message.
		/// </summary>
		public static bool blnAddNewAPNConnConfiguration(string p_strName,string p_strAPN,string p_strDestID,out string p_strErrorMessage)
		{
			p_strErrorMessage = string.Empty;
			bool blnRet = false;
			if(null == p_strName || p_strName.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strName, public static bool blnAddNewAPNConnConfiguration(string p_strName, string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			if(null == p_strAPN || p_strAPN.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strAPN, public static bool blnAddNewAPNConnConfiguration(string p_strName, string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			if(null == p_strDestID || p_strDestID.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid p_strDestID, public static bool blnAddNewAPNConnConfiguration(string p_strName, string p_strAPN, string p_strDestID, out string p_strErrorMessage)";
				return blnRet;
			}
			try
			{
				ConfigurationManager.ProcessConfigXml(_GetAddNewAPNConnConfigurationXmlDocument(p_strName,p_strAPN,p_strDestID),ConfigXmlFlags.Process);
				blnRet = true;
			}
			catch(Exception ex)
			{
				blnRet = false;
				p_strErrorMessage = ex.Message;
			}
			return blnRet;
		}

		#endregion

		#region Func bool blnSetPreferedConn(string p_strDestID,string p_strAPNConnName,out string p_strErrorMessage)
		/// <summary>
		/// Walks the GPRS connection keys and sets Enabled to 0 on every entry whose DestId equals
		/// "{p_strDestID}" case-insensitively, except the entry named p_strAPNConnName, which is
		/// left unchanged. This path writes the registry directly rather than using the
		/// preferred-connection XML.
		/// </summary>
		public static bool blnSetPreferedConn(string p_strDestID,string p_strAPNConnName,out string p_strErrorMessage)
		{
			p_strErrorMessage = string.Empty;
			bool blnRet = false;
			string[] strSubKeys = null;
			RegistryKey  cmRoot = null;
			RegistryKey  cmKey = null;
            try
            {
                // Major version 5 reads connection manager keys under Comm\ConnMgr, and any other
                // version reads them under SOFTWARE\Microsoft\ConnMgr. The other registry readers
                // in this class use the same switch.
                switch (Environment.OSVersion.Version.Major)
                {
                    case 5:

                        cmRoot = Registry.LocalMachine.OpenSubKey(@"Comm\ConnMgr\Providers\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\Connections");
                        break;

                    default:
                        cmRoot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConnMgr\Providers\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\Connections");
                        break;
                }

                // If the Connections key is missing, cmRoot is null, so this call throws and the
                // method returns false with the exception message.
                strSubKeys = cmRoot.GetSubKeyNames();
                for (int i=0; null != strSubKeys && i < strSubKeys.Length;i++)
                {

                    // The name comparison is trimmed but case-sensitive.
                    if (strSubKeys[i].Trim() == p_strAPNConnName.Trim())
                        continue;
                    cmKey = cmRoot.OpenSubKey(strSubKeys[i], true );
                    // An entry without a DestId value reads as "" and is never disabled.
                    if(((String)cmKey.GetValue("DestId","")).ToUpper() == "{" + p_strDestID.Trim().ToUpper() + "}")
                        cmKey.SetValue("Enabled", 0, RegistryValueKind.DWord);

                    if (null != cmKey)
                        cmKey.Close();
                }
                blnRet = true;

            }
            catch (Exception ex)
            {
                p_strErrorMessage = ex.Message;
                blnRet = false;

            }
			
			finally
			{
				if(null!= cmKey )
					cmKey.Close();
				if(null!= cmRoot )
					cmRoot.Close();
			}
			return blnRet;
		}
		#endregion		
		
		#region Func string _GetActiveWorkDestinationConnID()
		/// <summary>
		/// Scans the proxy entries under the second provider key and skips any entry whose Type is
		/// not 0. When an entry's DestId contains strDefaultWorkConnID, its SrcId without the first
		/// and last characters becomes the result, and later matches overwrite earlier ones. Any
		/// exception, such as a missing Type value, discards what was found and returns
		/// strMyWorkConnID.
		/// </summary>
		private static string _GetActiveWorkDestinationConnID()
		{
            string strDefaultActiveDestinationConnID = GPRSConfig.strMyWorkConnID;
			RegistryKey  providerKey = null;
			RegistryKey  proxyKey = null;

			string[]  keys = null;

			int type = 0;
			string destId = "";
			string srcId = "";
			string proxy = "";

			try 
            {

                ToolsUtility.LogWriter("Environment.OSVersion.Version.Major", System.Environment.OSVersion.Version.Major.ToString());
                switch (Environment.OSVersion.Version.Major)
                {
                    case 5:

                        providerKey = Registry.LocalMachine.OpenSubKey(@"Comm\ConnMgr\Providers\{EF097F4C-DC4B-4c98-8FF6-AEF805DC0E8E}");
                        break;

                    default:
                        providerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConnMgr\Providers\{EF097F4C-DC4B-4c98-8FF6-AEF805DC0E8E}");
                        break;
                }

                keys = providerKey.GetSubKeyNames();

                for (int i = 0; i < keys.Length; i++)
                {
                    proxyKey = providerKey.OpenSubKey(keys[i]);
                    type = (int)proxyKey.GetValue("Type");
                    destId = (string)proxyKey.GetValue("DestId");
                    srcId = (string)proxyKey.GetValue("SrcId");
                    proxy = (string)proxyKey.GetValue("Proxy");
                    proxyKey.Close();

                    if (type != 0)
                    {
                        continue;
                    }
                    // Example: SrcId "{ABCD}" gives "ABCD". The Substring length comes from the
                    // untrimmed SrcId.
                    if (destId.Trim().ToUpper().IndexOf(strDefaultWorkConnID.ToUpper()) >= 0)
                        strDefaultActiveDestinationConnID = srcId.Trim().Substring(1, srcId.Length - 2);


                    // The stop test runs after the DestId test, so the entry that ends the scan
                    // can itself supply the result.
                    if (proxy.Trim().ToUpper().StartsWith(_strActiveDestinationProxyIdentity.ToUpper()))
                    {
                        break;
                    }
                }
			
			
			} 
			catch 
			{
				strDefaultActiveDestinationConnID = GPRSConfig.strMyWorkConnID;
			}
			finally
			{
				if(null != proxyKey)
				{
					proxyKey.Close();
					proxyKey = null;
				}

				if(null != providerKey)
				{
					providerKey.Close();
					providerKey = null;
				}
			}

			return strDefaultActiveDestinationConnID;


		}
		#endregion
		
		#region Func string _GetAddNewAPNConnConfigurationXmlDocument(string p_strName, string p_strAPN, string p_strDestID)
		/// <summary>
		/// Fills the name, destination and APN in that order. Each Replace acts on every occurrence
		/// of its key.
		/// </summary>
		private static string _GetAddNewAPNConnConfigurationXmlDocument(string p_strName, string p_strAPN, string p_strDestID)
		{
			string strRet = _strAddNewAPNConnXML.Replace(_strConnNameSearchKey,p_strName.Trim());
			strRet = strRet.Replace(_strDestIDSearchKey,p_strDestID.Trim());
			strRet = strRet.Replace(_strAPNSearchKey,p_strAPN.Trim());
			return strRet;
		}
		#endregion

		#region Func string _GetDeleteAPNConnConfigurationXmlDocument(string p_strName)
		private static string _GetDeleteAPNConnConfigurationXmlDocument(string p_strName)
		{
			// Inserts the trimmed name into the nocharacteristic element.
			string strRet =  _strDeleteAPNConnXML.Replace(_strConnNameSearchKey,p_strName.Trim());
			return strRet ;
		}
		#endregion

		#region Func string _GetExistingAPNConnConfigurationXmlDocument(string p_strName)
		private static string _GetExistingAPNConnConfigurationXmlDocument(string p_strName)
		{
			// Inserts the trimmed name into the query template.
			string strRet =  _strGetAPNXML.Replace(_strConnNameSearchKey,p_strName.Trim());
			return strRet ;
		}
		#endregion
		
		#region Func string _GetPlatformModel()
		/// <summary>
		/// Returns the default value of the User Agent settings key, or "" when the key or value is
		/// missing or the read throws.
		/// </summary>
		private static string _GetPlatformModel()
		{
			string strRet="";
			RegistryKey cmKey=null;
			try
			{
                cmKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\User Agent", false);
				strRet = cmKey.GetValue("") as string;
				if(null == strRet)
					strRet = "";
			}
			catch
			{
				strRet = "";
			}
			finally
			{
				if(null != cmKey)
					cmKey.Close();
			}
			return strRet;
		}
		#endregion	

		#region Func string _GetSetPreferedConnXmlDocument(string p_strDestID,string p_strAPNConnName)
		private static string _GetSetPreferedConnXmlDocument(string p_strDestID,string p_strAPNConnName)
		{
			// On OS major version 4, when the User Agent starts with one specific model prefix,
			// the name is wrapped before the template is filled, so "Net" becomes "GPRS (Net)".
			if (Environment.OSVersion.Version.Major == 4 && _GetPlatformModel().Trim().ToUpper().StartsWith("Dopod565".ToUpper()))
				p_strAPNConnName = string.Format("GPRS ({0})",p_strAPNConnName.Trim());

			string strRet = _strSetPrefConnXML.Replace(_strConnNameSearchKey,p_strAPNConnName.Trim());
			strRet = strRet.Replace(_strDestIDSearchKey,p_strDestID.Trim());
			return strRet ;
		}
		#endregion

		#region Func Hashtable _GetDestinations()
		/// <summary>
		/// Create A Hashtable
		/// Key : DestinationConnectionID - A Guid
		/// Value : DestinationName - Global unique in destinations
		/// </summary>
		private static Hashtable _GetDestinations()
		{
			// Reads each destination subkey's DestId, drops its first and last characters and
			// upper-cases it, so "{abcd-1}" becomes the key "ABCD-1" mapped to the subkey name.
			// Any failure clears the table, so callers get either every destination or none.
			Hashtable hstDestinations = new Hashtable();
			string[] strDestinationNames = null;
			string strDestID = null;
			RegistryKey cmKey = null;
			RegistryKey destKey = null;
			try
			{
				switch((int)Environment.OSVersion.Version.Major)
				{
					case 5:
						cmKey = Registry.LocalMachine.OpenSubKey(@"Comm\ConnMgr\Destinations");
						break;

					default:
						cmKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConnMgr\Destinations");
						break;
				}
				
				strDestinationNames = cmKey.GetSubKeyNames();

				for(int i=0;null != strDestinationNames && i<strDestinationNames .Length;i++)
				{
					destKey = cmKey.OpenSubKey(strDestinationNames [i]);
					strDestID = ((string)destKey.GetValue("DestId")).Trim();

					hstDestinations[strDestID.Trim().Substring(1, strDestID.Length - 2).ToUpper()]=strDestinationNames [i];
				}
			}
			catch
			{
				hstDestinations.Clear();
			}
			finally
			{
				if(null!= destKey)
					destKey.Close();
				if(null!= cmKey)
					cmKey.Close();

			}
			return hstDestinations;
		}

		#endregion

		#region  Func (string[] _GetExistingAPNConnConfigurationNameArr)
		private static string[] _GetExistingAPNConnConfigurationNameArr()
		{
			string[] strRetNames = null;
			string[] strNames = null;
			ArrayList arlNames = null;
			RegistryKey cmKey = null;
			RegistryKey nameSubKey = null;
			try
			{
				switch((int)Environment.OSVersion.Version.Major)
				{
					case 5:
						cmKey = Registry.LocalMachine.OpenSubKey(@"Comm\ConnMgr\Providers\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\Connections");
						break;

					default:
						cmKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConnMgr\Providers\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\Connections");
						break;
				}
				
			
			
				// Receives the names of entries that pass the filter below.
				arlNames = new ArrayList();

				strNames = cmKey.GetSubKeyNames();
			
			
				//Add All Valid GPRS Connections To ArrayList (Condition:[1]DWORD ("EntryType") Value=2  [2] DWORD("Enabled") Value = 1  [3]DWORD("RequirePw") Value = 0)
				for(int i=0;null != strNames && i<strNames.Length;i++)
				{
					nameSubKey = cmKey.OpenSubKey(strNames[i]);
					// If any of these three values is missing, the cast throws, so one malformed
					// entry makes the whole method return null.
					if((int)nameSubKey.GetValue("EntryType") == 2 && (int)nameSubKey.GetValue("Enabled") == 1 && (int)nameSubKey.GetValue("RequirePw") == 0)
						arlNames.Add(strNames[i]);
					if(null != nameSubKey)
						nameSubKey.Close();
				}
				strRetNames = (string[])arlNames.ToArray(typeof(string));
			}
			catch
			{
				// Null rather than an empty array signals a registry read failure. Callers treat
				// it as no entries found.
				strRetNames = null;
			}
			finally
			{
				if(null != nameSubKey)
					nameSubKey.Close();
				if(null != cmKey)
					cmKey.Close();
			}
			return strRetNames;
		}
		#endregion

		#region Func bool blnCheckExitingProxyConfiguration(string p_strSrcID, string p_strDestID, enmProxyType p_enmProxyType, string p_strProxy, out string p_strErrorMessage)
		/// <summary>
		/// Returns true for the first proxy entry that is enabled and whose type, braced DestId,
		/// braced SrcId and proxy string all match, compared trimmed and case-insensitively.
		/// Comparison stops at the first failing condition. A missing value read from an examined
		/// entry ends the scan with false and the exception message.
		/// </summary>
		public static bool blnCheckExitingProxyConfiguration(string p_strSrcID, string p_strDestID, enmProxyType p_enmProxyType, string p_strProxy, out string p_strErrorMessage)
		{
			p_strErrorMessage = "";
			bool blnRet = false;

			if(null == p_strSrcID || null == p_strDestID || null == p_strProxy || p_strSrcID.Trim().Length < 1 || p_strDestID.Trim().Length < 1 || p_strProxy.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid Arguements";
				return blnRet ;
			}

			string[] strNames = null;

			RegistryKey cmKey = null;
			RegistryKey proxyKey = null;

			try
			{
				switch((int)Environment.OSVersion.Version.Major)
				{
					case 5:
						cmKey = Registry.LocalMachine.OpenSubKey(@"Comm\ConnMgr\Providers\{EF097F4C-DC4B-4c98-8FF6-AEF805DC0E8E}");
						break;

					default:
						cmKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ConnMgr\Providers\{EF097F4C-DC4B-4c98-8FF6-AEF805DC0E8E}");
						break;
				}

			
				strNames = cmKey.GetSubKeyNames();
			
				for(int i=0; null != strNames && i <strNames.Length ;i++)
				{
					proxyKey = cmKey.OpenSubKey(strNames[i].Trim(),false);
					if(null == proxyKey)
						continue;
					if((int)proxyKey.GetValue("Enable") == 1 && (enmProxyType)proxyKey.GetValue("Type") == p_enmProxyType && ((string)proxyKey.GetValue("DestId")).Trim().ToUpper().CompareTo(("{" + p_strDestID.Trim() +"}").ToUpper())==0 && ((string)proxyKey.GetValue("SrcId")).Trim().ToUpper().CompareTo(("{" + p_strSrcID.Trim() +"}").ToUpper())==0 && ((string)proxyKey.GetValue("Proxy")).Trim().ToUpper().CompareTo(p_strProxy.Trim().ToUpper()) == 0 )
					{
						blnRet = true;
						break;
					}
				
				}


			}
			catch(Exception ex)
			{
				p_strErrorMessage = ex.Message;
				blnRet = false;
			}
			finally
			{
				if(null != proxyKey)
					proxyKey.Close();
				if(null != cmKey)
					cmKey.Close();
			}
			return blnRet;
		}
		#endregion

		#region Func bool blnAddNewProxyConfiguration(string p_strProxyName, string p_strSrcID, string p_strDestID, enmProxyType p_enmProxyType, string p_strProxy, out string p_strErrorMessage)
		/// <summary>
		/// Requires all four strings to be non-blank, fills _strAddNewProxyXML and submits it. For
		/// example, Http with proxy text "p" writes Type "1" and Proxy "p", with both IDs wrapped
		/// in braces by the template.
		/// </summary>
		public static bool blnAddNewProxyConfiguration(string p_strProxyName, string p_strSrcID, string p_strDestID, enmProxyType p_enmProxyType, string p_strProxy, out string p_strErrorMessage)
		{
			p_strErrorMessage = "";
			bool blnRet = false;

			if(null == p_strProxyName || null == p_strSrcID || null == p_strDestID || null == p_strProxy || p_strProxyName.Trim().Length < 1 || p_strSrcID.Trim().Length < 1 || p_strDestID.Trim().Length < 1 || p_strProxy.Trim().Length < 1)
			{
				p_strErrorMessage = "Invalid Arguements";
				return blnRet ;
			}

			string strConfigXML = _strAddNewProxyXML.Replace(_strProxyNameSearchKey,p_strProxyName.Trim());
			strConfigXML = strConfigXML.Replace(_strSrcIDSarchKey,p_strSrcID.Trim());
			strConfigXML = strConfigXML.Replace(_strDestIDSearchKey,p_strDestID.Trim());
			strConfigXML = strConfigXML.Replace(_strProxyTypeSearchKey,((int)p_enmProxyType).ToString());
			strConfigXML = strConfigXML.Replace(_strProxySearchKey,p_strProxy.Trim());
			
			try
			{
				ConfigurationManager.ProcessConfigXml(strConfigXML,ConfigXmlFlags.Process);
				blnRet = true;
			}
			catch(Exception ex)
			{
				blnRet = false;
				p_strErrorMessage = ex.Message;
			}
			return blnRet;

		}
		#endregion

		#region Func bool _blnCheckExistingAPNConnConfiguration(string p_strName, string p_strAPN, string p_strDestID)
		/// <summary>
		/// Queries one entry by name. It matches only when both the parsed APN and the parsed
		/// DestId equal the given values, and any exception yields false.
		/// </summary>
		private static bool _blnCheckExistingAPNConnConfiguration(string p_strName, string p_strAPN, string p_strDestID)
		{
			bool blnRetv = false;
			try
			{
				string strDestID;
				string strAPN;
				string strGetAPNXML = _GetExistingAPNConnConfigurationXmlDocument(p_strName.Trim());
				string strResultOfProcessGetAPNXML = ConfigurationManager.ProcessConfigXml(strGetAPNXML,ConfigXmlFlags.Process);
			
				if(_blnAnalyzeResultXml(strResultOfProcessGetAPNXML,out strAPN,out strDestID) && strDestID.ToUpper() == p_strDestID.Trim().ToUpper() && strAPN.ToUpper() == p_strAPN.Trim().ToUpper())
					blnRetv = true;			
			}
			catch(Exception)
			{
				blnRetv = false;
			}
			return blnRetv;
		}
		#endregion

		#region Func bool _blnCheckExistingAPNConnConfiguration (string p_strName, string p_strAPN, out string p_strDestID)
		/// <summary>
		/// Queries one entry by name. It matches when the APN equals p_strAPN and the parsed DestId
		/// is a key in hstDestinations. p_strDestID is reset to empty only on exception, so after a
		/// plain mismatch it keeps the parsed value.
		/// </summary>
		private static bool _blnCheckExistingAPNConnConfiguration(string p_strName, string p_strAPN, out string p_strDestID)
		{
			bool blnRetv = false;
			p_strDestID = string.Empty;
			try
			{
				string strAPN;
				string strGetAPNXML = _GetExistingAPNConnConfigurationXmlDocument(p_strName.Trim());
				string strResultOfProcessGetAPNXML = ConfigurationManager.ProcessConfigXml(strGetAPNXML,ConfigXmlFlags.Process);
			
				if(_blnAnalyzeResultXml(strResultOfProcessGetAPNXML,out strAPN,out p_strDestID) && strAPN.ToUpper() == p_strAPN.Trim().ToUpper() && hstDestinations[p_strDestID] != null)
					blnRetv = true;			
			}
			catch(Exception)
			{
				p_strDestID = string.Empty;
				blnRetv = false;
			}
			return blnRetv;
		}
		#endregion

		#region Func _blnAnalyzeResultXml(string p_strResultXml, out string p_strResultApn, out string p_strResultDestID)
		/// <summary>
		/// Reads parm elements named DestId and GPRSInfoAccessPointName, case-insensitively. DestId
		/// drops its first and last characters, so "{1234}" becomes "1234". Returns true as soon as
		/// both are set. A blank reply, malformed XML, or a parm missing its name or value
		/// attribute returns false with both outputs null.
		/// </summary>
		private static bool _blnAnalyzeResultXml(string p_strResultXml, out string p_strResultApn, out string p_strResultDestID)
		{
			bool blnRet = false;

			p_strResultApn=null;
			p_strResultDestID=null;
		
			if(null == p_strResultXml || p_strResultXml.Trim().Length < 1)
				return blnRet ;

			MemoryStream ms = null;
			XmlTextReader reader = null;

			try
			{
				ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(p_strResultXml));
				reader = new XmlTextReader(ms);
				reader.WhitespaceHandling = WhitespaceHandling.None;

				reader.MoveToContent();
				// A do-while loop, so the content node reached by MoveToContent is examined before
				// the first Read advances past it.
				do
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element:
						{
							if(reader.Name.Trim().ToUpper() != "PARM")
								break ;
							switch(reader.GetAttribute("name").Trim().ToUpper())
							{
								case "DESTID":
									p_strResultDestID = reader.GetAttribute("value").Trim();
									p_strResultDestID = p_strResultDestID.Substring(1,p_strResultDestID.Length -2);
									break;
								case "GPRSINFOACCESSPOINTNAME":
									p_strResultApn = reader.GetAttribute("value").Trim();
									break;
								default:
									break;
								
							}
							break;
						}
						default:
							break;
					}
					if(null != p_strResultApn && null != p_strResultDestID)
					{
						blnRet = true;
						break;
					}

				}while(reader.Read());			

			}
			catch
			{
				
				p_strResultApn=null;
				p_strResultDestID=null;
				blnRet = false;
			}
			finally
			{
				if(null != reader)
					reader.Close();
				if(null != ms)
					ms.Close();
			}
			return blnRet;
		}
		#endregion
	}
}
