/*
 * Builds a presence subscription request for a set of groups, and parses the subscription response
 * and the group notification into dictionaries of PGGroup keyed by uri. The request nests one
 * GROUP element per dictionary entry inside sync and syncReq. A notifyType block follows, asking
 * for all presence and for authorize-result and delete-group updates. The notification parser
 * copies each group's name, texts, counts and codes onto a fresh PGGroup. It turns numeric codes
 * into enums through three private lookup methods that map unlisted codes to a default.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	public class GroupPresenceBuilder : GroupBuilderBase
	{
		/// <summary>
		/// Must be non-null and hold only PGGroup values, because the request loop reads Uri from
		/// each value without a null check.
		/// </summary>
		private HybridDictionary		_pgGroupArr;

		public GroupPresenceBuilder(HybridDictionary pgGroupArr)
		{
			_pgGroupArr = pgGroupArr;
		}
		

		public override McpBody ToGetRequestMcpBody()
		{
			return GetGroupPresenceMcpBody();
		}

		private McpBody GetGroupPresenceMcpBody()
		{
			//subscriptionReq
			objReturnValue.AddElement(Element.SUB_PGPresence_SUBSCRIPTION);
			objReturnValue.AddElement(Element.sync);
			objReturnValue.AddElement(Element.syncReq);
			foreach(DictionaryEntry element in _pgGroupArr)
			{
				PGGroup tmpPGGroup = element.Value as PGGroup;
				objReturnValue.AddElement(Element.SUB_PGPresence_GROUP);
				objReturnValue.AddAttribute(Attribute.SUB_PGPresence_URI,tmpPGGroup.Uri);
				objReturnValue.AddElementEnd(Element.SUB_PGPresence_GROUP);
			}
			// notifyType is written after every GROUP element and still inside syncReq, so it must
			// come after the loop and before syncReq closes.
			objReturnValue.AddElement(Element.notifyType);
			objReturnValue.AddElement(Element.SUB_PGPresence_PRESENCE);
			objReturnValue.AddAttribute(Attribute.partyType,"all");
			objReturnValue.AddElementEnd(Element.SUB_PGPresence_PRESENCE);
			objReturnValue.AddElement(Element.update);
			// Both update kinds travel in one attribute, separated by a semicolon.
			objReturnValue.AddAttribute(Attribute.partyType,"authorize-result;delete-group");
			objReturnValue.AddElementEnd(Element.update);
			objReturnValue.AddElementEnd(Element.notifyType);
			objReturnValue.AddElementEnd(Element.syncReq);
			objReturnValue.AddElementEnd(Element.sync);
			objReturnValue.AddElementEnd(Element.SUB_PGPresence_SUBSCRIPTION);
			objReturnValue.Flush();
			return objReturnValue;
		}

		//解析getGroupPresenceRes响应方法体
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
					// The GROUPS wrapper is passed over. Only its GROUP children produce entries,
					// each holding just the uri.
					if(p_objMcpBody.CurrentFragment.Element == Element.SUB_PGPresence_GROUPS)
					{
						continue;
					}
					if(p_objMcpBody.CurrentFragment.Element == Element.SUB_PGPresence_GROUP)
					{
						string uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.SUB_PGPresence_URI] as string;
						PGGroup tmpPGGroup = new PGGroup(uri);
						// Add throws ArgumentException on a repeated uri.
						tmpDictionaryList.Add(tmpPGGroup.Uri,tmpPGGroup);
					}
				}
			}

			return tmpDictionaryList;	

		}
		
		//<subscriptionNTF>
		//<groupAmount amount = “M”>
		//<group uri=”pg:ddd@xxx” cmd=”modify”  version =”3”  subscriptionStatus=”3”>
		//<name>群名</name>
		//<category>groupcategory_work</category>
		//<bulletin>本群即将诞件学校放假</bulletin>
		//<introduction>。。。。</introduction>
		//<searchable>1</searchable>
		//<validateType>1</validateType>
		//<memberAmount amount = “W” />  group用户总数
		//<onlineMemberAmount amount = “W” />
		//thumbinfo
		//</group>
		//<!-- 只有在订阅和同步时才会用到此状态 0：初始创建群，1申请组‘2审批中，3接受申请，4退订，5拒绝申请-->
		//Attribute subscriptionStatus
		//</groupAmount>  
		//<notifyType type = “all”>//all所有， SendApplication发送申请，承认申请,Approveresult小组验证结果返回
		//<inviteGroup />		//邀请入群
		//<partyPresence />		//群在线状态
		//<update element = “authorize-result;name;category;bulletin;introduction;serchable;validate-type” /> 节点群列表以及信息变更	
		//</notifyType>  
		//</subscriptionNTF>

		public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
		{
			// A null body gives null. Otherwise the result is a dictionary, empty when no GROUP
			// element is present.
			if(null != p_objMcpBody)
			{
				p_objMcpBody.RefreshReader();
				HybridDictionary	tmpDictionaryList		= new HybridDictionary();
				PGGroup				tmpPGGroup				= null;
				while (p_objMcpBody.Read())
				{
					if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
						&& p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_GROUP)
					{
						string uri		= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_URI] as string;
						tmpPGGroup		= new PGGroup(uri);
						string version	= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_GROUP_ATTRIBUTES_VERSION] as string;
						
						// A missing or empty version leaves the PGGroup's own value. A non-numeric
						// one makes int.Parse throw FormatException.
						if(version != null && version.Length > 0   )	
							tmpPGGroup.Version = int.Parse(version);

						tmpPGGroup.Name		 = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_NAME] as string;
						tmpPGGroup.Category	 = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_CATEGORY] as string;
						tmpPGGroup.Bulletin	 = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_BULLETIN] as string;
						tmpPGGroup.Introduction	 = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_INTRODUCE] as string;
						tmpPGGroup.ThumbCRC= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_PORTRAIT_CRC] as string;

						string tmpSearchable = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_ENABLE_SEARCHED] as string;
						tmpPGGroup.Searchable = GetPGGroupSearchable(tmpSearchable);

						string tmpValidate	 =  p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_VALID_TYPE] as string;
						tmpPGGroup.ValidateType = GetPGGroupValidateType(tmpValidate);

						string memberCount = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_MEMBER_COUNT] as string;
						// Only the empty string skips the count. A missing attribute gives null,
						// which Convert.ToInt32 turns into 0, and a non-numeric value throws
						// FormatException.
						if(memberCount != "")
							tmpPGGroup.CurrentMemberCount = System.Convert.ToInt32(memberCount);

						string onMemberCount = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_OnLine_MEMBER_COUNT] as string;
						// Same rule as the member count: "" keeps the existing value, and a
						// missing attribute sets 0.
						if(onMemberCount != "")
							tmpPGGroup.MemberOnlineCount = System.Convert.ToInt32(onMemberCount);


						string subscriptionStatus = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_IDENTITY] as string;
						tmpPGGroup.SubscriptionStatus = GetPGGroupSubscriptionStatus(subscriptionStatus);

						// Indexer assignment, so a repeated uri keeps the data of the last GROUP
						// read.
						tmpDictionaryList[tmpPGGroup.Uri] = tmpPGGroup;
					}
				}				
				return tmpDictionaryList;
			}

			return null;
		}
		//本功能是将字符串转换成enum类型，并且返回一个枚举对象
		private static PGGroupSubscriptionStatus GetPGGroupSubscriptionStatus(string sType)
		{
			// Example: "5" gives JoinGroupReject. Null and unlisted codes fall to the default
			// branch and give Failed.
			switch(sType)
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

		//本功能是将字符串转换成enum类型，并且返回一个枚举对象
		private static PGGroupValidateType GetPGGroupValidateType(string sType)
		{
			// Example: "3" gives AutoValidate. Null or unlisted codes give None, the same as "0".
			switch(sType)
			{
				case "0":
					return PGGroupValidateType.None;
				case "1":
					return PGGroupValidateType.JoinGroup;
				case "2":
					return PGGroupValidateType.OwnerMemberValidate;
				case "3":
					return PGGroupValidateType.AutoValidate;
				default:
					return PGGroupValidateType.None;

			}
		}

		//本功能是将字符串转换成enum类型，并且返回一个枚举对象
		private static PGGroupSearchable GetPGGroupSearchable(string sSearchType)
		{
			// Example: "2" gives DeleteHistoryRecord. Null or any unlisted value gives No, the
			// same as "0".
			switch(sSearchType)
			{
				case "0":
					return PGGroupSearchable.No;
				case "1":
					return PGGroupSearchable.Yes;
				case "2":
					return PGGroupSearchable.DeleteHistoryRecord;
				default:
					return PGGroupSearchable.No;

			}

		}
	}
}
