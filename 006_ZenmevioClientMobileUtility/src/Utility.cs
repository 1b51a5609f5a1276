/*
 * Declares most of the shared enumerations and delegates, plus one native structure, used across
 * the client: presence and relation states, contact and group kinds, media and camera options, and
 * registry and network-connection codes. Nothing here runs. The numbers are what gets stored and
 * compared, so renumbering a member changes the meaning of every saved value of that type. An enum
 * field with no initializer starts at 0, whose name differs per type.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Zenmevio.Client.Mobile.Utility.History;

namespace Zenmevio.Client.Mobile.Utility
{
    //服务消息类型
    public enum ServersType
    {
        Zenmevio = 0,
        FriendMatching = 1,
        AddressBook = 2,
        /// <summary>
        /// SubscribeService and registration are aliases, so this type has only three values, 0 to
        /// 2.
        /// </summary>
        SubscribeService = FriendMatching,
        registration = AddressBook
    }

    /// <summary>
    /// Numbers differ from ServersType: AddressBook is 3 here but 2 there. Converting between the
    /// two by int therefore maps AddressBook to a different member.
    /// </summary>
    public enum svc_code_value
    {
        Zenmevio = 0,
        FriendMatching = 1,
        VodafoneFederation = 2,
        AddressBook = 3
    }

    public enum ServiceStatusCode
    {
        /// <summary>
        /// Codes that also exist in HTTP keep their HTTP numbers: 200, 400, 403, 404, 500 and 504.
        /// unknow is 0, so an unset field of this type reads as unknow.
        /// </summary>
        OK = 200,
        BadRequest = 400,
        Forbidden = 403,
        NoExist = 404,
        ServerError = 500,
        TimeOut = 504,
        OverflowMaxNumber = 520,
        DataExist = 521,
        NotIICUser = 522,
        unknow = 0
    }

    public enum SvcOrderStatus
    {
        open = 101,
        pause = 100,
        closed = 99,
        destroy = 98
    }
    /// <summary>
    /// 操作结果状态 
    /// </summary>
    public enum RelationStatus
    {
        //未知
        Unknown,

        //明确接受
        Accept,

        //明确拒绝
        Decline,
        /// <summary>
        /// Unknown, Accept and Decline take 0, 1 and 2 by position; only UsedToHidden (3) and
        /// Forward (4) add numbers. WaitAccept and its aliases NEW, WAITING and Waiting equal
        /// Unknown, so a waiting state cannot be told apart from an unknown one by value.
        /// </summary>
        UnDefine = Unknown,
        UNKNOWN = Unknown,
        WaitAccept = Unknown,
        Unkown = Unknown,
        Reject = Decline,
        NotAccept = Decline,
        //曾经隐身
        UsedToHidden = 3,
        None = Unknown,
        NONE = Unknown,
        True = Accept,
        ENABLED = Accept,
        Friend = Accept,
        WE_AGREED = Accept,
        False = Decline,
        DISABLED = Decline,
        Hide = Decline,
        WE_REJETCED = Decline,
        Forward = 4,
        NULL = Unknown,
        NEW = WaitAccept,
        WAITING = WaitAccept,
        Waiting = WaitAccept,
        ACTIVE = Accept,
        ACCEPTED = Accept,
        CONFIRMED = Accept,
        OK = Accept,
        INACTIVE = Decline,
        BLOCKED = Decline,
        REALLY_CLOSE = Decline
    }

    /// <summary>
    /// 好友权限状态
    /// </summary>
    public enum BuddyRelationStatus
    {
        /// <summary>
        /// AllDecline is 0, so an unset field of this type reads as AllDecline. The E_PERMISSION
        /// names map one-to-one onto the four base values.
        /// </summary>
        AllDecline = 0,
        AllAccept = 1,
        NeedApply = 2,
        Unknow = 3,
        DenyAll = AllDecline,
        NO = AllDecline,
        PermitAll = AllAccept,
        YES = AllAccept,
        Agree = AllAccept,
        Default = Unknow,
        UNCONFIRMED = Unknow,
        E_PERMISSION_DENY = AllDecline,
        E_PERMISSION_ALLOW = AllAccept,
        E_PERMISSION_ASK = NeedApply,
        E_PERMISSION_IGNORE = Unknow
    }

    /// <summary>
    /// 可视通讯权限状态
    /// </summary>
    public enum IvrRelationStatus
    {
        /// <summary>
        /// AllDecline is 0 and Unkonw is 6, so an unset field reads as AllDecline, not as unknown.
        /// </summary>
        AllDecline = 0,
        AllAccpet = 1,
        BuddyOkOtherApply = 2,
        BuddyOkOtherDecline = 3,
        NeedApply = 4,
        BuddyApplyOtherDecline = 5,
        Unkonw = 6,
        DenyAll = AllDecline,
        Default = Unkonw,
        NONE = Unkonw,
        UNKNOWN = Unkonw,
        // Scope codes as the server sends them, "0" to "5"; they share the numbers above.
        ALL_FRIEND = 0,
        /// <summary>
        /// As an example of the overlap, 3 reads as BuddyOkOtherDecline, CN_STRANGER and
        /// IVR_RELATION_FREE_TO_USE. Enum.ToString on such a value may return any of them.
        /// </summary>
        ALL_STRANGER = 1,
        CN_FRIEND = 2,
        CN_STRANGER = 3,
        HK_TW_MAC_FRIEND = 4,
        HK_TW_MAC_STRANGER = 5,
        IVR_RELATION_IGNORE = Unkonw,
        IVR_RELATION_ALLOW = AllAccpet,
        IVR_RELATION_ASK = NeedApply,
        IVR_RELATION_AUTH_TO_USE = BuddyOkOtherApply,
        IVR_RELATION_FREE_TO_USE = BuddyOkOtherDecline,
        IVR_RELATION_AUTO_ACCEPT_TO_USE = BuddyApplyOtherDecline
    }

    /// <summary>
    /// 注销方式
    /// </summary>
    public enum LogoutType
    {
        Close = 0,
        Sms = 1,
        LiveUpdate = 2,
        Unknow = 3
    }

    //图片类型
    public enum ImageType
    {
        jpeg = 0,
        gif = 1,
        bmp = 2,
        png = 3,
        Jpeg = jpeg,
        Gif = gif,
        Bmp = bmp,
        Png = png
    }
    //客户端大小尺寸
    public enum Size_value_type
    {
        L = 0,
        S = 1
    }

    //支持的下载类型：
    public enum FileType
    {
        JPEG = 2,
        AVI = 8
    }

    //客户端请求类型
    public enum RequestType
    {
        CaptureToFile = 47000,
        ImageData = 47001,
    }

    //客户端返回类型
    public enum ReturnType
    {
        /// <summary>
        /// Each member is its RequestType counterpart plus 1000; for example, ImageData is 47001
        /// there and 48001 here.
        /// </summary>
        CaptureToFile = 48000,
        ImageData = 48001
    }

    //分辨率
    public enum Resolution
    {
        /// <summary>
        /// Each value is a single bit from 0x0001 to 0x0040, so values can be OR-ed into a mask;
        /// for example, QCIF | VGA is 0x0048. The type has no Flags attribute, so ToString on such
        /// a mask prints the number.
        /// </summary>
        QQCIF = 0x0001,
        _128x96 = 0x0002,
        QQVGA = 0x0004,
        QCIF = 0x0008,
        QVGA = 0x0010,
        CIF = 0x0020,
        VGA = 0x0040
    }

    //拍摄模式
    public enum CaptureMode
    {
        Image = 0,
        Video = 1
    }

    //拍摄结果类型
    public enum CaptureType
    {
        File = 0,
        Data = 1
    }

    public delegate void CameraEventHandler(object sender, CameraEventArgs e);

    //屏幕方向
    public enum Orientation
    {
        Landscape = 0,
        Portrait = 1
    }

    /// <summary>
    /// 综合信息类型
    /// </summary>
    public enum GeneralGetInfoType
    {
        SvcAgreement = 1,
        FeeText = 2
    }

    public enum DetailFlag
    {
        /// <summary>
        /// Values are 0, 1, 3 and 5 rather than consecutive, and 3 and 5 each include the bit of
        /// MinInfo (1).
        /// </summary>
        NoInfo = 0,
        MinInfo = 1,
        AllInfo = 3,
        MyInfo = 5
    }

    #region 设备类型
    public enum DeviceType
    {
        /// <summary>
        /// UnKnown, PC, Mobile and Wap get 0 to 3 by position, and each alias maps to one of them;
        /// for example, Web is Wap, 3.
        /// </summary>
        UnKnown,
        PC,
        Mobile,
        Wap,
        common = Mobile,
        None = UnKnown,
        Computer = PC,
        Web = Wap
    }
    #endregion

    public enum GenderType
    {
        /// <summary>
        /// UnKnown is 0 while None is -1, so an unset field reads as UnKnown, and None must be
        /// assigned explicitly.
        /// </summary>
        Boy = 1,
        Girl = 2,
        UnKnown = 0,
        None = -1,
        UNKOWN = UnKnown,
        NULL = UnKnown
    }

    public enum OptionType : byte
    {
        unknow = 0,
        yes = 1,
        no = 2,
        N = unknow,
        YES = yes,
        Supported = yes,
        OK = no,
    }

    public enum GprsLogType
    {
        sent = 0,
        receive = 1,
        Send = sent,
        Recv = receive,
        Receive = receive
    }

    public enum GprsLogChannel
    {
        tcp = 0,
        http = 1,
        EventManager = 2,
        PCSCF = http,
        MainSocket = tcp
    }

    //在线状态
    public enum StatusType
    {
        /// <summary>
        /// Values are not in declaration order: OffLine is 0, Away 100, Online 400 and Busy 600.
        /// Every state above zero is Away, Online or Busy; the rest are 0 or negative, with UnKnown
        /// at -1. A field left unset therefore reads OffLine, which is why Presence starts its
        /// field at UnKnown explicitly.
        /// </summary>
        Online = 400,
        Busy = 600,
        Away = 100,
        OffLine = 0,
        UnKnown = -1,
        OnLine = Online,
        Offline = OffLine,
        UnDefine = UnKnown,
        UnAvaiable = -2,
        Hidden = -3,
        OfflineAwaited = -4,
        NULL = UnKnown,
        None = UnKnown,
        Unknown = UnKnown,
        offline = OffLine,
        Leave = Away,
        SC_STATUS_ONLINE = Online,
        STATUS_OPEN = Online,
        STATUS_BUSY = Busy,
        STATUS_AWAY = Away,
        STATUS_CLOSED = OffLine
    }

    //列表模式
    public enum GroupType
    {
        /// <summary>
        /// Numbers start at 1, so 0 has no name; Configure starts its list mode at Contacts, 2.
        /// </summary>
        Statu = 1,
        Contacts = 2,
        Device = 3,
        Fetion = Contacts
    }

    //好友类型
    public enum FriendsType
    {
        /// <summary>
        /// Distinct values run from 1 to 20, and every other name aliases one of them. For example,
        /// Contacts, Normal and Pending_ are all Buddy (1), and WATCHERS is Block (7). UnKnown is 6
        /// and 0 has no name, so an unset Group.type holds an unnamed 0.
        /// </summary>
        Buddy = 1,
        MobileFriend = 2,
        ChatFriend = 3,
        BuddyGroup = 4,
        ChatGroup = 5,
        UnKnown = 6,
        Block = 7,
        AddressListGroup = 8,
        AddressListUser = 9,
        UnGrouping = 10,
        NormalGroup_DeleMember = 11,
        group = ChatGroup,
        blacklist = Block,
        AlreadyBeDeleted = 12,
        Separator = 13,
        Buddies = Buddy,
        Contacts = Buddy,
        Pending_ = Buddy,
        MobileBuddies = MobileFriend,
        MobileContacts = MobileFriend,
        Mobile_ = MobileFriend,
        MegWap = MobileFriend,
        ContactList = BuddyGroup,
        Group_ = BuddyGroup,
        Blacklist = Block,
        Blocked_ = Block,
        AllFriends = 14,
        NULL = UnKnown,
        Normal = Buddy,
        Mcloud = Buddy,
        BIM = MobileFriend,
        Chatfriend = ChatFriend,
        Blocked = Block,
        WATCHERS = Block,
        SimpleIM = 15,
        Last_Contacts = 16,
        One = 17,
        Two = 18,
        cocall = 19,
        MutiFriend = 20
    }

    //消息类型
    public enum MessageType
    {
        /// <summary>
        /// The aliases pair send and receive names with the base kinds: SendFile is Transfer (2),
        /// ReceiveFile is Download (3), and MessageBroadcast is System (1).
        /// </summary>
        User = 0,
        System = 1,
        Transfer = 2,
        Download = 3,
        VoiceClip = 4,
        DownloadVoiceClip = 5,
        SendFile = Transfer,
        ReceiveFile = Download,
        SendVoiceClip = VoiceClip,
        ReceiveVoiceClip = DownloadVoiceClip,
        MessageBroadcast = System
    }

    //头像尺寸
    public enum PortraitSize
    {
        /// <summary>
        /// Values equal the numbers in the names: 24, 32, 64 and 96. Small and SMALL are 24, while
        /// big and longest are 96.
        /// </summary>
        small_24 = 24,
        middle_32 = 32,
        middle_64 = 64,
        big_96 = 96,
        Small = small_24,
        SMALL = small_24,
        big = big_96,
        longest = big_96
    }

    //查找会话窗口方式
    public enum SearchChatPageType
    {
        Uri = 0,
        SessionId = 1,
        IVRSessionId = 2
    }

    //扩展短信天数
    public enum SMSStatusType
    {
        /// <summary>
        /// The day names carry their day count as their value (1, 3, 7). sms is 0 and unknow is -1,
        /// which Presence uses as its starting value.
        /// </summary>
        day1 = 1,
        day3 = 3,
        day7 = 7,
        offline = 36500,
        sms = 0,
        unknow = -1,
        None = unknow
    }

    //手机设备指示器
    public enum MobileDeviceStatus
    {
        unknow = 0,
        close = 1,
        open = 2,
        phoning = 3,
        meeting = 4,
        NULL = unknow,
        Closed = close,
        Opened = open,
        Phoning = phoning,
        Conference = meeting
    }

    //IVR指示器
    public enum IVRStatuType
    {
        Default = 0,
        Start = 1,
        End = 2,
        TimeOut = 3,
        AllCancel = 4,
        Cancel = 5,
        Accept = 6
    }

    //文件正式传送类型
    public enum FileShareTransmissionType
    {
        Directed = 0,
        Continued = 1,
        Relay = 2
    }

    //上传还是下载
    public enum FileShareTransmissionDirection
    {
        Upload = 0,
        Download = 1
    }

    //内容类型
    public enum FileShareContentType
    {
        Portrait=0, //头像
        Image=1,    //图片
        KnownFileType = 2,//已知文件类型
        UnKnownFileType =3//未知文件类型
    }
    //摄像头检查
    public enum ECamera
    {
        Unknow=0,
        Have=1,
        No=2
    }

    //发送消息类型
    public enum SendType
    {
        Msg = 1,//消息
        AddressListContactSms = 2,//通讯录发送短信
        OfflineSms = 3, //普通短信
        TempGroupMsg = 4,//临时会话
        OnlineSms = 5,//online会话

        OnlineGroupSms = 6,//群组消息

        VoiceCall = 7,//语音电话
        ReceiveMsg = 8,//接受短信
        NormalGroupMsg = 9,//接受群组消息
        OfflineGroupSms = 10,//离线群组短信
        ReceivedSms = 11//接收到的短信，以备转发

    }
    //Http请求操作结果
    public delegate void HttpRequestResultHandler(
    SendItemClass sendItem,
    RequestResult objResult);

    public delegate void HttpEventHandler(SendItemClass sendItem, HttpEventArgs e);

    
    public delegate void PGGroupEventHandler(object sender, PGGroupEventArgs e);

    public enum PGGroupAction
    {
        /// <summary>
        /// Unknown through PresenceRsp are numbered 0 to 14 by position, so inserting a member
        /// shifts every later number and every alias tied to it. Failed equals Unknown, so a
        /// failure reads the same as no action.
        /// </summary>
        Unknown = 0,
        PGSearchGroup,
        PGGetGroupList,
        PGApplyGroup,
        PGCancelApplication,
        PGQuitGroup,
        PGQuitGroupRsp,
        PGJoinGroup,
        PGGetGroupInfo,
        ApproveResult,
        GroupDeleted,
        DeleteMember,
        MemberDestroyed,
        PresenceChanged,
        PresenceRsp,
        Failed = Unknown,
        PGGroupPresence = PresenceChanged,
        PGGroupMemberRemove = DeleteMember,
        PGGroupDelete = GroupDeleted,
        PGGroupApprove = ApproveResult,
        PGGroupExit = MemberDestroyed,
        PGGroupJoinInGroup = PGJoinGroup,
        SearchGroup = PGSearchGroup,
        GetGrpList = PGGetGroupList,
        Subscribe = PGApplyGroup,
        CancelApp = PGCancelApplication,
        QuitGroup = PGQuitGroup,
        JoinGroup = PGJoinGroup,
        AppResult = ApproveResult,
        GrpDeleted = GroupDeleted,
        MemberQuit = MemberDestroyed,
        PresencePub = PresenceChanged,
        PresenceSub = PresenceRsp
    }

    public enum PGGroupValidateType
    {
        Unknown,
        Allowed,
        Forbidden,
        ApproveNeeded,
        None = Unknown,
        AllowAnyoneToJoin = Allowed,
        JoinGroup = Allowed,
        AutoValidate = Allowed,
        InviteOnly = Forbidden,
        RequireApprovalToJoin = ApproveNeeded,
        OwnerMemberValidate = ApproveNeeded,
        SendApplication = ApproveNeeded
    }

    public enum PGGroupSubscriptionStatus
    {
        Unknown,
        SuperAdmin,
        Admin,
        Subscriber,
        Applicant,
        Rejected,
        Failed = Unknown,
        Subscription = Subscriber,
        JoinGroupAgree = Subscriber,
        SubscriptionApprovaling = Applicant,
        JoinGroupReject = Rejected,
        UnSubscription = 6,
        UnSubscribed = UnSubscription
    }

    public enum PGGroupSearchable
    {
        Unknown,
        Allowed,
        Forbidden,
        Yes = Allowed,
        No = Forbidden,
        /// <summary>
        /// Unknown, Allowed and Forbidden are 0 to 2 by position, so the explicit 3 follows them
        /// without a clash.
        /// </summary>
        DeleteHistoryRecord = 3
    }

   
    #region 获取通讯录相关部分
    public enum AddressListType
    {
        sim = 0,
        addressList = 1
    }
    #endregion

    #region 配置与注册表
    /// <summary>
    /// Test is 0, so it is part of every value: HasFlag(Test) is always true, and ToString of 0
    /// prints Test. Process | MetaData is 3 and prints "Process, MetaData".
    /// </summary>
    [Flags]
    public enum ConfigXmlFlags
    {
        Test = 0,
        Process = 1,
        MetaData = 2
    }

    public enum ErrorResult
    {
        ERROR_SUCCESS = 0
    }

    public enum RegistryValueKind
    {
        /// <summary>
        /// Numbers match the Win32 registry value types REG_SZ (1), REG_EXPAND_SZ (2), REG_BINARY
        /// (3), REG_DWORD (4) and REG_MULTI_SZ (7).
        /// </summary>
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7
    }

    internal enum RootKeys : uint
    {
        /// <summary>
        /// These are the Win32 predefined root key handles, HKEY_CLASSES_ROOT through HKEY_USERS.
        /// The uint base type is needed because these numbers exceed int.MaxValue.
        /// </summary>
        ClassesRoot = 0x80000000,
        CurrentUser = 0x80000001,
        LocalMachine = 0x80000002,
        Users = 0x80000003
    }
    #endregion

    #region 网络连接
    public enum ConnStatus
    {
        Disconnected = 0,
        Connected = 1,
        Waiting = 2,
        Error = 3
    }

    public enum ConnectionMode
    {
        Synchronous = 0,
        Asynchronous = 1
    }

    public enum ConnectionPriority
    {
        Voice = 0x20000,
        UserInteractive = 0x8000,
        UserBackground = 0x2000,
        UserIdle = 0x800,
        HighPriorityBackground = 0x200,
        IdleBackground = 0x80,
        ExternalInteractive = 0x20,
        LowBackground = 0x08,
        Cached = 0x02
    }

    public enum ConnectionStatus
    {
        /// <summary>
        /// The high nibble groups the codes: 0x10s connected or suspended, 0x20s disconnected or
        /// failed, 0x40s waiting to connect, and 0x80s waiting to disconnect. For example,
        /// WaitingForNetwork is 0x42, and 0x42 &amp; 0xF0 is 0x40.
        /// </summary>
        Unknown = 0x00,
        Connected = 0x10,
        Suspended = 0x11,
        Disconnected = 0x20,
        ConnectionFailed = 0x21,
        ConnectionCanceled = 0x22,
        ConnectionDisabled = 0x23,
        NoPathToDestination = 0x24,
        WaitingForPath = 0x25,
        WaitingForPhone = 0x26,
        PhoneOff = 0x27,
        ExclusiveConflict = 0x28,
        NoResource = 0x29,
        ConnectionLinkFailed = 0x2A,
        AuthenticationFailed = 0x2B,
        WaitingConnection = 0x40,
        WaitingForResource = 0x41,
        WaitingForNetwork = 0x42,
        WaitingDisconnection = 0x80,
        WaitingConnectionAbort = 0x81
    }

    /// <summary>
    /// A struct lays out its fields in declared order by default, so the order and sizes of these
    /// fields set the memory layout whenever it is marshalled. Reordering or retyping a field
    /// changes that layout.
    /// </summary>
    internal struct ConnectionInfo
    {
        public uint cbSize;
        public uint dwParams;
        public uint dwFlags;
        public uint dwPriority;
        public int bExclusive;
        public int bDisabled;
        public Guid guidDestNet;
        public IntPtr hWnd;
        public uint uMsg;
        public uint lParam;
        public uint ulMaxCost;
        public uint ulMinRcvBw;
        public uint ulMaxConnLatency;
    }

    public delegate void NetowkMonitorEventHandler(ConnectionManager p_objConnMgr, NetworkMonitorEventArgs p_objNetworkMonitorEventArg);
    #endregion
}
