using System;
using Zenmevio.Client.Net.Mcp;

namespace Zenmevio.Client.Net.App
{
    /// <summary>
    /// MCP网络事件委托
    /// </summary>
    /// <param name="sender">触发事件的对象</param>
    /// <param name="e">事件参数</param>
    public delegate void McpNetEventHandler(object sender, McpNetEventArgs e);

    /// <summary>
    /// 基于MCP协议的网络事件参数类
    /// </summary>
    public class McpNetEventArgs : EventArgs
    {
        /// <summary>
        /// MCP事务状态
        /// </summary>
        public int status = 200;
        /// <summary>
        /// MCP事务ID
        /// </summary>
        public long CallID = -1;
        /// <summary>
        /// MCP事件类型
        /// </summary>
        public Event eventType = 0;
        /// <summary>
        /// 是否是应答消息
        /// </summary>
        public bool IsResponse = false;
        /// <summary>
        /// MCP消息RequestLine
        /// </summary>
        public McpRequest request = null;
        /// <summary>
        /// MCP消息StatusLine
        /// </summary>
        public McpResponse response = null;
        /// <summary>
        /// 用户值
        /// </summary>
        public object tag = null;

        /// <summary>
        /// 用于生成
        /// </summary>
        /// <param name="p_objMcpMessage">MCP消息，不能是null</param>
        public McpNetEventArgs(McpMessage p_objMcpMessage)
        {
            // A null message is rejected up front, so every field below is copied from a real
            // message and the defaults (status 200, CallID -1) only survive for requests.
            if (p_objMcpMessage == null) throw new Exception("null p_objMcpMessage is not allowed");

            CallID = p_objMcpMessage.CallID;        // Transaction-ID
            eventType = p_objMcpMessage.Event;
            IsResponse = p_objMcpMessage.IsResponse;

            // The cast follows IsResponse: a response fills response and status and returns early,
            // leaving request null; otherwise request is set and response stays null.
            if (p_objMcpMessage.IsResponse)
            {
                response = (McpResponse)p_objMcpMessage;
                // Status is copied only for responses; requests keep the default 200.
                status = ((McpResponse)p_objMcpMessage).StatusCode;
                return;
            }
            request = (McpRequest)p_objMcpMessage;
        }
    }
}
