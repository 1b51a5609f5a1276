/*
 * Builds the IM managers around one shared SipcApp and routes each message it receives to them.
 * The constructor creates the managers in order: PermissionManager and HttpManager come first
 * because ContactManager and Messenger are built from them. RegistrationManager comes last because
 * it needs this client, Messenger and ContactManager. Incoming messages go to ResponseEventHandler
 * or RequestEventHandler, which choose managers by method and event, and events that are not
 * routed directly go through _mthHandleByEvent. A pulse loop started by the constructor raises
 * OnIMCorePulse about once a minute until ShutDown stops it, waits for it to exit, and then shuts
 * down RegistrationManager.
 */
namespace Zenmevio.Client.IMCore {
  using System;
  using System.Threading;
  using Zenmevio.Client.IMCore;
  using Zenmevio.Client.Net.App;
  using Zenmevio.Client.Net.Http;
  using Zenmevio.Client.Net.Mcp;
  using Zenmevio.Client.Mobile.Utility;

  public class NetClient {

    /// <summary>
    /// Taken from ManagerInstance.SipcAppHelper, and every manager is given this same instance, so
    /// all of them share one connection; its OnMcpNetReceived event feeds all routing in this
    /// class.
    /// </summary>
    internal SipcApp NetApp;
    /// <summary>
    /// Online by default; it is internal, so code outside this assembly cannot set it.
    /// </summary>
    internal StatusType _LoginStatusType = StatusType.SC_STATUS_ONLINE;
    internal String _LoginExtendType = "";  //登录到业务状态

    /// <summary>
    /// Raised by the pulse loop with this as sender and null event args; each subscribed handler
    /// runs on its own pool thread, and any exception it throws is swallowed.
    /// </summary>
    public event EventHandler OnIMCorePulse;
    private AccountsManager _accountManger;
    private ContactManager _contactManager;
    private PermissionManager _permissionManager;
    private Messenger _messenger;
    private HttpManager _httpManager;
    private PGGroupManager _pggroupmanager;
    private NewsInfoManager _newsInfoManager;
    private RegistrationManager _registrationManager;
    private AddressBookManager _addressBookManager;
    //波动线程
    private bool _blnPulseActive = false;
    /// <summary>
    /// Guards _blnPulseActive and is also the monitor the loop waits on, which is what lets a stop
    /// wake the loop early.
    /// </summary>
    private Object _objPulseLocker = new Object();
    /// <summary>
    /// Longest wait in milliseconds between two pulses: 60000 ms is one minute.
    /// </summary>
    private Int32 _intPulsePace = 60000;
    /// <summary>
    /// Starts signaled; the loop resets it on entry and sets it on exit, and _mthStopPulseThread
    /// blocks on it until the loop has left.
    /// </summary>
    private ManualResetEvent _objManualResetEvent = new ManualResetEvent(true);

    public NetClient() {
      ToolsUtility.LogMemory("IMCore.NetClient Ini Start");
      NetApp = ManagerInstance.SipcAppHelper;
      _permissionManager = new PermissionManager(ManagerInstance.SipcAppHelper);
      _httpManager = new HttpManager(NetApp);
      _accountManger = new AccountsManager(NetApp, _httpManager);
      _contactManager = new ContactManager(NetApp, _permissionManager, _httpManager);
      _messenger = new Messenger(NetApp, _httpManager, _contactManager, _permissionManager);
      _pggroupmanager = new PGGroupManager(NetApp);
      _newsInfoManager = new NewsInfoManager(NetApp, _httpManager);
      _addressBookManager = new AddressBookManager(NetApp, _httpManager);
      _registrationManager = new RegistrationManager(this, _httpManager,
          _messenger, _contactManager);
      // Subscribing here sends every message NetApp receives through NetApp_OnMcpNetReceived.
      NetApp.OnMcpNetReceived += new McpNetEventHandler(NetApp_OnMcpNetReceived);

      // The loop starts before any caller can subscribe; if its first pass finds no handlers, the
      // first pulse a new subscriber sees comes up to 60000 ms later.
      _mthStartPulseThread();
      ToolsUtility.LogMemory("IMCore.NetClient Ini End");
    }

    //析构函数
    ~NetClient() {
      // Runs ShutDown when the object is finalized; if the loop is already stopped, the stop step
      // returns at once.
      ShutDown();
    }

