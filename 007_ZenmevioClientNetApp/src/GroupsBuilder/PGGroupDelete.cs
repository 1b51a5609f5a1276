/*
 * Parses a group-deletion notification into a dictionary holding the deleted group, keyed by its
 * uri. The class sends no request of its own.
 */
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	//deleteGroupNTF
	public class PGGroupDelete : GroupBuilderBase
	{
		
		public PGGroupDelete()
		{
		}
		
		public override McpBody ToGetRequestMcpBody()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}
	
		//解析服务器返回的deleteGroupNTF+ group
		public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return null;

			p_objMcpBody.RefreshReader();
			HybridDictionary		tmpDictionaryList	= new HybridDictionary();

			while (p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
					&& p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_GROUP)
				{
					PGGroup tmpPGGroup = new PGGroup(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_URI] as string);
					tmpDictionaryList.Add(tmpPGGroup.Uri, tmpPGGroup);
					// Stops at the first GROUP element, so the dictionary holds at most one entry.
					// It is empty when no such element is found.
					break;
				}
			}

			return tmpDictionaryList;	
		}
	}
}
