/*
 * Identifies which kind of group event a server body carries by reading the type attribute of its
 * first event element and mapping it to a PGGroupAction. The class builds no request of its own.
 */
using System.CodeDom.Compiler;
using System.Xml;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.GroupsBuilder
{
	//群业务对象类（群验证），该类主要用于接收各种群的server->client信息，用于显示用户
	#region 群验证
	//PGGroupBuilder
	//主要用于解析存储器回来了的群验证类的返回字符串
	//1.server->client invitation
	//2.server->client apply
	#endregion
	public class PGGroupBuilder : GroupBuilderBase
	{
		public override McpBody ToGetRequestMcpBody()
		{
			// Returns null rather than a body, so only the static parser of this builder produces
			// output.
			return null;
		}
		
		//解析用户返回的请求，返回该请求的类型
		public static PGGroupAction ParseRequest(McpBody p_objMcpBody)
		{
			if(null == p_objMcpBody)
				return PGGroupAction.Failed;
			
			p_objMcpBody.RefreshReader();
			string				tmpRequestType			= string.Empty;
			while (p_objMcpBody.Read())
			{
				if(p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element
					&& p_objMcpBody.CurrentFragment.Element == Element.BN_PGGroup_EVENT)
				{
					tmpRequestType = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_PGGroup_TYPE] as string;
					// Only the first event element counts; the loop ends before any later one is
					// read.
					break;
				}
			}

			// A body without an event element, or with an empty or missing type, gives Failed.
			if(!string.IsNullOrEmpty(tmpRequestType))
				return ChangeStringToGroupAction(tmpRequestType);
			else
				return PGGroupAction.Failed;
		}

		//本功能是将字符串转换成enum类型，并且返回一个枚举对象
		private static PGGroupAction ChangeStringToGroupAction(string sPGGroupTypeString)
		{
			// Matching ignores case: "GroupDeleted" and "groupdeleted" both give PGGroupDelete.
			// Unknown names give Failed.
			switch(sPGGroupTypeString.ToLower())
			{
				case "presencechanged":
					return PGGroupAction.PGGroupPresence;
				case "deletemember":
					return PGGroupAction.PGGroupMemberRemove;
				case "groupdeleted":
					return PGGroupAction.PGGroupDelete;
				case "approveresult":
					return PGGroupAction.PGGroupApprove;
				case "exitgroup":
					return PGGroupAction.PGGroupExit;
				case "joingroup":
					return PGGroupAction.PGGroupJoinInGroup;
				default:
					return PGGroupAction.Failed;
					
			}
		}
		
	}
}