    /// <summary>
    /// Each step has its own try, so a failure while stopping the pulse still lets
    /// RegistrationManager shut down; all exceptions are swallowed.
    /// </summary>
    public void ShutDown() {
      try {
        _mthStopPulseThread();
      } catch { }
      try {
        _registrationManager.ShutDown();
      } catch { }
    }

    /// <summary>
    /// Reads the flag under the lock so that callers and the loop thread see its latest value.
    /// </summary>
    public bool PulseActive {
      get {
        Boolean blnResult = false;
        lock (_objPulseLocker) {
          blnResult = _blnPulseActive;
        }
        return blnResult;
      }
    }

    //启动波动线程
    private void _mthStartPulseThread() {
      // Returns early so that a second start does not queue a second loop.
      if (PulseActive) {
        return;
      }
      lock (_objPulseLocker) {
        _blnPulseActive = true;
      }
      // The loop runs on a thread-pool thread, not on the caller's thread.
      ThreadPool.QueueUserWorkItem(new WaitCallback(_mthPulseThreadProc));
    }

    //停止波动线程
    private void _mthStopPulseThread() {
      // Stopping a loop that is not running does nothing and does not block.
      if (!PulseActive) {
        return;
      }
      lock (_objPulseLocker) {
        // The flag is cleared and PulseAll is called under the same lock the loop waits on; a loop
        // in Monitor.Wait wakes at once, and a loop about to wait sees false and skips the wait.
        _blnPulseActive = false;
        Monitor.PulseAll(_objPulseLocker);
      }
      // Returns once the loop has set the event on exit, so no new pulses are queued after this;
      // handlers already queued may still be running.
      _objManualResetEvent.WaitOne();
    }

