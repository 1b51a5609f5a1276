/*
 * Holds a version plus one string per server operation, such as portrait handling, uploads, ads,
 * personal info and address book. All are public fields that start null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class http_applications
	{
		public http_applications()
		{
		}
		public string version;
		public string get_portrait;
		public string set_portrait;
		public string del_portrait;
		public string upload_share_content;
		public string upload_voiceclip;
		public string get_ad;
		public string set_personal_info;
		public string get_personal_info;
		public string get_personal_ext_info;
		public string get_group_portrait;
		public string get_addressbook_config;
		public string set_addressbook_info;
		public string get_addressbook_info;
		public string phoenix_info_url;
	}
}
