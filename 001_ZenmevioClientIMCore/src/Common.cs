/*
 * Provides helpers for the IM client: copying profile and contact data between UserInfo and
 * Contact objects, obtaining a call ID, and turning presence and mobile-device status values into
 * display text from the string table. CopyUserInfoAll overwrites every listed field of the target
 * with the source's values. CopyUserInfo merges only the fields the source actually has set
 * (non-null, non-empty, or not the NULL enum value) while holding a lock on the target, then
 * passes the contact part to CopyContact. Both copy paths derive the Sid from the Uri, and for
 * "tel" Uris they fill a blank MobileNo with that Sid. GetNickNameFromUri looks the Uri up in the
 * shared ContactManager._Contacts list and falls back to the Sid.
 */
using System;
using Zenmevio.Client.Mobile.Utility;

using Zenmevio.Client.Mobile.Utility.StringTable;


namespace Zenmevio.Client.IMCore
{
	/// <summary>
	/// Common的摘要说明。
	/// </summary>
	public class Common
	{
        public Common()
        {
        }
        #region CallID规则
        /// <summary>
        /// 由获取文件ID接口中实现
        /// 获取文件ID，即call_ID是指发送放和接收方的文件传输的唯一表示符，用来区分多个并发文件，
        /// 这个是随着客户端启动而增长，不会回头
        /// </summary>
        /// <returns></returns>
        public static long GetCallID()
        {
            // No state is kept here; each call returns whatever ToolsUtility.GetFileID yields.
            return ToolsUtility.GetFileID();
        }
        #endregion
        /// <summary>
        /// 拷贝所有的用户信息
        /// </summary>
        /// <param name="userinfo"></param>
        /// <param name="info"></param>
        public void CopyUserInfoAll(UserInfo userinfo, UserInfo info)
        {
            if (userinfo == null)
            {
                userinfo = new UserInfo ();
            }
            // A null source ends the method before any field is read, so the target keeps all its
            // values.
            if (info == null)
                return;
            // Every field is overwritten without checks, so null or empty values in the source
            // replace data in the target. This differs from CopyUserInfo, which keeps target
            // values when the source field is unset. info.contact and its _Uri must be non-null,
            // because _Uri is dereferenced again at the tel check below.
            userinfo.contact._Uri = info.contact._Uri;
			// The Sid is recomputed from the source Uri rather than copied, so it always matches
			// the Uri just assigned.
			userinfo.contact._Sid = SipcCodeDefine.getSidFromUri(info.contact._Uri);
			userinfo.contact.MobileNo = info.contact.MobileNo;
			userinfo.contact._nickName = info.contact._nickName;
			userinfo.Name = info.Name;
			userinfo.contact._genderType = info.contact._genderType;
			userinfo.BirthDate = info.BirthDate;
			userinfo.birthday_valid = info.birthday_valid;
			userinfo.age = info.age;
			userinfo.Nation = info.Nation;
			userinfo.Province = info.Province;
			userinfo.City = info.City;
			userinfo.contact._presence = info.contact._presence;
			userinfo.Memo = info.Memo;
			userinfo.lunar_animal = info.lunar_animal;
			userinfo.horoscope = info.horoscope;
			userinfo.BloodType = info.BloodType;
			userinfo.occupation = info.occupation;
			userinfo.hobby = info.hobby;
			userinfo.PhotoCRC = info.PhotoCRC;
			userinfo.version = info.version;
			userinfo.ivr_enabled = info.ivr_enabled;
			userinfo.provsioning = info.provsioning;
			userinfo.job_title = info.job_title;
			userinfo.home_phone = info.home_phone;
			userinfo.work_phone = info.work_phone;
			userinfo.other_phone = info.other_phone;
			userinfo.personal_email = info.personal_email;
			userinfo.work_email = info.work_email;
			userinfo.other_email = info.other_email;
			userinfo.primary_email = info.primary_email;
			userinfo.Company = info.Company;
			userinfo.Company_website = info.Company_website;
            // A null nickname is normalized to an empty string, so later readers of _nickName
            // never get null from this path.
            if (userinfo.contact._nickName  == null)
            {
                userinfo.contact._nickName = "";
            }
			// This runs after MobileNo has been copied, so it only fills the number when the
			// source had none. ToLower makes the check case-insensitive, so a Uri starting with
			// "TEL" with MobileNo "" ends up with MobileNo equal to its Sid.
			if (info.contact._Uri.ToLower().StartsWith("tel"))
				if (userinfo.contact.MobileNo == null || userinfo.contact.MobileNo == "")
					userinfo.contact.MobileNo = userinfo.contact._Sid;
        }

