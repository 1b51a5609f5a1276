/*
 * Two plain configuration holders made of string fields. client describes a release's version,
 * compatibility, date and install URI, all starting empty. ClientConfig holds a version, display
 * texts and feature settings, which start null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class client{
		public client(){
			version = string.Empty;
			compatible = string.Empty;
			date = string.Empty;
			install_uri = string.Empty;
		}
		public string version ;
		public string compatible ;
		public string date ;
		public string install_uri ;
	}

	public class ClientConfig
	{
		public ClientConfig()
		{

		}
		public string version;	
		public string sms_mode_main_desc ;
		public string sms_mode_invite_buddy ;
		public string sms_mode_invite_ivr ;
		public string sms_mode_no_contact_list ;
		public string online_no_buddies ;
		public string online_garden_desc ;
		public string mobile_no_dist;
        /// <summary>
        /// Feature switches stored as text, so callers must interpret the value.
        /// </summary>
        public string enable_search_service;
        public string enable_addressbook;

	}
}
