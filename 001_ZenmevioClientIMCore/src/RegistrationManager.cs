using System;
using System.Net;
using System.Threading;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;

namespace Zenmevio.Client.IMCore
{
    /// <summary>
    /// Logs the user in and out. A login runs navigation config, sign-in credential (subscribing a
    /// number the service does not know), TCP connection to the config's sipc-proxy and REGISTER,
    /// then subscribes to presence and fetches the profile, contact list, permissions and PG group
    /// list. A dropped connection is registered again after RECONNECT_TIMEOUT seconds, a login of
    /// the same number elsewhere ends this one. Each step raises RegistrationStageChanged.
    /// </summary>
    public class RegistrationManager : ManagerBase
    {
        private NetClient _netClient;
        private HttpManager _httpManager;
        private Messenger _messenger;
        private ContactManager _contactManager;

        private RegistrationStage _enmStage = RegistrationStage.Initialized;
        private object _objStageLocker = new object();
        /// <summary>
        /// Set while the socket of a login or reconnection is being opened; socket stages outside
        /// it only matter while Running.
        /// </summary>
        private bool _blnConnecting = false;
        /// <summary>
        /// Profile of a number the service has just subscribed, sent once its credential is known.
        /// </summary>
        private UserInfo _objNewUserInfo = null;
        private ManualResetEvent _objUnRegistered = new ManualResetEvent(false);
        /// <summary>
        /// Set to stop a reconnection waiting for its next attempt.
        /// </summary>
        private ManualResetEvent _objStopReconnect = new ManualResetEvent(false);
        private bool _blnShutDown = false;
        /// <summary>
        /// Set once a reconnection has signed in again for a new credential.
        /// </summary>
        private bool _blnSignedInAgain = false;
        /// <summary>
        /// Stops the network after a login elsewhere or a failure; a new login waits for it.
        /// </summary>
        private Thread _trdStop = null;

        private RegistrationStageEventHandler _registrationStageChanged;
        public event RegistrationStageEventHandler RegistrationStageChanged
        {
            add
            {
                lock (this)
                {
                    _registrationStageChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _registrationStageChanged -= value;
                }
            }
        }

        internal RegistrationManager(NetClient p_objNetClient, HttpManager p_objHttpManager, Messenger p_objMessenger, ContactManager p_objContactManager)
        {
            Type = ManagerType.RegistrationManager;
            _app = ManagerInstance.SipcAppHelper;
            _netClient = p_objNetClient;
            _httpManager = p_objHttpManager;
            _messenger = p_objMessenger;
            _contactManager = p_objContactManager;
            _httpManager.HttpTransEvent += new HttpEventHandler(_httpManager_HttpTransEvent);
            _app.OnSocketStageChanged += new AppStageHandler(_app_OnSocketStageChanged);
            _netClient.OnIMCorePulse += new EventHandler(_netClient_OnIMCorePulse);
            NetworkMonitor.OnConnStatusChange += new NetowkMonitorEventHandler(NetworkMonitor_OnConnStatusChange);
        }

        public RegistrationStage RegistrationStage
        {
            get
            {
                lock (_objStageLocker)
                {
                    return _enmStage;
                }
            }
        }

        /// <summary>
        /// Starts a login with the number of the application config; from Initialized or Error only.
        /// </summary>
        public void Login()
        {
            lock (_objStageLocker)
            {
                if (_enmStage != RegistrationStage.Initialized && _enmStage != RegistrationStage.Error)
                    return;
                _enmStage = RegistrationStage.LoginProcess;
            }
            if (_trdStop != null)
                _trdStop.Join();
            _blnShutDown = false;
            _objStopReconnect.Reset();
            _objNewUserInfo = null;
            _mthRaise(RegistrationStage.Initialized, RegistrationStage.LoginProcess, RegistrationManagerEvent.LoginStarted, string.Empty);
            ManagerInstance.HttpAppHelper.Activate();
            NetworkMonitor.Activate();
            _mthRaise(RegistrationStage.LoginProcess, RegistrationStage.LoginProcess, RegistrationManagerEvent.GetConfigStarted, string.Empty);
            _httpManager.GetConfig();
        }

        /// <summary>
        /// Subscribes the number after SubscribeNeeded, then signs in and logs in.
        /// </summary>
        public void Subscribe(string p_strNickName, GenderType p_enmGenderType)
        {
            if (RegistrationStage != RegistrationStage.SubscribeProcess)
                return;
            _objNewUserInfo = new UserInfo();
            _objNewUserInfo.contact._nickName = p_strNickName;
            _objNewUserInfo.contact._genderType = p_enmGenderType;
            _httpManager.SubscribeIIC(p_strNickName, p_enmGenderType);
        }

