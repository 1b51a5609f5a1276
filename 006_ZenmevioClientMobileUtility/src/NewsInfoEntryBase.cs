namespace Zenmevio.Client.Mobile.Utility
{
	//new class used for newsInfo
	//新闻信息基类包含基本信息,如ID,parentID及 TYPE等,是NewsInfoCatalog与NewsInfoContent及NewsInfoImage的基类
	public class NewsInfoEntryBase 
	{
		/// <summary>
		/// Common fields for news catalog, content and image entries.
		/// </summary>
		protected string _sID;
		protected string _sPid;
		protected int    _nType;
		protected string _sTimeStamp;		
		protected string _sTitle;
		protected string _sUrl;
		protected string  _sIconUrl;
		protected string _Description;
		int _nChildType;
		public System.Drawing.Image LogoImg;
		int _nSelectIndex;
		int _nStartY;
		/// <summary>
		/// ID 字段
		/// </summary>
		public string sID
		{
			// The string getters in this class return an empty string in place of null.
			get{return (null==_sID)?string.Empty:_sID;}
			set{_sID=value;}
		}
		/// <summary>
		/// Pid 字段
		/// </summary>
		public string sPid
		{
			get{return (null==_sPid)?string.Empty:_sPid;}
			set{_sPid=value;}
		}
		/// <summary>
		/// 类别,例::_CLASS,items,report,picbox等
		/// </summary>
		public int nType
		{
			get{return _nType;}
			set{_nType=value;}
		}
		public int nChildType
		{
			get{return _nChildType;}
			set{_nChildType=value;}
		}
		/// <summary>
		/// 标题
		/// </summary>
		public string sTitle
		{
			get{return (null==_sTitle)?string.Empty:_sTitle;}
			set{_sTitle=value;}
		}
		/// <summary>
		/// URI
		/// </summary>
		public string sUrl
		{
			get{return (null==_sUrl)?string.Empty:_sUrl;}
			set{_sUrl=value;}
		}
		/// <summary>
		/// SyncyMLAnchor类原来的TimeStamp
		/// </summary>
		public string sTimeStamp
		{
			get{return (null==_sTimeStamp)?string.Empty:_sTimeStamp;}
			set{_sTimeStamp=value;}
		}
		/// <summary>
		/// Logo图标 这是从XML中来的
		/// </summary>
		public string sIconUrl
		{
			get{return (null==_sIconUrl)?string.Empty:_sIconUrl;}
			set{_sIconUrl=value;}
		}
		/// <summary>
		/// UI state: the selected row and the scroll offset.
		/// </summary>
		public int m_nSelectIndex
		{
			get{return _nSelectIndex;}
			set{_nSelectIndex=value;}
		}
		public int m_nStartY
		{
			get{return _nStartY;}
			// The setter stores the given scroll offset.
			set{_nStartY=value;}
		}
	}
}
