/*
 * Holds the fifteen server-section strings, which SystemConfig reads and writes line by line in
 * this field order; its version line must be numeric for a load to succeed.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// servers 的摘要说明。
	/// </summary>
	public class servers
	{
		public string version ;
		public string sipc_proxy ;
		public string smartphone_adapter ;
		public string http_tunnel ;
		public string portal ;
		public string get_uri ;
		public string get_system_status ;
		public string apply_sub_service ;
		public string sub_service ;
		public string get_general_info ;
		public string ssi_app_sign_in ;
		public string ssi_app_sign_out ;	
		public string get_svc_order_status ;
		public string group_category ;
		public string wap_client_sign_in;

		public servers()
		{
			
		}
	}
}
