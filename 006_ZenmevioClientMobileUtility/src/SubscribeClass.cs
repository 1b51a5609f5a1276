/*
 * Plain holder of nine public fields, three flags and six strings, with no behavior and no
 * defaults beyond the language's.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class SubscribeClass
	{
		public bool   status;             
		public string sid;                
		public string uri;                
		public string mobile_no;          
		public bool   is_fresh_user;      
		public bool   is_free_user;	
		public string free_end_month;     
		public string error_code;         
		public string user_msg;  
	}
}