        /// <summary>
        /// 拷贝用户上的各个属性
        /// </summary>
        /// <param name="userinfo"></param>
        /// <param name="info"></param>
        public void CopyUserInfo(UserInfo userinfo, UserInfo info)
        {
            // A null target or source copies nothing and throws nothing.
            if (userinfo == null || info == null)
                return;

            // Locking the target makes this merge wait for, and block, any other code that locks
            // the same UserInfo instance, including the contact merge below.
            lock (userinfo)
            {
                if (info.address != null) userinfo.address = info.address;
                if (info.age != null) userinfo.age = info.age;
                // birthday_valid is only copied together with BirthDate, so the flag stays paired
                // with the date it describes.
                if (info.BirthDate != null)
                {
                    userinfo.BirthDate = info.BirthDate;
                    userinfo.birthday_valid = info.birthday_valid;
                }
                if (info.BloodType != null) userinfo.BloodType = info.BloodType;
                // City and Province also skip empty strings, while the other string fields only
                // skip null. An empty Memo in the source therefore clears the target's Memo, but
                // an empty City leaves the target's City unchanged.
                if (info.City != null && info.City != "") userinfo.City = info.City;
                if (info.Company != null) userinfo.Company = info.Company;
                if (info.Company_website != null) userinfo.Company_website = info.Company_website;
                if (info.hobby != null) userinfo.hobby = info.hobby;
                if (info.home_phone != null) userinfo.home_phone = info.home_phone;
                if (info.horoscope != null) userinfo.horoscope = info.horoscope;
                // For the enum fields, the NULL member marks "not set" and is never copied over an
                // existing value.
                if (info.ivr_enabled != RelationStatus.NULL) userinfo.ivr_enabled = info.ivr_enabled;
                if (info.job_title != null) userinfo.job_title = info.job_title;
                if (info.lunar_animal != null) userinfo.lunar_animal = info.lunar_animal;
                if (info.Match_enabled != RelationStatus.NULL) userinfo.Match_enabled = info.Match_enabled;
                if (info.Memo != null) userinfo.Memo = info.Memo;
                if (info.mobile_device_status_value != MobileDeviceStatus.NULL) userinfo.mobile_device_status_value = info.mobile_device_status_value;
                if (info.mobilePhoneInfo != null) userinfo.mobilePhoneInfo = info.mobilePhoneInfo;
                if (info.Name != null) userinfo.Name = info.Name;
                if (info.Nation != null) userinfo.Nation = info.Nation;
                if (info.occupation != null) userinfo.occupation = info.occupation;
                if (info.other_email != null) userinfo.other_email = info.other_email;
                if (info.other_phone != null) userinfo.other_phone = info.other_phone;
                if (info.personal_email != null) userinfo.personal_email = info.personal_email;
                if (info.PhotoCRC != null) userinfo.PhotoCRC = info.PhotoCRC;
                if (info.primary_email != null) userinfo.primary_email = info.primary_email;
                if (info.Province != null && info.Province != "") userinfo.Province = info.Province;
                if (info.provsioning != RelationStatus.NULL) userinfo.provsioning = info.provsioning;
                if (info.version != null) userinfo.version = info.version;
                if (info.work_email != null) userinfo.work_email = info.work_email;
                if (info.work_phone != null) userinfo.work_phone = info.work_phone;
                // Each capability flag is set by a substring search of the caps string: ACCEPTED
                // if the token occurs, BLOCKED if not. For example, caps "simple-im;poc" accepts
                // Simple_Im and Poc and blocks the other three. Null caps leaves all five flags as
                // they were.
                if (info.contact._basic_device_caps != null)
                {
                    if (info.contact._basic_device_caps.IndexOf("simple-im") >= 0)
                        userinfo.Enable_Simple_Im = RelationStatus.ACCEPTED;
                    else
                        userinfo.Enable_Simple_Im = RelationStatus.BLOCKED;
                    if (info.contact._basic_device_caps.IndexOf("im-session") >= 0)
                        userinfo.Enable_Im_Session = RelationStatus.ACCEPTED;
                    else
                        userinfo.Enable_Im_Session = RelationStatus.BLOCKED;
                    if (info.contact._basic_device_caps.IndexOf("temp-group") >= 0)
                        userinfo.Enable_Group = RelationStatus.ACCEPTED;
                    else
                        userinfo.Enable_Group = RelationStatus.BLOCKED;
                    if (info.contact._basic_device_caps.IndexOf("poc") >= 0)
                        userinfo.Enable_Poc = RelationStatus.ACCEPTED;
                    else
                        userinfo.Enable_Poc = RelationStatus.BLOCKED;
                    if (info.contact._basic_device_caps.IndexOf("personal-group") >= 0)
                        userinfo.Enable_Personal_Group = RelationStatus.ACCEPTED;
                    else
                        userinfo.Enable_Personal_Group = RelationStatus.BLOCKED;
                }
                // The contact merge runs last and still inside the lock. If userinfo.contact is
                // null, CopyContact returns without doing anything.
                CopyContact(userinfo.contact, info.contact);
                
            }
        }

