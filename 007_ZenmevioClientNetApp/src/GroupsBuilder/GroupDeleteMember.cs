using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	//deleteMemberNTF
	public class GroupDeleteMember : GroupBuilderBase
	{
		public GroupDeleteMember()
		{
		}
		
		public override McpBody ToGetRequestMcpBody()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}
		
		/// <summary>
		/// Stops at the first matching element, so the result holds at most one group. It is keyed
		/// by the group's uri and carries the removed member's uri.
		/// </summary>
		public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;

			p_objMcpBody.RefreshReader();
			HybridDictionary		tmpDictionaryList	= new HybridDictionary();

			while (p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
					&& p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_MEMBER)
				{
					PGGroup tmpPGGroup = new PGGroup(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_GROUP_URI] as string);
					tmpPGGroup.MemberUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_URI] as string;
					tmpDictionaryList.Add(tmpPGGroup.Uri, tmpPGGroup);
					break;
				}
			}

			return tmpDictionaryList;	
		}
	}
}
