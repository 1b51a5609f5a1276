/*
 * Holds one contact's presence as plain strings, covering the URI and status code through device,
 * nickname, mobile number and level.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
    public class OnlinePresence
    {
        //常见属性统一成string
        public string Uri = null;
        public string StatusCode = null;
        public string Device_ID = null;
        public string BasicPresence = null;
        public string ExtendedPresence = null;
        public string DeviceType = null;
        public string DeviceCaps = null;
        public string NickName = null;
        public string Impresa = null;
        public string ThumbNailCRC = null;
        public string ExtendedSMS = null;//moto客户端需要获得2人在线能发短信的状态
        public string MobileNumber = null;
        public string ScoreLevel = null; //被邀请者的等级
    }
}
