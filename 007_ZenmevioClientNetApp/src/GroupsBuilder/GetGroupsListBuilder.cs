/*
 * Builds outgoing group request bodies and turns incoming group response and notification bodies
 * into HybridDictionary objects of PGGroup keyed by group uri. Each builder writes its request
 * into the McpBody that GroupBuilderBase creates in its constructor. It opens elements, adds
 * attributes after them, closes them innermost first and calls Flush before returning that body.
 * The static parsers walk a body fragment by fragment with Read, react only to element fragments
 * of one kind and pull string attributes from them. Most call RefreshReader before the walk.
 * Status codes arrive as strings and are mapped onto subscription and validation enums, with
 * unlisted codes giving a failure or neutral value.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	//因为协议中涉及到一些群组http发送协议，在群组中协议基本具有成节点结构
	public abstract class GroupBuilderBase
	{
		/// <summary>
		/// Created once per builder instance. Every ToGetRequestMcpBody call writes into this same
		/// body and returns it rather than a new one.
		/// </summary>
		protected McpBody			objReturnValue;
		
		public				GroupBuilderBase() {
			objReturnValue = new McpBody();
		}
		
		/// <summary>
		/// Implementations here write their elements into objReturnValue and hand that object back.
		/// </summary>
		public abstract McpBody ToGetRequestMcpBody();
	}
	
	public class ApplyGroupBuilder : GroupBuilderBase
	{

		private string _strUri;

		private string _strDescription;
		
		private string _strNickName;

		/// <summary>
		/// The arguments come in the order uri, nick name, description, which differs from the
		/// order of the fields above.
		/// </summary>
		public ApplyGroupBuilder(string p_strUri,string p_strNickName, string p_strDescription){
			_strUri	= p_strUri;
			_strDescription = p_strDescription;
			_strNickName = p_strNickName;
		}
		

		/// <summary>
		/// Writes ARGS wrapping GROUP, with the nick name and uri added after GROUP opens. It then
		/// closes GROUP before ARGS and flushes.
		/// </summary>
		public override McpBody ToGetRequestMcpBody()
		{
			objReturnValue.AddElement(Element.S_PGApplyGroup_ARGS);
			objReturnValue.AddElement(Element.S_PGApplyGroup_GROUP);
			objReturnValue.AddAttribute(Attribute.S_PGApplyGroup_NICKNAME,_strNickName);
			objReturnValue.AddAttribute(Attribute.S_PGApplyGroup_URI,_strUri);
			objReturnValue.AddAttribute(Attribute.Type,"");
			if(_strDescription != null)
				objReturnValue.AddAttribute(Attribute.Type,_strDescription);
			objReturnValue.AddElementEnd(Element.S_PGApplyGroup_GROUP);
			objReturnValue.AddElementEnd(Element.S_PGApplyGroup_ARGS);
			
			objReturnValue.Flush();
			return objReturnValue;
		}
		
		/// <summary>
		/// Only the last matching element's group uri, name, result and memberUri survive the loop.
		/// One group is always returned, keyed by its Uri, even when no element matched and the
		/// strings stay empty.
		/// </summary>
		public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;
			
			HybridDictionary	tmpDictionaryList		= new HybridDictionary();
			string				tmpSubscriptionStatus	= string.Empty;
			string				tmpGroupName			= string.Empty;
			string				tmpGroupUri				= string.Empty;
			string				tmpMemberUri			= string.Empty;
			
			// No RefreshReader call precedes this loop, unlike the other parsers in this file, so
			// reading starts from the reader's current position.
			while(p_objMcpBody.Read())
			{
				if((p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
					&& (p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_AUTHORIZE))
				{
					// Each matching element overwrites all four values. An absent attribute makes
					// `as string` yield null, so it also clears a value taken from an earlier
					// element.
					tmpGroupName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_NAME] as string;
					tmpGroupUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_GROUP_URI] as string;
					tmpSubscriptionStatus = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_APPROVE_RESULT] as string;
					tmpMemberUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_MEMBER_URI] as string;
				}
			}
			
			PGGroup tmpPGGroup = new PGGroup(tmpGroupUri);
			tmpPGGroup.Name = tmpGroupName;
			// Only the exact code "1" counts as agreement. Any other value, including null or
			// empty, maps to JoinGroupReject.
			if(tmpSubscriptionStatus == "1")
				tmpPGGroup.SubscriptionStatus = PGGroupSubscriptionStatus.JoinGroupAgree;
			else
				tmpPGGroup.SubscriptionStatus = PGGroupSubscriptionStatus.JoinGroupReject;
			
			tmpPGGroup.MemberUri = tmpMemberUri;
			tmpDictionaryList.Add(tmpPGGroup.Uri,tmpPGGroup);
			return tmpDictionaryList;	
		}

		public static HybridDictionary ParseResponse(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;

			p_objMcpBody.RefreshReader();
			HybridDictionary	tmpDictionaryList		= new HybridDictionary();
			string				tmpResult				= string.Empty;
			string				tmpUri					= string.Empty;

			// STATUS_CODE and GROUP may appear in either order. If several of either occur, the
			// last value read wins.
			while(p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
				{
					if(p_objMcpBody.CurrentFragment.Element == Element.S_PGApplyGroup_STATUS_CODE)
						tmpResult = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_PGApplyGroup_VALUE] as string;
					if(p_objMcpBody.CurrentFragment.Element == Element.S_PGApplyGroup_GROUP)
						tmpUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_PGApplyGroup_URI] as string;
				}
			}

			// With no GROUP element tmpUri stays empty, and the method returns null rather than an
			// empty dictionary.
			if(tmpUri == string.Empty)
				return null;

			PGGroup tmpPGGroup = new PGGroup(tmpUri);
			// Example: code "2" yields a group marked JoinGroupReject with OwnerMemberValidate.
			// Codes other than "1", "2" or "3" give Failed with None.
			if(tmpResult == "1")
			{
				tmpPGGroup.SubscriptionStatus	= PGGroupSubscriptionStatus.UnSubscription;
				tmpPGGroup.ValidateType			= PGGroupValidateType.JoinGroup;
			}
			else if(tmpResult == "2")
			{
				tmpPGGroup.SubscriptionStatus	= PGGroupSubscriptionStatus.JoinGroupReject;
				tmpPGGroup.ValidateType			= PGGroupValidateType.OwnerMemberValidate;
			}
			else if(tmpResult == "3")
			{
				tmpPGGroup.SubscriptionStatus	= PGGroupSubscriptionStatus.UnSubscription;
				tmpPGGroup.ValidateType			= PGGroupValidateType.AutoValidate;
			}
			else
			{
				tmpPGGroup.SubscriptionStatus	= PGGroupSubscriptionStatus.Failed;
				tmpPGGroup.ValidateType			= PGGroupValidateType.None;
			}

			tmpDictionaryList.Add(tmpPGGroup.Uri,tmpPGGroup);
			return tmpDictionaryList;
		}
	}

	public class CancelApplicationBuilder : GroupBuilderBase
	{
		private string _sUrl;

		public CancelApplicationBuilder(string sUrl)
		{
			_sUrl = sUrl;
		}
		
		/// <summary>
		/// Produces ARGS wrapping APPLICATIONS wrapping APPLICATION, with the group uri added after
		/// the innermost element opens. The three elements are closed innermost first.
		/// </summary>
		public override McpBody ToGetRequestMcpBody()
		{
			objReturnValue.AddElement(Element.S_PGCancelApplication_ARGS);
			objReturnValue.AddElement(Element.S_PGCancelApplication_APPLICATIONS);
			objReturnValue.AddElement(Element.S_PGCancelApplication_APPLICATION);
			objReturnValue.AddAttribute(Attribute.S_PGCancelApplication_GROUP_URI,_sUrl);
			objReturnValue.AddElementEnd(Element.S_PGCancelApplication_APPLICATION);
			objReturnValue.AddElementEnd(Element.S_PGCancelApplication_APPLICATIONS);
			objReturnValue.AddElementEnd(Element.S_PGCancelApplication_ARGS);
			//结束标记	
			objReturnValue.Flush();
			return objReturnValue;

		}

		public static HybridDictionary ParseResponse(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;
			p_objMcpBody.RefreshReader();
			HybridDictionary	tmpDictionaryList		= new HybridDictionary();
			while (p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
				{
					// Each APPLICATIONS element yields one group whose uri comes from that
					// element's group-uri attribute. Its ApproveResult is set to SendApplication.
					if(p_objMcpBody.CurrentFragment.Element == Element.S_PGCancelApplication_APPLICATIONS)
					{
						string uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_PGCancelApplication_GROUP_URI] as string;
						PGGroup group = new PGGroup(uri);
						group.ApproveResult = new PGGroupApproveResult();
						group.ApproveResult.ApproveResult = PGGroupValidateType.SendApplication;
					
						// HybridDictionary.Add throws ArgumentException when two elements carry
						// the same uri.
						tmpDictionaryList.Add(group.Uri,group);
					}
				}
			}

			return tmpDictionaryList;	

	}

}

public class GetGroupsListBuilder : GroupBuilderBase
{
	//GroupListVersion只有在getGroupsList时才会被添加请求Body
	private int							_intGroupListVersion;
		
	/// <summary>
	/// When non-null it selects the per-group info request. The version constructor leaves it null,
	/// which selects the version request.
	/// </summary>
	private HybridDictionary				_pgGroupArr;

	//获取群列表方法之一，获取所有的群信息
	public GetGroupsListBuilder(HybridDictionary p_objPGGroupArr)
	{
		_pgGroupArr = p_objPGGroupArr;
	}

	//获取群列表方法之一，获取群版本发生变化的群信息
	public GetGroupsListBuilder(int p_intGroupListVersion)
	{
		// Example: new GetGroupsListBuilder(7) later emits a groupListVersion element whose
		// version attribute is "7".
		_intGroupListVersion = p_intGroupListVersion;

	  
	}


	public override McpBody ToGetRequestMcpBody()
	{
		// Passing null to the dictionary constructor also lands in the else branch. That sends the
		// version request with version 0, the int default.
		if(_pgGroupArr != null)
			return GetGroupListByArrayMcpBody();
		else   //代表的是绝对参数，需要判断不同对象的使用
			return GetGroupListByVersionMcpBody();
	}

	private McpBody GetGroupListByVersionMcpBody()
	{
		//GetGroupsListReq
		objReturnValue.AddElement(Element.S_PGGetGroupList_ARGS);
		objReturnValue.AddElement(Element.groupListVersion);
		objReturnValue.AddAttribute(Attribute.S_PGGetGroupList_VERSION,_intGroupListVersion.ToString());
		objReturnValue.AddElementEnd(Element.groupListVersion);
		objReturnValue.AddElementEnd(Element.S_PGGetGroupList_ARGS);
		//结束标记	
		objReturnValue.Flush();
		return objReturnValue;
	}

	private McpBody GetGroupListByArrayMcpBody()
	{
		//GetGroupsListReq
		objReturnValue.AddElement(Element.S_PGGetGroupInfo_ARGS);
		objReturnValue.AddElement(Element.S_PGGetGroupInfo_GROUPS);
		// The "all" value goes on the GROUPS element once and applies to the whole list, not to
		// each group.
		objReturnValue.AddAttribute(Attribute.S_PGGetGroupInfo_ATTRIBUTES,"all");
		foreach(DictionaryEntry element in _pgGroupArr)
		{
			// Entries whose value is not a PGGroup are skipped without error. Each PGGroup
			// contributes one GROUP element carrying its uri and its Version as text.
			PGGroup tmpPGGroup = element.Value as PGGroup;
			if(tmpPGGroup != null)
			{
				objReturnValue.AddElement(Element.S_PGGetGroupInfo_GROUP);
				objReturnValue.AddAttribute(Attribute.S_PGGetGroupInfo_URI,tmpPGGroup.Uri);
				objReturnValue.AddAttribute(Attribute.S_PGGetGroupInfo_ATTRIBUTES_VERSION,tmpPGGroup.Version.ToString());
				objReturnValue.AddElementEnd(Element.S_PGGetGroupInfo_GROUP);
			}
		}
		objReturnValue.AddElementEnd(Element.S_PGGetGroupInfo_GROUPS);
		objReturnValue.AddElementEnd(Element.S_PGGetGroupInfo_ARGS);
		//结束标记	
		objReturnValue.Flush();
		return objReturnValue;
	}


	//解析getGroupsList响应方法体
	public static HybridDictionary ParseResponse(McpBody p_objMcpBody)
	{
		if(null == p_objMcpBody)
			return null;

		p_objMcpBody.RefreshReader();
		HybridDictionary	tmpDictionaryList		= new HybridDictionary();
		while (p_objMcpBody.Read())
		{
			if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
			{
				// One group per GROUP element, with its status read from the identity attribute
				// through ConvertValueToSubscriptionStatus. Add throws on a repeated uri.
				if(p_objMcpBody.CurrentFragment.Element == Element.S_PGGetGroupList_GROUP)
				{
					string uri		= p_objMcpBody.CurrentFragment.Attributes[Attribute.S_PGGetGroupList_URI] as string;
					PGGroup tmpPGGroup = new PGGroup(uri);
					tmpPGGroup.SubscriptionStatus = ConvertValueToSubscriptionStatus(
						p_objMcpBody.CurrentFragment.Attributes[Attribute.S_PGGetGroupList_IDENTITY] as string);
					tmpDictionaryList.Add(tmpPGGroup.Uri,tmpPGGroup);
				}
			}
		}
		
		return tmpDictionaryList;	

	}
	//解析getGroupInfo响应方法体
	public static HybridDictionary ParseInfoResponse(McpBody p_objMcpBody)
	{
		if(null == p_objMcpBody)
			return null;

		p_objMcpBody.RefreshReader();
		HybridDictionary	tmpDictionaryList		= new HybridDictionary();
		while (p_objMcpBody.Read())
		{
			if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
				&& p_objMcpBody.CurrentFragment.Element == Element.S_PGGetGroupInfo_GROUP)
			{
				// The attributes go to PGGroup.Update as raw strings in that method's parameter
				// order. The twelfth argument is passed as null.
				Hashtable attributes = p_objMcpBody.CurrentFragment.Attributes;
				string uri		= attributes[Attribute.S_PGGetGroupInfo_URI] as string;
				PGGroup tmpPGGroup = new PGGroup(uri);
				tmpPGGroup.Update(uri, attributes[Attribute.S_PGGetGroupInfo_NAME] as string, attributes[Attribute.S_PGGetGroupInfo_CATEGORY] as string,
					attributes[Attribute.S_PGGetGroupInfo_INTRODUCE] as string, attributes[Attribute.S_PGGetGroupInfo_BULLETIN] as string,
					attributes[Attribute.S_PGGetGroupInfo_ATTRIBUTES_VERSION] as string, attributes[Attribute.S_PGGetGroupInfo_DESTROY_TIME] as string,
					attributes[Attribute.S_PGGetGroupInfo_SEARCHABLE] as string, attributes[Attribute.S_PGGetGroupInfo_JOIN_APPROVED_TYPE] as string,
					attributes[Attribute.S_PGGetGroupInfo_CURRENT_MEMBER_COUNT] as string, attributes[Attribute.S_PGGetGroupInfo_LIMIT_MEMBER_COUNT] as string,
					null, attributes[Attribute.S_PGGetGroupInfo_GET_GROUP_PORTRAIT_HDS] as string);
				tmpPGGroup.ThumbCRC = attributes[Attribute.S_PGGetGroupInfo_PORTRAIT_CRC] as string;
				// Indexer assignment, unlike Add in the other parsers, lets a later GROUP with the
				// same uri replace an earlier one instead of throwing.
				tmpDictionaryList[tmpPGGroup.Uri] = tmpPGGroup;
			}
		}

		return tmpDictionaryList;
	}

	public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
	{
		if(null == p_objMcpBody)
			return null;


		p_objMcpBody.RefreshReader();
		HybridDictionary	tmpDictionaryList		= new HybridDictionary();
		while (p_objMcpBody.Read())
		{
			if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
			{
				// Same shape as ParseResponse but using the notification's element and attribute
				// names, and the same identity-to-status mapping.
				if(p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroupList_GROUP)
				{
					string uri		= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroupList_URI] as string;
					PGGroup tmpPGGroup = new PGGroup(uri);
					tmpPGGroup.SubscriptionStatus = ConvertValueToSubscriptionStatus(
						p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroupList_IDENTITY] as string);
					tmpDictionaryList.Add(tmpPGGroup.Uri,tmpPGGroup);
				}
			}
		}
		
		return tmpDictionaryList;	
	}

	/// <summary>
	/// Example: "2" gives SubscriptionApprovaling and "4" gives UnSubscription. Null, empty, "0"
	/// and any unlisted code give Failed, since the early check and the default branch agree.
	/// </summary>
	private static PGGroupSubscriptionStatus ConvertValueToSubscriptionStatus(string identity)
	{
		if(identity == null || identity == "")
			return PGGroupSubscriptionStatus.Failed;

		switch(identity)
		{
			case "0":
				return PGGroupSubscriptionStatus.Failed;
			case "1":
				return PGGroupSubscriptionStatus.Subscription;
			case "2":
				return PGGroupSubscriptionStatus.SubscriptionApprovaling;
			case "3":
				return PGGroupSubscriptionStatus.JoinGroupAgree;
			case "4":
				return PGGroupSubscriptionStatus.UnSubscription;
			case "5":
				return PGGroupSubscriptionStatus.JoinGroupReject;
			default:
				return PGGroupSubscriptionStatus.Failed;

		}
	}
}
}
