namespace Zenmevio.Client.Mobile.Utility.History
{
    /// <summary>
    /// 历史信息类型
    /// </summary>
    public enum HistoryMessageType
    {
        //消息
        Message=0,
        //短信
        Sms=1,
        //文件传输
        FileTransport=2,
        //可视通讯
        IVR=3,
        //系统
        Sysmtem=4
    }

    /// <summary>
    /// 发送消息方式
    /// </summary>
    public enum SendMsgMethodType
    {
        /// <summary>
        /// Channel used to send a message.
        /// </summary>
        fetion=0,
        addressList=1,
        other=2
    }
}
