/*
 * Declares the delegate signatures and enumerations the IM core uses to report manager events,
 * registration progress, messenger status and shared-content steps, plus the args class for
 * permission events. Nothing here holds state or runs logic. PermissionManager, for example, tags
 * itself with ManagerType.PermissionManager, fills an IMPermissionEventArgs from a network event
 * and passes it to an IMPermissionEventHandler. The #define on this line sets a
 * conditional-compilation symbol that is visible only to preprocessor directives in this file.
 */
#define Use_Old_Compare
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using McpMessageEvent = Zenmevio.Client.Net.Mcp.Event;

#region ADEvent
/// <summary>
/// These two delegates sit outside the namespace, so callers refer to them without the
/// Zenmevio.Client.IMCore prefix.
/// </summary>
public delegate void ADHandler(object sender, ADEventArgs e);
public delegate void GeneralInfoHandler(object sender, GeneralInfoArgs e);
#endregion

namespace Zenmevio.Client.IMCore
{
    #region IMContactEvent
    public delegate void IMContactEventHandler(object sender, IMContactEventArgs e);
    public delegate void IMEventHandler(object sender, IMEventArgs e);
    public delegate void IMMessengerEventHandler(object sender, IMMessengerEventArgs e);
    #endregion

    #region IMPresenceEvent
    public delegate void IMPresenceEventHandler(object sender, IMPresenceEventArgs e);
    #endregion

    #region IMNickNameEvent
    public delegate void IMNickNameEventHandler(object sender, IMNickNameEventArgs e);
    #endregion

    #region IMAccountsEvent
    public delegate void IMAccountsEventHandler(object sender, IMAccountsEventArgs e);
    #endregion

    #region IMGroupsEvent
    /// <summary>
    /// The group handler carries PGGroupEventArgs, not an IM-prefixed args type.
    /// </summary>
    public delegate void IMGroupsEventHandler(object sender, PGGroupEventArgs e);
    #endregion

    #region IMPermissionEvent
    /// <summary>
    /// PermissionManager.Handler invokes this delegate with a null sender, so a handler must take
    /// everything it needs from the IMPermissionEventArgs.
    /// </summary>
    public delegate void IMPermissionEventHandler(object sender, IMPermissionEventArgs e);
    #endregion

    #region IDL_IMPresenceEventDelegate

    public delegate void IMContactNotifyHandler(object sender, IMContactNotifyArgs e);
    #endregion

    #region AddressBook and NewsInfo
    /// <summary>
    /// Unlike the other handlers here, this one and delOnNewsInfoManagerHasEvent type the sender as
    /// SendItemClass and the args as HttpEventArgs, so the two share one signature and any method
    /// matching one also matches the other.
    /// </summary>
    public delegate void OnAddressBookHandler(Zenmevio.Client.Mobile.Utility.SendItemClass sender, Zenmevio.Client.Mobile.Utility.HttpEventArgs e);
    public delegate void OnDownLoadAddressBookNotify(object sender, Zenmevio.Client.Mobile.Utility.AddressBookArgs args);
    public delegate void OnUploadAddressBookNotify(object sender, Zenmevio.Client.Mobile.Utility.AddressBookArgs args);
    public delegate void OnNewsInfoManagerHasEvent(object sender, Zenmevio.Client.Mobile.Utility.NewsInfoEventArgs e);
    public delegate void delOnNewsInfoManagerHasEvent(Zenmevio.Client.Mobile.Utility.SendItemClass sender, Zenmevio.Client.Mobile.Utility.HttpEventArgs e);
    #endregion

    #region Registration
    public delegate void RegistrationStageEventHandler(object sender, RegistrationStageEventArgs p_objRegistrationStageEventArgs);

    /// <summary>
    /// Every value is set explicitly, so each member keeps its number if members are reordered;
    /// Unknown is 0 and is therefore the value of any unassigned field of this type.
    /// </summary>
    public enum RegistrationManagerEvent
    {
        Unknown = 0,
        LoginStarted = 1,
        ReConnectStarted = 2,
        GetConfigStarted = 3,
        GetSsicStarted = 4,
        SetPersonalInfoStarted = 5,
        Logouted = 6,
        ForceExited = 7,
        SocketError = 8,
        ConnectSocket = 9,
        GPRSError = 10,
        SubscribError = 11,
        SubscribForbidden = 12,
        SetPersonalInfoError = 13,
        GetConfigError = 14,
        SubscribeNeeded = 15,
        GetSsicError = 16,
        Logined = 17,
        RegError = 18,
        SubscribeSecceed = 19,
        UnSubscribeSucceed = 20,
        UnSubscribeError = 21,
        ConnectTestCancel = 22,
    }

    public enum RegistrationStage
    {
        Initialized = 0,
        SubscribeProcess = 1,
        LoginProcess = 2,
        ReConnProcess = 3,
        Running = 4,
        ConnectTest = 5,
        Error = 6,
    }
    #endregion

    #region ShareContent
    public delegate void ShareContentHandler(object sender, ShareContentEventArgs e);

    /// <summary>
    /// Unknown is 9, not 0, so a default-initialized ShareContentEventType field reads as Request.
    /// </summary>
    public enum ShareContentEventType
    {
        Request = 0,
        Cancel = 1,
        Accept = 2,
        Options = 3,
        UploadOK = 4,
        UploadFailed = 5,
        DownloadOK = 6,
        DownloadFailed = 7,
        TimeOut = 8,
        Unknown = 9,
    }
    #endregion