    //波动线程处理器
    private void _mthPulseThreadProc(Object state) {
      // Marks the loop as running, so a stop issued from now on blocks until the loop ends.
      _objManualResetEvent.Reset();
      while (PulseActive) {
        if (OnIMCorePulse != null) {
          // Splits the multicast event into single handlers so that each one is queued separately
          // and a slow or failing handler cannot delay the others.
          Delegate[] mulDelegates = OnIMCorePulse.GetInvocationList();
          for (Int32 intIndex = 0; mulDelegates != null && intIndex < mulDelegates.Length; intIndex++) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(_mthPulseActionThreadProc), mulDelegates[intIndex]);
          }
        }
        // The loop waits up to 60000 ms between pulses, but a stop wakes it at once.
        lock (_objPulseLocker) {
          // The flag is checked again under the lock because a stop may land between the while
          // check and here; without this check the loop would sleep the full interval after being
          // stopped.
          if (_blnPulseActive) {
            Monitor.Wait(_objPulseLocker, _intPulsePace);
          }
        }
      }
      // Releases any caller blocked in _mthStopPulseThread.
      _objManualResetEvent.Set();
    }

    //波动处理动作线程处理器
    private void _mthPulseActionThreadProc(Object state) {
      // State is one entry of the invocation list; any other type leaves the handler null and
      // nothing runs.
      EventHandler handler = state as EventHandler;
      try {
        if (handler != null)
          handler.Invoke(this, null);
      } catch {
      }
    }

    /// <summary>
    /// This getter and the ones below return the instances made in the constructor, which are never
    /// reassigned.
    /// </summary>
    public ContactManager GetContactManager() {
      return _contactManager;
    }

    public Messenger GetMessenger() {
      return _messenger;
    }

    public PGGroupManager GetPGGroupManager() {
      return _pggroupmanager;
    }

    public NewsInfoManager GetNewsInfoManager() {
      return _newsInfoManager;
    }

    public AddressBookManager GetAddressBookManager() {
      return _addressBookManager;
    }

    public AccountsManager GetAccountsManager() {
      return _accountManger;
    }

    public PermissionManager GetPermissionManager() {
      return _permissionManager;
    }

    public HttpManager GetHttpManager() {
      return _httpManager;
    }

    public RegistrationManager GetRegistrationManager() {
      return _registrationManager;
    }

    //请求处理
    private void RequestEventHandler(McpNetEventArgs e) {
      // Each if compares Method against different values, so a request matches at most one branch;
      // a method that matches none is dropped.
      if (e.request.Method == Method.INIT) {
        _registrationManager.Handler(e);
      }
      if (e.request.Method == Method.BND) {
        _messenger.Handler(e);
      }

      if (e.request.Method == Method.PUB || e.request.Method == Method.SUB) {
        // Switches on e.eventType; PUB or SUB events not listed here are dropped and never reach
        // _mthHandleByEvent.
        switch (e.eventType) {
          case Event.PUB_PRESENCE:
            _registrationManager.Handler(e);
            break;
          case Event.PUB_BUDDYLIST:
          case Event.PUB_GROUPLIST:
          case Event.PUB_PERSONAL_INFO_BASIC:
          case Event.PUB_CELLULARCUSTOMIZATION:
            _accountManger.Handler(e);
            break;
          case Event.SUB_BUDDYLIST:
          case Event.SUB_CONTACTLIST:
          case Event.SUB_BLACKLIST:
            _contactManager.Handler(e);
            break;
          case Event.SUB_ZENMEVIO_MESSAGE:
            _messenger.Handler(e);
            break;
          case Event.SUB_LIST:
            _permissionManager.Handler(e);
            break;
          case Event.PGGROUP_ENUM_APPLY_GENERAL_CONTACT:
          case Event.PGGROUP_UPDATE_APPLY_GENERAL_CONTACT:
          case Event.PGGROUP_RECEIVE_APPLY_GENERAL_CONTACT:               //新加一个认证时群新增成员的事件处理
          case Event.PGGROUP_NOTIFY_INVITATION:                           //重入房间通知被拉回房间内
          case Event.PGGROUP_NOTIFY_INVITATION_TO_CONFERENCE:              //接收群发来的拉入会议通知
          case Event.PGGROUP_CONFERENCE_PARTICIPANTS:                     //会议掉线参与成员的通知
            _pggroupmanager.Handler(e);
            break;
        }
      }

      if (e.request.Method == Method.SIP_MESSAGE) {
        _messenger.Handler(e);
      }
      if (e.request.Method == Method.MSG) {
        // A MSG request with a known event reaches the messenger only when that event is
        // MSG_IMMESSAGE, and any other known event is dropped; an UNKOWN event always goes to the
        // messenger.
        if (e.request.Event != Event.UNKOWN) {
          if (e.request.Event == Event.MSG_IMMESSAGE) {
            _messenger.Handler(e);
          }
        } else {
          _messenger.Handler(e);
        }
      }
      if (e.request.Method == Method.QRY) {
        _messenger.Handler(e);
      }
      if (e.request.Method == Method.RPT) {
        _messenger.Handler(e);
      }
      if (e.request.Method == Method.INV) {
        // Both branches call the messenger, and only GetMessInfo1 skips the HTTP manager.
        if (e.request.eCommandID == Net.Mcp.CommandID.GetMessInfo1) {
          _messenger.Handler(e);
        }
        else {
          _messenger.Handler(e);
          _httpManager.Handler(e);
        }
      }
      // Presence requests go to the HTTP manager only.
      if (e.request.Method == Method.PRESENCE) {
        _httpManager.Handler(e);
      }
      // Notifications (BN) reach the manager of their event; the requests peers send within a
      // session reach the messenger, and INFO and OPTIONS, which also carry share content, the
      // HTTP manager too.
      if (e.request.Method == Method.BN) {
        _mthHandleByEvent(e);
      }
      if (e.request.Method == Method.ACK || e.request.Method == Method.BYE || e.request.Method == Method.CANCEL) {
        _messenger.Handler(e);
      }
      if (e.request.Method == Method.INFO || e.request.Method == Method.OPTIONS) {
        _messenger.Handler(e);
        _httpManager.Handler(e);
      }
    }

    //响应处理
    private void ResponseEventHandler(McpNetEventArgs e) {

      // The else-if chain sends each response to one branch chosen by its method; a method not
      // listed is dropped.
      if (e.response.Method == Method.INIT) {  //Ok
        _registrationManager.Handler(e);
      }
      else if (e.response.Method == Method.MSG) {  //Ok
        _messenger.Handler(e);
      }
      else if (e.response.Method == Method.BND) {  //Ok
        _messenger.Handler(e);
      }
      else if (e.response.Method == Method.SUB) {  //Ok
        // Only these three events are routed for SUB responses; any other event is dropped.
        if (e.eventType == Event.SUB_BUDDYLIST) {
          _contactManager.Handler(e);
        }
        else if (e.eventType == Event.SUB_ZENMEVIO_MESSAGE) {
          _messenger.Handler(e);
        }
        else if (e.eventType == Event.SUB_BLACKLIST) {
          _contactManager.Handler(e);
        }
      }
      else if (e.response.Method == Method.PUB) { //Ok
        // PUB responses are matched against the same three SUB_ event values as SUB responses, so
        // a PUB response with any other event, including the PUB_ ones, is dropped.
        if (e.eventType == Event.SUB_BUDDYLIST) {
          _contactManager.Handler(e);
        }else if (e.eventType == Event.SUB_BLACKLIST) {
          _contactManager.Handler(e);
        }
        else if (e.eventType == Event.SUB_ZENMEVIO_MESSAGE) {
          _messenger.Handler(e);
        }
      }
      else if (e.response.Method == Method.EVT) { //Ok
        // Every EVT response goes to the contact manager, whatever its event.
        _contactManager.Handler(e);
      }
      else if (e.response.Method == Method.PRESENCE) {    //Ok
        _httpManager.Handler(e);
      }
      else if (e.response.Method == Method.ACK || e.response.Method == Method.SERVICE) {  //Ok
        // ACK and SERVICE responses carry no routable method, so the event decides the manager.
        _mthHandleByEvent(e);
      } else if (e.response.Method == Method.RPT) { //Ok
        _messenger.Handler(e);
      }
      else if (e.response.Method == Method.INV) {    //Ok
        // The command ID is read from e.request, not from e.response.
        if (e.request.eCommandID == Net.Mcp.CommandID.GetMessInfo1) {
          _messenger.Handler(e);
        }
        else {
          _messenger.Handler(e);
          _httpManager.Handler(e);
        }
      }
      else if (e.response.Method == Method.BYE || e.response.Method == Method.CANCEL) {
        _messenger.Handler(e);
      }
      else if (e.response.Method == Method.INFO || e.response.Method == Method.OPTIONS) {
        _messenger.Handler(e);
        _httpManager.Handler(e);
      }
    }

    /// <summary>
    /// Hands a notification or reply to the manager of its event. An event with no mapping is
    /// dropped.
    /// </summary>
    private void _mthHandleByEvent(McpNetEventArgs e) {
      // For example, NTF_ONLINE maps to ContactManager and reaches _contactManager.Handler. An
      // event that maps to unkonw matches no branch, and the HTTP, news and address-book managers
      // are never reached through this method.
      ManagerType type = GetManagerTypeByEvent(e.eventType);
      if (type == ManagerType.AccountsManager) {
        _accountManger.Handler(e);
      }
      else if (type == ManagerType.ContactManager) {
        _contactManager.Handler(e);
      }
      else if (type == ManagerType.PermissionManager) {
        _permissionManager.Handler(e);
      }
      else if (type == ManagerType.Messenger) {
        _messenger.Handler(e);
      }
      else if (type == ManagerType.PGGroupManager) {
        _pggroupmanager.Handler(e);
      }
      else if (type == ManagerType.RegistrationManager) {
        _registrationManager.Handler(e);
      }
    }
    
    /// <summary>
    /// Starts as unkonw and keeps that value for any event without a case.
    /// </summary>
    private ManagerType GetManagerTypeByEvent(Event Event) {
      ManagerType type = ManagerType.unkonw;
      switch (Event) {
        case Event.PUB_REGISTRATION:
        case Event.registration:
          type = ManagerType.RegistrationManager;
          break;
        case Event.PUB_BUDDYLIST:
        case Event.PUB_GROUPLIST:
        case Event.PUB_PERSONAL_INFO_EXTEND:
        case Event.MSG_CELLULARCUSTOMIZATION:
        case Event.PUB_SERVICE_CONFIG:
        case Event.PUB_CUSTOM_CONFIG:
        case Event.PUB_PORTRAIT:
        case Event.PersonalInfo:
        case Event.GetPersonalInfo:
        case Event.SetPersonalInfo:
        case Event.SetPersonalConfig:
        case Event.SetPassword:
        case Event.SetPresence:
        case Event.SubscribeService:
        case Event.UnsubscribeService:
        case Event.PersonalScore:
          type = ManagerType.AccountsManager;
          break;
        case Event.SUB_BUDDYLIST:
        case Event.SUB_BLACKLIST:
        case Event.NTF_ONLINE:
        case Event.NTF_STATUS:
        case Event.NTF_OFFLINE:
        case Event.NTF_SEVERSIGNATURE:
        case Event.PUBLISH_BASIC_INFO:
        case Event.NOTIFY_COUNTRYCODE:
        case Event.NOTIFY_PERSONAL_INFORMATION:
        case Event.NTF_NICKNAME:
        case Event.NTF_PORTRAIT:
        case Event.NTF_IMPRESA:
        case Event.NTF_DEVICE:
        case Event.NTF_CAPABILITY:
        case Event.NTF_BUDDY_ADDED:
        case Event.NTF_BUDDY_DELETED:
        case Event.NTF_BUDDY_UPDATED:
        case Event.SUB_BLACKLIST_ADDED:
        case Event.SUB_BLACKLIST_DELETED:
        case Event.NTF_CONTACT_REFRESH:
        case Event.ContactList:
        case Event.GetContactList:
        case Event.GetContactsInfo:
        case Event.GetLocalContactsInfo:
        case Event.AddBuddy:
        case Event.DeleteBuddy:
        case Event.DeleteChatFriend:
        case Event.DeleteMobileBuddy:
        case Event.SetBuddyInfo:
        case Event.SetMobileBuddyInfo:
        case Event.SetBuddyLists:
        case Event.CreateBuddyList:
        case Event.DeleteBuddyList:
        case Event.SetBuddyListInfo:
        case Event.InviteMobileUser:
        case Event.HandleContactRequest:
        case Event.contact:
        case Event.AddToBlacklist:
        case Event.RemoveFromBlacklist:
        case Event.presence:
        case Event.MatchFriends:
          type = ManagerType.ContactManager;
          break;
        case Event.DEFAULT_SUBSCRIBE_PERMISSION:
        case Event.SUBSCRIBER_PERMISSION:
        case Event.SUBSCRIBER_PERMISSIONS:
        case Event.SUBSCRIBER_PERMISSION_CHANGES:
        case Event.SUB_LIST:
        case Event.permission:
        case Event.GetGlobalPermission:
        case Event.GetContactPermission:
        case Event.SetGlobalPermission:
        case Event.SetContactPermission:
          type = ManagerType.PermissionManager;
          break;
        case Event.SET_SERVICE_EXTEND_STATUS:
        case Event.SUB_ZENMEVIO_MESSAGE:
        case Event.MSG_OUTAGE_ALERT:
        case Event.MSG_EUDEMON_INFO_NOTIFY:
        case Event.MSG_IVRRECV:
        case Event.CreateTemporaryGroup:
        case Event.AddParticipant:
        case Event.Group:
        case Event.StartVoiceChat:
          type = ManagerType.Messenger;
          break;
        // This case is listed on purpose but leaves the type as unkonw, so this event is dropped
        // by _mthHandleByEvent.
        case Event.PGGROUP_GET_GROUP_RESPONSE:
          break;
        case Event.PGGROUP_NOTIFY_GROUP_INFORMATION_CHANGE_DELETE:
        case Event.PGGROUP_NOTIFY_ADD_MEMBERS:
        case Event.PGGROUP_ENUM_APPLY_GENERAL_CONTACT:
        case Event.PGGROUP_NOTIFY_MEMBERSHIP_ACTION:
        case Event.PGGROUP_NOTIFY_MERGE_GROUP:
        case Event.PGSearchGroup:
        case Event.PGGetGroupList:
        case Event.PGApplyGroup:
        case Event.PGCancelApplication:
        case Event.PGPresence:
        case Event.PGQuitGroup:
        case Event.PGGetGroupInfo:
        case Event.PGDeleteGroupMember:
        case Event.PGDeleteGroup:
        case Event.PGGroup:
        case Event.PGGroupList:
          type = ManagerType.PGGroupManager;
          break;
      }
      return type;
    }

    /// <summary>
    /// Runs on whichever thread NetApp raises the event on. Null args are ignored, and args whose
    /// request or response object is null for their direction are dropped.
    /// </summary>
    private void NetApp_OnMcpNetReceived(Object sender, McpNetEventArgs e) {

      if (e == null)
        return;

      if (e.IsResponse && e.response != null) {  //根据接收的命令树，转发指定的管理器
        ResponseEventHandler(e);
      }
      else if (!e.IsResponse && e.request != null) {  //根据接收的命令树，转发指定的管理器
        RequestEventHandler(e);
      }
    }
  }
}
