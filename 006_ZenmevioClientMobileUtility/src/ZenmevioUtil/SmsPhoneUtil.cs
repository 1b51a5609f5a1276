/*
 * Classifies a phone number by prefix: null, empty or numbers starting with "10086" give false,
 * and every other number gives true.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility.ZenmevioUtil{
    /// <summary>
    /// 手机号码判断方法
    /// </summary>
    public class SmsPhoneUtil{
        /// <summary>
        /// 构造函数
        /// </summary>
        public SmsPhoneUtil(){
        }

        public static bool IsSendSmsByUnicode(string phoneNo){
            if (phoneNo != null && phoneNo.Length > 0){
                if (phoneNo.StartsWith("10086"))
                    return false;
                else
                    return true;
            }
            return false;
        }
    }
}
