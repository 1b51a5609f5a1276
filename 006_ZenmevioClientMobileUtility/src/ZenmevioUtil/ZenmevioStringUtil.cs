using System;

namespace Zenmevio.Client.Mobile.Utility.ZenmevioUtil{
    /// <summary>
    /// 字符串通用处理类
    /// </summary>
    public class ZenmevioStringUtil{
        /// <summary>
        /// 构造函数
        /// </summary>
        public ZenmevioStringUtil(){}

        /// <summary>
        /// 判断一个字符串是否为空
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>是否为空</returns>
        public static bool IsStringEmpty(String str)
        {
            // Whitespace-only strings count as not empty.
            return str == null || str == "" ? true : false;
        }

    }
}
