/*
 * Plain holder for a destination's Guid and optional description, plus a shared static NativeSize
 * value.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
    public class DestinationInfo
    {
        public static int NativeSize = 272;
        #region 成员变量
        public Guid guid;
        private object syncRoot = new object();
        public string description = null;
        #endregion
        public DestinationInfo()
        {

        }
    }
}
