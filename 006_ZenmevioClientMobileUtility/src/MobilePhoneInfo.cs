namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// Reported handset capabilities; every value is kept as a raw string, unparsed.
    /// </summary>
    public class MobilePhoneInfo
    {
        //版本
        public string version;

        //手机品牌
        public string brand;

        //手机型号
        public string type_mode;

        //操作系统版本
        public string os_version;

        //屏幕大小
        public string screen_size;

        //短信条数
        public string sms;

        //彩信条数
        public string mms;

        //GPRS版本
        public string gprs;

        //可用空间
        public string clientarea;

        //屏幕色彩
        public string color_depth;

        //短信移动运营商
        public string sms_tsms;

        //短信移动运营商
        public string sms_esms;

        //短信移动运营商
        public string sms_wbsms;

        //GPRS版本
        public string gprs_class;

        //摄像头
        public string camera;

        //摄像头缩放
        public string camera_zoom;

        //摄像头分辨率
        public string camera_pixels;

        //用户代理
        public string ua;
       
    }
}
