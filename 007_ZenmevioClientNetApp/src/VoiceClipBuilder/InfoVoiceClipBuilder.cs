/*
 * Builds the voice-clip info request from file name, size, URL and transmit type, and parses those
 * fields back out of a body. The request is a voiceclip element marked as a request, holding an
 * empty head block and a share-content element that carries the file attributes. ParseRequest
 * rewinds the body and reads name, size and URL from that share-content element. Both methods are
 * static and make or take their own body, so the instance constructor plays no part in them.
 */
using System;
using System.Xml;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;
using Zenmevio.Client.Mobile.Utility;


namespace Zenmevio.Client.Net.App.VoiceClipBuilder
{
    /// <summary>
    /// 关于语音的属性的解析器，此构造器针对调(Info)用项目
    /// </summary>
    public class InfoVoiceClipBuilder : VoiceClipBuilderBase
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public InfoVoiceClipBuilder()
        {
        }        
        
        /// <summary>
        /// 请求(Request)
        /// 发送语音信息(Info)的请求
        /// </summary>
        /// <returns>MCP BODY</returns> 
        public static McpBody ToGetRequestMcpBody(TransmitType type,String fileName,String size,String url)
        {
            // This static method makes its own fresh body, so it does not depend on a builder
            // having been constructed.
            McpBody objReturnValue = new McpBody ();
            // The _role attribute appears on three elements with different values: voice-clip
            // here, block on the head, and the transmit type's name on the content.
            objReturnValue.AddElement(Element._voiceclip);
            objReturnValue.AddAttribute(Attribute._role, "voice-clip");
            objReturnValue.AddAttribute(Attribute.STATUS, "request");
            //头
            objReturnValue.AddElement(Element._head);
            objReturnValue.AddAttribute(Attribute._role, "block");
            objReturnValue.AddElementEnd(Element._head);
            //内容
            objReturnValue.AddElement(Element.IN_SHARE_CONTENT);

            objReturnValue.AddAttribute(Attribute.IN_NAME, fileName);
            objReturnValue.AddAttribute(Attribute.IN_SIZE, size);
            // type.ToString() writes the enum member's name, or its number if the value matches no
            // member.
            objReturnValue.AddAttribute(Attribute._role, type.ToString());
            objReturnValue.AddAttribute(Attribute.IN_URL, url);
            // The description is a fixed value, not derived from any argument.
            objReturnValue.AddAttribute(Attribute._desc, "123");

            objReturnValue.AddElementEnd(Element.IN_SHARE_CONTENT);
            objReturnValue.AddElementEnd(Element._voiceclip);
            objReturnValue.Flush();
            return objReturnValue;
        }

        /// <summary>
        /// 解析服务器返回的响应(Response)
        /// </summary>
        /// <param name="p_objMcpBody">McpBody结构体</param>
        /// <returns></returns>
        public static VoiceClip ParseRequest(McpBody p_objMcpBody)
        {
            if (p_objMcpBody == null) return null;
            VoiceClip objVoiceClip = new VoiceClip();
            // Rewinds the reader so a body that was already read can be parsed again.
            p_objMcpBody.RefreshReader();
            while (p_objMcpBody.Read())
            {
                if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)
                {
                    switch (p_objMcpBody.CurrentFragment.Element)
                    {
                        case Element._voiceclip:
                            break;
                        case Element.IN_SHARE_CONTENT:
                            // Only name, size and URL are taken; the role and description written
                            // by the request builder are not read back. A missing attribute gives
                            // null.
                            objVoiceClip.sName = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_NAME] as string;
                            objVoiceClip.sSize = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_SIZE] as string;
                            objVoiceClip.sUrl = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_URL] as string;
                            break;
                    }
                }
            }
            // Without a share-content element, the fields stay unset in the returned VoiceClip.
            return objVoiceClip;
        }
    }
}