        public void CopyContact(Contact contact, Contact c)
        {
            if (contact == null || c == null)
                return;
            
            // _deviceType and online_notify are copied unconditionally, even when the source holds
            // a default value.
            contact._deviceType = c._deviceType;
            if (c._basic_device_caps != null)
                contact._basic_device_caps = c._basic_device_caps;
            // The extended status is stored trimmed, and a whitespace-only value is ignored.
            if (c._extend_statuType != null && c._extend_statuType.Trim().Length > 0)
                contact._extend_statuType = c._extend_statuType.Trim();
            if (c.BlockPrevType != FriendsType.NULL)
                contact.BlockPrevType = c.BlockPrevType;
            if (c._genderType != GenderType.NULL)
                contact._genderType = c._genderType;
            if (c._statuType != StatusType.NULL)
                contact._statuType = c._statuType;
            // A non-empty location name also sets _IsLocalName to true. This method never resets
            // that flag to false.
            if (c._locationName != null && c._locationName!="")
            {
                contact._locationName = c._locationName;
                contact._IsLocalName = true;
            }
            if (c._mobile_status != MobileDeviceStatus.NULL)
                contact._mobile_status = c._mobile_status;
            if (c._nickName!= "" && c._nickName != null)
                contact._nickName = c._nickName;
            if (c._parentContactListId != null)
                contact._parentContactListId = c._parentContactListId;
            if (c._presence != null)
                contact._presence = c._presence;
            if (c._relation_status != RelationStatus.NULL)
                contact._relation_status = c._relation_status;
            // A whitespace-only Uri is ignored, so the existing Uri and Sid stay as they are.
            if (c._Uri != null && c._Uri.Trim().Length > 0)
            {
                contact._Uri = c._Uri;
                contact._Sid = SipcCodeDefine.getSidFromUri(c._Uri);
                // If the target's MobileNo is blank, it is filled with the Sid first. A non-empty
                // source MobileNo then overwrites it further down, so a real number always wins
                // over the Sid.
                if (c._Uri.ToLower().StartsWith("tel"))
                    if (contact.MobileNo == null || contact.MobileNo == "")
                        contact.MobileNo = contact._Sid;
            }
            contact.online_notify = c.online_notify;
            if (c.MobileNo != null && c.MobileNo != "")
                contact.MobileNo = c.MobileNo;
            // AcceptSMSPoint only ever increases. For example, a target value of 3 stays 3 when
            // the source has 1, and becomes 5 when the source has 5.
            if (c.AcceptSMSPoint > contact.AcceptSMSPoint)
                contact.AcceptSMSPoint = c.AcceptSMSPoint;
            if (c.DeviceID != null)
                contact.DeviceID = c.DeviceID;
            if (c.PriviousStatusType != StatusType.NULL)
                contact.PriviousStatusType = c.PriviousStatusType;
            if (c.PriviousExtendedStatusType != null)
                contact.PriviousExtendedStatusType = c.PriviousExtendedStatusType;

        }
        #region 取得昵称
        /// <summary>
        /// 从Uri中得到昵称
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string GetNickNameFromUri(string uri)
        {
            // Known contacts return their display nickname. An unknown Uri returns the Sid parsed
            // from it, so the caller always gets some text.
            UserInfo userInfo = ContactManager._Contacts.GetUserInfo(uri);
            if (userInfo != null)
                return userInfo.contact.GetNickName;
            else
                return SipcCodeDefine.getSidFromUri(uri);
        }
        #endregion
        #region 设置显示
        /// <summary>
        /// 获得手机状态
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string GetMobileDeviceStatus(MobileDeviceStatus status)
        {
            // Only four states have their own text. Any other value, including NULL, falls through
            // to the unknown-status string.
            switch (status)
            {
                case MobileDeviceStatus.Closed:
                    return StringTable.NetWork.MobilePhone_close;
                case MobileDeviceStatus.Conference:
                    return StringTable.NetWork.MobilePhone_meeting;
                case MobileDeviceStatus.Opened:
                    return StringTable.NetWork.MobilePhone_open;
                case MobileDeviceStatus.Phoning:
                    return StringTable.NetWork.MobilePhone_phoning;
            }
            return StringTable.NetWork.MobilePhone_unknow;
        }
        #endregion
        /// <summary>
        /// 得到状态的可读方式
        /// </summary>
        /// <param name="basic_type"></param>
        /// <param name="extend_type"></param>
        /// <returns></returns>
        public static string GetNameFromStatusType(StatusType basic_type, string extend_type)

        {
            string type = "";
            // Any StatusType not listed here, NULL included, maps to the unknown-status text.
            switch (basic_type)
            {
                case StatusType.STATUS_AWAY:
                    type = StringTable.CommonClass.User_Status_Away;
                    break;
                case StatusType.STATUS_BUSY:
                    type = StringTable.CommonClass.User_Status_Busy;
                    break;
                case StatusType.STATUS_CLOSED:
                    type = StringTable.CommonClass.User_Status_Offline;
                    break;
                case StatusType.STATUS_OPEN:
                    type = StringTable.CommonClass.User_Status_Online;
                    break;
                default:
                    type = StringTable.CommonClass.User_Status_Unknow;
                    break;
            }
            // A non-empty extended status is appended after a colon. For example, STATUS_BUSY with
            // "meeting" gives the busy text followed by ":meeting". Null or "" returns the base
            // text alone.
            if (extend_type != "" && extend_type != null)
                type += ":" + extend_type;
            return type;
        }



    }
}
