/*
 * Declares shared enumerations for address-book reading, notification kinds, do-not-disturb state,
 * file transfer and HTTP requests, with no logic of their own. Many members are aliases: a later
 * name set equal to an earlier one has the same number. Such values compare equal, a switch cannot
 * list both as separate cases, and Enum.ToString on such a value may return either name.
 */
using Zenmevio.Client.Mobile.Utility.History;

namespace Zenmevio.Client.Mobile.Utility
{
    #region 名片本读取状态

    /// <summary>
    /// ok through notfound are numbered 0 to 5 by position. The capitalised names after them reuse
    /// those numbers; for example, Completed is over, 4.
    /// </summary>
    public enum AddressBookStatus
    {
        ok = 0,
        cancel,
        err,
        write,
        over,
        notfound,
        Terminate = cancel,
        Error = err,
        Progress = write,
        Completed = over,
        NoAddressBook = notfound
    }

    #endregion

    #region 通知触发类型

    /// <summary>
    /// Only two numbers exist: Normal is shareContent (0) and VoiceClip is voiceClip (1).
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// 小头像信息(用户分享内容通知)
        /// </summary>
        shareContent = 0,

        /// <summary>
        /// 语音剪辑通知
        /// </summary>
        voiceClip = 1,
        Normal = shareContent,
        VoiceClip = voiceClip,
    }

    #endregion

    #region 免打扰状态

    /// <summary>
    /// True is 0 and False is 1, the reverse of the usual numeric meaning of a bool. A cast from a
    /// numeric flag must not assume 1 means true, and 2 means the state is not known.
    /// </summary>
    public enum ExBool
    {
        True = 0,
        False =1,
        Unknow=2,
        TRUE = True,
        FALSE = False,
        Unknown = Unknow
        
    }

    #endregion

    #region 首信模式

    //定义文件发送和传输的多种状态．
    public enum TransmissionStatus
    {
        /// <summary>
        /// 正在传送
        /// </summary>
        Precessing = 0,
        /// <summary>
        /// 传输完成
        /// </summary>
        Completed = 1,
        /// <summary>
        /// 取消传送
        /// </summary>
        Cancel = 3,
        /// <summary>
        /// 没有产生操作
        /// </summary>
        None = 4,
        /// <summary>
        /// 打开文件
        /// </summary>
        Opened = 5,
        /// <summary>
        /// 传送失败
        /// </summary>
        Failed = 6,
        /// <summary>
        /// 超时．
        /// </summary>
        TimeOut = 7,
        /// <summary>
        /// 文件状态未知．
        /// </summary>
        Unknown = 8,
        /// <summary>
        /// 　不可用
        /// </summary>
        UnAvailable = 9,
        //另存为
        Save = 10,
        /// <summary>
        /// Pending and BeforeSending both equal Precessing (0), and Received equals Completed (1).
        /// No member has the value 2, so (TransmissionStatus)2 prints as the number 2.
        /// </summary>
        Pending = Precessing,
        Received = Completed,
        BeforeSending = Precessing,
        //拒绝接收
        Rejected = 11
        

    }
    //发送传输暂时处理方式
    public enum TransmitType
    {
        relay = 0,//倒换
        block = 1,//阻止
        p2p = 2,//端到端
        GPRSPush = 3,
    }
    #endregion

    #region HTTP请求部分
    /// <summary>
    /// Identifies which HTTP request a result belongs to; numbers run from 0 to 47 with no gaps,
    /// and a later name for a request that already has a number is an alias of it.
    /// </summary>
    public enum HttpEventType
    {
        UnKnown = 0,
        GetConfig = 1,
        GeneralGetInfo = 2,
        GetSmsServiceNo = 3,
        GetSystemStatus = 4,
        Subscribe = 5,
        TestConnectivity = 6,
        GetSvcOrderStatus = 7,
        GetSsis = 8,
        SetUserInfo = 9,
        GetUserInfo = 10,
        SetUserPhoto = 11,
        GetUserPhoto = 12,
        DeleteUserPhoto = 13,
        UploadFile = 14,
        DownloadFile = 15,
        AD = 16,
        LiveUpdateStart = 17,
        LiveUpdateEnd = 18,
        LiveUpdateRequest = 19,
        LiveUpdateError = 20,
        LiveUpdateNotify = 21,
        LiveUpdateNo = 22,
        LiveUpdateCancel = 23,
        GetGroupCategory = 24,
        GetGroupPhoto = 25,
        NewsInfoCatalog = 26,
        NewsInfoTitleList = 27,
        NewsInfoContent = 28,
        NewsInfoIcon = 29,
        UploadVoiceClip = 30,
        DownloadVoiceClip = 31,
        UploadAddressBook = 32,
        DownLoadAddressBook = 33,
        DownLoadAddressBookConfig = 34,
        AppUpdate = 35,
        /// <summary>
        /// DownLoadFile through GetAppUpdate add no numbers; each repeats an earlier one. For
        /// example, GetPortrait is GetUserPhoto, 12, so a handler switching on 12 serves both
        /// names.
        /// </summary>
        DownLoadFile = DownloadFile,
        UploadVoiceClipFile = UploadVoiceClip,
        DownLoadVoiceClipFile = DownloadVoiceClip,
        GetGroupPortrait = GetGroupPhoto,
        GetPortrait = GetUserPhoto,
        SetPortrait = SetUserPhoto,
        DeletePortrait = DeleteUserPhoto,
        SetPersonalInfo = SetUserInfo,
        GetSsiCode = GetSsis,
        GetInfoChannelList = NewsInfoCatalog,
        GetInfoCatalog = NewsInfoTitleList,
        GetInfoBody = NewsInfoContent,
        GetInfoImageList = NewsInfoIcon,
        GetAddressBookInfo = DownLoadAddressBook,
        SetAddressBookInfo = UploadAddressBook,
        GetAddressBookConfig = DownLoadAddressBookConfig,
        GetAppUpdate = AppUpdate,
        GetWGList = 36,
        MakeCallRequest = 37,
        ActivateEvent = 38,
        OperateEvent = 39,
        GetAddressBookCountEvent = 40,
        SubscribeEvent = 41,
        SendSmsEvent = 42,
        SetPresenceEvent = 43,
        SendSMSEvent = 44,
        GetDynamicStatusEvent = 45,
        GetUserPresenceEvent = 46,
        GetPortraitInHomePage = 47,
    }

    public enum SendItemType
    {
        SetPortrait = 0,
        GetPortrait = 1,
        DelPortrait = 2,
        UploadShareContent = 3,
        DownloadShareContent = 4,
        UploadVoiceClip = 5,
        DownloadVoiceClip = 6,
        /// <summary>
        /// Three names share 3: UploadShareContent, ShareContentMessage and File. So the type holds
        /// only seven distinct values, 0 to 6.
        /// </summary>
        ShareContentMessage = UploadShareContent,
        File = UploadShareContent,
        ShareContentFile = DownloadShareContent,
        VoiceClip = UploadVoiceClip,
        DownLoadVoiceClipFile = DownloadVoiceClip,
        Portrait = SetPortrait,
        Photo = GetPortrait,
        PortraitDelete = DelPortrait
    };
    public enum SendItemStatus
    {
        Ready = 0,
        OnHold = 1,
        Cancel = 2,
        Sent = 3,
        Failed = 4,
        Forbidden = 5, //当前 用户状态不允许发送
        Pending = Ready,
        InQueue = Ready,
        onhold = OnHold,
        Waiting = OnHold,
        Canceled = Cancel,
        Error = Failed,
        /// <summary>
        /// FileSizeTooLarge is the only status after the aliases with a new number, 6. Pending and
        /// InQueue read as Ready (0), and Waiting and onhold read as OnHold (1).
        /// </summary>
        FileSizeTooLarge = 6,
    };

    #endregion

    
}
