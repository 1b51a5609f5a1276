/*
 * Parses a join-group notification into PGGroup objects keyed by group uri. Each one carries the
 * member uri read from the same element. The class builds no request of its own.
 */
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	public class PGJoinGroupBuilder : GroupBuilderBase
	{
		public PGJoinGroupBuilder()
		{
		}
		
		public override McpBody ToGetRequestMcpBody()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}
		
		//解析服务器返回的joinGroupNTF
		public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;
			
			p_objMcpBody.RefreshReader();
			HybridDictionary	tmpDictionaryList		= new HybridDictionary();

			// Unlike PGGroupDelete it reads every GROUP element, and Add throws ArgumentException
			// if two share a group uri. A body without GROUP elements gives an empty dictionary.
			while (p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
					&& p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_GROUP)
				{
					string groupUri		= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_URI] as string;
					string memberUri	= p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_MEMBER_URI] as string;
					PGGroup tmpPGGroup	= new PGGroup(groupUri);
					tmpPGGroup.MemberUri= memberUri;
					tmpDictionaryList.Add(tmpPGGroup.Uri, tmpPGGroup);
				}
			}
			
			return tmpDictionaryList;	
		}
	}
}
