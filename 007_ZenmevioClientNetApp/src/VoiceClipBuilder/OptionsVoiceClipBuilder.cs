/*
 * Builds the voice-clip options body, used both for the outgoing request and for the reply this
 * side sends, and parses the peer's options from a reply. Both builder methods write the same
 * shape into the base class's body: a voice-clip element around a response-content element. Its
 * modes are fixed to block, and its maximum size and encoding types come from the system
 * configuration parameters. ParseResponse rewinds a body and copies those three attributes, as
 * strings, from the response-content element.
 */
using System;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.VoiceClipBuilder
{
    /// <summary>
    /// 关于语音属性的解析器，此构造器针对选项(Options)项目
    /// </summary>
    public class OptionsVoiceClipBuilder : VoiceClipBuilderBase
    {
        /// <summary>
        /// 语音的文件类型
        /// </summary>
        private String _sType;
        /// <summary>
        /// 语音文件的大小
        /// </summary>
        private String _sSize;
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="sType">语音的文件类型</param>
        /// <param name="sSize">语音文件的大小</param>
        public OptionsVoiceClipBuilder(String sType, String sSize)
        {
            _sType = sType;
            _sSize = sSize;
        }

        /// <summary>
        /// 请求(Request)
        /// 获取选项(Options)的请求
        /// </summary>
        /// <returns>MCP BODY</returns> 
        public McpBody ToGetRequestMcpBody()
        {
            // Each call writes into the body object made by the base constructor. Calling this and
            // ToGetResponseMcpBody_UAS on one instance therefore writes both into the same body
            // object.
            objReturnValue.AddElement(Element.O_Voice_Clip);
            objReturnValue.AddElement(Element._responsecontent);
            objReturnValue.AddAttribute(Attribute.O_MODES, "block");
            // The maximum size and the encodings are read from ToolsUtility._systemConfig at call
            // time, so the written values follow the configuration current at that moment.
            objReturnValue.AddAttribute(Attribute.O_MAX_SIZE, ToolsUtility._systemConfig.Parameters.max_voice_clip_size);
            objReturnValue.AddAttribute(Attribute.O_Types, ToolsUtility._systemConfig.Parameters.voice_clip_encoding);
            objReturnValue.AddElementEnd(Element._responsecontent);
            objReturnValue.AddElementEnd(Element.O_Voice_Clip);
            objReturnValue.Flush();
            return objReturnValue;
        }

        /// <summary>
        /// 应对的响应(Response)
        /// </summary>
        /// <returns></returns>
        public McpBody ToGetResponseMcpBody_UAS()
        {
            // Writes the same elements and values as ToGetRequestMcpBody, so a peer sees the same
            // advertised options either way.
            objReturnValue.AddElement(Element.O_Voice_Clip);
            objReturnValue.AddElement(Element._responsecontent);
            objReturnValue.AddAttribute(Attribute.O_MODES, "block");
            objReturnValue.AddAttribute(Attribute.O_MAX_SIZE, ToolsUtility._systemConfig.Parameters.max_voice_clip_size);
            objReturnValue.AddAttribute(Attribute.O_Types, ToolsUtility._systemConfig.Parameters.voice_clip_encoding);
            objReturnValue.AddElementEnd(Element._responsecontent);
            objReturnValue.AddElementEnd(Element.O_Voice_Clip);
            objReturnValue.Flush();
            return objReturnValue;
        }

        /// <summary>
        /// 解析服务器返回的响应(Response)
        /// </summary>
        /// <param name="p_oMcpBody">MCP BODY</param>
        /// <returns></returns>
        public static VoiceClipOption ParseResponse(McpBody p_oMcpBody)
        {
            if (p_oMcpBody == null) return null;
            // Rewound before reading, so an already read body parses from the top.
            p_oMcpBody.RefreshReader();
            VoiceClipOption m_objVoiceClipOption=new VoiceClipOption();
            while (p_oMcpBody.Read())
            {
                if (p_oMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                {
                    switch (p_oMcpBody.CurrentFragment.Element)
                    {
                        // Only the response-content element is read; the enclosing voice-clip
                        // element is passed over. Missing attributes give null strings.
                        case Element._responsecontent:
                            m_objVoiceClipOption.Types = p_oMcpBody.CurrentFragment.Attributes[Attribute.O_Types] as string;
                            m_objVoiceClipOption.MaxSize = p_oMcpBody.CurrentFragment.Attributes[Attribute.O_MAX_SIZE] as string;
                            m_objVoiceClipOption.Modes = p_oMcpBody.CurrentFragment.Attributes[Attribute.O_MODES] as string;
                            break;
                    }
                }
            }
            // A body without a response-content element still returns a VoiceClipOption, with its
            // fields unset.
            return m_objVoiceClipOption;
        }
    }
}
