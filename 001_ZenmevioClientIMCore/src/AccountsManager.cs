/*
 * Keeps the signed-in user's own account state in step with the server. Public methods build MCP
 * request bodies, send them through SipcApp under a fresh call ID and return that ID. Replies and
 * notifications arrive later in Handler, which merges them into the shared UserInfoConfig,
 * presence, subscription flags and score, then raises AccountsChanged with the same call ID so
 * callers can match a reply to its request. Most of this state is static, so every instance and
 * other classes read and write the same values.
 */
using System;
using System.Threading;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;

namespace Zenmevio.Client.IMCore
{
	/// <summary>
	/// Summary description for Accounts manager.
	/// </summary>
	public class AccountsManager : ManagerBase
	{
		public static SMSStatusType _SMSStatus=SMSStatusType.None;
		/// <summary>
		/// Replaced by On_NTF_PersonalScore on each score notification; null until one arrives.
		/// </summary>
		public static Score _Score=null;
		/// <summary>
		/// Holds the last parsed subscribe or unsubscribe notification and is overwritten by each
		/// one, even when parsing yields null.
		/// </summary>
		public static SubscribeStatus _SubscribeStatus = null;
		
		/// <summary>
		/// Handler sets these true when personal info lists the matching service but never clears
		/// them there; Set_SubscribeStatus sets them either way on a 200 subscription result.
		/// </summary>
		public static bool  FriendMatching =false;
		public static bool AddressBook =false;
		
		/// <summary>
		/// Set back to true on each 200 subscription result for the matching service; nothing in
		/// this class sets them false.
		/// </summary>
		public static bool FriendMatchingMenuShow=true;
		public static bool AddressBookMenuShow=true;
		
		/// <summary>
		/// Taken from ToolsUtility when the type initializes; Handler merges server replies into
		/// this object.
		/// </summary>
		public static UserInfoConfig _MyUserInfoConfig = ToolsUtility._MyUserInfoConfig;
		public static FastInputMessage _fastInputMessage = new FastInputMessage();

		/// <summary>
		/// Backing delegate for AccountsChanged; add and remove lock the instance, while Handler
		/// reads it without the lock.
		/// </summary>
		private IMAccountsEventHandler d;
		public event IMAccountsEventHandler AccountsChanged
		{
			add
			{
				lock(this)
				{
					d+=value;
				}
			}
			remove
			{
				lock(this)
				{   
					d-=value;
				}
			}
		}

		/// <summary>
		/// Cleared when the server sends an unregister notification.
		/// </summary>
		private bool _bUnRegSwitcher=true;
		private HttpManager _httpManager;
		private Thread _trdUnreg;
		private long _unRegID;

		/// <summary>
		/// CallID starts at 0; each request method draws its own ID from Common.GetCallID instead.
		/// </summary>
		internal AccountsManager (SipcApp app,HttpManager httpManager)
		{
			_app=app;
			CallID=0;
			
			Type = ManagerType.AccountsManager;

			_httpManager = httpManager;
		}

