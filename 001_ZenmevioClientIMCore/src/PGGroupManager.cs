/*
 * Keeps the client's list of joined groups and exchanges group requests with the server. Each SVC_
 * method builds a request body, sends it under a fresh call id and returns that id. Handler later
 * receives the matching response or a server notification, hands it by event type to a parser, and
 * raises GroupsChanged with the result. Joined groups live in a hashtable keyed by trimmed Uri and
 * are mirrored in a static RspPGGroup that every manager instance shares. List responses and
 * list-update notifications rebuild both stores, while quit responses and group-deleted
 * notifications remove entries from both.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.Entity;
using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.App.GroupsBuilder;
namespace Zenmevio.Client.IMCore
{
	public class PGGroupManager : ManagerBase
	{
		/// <summary>
		/// Static, so every PGGroupManager reads and changes the same group store; _mthUpdateList
		/// and _mthRemoveGroups keep it in step with the instance table.
		/// </summary>
		public static RspPGGroup _PGGroup;
		private int _page_No;
		/// <summary>
		/// 群组列表。
		/// </summary>
		private Hashtable _hstPGGroupCollection = new Hashtable();
		
		/// <summary>
		/// 标记最后一次获得群列表时的列表版本
		/// </summary>
		private int _intGroupListVersion = 0;
		/// <summary>
		/// Holds whichever group set a handler parsed last, because several handlers overwrite it;
		/// it is not the joined-group list, which is _hstPGGroupCollection.
		/// </summary>
		public HybridDictionary m_PGGroupColl = new HybridDictionary(); 
		/// <summary>
		/// Raised synchronously at the end of Handler, on the thread that delivered the message.
		/// </summary>
		public event IMGroupsEventHandler GroupsChanged;

		public PGGroupManager(SipcApp app)
		{
			Type = ManagerType.PGGroupManager;
			this._app = app;
			// Only the first manager creates the shared store; later managers reuse it with its
			// existing contents.
			if (_PGGroup == null)
				_PGGroup = new RspPGGroup();
			_mthConstructPGGroupList();
		}

		#region IManager 成员
		/// <summary>
		/// 处理群组Event消息
		/// </summary>
		/// <param name="args"></param>
		internal override void Handler(McpNetEventArgs args) 
		{
			//事件消息
			PGGroupEventArgs arg=null;
			//服务响应消息
			if(args.IsResponse)
			{
				// PG_CREATE means the reply to an apply request here, but in the notification
				// branch below it carries the approval result.
				switch(args.eventType)
				{
						//申请进群响应
					case Event.PG_CREATE:
						arg = this._objSVC_RSP_PGApplyGroup(args);
						break;
						//搜索群组
					case Event.PG_LIST:
						arg = this._objSVC_RSP_PGSearchGroup(args);
						break;
						//取消进群
					case Event.PG_CANCEL:
						arg = this._objSVC_RSP_PGCancelApplication(args);
						break;
						//退出群组
					case Event.PG_QUIT:
						arg = this._objSVC_RSP_PGQuitGroup(args);
						break;
						//群列表
					case Event.PG_GET_LIST:
						arg = this._objSVC_RSP_PGGetGroups(args, PGGroupAction.GetGrpList);
						break;
						//群信息
					case Event.PG_INFO_G:
						arg = this._objSVC_RSP_PGGetGroups(args, PGGroupAction.PGGetGroupInfo);
						break;
				}
			}
				//服务请求消息或通知消息
			else  if(args.request.Method==Method.NTF || args.request.Method==Method.NOTIFY)
			{
				// Only NTF messages are acknowledged, and before parsing, so the server gets its
				// reply even if a handler fails; NOTIFY messages get no reply.
				if (args.request.Method == Method.NTF) this._app.RspNotify(args.request.CallID,args.request.CSeqNumber,args.request.Method);

				switch(args.eventType)
				{
						//群被删除了
					case Event.PG_DELETED:
						arg = this._objNTF_PGDeleteGroup(args);
						break;
						//申请群成员审批结果
					case Event.PG_CREATE:
						arg = this._objNTF_PGApproveResult(args);
						break;
						//被从群移除
					case Event.PG_KICKED:
						arg = this._objNTF_DeleteGroupMember(args);
						break;
						//群成员状态通知
					case Event.PG_PRESENCE:
						arg = this._objNTF_PGPresence(args);
						break;
						//群列表更新
					case Event.PG_LIST_UP:
						arg = this._objNTF_PGGroupList(args);
						break;
						//关于群的各种通知
					case Event.PG_NTF:
						arg = this._objNTF_PGGroupEvent(args);
						break;
						//取消进群
					case Event.PG_CANCEL:
						break;
				}
			}
			// A null result, as from a PG_CANCEL notification or an event type not listed, raises
			// no event.
			if(arg!=null&&this.GroupsChanged!=null)
				GroupsChanged(this,arg);
		}
        #endregion		

		#region Properties
		public int Version
		{
			get { return _intGroupListVersion; }
		}
		/// <summary>
		/// 返回群组
		/// </summary>
		public PGGroup this[string p_strUri]
		{
			// Keys are trimmed, so " g1 " and "g1" address the same group; a null or blank key, or
			// a missing entry, gives null.
			get { return ((p_strUri != null) && (p_strUri.Trim().Length > 0)) ? _hstPGGroupCollection[p_strUri.Trim()] as PGGroup : null; }
			set
			{
				// A null value or a blank key is ignored, so this setter can never remove an entry
				// or store null.
				if ((value != null) && (p_strUri != null) && (p_strUri.Trim().Length > 0))
					_hstPGGroupCollection[p_strUri.Trim()] = value;
			}
		}
		#endregion
		#region 群服务
		public void Remove(string p_strUri)
		{
			// Unknown or blank Uris are a no-op; otherwise the group is marked UnSubscribed before
			// it leaves the table, so callers holding it see the new status.
			if ((p_strUri == null) ||
				(p_strUri.Trim().Length < 1) ||
				(_hstPGGroupCollection == null) ||
				(!_hstPGGroupCollection.ContainsKey(p_strUri.Trim())))
			{
				return;
			}

			((PGGroup)_hstPGGroupCollection[p_strUri.Trim()]).SubscriptionStatus = PGGroupSubscriptionStatus.UnSubscribed;
			_hstPGGroupCollection.Remove(p_strUri.Trim());
		}

		/// <summary>
		/// 从列表中移除群
		/// </summary>
		/// <param name="p_objPGGroup">要移除的群资料</param>
		public void Remove(PGGroup p_objPGGroup)
		{
			if (p_objPGGroup == null)
				return;
			if ((p_objPGGroup == null) ||
				(_hstPGGroupCollection == null) ||
				(!_hstPGGroupCollection.Contains(p_objPGGroup)))
			{
				p_objPGGroup.SubscriptionStatus = PGGroupSubscriptionStatus.UnSubscribed;
			}

			_hstPGGroupCollection.Remove(p_objPGGroup);
		}

		
		/// <summary>
		/// 退出群组
		/// </summary>
		/// <param name="sUrl">群Uri</param>
		/// <returns></returns>
		public long SVC_PGQuitGroup(string sUrl)
		{
			// The returned call id is how a caller matches the later response that Handler
			// receives.
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new QuitGroupBuilder(sUrl);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_QUIT, body, callId, "");
			return callId;
		}
		
		/// <summary>
		/// 取消申请进群
		/// </summary>
		/// <param name="sUrl"></param>
		/// <returns></returns>
		public long SVC_PGCancelApplication(string sUrl)
		{
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new CancelApplicationBuilder(sUrl);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_CANCEL, body, callId, "");
			return callId;
		}
		/// <summary>
		/// 搜索群
		/// </summary>
		/// <param name="p_strSid">关键字</param>
		public long SVC_PGSearchGroup(string p_strSid)
		{
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new SearchGroupBuilder(p_strSid);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_LIST, body, callId, "");
			return callId;
		}
		/// <summary>
		/// 搜索群
		/// </summary>
		/// <param name="p_strKeyWords">关键字</param>
		public long SVC_PGSearchGroup(string p_strCagetoryID, string p_strTags, string p_strKeyWords, bool isReStart, int nPageNum)
		{
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new SearchGroupBuilder(p_strCagetoryID,p_strTags,nPageNum, p_strKeyWords);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_LIST, body, callId, "");
			return callId;
		}
		/// <summary>
		/// 获取群信息
		/// </summary>
		/// <param name="p_objPGGroup">群资料</param>
		/// <returns>调用号</returns>
		public long SVC_PGGetGroupInfo(PGGroup p_objPGGroup)
		{
			HybridDictionary hstPGGroup = new HybridDictionary();
			// The single group is wrapped in a dictionary keyed by its Uri; a null group or a null
			// Uri throws before any request is sent.
			hstPGGroup.Add(p_objPGGroup.Uri,p_objPGGroup);
			return SVC_PGGetGroupInfo(hstPGGroup);
		}
		/// <summary>
		/// 获取群信息
		/// </summary>
		/// <param name="p_objPGGroupArr">群资料列表</param>
		/// <returns>调用号</returns>
		public long SVC_PGGetGroupInfo(HybridDictionary p_objPGGroupArr)
		{
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new GetGroupsListBuilder(p_objPGGroupArr);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_INFO_G, body, callId, "");
			return callId;
		}

		public long SVC_PGGetGroupList()
		{
			long  callId =Common.GetCallID();
			// Sends the stored list version, which starts at 0.
			GroupBuilderBase gb = new GetGroupsListBuilder(_intGroupListVersion);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_GET_LIST, body, callId, "");
			return callId;
		}

		public long SVC_PGApplyGroup(string p_strUri,string p_strNickName, string p_strDescription)
		{
			long  callId =Common.GetCallID();
			GroupBuilderBase gb = new ApplyGroupBuilder(p_strUri,p_strNickName,p_strDescription);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_CREATE, body, callId, "");
			return callId;
		}

		public long SVC_PGReApplyGroup(string p_strUri,string p_strNickName, string p_strDescription)
		{
			long  callId =Common.GetCallID();
			// Builds and sends exactly the same PG_CREATE request as SVC_PGApplyGroup.
			GroupBuilderBase gb = new ApplyGroupBuilder(p_strUri,p_strNickName,p_strDescription);
			McpBody body = gb.ToGetRequestMcpBody();
			_app.ServiceSender(Event.PG_CREATE, body, callId, "");
			return callId;
		}



		#region 响应与通知处理

		private PGGroupEventArgs _objSVC_RSP_PGApplyGroup(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.StatusCode = args.response.StatusCode;
			arg.Action=PGGroupAction.Subscribe;
			// Any 2xx status counts as success, so a 202 is parsed like a 200; other statuses
			// return the event with only StatusCode and Action set.
			if(args.response.StatusCode<200||args.response.StatusCode>299)
				return arg;				
			// Overwrites the shared m_PGGroupColl with the groups named in the reply.
			m_PGGroupColl = ApplyGroupBuilder.ParseResponse(args.response.Body);
			arg.PGGroupArr = m_PGGroupColl;
			return arg;
		}

		private PGGroupEventArgs _objSVC_RSP_PGSearchGroup(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.StatusCode = args.response.StatusCode;
			arg.Action=PGGroupAction.SearchGroup;
			// Unlike the apply reply, only exactly 200 is parsed here.
			if(args.response.StatusCode!=200)
				return arg;
			// Search results go to PGGroupArrList, not PGGroupArr.
			arg.PGGroupArrList = SearchGroupBuilder.ParseResponse(args.response.Body);
			return arg;
		}

		private PGGroupEventArgs _objSVC_RSP_PGQuitGroup(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.StatusCode = args.response.StatusCode;
			arg.Action=PGGroupAction.QuitGroup;
			// A 404 is handled like a 200, so the groups are still dropped locally when the server
			// does not know them.
			if(args.response.StatusCode!=200 && args.response.StatusCode!=404)
				return arg;
			// The parsed set stays in a local, so the shared m_PGGroupColl field keeps its
			// previous value.
			HybridDictionary m_PGGroupColl = QuitGroupBuilder.ParseResponse(args.response.Body);
			arg.PGGroupArr = m_PGGroupColl;
			_mthRemoveGroups(m_PGGroupColl);
			return arg;
		}

		/// <summary>
		/// The group list (GetGrpList) or the groups' details (PGGetGroupInfo).
		/// </summary>
		private PGGroupEventArgs _objSVC_RSP_PGGetGroups(McpNetEventArgs args, PGGroupAction p_enmAction)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.StatusCode = args.response.StatusCode;
			arg.Action=p_enmAction;
			if(args.response.StatusCode!=200)
				return arg;
			// A list reply rebuilds the whole local list; an info reply only refreshes details.
			if(p_enmAction==PGGroupAction.GetGrpList)
			{
				arg.PGGroupArr = GetGroupsListBuilder.ParseResponse(args.response.Body);
				_mthUpdateList(arg.PGGroupArr);
			}
			else
			{
				arg.PGGroupArr = GetGroupsListBuilder.ParseInfoResponse(args.response.Body);
				// The details replace the groups kept under their uris.
				foreach (PGGroup objPGGroup in arg.PGGroupArr.Values)
				{
					// Groups not already in the table are not added, although each one is still
					// passed to the shared store.
					if (this[objPGGroup.Uri] != null)
						this[objPGGroup.Uri] = objPGGroup;
					_PGGroup.UpdatePGGroup(objPGGroup);
				}
			}
			return arg;
		}

		private PGGroupEventArgs _objSVC_RSP_PGCancelApplication(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.StatusCode = args.response.StatusCode;
			arg.Action=PGGroupAction.CancelApp;
			if(args.response.StatusCode!=200)
				return arg;
			// The groups named in the reply are returned without changing either store.
			HybridDictionary _PGGroupColl = CancelApplicationBuilder.ParseResponse(args.response.Body);
			arg.PGGroupArr = _PGGroupColl;
			return arg;
		}

		private PGGroupEventArgs _objNTF_PGApproveResult(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.Action=PGGroupAction.AppResult;
			// Notifications have no status code, so the event's StatusCode stays at its default.
			HybridDictionary m_PGGroupColl = ApplyGroupBuilder.ParseNTFRequest(args.request.Body);
			arg.PGGroupArr = m_PGGroupColl;
			return arg;
		}

		private PGGroupEventArgs _objNTF_PGDeleteGroup(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.Action = PGGroupAction.GrpDeleted;
			MemoryStream m_objMem=null;
			XmlTextReader m_objXml=null;
			try
			{
			}
			catch(Exception err)
			{
			}
			finally
			{
				if (m_objXml!=null) m_objXml.Close();
				if (m_objMem!=null) m_objMem.Close();
			}
			return arg;
		}

		private PGGroupEventArgs _objNTF_PGGroupList(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.Action = PGGroupAction.GetGrpList;

			// The server-pushed list is handled like a list reply: it overwrites m_PGGroupColl and
			// rebuilds both stores.
			m_PGGroupColl = GetGroupsListBuilder.ParseNTFRequest(args.request.Body);			
			arg.PGGroupArr = m_PGGroupColl;
			_mthUpdateList(m_PGGroupColl);
			return arg;
		}

		private PGGroupEventArgs _objNTF_PGGroupEvent(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			// The concrete action is read from the body first; it then picks which builder parses
			// the same body.
			PGGroupAction _pgAction = PGGroupBuilder.ParseRequest(args.request.Body);
			arg.Action = _pgAction;
			switch (_pgAction)
			{
				case PGGroupAction.AppResult://请求入群审核通过
					m_PGGroupColl = ApplyGroupBuilder.ParseNTFRequest(args.request.Body);
					break;
				case PGGroupAction.DeleteMember://管理员删除群成员
					m_PGGroupColl = GroupDeleteMember.ParseNTFRequest(args.request.Body);
					break;
				case PGGroupAction.GrpDeleted://群被删除
					m_PGGroupColl = PGGroupDelete.ParseNTFRequest(args.request.Body);
					// This is the only action here that also changes the local list.
					_mthRemoveGroups(m_PGGroupColl);
					break;
				case PGGroupAction.MemberQuit://群成员退群
					m_PGGroupColl = QuitGroupBuilder.ParseNTFRequest(args.request.Body);
					break;
				// Nothing is parsed, so the event carries whatever m_PGGroupColl held from an
				// earlier message.
				case PGGroupAction.PresenceSub:
					//订阅成员状态
					break;
				case PGGroupAction.PresencePub:
					//成员状态改变
					m_PGGroupColl = GroupPresenceBuilder.ParseNTFRequest(args.request.Body);
					break;
				case PGGroupAction.JoinGroup://有人申请入群
					m_PGGroupColl = PGJoinGroupBuilder.ParseNTFRequest(args.request.Body);
					break;
				default:
					// An action not listed gives null, so Handler raises no event.
					return null;
			}
			// A parser returning null also suppresses the event.
			if (m_PGGroupColl == null)
				return null;
			arg.PGGroupArr = m_PGGroupColl;
			return arg;	
		}

		private PGGroupEventArgs _objNTF_DeleteGroupMember(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.Action = PGGroupAction.DeleteMember;
			MemoryStream m_objMem=null;
			XmlTextReader m_objXml=null;
			ArrayList m_objMemberArr = null;
			PGGroup m_objPGGroup = null;
			try
			{
			}
			catch(Exception err)
			{
			}
			finally
			{
				if (m_objXml!=null) m_objXml.Close();
				if (m_objMem!=null) m_objMem.Close();
			}
			return arg;
		}

		private PGGroupEventArgs _objNTF_PGPresence(McpNetEventArgs args)
		{
			PGGroupEventArgs arg = new PGGroupEventArgs();
			arg.Action=PGGroupAction.PresencePub;
			// Overwrites the shared m_PGGroupColl; neither group store changes.
			m_PGGroupColl = GroupPresenceBuilder.ParseNTFRequest(args.request.Body);
			arg.PGGroupArr = m_PGGroupColl;
			return arg;
		}

		private void _mthConstructPGGroupList()
		{
		}
		private void _mthUpdateList(HybridDictionary p_objPGGroupArr)
		{
			if (null == p_objPGGroupArr)
				return;
			// The whole list is replaced, not merged. A null array keeps the old list, and groups
			// whose Uri is null or blank are dropped by the indexer. A group kept already keeps
			// its details; groups that left the list leave _PGGroup too.
			_hstPGGroupCollection.Clear();
			// 更新成员
			foreach (PGGroup PGGroup in p_objPGGroupArr.Values)
			{
				_PGGroup.AddPGGroup(PGGroup);
				// The table stores the shared store's instance for the Uri rather than the parsed
				// one, so both stores hold the same object.
				this[PGGroup.Uri] = _PGGroup.GetPGGroup(PGGroup.Uri);
			}
			// Example: the table now holds A and B while the shared store holds A, B and C; C has
			// no table entry, so it is deleted from the store.
			foreach (PGGroup objPGGroup in _PGGroup.GetPGGroupArray())
				if (this[objPGGroup.Uri] == null)
					_PGGroup.DelePGGroup(objPGGroup.Uri);
		}

		/// <summary>
		/// Drops the groups the user quit or that were dissolved from the list and _PGGroup.
		/// </summary>
		private void _mthRemoveGroups(HybridDictionary p_objPGGroupArr)
		{
			if (null == p_objPGGroupArr)
				return;
			// Keys are group Uris; each is removed from the table, marking it UnSubscribed, and
			// then from the shared store.
			foreach (string strUri in p_objPGGroupArr.Keys)
			{
				Remove(strUri);
				_PGGroup.DelePGGroup(strUri);
			}
		}

		#endregion
		#endregion
	}
}
