/*
 * Keeps a mobile data connection up on a background thread and publishes its state as a ConnStatus
 * value (Connected, Waiting, Error or Disconnected). Activate queues one thread-pool loop. On
 * every fifth pass the loop reads the connection manager's status and starts an asynchronous
 * connect when there is none. When there is no path, it rewrites the GPRS and proxy provisioning
 * on Pocket PC, and a wait longer than the configured timeout becomes Error. Each pass hands its
 * status to _mthChangeConnStatus, which stores it under a lock and raises OnConnStatusChange on
 * another pool thread only when the value changed. The loop stops on connect, on timeout, when the
 * SIM check fails, or after DeActivate, which disconnects and reports Disconnected.
 */
using System;
using System.IO;
using System.Text;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// NetworkMonitor 移动网络连接监视器,提供移动网络 链接 检测,事件,网络配置等功能
    ///</summary>
    public class NetworkMonitor
    {
        /// <summary>
        /// 产生 OnConnStatusChange 事件的线程休眠时间/毫秒
        /// </summary>
        private static int _intNetowrkMonitorSleepTime = Int32.Parse(ToolsUtility._AppConfig.connguidsleeptime.ToString());

        /// <summary>
        /// 连接等待的超时时间
        /// </summary>
        private static TimeSpan _tspWaitingTimeout = TimeSpan.FromSeconds(Int32.Parse(ToolsUtility._AppConfig.connguidwaittime.ToString()));

        /// <summary>
        /// 开变等待的开始时间
        /// </summary>
        private static DateTime _dtmWaitingStartTime;

        /// <summary>
        /// 连接句柄
        /// </summary>
        private static ConnectionManager _objConnMgr = new ConnectionManager();
        /// <summary>
        /// Last status handed to _mthChangeConnStatus; it is read and written only inside a lock on
        /// _objConnStatusLocker, through the ConnStatus property.
        /// </summary>
        private static ConnStatus _enmConnStatus;
        private static object _objConnStatusLocker = new object();
        /// <summary>
        /// Run flag of the monitoring loop. Activate sets it, and DeActivate or the loop itself
        /// clears it on Connected or timeout. The loop tests it once per pass, so a clear takes
        /// effect only after the current sleep.
        /// </summary>
        private static bool _blnActivated;
        /// <summary>
        /// 移动连接状态变化时触发的事件
        /// </summary>
        public static event NetowkMonitorEventHandler OnConnStatusChange;
        /// <summary>
        /// Pass counter of the loop: the status is checked only when it is a multiple of 5, so with
        /// a 1000 ms sleep a check happens about every 5 seconds.
        /// </summary>
        static int nLoopTime = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        private NetworkMonitor()
        {           
            // Private, so the class is never instantiated and every member is used statically.
            _dtmWaitingStartTime = System.DateTime.Now;
        }
        /// <summary>
        /// 一步配置CMWAP并激活连接
        /// </summary>
        /// <returns></returns>
        public static bool ApplyConfig(out string p_strErrorMessage)
        {
            p_strErrorMessage = null;
            // The whole result, including the error text, comes from GPRSConfig.
            return Zenmevio.Client.Mobile.Utility.GPRSConfig.blnOneStepConfigCMWAPToActiveConn(out p_strErrorMessage);
        }
        /// <summary>
        /// 激活移动网络监视器，应该在Logon中激活
        /// </summary>
        /// <returns></returns>
        public static void Activate()
        {
            // A second call while active returns here, so at most one monitoring loop is queued
            // from this method.
            if (_blnActivated)
            {
                return;
            }
            _blnActivated = true;
            // Zero makes the first pass check the status at once, since 0 % 5 == 0.
            nLoopTime = 0;
            // Activate returns immediately; the loop runs on a pool thread until the flag is
            // cleared.
            ThreadPool.QueueUserWorkItem(new WaitCallback(_mthMonitoringThread));
        }
        
        /// <summary>
        /// 反激活移动网络监视器，应该在Logoff中反激活
        /// </summary>
        /// <returns></returns>
        public static void DeActivate()
        {
            if (!_blnActivated)
            {
                return;
            }
            _blnActivated = false;
            // Disconnects the manager's current handle; a sleeping loop sees the cleared flag on
            // its next pass and ends.
            _objConnMgr.Disconnect(_objConnMgr.Handle);
            // Raises the event only if the stored status was not already Disconnected.
            _mthChangeConnStatus(ConnStatus.Disconnected);
        }
        /// <summary>
        /// 获得当前的连接状态
        /// </summary>
        public static ConnStatus ConnStatus
        {
            get
            {
                ConnStatus enmConnStatus = ConnStatus.Disconnected;
                // Reads the field under the same lock that _mthChangeConnStatus writes under.
                lock (_objConnStatusLocker)
                {
                    enmConnStatus = _enmConnStatus;
                }
                return enmConnStatus;
            }
        }
        /// <summary>
        /// 获得当前的连接管理器连接状态
        /// </summary>
        public static ConnectionStatus ConnectionStatus
        {
            // Raw manager status, read live; ConnStatus is the mapped value and can lag behind it
            // by up to five sleep intervals.
            get { return _objConnMgr.Status; }
        }

        /// <summary>
        /// 移动连接监控线程，负责将当前的链接状态反应为ConnStatus
        /// </summary>
        private static void _mthMonitoringThread(Object o)
        {
            ConnStatus p_enmConnStatus = ConnStatus.Disconnected;
                              
            ToolsUtility.LogWriter("GPRS ConnGuidType Is", ToolsUtility.m_sGPRSConnType);
            ToolsUtility.LogWriter("GPRS ConnGuidID Is", GPRSConfig.GetGPRSConn());
            while (_blnActivated)
            {
                // Default for each pass: when _AppConfig.NET is false, no check is made and
                // Connected is reported.
                p_enmConnStatus = ConnStatus.Connected;               
                // Ends the thread without reporting any status when the SIM check fails.
                if (!ToolsUtility.IsSELMELIN_SIM)
                    return;
                if (ToolsUtility._AppConfig.NET)
                {
                    // Trace: after a check nLoopTime is 1; passes 1 to 4 only increment and sleep,
                    // and at 5 the status is checked again and the counter goes back to 1.
                    if (nLoopTime % 5 != 0)
                    {
                        nLoopTime++;
                        Thread.Sleep(_intNetowrkMonitorSleepTime);
                        continue;
                    }
                    nLoopTime =1;
                    ToolsUtility.LogWriter("Gprs Status Is ", _objConnMgr.Status.ToString());
                 
                    // Maps the manager's many states onto the four ConnStatus values and chooses
                    // whether to reconnect.
                    switch (_objConnMgr.Status)
                    {
                        case ConnectionStatus.Unknown:
                        case ConnectionStatus.Disconnected:
                        case ConnectionStatus.ConnectionCanceled:
                        default:
                            {
                                // 没有连接,可以尝试连接
                                nGprsConnectFaildTime++;
                                // The asynchronous connect returns at once; its outcome is seen on
                                // later checks.
                                _objConnMgr.Connect(new Guid(GPRSConfig.GetGPRSConn()), false, ConnectionMode.Asynchronous);
                                p_enmConnStatus = ConnStatus.Waiting;
                                // Each new attempt restarts the wait timer.
                                _dtmWaitingStartTime = System.DateTime.Now;
                                break;
                            }

                        case ConnectionStatus.Connected:
                            {
                                p_enmConnStatus = ConnStatus.Connected;
                                // Clears the flag, so the loop ends after reporting Connected; a
                                // later drop is not watched until Activate runs again.
                                _blnActivated = false;
                                break;
                            }

                        case ConnectionStatus.NoPathToDestination:
                            {
                                // No path is reported as Waiting, timed like the other waits, so
                                // a path that never comes ends in Error.
                                p_enmConnStatus = ConnStatus.Waiting;
                                // The property still holds the previous pass's status, so the
                                // timer starts only when Waiting begins, not on every check.
                                if (ConnStatus != ConnStatus.Waiting)
                                {
                                    _dtmWaitingStartTime = System.DateTime.Now;
                                }
                                // Only Pocket PC writes the access point and proxy settings here.
                                if (ToolsUtility._IsPocketPCVersion) //目前只有PDA需要建立CMWAP连接，S60只需激活一个GPRS连接即可
                                {
                                    _mthCreatGPRSConn();//先建立GPRS连接并设置
                                    // Blocks the monitor for 3 seconds after writing the settings
                                    // before it reconnects.
                                    Thread.Sleep(3000);
                                    _objConnMgr.Connect(new Guid(GPRSConfig.GetGPRSConn()), false, ConnectionMode.Asynchronous);
                                }
                            }
                            break;

                        case ConnectionStatus.ConnectionFailed:
                        case ConnectionStatus.ConnectionDisabled:
                        case ConnectionStatus.PhoneOff:

                        case ConnectionStatus.ExclusiveConflict:
                        case ConnectionStatus.NoResource:
                        case ConnectionStatus.ConnectionLinkFailed:
                        case ConnectionStatus.AuthenticationFailed:
                            {
                                _objConnMgr.Connect(new Guid(GPRSConfig.GetGPRSConn()), false, ConnectionMode.Asynchronous);
                                // Reports Error but keeps looping; the status read on the next
                                // check, after this reconnect, decides the next value.
                                p_enmConnStatus = ConnStatus.Error;
                                _blnActivated = true;
                                break;
                            }
                        case ConnectionStatus.Suspended:
                        case ConnectionStatus.WaitingForPhone:
                        case ConnectionStatus.WaitingDisconnection:
                        case ConnectionStatus.WaitingConnectionAbort:
                            {
                                p_enmConnStatus = ConnStatus.Waiting;
                                // The timer restarts on every check, so these states never reach
                                // the timeout while they last.
                                _dtmWaitingStartTime = System.DateTime.Now;
                                break;
                            }

                        case ConnectionStatus.WaitingForPath:
                        case ConnectionStatus.WaitingConnection:
                        case ConnectionStatus.WaitingForResource:
                        case ConnectionStatus.WaitingForNetwork:
                            {
                                p_enmConnStatus = ConnStatus.Waiting;
                                // Keeps the start time across consecutive Waiting checks so the
                                // timeout can run out.
                                if (ConnStatus != ConnStatus.Waiting)
                                {
                                    _dtmWaitingStartTime = System.DateTime.Now;
                                }
                                break;
                            }
                    }

                    // Both the new and the stored status must be Waiting, so the first Waiting
                    // pass never times out. Example: with a 60 s timeout and checks every 5 s, if
                    // Waiting starts at T, the check at T+60 sees exactly 60 s, which is not
                    // greater, and the one at T+65 gives Error and stops the loop.
                    if ((p_enmConnStatus == ConnStatus.Waiting)
                        && (ConnStatus == ConnStatus.Waiting)
                        && (System.DateTime.Now - _dtmWaitingStartTime > _tspWaitingTimeout))
                    {
                        p_enmConnStatus = ConnStatus.Error;
                        _blnActivated = false;
                    }
                }
                // Called on every pass, but it does nothing unless the value changed.
                _mthChangeConnStatus(p_enmConnStatus);
                // Logs the raw manager status followed by the mapped status.
                ToolsUtility.LogGprs(_objConnMgr.Status.ToString() + p_enmConnStatus.ToString(), "@_mthMonitoringThread");
                Thread.Sleep(_intNetowrkMonitorSleepTime);
            }
        }
        
        /// <summary>
        /// 创建GPRS的GUID
        /// </summary>
        /// <returns></returns>
        public static bool CreateGPRSConnConfig()
        {
            // Any exception thrown while writing the configuration turns into false.
            try
            {
                _mthCreatGPRSConn();                
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建GPRS连接
        /// </summary>
        private static void _mthCreatGPRSConn()
        {
            // Three provisioning documents are processed one at a time: the GPRS entry, then the
            // HTTP proxy, then the WAP proxy. If one throws, the later ones are not applied.
            StringBuilder sb = new StringBuilder("");

            #region 建立GPRS连接

            sb.Append("<wap-provisioningdoc>");
            sb.Append("<characteristic type=\"CM_GPRSEntries\">");
            sb.Append("<characteristic type=\"移动飞信(GPRS)\">");
            // Both proxy entries below use this DestId as their SrcId and in their type name,
            // which ties them to this entry.
            sb.Append("<parm name=\"DestId\" value=\"{79B360D3-C015-442c-898C-F432CF456BD7}\" />");
            sb.Append("<parm name=\"UserName\" value=\"\" />");
            sb.Append("<parm name=\"RequirePw\" value=\"0\" />");
            sb.Append("<parm name=\"Password\" value=\"\" />");
            // Only the exact string "0" picks the plain value; any other value, including null,
            // picks the prefixed one.
            if (ToolsUtility.m_sGPRSCreateConn == "0")
                sb.Append("<parm name=\"Phone\" value=\"cmwap\" />");
            else
                sb.Append("<parm name=\"Phone\" value=\"~GPRS!cmwap\" />");
            sb.Append("<parm name=\"Enabled\" value=\"1\" />");
            sb.Append("<parm name=\"SpecificNameServers\" value=\"0\" />");
            sb.Append("<parm name=\"DnsAddr\" value=\"0.0.0.0\" />");
            sb.Append("<parm name=\"AltDnsAddr\" value=\"0.0.0.0\" />");
            sb.Append("<parm name=\"WinsAddr\" value=\"0.0.0.0\" />");
            sb.Append("<parm name=\"AltWinsAddr\" value=\"0.0.0.0\" />");
            sb.Append("<parm name=\"SpecificIpAddr\" value=\"0\" />");
            sb.Append("<parm name=\"IpAddr\" value=\"0.0.0.0\" />");
            sb.Append("<parm name=\"Domain\" value=\"\" />");
            sb.Append("<parm name=\"IpHeaderCompression\" value=\"0\" />");
            sb.Append("<parm name=\"SwCompression\" value=\"0\" />");

            // Cellular bearer settings nested inside the entry; the access point name is repeated
            // here.
            sb.Append("<characteristic type=\"DevSpecificCellular\">");
            sb.Append("<parm name=\"BearerInfoValid\" value=\"1\" />");
            sb.Append("<parm name=\"GPRSInfoValid\" value=\"1\" />");
            sb.Append("<parm name=\"GPRSInfoProtocolType\" value=\"2\" /> ");
            sb.Append("<parm name=\"GPRSInfoL2ProtocolType\" value=\"PPP\" />");
            sb.Append("<parm name=\"GPRSInfoAccessPointName\" value=\"cmwap\" />");
            sb.Append("<parm name=\"GPRSInfoAddress\" value=\"\" />");
            sb.Append("<parm name=\"GPRSInfoDataCompression\" value=\"1\" />");
            sb.Append("<parm name=\"GPRSInfoHeaderCompression\" value=\"1\" />");
            sb.Append("<parm name=\"GPRSInfoParameters\" value=\"\" />");
            sb.Append("</characteristic>");
            sb.Append("</characteristic>");
            sb.Append("</characteristic>");
            sb.Append("</wap-provisioningdoc>");
            // ConfigXmlFlags.Process applies the document to the device rather than only checking
            // it.
            ConfigurationManager.ProcessConfigXml(sb.ToString(), ConfigXmlFlags.Process);

            #endregion

            #region HTTP代理配置

            sb = new StringBuilder("");
            sb.Append("<wap-provisioningdoc>");
            sb.Append("<characteristic type=\"CM_ProxyEntries\">");
            sb.Append("<characteristic type=\"HTTP-{79B360D3-C015-442c-898C-F432CF456BD7}\">");
            sb.Append("<parm name=\"SrcId\" value=\"{79B360D3-C015-442c-898C-F432CF456BD7}\" />");
            sb.Append("<parm name=\"DestId\" value=\"{436EF144-B4FB-4863-A041-8F905A62C572}\" />");
            sb.Append("<parm name=\"Proxy\" value=\"10.0.0.172:80\" />");
            sb.Append("<parm name=\"Enable\" value=\"1\" />");
            sb.Append("<parm name=\"Type\" value=\"1\" />");
            sb.Append("</characteristic>");
            sb.Append("</characteristic>");
            sb.Append("</wap-provisioningdoc>");
            ConfigurationManager.ProcessConfigXml(sb.ToString(), ConfigXmlFlags.Process);

            #endregion

            #region WAP代理配置

            sb = new StringBuilder("");
            sb.Append("<wap-provisioningdoc>");
            sb.Append("<characteristic type=\"CM_ProxyEntries\">");
            sb.Append("<characteristic type=\"WAP-{79B360D3-C015-442c-898C-F432CF456BD7}\">");
            sb.Append("<parm name=\"SrcId\" value=\"{79B360D3-C015-442c-898C-F432CF456BD7}\" />");
            sb.Append("<parm name=\"DestId\" value=\"{7022E968-5A97-4051-BC1C-C578E2FBA5D9}\" />");
            sb.Append("<parm name=\"Proxy\" value=\"10.0.0.172:9201\" />");
            sb.Append("<parm name=\"Enable\" value=\"1\" />");
            sb.Append("<parm name=\"Type\" value=\"2\" />");
            sb.Append("</characteristic>");
            sb.Append("</characteristic>");
            sb.Append("</wap-provisioningdoc>");
            ConfigurationManager.ProcessConfigXml(sb.ToString(), ConfigXmlFlags.Process);

            #endregion            
        }

        /// <summary>
        /// 变化状态
        /// </summary>
        private static void _mthChangeConnStatus(ConnStatus p_enmConnStatus)
        {
            // Comparing with the property takes the lock for the read; an equal value stores
            // nothing and raises nothing.
            if (p_enmConnStatus == ConnStatus)
            {
                return;
            }
            lock (_objConnStatusLocker)
            {
                _enmConnStatus = p_enmConnStatus;
            }
            if (OnConnStatusChange != null)
            {
                // Raised on a pool thread so the monitor never waits on handlers; the status is
                // passed as state, so a handler gets the value from when the change was queued.
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(_mthChangeConnStatusThreadProc), p_enmConnStatus);
            }
        }

        private static void _mthChangeConnStatusThreadProc(Object state)
        {
            ConnStatus p_enmConnStatus = (ConnStatus)state;
            // Checked again because every subscriber may have left before the work item runs; the
            // sender is the connection manager.
            if (OnConnStatusChange != null)
            {
                OnConnStatusChange(_objConnMgr, new NetworkMonitorEventArgs(p_enmConnStatus));
            }
        }
        

        static  bool _bCreateGprsPathToDestination = false;//No Path To Destination异常是否创建过
        /// <summary>
        /// Counts connect attempts started from the Unknown, Disconnected or default branch.
        /// </summary>
        static int nGprsConnectFaildTime = 0;//连接GPRS失败次数 
    }


}