    /// <summary>
    /// PermissionManager's constructor sets its Type to PermissionManager (4); unkonw is 0, the
    /// default of any unassigned ManagerType.
    /// </summary>
    public enum ManagerType
    {
        unkonw = 0,
        AccountsManager = 1,
        ContactManager = 2,
        Messenger = 3,
        PermissionManager = 4,
        HttpManager = 5,
        IVRManager = 6,
        PGGroupManager = 7,
        NewsInfoManager = 8,
        RegistrationManager = 9,
    }

    public enum UpdateType
    {
        Unknow = 0,
        Select = 1,
        Must = 2,
    }

    /// <summary>
    /// Members take implicit consecutive values from 0, so inserting one anywhere but the end
    /// renumbers every member after it; for example GetNewMessage is 1 and IVROK is 13.
    /// </summary>
    public enum MessengerStatus
    {
        unknow,
        /// <summary>
        /// 新消息
        /// </summary>
        GetNewMessage,
        /// <summary>
        /// 系统消息
        /// </summary>
        SystemMessage,
        /// <summary>
        /// 群组消息
        /// </summary>
        MuiltPartyNotify,
        /// <summary>
        /// 未读消息
        /// </summary>
        OfflineMessage,
        /// <summary>
        /// 执行Messenger时出错
        /// </summary>
        Error,
        /// <summary>
        /// 创建群组时出错
        /// </summary>
        CreateGroupError,
        /// <summary>
        /// 网络上语音邀请事件
        /// </summary>
        GetIMInvite,
        /// <summary>
        /// IVR语音邀请事件
        /// </summary>
        GetIVRInvite,
        /// <summary>
        /// 语音直接Accept
        /// </summary>
        IVRAutoAccept,
        /// <summary>
        /// 网络语音被对方cancel
        /// </summary>
        IMCancel,
        /// <summary>
        /// IVR语音被对方cancel 
        /// </summary>
        IVRCancel,
        /// <summary>
        /// 自己或者对方在其他终端取消了IVR语音
        /// </summary>
        IVRAllCanel,

        IVROK,
        /// <summary>
        /// IVR语音已开始
        /// </summary>
        IVRStart,
        /// <summary>
        /// 网络语音结束
        /// </summary>
        IMEnd,
        /// <summary>
        /// IVR时对屁股无响应掉超时
        /// </summary>
        IVRTimeout,
        /// <summary>
        /// IVR结束
        /// </summary>
        IVREnd,
        /// <summary>
        /// 发送voiceclip时返回的错误
        /// </summary>
        SendError,
        /// <summary>
        /// 关闭语音对话，释放相应的资源
        /// </summary>
        Close,
        /// <summary>
        /// 语音Edit中Rec返回的选项
        /// </summary>
        VoiceClipOption,

        /// <summary>
        /// 共享内容选项
        /// </summary>
        SharedContentOption,

        /// <summary>
        /// 网络语音保持连接
        /// </summary>
        IMKeepAlive,

        /// <summary>
        /// 群邀请成功
        /// </summary>
        PGGroupInviteOK,
        /// <summary>
        /// Null is an alias sharing value 0 with unknow, so the two compare equal, and ToString on
        /// that value may return either name.
        /// </summary>
        Null = unknow,
    }

    /// <summary>
    /// Built by PermissionManager.Handler for each permission event: status and CallID come from
    /// the network event, tag is the text EventDescription gives for status, and Type is the event
    /// kind.
    /// </summary>
    public class IMPermissionEventArgs
    {
        public int status;
        public string tag;
        public long CallID;
        public McpMessageEvent Type;
        /// <summary>
        /// Null when the event body was empty or the event kind is not one of the five permission
        /// kinds handled; a global get or set yields exactly one entry, and contact entries are the
        /// objects cached by PermissionManager.
        /// </summary>
        public Zenmevio.Client.Mobile.Utility.Authorization[] authInfo;
    }

    internal enum IMManagerType
    {
        /// <summary>
        /// 点对点消息
        /// </summary>
        NormalContactMsg = 0,
        /// <summary>
        /// 点对点多用户情况下的一次消息
        /// </summary>
        MultiContactMsg = 1,
        /// <summary>
        /// 点对点或点对多的情况下，多方对一方么一次消息
        /// </summary>
        NormalGroupMsg = 2,
    }

    /// <summary>
    /// Values are explicit, 0 through 5, with OK as 0 and therefore the default of an unset field.
    /// </summary>
    internal enum IMManagerStatus
    {
        /// <summary>
        /// MSRP会话建立并且消息发送成功
        /// </summary>
        OK = 0,

        /// <summary>
        /// 没有接收响应消息，SIPC会话没有成功发起
        /// </summary>
        NO = 1,

        /// <summary>
        /// 收到了对方Updating响应消息，MSRP会话连接尝试中
        /// </summary>
        Trying = 2,

        /// <summary>
        /// 出现错误,但是SIPC会话成功建立(收到了响应消息但是状态码不为正确)
        /// </summary>
        Error = 3,

        /// <summary>
        /// SIP建立会话成功，但对方不在线，由Server以SMS发送
        /// </summary>
        SMS = 4,

        /// <summary>
        /// SIP会话建立成功，但是MSRP会话发送OK，有些人是黑名单，
        /// MessageManager会处理此类状态，自动离开Session
        /// </summary>
        Offline = 5
    }
}