        /// <summary>
        /// Unregisters a running login and stops the network; the stage returns to Initialized.
        /// </summary>
        public void Logout()
        {
            RegistrationStage enmPrevious = RegistrationStage;
            if (enmPrevious == RegistrationStage.Initialized)
                return;
            _mthSetStage(RegistrationStage.Initialized);
            _objStopReconnect.Set();
            if (enmPrevious == RegistrationStage.Running)
            {
                _objUnRegistered.Reset();
                McpRequest objRequest = _mthRegisterRequest(McpRequestBuilder.objRequestBuilder.REG1());
                objRequest.Headers.Add(new McpExpiresHeader(0));
                _app.Send(objRequest);
                // The sender drops what is still queued when it stops, so the unregister is
                // given time to go out and be answered.
                _objUnRegistered.WaitOne(5000, false);
            }
            _mthStop();
            _mthRaise(enmPrevious, RegistrationStage.Initialized, RegistrationManagerEvent.Logouted, string.Empty);
        }

        /// <summary>
        /// Ends the login at once; safe to call more than once.
        /// </summary>
        public void ShutDown()
        {
            if (_blnShutDown)
                return;
            _blnShutDown = true;
            _mthSetStage(RegistrationStage.Initialized);
            _objStopReconnect.Set();
            try
            {
                _mthStop();
            }
            catch { }
        }

        internal override void Handler(McpNetEventArgs args)
        {
            if (!args.IsResponse)
            {
                // The service ends this login when the number logs in elsewhere.
                if (args.request.Method == Method.BN && args.eventType == Event.registration && RegistrationStage != RegistrationStage.Initialized)
                {
                    RegistrationStage enmPrevious = RegistrationStage;
                    _mthSetStage(RegistrationStage.Initialized);
                    _objStopReconnect.Set();
                    _mthStopOnThread();
                    _mthRaise(enmPrevious, RegistrationStage.Initialized, RegistrationManagerEvent.ForceExited, string.Empty);
                }
                return;
            }
            if (args.response.Method != Method.REGISTER)
                return;
            if (args.request != null && args.request.McpExpiresHeader != null && args.request.McpExpiresHeader.Value == "0")
            {
                _objUnRegistered.Set();
                return;
            }
            RegistrationStage enmStage = RegistrationStage;
            if (enmStage != RegistrationStage.LoginProcess && enmStage != RegistrationStage.ReConnProcess)
                return;
            if (args.status != 200)
            {
                // The service may have dropped the credential a reconnection reuses.
                if (enmStage == RegistrationStage.ReConnProcess && !_blnSignedInAgain)
                {
                    _blnSignedInAgain = true;
                    _mthSignIn();
                    return;
                }
                _mthFail(RegistrationManagerEvent.RegError, args.status.ToString());
                return;
            }
            string strIp = null, strPresence = null, strPersonalVersion = null, strContactVersion = null, strPermissionVersion = null;
            McpResponseBuilder.objResponseBuilder.REG(args.response.Body, ref strIp, ref strPresence, ref strPersonalVersion, ref strContactVersion, ref strPermissionVersion);
            _mthSetStage(RegistrationStage.Running);
            _mthRaise(enmStage, RegistrationStage.Running, RegistrationManagerEvent.Logined, args.status.ToString());
            _netClient.GetAccountsManager().GetUserInfo("0", "0", "0", "0");
            _contactManager.GetContactList("0");
            // Replies come in the order asked, so the buddies' presence finds the contact list.
            _app.Sub_Presence(Common.GetCallID(), new McpBody(), true, true);
            _netClient.GetPermissionManager().GetGlobalPermission("0");
            _netClient.GetPermissionManager().GetAllContactPermission();
            _netClient.GetPGGroupManager().SVC_PGGetGroupList();
        }

