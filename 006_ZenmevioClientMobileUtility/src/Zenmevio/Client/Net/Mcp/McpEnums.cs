namespace Zenmevio.Client.Net.Mcp
{
    /// <summary>
    /// Command kinds carried in a message. They are a separate numbering from Event, even where the
    /// names match: VoiceClipOption is 4 here but 116 in Event.
    /// </summary>
    public enum CommandID
    {
        /// <summary>
        /// Zero is the value a CommandID field holds before anything is assigned, so it serves as
        /// the "not set" kind.
        /// </summary>
        unkonw = 0,
        SharedContentOption = 1,
        SharedContentInfo = 2,
        InfoCancelShareContent = 3,
        VoiceClipOption = 4,
        VoiceClipInfo = 5,
        InviteWithVoiceClip = 6,
        Invite = 7,
        KeepALive = 8,
        Start_Transport = SharedContentOption,
        ShareContentOption = SharedContentOption,
        ShareContent = SharedContentInfo,
        RejectShareContent = InfoCancelShareContent,
        VoiceClipOptions = VoiceClipOption,
        SendVoiceClipGPRS_Url = VoiceClipInfo,
        StartSingleChatWithVoiceClip = InviteWithVoiceClip,
        StartSingleChat = Invite,
        KeepAlive = KeepALive,
    }

    /// <summary>
    /// Each tag packs three fields as (Method &lt;&lt; 16) | (Event &lt;&lt; 8) | slot. For
    /// example, S_SubscribeService_ARGS = 733632 = 0xB31C0, which gives Method.S (11),
    /// Event.SubscribeService (0x31 = 49) and slot 0xC0. A new tag must follow the same layout, or
    /// it will not line up with its method and event.
    /// </summary>
    public enum Element
    {
        /// <summary>
        /// Zero cannot collide with a packed tag, because every packed tag has a slot byte of at
        /// least 0xC0.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Slot 0xC0 is always the ARGS root and 0xC1 is the RESULTS root, so 733633 below is the
        /// RESULTS tag for the same call. Child elements are numbered from 0xC2 upward within their
        /// call.
        /// </summary>
        S_SubscribeService_ARGS = 733632,
        S_SubscribeService_SERVICES = 733634,
        S_SubscribeService_SERVICE = 733635,
        S_SubscribeService_RESULTS = 733633,
        S_UnsubscribeService_ARGS = 733888,
        S_UnsubscribeService_SERVICES = 733890,
        S_UnsubscribeService_SERVICE = 733891,
        S_UnsubscribeService_RESULTS = 733889,
        /// <summary>
        /// The R tags use event byte 0. For example, R_ARGS = 590016 = 0x900C0, which is Method.R
        /// (9), event 0 and slot 0xC0.
        /// </summary>
        R_ARGS = 590016,
        R_DEVICE = 590018,
        R_CAPS = 590019,
        R_EVENTS = 590020,
        R_OEM_TAG = 590021,
        R_PERSONAL_INFO = 590022,
        R_PERSONAL = 590023,
        R_SERVICES = 590024,
        R_CONFIG = 590025,
        R_MOBILE_DEVICE = 590026,
        R_CONTACTS = 590027,
        R_BUDDY_LISTS = 590028,
        R_BUDDIES = 590029,
        R_MOBILE_BUDDIES = 590030,
        R_CHAT_FRIENDS = 590031,
        R_BLACKLIST = 590032,
        R_GROUP_LIST = 590033,
        R_PRESENCE = 590034,
        R_BASIC = 590035,
        R_RESULTS = 590017,
        R_CLIENT = 590036,
        R_CUSTOM_CONFIG = 590037,
        R_USER_INFO = 590038,
        R_SCORE = 590039,
        /// <summary>
        /// BN tags encode Method.BN (3) in the top field. For example, BN_registration_EVENTS =
        /// 209858 = 0x333C2 comes from event 0x33 = 51 (registration) and slot 0xC2.
        /// </summary>
        BN_registration_EVENTS = 209858,
        BN_registration_EVENT = 209859,
        BN_PersonalInfo_EVENTS = 210370,
        BN_PersonalInfo_EVENT = 210371,
        BN_PersonalInfo_RESULTS = 210369,
        BN_PersonalInfo_PERSONAL = 210372,
        BN_PersonalInfo_SERVICES = 210373,
        BN_PersonalInfo_SERVICE = 210374,
        BN_PersonalInfo_CONFIG = 210375,
        BN_PersonalInfo_PHRASES = 210376,
        BN_PersonalInfo_PHRASE = 210377,
        BN_PersonalInfo_MOBILE_DEVICE = 210378,
        BN_PersonalScore_EVENTS = 226242,
        BN_PersonalScore_EVENT = 226243,
        BN_PersonalScore_RESULTS = 226241,
        BN_PersonalScore_SCORE = 226244,
        /// <summary>
        /// This value does not follow the packed layout. It equals Event.PersonalScore (115), not a
        /// (method, event, slot) triple, so code that splits tags into fields will not decode it.
        /// </summary>
        PersonalScore = 115,
        S_GetPersonalInfo_ARGS = 734912,
        S_GetPersonalInfo_PERSONAL = 734914,
        S_GetPersonalInfo_SERVICES = 734915,
        S_GetPersonalInfo_CONFIG = 734916,
        S_GetPersonalInfo_MOBILE_DEVICE = 734917,
        S_GetPersonalInfo_RESULTS = 734913,
        S_GetPersonalInfo_SERVICE = 734918,
        S_GetPersonalInfo_PHRASES = 734919,
        S_GetPersonalInfo_PHRASE = 734920,
        S_SetPersonalInfo_ARGS = 735168,
        S_SetPersonalInfo_PERSONAL = 735170,
        S_SetPersonalInfo_RESULTS = 735169,
        S_SetPersonalConfig_ARGS = 735424,
        S_SetPersonalConfig_CONFIG = 735426,
        S_SetPersonalConfig_PHRASES = 735427,
        S_SetPersonalConfig_PHRASE = 735428,
        S_SetPersonalConfig_CUSTOM_CONFIG = 735429,
        S_SetPersonalConfig_RESULTS = 735425,
        S_SetPassword_ARGS = 735680,
        S_SetPassword_PASSWORD = 735682,
        S_SetPresence_ARGS = 735936,
        S_SetPresence_PRESENCE = 735938,
        S_SetPresence_BASIC = 735939,
        S_SetPresence_EXTENDED = 735940,
        S_SetPresence_RESULTS = 735937,
        BN_ContactList_EVENTS = 211906,
        BN_ContactList_EVENT = 211907,
        BN_ContactList_RESULTS = 211905,
        BN_ContactList_CONTACTS = 211908,
        BN_ContactList_BUDDY_LISTS = 211909,
        BN_ContactList_BUDDY_LIST = 211910,
        BN_ContactList_BUDDIES = 211911,
        BN_ContactList_BUDDY = 211912,
        BN_ContactList_MOBILE_BUDDIES = 211913,
        BN_ContactList_MOBILE_BUDDY = 211914,
        BN_ContactList_CHAT_FRIENDS = 211915,
        BN_ContactList_CHAT_FRIEND = 211916,
        BN_ContactList_BLACKLIST = 211917,
        BN_ContactList_BLOCKED = 211918,
        /// <summary>
        /// The event byte here is 0x3C = 60 (GetContactList). The BUDDY_LIST to BLOCKED child slots
        /// 0xC8 to 0xCC were added after RESULTS, so a slot's position in this list says nothing
        /// about its numeric order.
        /// </summary>
        S_GetContactList_ARGS = 736448,
        S_GetContactList_CONTACTS = 736450,
        S_GetContactList_BUDDY_LISTS = 736451,
        S_GetContactList_BUDDIES = 736452,
        S_GetContactList_MOBILE_BUDDIES = 736453,
        S_GetContactList_CHAT_FRIENDS = 736454,
        S_GetContactList_BLACKLIST = 736455,
        S_GetContactList_RESULTS = 736449,
        S_GetContactList_BUDDY_LIST = 736456,
        S_GetContactList_BUDDY = 736457,
        S_GetContactList_MOBILE_BUDDY = 736458,
        S_GetContactList_CHAT_FRIEND = 736459,
        S_GetContactList_BLOCKED = 736460,
        S_GetContactsInfo_ARGS = 736704,
        S_GetContactsInfo_CONTACTS = 736706,
        S_GetContactsInfo_CONTACT = 736707,
        S_GetContactsInfo_RESULTS = 736705,
        S_GetContactsInfo_PERSONAL = 736708,
        S_GetContactsInfo_MOBILE_DEVICE = 736709,
        S_GetLocalContactsInfo_ARGS = 736960,
        S_GetLocalContactsInfo_CONTACTS = 736962,
        S_GetLocalContactsInfo_CONTACT = 736963,
        S_GetLocalContactsInfo_RESULTS = 736961,
        S_AddBuddy_ARGS = 737216,
        S_AddBuddy_CONTACTS = 737218,
        S_AddBuddy_BUDDIES = 737219,
        S_AddBuddy_BUDDY = 737220,
        S_AddBuddy_RESULTS = 737217,
        S_AddBuddy_MOBILE_BUDDIES = 737221,
        S_AddBuddy_MOBILE_BUDDY = 737222,
        S_DeleteBuddy_ARGS = 737472,
        S_DeleteBuddy_CONTACTS = 737474,
        S_DeleteBuddy_BUDDIES = 737475,
        S_DeleteBuddy_BUDDY = 737476,
        S_DeleteBuddy_RESULTS = 737473,
        S_DeleteChatFriend_ARGS = 737728,
        S_DeleteChatFriend_CONTACTS = 737730,
        S_DeleteChatFriend_CHAT_FRIENDS = 737731,
        S_DeleteChatFriend_CHAT_FRIEND = 737732,
        S_DeleteChatFriend_RESULTS = 737729,
        S_DeleteMobileBuddy_ARGS = 737984,
        S_DeleteMobileBuddy_CONTACTS = 737986,
        S_DeleteMobileBuddy_MOBILE_BUDDIES = 737987,
        S_DeleteMobileBuddy_MOBILE_BUDDY = 737988,
        S_DeleteMobileBuddy_RESULTS = 737985,
        S_SetBuddyInfo_ARGS = 738240,
        S_SetBuddyInfo_CONTACTS = 738242,
        S_SetBuddyInfo_BUDDIES = 738243,
        S_SetBuddyInfo_BUDDY = 738244,
        S_SetBuddyInfo_RESULTS = 738241,
        S_SetMobileBuddyInfo_ARGS = 738496,
        S_SetMobileBuddyInfo_CONTACTS = 738498,
        S_SetMobileBuddyInfo_MOBILE_BUDDIES = 738499,
        S_SetMobileBuddyInfo_MOBILE_BUDDY = 738500,
        S_SetMobileBuddyInfo_RESULTS = 738497,
        S_SetBuddyLists_ARGS = 738752,
        S_SetBuddyLists_CONTACTS = 738754,
        S_SetBuddyLists_BUDDIES = 738755,
        S_SetBuddyLists_BUDDY = 738756,
        S_SetBuddyLists_MOBILE_BUDDIES = 738757,
        S_SetBuddyLists_MOBILE_BUDDY = 738758,
        S_SetBuddyLists_RESULTS = 738753,
        S_CreateBuddyList_ARGS = 739008,
        S_CreateBuddyList_CONTACTS = 739010,
        S_CreateBuddyList_BUDDY_LISTS = 739011,
        S_CreateBuddyList_BUDDY_LIST = 739012,
        S_CreateBuddyList_RESULTS = 739009,
        S_DeleteBuddyList_ARGS = 739264,
        S_DeleteBuddyList_CONTACTS = 739266,
        S_DeleteBuddyList_BUDDY_LISTS = 739267,
        S_DeleteBuddyList_BUDDY_LIST = 739268,
        S_DeleteBuddyList_RESULTS = 739265,
        S_SetBuddyListInfo_ARGS = 739520,
        S_SetBuddyListInfo_CONTACTS = 739522,
        S_SetBuddyListInfo_BUDDY_LISTS = 739523,
        S_SetBuddyListInfo_BUDDY_LIST = 739524,
        S_SetBuddyListInfo_RESULTS = 739521,
        S_InviteMobileUser_ARGS = 739776,
        S_InviteMobileUser_CONTACTS = 739778,
        S_InviteMobileUser_CONTACT = 739779,
        S_InviteMobileUser_RESULTS = 739777,
        S_HandleContactRequest_ARGS = 740032,
        S_HandleContactRequest_CONTACTS = 740034,
        S_HandleContactRequest_BUDDIES = 740035,
        S_HandleContactRequest_BUDDY = 740036,
        S_HandleContactRequest_RESULTS = 740033,
        BN_contact_EVENTS = 216002,
        BN_contact_EVENT = 216003,
        BN_contact_CONTACTS = 216004,
        BN_contact_BUDDIES = 216005,
        BN_contact_BUDDY = 216006,
        BN_contact_MOBILE_BUDDIES = 216007,
        BN_contact_MOBILE_BUDDY = 216008,
        BN_contact_CHAT_FRIENDS = 216009,
        BN_contact_CHAT_FRIEND = 216010,
        BN_contact_BLACKLIST = 216011,
        BN_contact_BLOCKED = 216012,
        BN_contact_APPLICATION = 216013,
        BN_contact_CONTACT = 216014,
        S_AddToBlacklist_ARGS = 740544,
        S_AddToBlacklist_CONTACTS = 740546,
        S_AddToBlacklist_BLACKLIST = 740547,
        S_AddToBlacklist_BLOCKED = 740548,
        S_AddToBlacklist_RESULTS = 740545,
        S_RemoveFromBlacklist_ARGS = 740800,
        S_RemoveFromBlacklist_CONTACTS = 740802,
        S_RemoveFromBlacklist_BLACKLIST = 740803,
        S_RemoveFromBlacklist_BLOCKED = 740804,
        S_RemoveFromBlacklist_RESULTS = 740801,
        BN_presence_EVENTS = 216770,
        BN_presence_EVENT = 216771,
        BN_presence_PRESENCE = 216772,
        BN_presence_BASIC = 216773,
        BN_presence_PERSONAL = 216774,
        BN_presence_EXTENDED = 216775,
        BN_presence_LOCATION = 216776,
        BN_presence_MOBILE_DEVICE_STATUS = 216777,
        BN_presence_TONE = 216778,
        BN_presence_TONE_CODE = 216779,
        BN_presence_TONE_NAME = 216780,
        BN_presence_SINGER = 216781,
        BN_presence_TONE_INFO = 216782,
        BN_presence_PRICE = 216783,
        BN_presence_TONE_VALID_DAY = 216784,
        BN_presence_UPDATE_TIME = 216785,
        BN_presence_DOWNLOAD_TIMES = 216786,
        BN_presence_PRELISTEN_URL = 216787,
        BN_presence_SP_NAME = 216788,
        BN_presence_TONE_VALID = 216789,
        BN_presence_TONES = 216790,
        BN_presence_REGION = 216791,
        BN_presence_SETTINGS = 216792,
        BN_presence_SETTING = 216793,
        BN_presence_ID = 216794,
        BN_presence_TARGET_TYPE = 216795,
        BN_presence_TARGET = 216796,
        BN_presence_TIME_TYPE = 216797,
        BN_presence_START_TIME = 216798,
        BN_presence_END_TIME = 216799,
        S_GetGlobalPermission_ARGS = 741312,
        S_GetGlobalPermission_PERMISSIONS = 741314,
        S_GetGlobalPermission_RESULTS = 741313,
        S_GetContactPermission_ARGS = 741568,
        S_GetContactPermission_PERMISSIONS = 741570,
        S_GetContactPermission_PERMISSION = 741571,
        S_GetContactPermission_RESULTS = 741569,
        S_SetGlobalPermission_ARGS = 741824,
        S_SetGlobalPermission_PERMISSIONS = 741826,
        S_SetGlobalPermission_RESULTS = 741825,
        S_SetContactPermission_ARGS = 742080,
        S_SetContactPermission_PERMISSIONS = 742082,
        S_SetContactPermission_PERMISSION = 742083,
        S_SetContactPermission_RESULTS = 742081,
        BN_permission_EVENTS = 218050,
        BN_permission_EVENT = 218051,
        BN_permission_PERMISSIONS = 218052,
        BN_permission_PERMISSION = 218053,
        /// <summary>
        /// M tags use Method.M (6) and Event.ShareContent (85): 415170 = 0x655C2.
        /// </summary>
        M_ShareContent_ACTION = 415170,
        M_ShareContent_FILE = 415171,
        /// <summary>
        /// IN tags use Method.IN (14) with event byte 0: 917698 = 0xE00C2.
        /// </summary>
        IN_ACTION = 917698,
        IN_TRANSMIT = 917699,
        IN_FILE = 917700,
        IN_PREVIEW_IMAGE = 917701,
        IN_SHARE_CONTENT = 917702,
        IN_IS_COMPOSING = 917703,
        IN_STATE = 917704,
        IN_UPGRADE_SESSION = 917705,
        IN_PARTICIPANTS = 917706,
        IN_PARTICIPANT = 917707,
        /// <summary>
        /// O tags use Method.O (13) with event byte 0: 852162 = 0xD00C2.
        /// </summary>
        O_SHARE_CONTENT = 852162,
        O_CAPS = 852163,
        O_CLIENT = 852164,
        O_Voice_Clip = 852165,
        S_CreateTemporaryGroup_ARGS = 743616,
        S_CreateTemporaryGroup_PARTICIPANTS = 743618,
        S_CreateTemporaryGroup_PARTICIPANT = 743619,
        S_CreateTemporaryGroup_RESULTS = 743617,
        S_CreateTemporaryGroup_TEMPORARY_GROUP = 743620,
        S_AddParticipant_ARGS = 743872,
        S_AddParticipant_TEMPORARY_GROUP = 743874,
        S_AddParticipant_PARTICIPANT = 743875,
        S_AddParticipant_RESULTS = 743873,
        BN_Group_EVENTS = 220098,
        BN_Group_EVENT = 220099,
        BN_Group_MEMBER = 220100,
        S_StartVoiceChat_ARGS = 744640,
        S_StartVoiceChat_VOICE_CHAT = 744642,
        S_StartVoiceChat_USERS = 744643,
        S_StartVoiceChat_USER = 744644,
        S_StartVoiceChat_RESULTS = 744641,
        S_StartVoiceChat_FAILED_USERS = 744645,
        S_MatchFriends_ARGS = 744896,
        S_MatchFriends_PAGE_SIZE = 744898,
        S_MatchFriends_CONDITIONS = 744899,
        S_MatchFriends_RETURN_FIELDS = 744900,
        S_MatchFriends_RESULTS = 744897,
        S_MatchFriends_FRIENDS = 744901,
        S_MatchFriends_FRIEND = 744902,
        /// <summary>
        /// The event byte is 0x5E = 94, which is Event.system_message.
        /// </summary>
        M_system_message_MSG = 417474,
        M_system_message_VALIDITY = 417475,
        M_system_message_CONTENT = 417476,
        M_system_message_URL = 417477,
        S_PGSearchGroup_ARGS = 745664,
        S_PGSearchGroup_GROUP = 745666,
        S_PGSearchGroup_CONDITION = 745667,
        S_PGSearchGroup_RESULT_FIELDS = 745668,
        S_PGSearchGroup_RESULTS = 745665,
        S_PGSearchGroup_GROUPS = 745669,
        S_PGCreateGroup_ARGS = 745920,
        S_PGCreateGroup_GROUP = 745922,
        S_PGCreateGroup_RESULTS = 745921,
        S_PGCreateGroup_GROUP_LIST_VERSION = 745923,
        S_PGGetGroupList_ARGS = 746176,
        S_PGGetGroupList_GROUP_LIST = 746178,
        S_PGGetGroupList_RESULTS = 746177,
        S_PGGetGroupList_GROUP = 746179,
        S_PGApplyGroup_ARGS = 746432,
        S_PGApplyGroup_GROUP = 746434,
        S_PGApplyGroup_RESULT = 746435,
        S_PGApplyGroup_STATUS_CODE = 746436,
        S_PGCancelApplication_ARGS = 746688,
        S_PGCancelApplication_APPLICATIONS = 746690,
        S_PGCancelApplication_APPLICATION = 746691,
        S_PGCancelApplication_RESULTS = 746689,
        /// <summary>
        /// SUB tags use Method.SUB (12): 812480 = 0xC65C0, which gives event 0x65 = 101
        /// (PGPresence) and slot 0xC0.
        /// </summary>
        SUB_PGPresence_ARGS = 812480,
        SUB_PGPresence_SUBSCRIPTION = 812482,
        SUB_PGPresence_GROUPS = 812483,
        SUB_PGPresence_GROUP = 812484,
        SUB_PGPresence_PRESENCE = 812485,
        SUB_PGPresence_BASIC = 812486,
        SUB_PGPresence_MEMBER = 812487,
        SUB_PGPresence_MANAGEMENT = 812488,
        SUB_PGPresence_RESULTS = 812481,
        S_PGQuitGroup_ARGS = 747200,
        S_PGQuitGroup_GROUP = 747202,
        S_PGQuitGroup_RESULTS = 747201,
        S_PGGetGroupInfo_ARGS = 747456,
        S_PGGetGroupInfo_GROUPS = 747458,
        S_PGGetGroupInfo_GROUP = 747459,
        S_PGGetGroupInfo_RESULTS = 747457,
        S_PGUpdatePersonalInfo_ARGS = 747712,
        S_PGUpdatePersonalInfo_PERSONAL_PROPERTIES = 747714,
        S_PGUpdatePersonalInfo_PERSONAL_PROPERTY = 747715,
        S_PGUpdatePersonalInfo_RESULTS = 747713,
        S_PGGetPersonalInfo_ARGS = 747968,
        S_PGGetPersonalInfo_PERSONAL_PROPERTIES = 747970,
        S_PGGetPersonalInfo_PERSONAL_PROPERTY = 747971,
        S_PGGetPersonalInfo_RESULTS = 747969,
        S_PGGetGroupMembers_ARGS = 748224,
        S_PGGetGroupMembers_GROUPS = 748226,
        S_PGGetGroupMembers_GROUP = 748227,
        S_PGGetGroupMembers_RESULTS = 748225,
        S_PGGetGroupMembers_MEMBER = 748228,
        S_PGSetPresence_ARGS = 748480,
        S_PGSetPresence_GROUPS = 748482,
        S_PGSetPresence_GROUP = 748483,
        S_PGSetPresence_PRESENCE = 748484,
        S_PGSetPresence_BASIC = 748485,
        S_PGSetPresence_RESULTS = 748481,
        S_PGUpdateGroupInfo_ARGS = 748736,
        S_PGUpdateGroupInfo_GROUP = 748738,
        S_PGUpdateGroupInfo_RESULTS = 748737,
        S_PGSetMemberPermission_ARGS = 748992,
        S_PGSetMemberPermission_GROUP = 748994,
        S_PGSetMemberPermission_MEMBER = 748995,
        S_PGSetMemberPermission_RESULTS = 748993,
        S_PGHandleApplication_ARGS = 749248,
        S_PGHandleApplication_AUTHORIZES = 749250,
        S_PGHandleApplication_AUTHORIZE = 749251,
        S_PGHandleApplication_RESULTS = 749249,
        S_PGDeleteGroupMember_ARGS = 749504,
        S_PGDeleteGroupMember_GROUP = 749506,
        S_PGDeleteGroupMember_MEMBER = 749507,
        S_PGDeleteGroupMember_RESULTS = 749505,
        S_PGDeleteGroup_ARGS = 749760,
        S_PGDeleteGroup_GROUP = 749762,
        S_PGDeleteGroup_RESULTS = 749761,
        BN_PGGroup_EVENTS = 225730,
        BN_PGGroup_EVENT = 225731,
        BN_PGGroup_GROUP = 225732,
        BN_PGGroup_AUTHORIZE = 225733,
        BN_PGGroup_MEMBER = 225734,
        BN_PGGroup_USER = 225735,
        BN_PGGroupList_EVENTS = 225986,
        BN_PGGroupList_EVENT = 225987,
        BN_PGGroupList_RESULTS = 225985,
        BN_PGGroupList_GROUP_LIST = 225988,
        BN_PGGroupList_GROUP = 225989,
        /// <summary>
        /// These keep the BN layout with events 49 and 50. For example, 209346 = 0x331C2, which is
        /// BN, SubscribeService and slot 0xC2.
        /// </summary>
        BN_SubscribeService_Events = 209346,
        BN_SubscribeService_Event = 209347,
        BN_SubscribeService_Services = 209348,
        BN_SubscribeService_Service = 209349,
        BN_UnsubscribeService_Events = 209602,
        BN_UnsubscribeService_Event = 209603,
        BN_UnsubscribeService_Services = 209604,
        BN_UnsubscribeService_Service = 209605,
        Empty = Unknown,
        /// <summary>
        /// Names the NetApp builders and parsers use. Where a name is the same field as a member
        /// above it is an alias of that member; otherwise it is a new field byte in the (method,
        /// event) of the message that carries it. A name stands for one message only: in a body of
        /// another method or event the same field byte decodes to another value.
        /// </summary>
        // BN, ContactList
        add_pending_buddy = 211919,
        // BN, contact
        InviteResultData = 216015,
        NotifyData = 216016,
        contactAckData = 216017,
        // BN, permission
        NTF_Permission_global = 218054,
        // BN, Group
        NTM_TempgP = 220101,
        SendTempgP = 220102,
        // M, ShareContent
        CONVERSATION = 415172,
        IMDN = 415173,
        // R, event 0
        AUTH = 590040,
        EMAIL = 590041,
        IDENTITY = 590042,
        PERMISSION = 590043,
        PHONENUMBER = 590044,
        RELATION = 590045,
        RESOURCE = 590046,
        USESECRET = 590047,
        R_PASSWORD = 590048,
        // S, SubscribeService
        USE_RESOURCE = 733636,
        S_SubscribeService_PRESENCE = 733637,
        // S, GetContactList
        USER_PROFILES_ATTRIBUTE_LIST = 736461,
        pending_buddy = 736462,
        // S, DeleteChatFriend
        CHAT_FRIENDS_ATTR = 737733,
        nickname_list = 737734,
        // S, DeleteMobileBuddy
        MOBILE_BUDDIES_ATTR = 737989,
        friends_list = 737990,
        // S, SetBuddyLists
        contactList = 738759,
        ChatFriend = 738760,
        moblieContact = 738761,
        // S, CreateBuddyList
        BUDDY_LIST_ATTR = 739013,
        contactListAckData = 739014,
        // S, DeleteBuddyList
        deleteGList = 739269,
        deleteListAckData = 739270,
        // S, SetBuddyListInfo
        contactsListInfo = 739525,
        setContactListAckData = 739526,
        // S, InviteMobileUser
        UpdateFriendAck = 739780,
        // S, HandleContactRequest
        contactRequest = 740037,
        // S, AddToBlacklist
        BLACKLIST_ATTR = 740549,
        blockedContact = 740550,
        blockedContactListAckData = 740551,
        // S, RemoveFromBlacklist
        UpdateBlockedContactListAck = 740805,
        // S, GetGlobalPermission
        AUTHORIZE = 741315,
        GetGlobal = 741316,
        // S, GetContactPermission
        AUTHORIZES = 741572,
        GetBuddy = 741573,
        // S, SetGlobalPermission
        SetGlobal = 741827,
        // S, SetContactPermission
        SetBuddy = 742084,
        // S, CreateTemporaryGroup
        Addition = 743621,
        // S, PGSearchGroup
        SEARCHGROPUS_EXACT = 745670,
        // S, PGGetGroupList
        groupListVersion = 746180,
        // SUB, PGPresence
        notifyType = 812489,
        sync = 812490,
        syncReq = 812491,
        update = 812492,
        // O, event 0
        O_ARGS = 852160,
        SERVERADDR = 852166,
        Uri = 852167,
        _responsecontent = 852168,
        // IN, event 0
        IN_ARGS = 917696,
        KEEPALIVE = 917708,
        KEEPALIVE_PING = 917709,
        CANCEL = 917710,
        TYPE = 917711,
        _voiceclip = 917714,
        _voiceclipcancle = 917715,
        _head = 917716,
        IN_RESPONSE = 917717,
        IN_IVR_MUTE_PLAYBACK_REQUEST = 917718,
    }

    /// <summary>
    /// Event codes fill the middle byte of each Element tag, so a value must stay within 0 to 255.
    /// Numbering starts at 48 (0x30), and Element tags are only defined for codes from that point
    /// up.
    /// </summary>
    public enum Event
    {
        /// <summary>
        /// Zero is the event byte shared by the R, IN and O tags, so it also stands for "no
        /// specific event" within the packed tags.
        /// </summary>
        Unknown = 0,
        UnsubscribeIIC = 48,
        SubscribeService = 49,
        UnsubscribeService = 50,
        registration = 51,
        KeepOnline = 52,
        PersonalInfo = 53,
        GetPersonalInfo = 54,
        SetPersonalInfo = 55,
        SetPersonalConfig = 56,
        SetPassword = 57,
        SetPresence = 58,
        ContactList = 59,
        GetContactList = 60,
        GetContactsInfo = 61,
        GetLocalContactsInfo = 62,
        AddBuddy = 63,
        DeleteBuddy = 64,
        DeleteChatFriend = 65,
        DeleteMobileBuddy = 66,
        SetBuddyInfo = 67,
        SetMobileBuddyInfo = 68,
        SetBuddyLists = 69,
        CreateBuddyList = 70,
        DeleteBuddyList = 71,
        SetBuddyListInfo = 72,
        InviteMobileUser = 73,
        HandleContactRequest = 74,
        contact = 75,
        AddToBlacklist = 76,
        RemoveFromBlacklist = 77,
        presence = 78,
        GetGlobalPermission = 79,
        GetContactPermission = 80,
        SetGlobalPermission = 81,
        SetContactPermission = 82,
        permission = 83,
        SendSMS = 84,
        ShareContent = 85,
        auto_reply = 86,
        SendCatSMS = 87,
        CreateTemporaryGroup = 88,
        AddParticipant = 89,
        CatMsg = 90,
        Group = 91,
        StartVoiceChat = 92,
        MatchFriends = 93,
        system_message = 94,
        be_matched = 95,
        PGSearchGroup = 96,
        PGCreateGroup = 97,
        PGGetGroupList = 98,
        PGApplyGroup = 99,
        PGCancelApplication = 100,
        PGPresence = 101,
        PGQuitGroup = 102,
        PGGetGroupInfo = 103,
        PGUpdatePersonalInfo = 104,
        PGGetPersonalInfo = 105,
        PGGetGroupMembers = 106,
        PGSetPresence = 107,
        PGUpdateGroupInfo = 108,
        PGSetMemberPermission = 109,
        /// <summary>
        /// Code 110 is not assigned. The numbering skips from 109 to 111.
        /// </summary>
        PGDeleteGroupMember = 111,
        PGDeleteGroup = 112,
        PGGroup = 113,
        PGGroupList = 114,
        /// <summary>
        /// Element.PersonalScore reuses this same number, 115.
        /// </summary>
        PersonalScore = 115,
        VoiceClipOption = 116,
        VoiceClipInfo = 117,
        SharedContentOption = 118,
        KeepAlive = 119,
        ImportContacts = 120,
        Empty = Unknown,
        /// <summary>
        /// Other names the callers give the same events.
        /// </summary>
        LoginPresence = presence,
        SMS_InputSMS = SendSMS,
        MSG_WAPPUSH = ShareContent,
        StartIVR = StartVoiceChat,
        SVC_RSP_GetPersonalInfo = GetPersonalInfo,
        SVC_RSP_SetPersonalInfo = SetPersonalInfo,
        SVC_RSP_SetPersonalConfig = SetPersonalConfig,
        SVC_RSP_SetPassword = SetPassword,
        SVC_RSP_SetPresence = SetPresence,
        GET_CONTACT_LIST = GetContactList,
        GET_CONTACTS_INFO = GetContactsInfo,
        GET_CONTACTS_INFO_LOCAL = GetLocalContactsInfo,
        ADD_BUDDY = AddBuddy,
        DELETE_BUDDY = DeleteBuddy,
        DELETE_CHAT_FRIEND = DeleteChatFriend,
        DELETE_MOBILE_BUDDY = DeleteMobileBuddy,
        SET_BUDDY_INFO = SetBuddyInfo,
        SET_MOBILE_BUDDY_INFO = SetMobileBuddyInfo,
        SET_BUDDY_LISTS = SetBuddyLists,
        CREATE_BUDDY_LIST = CreateBuddyList,
        DELETE_BUDDY_LIST = DeleteBuddyList,
        SET_BUDDY_LIST_INFO = SetBuddyListInfo,
        INVITE_MO_USER = InviteMobileUser,
        HANDLE_CONTACT_REQUEST = HandleContactRequest,
        ADD_TO_BLACKLIST = AddToBlacklist,
        REMOVE_FROM_BLACKLIST = RemoveFromBlacklist,
        GetGlobal_Permission = GetGlobalPermission,
        GetContact_Permission = GetContactPermission,
        SetGlobal_Permission = SetGlobalPermission,
        SetContact_Permission = SetContactPermission,
        MATC_FRIENDS = MatchFriends,
    }

    /// <summary>
    /// Header kinds are numbered from 16 to 37. They share no range with Method (0 to 14), but they
    /// do overlap Event's range from 48 downward no further than 37, so header kinds and event
    /// codes never share a value.
    /// </summary>
    public enum Header
    {
        A = 16,
        C = 17,
        E = 18,
        Q = 19,
        I = 20,
        L = 21,
        M = 22,
        D = 23,
        N = 24,
        X = 25,
        F = 26,
        S = 27,
        K = 28,
        T = 29,
        V = 30,
        W = 31,
        /// <summary>
        /// The two-letter kinds continue the single sequence. Their numbers come from position in
        /// the list, not from the letters.
        /// </summary>
        RT = 32,
        RB = 33,
        RQ = 34,
        UK = 35,
        SO = 36,
        XI = 37,
        /// <summary>
        /// Full names of the kinds, after the compact letters of SIP-style headers.
        /// </summary>
        Authorization = A,
        ContentType = C,
        ContentEncoding = E,
        CSeq = Q,
        CallID = I,
        ContentLength = L,
        Contact = M,
        Date = D,
        Event = N,
        Expires = X,
        From = F,
        Subject = S,
        Support = K,
        SUPPORT = K,
        To = T,
        Via = V,
        WWWAuthenticate = W,
        ReferTo = RT,
        ReferredBy = RB,
        Require = RQ,
        Unsupported = UK,
        Source = SO,
        ReceivedFrom = SO,
        MessageId = XI,
    }

    /// <summary>
    /// Method values fill the top field of each Element tag. Renumbering one would change every tag
    /// built on it. For example, S = 11 is why S tags begin at 0xB0000.
    /// </summary>
    public enum Method
    {
        /// <summary>
        /// Zero does not appear as the method of any packed tag, because the smallest packed tag
        /// shown is 209346, which has method 3.
        /// </summary>
        Unknown = 0,
        A = 1,
        B = 2,
        /// <summary>
        /// BN = 3 sets the 0x3xxxx range for the BN_ tags in Element.
        /// </summary>
        BN = 3,
        C = 4,
        I = 5,
        M = 6,
        N = 7,
        NEG = 8,
        /// <summary>
        /// R = 9 sets the 0x9xxxx range for the R_ tags.
        /// </summary>
        R = 9,
        REF = 10,
        S = 11,
        /// <summary>
        /// SUB = 12 sets the 0xCxxxx range for the SUB_ tags.
        /// </summary>
        SUB = 12,
        O = 13,
        /// <summary>
        /// IN = 14 sets the 0xExxxx range for the IN_ tags.
        /// </summary>
        IN = 14,
        /// <summary>
        /// Full names of the methods, after their letters.
        /// </summary>
        Empty = Unknown,
        ACK = A,
        BYE = B,
        CANCEL = C,
        INVITE = I,
        Invite = I,
        MESSAGE = M,
        Message = M,
        MSG = M,
        NOTIFY = N,
        Notify = N,
        REGISTER = R,
        Register = R,
        Regist = R,
        REG = R,
        Forward = REF,
        SERVICE = S,
        Service = S,
        SERV = S,
        SUBSCRIBE = SUB,
        Subscribe = SUB,
        OPTIONS = O,
        INFO = IN,
    }
}
