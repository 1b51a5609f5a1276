/*
 * Routes incoming protocol requests and responses for chats, voice clips, shared files and IVR
 * sessions to per-conversation IMManager and IVRManager objects held in two static registries, and
 * reports results through the GetMessage and ShareContentChanged events. Handler picks a private
 * method by message method and by request or response; each looks up or creates a manager, changes
 * its status, replies through SipcApp and raises events. Outgoing items are queued through
 * AddSendItem and sent by one background loop that, every second, retries, times out or reroutes
 * work by each manager's status. That loop starts lazily and ends when registration stops running.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using System.Collections;

using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Mobile.Utility;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using StringTable = Zenmevio.Client.Mobile.Utility.StringTable;
using VoiceClipBuilder = Zenmevio.Client.Net.App.VoiceClipBuilder;

namespace Zenmevio.Client.IMCore
{
    public class Messenger:ManagerBase
    {
        /// <summary>
        /// Raised after a share-content or voice-clip notification from HttpManager has been
        /// matched to a conversation; both notify handlers do nothing at all, not even the
        /// matching, while this event has no subscriber.
        /// </summary>
        public event ShareContentHandler ShareContentChanged;
        /// <summary>
        /// Occurs when message arrives.
        /// </summary>
        public event IMMessengerEventHandler GetMessage;
        /// <summary>
        /// Registry of chat managers keyed by IMManager.ID; being static, it is shared by every
        /// Messenger instance. Lookups scan its values by CallID first and toUri second, and
        /// Hashtable.Add throws on a duplicate key, so each new manager's ID must be unique.
        /// </summary>
        public static Hashtable MessengerList = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Registry of IVR sessions keyed by the decimal string of IVRManager._ID. Entries leave it
        /// on a CANCEL, on a 504 or 488 answer when the session lists a single participant, and in
        /// the sender loop once they are IVRTIMEOUT seconds old.
        /// </summary>
        public static Hashtable IVRManagerList = Hashtable.Synchronized( new Hashtable());
        /// <summary>
        /// Age in seconds, measured from IVRManager._StartTime, after which the sender loop removes
        /// an IVR session and either starts it or reports a timeout.
        /// </summary>
        private const int IVRTIMEOUT = 60;

        private HttpManager _HttpManager;
        private ContactManager _ContactManager;
        private PermissionManager _permissionManager;
        /// <summary>
        /// The sender thread; null means no loop is running. Every starter tests it for null before
        /// creating a thread, and SendMessageFunction sets it back to null when its loop ends.
        /// </summary>
        private Thread _trdSendMsg;

        /// <summary>
        /// 等待发送的消息队列 单线程安全
        /// </summary>
        public ArrayList _SendItemList = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Seconds used for three timeouts in the sender loop: an unacknowledged text message, a
        /// manager stuck in Trying, and a parked share-content entry. For example, a text sent at
        /// second 0 with no acknowledgement is reported as SendError on the first one-second pass
        /// at or after second 30.
        /// </summary>
        private const int _SendItem_Timeout = 30;

        /// <summary>
        /// Share-content notifications parked until their conversation becomes usable, keyed by the
        /// fileid string; each entry carries its manager in obj and its parking time as text in
        /// tag.
        /// </summary>
        public Hashtable _ShareContentList = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Keeps the collaborators and subscribes to HttpManager's share-content, keep-alive and
        /// voice-clip notifications, so those handlers act on this instance's conversations from
        /// construction on.
        /// </summary>
        internal Messenger(SipcApp app,HttpManager httper,ContactManager contactManager,PermissionManager permissionManager)
        {
            this.Type = ManagerType.Messenger;
            this._app = app;
            this._HttpManager = httper;
            this._ContactManager = contactManager;
            this._permissionManager = permissionManager;
            _HttpManager.ShareContentNotify += new ShareContentHandler(_HttpManager_ShareContentNotify);
            _HttpManager.KeepAliveRspEvent += new EventHandler(KeepAliveRspNotify);
            _HttpManager.VoiceClipNotifyEvent += new ShareContentHandler(_HttpManager_VoiceClipNotifyEvent);
        }

        /// <summary>
        /// Dispatches one network event by its method: answers to INVITE, MSG, BYE, SERV and
        /// OPTIONS go to the response handlers, and incoming INVITE, INFO, CANCEL, ACK, MSG, BYE,
        /// NTF, REG and OPTIONS requests to the request handlers; any other method is dropped
        /// without effect.
        /// </summary>
        internal override void Handler(McpNetEventArgs args)
        {
            // Without a GetMessage subscriber the event is dropped before dispatch, so no reply is
            // sent and no manager state changes, even for incoming MSG and BYE requests that would
            // otherwise be answered.
            if(this.GetMessage == null) return;
            // IsResponse selects which message carries the method: the response for answers to
            // requests sent from here, the request otherwise.
            if(args.IsResponse)
            {
                switch(((McpMessage)args.response).Method)
                {
                    case Method.INVITE:
                        this.OnMethod_I_Response(args);
                        break;
                    case Method.MSG:
                        this.OnMethod_M_Response(args);
                        break;
                    case Method.BYE:
                        this.OnMethod_B_Response(args);
                        break;
                    case Method.SERV:
                        this.OnMethod_S_Response(args);
                        break;
                    case Method.OPTIONS:
                        this.OnMethod_O_Response(args);
                        break;
                    case Method.REG:
                        break;
                    case Method.CANCEL:
                        break;
                    case Method.PUB:
                        break;
                }
            }
            else
            {
                switch(((McpMessage)args.request).Method)
                {
                    case Method.INVITE:
                        this.OnMethod_I_Request(args);
                        break;
                    case Method.INFO:
                        this.OnMethod_IN_Request(args);
                        break;
                    case Method.CANCEL:
                        this.OnMethod_C_Requesst(args);
                        break;
                    case Method.ACK:
                        this.OnMethod_A_Request(args);
                        break;
                    case Method.MSG:
                        this.OnMethod_M_Request(args);
                        break;
                    case Method.BYE:
                        this.OnMethod_B_Request(args);
                        break;
                    case Method.CFR:
                        break;
                    case Method.POST:
                        break;
                    case Method.NTF:
                    // REG requests share the NTF handler, which replies only to NTF and then acts
                    // only on group-notify events.
                    case Method.REG:
                        this.OnMethod_N_Request(args);
                        break;
                    case Method.OPTIONS:
                        this.OnMethod_O_Request(args);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Empties the send queue and both static registries, each under its own lock; the
        /// share-content list is left as is. Since the registries are static, this clears
        /// conversations for every Messenger instance.
        /// </summary>
        internal void ClearCommand()
        {
            if(this._SendItemList != null)
            {
                lock (this._SendItemList.SyncRoot)
                {
                    _SendItemList.Clear();
                }
            }
           
            if(Messenger.IVRManagerList != null)
            {
                lock (Messenger.IVRManagerList.SyncRoot)
                {
                    Messenger.IVRManagerList.Clear();
                }
            }

            if(Messenger.MessengerList != null)
            {
                lock(Messenger.MessengerList.SyncRoot)
                {
                    Messenger.MessengerList.Clear();
                }
            }
        }

        #region ==== Keep Alive Event ====
        /// <summary>
        /// Matches a keep-alive answer to the first chat whose toUri equals the event's target and,
        /// only on status 200, renews that chat's invite timeout. args must be a
        /// KeepAliveEventArgs, because the as cast yields null otherwise and m_sToUri is then read
        /// through null.
        /// </summary>
        private void KeepAliveRspNotify(object sender, EventArgs args)
        {
            KeepAliveEventArgs eventArgs = args as KeepAliveEventArgs;
            IMManager im = null;
            lock (MessengerList.SyncRoot)
            {
                foreach (IMManager imm in MessengerList.Values)
                {
                    if (imm.toUri == eventArgs.m_sToUri)
                    {
                        im = imm;
                        if (eventArgs.m_nStatusCode == 200)
                            im.ReSetIMInviteTimeOut();
                        break;
                    }
                }
            }
        }
        #endregion

        #region ==== OnMethod : I ====
        /// <summary>
        /// Handles the answer to an INVITE sent from here. A 200 is first checked against IVR
        /// participants and, only if none matches, treated as a chat answer: ACK, capability
        /// probing, then status OK. Other codes are checked against IVR participants on 504 or 488
        /// and otherwise mark the chat as failed; one-to-one chats fall back to Offline or SMS so
        /// the sender loop reroutes their queued items.
        /// </summary>
        private void OnMethod_I_Response(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            IMManager im = null;
            // Codes 100 and 180 change nothing; the method only acts on 200 and on codes other
            // than these three.
            if(args.response.StatusCode == 100) return;
            else if(args.response.StatusCode == 180) return;
            else if(args.response.StatusCode == 200)
            {
                #region	==== Group IVR Invite ACK ====
                IMMessengerEventArgs ivr_eventargs = null;
                // An IVR participant matches when both its call ID and URI equal the response's;
                // it is marked OK and ACKed with the response's CSeq. The break exits only the
                // inner participant loop, while the scan over sessions goes on.
                lock (Messenger.IVRManagerList.SyncRoot)
                {
                    foreach (IVRManager manager in Messenger.IVRManagerList.Values)
                    {
                        foreach (IVRUserClass user in manager.uri_list)
                        {
                            if (user.callid == ((McpMessage)args.response).CallID
                                && user.uri == ((McpMessage)args.response).ToUri)
                            {
                                user.status = RelationStatus.OK;
                                manager.ACKResponse(user, ((McpMessage)args.response).CSeqNumber);

                                ivr_eventargs = new IMMessengerEventArgs();
                                ivr_eventargs.Status = MessengerStatus.IVROK;
                                ivr_eventargs.IVRID = manager._ID;
                                ivr_eventargs.endpoints = user.uri;
                                ivr_eventargs.ErrorCode = 4300;
                                ivr_eventargs.Message = EventDescription.GetDescription(ivr_eventargs.ErrorCode);
                                break;
                            }
                        }
                    }
                }
                // The event is raised after the lock is released, and a matched IVR answer ends
                // the method so the chat path below never sees it.
                if (ivr_eventargs != null)
                {
                    this.GetMessage(null, ivr_eventargs);
                    return;
                }
                #endregion

                // The contact is looked up by the request's ToUri, while the manager is found by
                // CallID only, because an empty URI turns off the URI fallback of GetIMManager.
                UserInfo user_info = ContactManager._Contacts.GetUserInfo(((McpMessage)args.request).ToUri);
                im = this.GetIMManager(((McpMessage)args.response).CallID, "");
                if(im != null)
                {
                    // The ACK goes out before any probe, built from the response's ToUri, CallID
                    // and CSeq.
                    _app.ACK_IM_UAC(((McpMessage)args.response).ToUri, ((McpMessage)args.response).CallID
                        ,((McpMessage)args.response).CSeqNumber);
                    // A Support header whose value contains voiceclip in any letter case means the
                    // peer advertises voice clips; a voice-clip probe is then sent only while the
                    // contact's m_VoiceClip is still N, and OnMethod_O_Response records its result
                    // and chains the shared-content probe.
                    if(((McpMessage)args.response).Headers[Header.SUPPORT] != null && ((McpMessage)args.response).Headers[Header.SUPPORT].Value.ToLower().IndexOf("voiceclip")>-1)
                    {
                        if (user_info != null && user_info.contact != null)
                        {
                            if(user_info.contact.m_VoiceClip == OptionType.N)
                                im.OptionsVoiceClipUAC();
                        }
                    }
                    else
                    {
                        // Without that header, non-group chats record m_VoiceClip as OK, raise
                        // VoiceClipOption for the peer, and start the shared-content probe if
                        // m_SharedContent is still N.
                        if (!im.IsPGGroupChat)
                        {
                            if (user_info != null && user_info.contact != null)
                            {
                                user_info.contact.m_VoiceClip = OptionType.OK;
                            }
                            eventArgs = new IMMessengerEventArgs();
                            // IMManager.ID must parse as an int; int.Parse throws FormatException
                            // or OverflowException otherwise, and every event built from a manager
                            // in this class uses this conversion.
                            eventArgs.ID = int.Parse(im.ID);
                            eventArgs.Status = MessengerStatus.VoiceClipOption;
                            eventArgs.endpoints = ((McpMessage)args.request).ToUri;
                            this.GetMessage(null, eventArgs);

                            if (user_info != null && user_info.contact != null && !im.IsPGGroupChat && user_info.contact.m_SharedContent == OptionType.N)
                                im.OptionSharedContent();
                        }
                    }
                    // PG group chats additionally raise PGGroupInviteOK carrying the group URI,
                    // before the manager is marked OK.
                    if (im.IsPGGroupChat)
                    {//增加触发点路
                        IMMessengerEventArgs eventargspggc = new IMMessengerEventArgs();
                        eventargspggc.Status = MessengerStatus.PGGroupInviteOK;
                        eventargspggc.endpoints = im.toUri;
                        this.GetMessage(null, eventargspggc);
                    }
                    // Status OK lets the sender loop send this manager's queued items on its next
                    // pass and deliver its parked share-content entries.
                    im.Status = IMManagerStatus.OK;
                }
            }
            else 
            {
                #region	==== Group IVR Invite Error ====
                // Only 504 and 488 are checked against IVR participants; CheckIVRUser marks the
                // match Waiting and returns an IVRCancel event.
                if (args.response.StatusCode == 504 || args.response.StatusCode == 488)
                {
                    IMMessengerEventArgs ivr_eventargs = null;

                    lock (Messenger.IVRManagerList.SyncRoot)
                    {
                        foreach (IVRManager manager in IVRManagerList.Values)
                        {
                            ivr_eventargs = CheckIVRUser(args, manager);

                            if (ivr_eventargs != null)
                            {
                                // A session listing a single participant is dropped from the
                                // registry; removing during the foreach causes no enumerator error
                                // here because the break leaves the loop at once.
                                if (manager.uri_list.Count == 1)
                                    IVRManagerList.Remove(manager._ID.ToString());
                                break;
                            }
                        }
                    }
                    if (ivr_eventargs != null)
                    {
                        this.GetMessage(null, ivr_eventargs);
                        return;
                    }
                }
                #endregion

                #region ==== Chat Error ====
                // Failures not matched to an IVR participant are matched to a chat by CallID only.
                im = this.GetIMManager(((McpMessage)args.response).CallID,"");
                if (im != null)
                {
                    if (im.MultiParty)
                    {
                        eventArgs.Status = MessengerStatus.Error;
                        eventArgs.Message = CommonTools.GetReasonPhrase(args.response.StatusCode);
                        ToolsUtility.LogWriter("IMCore.Messenger Handler MultiParty Error :",((McpMessage)args.response).ToString());
                        // Error code by status: 504 gives 4318, 403 gives 4310, and any other code
                        // 4002; Message carries the reason phrase for the status.
                        switch(args.response.StatusCode)
                        {
                            case 504:
                                eventArgs.ErrorCode = 4318;
                                break;
                            case 403:
                                eventArgs.ErrorCode = 4310;
                                break;
                            default:
                                eventArgs.ErrorCode = 4002;
                                break;
                        }
                        this.GetMessage(null, eventArgs);
                    }
                    else if (im.IsPGGroupChat)
                    {
                        //此处将不会出现创建讨论组失败  
                        //如有出现 可以在界面上提示 创建讨论组失败  再将窗口关闭
                        eventArgs.Status = MessengerStatus.Error;
                        eventArgs.Message = CommonTools.GetReasonPhrase(args.response.StatusCode);

                    }
                    else
                    {
                        // One-to-one failure: a known contact whose status is offline makes the
                        // manager Offline, while any other known status or an unknown contact
                        // makes it SMS. The sender loop then sends queued text by offline message
                        // or by SendSMS instead of in the chat.
                        UserInfo user_info = ContactManager._Contacts.GetUserInfo(((McpMessage)args.response).ToUri);
                        if (user_info != null)
                        {
                            if (user_info.contact._statuType == StatusType.offline)
                                im.Status = IMManagerStatus.Offline;
                            else
                                im.Status = IMManagerStatus.SMS;
                        }
                        else
                        {
                            im.Status = IMManagerStatus.SMS;
                        }
                    }
                }
                #endregion
            }
        }
        #region ==== Group IVR Invite 忙音处理 ====
        /// <summary>
        /// Finds the first participant of one IVR session whose call ID and URI equal the
        /// response's, marks it Waiting, ACKs with the response's CSeq and returns an IVRCancel
        /// event with code 4328; null means no match, so the caller moves on to the next session.
        /// </summary>
        private IMMessengerEventArgs CheckIVRUser(McpNetEventArgs args,IVRManager manager)
        {
            IMMessengerEventArgs eventargs = null;
            foreach (IVRUserClass user in manager.uri_list)
            {
                if (user.callid == ((McpMessage)args.response).CallID
                    && user.uri == ((McpMessage)args.response).ToUri)
                {
                    user.status = RelationStatus.Waiting;
                    manager.ACKResponse(user, ((McpMessage)args.response).CSeqNumber);

                    eventargs = new IMMessengerEventArgs();
                    eventargs.Status = MessengerStatus.IVRCancel;
                    eventargs.IVRID = manager._ID;
                    eventargs.endpoints = user.uri;
                    eventargs.ErrorCode = 4328;
                    eventargs.Message = EventDescription.GetDescription(eventargs.ErrorCode);

                    return eventargs;
                }
            }
            return null;
        }
        #endregion
        #endregion
        #region ==== OnMethod : M ====
        /// <summary>
        /// Handles the answer to a MSG sent from here. A 200 or 285 carrying a date header marks
        /// the queued item with the same CallID and CSeq as sent, so the sender loop removes it
        /// instead of timing it out. 280 and a success without a date header are ignored; listed
        /// failure codes map to fixed error codes and any other code to 4316.
        /// </summary>
        private void OnMethod_M_Response(McpNetEventArgs args)
        {
            if(args.request == null || args.response == null) return;
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            int _ErrorCode = 0;
            string _Message = "";
            switch(args.response.StatusCode)
            {
                case 200:
                case 285:
                    if(((McpMessage)args.response).McpDateHeader != null)
                    {
                        lock(this._SendItemList.SyncRoot)
                        {
                            foreach(MessageStruct item in this._SendItemList)
                            {
                                // Both CallID and CSeq must match, since the sender loop stores
                                // the CSeq it used in item.cseq; an item sent with CSeq 7 is
                                // cleared only by an answer carrying CSeq 7 on its chat's CallID.
                                // The return exits without raising anything.
                                if(item.manager.CallID == ((McpMessage)args.response).CallID && item.cseq == ((McpMessage)args.response).CSeqNumber)
                                {
                                    item.sendSuccess = true;
                                    return;
                                }
                            }
                        }
                    }
                    break;
                case 280://对方关了聊天窗口但是没有发BYE
                   break;
                case 401:
                    _ErrorCode = 4330;
                    _Message = StringTable.StringTable.ErrorCode.Error4330;
                    break;
                case 404:
                    _ErrorCode = 4332;
                   _Message = StringTable.StringTable.ErrorCode.Error4332;
                    break;
                case 486:
                    _ErrorCode = 4334;
                    _Message = StringTable.StringTable.ErrorCode.Error4334;
                    break;
                case 500:
                    _ErrorCode = 4336;
                    _Message = StringTable.StringTable.ErrorCode.Error4336;
                    break;
                case 520:
                    _ErrorCode = 4338;
                    _Message = StringTable.StringTable.ErrorCode.Error4338;
                    break;
                case 405:
                    _ErrorCode = 4340;
                    _Message = StringTable.StringTable.ErrorCode.Error4340;
                    break;
                default:
                    _ErrorCode = 4316;
                    _Message = StringTable.StringTable.ErrorCode.Error4316;
                    break;
            }
            // _ErrorCode stays 0 on every success path and for 280, so only the failure codes
            // reach the lookup below.
            if(_ErrorCode != 0)
            {
                // The chat is found by the response's CallID, then by the request's ToUri; with
                // neither, nothing is reported.
                IMManager im = this.GetIMManager(((McpMessage)args.response).CallID,((McpMessage)args.request).ToUri);
                if(im == null) return;
                eventArgs.ID = int.Parse(im.ID);
                eventArgs.multiParty = im.MultiParty;
                eventArgs.Status = MessengerStatus.Error;
                eventArgs.ErrorCode = _ErrorCode;
                // The failed text is echoed back as Message so the subscriber can tell which
                // message failed; requests with an event header are reported only when that event
                // is neither fileshare nor voiceclip.
                if( ((McpMessage)args.request).McpEventHeader == null)
                {
                    eventArgs.Message = ((McpMessage)args.request).ToMcpBodyText();
                    this.GetMessage(null,eventArgs);
                }
                else if( ((McpMessage)args.request).McpEventHeader.Event != Event.fileshare
                    && ((McpMessage)args.request).McpEventHeader.Event != Event.voiceclip)
                {
                    eventArgs.Message = ((McpMessage)args.request).ToMcpBodyText();
                    this.GetMessage(null,eventArgs);
                }
            }
        }
        #endregion
        #region ==== OnMethod : B ====
        /// <summary>
        /// A 200 answer to a BYE raises IMEnd for the chat found by CallID; other codes and unknown
        /// CallIDs are ignored.
        /// </summary>
        private void OnMethod_B_Response(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            if(args.response.StatusCode == 200)
            {
                IMManager im = this.GetIMManager(((McpMessage)args.response).CallID,"");
                if(im != null)
                {
                    eventArgs.ID = int.Parse(im.ID);
                    eventArgs.multiParty = im.MultiParty;
                    eventArgs.Status = MessengerStatus.IMEnd;
                    this.GetMessage(null,eventArgs);
                }
            }
        }
        #endregion
        #region ==== OnMethod : S ====
        /// <summary>
        /// Handles SERV answers by event type. For ivr, the session whose _ID equals the request's
        /// CallID gets IVRStart on 200 and IVRTimeout on any other code. For groupchat, the chat
        /// with the response's CallID takes the temporary group URI parsed from the body on 200,
        /// and on failure raises CreateGroupError.
        /// </summary>
        private void OnMethod_S_Response(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            if(((McpMessage)args.response).Event == Event.ivr)
            {
                IMMessengerEventArgs _ivr_eventargs = null;
                if(args.response.StatusCode != 200)
                {
                    lock (Messenger.IVRManagerList.SyncRoot)
                    {

                        foreach (IVRManager event_manager in Messenger.IVRManagerList.Values)
                        {
                            if (event_manager._ID == ((McpMessage)args.request).CallID)
                            {
                                _ivr_eventargs = new IMMessengerEventArgs();
                                _ivr_eventargs.Status = MessengerStatus.IVRTimeout;
                                _ivr_eventargs.IVRID = event_manager._ID;
                                _ivr_eventargs.ErrorCode = 4318;
                                _ivr_eventargs.Message = EventDescription.GetDescription(_ivr_eventargs.ErrorCode);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    lock (Messenger.IVRManagerList.SyncRoot)
                    {

                        foreach (IVRManager event_manager in Messenger.IVRManagerList.Values)
                        {
                            if (event_manager._ID == ((McpMessage)args.request).CallID)
                            {
                                _ivr_eventargs = new IMMessengerEventArgs();
                                _ivr_eventargs.Status = MessengerStatus.IVRStart;
                                _ivr_eventargs.IVRID = event_manager._ID;
                                _ivr_eventargs.ErrorCode = 4320;
                                _ivr_eventargs.Message = EventDescription.GetDescription(_ivr_eventargs.ErrorCode);

                                break;
                            }
                        }
                    }
                }
                // The IVR event is raised outside the lock; when no session matches the request's
                // CallID nothing is raised.
                if(_ivr_eventargs != null)
                    this.GetMessage(null,_ivr_eventargs);
            }
            else if(((McpMessage)args.response).Event == Event.groupchat)
            {
                IMManager im = null;
                lock(MessengerList.SyncRoot)
                {
                    foreach(IMManager evt_IM in MessengerList.Values)
                    {
                        if (evt_IM.CallID == ((McpMessage)args.response).CallID)
                        {
                            im = evt_IM;
                            break;
                        }
                    }
                }
                if(im == null)
                    return;

                if(args.response.StatusCode == 200)
                {
                    string[] _uriList = null;
                    // On success toUri becomes the group URI returned by CreateTemporaryGroup, so
                    // later sends from this manager address the group; the member list it outputs
                    // is discarded.
                    im.toUri = Zenmevio.Client.Net.App.McpResponseBuilder.objResponseBuilder.CreateTemporaryGroup(((McpMessage)args.response).Body,out _uriList);
                }
                else
                {
                    foreach( string uri in im.uriList)
                    {
                        if (uri != ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)
                            im.toUri = uri;
                        break;
                    }	
                    // The failure event carries code 4212 and the reason phrase of the status.
                    eventArgs.ID = int.Parse(im.ID);
                    eventArgs.Status = MessengerStatus.CreateGroupError;
                    eventArgs.Message = CommonTools.GetReasonPhrase(args.response.StatusCode);
                    eventArgs.ErrorCode = 4212;
                    this.GetMessage(null,eventArgs);
                }
            }
        }
        #endregion
        #region ==== OnMethod : O ====
        /// <summary>
        /// Records the result of a capability probe sent from here; the request's eCommandID tells
        /// which one. 200 sets the contact's option to YES, 420 sets it to OK, and other codes
        /// leave it unchanged. Each probe then starts the other while that other is still N.
        /// </summary>
        private void OnMethod_O_Response(McpNetEventArgs args)
        {
            IMManager im = this.GetIMManager(((McpMessage)args.response).CallID,"");
            if(im == null) return;
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            eventArgs.endpoints = ((McpMessage)args.response).ToUri;
            eventArgs.ID = int.Parse(im.ID);
            UserInfo user_info = ContactManager._Contacts.GetUserInfo(((McpMessage)args.response).ToUri);
            // For a contact with both options N: the voice-clip probe's 200 sets m_VoiceClip to
            // YES and, as m_SharedContent is N, sends the shared-content probe; that probe's 200
            // sets m_SharedContent to YES and, as m_VoiceClip is no longer N, sends nothing
            // further.
            if(args.request.eCommandID == CommandID.ShareContentOption)
            {
                eventArgs.Status = MessengerStatus.SharedContentOption;
                if(user_info != null && user_info.contact != null)
                {
                    if(args.response.StatusCode == 200)
                        user_info.contact.m_SharedContent = OptionType.YES;
                    else if(args.response.StatusCode == 420)
                        user_info.contact.m_SharedContent = OptionType.OK;
                }
                if(user_info != null && user_info.contact != null && user_info.contact.m_VoiceClip == OptionType.N)
                    im.OptionsVoiceClipUAC();
                this.GetMessage(null,eventArgs);
            }
            else if(args.request.eCommandID == CommandID.VoiceClipOption)
            {
                eventArgs.Status = MessengerStatus.VoiceClipOption;
                if (user_info != null && user_info.contact != null)
                {
                    if (args.response.StatusCode == 200)
                        user_info.contact.m_VoiceClip = OptionType.YES;
                    else if (args.response.StatusCode == 420)
                        user_info.contact.m_VoiceClip = OptionType.OK;
                    
                    //PGGroupChat绕过
                    if (!im.IsPGGroupChat && user_info.contact.m_SharedContent == OptionType.N)
                        im.OptionSharedContent();
                }
                this.GetMessage(null,eventArgs);
            }
        }
        #endregion
        #region ==== request ====
        #region ==== OnMethod : I ====
        /// <summary>
        /// Handles an incoming INVITE by body content: a body containing VoiceChat is an IVR
        /// invite, one containing session a chat invite, anything else is only logged. Chat invites
        /// with a Require header join a multi-party chat and those without are one-to-one; both
        /// reuse a manager found by CallID, then by toUri equal to the caller, and create one only
        /// when neither matches.
        /// </summary>
        private void OnMethod_I_Request(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            bool _voiceclip = false;
            if(((McpMessage)args.request).Body.Contains("VoiceChat"))
            {
                // The IVR invite is answered with 100 only, as an IVR session, and the new
                // IVRManager is built from the request's CallID, CSeq and caller URI.
                _app.INVITE_RSP(100,((McpMessage)args.request).FromUri,((McpMessage)args.request).CallID
                    ,((McpMessage)args.request).CSeqNumber,SipcApp.SessionType.IVR);

                UserInfo user_info = ContactManager._Contacts == null ? null : ContactManager._Contacts.GetUserInfo(((McpMessage)args.request).FromUri);
                FriendsType friends_type = FriendsType.Normal;
                if(user_info != null)
                    friends_type = user_info.contact._friendsType;

                IVRManager manager = new IVRManager(((McpMessage)args.request).CallID,((McpMessage)args.request).CSeqNumber
                    ,_app,((McpMessage)args.request).FromUri);
                lock (Messenger.IVRManagerList.SyncRoot)
                {
                    // Hashtable.Add throws if a session with the same _ID string is already
                    // registered.
                    IVRManagerList.Add(manager._ID.ToString(), manager);
                }

                // The sender thread is started here as well because its loop is what removes IVR
                // sessions after IVRTIMEOUT seconds.
                if (this._trdSendMsg == null)
                {
                    this._trdSendMsg = new Thread(new ThreadStart(this.SendMessageFunction));
                    this._trdSendMsg.Start();
                }

                eventArgs.endpoints = ((McpMessage)args.request).FromUri;
                eventArgs.multiParty = false;
                eventArgs.IVRID = manager._ID;
                eventArgs.Status = MessengerStatus.GetIVRInvite;
                eventArgs.ErrorCode = 4314;
                eventArgs.Message = EventDescription.GetDescription(eventArgs.ErrorCode);
                this.GetMessage(null,eventArgs);
            }
            else if (((McpMessage)args.request).Body.Contains("session"))
            {
                // A Require header marks a multi-party invite: a manager found by CallID is
                // switched to multi-party and retargeted at the caller, one found by URI already
                // targets the caller, and otherwise a new one is created with the extra true
                // argument. The answer never advertises voice clips.
                if (((McpMessage)args.request).McpRequireHeader != null)
                {
                    IMManager im = null;
                    lock (MessengerList.SyncRoot)
                    {
                        foreach (IMManager evtManager in MessengerList.Values)
                        {
                            if (evtManager.CallID == ((McpMessage)args.request).CallID)
                            {
                                evtManager.MultiParty = true;
                                evtManager.toUri = ((McpMessage)args.request).FromUri;
                                im = evtManager;
                                break;
                            }
                        }
                        if (im == null)
                        {
                            foreach (IMManager evtManager in MessengerList.Values)
                            {
                                if (evtManager.toUri == ((McpMessage)args.request).FromUri)
                                {
                                    im = evtManager;
                                    im.MultiParty = true;
                                    break;
                                }
                            }
                        }
                        if (im == null)
                        {
                            im = new IMManager(((McpMessage)args.request).FromUri, ((McpMessage)args.request).CallID, _app, IMManagerStatus.NO, true, _HttpManager, this);
                            MessengerList.Add(im.ID, im);
                        }
                    }
                    // The 100 and 200 answers are sent after the registry lock is released.
                    ResponseInvite(((McpMessage)args.request).FromUri
                                , ((McpMessage)args.request).CallID, ((McpMessage)args.request).CSeqNumber, ((McpMessage)args.request).FromUri, false);
                }
                else
                {
                    IMManager im = null;

                    lock (MessengerList.SyncRoot)
                    {
                        foreach (IMManager evtmanger in MessengerList.Values)
                        {
                            if (evtmanger.CallID == ((McpMessage)args.request).CallID)
                            {
                                im = evtmanger;
                                im.toUri = ((McpMessage)args.request).FromUri;
                                im.MultiParty = false;			 

                                // The Support value is searched case-sensitively for VoiceClip,
                                // and the same test runs in each of the three lookup branches so
                                // _voiceclip reflects the invite whichever manager ends up used.
                                if(((McpMessage)args.request).McpSupportHeader != null && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value != null 
                                    && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value.IndexOf("VoiceClip") > -1)
                                {
                                    _voiceclip = true;
                                }
                                break;
                            }
                        }
                        if (im == null)
                        {
                            foreach (IMManager evtmanger in MessengerList.Values)
                            {
                                if( evtmanger.toUri == ((McpMessage)args.request).FromUri)
                                {
                                    im = evtmanger;
                                    im.MultiParty = false;

                                    if(((McpMessage)args.request).McpSupportHeader != null && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value != null 
                                        && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value.IndexOf("VoiceClip") > -1)
                                    {
                                        _voiceclip = true;
                                    }
                                    break;

                                }
                            }
                        }
                        // A new one-to-one manager is marked as not the starter and set to OK at
                        // once, and an existing one is set to OK as well, so the sender loop can
                        // send queued items without waiting for the ACK.
                        if (im == null)
                        {
                            im = new IMManager(((McpMessage)args.request).FromUri, ((McpMessage)args.request).CallID, _app, IMManagerStatus.NO, _HttpManager, this);
                            im.isStarter = false;
                            if(((McpMessage)args.request).McpSupportHeader != null && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value != null 
                                && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value.IndexOf("VoiceClip") > -1)
                            {
                                _voiceclip = true;
                            }
                            im.Status = IMManagerStatus.OK;
                            MessengerList.Add(im.ID, im);
                        }
                        else
                        {
                            im.Status = IMManagerStatus.OK;
                        }
                    }
                    UserInfo user_info = ContactManager._Contacts == null ? null : ContactManager._Contacts.GetUserInfo(((McpMessage)args.request).FromUri);

                    // The invite itself settles the contact's voice-clip option: YES when the
                    // caller advertised it, OK otherwise.
                    if (user_info != null && user_info.contact != null)
                    {
                        if (_voiceclip)
                            user_info.contact.m_VoiceClip = OptionType.YES;
                        else
                            user_info.contact.m_VoiceClip = OptionType.OK;
                    }

                    ResponseInvite(((McpMessage)args.request).FromUri
                        , ((McpMessage)args.request).CallID, ((McpMessage)args.request).CSeqNumber, ((McpMessage)args.request).FromUri,_voiceclip);

                    // After answering, a shared-content probe goes out if that option is still N.
                    if (user_info != null && user_info.contact.m_SharedContent == OptionType.N)
                        im.OptionSharedContent();
                }
            }
            else
                ToolsUtility.LogMemory("IMCore.Messenger Get A Chat Request");
        }
        #endregion
        #region ==== OnMethod : IN ====
        /// <summary>
        /// Handles INFO requests by body content: an upgrade-session body turns the chat into a
        /// multi-party one, and an is-composing body is only answered.
        /// </summary>
        private void OnMethod_IN_Request(McpNetEventArgs args)
        {
            if(((McpMessage)args.request).Body.Contains(Element.IN_UPGRADE_SESSION))
            {
                // The URIs parsed from the body are appended to uriList, the manager goes to
                // Trying and re-invites; the sender loop moves it to Error if it stays in Trying
                // for _SendItem_Timeout seconds.
                string[] _uriList = Zenmevio.Client.Net.App.McpResponseBuilder.objResponseBuilder.UpgradeSession(((McpMessage)args.request).Body);
                IMManager im = this.GetIMManager(((McpMessage)args.request).CallID,"");
                if(im == null) return;
                im.MultiParty = true;
                im.Status = IMManagerStatus.Trying;
                im.uriList.AddRange(_uriList);
                im.InviteIM();
            }
            else if(((McpMessage)args.request).Body.Contains(Element.IN_IS_COMPOSING))
                _app.INFO_RSP_IM_UAS(args.request.URI,((McpMessage)args.request).CallID
                    ,((McpMessage)args.request).CSeqNumber);
            else if(((McpMessage)args.request).Body.Contains(Element.IN_IVR_MUTE_PLAYBACK_REQUEST)||((McpMessage)args.request).Body.Contains(Attribute._role,"voice-clip"))
            {
                IMManager im = null;
                lock(MessengerList.SyncRoot)
                {
                    foreach(IMManager evtManager in MessengerList.Values)
                    {
                        if(evtManager.CallID == ((McpMessage)args.request).CallID)
                        {
                            im = evtManager;
                            break;
                        }
                    }
                }
                if(im == null) return; 
            }
        }
        #endregion
        #region ==== OnMethod : C ====
        /// <summary>
        /// A CANCEL is matched against IVR participants by call ID only. The loops do not break, so
        /// when several participants match, the last one seen supplies the URI and session. That
        /// session is removed and two events follow in this order: IVRCancel for the participant,
        /// then IVREnd for the session, both raised after the lock is released.
        /// </summary>
        private void OnMethod_C_Requesst(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = null;
            IMMessengerEventArgs ivr_eventargs = null;

            lock (Messenger.IVRManagerList.SyncRoot)
            {
                // 0 doubles as the no-match marker for the session ID.
                long evtivr = 0;
                foreach (IVRManager evt_ivr in Messenger.IVRManagerList.Values)
                {
                    foreach (IVRUserClass evt_ivr_user in evt_ivr.uri_list)
                    {
                        if (evt_ivr_user.callid == ((McpMessage)args.request).CallID)
                        {
                            ivr_eventargs = new IMMessengerEventArgs();
                            ivr_eventargs.Status = MessengerStatus.IVRCancel;
                            ivr_eventargs.IVRID = evt_ivr._ID;
                            ivr_eventargs.endpoints = evt_ivr_user.uri;
                            ivr_eventargs.ErrorCode = 4322;
                            ivr_eventargs.Message = EventDescription.GetDescription(ivr_eventargs.ErrorCode);
                            evtivr = evt_ivr._ID;
                        }
                    }
                }
                if (evtivr != 0)
                    IVRManagerList.Remove(evtivr.ToString());
                if (evtivr != 0)
                {
                    eventArgs = new IMMessengerEventArgs();
                    eventArgs.IVRID = evtivr;
                    eventArgs.Status = MessengerStatus.IVREnd;
                    eventArgs.ErrorCode = 4304;
                    eventArgs.Message = EventDescription.GetDescription(eventArgs.ErrorCode);
                }
            }
            if (ivr_eventargs != null)
                this.GetMessage(null, ivr_eventargs);
            if (eventArgs != null)
                this.GetMessage(null, eventArgs);
        }
        #endregion
        #region ==== OnMethod : A ====
        /// <summary>
        /// An ACK for a known CallID sets that chat to OK; an unknown CallID is ignored.
        /// </summary>
        private void OnMethod_A_Request(McpNetEventArgs args)
        {
            IMManager im = this.GetIMManager(((McpMessage)args.request).CallID,"");
            if(im != null)
                im.Status = IMManagerStatus.OK;
        }
        #endregion
        #region ==== OnMethod : M ====
        /// <summary>
        /// Handles an incoming text message: replies first, finds or creates the chat, then raises
        /// GetNewMessage with the sender, the decoded nickname and the first text fragment of the
        /// body.
        /// </summary>
        private void OnMethod_M_Request(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            IMManager im = null;
            // The reply is sent before any lookup, so a message from an unknown peer is
            // acknowledged too.
            _app.MSG_RSP(((McpMessage)args.request).FromUri,((McpMessage)args.request).CallID,((McpMessage)args.request).CSeqNumber);
            lock(MessengerList.SyncRoot)
            {
                foreach(IMManager evtmanger in MessengerList.Values)
                {
                    if(evtmanger.CallID == ((McpMessage)args.request).CallID)
                    {
                        im = evtmanger;
                        break;
                    }
                }
                if(im == null)
                {
                    foreach(IMManager evtmanger in MessengerList.Values)
                    {
                        if(evtmanger.toUri == ((McpMessage)args.request).FromUri)
                        {
                            im = evtmanger;
                            break;
                        }
                    }
                }
                // An unknown peer gets a new manager with status NO, marked as not the starter.
                if(im == null)
                {
                    im = new IMManager(((McpMessage)args.request).FromUri, ((McpMessage)args.request).CallID, _app, IMManagerStatus.NO, _HttpManager, this);
                    im.isStarter = false;
                    MessengerList.Add(im.ID,im);
                }
            }
            // A Source header, when present, names the sender in place of the From URI.
            if(((McpMessage)args.request).McpSourceHeader != null)
                eventArgs.endpoints = ((McpHeader)((McpMessage)args.request).McpSourceHeader).Value;
            else
                eventArgs.endpoints = ((McpMessage)args.request).FromUri;

            // The From URI is compared in lowercase, so any letter case of the sip:pg prefix
            // counts as a PG group message.
            if (((McpMessage)args.request).FromUri.ToLower().StartsWith("sip:pg"))
            {
                eventArgs.bIsPGGroupMsg = true;
                eventArgs.sPGGroupUrl = ((McpMessage)args.request).FromUri;
            }
            if (((McpMessage)args.request).Headers[Header.DISPLAY_NAME] != null && ((McpMessage)args.request).Headers[Header.DISPLAY_NAME].Value != null && ((McpMessage)args.request).Headers[Header.DISPLAY_NAME].Value.Length > 0)
            {
                // The display-name header holds Base64 of UTF-8 bytes; Convert.FromBase64String
                // throws FormatException on malformed text, which ends the handler before the
                // event is raised.
                byte[] sNickName = Convert.FromBase64String(((McpMessage)args.request).Headers[Header.DISPLAY_NAME].Value);
                eventArgs.m_sNickName = System.Text.Encoding.UTF8.GetString(sNickName, 0, sNickName.Length);
            }

            eventArgs.multiParty = im.MultiParty;
            eventArgs.ID = int.Parse(im.ID);
            ((McpMessage)args.request).Body.RefreshReader();
            if (((McpMessage)args.request).Body.Read())
            {
                if (((McpMessage)args.request).Body.CurrentFragment.NodeType == System.Xml.XmlNodeType.Text)
                    eventArgs.Message = ((McpMessage)args.request).Body.CurrentFragment.Value.Replace("\r\n", "");
                else
                    eventArgs.Message = string.Empty;
            }
            else
                eventArgs.Message = string.Empty;
            eventArgs.Status = MessengerStatus.GetNewMessage;
            this.GetMessage(null, eventArgs);
        }
        #endregion
        #region ==== OnMethod : BYE ====
        /// <summary>
        /// Answers the BYE, then finds the chat by CallID or by the sender's URI and hands it to
        /// checkQuiteUser, which drops that member from a multi-party chat or ends a one-to-one
        /// chat.
        /// </summary>
        private void OnMethod_B_Request(McpNetEventArgs args)
        {
            _app.RspNotify(((McpMessage)args.request).CallID,((McpMessage)args.request).CSeqNumber
                ,Method.BYE);
            IMManager im = null;
            string fromUri = ((McpMessage)args.request).FromUri;

            im = this.GetIMManager(((McpMessage)args.request).CallID,fromUri);
            if(im == null) return;
            this.checkQuiteUser(im,fromUri);
        }
        #endregion
        #region ==== OnMethod : NTF ====
        /// <summary>
        /// Only NTF requests get a reply; REG requests routed here do not. A group-notify body
        /// yields join and leave entries, each applied to the chat whose toUri equals that group.
        /// The texts for all entries are joined into one MuiltPartyNotify event, raised only if
        /// some text was produced.
        /// </summary>
        private void OnMethod_N_Request(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            if(((McpMessage)args.request).Method == Method.NTF)
                _app.RspNotify(((McpMessage)args.request).CallID,((McpMessage)args.request).CSeqNumber
                    ,Method.NTF);
            if(((McpMessage)args.request).Event == Event.groupnotify)
            {
                NTFGroupChat[] groups = Zenmevio.Client.Net.App.McpResponseBuilder.objResponseBuilder.NTF_Group(((McpMessage)args.request).Body);
                if(groups != null)
                {
                    string g = "";
                    string message = "";

                    for(int i=0;i<groups.Length;i++)
                    {
                        string nickname, prevNickname;
                        lock (MessengerList.SyncRoot)
                        {
                            foreach (IMManager manager in MessengerList.Values)
                            {
                                if (manager.toUri == groups[i].group)
                                {
                                    eventArgs.ID = int.Parse(manager.ID);
                                    // Join: the URI is added once; a text part is appended unless
                                    // it is the local user or the chat's prevUri, as uri, NUL,
                                    // nickname, NUL, nickname followed by description 4324. Two
                                    // joins A and B give both parts back to back with no separator
                                    // between them.
                                    if (groups[i].InOrOut)
                                    {
                                        if (!manager.uriList.Contains(groups[i].uri))
                                            manager.uriList.Add(groups[i].uri);
                                        if (groups[i].uri != ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri & groups[i].uri != manager.prevUri)
                                        {
                                            eventArgs.endpoints = "1";
                                            nickname = Common.GetNickNameFromUri(groups[i].uri);

                                            message = message + groups[i].uri + "\0" + nickname + "\0" + nickname + EventDescription.GetDescription(4324);
                                        }
                                        manager.MultiParty = true;
                                    }
                                    else
                                    {
                                        // Leave: checkQuiteUser runs first and the URI is then
                                        // removed. With two URIs left the chat becomes one-to-one
                                        // and re-invites; with one left the method returns at
                                        // once, raising no event even for text already collected.
                                        if (manager.uriList.Contains(groups[i].uri))
                                        {
                                            eventArgs.endpoints = "0";
                                            checkQuiteUser(manager, groups[i].uri);
                                            manager.uriList.Remove(groups[i].uri);
                                            if (manager.uriList.Count == 2)
                                            {
                                                manager.MultiParty = false;
                                                manager.InviteIM();
                                            }
                                            if (manager.uriList.Count == 1)
                                                return;
                                            prevNickname = Common.GetNickNameFromUri(groups[i].uri);

                                            message = message + groups[i].uri + "\0" + prevNickname + "\0" + prevNickname + EventDescription.GetDescription(4326);
                                        }
                                    }
                                }
                            }
                        }
                        g = g + groups[i].group + ";";
                    }
                    if(g.EndsWith(";"))
                        g = g.Remove(g.Length-1,1);
                    // ID and endpoints hold the values from the last entry that matched a chat,
                    // since one event object is reused for every entry.
                    eventArgs.Status = MessengerStatus.MuiltPartyNotify;
                    eventArgs.Message = message;
                    if(message != "")
                        this.GetMessage(null,eventArgs);
                }
            }
        }
        #endregion
        #region ==== OnMethod : O ====
        /// <summary>
        /// Handles an incoming capability probe. The chat is found by CallID or sender URI; failing
        /// that, by a chat whose toUri equals the Source header value, which then adopts this
        /// CallID and the sender as target; failing that, a new one is created. A voice-clip probe
        /// is parsed and answered, while a shared-content probe only updates the contact.
        /// </summary>
        private void OnMethod_O_Request(McpNetEventArgs args)
        {
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            IMManager im = this.GetIMManager(((McpMessage)args.request).CallID,((McpMessage)args.request).FromUri);
            if(im == null)
            {
                lock (MessengerList.SyncRoot)
                {
                    if (im == null && ((McpMessage)args.request).McpSourceHeader != null)
                    {
                        foreach (IMManager evtmanger in MessengerList.Values)
                        {
                            if (evtmanger.toUri == ((McpHeader)((McpMessage)args.request).McpSourceHeader).Value)
                            {
                                im = evtmanger;
                                im.CallID = ((McpMessage)args.request).CallID;
                                im.toUri = ((McpMessage)args.request).FromUri;
                                im.MultiParty = false;
                                break;
                            }
                        }
                    }
                    if (im == null)
                    {
                        im = new IMManager(((McpMessage)args.request).FromUri, ((McpMessage)args.request).CallID, _app, IMManagerStatus.NO, true, _HttpManager, this);
                        MessengerList.Add(im.ID, im);
                    }
                }
            }
            // toUri is set to the sender in every case, including for a chat found by CallID.
            im.toUri = ((McpMessage)args.request).FromUri;

            UserInfo user_info = ContactManager._Contacts == null ? null : ContactManager._Contacts.GetUserInfo(((McpMessage)args.request).FromUri);
            // Without a Support header, neither capability branch runs.
            if(((McpMessage)args.request).McpSupportHeader != null && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value.IndexOf("VoiceClip") > -1)
            {
                VoiceClipOption vco = VoiceClipBuilder.OptionsVoiceClipBuilder.ParseResponse(((McpMessage)args.request).Body);

                if (user_info != null && user_info.contact != null)
                {
                    eventArgs.Status = MessengerStatus.VoiceClipOption;
                    // Voice clips count as YES only when the peer's type list contains the
                    // configured voice_clip_encoding; a missing list or another encoding gives OK.
                    if( vco.Types != null && vco.Types.IndexOf(ToolsUtility._systemConfig.Parameters.voice_clip_encoding) > -1)
                        user_info.contact.m_VoiceClip = OptionType.YES;
                    else
                        user_info.contact.m_VoiceClip = OptionType.OK;
                }
                // The answer is sent even when the contact is unknown; only the contact update
                // depends on the lookup.
                _app.SendOption_VoiceClip_Resp_UAS(((McpMessage)args.request).FromUri,((McpMessage)args.request).CallID,((McpMessage)args.request).CSeqNumber);
            }
            else if(((McpMessage)args.request).McpSupportHeader != null && ((McpHeader)((McpMessage)args.request).McpSupportHeader).Value.IndexOf("ShareContent") > -1)
            {
                // No answer is sent for a shared-content probe in this branch, only the contact is
                // updated.
                eventArgs.Status = MessengerStatus.SharedContentOption;
                if(user_info != null && user_info.contact != null)
                    user_info.contact.m_SharedContent = OptionType.YES;
            }
            eventArgs.endpoints = ((McpMessage)args.request).FromUri;
            eventArgs.ID = int.Parse(im.ID);
            // Status stays Null when neither capability matched, and then no event is raised.
            if(eventArgs.Status != MessengerStatus.Null)
                this.GetMessage(null,eventArgs);
        }
        #endregion
        #endregion
        #region Public
        /// <summary>
        /// Looks up a chat by CallID first and, only if none matches and sURI is not empty, by
        /// toUri; it never creates one and returns null on no match. Each scan takes the first hit
        /// in hash-table order.
        /// </summary>
        public IMManager GetIMManager(long nCallID,string sURI)
        {
            IMManager im = null;
            lock(MessengerList.SyncRoot)
            {
                foreach(IMManager evtManager in MessengerList.Values)
                {
                    if(evtManager.CallID == nCallID)
                    {
                        im = evtManager;
                        break;
                    }
                }
                if(im == null && sURI != "")
                {
                    foreach(IMManager evtManager in MessengerList.Values)
                    {
                        if(evtManager.toUri == sURI)
                        {
                            im = evtManager;
                            break;
                        }
                    }
                }
            }
            return im;
        }

        /// <summary>
        /// Returns the chat targeting toUri, creating one with a fresh call ID and status NO when
        /// none exists, and makes sure the sender thread is running.
        /// </summary>
        public IMManager GetIMManager(string toUri)
        {
            IMManager im = null;
            lock(MessengerList.SyncRoot)
            {
                foreach(IMManager evtManager in MessengerList.Values)
                {
                    if(evtManager.toUri == toUri)
                    {
                        im = evtManager;
                        break;
                    }
                }
            }
            if(im == null)
            {
                long nCallID = Common.GetCallID();
                im = new IMManager(toUri,nCallID,_app,IMManagerStatus.NO,this._HttpManager,this);
                lock (MessengerList.SyncRoot)
                {
                    MessengerList.Add(im.ID, im);
                }
            }
            if (this._trdSendMsg == null)
            {
                this._trdSendMsg = new Thread(new ThreadStart(this.SendMessageFunction));
                this._trdSendMsg.Start();
            }

            return im;
        }

        /// <summary>
        /// Always creates a new multi-party chat for the given URIs with a fresh call ID; no
        /// existing chat is reused.
        /// </summary>
        public IMManager GetIMManager(string[] toUri)
        {
            long nCallID = Common.GetCallID();
            IMManager im = new IMManager(toUri,nCallID,_app,IMManagerStatus.NO,this._HttpManager,this);
            lock(MessengerList.SyncRoot)
            {
                MessengerList.Add(im.ID,im);
            }
            if(this._trdSendMsg == null)
            {
                this._trdSendMsg = new Thread(new ThreadStart(this.SendMessageFunction));
                this._trdSendMsg.Start();
            }
            ToolsUtility.LogMemory("IMCore.Messenger GetIMManager Multiparty");
            return im;
        }

        /// <summary>
        /// Removes a chat by its ID key; Hashtable.Remove ignores an ID that is not present.
        /// </summary>
        public void DisposeIMManager(string ID)
        {
            lock (MessengerList.SyncRoot)
            {
                MessengerList.Remove(ID);
            }
        }

        /// <summary>
        /// Creates an outgoing IVR session for the given URIs, registers it by _ID and starts the
        /// sender thread, whose loop handles the session once IVRTIMEOUT seconds have passed.
        /// </summary>
        public IVRManager GetIVRManager(string[] uri_list)
        {
            IVRManager ivr = new IVRManager(_app, uri_list);
            lock (Messenger.IVRManagerList.SyncRoot)
            {
                IVRManagerList.Add(ivr._ID.ToString(), ivr);
            }
            if (this._trdSendMsg == null)
            {
                this._trdSendMsg = new Thread(new ThreadStart(this.SendMessageFunction));
                this._trdSendMsg.Start();
            }

            ToolsUtility.LogMemory("IMCore.Messenger GetIVRManager");
            return ivr;
        }

        /// <summary>
        /// 发送离线消息
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <param name="msg">消息</param>
        /// <returns>CallID</returns>	
        public long SendOfflineMessage(string uri, string msg)
        {
            // Each offline message gets a fresh call ID that is returned to the caller and tied to
            // no chat.
            long nCallID = Common.GetCallID();
            _app.MSG_SendOfflineMessage(uri, nCallID, msg);
            return nCallID;
        }
        #endregion
        #region VoiceClipNotify
        /// <summary>
        /// Matches a voice-clip upload notification to a chat by CallID compared as text, then by
        /// URI, and creates an OK chat for the URI if neither matches. On UploadOK with a URL the
        /// clip info is sent or parked through SendShareContent; the event then always goes on to
        /// ShareContentChanged with e.ID set.
        /// </summary>
        private void _HttpManager_VoiceClipNotifyEvent(object sender,ShareContentEventArgs e)
        {
            if(this.ShareContentChanged != null)
            {
                IMManager im = null;
                lock(MessengerList.SyncRoot)
                {
                    foreach(IMManager evtmanager in MessengerList.Values)
                    {
                        if(evtmanager.CallID.ToString() == e.CallID.ToString())
                        {
                            im = evtmanager;
                            break;
                        }
                    }
                    if(im == null)
                    {
                        foreach(IMManager evtmanager in MessengerList.Values)
                        {
                            if(evtmanager.toUri.ToString() == e.uri)
                            {
                                im = evtmanager;
                                break;
                            }
                        }
                    }
                    if(im == null)
                    {
                        im = new IMManager(e.uri,e.CallID,_app,IMManagerStatus.OK,_HttpManager,this);
                        im.isStarter = false;
                        MessengerList.Add(im.ID,im);
                    }
                }
                e.ID = im.ID;
                if(e.StatusType == ShareContentEventType.UploadOK)
                {
                    if(e.url != null && e.url != "")
                        SendShareContent(im,e);
                }
                this.ShareContentChanged(null,e);
            }
        }

        #endregion
        #region ==== FilesShare ====
        /// <summary>
        /// Uses the same matching as the voice-clip handler. Before forwarding, a non-empty
        /// m_sSoUir replaces e.uri, and for UploadOK an empty e.uri falls back to the chat's toUri,
        /// so the link is sent to the chat's peer.
        /// </summary>
        private void _HttpManager_ShareContentNotify(object sender, ShareContentEventArgs e)
        {
            if (this.ShareContentChanged != null)
            {
                IMManager im = null;
                lock (MessengerList.SyncRoot)
                {
                    foreach (IMManager evtmanager in MessengerList.Values)
                    {
                        if (evtmanager.CallID.ToString() == e.CallID.ToString())
                        {
                            im = evtmanager;
                            break;
                        }
                    }
                    if (im == null)
                    {
                        foreach (IMManager evtmanager in MessengerList.Values)
                        {
                            if (evtmanager.toUri.ToString() == e.uri)
                            {
                                im = evtmanager;
                                break;
                            }
                        }
                    }
                    if (im == null)
                    {
                        im = new IMManager(e.uri, e.CallID, _app, IMManagerStatus.OK,_HttpManager,this);
                        im.isStarter = false;
                        MessengerList.Add(im.ID, im);
                    }
                }
                if (e.m_sSoUir != null && e.m_sSoUir != "")
                    e.uri = e.m_sSoUir;
                e.ID = im.ID;
                e.multiParty = im.MultiParty;
                if (e.StatusType == ShareContentEventType.UploadOK)
                {
                    if (e.uri == null || e.uri == "")
                        e.uri = im.toUri;
                    if (e.url != null && e.url != "")
                        SendShareContent(im, e);
                }
                this.ShareContentChanged(null, e);
            }
        }
        /// <summary>
        /// Sends or parks a finished upload by the chat's status: OK sends file or voice-clip info
        /// in the chat, Offline sends an offline message with the link, SMS a WAP push, NO
        /// re-invites and parks, Trying parks, Error drops. Parked entries go to _ShareContentList
        /// keyed by fileid, where Hashtable.Add throws if that fileid is already parked; the sender
        /// loop delivers or drops them.
        /// </summary>
        private void SendShareContent(IMManager im, ShareContentEventArgs e)
        {
            switch (im.Status)
            {
                // ==== good - 正常状态 ====
                case IMManagerStatus.OK:
                    if (e.type == SendItemType.File)
                        _app.ShareContent(e.uri, im.CallID, e.filename, e.size, e.url);
                    else
                        _app.SendVoiceClipInfo(e.uri, im.CallID, e.filename, e.size, e.url);
                    break;

                // ==== unknown - 可能不在线的状态 ====
                case IMManagerStatus.Offline:
                    _app.MSG_SendOfflineMessage(e.uri, Common.GetCallID(), StringTable.StringTable.FileShare.FileSMSText + e.url);
                    break;

                case IMManagerStatus.SMS:
                    _app.MSG_SendWapPush(e.uri, Common.GetCallID(), e.filename, e.url, e.size, "");
                    break;

                // ==== modified - 需要到达好状态的状态 ====	
                case IMManagerStatus.NO:
                    im.InviteIM();
                    // The entry keeps the chat in obj so the sender loop can read its status on
                    // each pass.
                    lock (this._ShareContentList.SyncRoot)
                    {
                        e.obj = im;
                        // The park time is stored as text by DateTime.Now.ToString and read back
                        // by DateTime.Parse in the sender loop, both in the current culture.
                        e.tag = DateTime.Now.ToString();
                        this._ShareContentList.Add(e.fileid.ToString(), e);
                    }
                    break;
                case IMManagerStatus.Error:
                    break;
                case IMManagerStatus.Trying:
                    lock (this._ShareContentList.SyncRoot)
                    {
                        e.obj = im;
                        e.tag = DateTime.Now.ToString();
                        this._ShareContentList.Add(e.fileid.ToString(), e);
                    }
                    break;

            }	
        }
        #endregion
        /// <summary>
        /// Applies a departure. In a multi-party chat the URI is removed; with two URIs left the
        /// chat sends BYE, goes to NO, leaves multi-party mode and sets prevUri and toUri to the
        /// remaining URI that is not the local user. For uriList of me, A and B with B leaving,
        /// both become A. With one URI left it sends BYE and retargets at prevUri if set. A
        /// one-to-one chat goes to NO and raises IMEnd.
        /// </summary>
        private void checkQuiteUser(IMManager im,string uri)
        {
            // Returns before any state change when GetMessage has no subscriber.
            if(this.GetMessage == null) return;
            IMMessengerEventArgs eventArgs = new IMMessengerEventArgs();
            if(im.MultiParty)
            {
                im.uriList.Remove(uri);
                if(im.uriList.Count == 2 )
                {
                    im.SendBye();
                    im.Status = IMManagerStatus.NO;
                    im.MultiParty = false;
                    foreach( string luri in im.uriList)
                    {
                        if (luri != ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)
                        {
                            im.prevUri = luri;
                            im.toUri = luri;
                        }
                    }
                }	
                if ( im.uriList.Count  == 1)
                {
                    im.SendBye();
                    im.Status = IMManagerStatus.NO;
					im.MultiParty = false;
                    if (im.prevUri != null)
                        im.toUri = im.prevUri;
                }
            }
            else
            {
                im.Status = IMManagerStatus.NO;
                eventArgs.ID = int.Parse(im.ID);
                eventArgs.multiParty = im.MultiParty;
                eventArgs.Status = MessengerStatus.IMEnd;
                this.GetMessage(null,eventArgs);		
            }

        }

        #region MessageSender
        #region ==== Object ====
        /// <summary>
        /// Queues a message or file item and starts the sender thread if none runs. The item is
        /// sent once its chat reaches OK or rerouted by the chat's status; a cseq of 0 or -1 marks
        /// it as not yet sent.
        /// </summary>
        internal void AddSendItem(MessageStruct senditem)
        {
            lock (this._SendItemList.SyncRoot)
            {
                this._SendItemList.Add(senditem);
            }
            if (this._trdSendMsg == null)
            {
                this._trdSendMsg = new Thread(new ThreadStart(this.SendMessageFunction));
                this._trdSendMsg.Start();
            }
        }

        /// <summary>
        /// Runs one pass per second while registration is Running or ReConnProcess. Each pass,
        /// under the queue lock, sends or reroutes queued items by chat status, adjusts one-to-one
        /// chat status from contact presence and removes items marked sent; it then delivers or
        /// expires parked share-content entries and expires IVR sessions older than IVRTIMEOUT.
        /// When registration leaves those stages the loop ends and clears _trdSendMsg.
        /// </summary>
        internal void SendMessageFunction()
        {
            while (ManagerInstance.IMCoreNetClient.GetRegistrationManager().RegistrationStage == RegistrationStage.Running || ManagerInstance.IMCoreNetClient.GetRegistrationManager().RegistrationStage == RegistrationStage.ReConnProcess)
            {
                lock (this._SendItemList.SyncRoot)
                {
                    foreach (MessageStruct item in this._SendItemList)
                    {
                        // OK resets the chat's _TIMEOUT to 0. An unsent item takes the chat's next
                        // CSeq: text goes out through MSG_SendMSG and waits for
                        // OnMethod_M_Response to mark it sent, while a file is handed to SendFile
                        // and counts as sent at once. The CSeq and send time are stored for
                        // matching and the timeout.
                        if (item.manager.Status == IMManagerStatus.OK)
                        {
                            item.manager._TIMEOUT = 0;
                            if (item.cseq == 0 || item.cseq == -1)
                            {
                                int _cur_cseq = item.manager.GetNextNumber();
                                if (item.message != null)
                                    _app.MSG_SendMSG(item.manager.toUri, item.SaveHistory, item.message, item.manager.CallID, _cur_cseq);
                                else
                                {
                                    // The boolean passed to SendFile here is false for multi-party
                                    // chats and true for one-to-one chats.
                                    if (item.manager.MultiParty)
                                        _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, false,ExBool.False);
                                    else
                                        _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, true,ExBool.False);
                                    item.sendSuccess = true;
                                }
                                item.cseq = _cur_cseq;
                                item.sendTime = DateTime.Now;
                            }
                            else if (item.sendSuccess == false)
                            {
                                TimeSpan ts = DateTime.Now - item.sendTime;
                                // Text still unacknowledged after _SendItem_Timeout seconds raises
                                // SendError with code 4316 and the text, and is marked sent so it
                                // leaves the queue; a file item is handed to SendFile again with a
                                // fresh CSeq and marked sent.
                                if (ts.TotalSeconds >= _SendItem_Timeout)
                                {
                                    if (item.message != null)
                                    {
                                        if (this.GetMessage != null)
                                        {
                                            IMMessengerEventArgs args = new IMMessengerEventArgs();
                                            args.ID = int.Parse(item.manager.ID);
                                            if (item.message != null)
                                            {
                                                args.Message = item.message;
                                                args.ErrorCode = 4316;
                                            }
                                            else
                                            {
                                                args.Message = null;
                                                args.ErrorCode = 4114;
                                            }
                                            args.multiParty = item.manager.MultiParty;
                                            args.Status = MessengerStatus.SendError;
                                            args.endpoints = item.manager.toUri;
                                            item.sendSuccess = true;
                                            if (args.Message != null)
                                                this.GetMessage(null, args);
                                        }
                                    }
                                    else
                                    {
                                        int _cur_cseq = item.manager.GetNextNumber();
                                        if (item.manager.MultiParty)
                                            _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, false, ExBool.False);
                                        else
                                            _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, false, ExBool.False);
                                        item.sendSuccess = true;
                                    }
                                }
                            }
                        }
                        //============================ Invite - 错误处理 ==================
                        //============================ Invite - 超过尝试时间 ==============
                        else if (item.manager.Status == IMManagerStatus.Error)
                        {
                            // Error: with _TIMEOUT at 0 the chat says BYE, otherwise the counter
                            // is decremented and the chat re-invites. Text items stay queued,
                            // while file items are handed to SendFile and marked sent.
                            if (item.manager._TIMEOUT == 0)
                                item.manager.Bye();
                            else
                            {
                                item.manager._TIMEOUT--;
                                item.manager.InviteIM();
                            }
                            if (item.message == null)
                            {
                                int _cur_cseq = item.manager.GetNextNumber();
                                if (item.manager.MultiParty)
                                    _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, false, ExBool.False);
                                else
                                    _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, _cur_cseq, item.fileid, false, ExBool.False);
                                item.sendSuccess = true;
                            }
                        }
                        else if (item.manager.Status == IMManagerStatus.Trying)
                        {
                            // Trying: a chat that entered Trying at least _SendItem_Timeout
                            // seconds ago moves to Error, which the next pass handles.
                            TimeSpan ts = DateTime.Now - item.manager._dtStartTrying;
                            if (ts.TotalSeconds >= _SendItem_Timeout)
                                item.manager.Status = IMManagerStatus.Error;
                        }
                        //============================ SMS ================================
                        else if (item.manager.Status == IMManagerStatus.SMS)
                        {
                            // SMS and Offline reroute only for one-to-one chats: text goes by
                            // SendSMS or as an offline message with a fresh call ID, and files go
                            // to SendFile with ExBool.True or ExBool.Unknown, keeping the item's
                            // stored cseq. Multi-party items in these states stay queued.
                            if (!item.manager.MultiParty)
                            {
                                if (item.message != null)
                                {
                                    _app.SendSMS(Common.GetCallID(), item.manager.toUri, item.message);
                                    item.sendSuccess = true;
                                }
                                else
                                {
                                    _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, item.cseq, item.fileid, false, ExBool.True);
                                    item.sendSuccess = true;
                                }
                            }
                        }
                        else if (item.manager.Status == IMManagerStatus.Offline)
                        {
                            if (!item.manager.MultiParty)
                            {
                                if (item.message != null)
                                {
                                    _app.MSG_SendOfflineMessage(item.manager.toUri, Common.GetCallID(), item.message);
                                    item.sendSuccess = true;
                                }
                                else
                                {
                                    _HttpManager.SendFile(item.uri, item.filename, item.filestream, item.size, item.manager.ID, item.manager.CallID, item.cseq, item.fileid, false, ExBool.Unknown);
                                    item.sendSuccess = true;
                                }
                            }
                        }
                    }
                    //============================ Check Status ================================
                    lock (MessengerList.SyncRoot)
                    {
                        foreach (IMManager manager in MessengerList.Values)
                        {
                            if (manager.IsPGGroupChat)
                            {
                            }
                            else if (manager.MultiParty)
                            {
                            }
                            else
                            {
                                // PG group and multi-party chats are skipped. For a known contact,
                                // an online contact returns an SMS or Offline chat to NO, and an
                                // offline contact moves the chat to SMS if AcceptSMS is OK, else
                                // to Offline, with a fresh call ID; these offline assignments
                                // repeat on every pass.
                                UserInfo userinfo = ContactManager._Contacts.GetUserInfo(manager.toUri);
                                if(userinfo != null)
                                {
                                    if (userinfo.contact._statuType != StatusType.offline)
                                        if (manager.Status == IMManagerStatus.SMS)
                                            manager.Status = IMManagerStatus.NO;
                                    if (userinfo.contact._statuType != StatusType.offline)
                                        if (manager.Status == IMManagerStatus.Offline)
                                            manager.Status = IMManagerStatus.NO;

                                    if (userinfo.contact._statuType == StatusType.offline && userinfo.contact.AcceptSMS == RelationStatus.OK)
                                        {
                                            manager.Status = IMManagerStatus.SMS;
                                            manager.CallID = Common.GetCallID();
                                        }
                                    if (userinfo.contact._statuType == StatusType.offline && userinfo.contact.AcceptSMS != RelationStatus.OK)
                                        {
                                            manager.Status = IMManagerStatus.Offline;
                                            manager.CallID = Common.GetCallID();
                                        }
                                }
                            }
                        }
                    }
                    // Sent items are collected first and removed after the scan, because removing
                    // from an ArrayList inside its foreach makes the enumerator throw
                    // InvalidOperationException.
                    ArrayList tmp_array = new ArrayList();
                    foreach (MessageStruct item in this._SendItemList)
                    {
                        if (item.sendSuccess)
                            tmp_array.Add(item);
                    }
                    foreach (MessageStruct item in tmp_array)
                        this._SendItemList.Remove(item);
                }
                // Parked share-content entries at least _SendItem_Timeout seconds old are dropped;
                // the rest are sent when their chat is OK, turned into an offline message or an
                // SMS with the link when Offline or SMS, dropped on Error, and kept while NO or
                // Trying. Keys are removed after the scan for the same enumeration reason.
                lock (this._ShareContentList.SyncRoot)
                {
                    ArrayList tmpDelAr = new ArrayList();
                    foreach (string evtkey in this._ShareContentList.Keys)
                    {
                        ShareContentEventArgs args = this._ShareContentList[evtkey] as ShareContentEventArgs;
                        IMManager im = args.obj as IMManager;
                        DateTime dt = DateTime.Parse(args.tag);
                        TimeSpan ts = DateTime.Now - dt;
                        if (ts.TotalSeconds >= _SendItem_Timeout)
                            tmpDelAr.Add(evtkey);
                        else
                        {
                            switch (im.Status)
                            {
                                case IMManagerStatus.OK:
                                    if (args.type == SendItemType.File)
                                        _app.ShareContent(args.uri, im.CallID, args.filename, args.size, args.url);
                                    else
                                        _app.SendVoiceClipInfo(args.uri, im.CallID, args.filename, args.size, args.url);
                                    tmpDelAr.Add(evtkey);
                                    break;

                                // ==== unknown - 可能不在线的状态 ====
                                case IMManagerStatus.Offline:
                                    _app.MSG_SendOfflineMessage(args.uri, Common.GetCallID(), StringTable.StringTable.FileShare.FileSMSText + args.url);
                                    // Offline and SMS entries are removed once the link is sent.
                                    tmpDelAr.Add(evtkey);
                                    break;

                                case IMManagerStatus.SMS:
                                    _app.SendSMS(Common.GetCallID(), args.uri, StringTable.StringTable.FileShare.FileSMSText + args.url);
                                    tmpDelAr.Add(evtkey);
                                    break;
                                // ==== modified - 需要到达好状态的状态 ====	
                                case IMManagerStatus.NO:
                                    break;
                                case IMManagerStatus.Error:
                                    tmpDelAr.Add(evtkey);
                                    break;
                                case IMManagerStatus.Trying:
                                    break;
                            }
                        }
                    }
                    foreach (string del_key in tmpDelAr)
                        this._ShareContentList.Remove(del_key);
                    tmpDelAr = null;
                }

                lock (Messenger.IVRManagerList.SyncRoot)
                {
                    ArrayList evtArNeedDel = new ArrayList();
                    foreach (IVRManager evtivr in Messenger.IVRManagerList.Values)
                    {
                        // A session at least IVRTIMEOUT seconds old is removed after the scan. If
                        // this side is the starter, Start is called; a result of 0, or not being
                        // the starter, reports IVRTimeout with the session URI, and a nonzero
                        // result reports IVRStart.
                        TimeSpan ts = DateTime.Now - evtivr._StartTime;
                        if (ts.TotalSeconds >= IVRTIMEOUT)
                        {
                            evtArNeedDel.Add(evtivr._ID.ToString());
                            int _startresult = 0;
                            if (evtivr.isStarter)
                                _startresult = evtivr.Start();
                            if (_startresult == 0)
                            {
                                if (GetMessage != null)
                                {
                                    IMMessengerEventArgs eventargs = new IMMessengerEventArgs();
                                    eventargs.IVRID = (int)evtivr._ID;
                                    eventargs.endpoints = evtivr.GetIVRSessionUri();
                                    eventargs.Status = MessengerStatus.IVRTimeout;
                                    eventargs.ErrorCode = 4318;
                                    eventargs.Message = EventDescription.GetDescription(eventargs.ErrorCode);
                                    // These events are raised while the IVR registry lock is held;
                                    // a handler on this thread can reenter the registry, but other
                                    // threads wait until the handler returns.
                                    this.GetMessage(null, eventargs);
                                }
                            }
                            else
                            {
                                if (this.GetMessage != null)
                                {
                                    IMMessengerEventArgs eventargs = new IMMessengerEventArgs();
                                    eventargs.IVRID = (int)evtivr._ID;
                                    eventargs.Status = MessengerStatus.IVRStart;
                                    eventargs.ErrorCode = 4320;
                                    eventargs.Message = EventDescription.GetDescription(eventargs.ErrorCode);
                                    this.GetMessage(null, eventargs);
                                }
                            }
                        }
                    }
                    foreach (string evttmpStrkey in evtArNeedDel)
                        IVRManagerList.Remove(evttmpStrkey);
                }

                // One-second pause between passes, so each timeout above fires up to about a
                // second late; a 30 second limit fires between 30 and roughly 31 seconds.
                Thread.Sleep(1000);
            }
            // Clearing the field lets the next AddSendItem, GetIMManager, GetIVRManager or IVR
            // invite start a new thread.
            this._trdSendMsg = null;
            ToolsUtility.LogWriter("Messenger", "Messenger Handler Completed");
        }

        /// <summary>
        /// Answers an INVITE with 100 and then 200 for an IM session, 10 ms apart and always in
        /// that order; only the 200 carries the voice-clip flag, and both go to source_uri.
        /// </summary>
        private void ResponseInvite(string uri,long callid,int cseq, string source_uri, bool bVoiceClip)
        {
            _app.INVITE_RSP(100, source_uri, callid, cseq, SipcApp.SessionType.IM, false);
            Thread.Sleep(10);
            _app.INVITE_RSP(200, source_uri, callid, cseq, SipcApp.SessionType.IM, bVoiceClip);
        }
        #endregion
        #endregion
    }
}