        private void _httpManager_HttpTransEvent(SendItemClass sendItem, HttpEventArgs e)
        {
            // A reconnection only signs in again.
            if (RegistrationStage != RegistrationStage.LoginProcess && RegistrationStage != RegistrationStage.SubscribeProcess
                && !(RegistrationStage == RegistrationStage.ReConnProcess && e.Type == HttpEventType.GetSsiCode))
                return;
            switch (e.Type)
            {
                case HttpEventType.GetConfig:
                    if (e.status != HttpStatusCode.OK)
                    {
                        _mthFail(RegistrationManagerEvent.GetConfigError, ((int)e.status).ToString());
                        return;
                    }
                    ToolsUtility._systemConfig = e.system_config;
                    _mthSignIn();
                    break;
                case HttpEventType.GetSsiCode:
                    if (e.status == HttpStatusCode.NotFound)
                    {
                        _mthSetStage(RegistrationStage.SubscribeProcess);
                        _mthRaise(RegistrationStage.LoginProcess, RegistrationStage.SubscribeProcess, RegistrationManagerEvent.SubscribeNeeded, "404");
                        return;
                    }
                    if (e.status != HttpStatusCode.OK)
                    {
                        _mthFail(RegistrationManagerEvent.GetSsicError, ((int)e.status).ToString());
                        return;
                    }
                    ToolsUtility._ssic = e.ssis_code;
                    Contact objContact = ToolsUtility._MyUserInfoConfig.userInfo.contact;
                    objContact._Uri = e.Uri;
                    objContact._Sid = SipcCodeDefine.getSidFromUri(e.Uri);
                    objContact.MobileNo = e.PhoneNumber;
                    // A reconnection registers again on the connection that refused the old credential.
                    if (RegistrationStage == RegistrationStage.ReConnProcess)
                    {
                        _app.Send(_mthRegisterRequest(McpRequestBuilder.objRequestBuilder.REG2(_netClient._LoginStatusType, _netClient._LoginExtendType)));
                        return;
                    }
                    if (_objNewUserInfo == null)
                    {
                        _mthConnect();
                        return;
                    }
                    _objNewUserInfo.contact._Uri = e.Uri;
                    _mthRaise(RegistrationStage.LoginProcess, RegistrationStage.LoginProcess, RegistrationManagerEvent.SetPersonalInfoStarted, string.Empty);
                    _httpManager.SetPersonalInfo(_objNewUserInfo);
                    _objNewUserInfo = null;
                    break;
                case HttpEventType.Subscribe:
                    if (e.status != HttpStatusCode.OK || !e.subscribeInfo.status)
                    {
                        _mthFail(e.status == HttpStatusCode.Forbidden ? RegistrationManagerEvent.SubscribForbidden : RegistrationManagerEvent.SubscribError,
                            e.subscribeInfo == null ? ((int)e.status).ToString() : e.subscribeInfo.error_code);
                        return;
                    }
                    // Only a user the service has just created sends its nickname and gender.
                    if (!e.subscribeInfo.is_fresh_user)
                        _objNewUserInfo = null;
                    _mthSetStage(RegistrationStage.LoginProcess);
                    _mthRaise(RegistrationStage.SubscribeProcess, RegistrationStage.LoginProcess, RegistrationManagerEvent.SubscribeSecceed, string.Empty);
                    _mthSignIn();
                    break;
                case HttpEventType.SetPersonalInfo:
                    // The login goes on without the profile if the service refused it.
                    if (e.status != HttpStatusCode.OK)
                        _mthRaise(RegistrationStage.LoginProcess, RegistrationStage.LoginProcess, RegistrationManagerEvent.SetPersonalInfoError, ((int)e.status).ToString());
                    _mthConnect();
                    break;
            }
        }

        private void _mthSignIn()
        {
            _mthRaise(RegistrationStage, RegistrationStage, RegistrationManagerEvent.GetSsicStarted, string.Empty);
            _httpManager.GetSSISCode();
        }

        /// <summary>
        /// Opens the TCP connection to the config's sipc-proxy ("host:port"); REGISTER follows
        /// once it is connected.
        /// </summary>
        private void _mthConnect()
        {
            IPEndPoint objEndPoint = null;
            try
            {
                string strProxy = ToolsUtility._systemConfig.Servers.sipc_proxy.Trim();
                int intColon = strProxy.LastIndexOf(':');
                objEndPoint = new IPEndPoint(Dns.GetHostAddresses(strProxy.Substring(0, intColon))[0], int.Parse(strProxy.Substring(intColon + 1)));
            }
            catch
            {
                _mthFail(RegistrationManagerEvent.SocketError, string.Empty);
                return;
            }
            _mthRaise(RegistrationStage, RegistrationStage, RegistrationManagerEvent.ConnectSocket, objEndPoint.ToString());
            _blnConnecting = true;
            if (!_app.ConnectSocket(objEndPoint) && _app.SocketStage != SocketStage.Connected)
                _mthSocketError(string.Empty);
        }

        private void _app_OnSocketStageChanged(SipcClient sender, AppStageArgs e)
        {
            if (_blnConnecting)
            {
                if (e.SocketStage == SocketStage.Connected)
                {
                    _blnConnecting = false;
                    _app.Activate();
                    _app.Send(_mthRegisterRequest(McpRequestBuilder.objRequestBuilder.REG2(_netClient._LoginStatusType, _netClient._LoginExtendType)));
                }
                else if (e.SocketStage == SocketStage.Error)
                {
                    _blnConnecting = false;
                    _mthSocketError(e.Message);
                }
            }
            else if (RegistrationStage == RegistrationStage.Running && (e.SocketStage == SocketStage.Error || e.SocketStage == SocketStage.Ready))
            {
                _mthSetStage(RegistrationStage.ReConnProcess);
                _blnSignedInAgain = false;
                _mthRaise(RegistrationStage.Running, RegistrationStage.ReConnProcess, RegistrationManagerEvent.ReConnectStarted, e.Message);
                ThreadPool.QueueUserWorkItem(new WaitCallback(_mthReconnect));
            }
        }

