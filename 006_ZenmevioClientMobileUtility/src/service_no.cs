/*
 * Holds service-number strings; SystemConfig fills the version and five numbers line by line and
 * writes them back in that order.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// Service_No 的摘要说明。
	/// </summary>
	public class service_no
	{
		public string version ;
		public string sms_service_no ;
		public string PGGroup_Service_No;  
		public string mms_service_no ;
		public string rbt_service_no ;
		public string ivr_service_no ;
		public string call_center_no ;

		public service_no()
		{
			
		}
	}
}
