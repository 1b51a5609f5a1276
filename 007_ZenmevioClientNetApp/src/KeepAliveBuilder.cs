/*
 * Builds a keep-alive request: a keep-alive element wrapping a ping element whose text is
 * "keep-alive".
 */
namespace Zenmevio.Client.Net.App
{
    using System;
    using Zenmevio.Client.Net.Mcp;
    using am = Zenmevio.Client.Net.Mcp.Attribute;
    using el = Zenmevio.Client.Net.Mcp.Element;

    public class KeepAliveBuilder
    {
        public KeepAliveBuilder()
        {
        }

        public static McpBody ToGetRequestMcpBody()
        {
            // The group builders fill an inherited body, but this static method creates a fresh
            // McpBody on each call, so no instance is needed.
            McpBody objReturnValue = new McpBody();

            objReturnValue.AddElement(el.KEEPALIVE);
            objReturnValue.AddElement(el.KEEPALIVE_PING);
            objReturnValue.AddText("keep-alive");
            objReturnValue.AddElementEnd(el.KEEPALIVE_PING);
            objReturnValue.AddElementEnd(el.KEEPALIVE);
            objReturnValue.Flush();

            return objReturnValue;
        }
    }
}
