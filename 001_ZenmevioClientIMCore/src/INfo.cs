/*
 * Holds the state of one chat session (target URI, participant list, call id, status) and turns
 * user actions into requests on SipcApp, HttpManager and Messenger. Text and most file sends are
 * not sent directly: they are wrapped in MessageStruct items and queued on Messenger, with an
 * invite started first when the status is NO. Status drives nearly every branch: the default enum
 * value, Trying, NO, Offline and SMS each pick a different send path. IMEventArgs copies network
 * event data into a session-level event.
 */
using System;
using System.Collections;
using System.Security.Cryptography;



using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Http;
using System.Drawing;
using System.Drawing.Imaging;

namespace Zenmevio.Client.IMCore
{
	/// <summary>
	/// Carrier for session events; the copying constructor takes every field from McpNetEventArgs
	/// except eventType, which the caller must set.
	/// </summary>
	public class IMEventArgs
	{
		public int status;

		public long CallID;

		public Event eventType;

		public bool IsResponse;

		public McpRequest request;

		public McpResponse response;

		public object tag;

		public IMEventArgs()
		{
		}

		public IMEventArgs(McpNetEventArgs args)
		{
			CallID = args.CallID;
			request = args.request;
			IsResponse = args.IsResponse;
			response = args.response;
			status = args.status;
			tag = args.tag;
		}
	}

	public class IMManager
	{
		private HttpManager _HttpManager;

		private Messenger _Messenger;

		private SipcApp _app;

		internal DateTime _dtStartTrying;

		internal IMManagerStatus Status;

		public ArrayList uriList;

		public long CallID;

		public long IVRID;

		public bool MultiParty;

		private DateTime _IMInviteTimeOut;

		public void ReSetIMInviteTimeOut()
		{
			// Keep-alives go out only after this deadline has passed. Until this is first called
			// the field holds DateTime.MinValue, so every keep-alive check sends.
			_IMInviteTimeOut = DateTime.Now.AddMinutes(10.0);
		}

		internal int _TIMEOUT = 3;

		public int _cSeq = 1;

		private bool _SendMsgFlag = true;

		public string ID = "";

		public bool isStarter = true;

		public string toUri = "";

		public string prevUri = "";

		public bool IsPGGroupChat = false;

		public PGGroup pggroup = null;

		/// <summary>
		/// One-to-one session: uriList holds the peer and then the user's own URI. A target
		/// starting with "sip:pg" in any case marks a group chat, which changes the invite and bye
		/// paths.
		/// </summary>
		internal IMManager(string uri, long id, SipcApp app, IMManagerStatus status, HttpManager httper, Messenger messenger)
		{
			_HttpManager = httper;
			_Messenger = messenger;
			toUri = uri;
			prevUri = uri;
			CallID = id;
			ID = Common.GetCallID().ToString();
			_app = app;
			Status = status;
			uriList = new ArrayList();
			uriList.Add(uri);
			uriList.Add(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri);
			string strIMPrefix = toUri.ToUpper();
			if (strIMPrefix.ToUpper().StartsWith("SIP:PG"))
			{
				IsPGGroupChat = true;
			}
			MultiParty = false;
			_mthRefreshThumbNail(new string[] { uri });
		}

		/// <summary>
		/// Multi-party session from a URI list; the user's own URI is appended only if the list
		/// lacks it, so it is never duplicated.
		/// </summary>
		internal IMManager(string[] uri, long id, SipcApp app, IMManagerStatus status, HttpManager httper, Messenger messenger)
		{
			_HttpManager = httper;
			_Messenger = messenger;
			CallID = id;
			ID = Common.GetCallID().ToString();
			_app = app;
			Status = status;
			uriList = new ArrayList();
			uriList.AddRange(uri);
			if (!uriList.Contains(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)) uriList.Add(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri);
			MultiParty = true;
			_mthRefreshThumbNail(uri);
		}

