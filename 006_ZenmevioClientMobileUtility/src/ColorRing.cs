/*
 * Plain data holder for one tone entry; every field is a public string that starts null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class ColorRing
    {
        //彩铃ID
        public string id;

        //铃音名
        public string tone_name;

        //彩铃所有者的姓名
        public string singer;

        //试听铃声的URL
        public string prelisten_url;

        //SP名称
        public string sp_name;
    }
}