		/// <summary>
		/// Turns one network event into IMAccountsEventArgs. With no subscribers it returns at
		/// once, so none of the state updates below run. Only statuses 200 to 299 update state; any
		/// other status only sets tag to the event name with the status appended, for example
		/// SVC_RSP_SetPresence and 404 give SVC_RSP_SetPresence404.
		/// </summary>
		internal override void Handler(McpNetEventArgs args)
		{
			if(d==null)
				return;
			IMAccountsEventArgs e = new IMAccountsEventArgs();
			e.CallID=args.CallID;
			e.eventType=args.eventType;
			e.status=args.status;
			UserInfoConfig userConfig=new UserInfoConfig();
			if ((e.status >= 200)&&(e.status < 300)) 
			{
				switch(e.eventType)
				{
					case Event.NTF_PersonalInfo:
					case Event.SVC_RSP_GetPersonalInfo:
						// Both events carry the same data, but the reply is parsed from the
						// response body and the notification from the request body.
						if(e.eventType==Event.SVC_RSP_GetPersonalInfo)
							userConfig=McpResponseBuilder.objResponseBuilder.GetPersonalInfo(((McpMessage)args.response).Body);
						else
							if(e.eventType==Event.NTF_PersonalInfo)
							userConfig=McpResponseBuilder.objResponseBuilder.NTF_PersonalInfo(((McpMessage)args.request).Body);
             
						// A listed service can only switch its flag on here; a service missing
						// from the list leaves the flag as it was.
						if(userConfig.serviceInfo!=null)
						{
							foreach(ServiceInfo si in userConfig.serviceInfo)
							{
								if(si.id==ServersType.SubscribeService)
								{
									FriendMatching=true;
								}
								else if(si.id==ServersType.registration)
								{
									AddressBook=true;
								}
							}
						}
						// address_enabled is copied only when present, so a reply without it keeps
						// the previous value.
						if(userConfig.userInfo!=null && userConfig.userInfo.address_enabled != null)
							ToolsUtility._Address_Enabled = userConfig.userInfo.address_enabled; 
						
						//防止contact被设置为NULL
						userConfig.userInfo.contact.currentUri = _MyUserInfoConfig.userInfo.contact.currentUri;
						userConfig.userInfo.contact.sipuri = _MyUserInfoConfig.userInfo.contact.sipuri;
						userConfig.userInfo.contact.sId = _MyUserInfoConfig.userInfo.contact.sId;
						userConfig.userInfo.contact.deviceType = _MyUserInfoConfig.userInfo.contact.deviceType;
						// Read before CopyUserInfo runs, so the check further down compares
						// against the CRC held before this update.
						string oldCRC = _MyUserInfoConfig.userInfo.PhotoCRC;
						
						common.CopyUserInfo(_MyUserInfoConfig.userInfo,userConfig.userInfo);
						// Phrases are replaced only when the version differs, so a reply with the
						// same version keeps the local list.
						if(userConfig.PhrasesVersion != _MyUserInfoConfig.PhrasesVersion)
						{
							_MyUserInfoConfig.phrases=userConfig.phrases;
							_MyUserInfoConfig.PhrasesVersion = userConfig.PhrasesVersion;
						}
						
						_MyUserInfoConfig.serviceInfo=userConfig.serviceInfo;
						_MyUserInfoConfig.ServiceInfoVersion = userConfig.ServiceInfoVersion;

						string crc2 = string.Empty;
						string localUrl=string.Empty ;
						System.Drawing.Image bm = null;
						// With no portrait in memory, the locally cached one is tried first and
						// kept only when image, CRC and path are all non-blank; otherwise the
						// default portrait for the contact's gender is loaded.
						if(_MyUserInfoConfig.userInfo.contact._userFace == null)
						{
							crc2=string.Empty; 
							localUrl=string.Empty;
							bm = ToolsUtility.ioManager.LoadPortrait(_MyUserInfoConfig.userInfo.contact.currentUri, out crc2, out localUrl);
							if(bm!=null && crc2!=null && localUrl != null && crc2.Trim().Length>0 &&localUrl.Trim().Length>0)
							{
								_MyUserInfoConfig.userInfo.contact._userFace =bm;
								_MyUserInfoConfig.userInfo.Photo_Path = localUrl;
								// The profile's own CRC stays, so a portrait changed since it was
								// cached is fetched below and not kept under the cached CRC.
								if(_MyUserInfoConfig.userInfo.PhotoCRC == null || _MyUserInfoConfig.userInfo.PhotoCRC.Trim().Length < 1)
									_MyUserInfoConfig.userInfo.PhotoCRC = crc2;
							}
							else
								_MyUserInfoConfig.userInfo.contact._userFace =ToolsUtility.ioManager.LoadDefaultPortrait(_MyUserInfoConfig.userInfo.contact.gender, out _MyUserInfoConfig.userInfo.Photo_Path);
						}

						// A big portrait is requested only when the CRC is non-blank and differs
						// from oldCRC, for example when the server reports a new CRC for a changed
						// photo.
						if(_MyUserInfoConfig.userInfo.PhotoCRC != null && _MyUserInfoConfig.userInfo.PhotoCRC.Trim().Length > 0 && _MyUserInfoConfig.userInfo.PhotoCRC != oldCRC)
						{
							_httpManager.GetPortrait(_MyUserInfoConfig.userInfo.contact.currentUri,_MyUserInfoConfig.userInfo.PhotoCRC,PortraitSize.big);
						}
						
						ToolsUtility.LogMemory("IMCore.AccountsManager Account Info Load Completed.");
						break;
					case Event.SVC_RSP_SetPersonalInfo:
						// Only userInfo is parsed here; deviceType is forced to PC before merging
						// into the shared config.
						userConfig.userInfo=McpResponseBuilder.objResponseBuilder.SetPersonalInfo(((McpMessage)args.response).Body);
						userConfig.userInfo.contact.deviceType=DeviceType.PC;
						
						common.CopyUserInfo(_MyUserInfoConfig.userInfo,userConfig.userInfo);
						break;
					case Event.SVC_RSP_SetPersonalConfig:
						userConfig.phrases=McpResponseBuilder.objResponseBuilder.SetPersonalConfig(((McpMessage)args.response).Body);
						_MyUserInfoConfig.phrases = userConfig.phrases;
						break;
					case Event.SVC_RSP_SetPresence:
						e.presence=McpResponseBuilder.objResponseBuilder.SVC_RSP_SetPresence(((McpMessage)args.response).Body);
						// Each presence part is applied only when the reply carries it, and the
						// old value is first saved in PriviousStatusType or
						// PriviousExtendedStatusType.
						if(e.presence.BasicPresence != null && e.presence.BasicPresence.Trim().Length>0)
						{
							_MyUserInfoConfig.userInfo.contact.PriviousStatusType=_MyUserInfoConfig.userInfo.contact.statuType;
							_MyUserInfoConfig.userInfo.contact.statuType=SipcCodeDefine.Get_StatusType(e.presence.BasicPresence);												
						}
						if(e.presence.ExtendedPresence != null && e.presence.ExtendedPresence.Trim().Length>0)
						{
							_MyUserInfoConfig.userInfo.contact.PriviousExtendedStatusType=_MyUserInfoConfig.userInfo.contact.extend_statuType;
							_MyUserInfoConfig.userInfo.contact.extend_statuType = e.presence.ExtendedPresence.Trim();
						}
						if(e.presence.ExtendedSMS != null && e.presence.ExtendedSMS.Trim().Length>0)
						{
							try
							{
								// ExtendedSMS is read as a TimeSpan added to now, so 01:30:00 sets
								// a point 90 minutes ahead; any parse failure sets the point to
								// now.
								_MyUserInfoConfig.userInfo.contact.AcceptSMSPoint = DateTime.Now.Add(TimeSpan.Parse(e.presence.ExtendedSMS.Trim()));
							}
							catch
							{
								_MyUserInfoConfig.userInfo.contact.AcceptSMSPoint = DateTime.Now;
							}
						}
						break;
					case Event.SVC_RSP_SetPassword:
						// Only a description of the status is returned to listeners; no local
						// state changes.
						e.tag=EventDescription.GetDescription(e.status);
						break;
						//subscribe or unsubscribe
					case Event.NTF_Subscribe:
						// Only notifications (Method.NTF) are parsed; a reply under the same event
						// type passes through with no change.
						if(args.request!=null && ((McpMessage)args.request).Method == Method.NTF)
						{
							On_NTF_SubscribeResult(args);
						}
						break;
					case Event.NTF_Unsubscribe:
						if(args.request!=null &&((McpMessage)args.request).Method == Method.NTF)
						{
							On_NTF_UnsubscribeResult(args);
						}
						break;
					case Event.NTF_ServerUnReg:
						_bUnRegSwitcher=false;
						break;
					case Event.NTF_PresenceScore:
						On_NTF_PersonalScore(args);
						break;
					case Event.SVC_RSP_PullOffline:
						break;
					case Event.SVC_RSP_Alert:
						break;
					default:
						break;
				}

			}
			else
			{
				e.tag=e.eventType.ToString()+e.status;
			}
			// userConfig is attached even when nothing filled it, so listeners get an empty
			// UserInfoConfig rather than null.
			e.userConfig=userConfig;
			// Exceptions thrown by listeners are swallowed and never reach the caller of Handler;
			// the sender is a new object, not this manager.
			try
			{
				if(d!=null)
					d(new object(),e);
			}
			catch{}

		}
		
