/*
 * Wraps one TCP connection at a time for the SIPC client. Connect starts an asynchronous connect
 * and a timeout watcher; the connect callback then starts a chain of asynchronous reads, and each
 * read raises Received and posts the next read until zero bytes arrive or an error occurs. The
 * current socket lives in client, and every callback first checks that its socket is still that
 * one, closing stale sockets instead of acting on them. All stage changes go through
 * _mthSocketStageChanged, which stores the stage under a lock and raises OnSocketStageChanged on a
 * pool thread only when the stage really changes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Mcp;

namespace Zenmevio.Client.Net.App
{
    /// <summary>
    /// 网络状态码
    /// 对应HTTP应答状态码
    /// </summary>
    public enum NetStatus
    {
        /// <summary>
        /// 连接失败。客户端类型
        /// </summary>
        ConnectError = 0,
        /// <summary>
        /// 网络发送数据出错。客户端类型
        /// </summary>
        SendError = 1,
        /// <summary>
        /// 网络接收数据出错。客户端类型
        /// </summary>
        ReceiveError = 2,
        /// <summary>
        /// 网络错误，例如正在接收数据时连接被断开。客户端类型
        /// </summary>
        SocketError = 3,
        /// <summary>
        /// 服务器正常关闭了连接。
        /// </summary>
        SocketClose = 4,
        /// <summary>
        /// 平台异常通知
        /// </summary>
        ServerForceExit = 5,
        /// <summary>
        /// 操作成功完成、正常返回、OK
        /// </summary>
        OK = 200,
        /// <summary>
        /// 服务器内部错误，可能由于软件BUG或过载等造成
        /// </summary>
        ServerInternalError = 500,
        /// <summary>
        /// 服务器维护，暂时不能提供服务
        /// </summary>
        ServiceUnavailable = 503,
        /// <summary>
        /// 服务器响应超时
        /// </summary>
        ServerTimeout = 504,
    }

    /// <summary>
    /// Sipc状态
    /// </summary>
    public enum SocketStage
    {
        /// <summary>
        /// 就绪状态，Sipc的初始状态
        /// </summary>
        Ready = 0,
        /// <summary>
        /// 正在连接，异步连接会经过此状态
        /// </summary>
        Connecting = 1,
        /// <summary>
        /// 已经连接到TCP/IP。注意：此时网络并不一定可靠！
        /// </summary>
        Connected = 2,
        /// <summary>
        /// 发送数据时出错，或网络断开导致连接异常
        /// </summary>
        Error = 3,
    }

    /// <summary>
    /// 网络事件委托
    /// </summary>
    /// <param name="sender">触发事件的对象</param>
    /// <param name="e">事件参数</param>
    public delegate void AppEventHandler(object sender, AppEventArgs e);

    /// <summary>
    /// 客户端状态切换委托
    /// </summary>
    /// <param name="sender">触发事件的Sipc</param>
    /// <param name="e">事件参数</param>
    public delegate void AppStageHandler(SipcClient sender, AppStageArgs e);

    /// <summary>
    /// 基于TCP/IP的SIPC协议客户端类
    /// </summary>
    public class SipcClient
    {
        /// <summary>
        /// TCP/IP连接超时 单位毫秒 20 秒
        /// </summary>
        private int _intSocketConnectTimeout = 20000;


        /// <summary>
        /// 接收消息缓冲区
        /// </summary>
        private byte[] msgBuffer = new byte[1024*4];
        /// <summary>
        /// 状态切换锁
        /// </summary>
        private object _objLocker = new object();

        /// <summary>
        /// 当前TCP/IP状态
        /// </summary>
        private SocketStage _enmSocketStage = SocketStage.Ready;
        /// <summary>
        /// 连接完成信号通知类
        /// </summary>
        private ManualResetEvent _objManualResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// TCP/IP连接类
        /// </summary>
        private Socket client;

        /// <summary>
        /// TCP/IP状态切换事件
        /// </summary>
        public event AppStageHandler OnSocketStageChanged;
        /// <summary>
        /// TCP/IP已连接事件
        /// </summary>
        public event AppEventHandler Connected;
        /// <summary>
        /// TCP/IP连接失败事件
        /// </summary>
        public event AppEventHandler UnConnected;
        /// <summary>
        /// TCP/IP接收到来自远程服务器的数据
        /// </summary>
        public event AppEventHandler Received;

        /// <summary>
        /// 获取当前TCP/IP状态
        /// </summary>
        public SocketStage SocketStage
        {
            get
            {
                // The stage is read under the same lock the setter uses, so callers on callback
                // and pool threads see the last stored stage.
                SocketStage l_enmSocketStage = SocketStage.Ready;
                lock (_objLocker)
                {
                    l_enmSocketStage = _enmSocketStage;
                }
                return l_enmSocketStage;
            }
        }

        /// <summary>
        /// 异步连接TCP/IP
        /// </summary>
        /// <param name="point">远程主机地址</param>
        /// <returns>连接命令发送成功与否；连接请求成功并不表示网络到远程主机已经连通</returns>
        public bool Connect(IPEndPoint point)
        {
            bool l_blnResult = false;

            // The event starts signalled. The timeout monitor of the last attempt resets it and
            // sets it again only after its 20-second sleep, so a Connect made in that window
            // blocks here until the sleep ends.
            _objManualResetEvent.WaitOne(); //等待上次连接结束

            // A new attempt is refused while one is under way or up. Ready and Error both allow a
            // new connect, and true is returned only when BeginConnect was issued.
            if (SocketStage == SocketStage.Connected || SocketStage == SocketStage.Connecting) return l_blnResult;

            try
            {
                ToolsUtility.LogWriter("Socket BeginConnect","");
                // The stage goes to Connecting before the socket exists, so the timeout monitor
                // and the stage checks above see an attempt in progress.
                _mthSocketStageChanged(SocketStage.Connecting, string.Empty);
                // Replacing client here makes any callbacks still pending for the previous socket
                // treat it as stale and close it.
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                // The monitor is queued before BeginConnect and gets this socket, so it can later
                // tell whether this same attempt is still hanging.
                ThreadPool.QueueUserWorkItem(new WaitCallback(_mthSocketConnectTimeoutMonitorThreadProc), client);
                // This call returns at once; the outcome arrives in ConnCallBack on a pool thread.
                IAsyncResult ar = client.BeginConnect(point, new AsyncCallback(ConnCallBack),client);
                l_blnResult = true;
            }
            catch (Exception ex)
            {
                // Errors from socket creation or BeginConnect leave the stage as Error and make
                // Connect return false, with no UnConnected event.
                _mthSocketStageChanged(SocketStage.Error, ex.Message);
                l_blnResult = false;
            }
            return l_blnResult;
        }
        private void ConnCallBack(IAsyncResult ar)
        {
            // The socket travels as the async state. It is compared with client to drop the
            // results of an attempt that a newer Connect has replaced.
            Socket l_socket = (Socket)ar.AsyncState;
            if (l_socket == null || l_socket != client)
            {
                try
                {
                    l_socket.Shutdown(SocketShutdown.Both);
                    l_socket.Close();
                }
                catch (Exception)
                {

                }
                return;
            }
            try
            {
                // Throws if the connect failed, which leads to the catch below.
                l_socket.EndConnect(ar);   // 注意: 此处可以获取对方PORT
                if (l_socket.Connected)
                {
                    // Reading is posted before subscribers hear of the connection, so data the
                    // server sends at once is already being read.
                    StartReceive(l_socket);
                    // The local endpoint travels as the Tag of the stage event.
                    _mthSocketStageChanged(SocketStage.Connected, string.Empty, l_socket.LocalEndPoint);                    
                    if (Connected != null)
                    {
                        AppEventArgs ae = new AppEventArgs(NetStatus.OK, l_socket.LocalEndPoint.ToString());
                        // Handlers run on this callback thread, with a null sender.
                        Connected(null, ae);
                    }
                }
                else
                {
                    // There is no stage change here. The stage stays Connecting, and the timeout
                    // monitor later moves it to Error if it is still Connecting.
                    if (UnConnected != null)
                    {
                        AppEventArgs ae = new AppEventArgs(NetStatus.ConnectError, "!Sock.Connected");
                        UnConnected(null, ae);
                    }
                }
            }
            catch (Exception ex)
            {
                // The stage is set to Error before UnConnected is raised. The full exception text
                // goes in the event, and only its message goes in the stage event.
                _mthSocketStageChanged(SocketStage.Error, ex.Message);
                if (UnConnected != null)
                {
                    AppEventArgs ae = new AppEventArgs(NetStatus.ConnectError, ex.ToString());
                    UnConnected(null, ae);
                }
            }
        }

        /// <summary>
        /// 开始接收数据
        /// </summary>
        /// <param name="sock"></param>
        private void StartReceive(Socket sock)
        {
            // This is the same stale-socket guard as in the callbacks: only the current client may
            // keep reading.
            if (sock == null || sock != client)
            {
                try
                {
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                }
                catch (Exception)
                {

                }
                return;
            }
            try
            {
                // A fresh 4096-byte array is made for every read, so the array handed to Received
                // handlers is not written into by later reads.
                msgBuffer = new byte[1024 * 4];
                AsyncCallback recallback = new AsyncCallback(ReceivedCallBack);
                IAsyncResult result = sock.BeginReceive(
                    msgBuffer,
                    0,
                    msgBuffer.Length,
                    SocketFlags.None,
                    recallback,
                    sock);
            }
            catch (Exception ex)
            {
                // A failed BeginReceive ends the read chain; nothing posts another read until a
                // new Connect.
                _mthSocketStageChanged(SocketStage.Error, ex.Message);
                ToolsUtility.LogWriter("Socket StartReceive Error", "");
            }
        }

        private void ReceivedCallBack(IAsyncResult ar)
        {
            Socket l_socket = (Socket)ar.AsyncState;
            if (l_socket == null || l_socket != client)
            {
                try
                {
                    l_socket.Shutdown(SocketShutdown.Both);
                    l_socket.Close();
                }
                catch (Exception)
                {

                }
                return;
            }
            try
            {
                // result is the count of bytes filled in msgBuffer, from 1 up to 4096. Only that
                // many are logged and passed on.
                int result = l_socket.EndReceive(ar);
                if (result > 0)
                {
                    ToolsUtility.LogReceivedLog("SocketReceive:" + DateTime.Now, CommonTools.McpBinArrayToString(msgBuffer, 0, result));

                    if (Received != null)
                    {
                        // The event carries the whole buffer plus the count, so handlers must go
                        // by the count. For example, a 120-byte read leaves the other 3976 bytes
                        // of the fresh array at zero.
                        AppEventArgs ae = new AppEventArgs(NetStatus.OK, msgBuffer, result);
                        Received(l_socket, ae);
                    }

                    // The next read is posted only after the Received handlers return. Handlers
                    // therefore run one at a time, and a slow handler delays reading.
                    StartReceive(l_socket);
                }
                else
                {
                    // Zero bytes means the peer closed its side. The socket is shut down but not
                    // closed or replaced, and the stage becomes Error, not Ready.
                    l_socket.Shutdown(SocketShutdown.Both);
                    _mthSocketStageChanged(SocketStage.Error, "Zero Length received");
                }
            }
            catch (Exception e)
            {
                // Any failure ends the read chain with the Error stage; no UnConnected event is
                // raised from here.
                _mthSocketStageChanged(SocketStage.Error, e.Message);
                ToolsUtility.LogWriter("Socket ReceivedCallBack Error", "");
            }
        }


        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer">消息</param>
        /// <returns>成功发送；注意发送成功未必对方已经接收</returns>
        public bool Send(byte[] buffer)
        {
            bool l_blnResult = false;
            // Null or empty buffers, and any stage but Connected, return false without touching
            // the socket.
            if (buffer != null && buffer.Length > 0 && SocketStage == SocketStage.Connected)
            {
                try
                {
                    ToolsUtility.LogSentLog("SocketSend:" + DateTime.Now, CommonTools.McpBinArrayToString(buffer, 0, buffer.Length));
                    // This is a blocking send on the caller's thread. True means the bytes were
                    // handed to the socket, not that the server received them.
                    client.Send(buffer);
                    l_blnResult = true;
                }
                catch (Exception ex)
                {
                    l_blnResult = false;
                    // A send failure moves the stage to Error, which makes every later Send return
                    // false until a new Connect.
                    _mthSocketStageChanged(SocketStage.Error, ex.Message);
                }
            }
            return l_blnResult;
        }

        #region 关闭连接
        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="handler">TCP/IP连接类</param>
        /// <param name="how">关闭方式，例如 SocketShutdown.Both</param>
        private void Shutdown(Socket handler, SocketShutdown how)
        {
            try
            {
                // Errors from either Shutdown or Close are swallowed.
                handler.Shutdown(how);
                handler.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs in finally, so the stage returns to Ready whether or not closing
                // succeeded.
                _mthSocketStageChanged(SocketStage.Ready, string.Empty);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="how">关闭方式，例如 SocketShutdown.Both</param>
        public void Shutdown(SocketShutdown how)
        {
            // A null or unconnected socket makes this a no-op, so the stage is not reset to Ready
            // in that case.
            if(client == null || !client.Connected) return;
            Shutdown(client, how);
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Shutdown()
        {
            Shutdown(SocketShutdown.Both);
        }
        #endregion

        /// <summary>
        /// TCP/IP状态切换事件触发器
        /// </summary>
        /// <param name="p_enmSocketStage">当前TCP/IP状态</param>
        /// <param name="p_strMessage">错误文本</param>
        private void _mthSocketStageChanged(SocketStage p_enmSocketStage, string p_strMessage)
        {
            _mthSocketStageChanged(p_enmSocketStage, p_strMessage, null);
        }

        /// <summary>
        /// TCP/IP状态切换事件触发器
        /// </summary>
        /// <param name="p_enmSocketStage">当前TCP/IP状态</param>
        /// <param name="p_strMessage">错误文本</param>
        /// <param name="p_objTag">用户数据</param>
        private void _mthSocketStageChanged(SocketStage p_enmSocketStage, string p_strMessage, object p_objTag)
        {
            // The old stage is read first so the event fires only on a real change. For example,
            // two Error calls in a row raise one event.
            SocketStage l_enmSocketStage = SocketStage;
            lock (_objLocker)
            {
                _enmSocketStage = p_enmSocketStage;
            }

            if (l_enmSocketStage != p_enmSocketStage && OnSocketStageChanged != null)
            {
                AppStageArgs l_objArgs = new AppStageArgs(p_enmSocketStage, p_strMessage);
                l_objArgs.Tag = p_objTag;
                // Handlers are raised on a pool thread, so this method never waits for them and
                // can be called from socket callbacks.
                ThreadPool.QueueUserWorkItem(new WaitCallback(_mthSocketStageChangedThreadProc), l_objArgs);
            }
        }
        /// <summary>
        /// 连接过程中如果出错则进入异常的线程处理过程，引起界面连接异常。
        /// </summary>
        /// <param name="state">包含连接状态的句柄</param>
        private void _mthSocketStageChangedThreadProc(object state)
        {
            AppStageArgs l_objArgs = state as AppStageArgs;
            // The handler list is read again here, so subscribers removed after queuing are not
            // called.
            AppStageHandler l_objHandler = OnSocketStageChanged;
            if (l_objArgs != null && l_objHandler != null)
                l_objHandler(this, l_objArgs);
        }
        /// <summary>
        /// 连接超时处理过程线程
        /// </summary>
        /// <param name="state"></param>
        private void _mthSocketConnectTimeoutMonitorThreadProc(object state)
        {
            // Holds back later Connect calls until this monitor finishes.
            _objManualResetEvent.Reset(); //等待上次连接结束
            Socket l_socket = state as Socket;
            if (l_socket == null) return;

            // Sleeps the full 20 seconds even when the connect finishes early.
            Thread.Sleep(_intSocketConnectTimeout);
            // Only raises a timeout Error if this is still the current socket and it never
            // connected; a socket that connected and was closed since is not connecting any more.
            if (l_socket == client && !l_socket.Connected && SocketStage == SocketStage.Connecting)           
                _mthSocketStageChanged(SocketStage.Error, ToolsUtility.GetErrorDescription("Reg9981"));
            // Lets the next Connect past its WaitOne.
            _objManualResetEvent.Set();
        }

        public void TestFunction()
        {
            // Closes the current socket after a 5-second delay on a pool thread, with no stage
            // change of its own.
            ThreadPool.QueueUserWorkItem(new WaitCallback(_mthTestFunctionThredProc));
        }
        private void _mthTestFunctionThredProc(object state)
        {
            Thread.Sleep(5000);
            try
            {
                // Acts on whatever socket is current when the delay ends; errors are swallowed.
                client.Shutdown(SocketShutdown.Both);
                client.Close();
            }
            catch (Exception)
            {

            }
        }

    }
}
