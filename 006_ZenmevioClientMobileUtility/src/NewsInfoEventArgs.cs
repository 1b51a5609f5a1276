using System;
using System.Net;

namespace Zenmevio.Client.Mobile.Utility
{
	//NewsInfo Events Argument 
	public class NewsInfoEventArgs:EventArgs
	{
		//返回网络状态
		public HttpStatusCode nResultStatus;
		//回应事件ID 与请求ID相同,业务代码需要保存这个ID ,当然请求时也可以保存此ID
		public int nID;		
		//回应事件类型
		public int nType;   
		/// <summary>
		/// The response nID matches the request ID, so handlers use it to pair replies with
		/// requests.
		/// </summary>
		public NewsInfoEntryBase Details= new NewsInfoEntryBase();
        /// <summary>
        /// 事件类型
        /// </summary>
        public HttpEventType httpEventType;

		public NewsInfoEventArgs()
		{
		}
	}
}
