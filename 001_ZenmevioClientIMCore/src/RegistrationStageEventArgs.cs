/*
 * Describes one registration stage transition: the stage left, the stage entered, the manager
 * event behind it and an event code. The constructor assigns all four, and the code goes through
 * the EventCode setter, so it is normalized there.
 */
using System;

namespace Zenmevio.Client.IMCore
{
    public class RegistrationStageEventArgs : EventArgs
    {

        private String _strEventCode = string.Empty;
        /// <summary>
        /// 客户端返回错误码
        /// </summary>
        public String EventCode
        {
            // Null becomes an empty string and surrounding whitespace is removed, so " x " reads
            // back as "x" and a null input reads back as empty.
            set { _strEventCode = (value == null) ? String.Empty : value.Trim(); }
            get { return _strEventCode; }
        }
        /// <summary>
        /// 前一阶段
        /// </summary>
        public RegistrationStage PreviousStage = RegistrationStage.Initialized;
        /// <summary>
        /// 下一阶段
        /// </summary>
        public RegistrationStage NextStage = RegistrationStage.Initialized;
        /// <summary>
        ///  用户注册辅助类接收来自于服务器的消息类型
        /// </summary>
        public RegistrationManagerEvent RegEvent = RegistrationManagerEvent.Unknown;
        public RegistrationStageEventArgs(RegistrationStage p_enmPreviousStage,
            RegistrationStage p_enmNextStage,
            RegistrationManagerEvent p_enmRegEvent, String p_strEventCode)
        {
            this.RegEvent = p_enmRegEvent;
            this.PreviousStage = p_enmPreviousStage;
            this.NextStage = p_enmNextStage;
            this.EventCode = p_strEventCode;
        }
    }
}
