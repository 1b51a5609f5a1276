/*
 * Carries a socket stage and a message to event handlers, with a Tag slot that callers may fill.
 */
using System;

namespace Zenmevio.Client.Net.App
{
    public class AppStageArgs : EventArgs
    {
        public SocketStage SocketStage = SocketStage.Ready;
        public string Message = string.Empty;
        public object Tag = null;

        /// <summary>
        /// 构造一个 AppStageArgs 实例。
        /// </summary>
        /// <param name="p_enmSocketStage">Socket 状态。</param>
        /// <param name="p_strMessage">Socket 发送了错误的信息，该信息输出到日志。</param>
        public AppStageArgs(SocketStage p_enmSocketStage, string p_strMessage)
        {
            this.SocketStage = p_enmSocketStage;
            // A null message becomes empty and any other message is trimmed, so Message starts out
            // non-null.
            this.Message = (p_strMessage == null) ? string.Empty : p_strMessage.Trim();
        }
    }
}
