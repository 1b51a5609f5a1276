using Zenmevio.Client.Net.Mcp;


namespace Zenmevio.Client.Net.App.VoiceClipBuilder
{
    /// <summary>
    /// 语音信封BUILDER的基类
    /// </summary>
    public abstract class VoiceClipBuilderBase
    {
        /// <summary>
        /// 保存语音XML的 BODY
        /// MCP BODY for Voice
        /// </summary>
        protected McpBody objReturnValue;

        /// <summary>
        /// 构造器
        /// </summary>
        public VoiceClipBuilderBase()
        {            
            // Each builder owns its own body.
            objReturnValue = new McpBody();
        }                
    }
}