		/// <summary>
		/// Joining an existing group: not the starter, only the user's own URI is listed, prevUri
		/// stays empty and no portraits are refreshed.
		/// </summary>
		internal IMManager(string groupUri, long id, SipcApp app, IMManagerStatus status, bool isGroup, HttpManager httper, Messenger messenger)
		{
			_HttpManager = httper;
			_Messenger = messenger;
			toUri = groupUri;
			CallID = id;
			isStarter = false;
			ID = Common.GetCallID().ToString();
			_app = app;
			Status = status;
			uriList = new ArrayList();
			uriList.Add(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri);
			MultiParty = true;
		}

		/// <summary>
		/// Skips the user's own URI and does nothing while the contact list is null. A contact with
		/// a non-blank PhotoCRC has a small portrait requested only when the cached CRC differs; a
		/// contact without a CRC is requested with an empty CRC.
		/// </summary>
		private void _mthRefreshThumbNail(string[] p_strArrUriList)
		{
			if (p_strArrUriList == null || p_strArrUriList.Length < 1)
			{
				return;
			}
			System.Drawing.Image img = null;
			string svrCRC = string.Empty;
			string locCRC = string.Empty;
			UserInfo userInfo = null;
			foreach (string personUri in p_strArrUriList)
			{
				if (personUri == ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)
				{
					continue;
				}
				if (ContactManager._Contacts != null)
				{
					userInfo = ContactManager._Contacts.GetUserInfo(personUri);
                    if (userInfo != null && userInfo.PhotoCRC != null && userInfo.PhotoCRC.Trim().Length > 0)
					{
						img = ToolsUtility.ioManager.LoadPortrait(personUri, out locCRC, out svrCRC);
                        if (userInfo.PhotoCRC != locCRC)
                            _HttpManager.GetPortrait(personUri, userInfo.PhotoCRC, Zenmevio.Client.Mobile.Utility.PortraitSize.SMALL);
					}
					else
					{
                        _HttpManager.GetPortrait(personUri, string.Empty, Zenmevio.Client.Mobile.Utility.PortraitSize.SMALL);
					}
				}
			}
		}

		internal int GetNextNumber()
		{
			return _app.GetSeqNO();
		}

		/// <summary>
		/// Multi-party always sends a temporary-group invite listing every URI, including the
		/// user's own. One-to-one invites only when the status is neither default nor Trying, so
		/// repeated calls during a pending invite send nothing; each such invite takes a fresh call
		/// id.
		/// </summary>
		public void InviteIM()
		{
			if (MultiParty)
			{
				McpBody objBody = McpRequestBuilder.objRequestBuilder.CreateTemporaryGroup((string[])uriList.ToArray(typeof(string)));
				_app.ServiceSender(Event.UM_TEMPGROUP_INVITE, objBody, CallID, "");
			}
			else if ((Status != default(IMManagerStatus)) && (Status != IMManagerStatus.Trying))
			{
				CallID = Common.GetCallID();
				if (!IsPGGroupChat)
				{
					_app.INVITE_IM_WithVoiceClip(toUri, null, CallID, _app.GetSeqNO(), SipcApp.SessionType.IM_SESSION);
				}
				else
				{
					_app.INVITE_IM(toUri, null, CallID, _app.GetSeqNO(), SipcApp.SessionType.IM_SESSION);
				}
				Status = IMManagerStatus.Trying;
				_dtStartTrying = DateTime.Now;
			}
		}

		/// <summary>
		/// Does nothing while an invite is pending; otherwise forces NO before retrying the invite.
		/// </summary>
		public void ReInviteIM()
		{
			if (Status != IMManagerStatus.Trying)
			{
				Status = IMManagerStatus.NO;
				InviteIM();
			}
		}

		public void CancelIM()
		{
		}

		public void ResetIMStatus()
		{
			Status = IMManagerStatus.NO;
		}

		public void OptionsVoiceClipUAC()
		{
			_app.SendOption_VoiceClip_UAC(toUri, CallID, _app.GetSeqNO());
		}

		public void OptionSharedContent()
		{
			_app.ShareContentOption(toUri, CallID, _app.GetSeqNO());
		}

