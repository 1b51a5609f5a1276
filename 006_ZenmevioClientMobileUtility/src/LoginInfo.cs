/*
 * Plain login data; every field starts null except ServerSmsNo, which starts as "161".
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class LoginInfo
    {
        public string Sid;

        public string uri;

        public string domain;
        public string Mobile;
        public string Imsi;
        public string tag;
        public string ServerSmsNo = "161";
    }
}
