/*
 * Describes one IM buddy. It extends ContactBase with device, status, gender, presence, phone and
 * portrait data. Its read-only properties classify the current status (_statuType) and the
 * previous status (PriviousStatusType) as online, fuzzy or suitable for SMS, and several of them
 * combine that status with AcceptSMS. AcceptSMS is worked out on every read by comparing
 * AcceptSMSPoint with the clock. GetNickName falls back through local name, nickname and _Sid to
 * the id parsed out of _Uri, and it stores that parsed id in _Sid. Lower-case alias properties
 * expose the same fields under a second set of names.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    using System;
    using System.Drawing;

    public class Contact : ContactBase
    {
        public DeviceType _deviceType = DeviceType.UnKnown;                      //设备类型
        public StatusType _statuType = StatusType.UnKnown;                       //酷族在线描述类型
        public GenderType _genderType = GenderType.UnKnown;                      //性别类型    
        /// <summary>
        /// Defaults to Block.
        /// </summary>
        public FriendsType BlockPrevType = FriendsType.Block;                    //被屏蔽前的好友类型
        public string _extend_statuType;                                       //当前描述类型（重要）扩展的状态
        public string _basic_device_caps;                                      //手机能力
        /// <summary>
        /// Set to the construction time by default. AcceptSMS reports Decline only while this point
        /// is in the future, so moving it past now blocks SMS until that moment passes.
        /// </summary>
        public DateTime AcceptSMSPoint = DateTime.Now;
        public StatusType PriviousStatusType = StatusType.UnKnown;             //之前的状态
        public string _parentContactListId;                                    //Contact列表Id
        public string _presence;                                               //在线描述这个联系人的xml格式语言数据
        public string _Sid;                                                    //feton StandardID ,酷族编号，注册要以这个来注册的，账户等
        public Image _userFace;                                                //联系人头像（账户）
        public string _PortraitFilePath;                                       //头像文件路径
        public RelationStatus _relation_status;                                //关系状态（手机状态）
        public MobileDeviceStatus _mobile_status;                              //手机状态（开关，漫游，屏保）
        public string ColorRing;                                               //彩铃
        public string ColorRingID;
        public bool online_notify;                                             //上下线通知
        public string MobileNo;
        public string DeviceID;
        public string PriviousExtendedStatusType;

        public int _onlineCount;                                               //第几个联系人
        public int _ScoreLevel;                                                //信用积分等级

        // The names the IM core gives the fields above.
        public string currentUri { get { return _Uri; } set { _Uri = value; } }
        /// <summary>
        /// currentUri and sipuri both read and write _Uri, so setting either one changes what
        /// GetBuddyFetionId and _Domain return.
        /// </summary>
        public string sipuri { get { return _Uri; } set { _Uri = value; } }
        public string sId { get { return _Sid; } set { _Sid = value; } }
        public DeviceType deviceType { get { return _deviceType; } set { _deviceType = value; } }
        public StatusType statuType { get { return _statuType; } set { _statuType = value; } }
        public string extend_statuType { get { return _extend_statuType; } set { _extend_statuType = value; } }
        public GenderType gender { get { return _genderType; } set { _genderType = value; } }

        /// <summary>
        /// True when the previous status is UnKnown or UnDefine, whatever AcceptSMS says.
        /// </summary>
        public bool IsFuzzySmsOfPriviousStutsType         //判断之前的状态发送短信是否合适
        {
            get
            {
                if ((this.PriviousStatusType == StatusType.UnKnown)
                    || (this.PriviousStatusType == StatusType.UnDefine))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Needs two things: an undefined or unknown current status, and AcceptSMS equal to Accept
        /// or UnDefine. AcceptSMS only ever returns Accept or Decline, so for an offline-like
        /// status the result depends only on whether AcceptSMSPoint has passed.
        /// </summary>
        public bool IsExactSmsOfCurrentStatusType           //判断当前状态发送短信是否合适
        {
            get
            {
                if ((this._statuType == StatusType.UnDefine || this._statuType == StatusType.UnKnown) &&
                    (this.AcceptSMS == RelationStatus.Accept || this.AcceptSMS == RelationStatus.UnDefine))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The same test as IsExactSmsOfCurrentStatusType, but applied to PriviousStatusType.
        /// </summary>
        public bool IsExactSmsOfPriviousStatusType       //判断之前的状态发送短信是否合适
        {
            get
            {
                if ((this.PriviousStatusType == StatusType.UnDefine || this.PriviousStatusType == StatusType.UnKnown) &&
                    (this.AcceptSMS == RelationStatus.Accept || this.AcceptSMS == RelationStatus.UnDefine))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Online, Busy and Away all count as online; any other previous status does not.
        /// </summary>
        public bool IsOnlineOfPriviousStatusType        //判断最近的状态是否在线
        {
            get
            {
                if (this.PriviousStatusType == StatusType.Online ||
                    this.PriviousStatusType == StatusType.Busy ||
                    this.PriviousStatusType == StatusType.Away)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Uses the same three statuses as IsOnlineOfPriviousStatusType, applied to the current
        /// status.
        /// </summary>
        public bool IsOnlineOfSatusType         //判断当前的状态是否在线
        {
            get
            {
                if (this._statuType == StatusType.Online ||
                    this._statuType == StatusType.Busy ||
                    this._statuType == StatusType.Away)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// The same test as IsFuzzySmsOfPriviousStutsType, applied to the current status.
        /// </summary>
        public bool IsFuzzySmsStatusOfStatusType          //选择短信界面里的图标函数
        {
            get
            {
                if ((this._statuType == StatusType.UnDefine) ||
                    (this._statuType == StatusType.UnKnown))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Compared with DateTime.Now on every read. Example: with AcceptSMSPoint set ten minutes
        /// ahead, reads return Decline for ten minutes and Accept after that.
        /// </summary>
        public RelationStatus AcceptSMS                  //判断是否接受短信
        {
            get
            {
                RelationStatus accept = RelationStatus.Accept;
                if (AcceptSMSPoint > DateTime.Now)
                {
                    accept = RelationStatus.Decline;
                }
                return accept;
            }
        }
        /// <summary>
        /// Worked out from _Uri on every read by SipcCodeDefine.getDomainFromUri, so it follows any
        /// change to _Uri.
        /// </summary>
        public string _Domain                           //返回去酷族号的域名
        {
            get
            {
                return SipcCodeDefine.getDomainFromUri(_Uri);
            }
        }
        /// <summary>
        /// Tries local name, then nickname, then _Sid. The last branch writes the parsed id into
        /// _Sid, so this getter has a side effect and later reads stop at the third branch. If _Uri
        /// is empty, _Sid becomes an empty string and the next read parses again.
        /// </summary>
        public string GetNickName                      //取得之前存储的昵称
        {
            get
            {
                if (_locationName != null && _locationName != string.Empty)
                {
                    return _locationName;
                }
                else if (_nickName != null && _nickName != string.Empty)
                {
                    return _nickName;
                }
                else if (_Sid != null && _Sid.Length > 0)
                {
                    return _Sid;
                }
                else
                {
                    _Sid = GetBuddyFetionId;
                    return _Sid;
                }
            }
        }
        /// <summary>
        /// Only undefined or unknown status gives the offline image. Every other status gives the
        /// smartphone image, whatever _deviceType holds.
        /// </summary>
        public Image GetOwnerDeviceImage                //返回联系人目前的设备图片
        {
            get
            {
                if (_statuType == StatusType.UnDefine || _statuType == StatusType.UnKnown)
                {
                    return ToolsUtility.GetResourceImage("d_offline");
                }
                else
                {
                    return ToolsUtility.GetResourceImage("d_smartphone");
                }
            }
        }

        /// <summary>
        /// Returns null for every status except Busy and Away, so callers must handle a missing
        /// image.
        /// </summary>
        public Image GetOwnerStatuImage                  //返回联系人目前的状态图片 
        {
            get
            {
                if (_statuType == StatusType.Busy)
                    return ToolsUtility.GetResourceImage("Status_Busy");
                else if (_statuType == StatusType.Away)
                    return ToolsUtility.GetResourceImage("Status_Away");
                else
                    return null;
            }
        }
        /// <summary>
        /// Example: "sip:12345@d" gives start 3 and end 9, and Substring(4, 5) returns "12345". A
        /// URI starting with "tel" takes exactly 11 characters after the colon. Any other URI must
        /// contain '@' after ':', or the computed length is negative and Substring throws.
        /// </summary>
        public string GetBuddyFetionId                 //截取'：‘和’@‘之间的字符串从而得到酷族编号（fetion号）
        {
            get
            {
                if (_Uri != null && _Uri.Length > 0)
                {
                    int start = _Uri.IndexOf(':');
                    int end = _Uri.IndexOf('@');
                    if (_Uri.StartsWith("tel"))
                    {
                        return _Uri.Substring(start + 1, 11);
                    }
                    else
                    {
                        return _Uri.Substring(start + 1, end - start - 1);
                    }
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// UnKnown, Online, Busy and Away come back unchanged. UnDefine becomes UnKnown while
        /// AcceptSMS allows SMS, and every other case becomes OffLine.
        /// </summary>
        public StatusType GetStatusType                 //返回目前的状态
        {
            get
            {
                if (this._statuType == StatusType.UnKnown ||
                    this._statuType == StatusType.Online ||
                    this._statuType == StatusType.Busy ||
                    this._statuType == StatusType.Away)
                    return this._statuType;

                // Example: UnDefine with AcceptSMSPoint in the past gives UnKnown; the same status
                // with the point in the future gives OffLine.
                if ((this._statuType == StatusType.UnDefine) &&
                    (this.AcceptSMS == RelationStatus.Accept || this.AcceptSMS == RelationStatus.UnDefine))
                    return StatusType.UnKnown;
                else 
                    return StatusType.OffLine;
            }
        }
    }
}
