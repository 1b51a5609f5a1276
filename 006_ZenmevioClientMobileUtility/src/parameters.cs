/*
 * Holds server-supplied limits and settings, such as maximum counts, lengths, sizes, timeouts and
 * allowed or forbidden file types. All are stored as strings that start null, so callers must
 * parse the numeric ones.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class parameters
	{
		public parameters()
		{
		}
		public string version;
		public string max_buddies;
		public string max_chat_buddies;
		public string max_buddy_list;
		public string max_blacklist;
		public string max_msg_length;
		public string max_sms_length;
		public string max_msg_convert_sms;
		public string max_sms_unicode;
		public string max_ivr_participants;
		public string ivr_invite_timeout;
		public string portrait_file_type;
		public string forbidden_share_content_type;
		public string max_share_content_size;
		public string offline_max_share_content;
		public string temp_group_max_share_content_size;
		public string batch_sms_max_receivers;
		public string groupcategory_version;
		public string searchgroup_pagesize;
		public string max_voice_clip_size;
		public string voice_clip_encoding;
	}
}
