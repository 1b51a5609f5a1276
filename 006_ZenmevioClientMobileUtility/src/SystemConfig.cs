/*
 * Holds the client configuration in seven section objects plus a mobile number, and moves it to
 * and from a plain text file with one value per line. LoadConfig reads the lines in a fixed order,
 * first the mobile number, then each section's version line followed by its fields, and accepts
 * the result only when every section version is numeric. ToString writes the same fields in the
 * same order, so its output can be read back by LoadConfig. The two methods must change together:
 * adding, removing or moving a field in one without the other shifts every later line into the
 * wrong field.
 */
using System;
using System.IO;
using System.Text ;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// SystemConfigClass 
	/// </summary>
	public class SystemConfig
	{
		/// <summary>
		/// Each section object is replaced by LoadConfig; any of them may be null before a load or
		/// after one that fails early, and ToString writes placeholders for null ones.
		/// </summary>
		public servers Servers ;
		public service_no ServiceNo ;
		public parameters Parameters;
		public hints Hints ;
		public http_applications HTTPApplications ;
		public client ClientInfo ;
		public ClientConfig clientConfig;
		/// <summary>
		/// First line of the file; stays empty until a load sets it.
		/// </summary>
		public string MobileNumber = string.Empty ;

		public SystemConfig()
		{			
		}

		/// <summary>
		/// 从文件中读取List
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public bool LoadConfig(string filename)
		{
			bool ret = false;

			// A missing file returns false before any field is touched.
			if(!System.IO.File.Exists(filename))
				return false;

			FileStream fileStream = null ;
			StreamReader sr = null ;

			try
			{
				fileStream = new FileStream(filename,FileMode.OpenOrCreate,FileAccess.Read, FileShare.Read,2048,true);			
				sr = new StreamReader(fileStream, Encoding.UTF8);
				
				// Seventy-four lines are read in total: this one, then 15, 6, 21, 4, 13, 4 and 10
				// for the sections. ReadLine returns null once the file ends, so a short file
				// leaves the remaining fields null instead of throwing.
				this.MobileNumber = sr.ReadLine() ;

				// Each section gets a fresh object before its lines are read; if an exception
				// follows, sections already assigned stay in place even though false is returned.
				this.Servers = new servers();
				this.Servers.version = sr.ReadLine() ;
				this.Servers.sipc_proxy = sr.ReadLine() ;
				this.Servers.smartphone_adapter = sr.ReadLine() ;
				this.Servers.http_tunnel = sr.ReadLine() ;
				this.Servers.portal = sr.ReadLine() ;
				this.Servers.get_uri = sr.ReadLine();
				this.Servers.get_system_status = sr.ReadLine() ;
				this.Servers.apply_sub_service = sr.ReadLine() ;
				this.Servers.sub_service = sr.ReadLine() ;
				this.Servers.get_general_info = sr.ReadLine() ;
				this.Servers.ssi_app_sign_in = sr.ReadLine() ;
				this.Servers.ssi_app_sign_out = sr.ReadLine() ;
				this.Servers.get_svc_order_status = sr.ReadLine() ;
				this.Servers.group_category = sr.ReadLine() ;
				this.Servers.wap_client_sign_in = sr.ReadLine() ;

				this.ServiceNo = new service_no() ;
				this.ServiceNo.version = sr.ReadLine() ;
				this.ServiceNo.sms_service_no = sr.ReadLine() ;
				this.ServiceNo.mms_service_no = sr.ReadLine() ;
				this.ServiceNo.rbt_service_no = sr.ReadLine() ;
				this.ServiceNo.ivr_service_no = sr.ReadLine() ;
				this.ServiceNo.call_center_no = sr.ReadLine() ;

				this.Parameters = new parameters();
				this.Parameters.version = sr.ReadLine() ;
				this.Parameters.max_buddies = sr.ReadLine() ;
				this.Parameters.max_chat_buddies = sr.ReadLine() ;
				this.Parameters.max_buddy_list = sr.ReadLine() ;
				this.Parameters.max_blacklist = sr.ReadLine() ;
				this.Parameters.max_msg_length = sr.ReadLine() ;
				this.Parameters.max_sms_length = sr.ReadLine() ;
				this.Parameters.max_msg_convert_sms = sr.ReadLine() ;
				this.Parameters.max_sms_unicode = sr.ReadLine() ;
				this.Parameters.max_ivr_participants = sr.ReadLine() ;
				this.Parameters.ivr_invite_timeout = sr.ReadLine() ;
				this.Parameters.portrait_file_type = sr.ReadLine() ;
				this.Parameters.forbidden_share_content_type = sr.ReadLine() ;
				this.Parameters.max_share_content_size = sr.ReadLine() ;
				this.Parameters.offline_max_share_content = sr.ReadLine() ;
				this.Parameters.temp_group_max_share_content_size = sr.ReadLine() ;
				this.Parameters.batch_sms_max_receivers = sr.ReadLine() ;
				this.Parameters.groupcategory_version = sr.ReadLine() ;
				this.Parameters.searchgroup_pagesize = sr.ReadLine() ;
				this.Parameters.max_voice_clip_size = sr.ReadLine() ;
				this.Parameters.voice_clip_encoding = sr.ReadLine() ;

				this.Hints = new hints();
				this.Hints.version = sr.ReadLine() ;
				this.Hints.user_busy_hint = sr.ReadLine() ;
				this.Hints.user_sms_status_hint = sr.ReadLine() ;
				this.Hints.user_offline_hint = sr.ReadLine() ;

				this.HTTPApplications = new http_applications();
				this.HTTPApplications.version = sr.ReadLine() ;
				this.HTTPApplications.get_portrait = sr.ReadLine() ;
				this.HTTPApplications.set_portrait = sr.ReadLine() ;
				this.HTTPApplications.upload_share_content = sr.ReadLine() ;
				this.HTTPApplications.get_ad = sr.ReadLine() ;
				this.HTTPApplications.set_personal_info = sr.ReadLine() ;
				this.HTTPApplications.get_personal_info = sr.ReadLine() ;
				this.HTTPApplications.get_personal_ext_info = sr.ReadLine() ;
				this.HTTPApplications.get_group_portrait = sr.ReadLine();
				this.HTTPApplications.get_addressbook_config=sr.ReadLine(); 
				this.HTTPApplications.set_addressbook_info=sr.ReadLine();
				this.HTTPApplications.get_addressbook_info=sr.ReadLine();
			    this.HTTPApplications.phoenix_info_url= sr.ReadLine();
				
				this.ClientInfo = new client();
                this.ClientInfo.version = sr.ReadLine();
                this.ClientInfo.compatible = sr.ReadLine();
                this.ClientInfo.date = sr.ReadLine();
                this.ClientInfo.install_uri = sr.ReadLine();
                
				this.clientConfig = new ClientConfig(); 
				this.clientConfig.version = sr.ReadLine(); 
				this.clientConfig.sms_mode_main_desc = sr.ReadLine(); 
				this.clientConfig.sms_mode_invite_buddy = sr.ReadLine(); 
				this.clientConfig.sms_mode_invite_ivr = sr.ReadLine(); 
				this.clientConfig.sms_mode_no_contact_list = sr.ReadLine(); 
				this.clientConfig.online_no_buddies = sr.ReadLine(); 
				this.clientConfig.online_garden_desc = sr.ReadLine(); 
				this.clientConfig.mobile_no_dist = sr.ReadLine(); 
				this.clientConfig.enable_search_service = sr.ReadLine(); 
				this.clientConfig.enable_addressbook = sr.ReadLine();
				
				//数据有效性检验
				//支持5.0的版本
				if(this.Servers.version != null &&
					this.ServiceNo.version != null &&
					this.Parameters.version != null &&
					this.Hints.version != null && 
					this.HTTPApplications != null && 
					this.ClientInfo.version != null && 
					this.clientConfig.version != null &&
					Microsoft.VisualBasic.Information.IsNumeric(Servers.version) &&
					Microsoft.VisualBasic.Information.IsNumeric(ServiceNo.version)  &&
					Microsoft.VisualBasic.Information.IsNumeric(Parameters.version) &&
					Microsoft.VisualBasic.Information.IsNumeric(Hints.version) &&
					Microsoft.VisualBasic.Information.IsNumeric(HTTPApplications.version) &&
					Microsoft.VisualBasic.Information.IsNumeric(ClientInfo.version) &&
					Microsoft.VisualBasic.Information.IsNumeric(clientConfig.version)
				)
					ret = true;
			}
			catch(Exception e)
			{
				// Errors while opening or reading are logged under the tag "SystemConfigClass" and
				// turned into false rather than propagated.
				ret = false ;	
				ToolsUtility.LogWriter("SystemConfigClass",e.ToString()) ;			
			}
			finally
			{
				// The reader and then the stream are closed on both the success and the failure
				// path.
				if(sr != null)
					sr.Close();
				if(fileStream != null)
					fileStream.Close() ;
			}
			
			return ret ;

		}

		/// <summary>
		/// 输出写入文件的内容 同Service13.txt
		/// </summary>
		/// <returns>写入信息</returns>
		public string ToString()
		{
			// Declared without override, so only calls through a SystemConfig-typed reference
			// reach this method. CRLF follows every value, including the last, giving exactly the
			// seventy-four lines LoadConfig reads; a null field becomes an empty line because
			// StringBuilder appends nothing for a null string.
			string line = "\r\n";
			StringBuilder st = new StringBuilder();

			st.Append(this.MobileNumber);
			st.Append(line);

			if(this.Servers != null)
			{
				st.Append(this.Servers.version);
				st.Append(line);
				st.Append(this.Servers.sipc_proxy);
				st.Append(line);
				st.Append(this.Servers.smartphone_adapter);
				st.Append(line);
				st.Append(this.Servers.http_tunnel);
				st.Append(line);
				st.Append(this.Servers.portal);
				st.Append(line);
				st.Append(this.Servers.get_uri);
				st.Append(line);
				st.Append(this.Servers.get_system_status);
				st.Append(line);
				st.Append(this.Servers.apply_sub_service);
				st.Append(line);
				st.Append(this.Servers.sub_service);
				st.Append(line);
				st.Append(this.Servers.get_general_info);
				st.Append(line);
				st.Append(this.Servers.ssi_app_sign_in);
				st.Append(line);
				st.Append(this.Servers.ssi_app_sign_out);
				st.Append(line);
				st.Append(this.Servers.get_svc_order_status);
				st.Append(line);
				st.Append(this.Servers.group_category);
				st.Append(line);
				st.Append(this.Servers.wap_client_sign_in);
				st.Append(line);
			}
			else
			{
				// A missing section is written as version "0" followed by blank lines, 14 here, so
				// the section keeps its fifteen lines and later sections stay aligned; "0" is
				// numeric, so a reloaded placeholder still passes LoadConfig's check.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<14;i++)
				{
					st.Append("");
					st.Append(line);
				}

			}

			if(this.ServiceNo != null)
			{
				st.Append(this.ServiceNo.version);
				st.Append(line);
				st.Append(this.ServiceNo.sms_service_no);
				st.Append(line);
				st.Append(this.ServiceNo.mms_service_no);
				st.Append(line);
				st.Append(this.ServiceNo.rbt_service_no);
				st.Append(line);
				st.Append(this.ServiceNo.ivr_service_no);
				st.Append(line);
				st.Append(this.ServiceNo.call_center_no);
				st.Append(line);
			}
			else
			{
				// "0" plus 5 blanks keeps this section at its six lines.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<5;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			if(this.Parameters != null)
			{
				st.Append(this.Parameters.version);
				st.Append(line);
				st.Append(this.Parameters.max_buddies);
				st.Append(line);
				st.Append(this.Parameters.max_chat_buddies);
				st.Append(line);
				st.Append(this.Parameters.max_buddy_list);
				st.Append(line);
				st.Append(this.Parameters.max_blacklist);
				st.Append(line);
				st.Append(this.Parameters.max_msg_length);
				st.Append(line);
				st.Append(this.Parameters.max_sms_length);
				st.Append(line);
				st.Append(this.Parameters.max_msg_convert_sms);
				st.Append(line);
				st.Append(this.Parameters.max_sms_unicode);
				st.Append(line);
				st.Append(this.Parameters.max_ivr_participants);
				st.Append(line);
				st.Append(this.Parameters.ivr_invite_timeout);
				st.Append(line);
				st.Append(this.Parameters.portrait_file_type);
				st.Append(line);
				st.Append(this.Parameters.forbidden_share_content_type);
				st.Append(line);
				st.Append(this.Parameters.max_share_content_size);
				st.Append(line);
				st.Append(this.Parameters.offline_max_share_content);
				st.Append(line);
				st.Append(this.Parameters.temp_group_max_share_content_size);
				st.Append(line);
				st.Append(this.Parameters.batch_sms_max_receivers);
				st.Append(line);
				st.Append(this.Parameters.groupcategory_version);
				st.Append(line);
				st.Append(this.Parameters.searchgroup_pagesize);
				st.Append(line);
				st.Append(this.Parameters.max_voice_clip_size);
				st.Append(line);
				st.Append(this.Parameters.voice_clip_encoding);
				st.Append(line);
			}
			else
			{
				// "0" plus 20 blanks keeps the parameters at 21 lines.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<20;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			if(this.Hints != null)
			{
				st.Append(this.Hints.version);
				st.Append(line);
				st.Append(this.Hints.user_busy_hint);
				st.Append(line);
				st.Append(this.Hints.user_sms_status_hint);
				st.Append(line);
				st.Append(this.Hints.user_offline_hint);
				st.Append(line);
			}
			else
			{
				// "0" plus 3 blanks keeps the hints at four lines.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<3;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			if(this.HTTPApplications != null)
			{
				st.Append(this.HTTPApplications.version);
				st.Append(line);
				st.Append(this.HTTPApplications.get_portrait);
				st.Append(line);
				st.Append(this.HTTPApplications.set_portrait);
				st.Append(line);
				st.Append(this.HTTPApplications.upload_share_content);
				st.Append(line);
				st.Append(this.HTTPApplications.get_ad);
				st.Append(line);
				st.Append(this.HTTPApplications.set_personal_info);
				st.Append(line);
				st.Append(this.HTTPApplications.get_personal_info);
				st.Append(line);
				st.Append(this.HTTPApplications.get_personal_ext_info);
				st.Append(line);
				st.Append(this.HTTPApplications.get_group_portrait);
				st.Append(line);
				st.Append(this.HTTPApplications.get_addressbook_config);
				st.Append(line);
				st.Append(this.HTTPApplications.set_addressbook_info);
				st.Append(line);
				st.Append(this.HTTPApplications.get_addressbook_info);
				st.Append(line);
				st.Append(this.HTTPApplications.phoenix_info_url);
				st.Append(line);
			}
			else
			{
				// "0" plus 12 blanks keeps the HTTP applications at 13 lines.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<12;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			if(this.ClientInfo != null)
			{
				st.Append(this.ClientInfo.version);
				st.Append(line);
				st.Append(this.ClientInfo.compatible);
				st.Append(line);
				st.Append(this.ClientInfo.date);
				st.Append(line);
				st.Append(this.ClientInfo.install_uri);
				st.Append(line);
			}
			else
			{
				// "0" plus 3 blanks keeps the client info at four lines.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<3;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			if(this.clientConfig != null)
			{
				st.Append(this.clientConfig.version);
				st.Append(line);
				st.Append(this.clientConfig.sms_mode_main_desc);
				st.Append(line);
				st.Append(this.clientConfig.sms_mode_invite_buddy);
				st.Append(line);
				st.Append(this.clientConfig.sms_mode_invite_ivr);
				st.Append(line);
				st.Append(this.clientConfig.sms_mode_no_contact_list);
				st.Append(line);
				st.Append(this.clientConfig.online_no_buddies);
				st.Append(line);
				st.Append(this.clientConfig.online_garden_desc);
				st.Append(line);
				st.Append(this.clientConfig.mobile_no_dist);
				st.Append(line);
				st.Append(this.clientConfig.enable_search_service);
				st.Append(line);
				st.Append(this.clientConfig.enable_addressbook);
				st.Append(line);
			}
			else
			{
				// "0" plus 9 blanks keeps the client config at ten lines; each placeholder count
				// has to follow the field count of its section.
				st.Append("0");
				st.Append(line);

				for(int i=0;i<9;i++)
				{
					st.Append("");
					st.Append(line);
				}
			}

			return st.ToString();
		}

	}
}