		/// <summary>
		/// Only for multi-party sessions. In the default status it asks the server to add the URI
		/// to the group at toUri. In any other status it only records the URI, which the next
		/// temporary-group invite will include.
		/// </summary>
		public void AddParticipant(string uri)
		{
			if (!MultiParty)
			{
				return;
			}
			if (Status == default(IMManagerStatus))
			{
				McpBody objBody = McpRequestBuilder.objRequestBuilder.AddParticipant(toUri, uri);
				_app.ServiceSender(Event.UM_TEMPGROUP_ADD, objBody, CallID, toUri);
			}
			else
			{
				if (!uriList.Contains(uri))
				{
					uriList.Add(uri);
				}
			}
		}

		/// <summary>
		/// Ignored when the list is empty or the session is already multi-party. The starter merges
		/// the new URIs, takes a fresh call id if the current one is below 10, and reinvites;
		/// MultiParty is already true, so InviteIM sends a temporary-group invite. A non-starter
		/// asks for the upgrade on the existing call and marks Trying.
		/// </summary>
		public void UpgradeSession(string[] uri_list)
		{
			if (uriList == null)
			{
				return;
			}
			if (uriList.Count == 0)
			{
				return;
			}
			if (MultiParty)
			{
				return;
			}
			if (isStarter)
			{
				MultiParty = true;
				for (int i = 0; i < uri_list.Length; i++)
				{
					if (!uriList.Contains(uri_list[i]))
					{
						uriList.Add(uri_list[i]);
					}
				}
				if (CallID < 10)
				{
					CallID = Common.GetCallID();
				}
				InviteIM();
			}
			else
			{
				MultiParty = true;
				for (int i = 0; i < uri_list.Length; i++)
				{
					if (!uriList.Contains(uri_list[i]))
					{
						uriList.Add(uri_list[i]);
					}
				}
				Status = IMManagerStatus.Trying;
				_app.UpgradeSession(toUri, uri_list, CallID, _app.GetSeqNO());
			}
		}

		/// <summary>
		/// Sent only in the default status and only once the invite deadline has passed.
		/// </summary>
		public void SendKeepAliveMessage()
		{
			if (Status == default(IMManagerStatus))
			{
				if (_IMInviteTimeOut < DateTime.Now)
				{
					_app.Info_KeepAlive_UAC(toUri, CallID, _app.GetSeqNO());
				}
			}
		}

		/// <summary>
		/// An SMS goes to each participant except the user, each with its own new call id, and
		/// nothing is sent if the list has a single entry. Offline uses an offline message and SMS
		/// status a direct message. Any other status queues the text on Messenger, inviting first
		/// when the status is NO.
		/// </summary>
		public void SendMessage(string msg, bool saveHistory, bool SendSMS)
		{
			if (SendSMS)
			{
				if (uriList.Count > 1)
				{
					foreach (string uri in uriList)
					{
						if (uri != ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)
						{
							_app.SendSMS(Common.GetCallID(), uri, msg);
						}
					}
				}
			}
			else if (Status == IMManagerStatus.Offline)
			{
				_app.MSG_SendOfflineMessage(toUri, Common.GetCallID(), msg);
			}
			else if (Status == IMManagerStatus.SMS)
			{
				_app.MSG_SendMSG(toUri, saveHistory, msg, CallID, _app.GetSeqNO());
			}
			else
			{
				if (Status == IMManagerStatus.NO)
				{
					InviteIM();
				}
				MessageStruct objMsg = new MessageStruct();
				objMsg.cseq = 0;
				objMsg.message = msg;
				objMsg.sendTime = DateTime.Now;
				objMsg.SaveHistory = saveHistory;
				objMsg.manager = this;
				_Messenger.AddSendItem(objMsg);
			}
		}

		/// <summary>
		/// BYE goes out only in the default status or for a PG group chat; the status always ends
		/// as NO.
		/// </summary>
		public void SendBye()
		{
			_SendMsgFlag = false;
			if (Status == default(IMManagerStatus))
			{
				_app.BYE_IM_UAC(toUri, CallID, _app.GetSeqNO());
			}
			else if (IsPGGroupChat)
			{
				_app.BYE_IM_UAC(toUri, CallID, _app.GetSeqNO());
			}
			Status = IMManagerStatus.NO;
		}