		private void On_NTF_PersonalScore(McpNetEventArgs args)
		{
			_Score=McpResponseBuilder.objResponseBuilder.OnNTF_PresenceScore(((McpMessage)args.request).Body);
		}

		/// <summary>
		/// The version strings go into the request; the reply comes back as SVC_RSP_GetPersonalInfo
		/// and is merged in Handler.
		/// </summary>
		public long GetUserInfo(string ver_personal,string ver_service, string ver_config, string ver_device)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.GetPersonalInfo(ver_personal,ver_service,ver_config,ver_device);
			_app.ServiceSender(Event.SVC_RSP_GetPersonalInfo,body,callID,"");
			return callID;
		}

		/// <summary>
		/// Returns 0 without sending when userInfo is null; otherwise the URI is overwritten with
		/// the signed-in user's own before the body is built.
		/// </summary>
		public long SetPersonalInfo(UserInfoConfig config)
		{
			long callID=Common.GetCallID();

			if(config.userInfo == null)
				return  0;
			
			config.userInfo.contact._Uri=ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri;
            
			McpBody  body=McpRequestBuilder.objRequestBuilder.SetPersonalInfo(config.userInfo);
			_app.ServiceSender(Event.SVC_RSP_SetPersonalInfo,body,callID,"");
			return callID;
		}
		