        private void _mthSocketError(string p_strMessage)
        {
            if (RegistrationStage == RegistrationStage.ReConnProcess)
            {
                _mthRaise(RegistrationStage.ReConnProcess, RegistrationStage.ReConnProcess, RegistrationManagerEvent.SocketError, p_strMessage);
                ThreadPool.QueueUserWorkItem(new WaitCallback(_mthReconnect));
            }
            else
                _mthFail(RegistrationManagerEvent.SocketError, p_strMessage);
        }

        /// <summary>
        /// Waits RECONNECT_TIMEOUT seconds, then connects and registers again unless the login
        /// ended meanwhile (logout, shutdown or a login elsewhere).
        /// </summary>
        private void _mthReconnect(object state)
        {
            if (_objStopReconnect.WaitOne(ApplicationConst.RECONNECT_TIMEOUT * 1000, false) || RegistrationStage != RegistrationStage.ReConnProcess)
                return;
            _mthConnect();
        }

        /// <summary>
        /// Refreshes the registration on each pulse of the running client.
        /// </summary>
        private void _netClient_OnIMCorePulse(object sender, EventArgs e)
        {
            if (RegistrationStage == RegistrationStage.Running)
                _app.Send(_mthRegisterRequest(McpRequestBuilder.objRequestBuilder.REG1()));
        }

        private void NetworkMonitor_OnConnStatusChange(ConnectionManager p_objConnMgr, NetworkMonitorEventArgs p_objNetworkMonitorEventArg)
        {
            if (p_objNetworkMonitorEventArg.ConnectionStatus == ConnStatus.Error && RegistrationStage != RegistrationStage.Initialized)
                _mthRaise(RegistrationStage, RegistrationStage, RegistrationManagerEvent.GPRSError, string.Empty);
        }

        private McpRequest _mthRegisterRequest(McpBody p_objBody)
        {
            Contact objContact = ToolsUtility._MyUserInfoConfig.userInfo.contact;
            McpRequest objRequest = new McpRequest(Method.REGISTER, objContact._Uri);
            objRequest.Headers.Add(new McpFromHeader(objContact._Sid));
            objRequest.Headers.Add(new McpCallIdHeader(Common.GetCallID()));
            objRequest.Headers.Add(new McpCSeqHeader(_app.GetSeqNO(), Method.REGISTER));
            objRequest.Headers.Add(new McpAuthorizationHeader(ToolsUtility._ssic));
            objRequest.Body = p_objBody;
            return objRequest;
        }

        private void _mthFail(RegistrationManagerEvent p_enmEvent, string p_strCode)
        {
            RegistrationStage enmPrevious = RegistrationStage;
            _mthSetStage(RegistrationStage.Error);
            _mthStopOnThread();
            _mthRaise(enmPrevious, RegistrationStage.Error, p_enmEvent, p_strCode);
        }

        /// <summary>
        /// Stops the network on a thread of its own: the callers may run on the receiving thread,
        /// which stopping the network waits for.
        /// </summary>
        private void _mthStopOnThread()
        {
            _trdStop = new Thread(new ThreadStart(_mthStop));
            _trdStop.IsBackground = true;
            _trdStop.Start();
        }

        /// <summary>
        /// Stops the socket, the HTTP sender and the network monitor, and drops queued messages.
        /// </summary>
        private void _mthStop()
        {
            _blnConnecting = false;
            _app.Deactivate();
            _app.ShutdownSocket();
            ManagerInstance.HttpAppHelper.Deactivate();
            NetworkMonitor.DeActivate();
            _messenger.ClearCommand();
        }

        private void _mthSetStage(RegistrationStage p_enmStage)
        {
            lock (_objStageLocker)
            {
                _enmStage = p_enmStage;
            }
        }

        private void _mthRaise(RegistrationStage p_enmPrevious, RegistrationStage p_enmNext, RegistrationManagerEvent p_enmEvent, string p_strCode)
        {
            RegistrationStageEventHandler handler = _registrationStageChanged;
            if (handler == null)
                return;
            try
            {
                handler(this, new RegistrationStageEventArgs(p_enmPrevious, p_enmNext, p_enmEvent, p_strCode));
            }
            catch { }
        }
    }
}
