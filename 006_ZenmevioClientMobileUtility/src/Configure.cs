/*
 * Holds user settings as public fields with no logic. Every bool starts false, Extend_Status
 * starts as an empty string, and the list mode starts as GroupType.Contacts. _StatuType has no
 * initializer, so it holds 0, which is StatusType.OffLine.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class Configure
    {
        //声音提示是否开启
        public bool MsgSound = false;

        //消息管理器是否开启
        public bool IsSaveMsg = false;

        //离线消息是否接收
        public bool IsOfflineRecvMsg = false;

        //好友以外的人发消息是否免打扰
        public bool IsHookNotFtMsg = false;

        //窗口抖动是否开启
        public bool MsgShake = false;

        //会话窗口抬头是否为单个昵称
        public bool SingleNick = false;

        //发送消息是否加时间
        public bool SendTime = false;

        //是否有上线提示
        public bool OnlinePrompt = false;

        //扩展状态
        public string Extend_Status = "";

        //列表模式设置
        public GroupType _groupType = GroupType.Contacts;

        //状态栏类型
        public StatusType _StatuType;

        public bool IsDisplayDoubleMode = false;

        public bool IsShowImpresa = false;

        /// <summary>
        /// Starts null until assigned.
        /// </summary>
        public string DestinationGuid;

        public bool IsRejectSmsAfterOffline = false;
    }
}
