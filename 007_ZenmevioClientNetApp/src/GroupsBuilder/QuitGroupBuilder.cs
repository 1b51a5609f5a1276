/*
 * Builds the request body for leaving a group and reads the group entries out of quit replies and
 * quit notifications. ToGetRequestMcpBody writes an args element that wraps one group element,
 * gives that element the address passed to the constructor as its URI attribute, and flushes the
 * inherited body. The two static parsers walk an McpBody element by element and collect PGGroup
 * objects into a HybridDictionary keyed by each group's Uri. Both return null when handed no body.
 */
namespace Zenmevio.Client.Net.App.GroupsBuilder
{
    using System;
    using System.Collections.Specialized;
    using Zenmevio.Client.Mobile.Utility;
    using Zenmevio.Client.Net.Mcp;
    using am = Zenmevio.Client.Net.Mcp.Attribute;
    using el = Zenmevio.Client.Net.Mcp.Element;

    //<?xml version="1.0" encoding="UTF-16" ?>
    //<Response requestFor="PC_JOIN_OR_QUIT_GROUP">
    //  <Quit>
    //    <Group pguri="pguri" />
    //  </Quit>
    //</Response>
    
    public class QuitGroupBuilder : GroupBuilderBase
    {
        /// <summary>
        /// The group address written as the URI attribute of the request. Only the constructor sets
        /// it.
        /// </summary>
        private string _sUrl;

        public QuitGroupBuilder(string sUrl)
        {
            _sUrl = sUrl;
        }

        /// <summary>
        /// To the get request MCP body.
        /// </summary>
        /// <returns></returns>
        public override McpBody ToGetRequestMcpBody()
        {
            objReturnValue.AddElement(el.S_PGQuitGroup_ARGS);
            objReturnValue.AddElement(el.S_PGQuitGroup_GROUP);
            // The attribute call sits between opening and closing the group element, which matches
            // the nesting in the sample reply above, and the args element is closed last so the
            // nesting stays balanced.
            objReturnValue.AddAttribute(am.S_PGQuitGroup_URI, _sUrl);
            objReturnValue.AddElementEnd(el.S_PGQuitGroup_GROUP);
            objReturnValue.AddElementEnd(el.S_PGQuitGroup_ARGS);

            objReturnValue.Flush();

            return objReturnValue;
        }

        /// <summary>
        /// parse the sever response.
        /// </summary>
        /// <param name="p_objMcpBody"></param>
        /// <returns></returns>
        public static HybridDictionary ParseResponse(McpBody p_objMcpBody)
        {
            if (p_objMcpBody == null)
            {
                return null;
            }

            p_objMcpBody.RefreshReader();
            HybridDictionary objReturnValue = new HybridDictionary();

            while(p_objMcpBody.Read())
            {
                if(p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if(p_objMcpBody.CurrentFragment.Element == el.S_PGQuitGroup_GROUP)
                    {
                        string strGroupUrl = p_objMcpBody.CurrentFragment.Attributes[am.S_PGQuitGroup_URI] as string;
                        
                        PGGroup objPGGroup = new PGGroup(strGroupUrl);
                        
                        // Every group element adds one entry. Two groups with the same Uri make
                        // HybridDictionary.Add throw ArgumentException, and a null key makes it
                        // throw ArgumentNullException.
                        objReturnValue.Add(objPGGroup.Uri, objPGGroup);
                    }
                }
            }

            return objReturnValue;
        }

        /// <summary>
        /// Parses the request.
        /// </summary>
        /// <param name="p_objMcpBody">The p_obj MCP body.</param>
        /// <returns></returns>
        public static HybridDictionary ParseNTFRequest(McpBody p_objMcpBody)
        {
            if (p_objMcpBody == null)
            {
                return null;
            }

            p_objMcpBody.RefreshReader();
            HybridDictionary objReturnValue = new HybridDictionary();

            while (p_objMcpBody.Read())
            {
                if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (p_objMcpBody.CurrentFragment.Element == el.BN_PGGroup_MEMBER)
                    {
                        string strGroupUrl = p_objMcpBody.CurrentFragment.Attributes[am.BN_PGGroup_GROUP_URI] as string;

                        PGGroup objPGGroup = new PGGroup(strGroupUrl);

                        objPGGroup.MemberUri = p_objMcpBody.CurrentFragment.Attributes[am.BN_PGGroup_EXIT_MEMBER_URI] as string;

                        objReturnValue.Add(objPGGroup.Uri, objPGGroup);

                        // Only the first member element is read because the break ends the loop.
                        // The result therefore holds at most one group, and that group carries the
                        // exiting member's URI in MemberUri.
                        break;
                    }
                }
            }

            return objReturnValue;
        }
    }
}
