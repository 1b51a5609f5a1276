/*
 * Plain data holders for HTTP work. SendItemClass carries one queued request, with fields for many
 * request kinds. RequestResult pairs a response's text or bytes and status code with the
 * SendItemClass that produced it. HttpEventArgs carries an outcome to event handlers. Its
 * two-argument constructor copies status and description from a RequestResult, or uses BadGateway
 * when there is none.
 */
using System;
using System.Net;

namespace Zenmevio.Client.Mobile.Utility
{
	public class SendItemClass
	{
		public string ID ;
		public string RequestUrl ;
		public string RequestPostData ;
		public HttpEventType type ;
        public int ConfigType = 0;
		public ActionType actionType ;

		public string clientVersion ;
		public string GetConfig_cellphone ;
		public string GetConfig_ClientVision ;

		public GeneralGetInfoType GetInfo_Type ;
		public svc_code_value GetInfo_Svc_type ;
		public Size_value_type GetInfo_Size_type ;

		public string Subscribe_Nickname ;
		public GenderType Subscribe_GenderType ;
		public UserInfo userinfo ;

		public DateTime SendTime ;
		public byte [] FileStream;
		public string FileName;
		public string Size ; 
		public long CallID;

        public string sid;

		public string uri ;
		public string url ;
		//＊＊＊＊＊＊＊＊＊＊＊＊＊《综合分页参数- BEGIN》＊＊＊＊＊＊＊＊＊＊＊＊＊
		//个人通讯录联系人首字母视图分页总数
		public int nAddressBookPageCount ;
		//个人通讯录联系人首字母视图第几页
		public int nAddressBookPageNum ;
		//个人通讯录联系人首字母视图每页大小
		public int nAddressBookPageSize ;
		public string tag;
		//＊＊＊＊＊＊＊＊＊＊＊＊＊《综合分页参数- END》＊＊＊＊＊＊＊＊＊＊＊＊＊

		public SendItemStatus status = SendItemStatus.Ready ;
		/// <summary>
		/// Starts at 0, as does ConfigType.
		/// </summary>
		public int SentCount = 0; 
		public int fileid;

		/// <summary>
		/// 手机分辨率
		/// </summary>
		public Zenmevio.Client.Mobile.Utility.PInvokeLib.ScreenExpulpate resolution;
		/// <summary>
		/// 头像缩略图
		/// </summary>
		public System.Drawing.Image ThumbNail;
		/// <summary>
		/// ThumbNail对应的crc
		/// </summary>
		public string ThumbNailCrc;
	}

	public class HttpEventArgs : EventArgs
	{
		public HttpEventType Type ;
		/// <summary>
		/// Uri and PhoneNumber start empty rather than null.
		/// </summary>
		public string Uri = string.Empty ;
		public string PhoneNumber = string.Empty ;
		public int ErrorCode ;
		public HttpStatusCode  status ;
		public string description ;

		public string SmsServiceNo;
		public string SystemStatus ;
		public string generalGetInfo;
		public SubscribeClass subscribeInfo ;
		public string ssis_code ;
		public SvcOrderStatus OrderStatus ;
		public string photoCRC ;
		public SystemConfig system_config ;
		public UserInfo userinfo ;
		public string fileURI;
		public byte[] Files;

		public HttpEventArgs(){}

		public HttpEventArgs(HttpEventType type, RequestResult p_objRequestResult)
		{
			this.Type= type;
			// A null result yields BadGateway, and description stays null.
			if(p_objRequestResult == null)
				this.status = HttpStatusCode.BadGateway;
			else
			{
				this.status = p_objRequestResult.StatusCode;
				this.description = p_objRequestResult.ErrorDescripton;
			}
		
		}
	}

	public class RequestResult
	{
		public string strResult ;
		public byte[] buffer ;
		public HttpStatusCode StatusCode ;
		public string ErrorDescripton ;
		/// <summary>
		/// Links a response back to the request it answers.
		/// </summary>
		public SendItemClass sendItem ;
		public RequestResult()
		{
		}
	}


}
