namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// One user's presence snapshot; the enum fields start at their unknown values until a presence
    /// update sets them.
    /// </summary>
    public class Presence
    {
        //用户的sipuri
        public string uri;
  /*
        客户端提供设备类型，包括 
        mobile
        Wap
        pc
        */
        //设备ID
        public string basic_device_id;

        //设备类型
        public string basic_device_type;

        //客户端能力
        public string basic_device_caps;

        //昵称
        public string personal_nickname;

        //心情短语
        public string personal_impresa;

        //个人头像
        public string personal_portrait_crc;

        //分为
        //0－保留
        //1－表示未知
        //2－短信在线
        //3－wap在线
        //4－pc在线
        public string extended_presence_type;

        //用户所在城市
        public string location_city;

        //以城市为中心，距离用户Z公里以内
        public string location_distance;

        //铃音盒
        public ColorRing colorRing;

        //手机号码
        public string mobile_no;

        //在线状态
        public StatusType presence_type = StatusType.UnKnown;

        //扩展短信状态
        public SMSStatusType extended_sms_status_value = SMSStatusType.unknow;

        //手机状态
        public MobileDeviceStatus mobile_device_status_value = MobileDeviceStatus.unknow;
       

    }
}
