/*
 * Static, stateless helpers that translate between the string codes exchanged with the server and
 * client-side values. They cover splitting a URI into an id and a domain, "1"/"0" booleans, and
 * enum lookups for presence, device, offline-message, service, gender and relation codes. They
 * also hold two-way tables for animal sign, star sign and blood type, and work out an age from a
 * birthday string. Most lookups fall back to an unknown or default value instead of throwing.
 * Get_MobileDeviceStatus, Get_ServiceType and Set_BloodType call ToLower or ToUpper on their
 * argument, so they need a non-null value.
 */
using System;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// 客户端与服务器交互协议状态码定义类。
	/// </summary>
    public class SipcCodeDefine
    {
		#region give sid value according to diffrent uri

        /// <summary>
        /// 将Uri转换为相应的标识
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string getSidFromUri(string uri)
        {
            // Keeps the text after the first colon and cuts it before the first "@", so
            // "sip:123@host" gives "123". With no colon, IndexOf returns -1 and the whole string
            // is used. An "@" at position 0 is not cut, because the check needs index > 0.
            if (uri == null || uri == "") return "";
            else
            {
                string sid = uri.Substring(uri.IndexOf(":") + 1);
                int index = sid.IndexOf("@");
                if (index > 0)
                    sid = sid.Substring(0, index);
                return sid;
            }
        }

        /// <summary>
        /// Returns the text between the first "@" and the first ";" (or the end), e.g.
        /// "sip:123@host;x=1" gives "host". With no "@", start is -1 and the result begins at
        /// position 0. A null uri, or a ";" before the "@", makes Trim or Substring throw, and the
        /// catch returns an empty string.
        /// </summary>
        public static string getDomainFromUri(string uri)
        {
            string domain = string.Empty;
            try
            {
                uri = uri.Trim();
                int start = uri.IndexOf("@");
                int end = uri.IndexOf(";");
                // A ";" at position 0 is treated the same as a missing one.
                end = end > 0 ? end : uri.Length;
                domain = uri.Substring(start + 1, end - start - 1);
            }
            catch
            {
                domain = string.Empty;
            }
            return domain;
        } 

        #endregion


        /**
        * 字符与布尔值转换
        *
        * @param val
        * @return
        */
        public static bool getBool(string val)
        {
            // Only the exact string "1" is true; "0", null, "true" and anything else are false.
            // setBool writes the same encoding back.
            if (val == "1")
                return true;
            return false;
        }

        /**
         * 布尔到字符转换
         *
         * @param val
         * @return
         */
        public static string setBool(bool val)
        {
            if (val)
                return "1";
            else
                return "0";
        }

        /**
         * 在线状态与整数转换
         *
         * @param n
        * @return InitialStatus
         */
        public static StatusType Get_StatusType(string code) {
            // Effective bands: 500 and above is Busy, 400–499 is Online, 100–399 is Away, and
            // below 100 is OffLine. A null or non-numeric code makes Parse throw, and the catch
            // returns OffLine. For example, "450" gives Online and "abc" gives OffLine.
            try
            {
                int n = Int32.Parse(code);
                if (n >= 850)
                    return StatusType.Busy;
                if (n<850 & n >= 800)
                    return StatusType.Busy;
                if (n<800 & n >= 600)
                    return StatusType.Busy;
                if (n<600 & n >= 500)
                    return StatusType.Busy;
                if (n<500 & n >= 400)
                    return StatusType.Online;
                if (n<400 & n >= 300)
                    return StatusType.Away;
                if (n<300 & n >= 150)
                    return StatusType.Away;
                if (n < 150 & n >= 100)
                    return StatusType.Away;
                return StatusType.OffLine;
            }
            catch
            {
                return StatusType.OffLine;
            }
        }

        /**
         * 手机在线状态与整数转换
         *
         * @param n
         * @return
         */
		public static MobileDeviceStatus Get_MobileDeviceStatus(string code) {
            // "0" and any code outside "1".."4" both give unknow.
            switch (code.ToLower())
            {
                case "0":
                    return MobileDeviceStatus.unknow;
                case "1":
                    return MobileDeviceStatus.close;
                case "2":
                    return MobileDeviceStatus.open;
                case "3":
                    return MobileDeviceStatus.phoning;
                case "4":
                    return MobileDeviceStatus.meeting;
                default:
                    return MobileDeviceStatus.unknow;
            }
		}

        /**
         * 离线短信状态与整数转换
         * 前端不需要显示
         * @param n
         * @return
         */
		public static SMSStatusType Get_SMSStatusType(string code) {
            if (code == null)
                return SMSStatusType.unknow;
            // The exact zero duration maps to sms before any parsing.
            if (code == "00:00:00")
                return SMSStatusType.sms;

            // Only the part before the first "." is read. With no ".", or a "." at position 0, the
            // result is unknow. If that part still holds a ":", the result is day1.
            int i = code.IndexOf(".");
            if(i<=0)
                return SMSStatusType.unknow;
            code = code.Substring(0,i);
            if (code.IndexOf(":") >= 0)
                return SMSStatusType.day1;

            try {
                // The integer prefix picks a band: 0 is sms, 1 is day1, 2–3 is day3, 4–7 is day7,
                // and anything larger or negative is offline. For example, "3.04:00:00" has the
                // prefix "3" and gives day3. A prefix that is not an integer is caught and gives
                // unknow.
                int n = Int32.Parse(code);
                if (n == 0)
                    return SMSStatusType.sms;
                if (n >0 & n <= 1)
                    return SMSStatusType.day1;
                if (n > 1 & n <=3)
                    return SMSStatusType.day3;
                if (n > 3 & n <=7)
                    return SMSStatusType.day7;
                return SMSStatusType.offline;
            } catch {
                return SMSStatusType.unknow;
            }
		}

        /**
         * 服务类型与整数转换
         *
         * @param n
         * @return InitialStatus
         */
		public static ServersType Get_ServiceType(string code) {
            // The code must not be null; matching ignores case, and any unrecognised service falls
            // back to Zenmevio.
            switch(code.ToLower()){
                case "zenmevio":
                    return ServersType.Zenmevio;
                case "friendmatching":
                    return ServersType.FriendMatching;
                // Besides the two names, the numeric code "7" maps to AddressBook.
                case "7":
                    return ServersType.AddressBook;
                default:
                    return ServersType.Zenmevio;
            }
		}

        /**
         * 性别信息
         *
         * @param n
         * @return InitialStatus
         */
		public static GenderType Get_Gender(string code) {
			// A null code matches no case and falls to UnKnown. Set_Gender writes "0" for anything
			// but Boy or Girl, which reads back here as UnKnown.
			switch(code){
                case "1":
                    return GenderType.Boy;
                case "2":
                    return GenderType.Girl;
                default:
                    return GenderType.UnKnown;
			}
		}
		public static string Set_Gender(GenderType type) {
			switch(type){
                case GenderType.Boy:
                    return "1";
                case GenderType.Girl:
                    return "2";
                default:
                    return "0";
			}
		}

        /**
         * 关系信息
         * 
         * @param n
         * @return InitialStatus
         */
		public static RelationStatus Get_Relation_status(string code) {
            // Only "1" and "2" carry a decision; null, "0" and every other code give Unknown.
            if (code == null)
                return RelationStatus.Unknown;

            switch (code)
            {
                case "1":
                    return RelationStatus.Accept;
                case "2":
                    return RelationStatus.Decline;
                case "0":
                    return RelationStatus.Unknown;
                default:
                    return RelationStatus.Unknown;
            }
		}

        /**
         * 暂使用无好友申请的验证
         * 
         * @param n
         * @return InitialStatus
         */
		public static BuddyRelationStatus Get_BuddyRelationStatus(string code) {
            // "3" and unlisted codes give the same Unknow as null and empty.
            if (code == null || code == "")
                return BuddyRelationStatus.Unknow;

            switch(code){
                case "0":
                    return BuddyRelationStatus.AllDecline;
                case "1":
                    return BuddyRelationStatus.AllAccept;
                case "2":
                    return BuddyRelationStatus.NeedApply;
                case "3":
                    return BuddyRelationStatus.Unknow;
                default:
                    return BuddyRelationStatus.Unknow;
            }
		}

        /**
         * 生肖
         * 
         * @param n
         * @return InitialStatus
         */
		public static string Get_Lunar_animal(string code) {

            // Codes "1" to "12" map to the twelve animal names in order, and anything else,
            // including null, gives the unknown text. Set_Lunar_animal reverses this exactly and
            // writes "0" for an unmatched name, so "0" and the unknown text map to each other.
            switch(code){
                case "1":
                    return "鼠";
                case "2":
                    return "牛";
                case "3":
                    return "虎";
                case "4":
                    return "兔";
                case "5":
                    return "龙";
                case "6":
                    return "蛇";
                case "7":
                    return "马";
                case "8":
                    return "羊";
                case "9":
                    return "猴";
                case "10":
                    return "鸡";
                case "11":
                    return "狗";
                case "12":
                    return "猪";
                default:
                    return "未知";
			}
		}
		public static string Set_Lunar_animal(string name) {

            // Matching needs the exact name text; surrounding spaces give "0".
            switch(name){
                case "鼠":
                    return "1";
                case "牛":
                    return "2";
                case "虎":
                    return "3";
                case "兔":
                    return "4";
                case "龙":
                    return "5";
                case "蛇":
                    return "6";
                case "马":
                    return "7";
                case "羊":
                    return "8";
                case "猴":
                    return "9";
                case "鸡":
                    return "10";
                case "狗":
                    return "11";
                case "猪":
                    return "12";
                default:
                    return "0";
			}
		}

        /**
         * 星座
         * 
         * @param n
         * @return InitialStatus
         */
		public static string Get_Horoscope(string code) {

            // Uses the same scheme as the animal table. "1" to "12" map to the star-sign names,
            // and others give the unknown text. Set_Horoscope reverses it, with "0" for no match.
            switch(code){
                case "1":
                    return "魔羯座";
                case "2":
                    return "水瓶座";
                case "3":
                    return "双鱼座";
                case "4":
                    return "白羊座";
                case "5":
                    return "金牛座";
                case "6":
                    return "双子座";
                case "7":
                    return "巨蟹座";
                case "8":
                    return "狮子座";
                case "9":
                    return "处女座";
                case "10":
                    return "天秤座";
                case "11":
                    return "天蝎座";
                case "12":
                    return "射手座";
                default:
                    return "未知";
			}
		}
		public static string Set_Horoscope(string name) {

            switch(name){
                case "魔羯座":
                    return "1";
                case "水瓶座":
                    return "2";
                case "双鱼座":
                    return "3";
                case "白羊座":
                    return "4";
                case "金牛座":
                    return "5";
                case "双子座":
                    return "6";
                case "巨蟹座":
                    return "7";
                case "狮子座":
                    return "8";
                case "处女座":
                    return "9";
                case "天秤座":
                    return "10";
                case "天蝎座":
                    return "11";
                case "射手座":
                    return "12";
                default:
                    return "0";
			}
		}

        /**
         * 血型
         * 
         * @param n
         * @return InitialStatus
         */
		public static string Get_BloodType(string code) {

            // "1" to "4" are the four blood groups and "5" is the other category. Set_BloodType
            // maps them back with the same numbers.
            switch(code){
                case "5":
                    return "其它";
                case "1":
                    return "A";
                case "2":
                    return "B";
                case "3":
                    return "AB";
                case "4":
                    return "O";
                default:
                    return "未知";
			}
		}
		public static string Set_BloodType(string name) {
            // ToUpper lets "ab" or "o" match, but a null name throws here. Unmatched names give
            // "0".
            switch (name.ToUpper())
            {
                case "A":
                    return "1";
                case "B":
                    return "2";
                case "AB":
                    return "3";
                case "O":
                    return "4";
                case "其它":
                    return "5";
                default:
                    return "0";
			}
		}

        public static string getAgeFromBirthday(string birthday)
        {
            // Null and strings that Information.IsDate rejects both return null instead of an age.
            if (birthday == null)
                return null;
            if (Information.IsDate(birthday))
            {

                DateTime dt = DateTime.Parse(birthday);
                // The age is the difference in calendar years, less one if this year's birthday
                // has not yet passed. Someone born in June and checked in March 24 years later
                // gets 24 - 1 = 23.
                int age = DateTime.Now.Year - dt.Year;
                if (dt.AddYears(age) > DateTime.Now)
                    age--;
                return "" + age;
            }
            else
                return null;
        }
	}
}
