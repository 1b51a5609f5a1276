/*
 * Builds the request body that cancels a voice clip by URL, and reads a URL back out of a body.
 * The request method writes a voiceclip element wrapping a cancel element with the URL attribute
 * into the body the base class created. ParesRequest walks a body's elements and picks out that
 * URL.
 */
using System;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Zenmevio.Client.Mobile.Utility;


namespace Zenmevio.Client.Net.App.VoiceClipBuilder
{
    /// <summary>
    ///此构造器针对取消语音文件Cancle
    /// </summary>
    public class CancelVoiceClipBuilder:VoiceClipBuilderBase
    {
        private String _sUrl ;
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="sUrl">取消文件的URL</param>
        public CancelVoiceClipBuilder(String sUrl)
        {
            _sUrl = sUrl;
        }

        /// <summary>
        /// 请求(Request)
        /// 取消语音文件的请求
        /// </summary>
        /// <returns>MCP BODY</returns> 
        public McpBody ToGetRequestMcpBody()
        {
            // Writes into the body from the base constructor.
            objReturnValue.AddElement(Element._voiceclip);
            objReturnValue.AddElement(Element._voiceclipcancle);
            // The URL given to the constructor is written unchanged.
            objReturnValue.AddAttribute(Attribute.IN_URL, _sUrl);
            objReturnValue.AddElementEnd(Element._voiceclipcancle);
            objReturnValue.AddElementEnd(Element._voiceclip);
            objReturnValue.Flush();
            return objReturnValue;
        }

        /// <summary>
        /// 解析服务器返回的响应
        /// </summary>
        /// <param name="p_objMcpBody">MCP BODY</param>
        /// <returns></returns>
        public static VoiceClip ParesRequest(McpBody p_objMcpBody)
        {
            if (p_objMcpBody == null) return null;
            VoiceClip m_objVoiceClip = new VoiceClip();
            // The reader is rewound first, so parsing starts at the top even if the body was read
            // before.
            p_objMcpBody.RefreshReader();
            while (p_objMcpBody.Read())
            {
                if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                {
                    switch (p_objMcpBody.CurrentFragment.Element)
                    {
                        case Element._voiceclip:
                            break;
                        case Element._voiceclipcancle:
                            // as string yields null when the attribute is absent. If several
                            // cancel elements appear, the URL of the last one is kept.
                            m_objVoiceClip.sUrl = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_URL] as string;
                            break;
                    }
                }
            }
            // A body with no cancel element still gives a VoiceClip, with sUrl left unset.
            return m_objVoiceClip;
        }

    }
}
