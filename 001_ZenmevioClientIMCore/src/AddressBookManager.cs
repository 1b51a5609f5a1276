/*
 * Backs up the phone's contacts to the server and restores them, one page of 30 at a time over
 * HTTP. SetAddressBook and GetAddressBook reset the progress fields and fetch the server's
 * address-book config first if none is cached, then request the first page. Every HTTP reply
 * returns through Handler, which routes it to the config, upload or download step; each step
 * either reports progress and requests the next page or raises a final status. Upload results go
 * to UploadAddressBookNotify and restore results to DownLoadAddressBookNotify. The fields track
 * one operation at a time, so starting another overwrites them, and StopAddressBookOperation takes
 * effect at the next reply.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.IO;

using Zenmevio.Client.Net.App;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Http.AddressBookBuilder;


namespace Zenmevio.Client.IMCore 
{
	/// <summary>
	/// 通讯录操作管理器
	/// </summary>
	public class AddressBookManager : ManagerBase
	{
		#region 字段
		//Http通讯管理器
		private HttpManager _objHttpManager = null;
		//核心通讯管理器
		private SipcApp _objSipcApp = null;
		//每页通讯条数
		private const int _nContactsCount = 30;
		#endregion

		#region 类实现
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="p_objSipcApp">核心通讯管理器</param>
		/// <param name="p_objHttpManager">Http通讯管理器</param>
		public AddressBookManager(SipcApp p_objSipcApp, HttpManager p_objHttpManager)
		{
			 //初始化Application变量
			_objHttpManager = p_objHttpManager;
			_objSipcApp = p_objSipcApp;
			//启用AddressBookEvent的Handler，来接收Http Response信息
			p_objHttpManager.AddressBookEvent +=new OnAddressBookHandler(Handler);
			//初始化private变量
			_bIsStop = false;
			// _addressBookConfig starts null, so the first backup or restore always fetches the
			// config before its first page.
			_sGuidString = string.Empty;
			_addressBookConfig = null; 
		}
		
		#region 通讯录事件

		/// <summary>
		/// 推送手机通讯录,从此开始调用
		/// </summary>
		/// <param name="bu"></param>
		public void SetAddressBook(IBackup bu)
		{
			// Pages hold 30 contacts. With 65 contacts, 65/30 = 2 and the remainder of 5 adds one
			// page, giving 3. With 0 contacts the page count is 0 and a single empty page is sent.
			_bIsStop = false;
			_backUp = bu;
			_nCount = _backUp.GetCount();
			_nIndex = 0;

			_nPageCount=_nCount/_nContactsCount;
			// A GUID-shaped session string built from the current time; every page of this backup
			// is sent with it.
			_sGuidString=System.DateTime.Now.ToString("yyyyMMdd-hhmm-ss00-ffff-000000000000");

			//Init Parameters
			if(_nCount % _nContactsCount != 0)
			{
				_nPageCount++;
			}

			// _OnceEventType records which operation to resume once the config reply arrives.
			if(_addressBookConfig == null)
			{
				//没有获取到Config,先获取Config再执行其他操作
				_OnceEventType = HttpEventType.SetAddressBookInfo;
				this.GetAddressBookConfig();
			}
			else
			{
				this.UploadAddressBook(0,_nContactsCount);
			}

		}

		/// <summary>
		/// 恢复手机通讯录
		/// </summary>
		/// <param name="restore"></param>
		public void GetAddressBook(IRestore restore)
		{

			//允许下载
			_bIsStop = false;
			_restore = restore;
			// BeginRestore runs before any request; the download step later closes it with
			// EndRestore(true) after the last page, or EndRestore(false) on cancel or a parse
			// failure.
			_restore.BeginRestore();
			_nIndex = 0;
			_nPageCount=0;
			_nCount=0;
			_sGuidString=System.DateTime.Now.ToString("yyyyMMdd-hhmm-ss00-ffff-000000000000");
			
			if(_addressBookConfig == null)
			{
				//没有获取到Config,先获取Config再执行其他操作
				_OnceEventType = HttpEventType.GetAddressBookInfo;
				this.GetAddressBookConfig();
			}
			else
			{
				// Restore pages are numbered from 1 and the server reports the page count, so
				// _nCount and _nPageCount stay 0 here.
				_objHttpManager.GetAddressBookRequest(1, _nContactsCount, sOSVersion);
			}
			
		}
		/// <summary>
		/// Only sets the flag; the request in flight still completes, and its reply raises
		/// Terminate.
		/// </summary>
		public void StopAddressBookOperation()
		{
			_bIsStop = true;
		}
		/// <summary>
		/// The config is cached only on a 200 reply. Any other status raises Error on the pending
		/// operation's event and leaves the config null, so the next attempt fetches it again.
		/// </summary>
		private void OnGetAddressBookConfig(SendItemClass sendItem, HttpEventArgs e)
		{
			
			if((int)e.status == 200)
			{
				//Get AddressBook Config
				this._addressBookConfig = ParseAddressBookConfigResponse.ParseAddressBookConfig(e.Files);
				// A stop during the config fetch ends the operation here, before any page is
				// requested.
				if(this._bIsStop)
				{
					//user terminated upload progress
					if(_OnceEventType == HttpEventType.GetAddressBookInfo)
					{
						AddressBookArgs stopAddressBookArgs = new AddressBookArgs(AddressBookStatus.Terminate, "用户取消操作");
						h(null,stopAddressBookArgs);
					}
					else if(_OnceEventType == HttpEventType.SetAddressBookInfo)
					{
						AddressBookArgs stopAddressBookArgs = new AddressBookArgs(AddressBookStatus.Terminate, "用户取消操作");
						f(null,stopAddressBookArgs);
					}
				}
				else
				{
					//execute next operation since Address Book Config has been retrieved
					if(_OnceEventType == HttpEventType.GetAddressBookInfo)
					{
						//get Addresss Book
						_objHttpManager.GetAddressBookRequest(1, _nContactsCount, sOSVersion);
	
					}
					else if(_OnceEventType == HttpEventType.SetAddressBookInfo)
					{
						//set Addresss Book
						this.UploadAddressBook(0,_nContactsCount);
					}

				}
			}
			else
			{
				if(_OnceEventType == HttpEventType.GetAddressBookInfo)
				{
					//Get Config Failed.Isn't 200
					AddressBookArgs getAddressBookArgs = new AddressBookArgs(AddressBookStatus.Error, "获取Config失败");
					h(null,getAddressBookArgs);
				}
				else if(_OnceEventType == HttpEventType.SetAddressBookInfo)
				{
					AddressBookArgs setAddressBookArgs = new AddressBookArgs(AddressBookStatus.Error, "获取Config失败");
					f(null,setAddressBookArgs);
				}
			}
		}

		internal override void Handler(McpNetEventArgs args)
		{
		}

		/// <summary>
		/// 处理http返回的通知
		/// </summary>
		/// <param name="senditem"></param>
		/// <param name="e"></param>
		internal void Handler(SendItemClass senditem, HttpEventArgs e)
		{
			try
			{
				switch(senditem.type)
				{
					case HttpEventType.GetAddressBookInfo:	//下载并恢复手机通讯录
						this.OnDownLoadAddressBookResp(senditem,e);
						break;
					case HttpEventType.SetAddressBookInfo:	//备份手机通讯录
						this.OnUploadAddressBookResp(senditem,e);
						break;
					case HttpEventType.GetAddressBookConfig:	//响应备份或恢复的Get Config操作 
						this.OnGetAddressBookConfig(senditem,e);
						break;
					default:
						break;
				}
			}
			catch
			{
				// A failed config step is reported as a failure of the operation waiting on it, as
				// held in _OnceEventType.
				HttpEventType failedType = senditem.type == HttpEventType.GetAddressBookConfig ? _OnceEventType : senditem.type;
				AddressBookArgs errArgs = new AddressBookArgs(AddressBookStatus.Error, "操作失败");
				// Each notification is guarded, so a throwing EndRestore or listener does not
				// escape Handler.
				try
				{
					if(failedType == HttpEventType.GetAddressBookInfo)
					{
						try
						{
							_restore.EndRestore(false);
						}
						catch
						{
						}
						if(h != null)
						{
							h(null, errArgs);
						}
					}
					else if(failedType == HttpEventType.SetAddressBookInfo)
					{
						if(f != null)
						{
							f(null, errArgs);
						}
					}
				}
				catch
				{
				}
			}

		}

		/// <summary>
		/// 响应备份操作
		/// </summary>
		/// <param name="senditem"></param>
		/// <param name="e"></param>
		private void OnUploadAddressBookResp(SendItemClass senditem, HttpEventArgs e)
		{
			AddressBookArgs upargs;
			int status=0;
			try
			{
				// If parsing throws, status is still 0, so GetErrInfo falls back to its default
				// message.
				status = SetAddressBookBuilder.ParseSetAddressBookResp(e.Files);
			}
			catch
			{
				upargs=new AddressBookArgs(AddressBookStatus.Error,this.GetErrInfo(status));
				f(null,upargs);
				return;
			}

			//判断是否已经取消上传
			if(_bIsStop)
			{
				
				// A stop is seen only when the reply to a page already sent arrives; no further
				// page is requested after it.
				upargs = new AddressBookArgs(AddressBookStatus.Terminate,"已经取消上传");
				f(null,upargs);
			}

			//判断状态码
			else if (status != 200)
			{
				upargs = new AddressBookArgs(AddressBookStatus.Error,this.GetErrInfo(status));
				f(null,upargs);
			}
			else
			{
				//是否上传完成
				if(_nIndex >= _nCount)
				{
					// _nIndex is the first contact not yet sent. With 65 contacts the third page
					// stops at index 65, so _nIndex reaches _nCount and a last Progress then
					// Completed are raised.
					upargs = new AddressBookArgs(AddressBookStatus.Progress, string.Format("备份手机通讯录,已完成 {0}/{1}",_nIndex, _nCount));
					f(null,upargs);
					upargs = new AddressBookArgs(AddressBookStatus.Completed, "完成");
					f(null,upargs);
					
				}
					//上传流程以引发批次为单位,批次完成后再引发下一批次传输流程
				else
				{
					upargs = new AddressBookArgs(AddressBookStatus.Progress, string.Format("备份手机通讯录,已完成 {0}/{1}",_nIndex, _nCount));
					f(null,upargs);
					//continue traffic transform
					this.UploadAddressBook(_nIndex,_nContactsCount);
				}
			}
		}

		private void OnDownLoadAddressBookResp(SendItemClass senditem, HttpEventArgs e)
		{
			//判断是否已经取消上传
			AddressBookArgs downargs;
			// Cancel is checked before parsing, so the contacts in this reply are dropped and the
			// restore closed as failed.
			if(_bIsStop)
			{
				_restore.EndRestore(false);
				downargs = new AddressBookArgs(AddressBookStatus.Terminate,"用户取消下载");
				h(null,downargs);
				return;
			}
			AddressBookResult addressBookResult; 
			try
			{
				addressBookResult = GetAddressBookBuilder.ParseGetAddressBookResp(e.Files, this._addressBookConfig);
			}
			catch
			{

				downargs = new AddressBookArgs(AddressBookStatus.Error,"操作失败,错误:601");
				_restore.EndRestore(false);
				h(null,downargs);
				return;
			}
			// Status 424 is reported as NoAddressBook; any other non-200 code becomes Error with
			// the code appended.
			if(addressBookResult.m_nStatusCode != 200)
			{
				if(addressBookResult.m_nStatusCode == 424)
				{
					//说明在服务端不存在此用户的通讯录
					downargs = new AddressBookArgs(AddressBookStatus.NoAddressBook,"手机通讯录不存在");
				}
				else
					downargs = new AddressBookArgs(AddressBookStatus.Error,"操作失败,错误:" + addressBookResult.m_nStatusCode.ToString());
				
				h(null,downargs);
				return;
			}
			else
			{
				int arrLen = addressBookResult.m_ContactArr.Count;
				// A page with no contacts is reported as Error, whichever page number it is.
				if(arrLen==0)
				{
					downargs = new AddressBookArgs(AddressBookStatus.Error,"恢复通讯录失败！用户未备份过，或备份的数据为空。");
					h(null,downargs);
					return;
				}
				// Each contact is saved to the phone as soon as its page arrives, so contacts from
				// earlier pages stay saved if a later page fails.
				for(int i=0; i<arrLen; i++)
				{	
					//创建一个联系人实体对象
					IPhoneContactNV phoneContact = _restore.CreateEmptyContact();
					//向联系人实体对象赋值List属性
					phoneContact.SetList(addressBookResult.m_ContactArr[i] as System.Collections.ArrayList);
					//保存联系人信息到手机
					phoneContact.Save();
				}
			
				//判断是否下载完毕
				if(addressBookResult.m_nPageCount == addressBookResult.m_nCurrentPage)
				{
					// Completion is decided by the server's page count and current page; otherwise
					// the next request asks for current page plus 1.
					_restore.EndRestore(true);
					downargs = new AddressBookArgs(AddressBookStatus.Progress, "恢复手机通信录");
					h(null,downargs);
					downargs = new AddressBookArgs(AddressBookStatus.Completed, "下载完成");
					h(null,downargs);
				}
				else
				{
					downargs = new AddressBookArgs(AddressBookStatus.Progress, "恢复手机通信录");
					h(null,downargs);
					//继续获得
					_objHttpManager.GetAddressBookRequest(addressBookResult.m_nCurrentPage+1, _nContactsCount, sOSVersion);
				}
			}
		}
		
		/// <summary>
		/// 发送StatusArgs，获取服务端的addressBookConfige
		/// </summary>
		private void GetAddressBookConfig()
		{ 
			_objHttpManager.GetAddressBookConfig(sOSVersion);
		}
		#endregion

		/// <summary>
		/// 产生错误时的提示信息
		/// </summary>
		/// <param name="nStatus"></param>
		/// <returns></returns>
		private string GetErrInfo(int nStatus)
		{
			// Maps upload status codes to messages for the user; any unlisted code, including 0
			// after a parse failure, gets the default.
			switch(nStatus)
			{
				case 400:
					return "请求格式不符合要求";
				case 401:
					return "用户授权凭证无效";
				case 412:
					return "手机型号不支持";
				case 413:
					return "通讯录上传页项数超过该手机定义的每页最大项数";
				case 500:
					return "未知的服务器内部错误";
				case 520:
					return "个人磁盘配额";
				case 424:
					return "手机通讯录不存在";
				case 426:
					return "服务端请求的页数不存在";
				default:
					return "未知错误";
			}	
		}  
		#endregion 类实现

		#region 辅助变量或属性
		/// <summary>
		/// Computed once and cached. Below major version 5 a fixed string is used; otherwise it is
		/// M, the major version, a dot and only the first digit of the minor version, so 5.21 gives
		/// M5.2.
		/// </summary>
		private string sOSVersion
		{
			get
			{
				if(_sOSVersion == null)
				{
					if(Environment.OSVersion.Version.Major < 5)
					{
						//OS.MajorVersion小于5的时候一定是Moto M3
						_sOSVersion = "M4.2";
					}
					else
					{
						_sOSVersion = "M"+Environment.OSVersion.Version.Major.ToString()+"."+Environment.OSVersion.Version.Minor.ToString()[0].ToString(); 
					}
				}
				return _sOSVersion;
			}
		}

		/// <summary>
		/// 上传通讯录方法
		/// </summary>
		/// <param name="nStart"></param>
		/// <param name="nCount"></param> 
		private void UploadAddressBook(int nStart, int nCount)
		{
			// Writes one page as args, then contacts carrying page-count and current-page, then
			// one contact element per entry with each field as an attribute.
			MemoryStream stream=new MemoryStream();
			XmlTextWriter writer=new XmlTextWriter(stream,System.Text.Encoding.UTF8);
			writer.WriteStartElement("args");

			writer.WriteStartElement("contacts");
			writer.WriteAttributeString("page-count",this._nPageCount.ToString());
			// current-page is 1-based: nStart 60 with 30 per page gives 60/30 + 1 = 3.
			int nPage = 0;
			if(nStart == 0)
				nPage = 1;
			else
				nPage = (nStart / _nContactsCount) + 1;

			writer.WriteAttributeString("current-page",nPage.ToString() );
			int i = 0;
			i=nStart;
			for(; i < nStart+nCount; i++)
			{
				// Stops at the last contact, so the final page can hold fewer than nCount entries.
				if(i == this._nCount)
				{
					break;
				}
				IPhoneContactNV nvc = _backUp.GetContact(i);
				nvc.Load();
				System.Collections.ArrayList ls = nvc.GetList();
				writer.WriteStartElement("contact");
				for(int j=0;j<ls.Count;j++)
				{
					ContactNameValue val = (ContactNameValue)ls[j];
					// Empty values and field names missing from the config's mFiedHas are not
					// sent; listed fields are written under the config's sValue name.
					if(val.m_Value=="")
					{
						continue;
					}
					if(this._addressBookConfig.mFiedHas[val.m_Name] != null)
					{
						string name = (this._addressBookConfig.mFiedHas[val.m_Name] as AddressBookFieldStruct).sValue;
						// mobile-no values pass through InnerParse3 and are trimmed before
						// writing.
						if(name=="mobile-no")
						{
							ToolsUtility.LogWriter("kai add mobile-no log",val.m_Value);
							val.m_Value = ToolsUtility.InnerParse3(val.m_Value).Trim();
						}
						writer.WriteAttributeString( name,val.m_Value );
					}
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
			
			_objHttpManager.SetAddressBookRequest(stream.ToArray(), _sGuidString, sOSVersion);
			// _nIndex becomes the index after the last contact written, and the upload reply step
			// starts the next page there.
			_nIndex=i;
		}
		#endregion


		#region set,get
		
		/// <summary>
		/// Backing delegate for UploadAddressBookNotify; add and remove lock the instance, and the
		/// reply steps invoke it directly.
		/// </summary>
		private OnUploadAddressBookNotify f; 
		/// <summary>
		/// 上传通讯录事件	
		/// </summary>
		public event OnUploadAddressBookNotify UploadAddressBookNotify
		{
			add
			{ 
				lock(this)
				{ 
					f += value;
				} 
			}
			remove
			{
				lock(this)
				{
					f -= value;
				}
			}
		}
		
		private OnDownLoadAddressBookNotify h;
		/// <summary>
		/// 手机通讯录下载事件
		/// </summary>
		public event OnDownLoadAddressBookNotify DownLoadAddressBookNotify
		{
			add
			{ 
				lock(this)
				{
					h += value;
				} 
			}
			remove
			{
				lock(this)
				{
					h -= value;
				}
			}
		}
		 
		/// <summary>
		/// Cached after the first 200 config reply and reused by later backups and restores; no
		/// method here resets it.
		/// </summary>
		private AddressBookConfig _addressBookConfig ;
		
		/// <summary>
		/// 每页开始于
		/// </summary>
		private int _nIndex ;
		private string _sGuidString ;
		/// <summary>
		/// Set only by SetAddressBook; a restore reads its page numbers from each reply instead.
		/// </summary>
		private int _nPageCount;
		private int _nCount ;
		/// <summary>
		/// 是否终止操作
		/// </summary>
		private bool _bIsStop;
		/// <summary>
		/// Which operation a pending config request belongs to: GetAddressBookInfo or
		/// SetAddressBookInfo.
		/// </summary>
		private HttpEventType _OnceEventType;
		private IBackup _backUp;
		private IRestore _restore; 
		private string _sOSVersion;
		#endregion
	}
}