		/// <summary>
		/// Also drops this manager from Messenger by its ID, so the instance should not be used
		/// afterwards.
		/// </summary>
		public void Bye()
		{
			SendBye();
			_Messenger.DisposeIMManager(ID);
		}

		/// <summary>
		/// Only one-to-one sessions send voice clips. Nothing is sent for an unknown contact or one
		/// whose status is Offline or Unknown.
		/// </summary>
		public void SendFile_VoiceClip(string uri, string sid, string filename,
			string filestream, long size, int fileid)
		{
			if (Status == IMManagerStatus.NO)
			{
				InviteIM();
			}
			if (!MultiParty)
			{
				UserInfo objUserInfo = ContactManager._Contacts.GetUserInfo(uri);
				if (objUserInfo != null)
				{
					if (objUserInfo.contact._statuType == StatusType.Offline || objUserInfo.contact._statuType == StatusType.Unknown)
					{
						return;
					}
					_HttpManager.SetVoiceClipRequest(uri, objUserInfo.contact._Sid, filename, filestream, size, this.ID, this.CallID, 0, fileid, false, default(Zenmevio.Client.Mobile.Utility.ExBool));
				}
			}
		}

		/// <summary>
		/// One-to-one: a contact that is Offline or Unknown and has AcceptSMS of REALLY_CLOSE gets
		/// the file straight over HTTP. Every other case queues a file item: to the given URI, or
		/// to toUri in multi-party.
		/// </summary>
		public void SendFile(string uri, string filename, string filestream,
			long size, int fileid)
		{
			if (Status == IMManagerStatus.NO)
			{
				InviteIM();
			}
			if (!MultiParty)
			{
				UserInfo objUserInfo = ContactManager._Contacts.GetUserInfo(uri);
				if (objUserInfo != null)
				{
					if (objUserInfo.contact._statuType == StatusType.Offline || objUserInfo.contact._statuType == StatusType.Unknown)
					{
						if (objUserInfo.contact.AcceptSMS == RelationStatus.REALLY_CLOSE)
						{
							_HttpManager.SendFile(uri, filename, filestream, size, this.ID, this.CallID, 0, fileid, false, default(Zenmevio.Client.Mobile.Utility.ExBool));
							return;
						}
					}
				}
				MessageStruct objMsg = new MessageStruct();
				objMsg.cseq = 0;
				objMsg.message = null;
				objMsg.sendTime = DateTime.Now;
				objMsg.manager = this;
				objMsg.uri = uri;
				objMsg.filename = filename;
				objMsg.filestream = filestream;
				objMsg.size = size;
				objMsg.fileid = fileid;
				_Messenger.AddSendItem(objMsg);
			}
			else
			{
				MessageStruct objMsg = new MessageStruct();
				objMsg.cseq = 0;
				objMsg.message = null;
				objMsg.sendTime = DateTime.Now;
				objMsg.manager = this;
				objMsg.uri = this.toUri;
				objMsg.filename = filename;
				objMsg.filestream = filestream;
				objMsg.size = size;
				objMsg.fileid = fileid;
				_Messenger.AddSendItem(objMsg);
			}
		}

		/// <summary>
		/// Cancels the HTTP transfer with this file id.
		/// </summary>
		public void CancelFile(int fileid)
		{
            _HttpManager.CancelFile(fileid);
        }

		#region    分享相关协议处理
		/// <summary>
		/// Overload for shared content: sends a cancel INFO on this session's call instead of
		/// touching the HTTP transfer.
		/// </summary>
		public void CancelFile(int fileid, string sUrl)
		{
			_app.SendInfoCancelShareContent(toUri, CallID, fileid.ToString(), sUrl);
		}
		#endregion
    }

	/// <summary>
	/// Queue item for Messenger. A null message marks a file send carried by the file fields; cseq
	/// starts at 0 and sendSuccess at false.
	/// </summary>
	internal class MessageStruct
	{
		public int cseq;

		public DateTime sendTime;

		public string message;

		public bool SaveHistory;

		public IMManager manager;

		public string uri;

		public string filename;

		public string filestream;

		public long size;

		public int fileid;

		public bool sendSuccess = false;
	}
}