		public long SetPersonalConfig(UserInfoConfig config)
		{
			long callID=Common.GetCallID();

			// A null config or phrase list passes a null array to the builder; otherwise the
			// phrase list is converted to string[].
			McpBody body=McpRequestBuilder.objRequestBuilder.SetPersonalConfig(config==null||config.phrases==null? null:(config.phrases.ToArray(typeof(string)) as string[]));
			_app.ServiceSender(Event.SVC_RSP_SetPersonalConfig,body,callID,"");
			return callID;
		}

		public long SetPassword(string oldPassword, string newPassword)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.SetPassword(oldPassword,newPassword,"");
			_app.ServiceSender(Event.SVC_RSP_SetPassword,body,callID,"");
			return callID;
		}

		public long SetPresence(StatusType type, string extend_types)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.SetPresence(type,extend_types);
			_app.ServiceSender(Event.SVC_RSP_SetPresence,body,callID,"");
			return callID;
		}

		/// <summary>
		/// Shares the SVC_RSP_SetPresence reply event with SetPresence, so Handler's presence case
		/// handles both; the ExtendedSMS part of that reply sets AcceptSMSPoint.
		/// </summary>
		public long SetSMSPresence(bool p_blnAcceptSMS)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.SetPresence(p_blnAcceptSMS);
			_app.ServiceSender(Event.SVC_RSP_SetPresence,body,callID,"");
			return callID;
		}

		public long UnsubscribeIIC()
		{
			long callID=Common.GetCallID();
			return callID;
		}

		public long SubscribeService(string ServiceType)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.SubscribeService(ServiceType);
			_app.ServiceSender(Event.NTF_Subscribe,body,callID,"");
			return callID;
		}

		/// <summary>
		/// Builds the body with the same SubscribeService builder; only the NTF_Unsubscribe event
		/// tag sends the reply to the unsubscribe case.
		/// </summary>
		public long UnscribeService(string ServiceType)
		{
			long callID=Common.GetCallID();
			McpBody body=McpRequestBuilder.objRequestBuilder.SubscribeService(ServiceType);
			_app.ServiceSender(Event.NTF_Unsubscribe,body,callID,"");
			return callID;
		}

		/// <summary>
		/// Parsed from the request body because the result arrives as a server notification.
		/// </summary>
		private void On_NTF_SubscribeResult(McpNetEventArgs args)
		{
			_SubscribeStatus = McpResponseBuilder.objResponseBuilder.OnNTF_SubscribeResult(((McpMessage)args.request).Body);
			if(_SubscribeStatus==null)
				return;
			Set_SubscribeStatus(true, _SubscribeStatus.Service_id, _SubscribeStatus.Service_status);
		}
		
		private void On_NTF_UnsubscribeResult(McpNetEventArgs args)
		{
			_SubscribeStatus = McpResponseBuilder.objResponseBuilder.OnNTF_UnsubscribeResult(((McpMessage)args.request).Body);
			if(_SubscribeStatus==null)
				return;
			Set_SubscribeStatus(false,_SubscribeStatus.Service_id, _SubscribeStatus.Service_status);
		}

		/// <summary>
		/// Applies a result only when sStatus is 200. Service id "1" or "FriendMatching" drives
		/// FriendMatching; id "7" drives AddressBook and sets ToolsUtility._Address_Enabled to "1"
		/// or "0"; any other id is ignored. sID must not be null.
		/// </summary>
		private void Set_SubscribeStatus(bool SubscribeOrNot, string sID, int sStatus)
		{
			if(sID.Equals("1") || sID.Equals("FriendMatching"))
			{
				if(sStatus.Equals(200))
				{
					if(SubscribeOrNot)
						FriendMatching=true;
					else
						FriendMatching=false;
					FriendMatchingMenuShow = true;
				}
			}
			else if(sID.Equals("7"))
			{
				if(sStatus.Equals(200))
				{
					if(SubscribeOrNot) 
					{
						AddressBook=true;
						ToolsUtility._Address_Enabled = "1";
					}
					else 
					{
						AddressBook=false;
						ToolsUtility._Address_Enabled = "0";
					}
					AddressBookMenuShow=true;
				}
			}
		}
	}

	/// <summary>
	/// Carries one Handler result to AccountsChanged listeners; presence is filled only for
	/// presence replies, and tag only for password replies or statuses outside 200 to 299.
	/// </summary>
	public class IMAccountsEventArgs
	{
		public int status;
		public long CallID;
		public Event eventType;
		public UserInfoConfig userConfig;
		public OnlinePresence presence;
		public string tag;
	}
}
