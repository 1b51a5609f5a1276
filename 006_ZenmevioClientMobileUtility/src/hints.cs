/*
 * Stores a version and three user-status hint texts, all starting null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class hints
	{
		public hints()
		{
		}
		public string version;
		public string user_busy_hint;
		public string user_sms_status_hint;
		public string user_offline_hint;
	}
}
