/*
 * Runs a request/response messaging client over one TCP connection. Outgoing messages go into a
 * send queue that a thread-pool worker drains. Incoming bytes are parsed into messages and put
 * into a receive queue that a second worker drains, raising OnMcpNetReceived for each. Every
 * request sent except ACK is kept in a table keyed by method, call ID and CSeq, so that its
 * response can be paired with it; send failures come back with status 999, and requests with no
 * final response after 20 seconds come back with 998. Neither queue is processed until Activate
 * runs, and Deactivate stops both workers, drains what is left and shuts the socket; the remaining
 * public methods build specific messages and pass them to Send.
 */
using System;
using System.Collections;

using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;

using Mcp=Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.App.Config;
using Zenmevio.Client.Mobile.Utility;
using System.Security.Cryptography;

namespace Zenmevio.Client.Net.App
{
	/// <summary>
	/// Owns one SipcClient connection, one parser and three shared stores: the send list, the
	/// receive queue and the sent-request table. Public methods may be called from any thread, and
	/// each store is guarded by its own SyncRoot lock.
	/// </summary>
	public class SipcApp
	{
		#region Constants
		/// <summary>
		/// Milliseconds a worker sleeps when it finds nothing to do, so an idle loop wakes roughly
		/// three times a second.
		/// </summary>
		private const int _intThreadSleepTime = 300;
		/// <summary>
		/// Seconds a buffered request may wait for a final response before the receive worker
		/// reports it with StatusCodeSendTimeout.
		/// </summary>
		private const int _intSentRequestTimeout = 20;
		/// <summary>
		/// Synthetic status for messages whose bytes the client failed to send. It is set on the
		/// response itself, or on a response built from a failed request. The receive dequeue
		/// delivers such responses even when no matching request is buffered.
		/// </summary>
		public const int StatusCodeSendFailure = 999;
		/// <summary>
		/// Synthetic status for requests that got no final response in time, or that were still
		/// buffered when the workers stopped.
		/// </summary>
		public const int StatusCodeSendTimeout = 998;
		#endregion

		#region Events

		/// <summary>
		/// Forwarded with the client as sender whenever the connection stage changes; on Connected
		/// the local endpoint is recorded before handlers run, so they can already rely on it.
		/// </summary>
		public event AppStageHandler OnSocketStageChanged//socket状态改变 事件
		{
			// Synchronized accessors lock on this instance, so concurrent subscribe and
			// unsubscribe calls cannot lose a delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_socketStageChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_socketStageChangedHandler -= value;
			}
		}

		/// <summary>
		/// Raised once per delivered message, timeout or send failure. It runs on the receive
		/// worker's thread, or on the thread that called DealWithLeftOverCommand.
		/// </summary>
		public event McpNetEventHandler OnMcpNetReceived//mcp命令接收事件
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_mcpNetReceivedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_mcpNetReceivedHandler -= value;
			}
		}
		
		#endregion

		#region Private Variables
		//tcp连接管理
		private int _nSeq; //cseq	//请求的seqID


		/// <summary>
		/// Backing delegate for OnSocketStageChanged, changed only through the synchronized
		/// accessors.
		/// </summary>
		private AppStageHandler _socketStageChangedHandler;//跳转到外部事件
		private McpNetEventHandler _mcpNetReceivedHandler;//跳转到外部事件

        /// <summary>
        /// Connection that raises Received with raw bytes and OnSocketStageChanged with stage
        /// changes; the constructor wires both.
        /// </summary>
        private SipcClient _client    = new SipcClient();//client端tcp通讯模块

		/// <summary>
		/// Holds the remote endpoint given to ConnectSocket and the local endpoint reported on
		/// Connected; the INVITE and share-content builders read the local one.
		/// </summary>
		private ServerInfo _serverInfo = new ServerInfo();//sever端ip端口地址
		//消息分析器
		private Zenmevio.Client.Net.Mcp.McpParser _parser = new Mcp.McpParser();//xml消息解析器

		//线程控制
		private System.Object _objActiveLocker = new object();//发送及接收线程同步锁
		/// <summary>
		/// Maps Method + CallID + CSeqNumber, concatenated as text, to the request awaiting its
		/// final response; for SERVICE with call ID 5 and CSeq 12 the key is "SERVICE512".
		/// </summary>
		private Hashtable _hstRequestSent = System.Collections.Hashtable.Synchronized(new Hashtable());//请求缓冲
		/// <summary>
		/// Ordered outgoing messages. Index 0 is sent next, and high-priority messages are inserted
		/// there.
		/// </summary>
		private ArrayList _arlSendQueue = System.Collections.ArrayList.Synchronized(new ArrayList());//发送队列
		/// <summary>
		/// Parsed incoming messages plus synthetic 999 and 998 responses, consumed in arrival order
		/// by the receive worker. It is not a synchronized wrapper, so every access locks its
		/// SyncRoot.
		/// </summary>
		private Queue _queReceiveQueue = new Queue();//接收队列

		/// <summary>
		/// Loop condition shared by both workers. Activate sets it and Deactivate clears it, always
		/// under _objActiveLocker.
		/// </summary>
		private bool _blnActive = false;//线程执行的条件
		/// <summary>
		/// Reset while the send worker runs and set once it has finished its left-over handling;
		/// Deactivate and the receive worker wait on it. It starts signalled, so a wait before any
		/// worker has run returns at once.
		/// </summary>
		private ManualResetEvent _objSendManualResetEvent = new ManualResetEvent(true);//发送线程状态
		/// <summary>
		/// Counterpart for the receive worker, set only after it has drained the receive queue and
		/// the sent buffer.
		/// </summary>
		private ManualResetEvent _objReceiveManualResetEvent = new ManualResetEvent(true);//接收线程状态

		/// <summary>
		/// Lock that serializes GetSeqNO so two callers never get the same number between wraps.
		/// </summary>
		private object _oSeq = new object();//序列化
		#endregion

		#region Construction functions
		/// <summary>
		/// Only wires events; no worker runs and nothing is sent until Activate.
		/// </summary>
		public SipcApp()
		{

            // Because GetSeqNO increments before returning, starting at 1 makes its first result
            // 2.
            _nSeq = 1;
			//事件绑定
			_parser.ParseError			+= new Mcp.McpErrorReceivedEventHandler(_parser_MessageParsingFailed);
			// Together with the Received wiring this forms the receive path: socket bytes, then
			// parser, then receive queue, then receive worker, then OnMcpNetReceived.
			_parser.ParseMcpMessage	+= new Mcp.McpMessageReceivedEventHandler(_parser_ParseMcpMessage);
			_client.Received				+= new AppEventHandler(_client_Received);
			_client.OnSocketStageChanged += new AppStageHandler(_client_OnSocketStageChanged);
		}

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns the next CSeq under lock. After it has returned int.MaxValue, the next call
        /// wraps to 1 instead of overflowing.
        /// </summary>
        public int GetSeqNO()
        {
            lock (_oSeq)
            {
                if (_nSeq >= int.MaxValue)
                    _nSeq = 1;
                else
                    _nSeq++;
                return _nSeq;
            }
        }

        /// <summary>
        ///  取得socket连接状态
        /// </summary>
        public SocketStage SocketStage
		{
			get
			{
				return _client.SocketStage;
			}
		}

        /// <summary>
        // 设置socket活跃状态
        /// </summary>
        /// <param name="p_blnActive"></param>
		private void _mthSetActiveStage(bool p_blnActive)
		{
			// Written under the same lock the Active getter reads, so both workers see the change
			// on their next pass.
			lock (_objActiveLocker)
			{
				_blnActive=p_blnActive;
			}
		}
        /// <summary>
        // 取得socket活跃状态
        /// </summary>
        /// <returns></returns>
		public bool Active
		{
			get
			{
				bool blnResult=false;
				lock (_objActiveLocker)
				{
					blnResult=_blnActive;
				}
				return blnResult;
			}
		}

        /// <summary>
        // 激活发送及接收线程的线程池
        /// </summary>
		public void Activate()
		{
			// A second Activate while already active does nothing, so the workers are never
			// doubled.
			if (this.Active)
				return;
			// Clearing before going active means messages queued while inactive, and any stale
			// buffered requests, are discarded rather than sent or reported.
			_mthClearAllQueue();
			_mthSetActiveStage(true);
			// Both workers run on the thread pool and loop until Active turns false.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this._mthSenderThreadProc));
			ThreadPool.QueueUserWorkItem(new WaitCallback(this._mthReceiverThredProc));
		}

        /// <summary>
        // 休眠发送及接收守护线程
        /// </summary>
		public void Deactivate()
		{
			// Calling Deactivate while inactive returns at once, so it never waits or shuts the
			// socket twice.
			if (!this.Active)
				return;
			_mthSetActiveStage(false);
			// Blocks the caller until both workers have finished. By then the send worker has
			// reported its left-over queue and the receive worker has delivered every remaining
			// message and timeout; only then is the socket shut.
			_objSendManualResetEvent.WaitOne();
			_objReceiveManualResetEvent.WaitOne();
            this.ShutdownSocket();
		}

        /// <summary>
        /// 连接socket
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
		public bool ConnectSocket(IPEndPoint point)
		{
			// A null endpoint leaves the stored remote endpoint unchanged but is still passed to
			// Connect.
			if (point!=null)
			{
                _serverInfo.RemoteIPEndPoint = point;
			}
			return _client.Connect(point);
		}

        public void ShutdownSocket()
        {
            _client.Shutdown();
        }

        public void ShutdownSocket(SocketShutdown how)
        {
            _client.Shutdown(how);
        }

        /// <summary>
        /// Runs on the caller's thread and drains the send queue, receive queue and sent buffer in
        /// that order. It fires OnMcpNetReceived for each item except those matching
        /// p_objExceptionList, which are removed and never reported.
        /// </summary>
        public void DealWithLeftOverCommand(object[] p_objExceptionList)
        {
            _mthDealWithLeftOverCommandThread(p_objExceptionList);
        }

        /// <summary>
        /// Discards all three stores without reporting anything, unlike DealWithLeftOverCommand.
        /// </summary>
        public void ClearCommand()
        {
            _mthClearAllQueue();
        }

        public void TestFunction()
        {
            _client.TestFunction();
        }
        #endregion

        #region Private functions

        /// <summary>
        /// On Connected, e.Tag is taken as the local endpoint; a Tag of any other type stores null.
        /// </summary>
        private void _client_OnSocketStageChanged(SipcClient sender, AppStageArgs e)
        {
            if (e != null)
            {
                if(e.SocketStage==Zenmevio.Client.Net.App.SocketStage.Connected)
                {
                    _serverInfo.LocalIPEndPoint = e.Tag as IPEndPoint;
                }
            }

            if (_socketStageChangedHandler != null)
                _socketStageChangedHandler(sender, e);
        }

        /// <summary>
        /// Zero-length or missing buffers are not passed to the parser.
        /// </summary>
        private void _client_Received(object sender, AppEventArgs e)
		{
			if (e!=null && e.Buffer!=null && e.ReceivedLength>0)
                _parser.Parse(e.Buffer, e.ReceivedLength);
		}

		/// <summary>
		/// Parse errors end here, so nothing reaches the receive queue for a message that failed to
		/// parse.
		/// </summary>
		private void _parser_MessageParsingFailed(object sender, McpErrorReceivedEventArgs e)
		{
		}

		private void _parser_ParseMcpMessage(object sender, McpMessage e)
		{
            _mthReceiverEnQueue(e);
		}

		/// <summary>
		/// Both Send overloads ignore null; this one uses normal priority, which appends to the end
		/// of the send queue.
		/// </summary>
		public void Send(McpMessage p_objMcpMessage)
		{
			if (p_objMcpMessage==null)
				return;
			this.Send(p_objMcpMessage, false);
		}

		/// <summary>
		/// Only queues the message; the send worker sends it later, and only while active.
		/// </summary>
		public void Send(McpMessage p_objMcpMessage, bool p_blnHighPiority)
		{
			if (p_objMcpMessage==null)
				return;
			_mthSenderEnQueue(p_objMcpMessage, p_blnHighPiority);
		}

		/// <summary>
		/// Send worker loop. It takes the front of the send queue, buffers requests for pairing
		/// with responses, logs when logging is enabled, then writes the encoded bytes. After
		/// Active turns false it converts whatever is still queued into 999 failure messages.
		/// </summary>
		private void _mthSenderThreadProc(object state)
		{
			this._objSendManualResetEvent.Reset();
			McpMessage objCommand		= null;
			// Active is re-read on every pass, so clearing it stops the loop after the message in
			// hand.
			while (this.Active)
			{
				//get an sender to process
				objCommand					= _objSenderDeQueue();
				if (objCommand!=null)
				{
					// The request is buffered before its bytes go out, so a response that arrives
					// quickly can still be paired. A request whose send then fails is already
					// buffered when its 999 response is queued.
					if (objCommand is McpRequest)
						_mthBufferSentRequest(objCommand as McpRequest);
                    // Logging happens only when ToolsUtility._AppConfig.Mode is false.
                    if (!ToolsUtility._AppConfig.Mode) ToolsUtility.LogGprsWriter(GprsLogChannel.MainSocket, GprsLogType.Send, objCommand.Event.ToString(), objCommand.Method.ToString(), objCommand.ToText().Length / 2, objCommand.ToText());
					// On failure the message comes back as an incoming one. A response keeps its
					// identity with StatusCode 999; a request becomes a new 999 response built
					// from it. Either way, listeners learn of the failure through
					// OnMcpNetReceived.
					if (!_client.Send(objCommand.ToMcp()))
					{
						//发送失败，回滚
						if (objCommand.IsResponse) 
						{
							((McpResponse)objCommand).StatusCode	= StatusCodeSendFailure;
							_mthReceiverEnQueue(objCommand);
						}
						else
							_mthReceiverEnQueue(new McpResponse(objCommand as McpRequest, StatusCodeSendFailure));
					}
				}
				else
				{
					// Sleeping only when the queue was empty lets a backlog drain without pauses.
					Thread.Sleep(_intThreadSleepTime);
				}
			}
			//线程结束执行
			_mthDealWithSenderQueueLeftOverCommand(null);
			// Signalled last, so the receive worker, which waits on this event, finds those 999
			// messages already queued.
			_objSendManualResetEvent.Set();
		}

		/// <summary>
		/// Receive worker loop. It dequeues and delivers messages; when the queue is empty it
		/// checks the sent buffer for timeouts and then sleeps, so timeouts are checked only in
		/// idle moments.
		/// </summary>
		private void _mthReceiverThredProc(object state)
		{
			this._objReceiveManualResetEvent.Reset();
			McpNetEventArgs objNetEventArgs	= null;
			McpMessage objMessage				= null;
			McpRequest[] otrTimeoutedRequest	= null;
			while (this.Active)
			{
				objNetEventArgs	= _objReceiverDeQueue();
				//得到一个接收命令
				if (objNetEventArgs!=null)
				{
					//执行收到的命令
					_mthFireNetReveivedEvent(objNetEventArgs);
				}
				else
				{
					//无法得到接收命令，检查已发请求
					_mthCheckRequestSentTimeout();
					// A steady stream of incoming messages postpones this sleep and the timeout
					// check until the queue runs dry.
					Thread.Sleep(_intThreadSleepTime);
				}
			}
			//检查有没有等待的发送命令还未发送
            this._objSendManualResetEvent.WaitOne();
			// Received messages are delivered before the 998 pass, so a request whose final
			// response is dequeued here is no longer buffered when the sent buffer is reported.
			_mthDealWithReceiverQueueLeftOverCommand(null);
			_mthDealWithSentBufferLeftOverCommand(null);
			//线程结束执行
			_objReceiveManualResetEvent.Set();
		}

		/// <summary>
		/// Passes the same list to all three drains. The as-cast yields null for anything that is
		/// not object[], in which case nothing is excluded.
		/// </summary>
		private void _mthDealWithLeftOverCommandThread(object state)
		{
			_mthDealWithSenderQueueLeftOverCommand(state as object[]);
			_mthDealWithReceiverQueueLeftOverCommand(state as object[]);
			_mthDealWithSentBufferLeftOverCommand(state as object[]);
		}

		/// <summary>
		/// Every expired request is removed from the buffer and delivered at once as a synthetic
		/// 998 response, with the request attached so handlers can see what timed out.
		/// </summary>
		private void _mthCheckRequestSentTimeout()
		{
			McpNetEventArgs objNetEventArgs	= null;
			McpMessage[] objArrTimeouted					= _objArrRetriveTimeoutedRequest();
			for (int i=0; objArrTimeouted!=null && i<objArrTimeouted.Length; i++)
                if (objArrTimeouted[i] != null && objArrTimeouted[i] is McpRequest)
                {
                    objNetEventArgs = new McpNetEventArgs(new Mcp.McpResponse((McpRequest)objArrTimeouted[i], StatusCodeSendTimeout));
                    objNetEventArgs.request = (McpRequest)objArrTimeouted[i];
                    _mthFireNetReveivedEvent(objNetEventArgs);
                }
		}

		/// <summary>
		/// Logging exceptions are caught and ignored so they do not stop delivery. The event is
		/// raised synchronously, so a slow handler stalls the worker that called it.
		/// </summary>
		private void _mthFireNetReveivedEvent(McpNetEventArgs p_objMcpNetEventArgs)
		{
            if (p_objMcpNetEventArgs != null && !ToolsUtility._AppConfig.Mode) 
               {
                    try
                    { 
                        // IsResponse decides which side is logged: the response for responses,
                        // otherwise the args' request.
                        if(p_objMcpNetEventArgs.IsResponse)
                          ToolsUtility.LogGprsWriter(GprsLogChannel.MainSocket, GprsLogType.Receive, p_objMcpNetEventArgs.response.Event.ToString(), p_objMcpNetEventArgs.response.Method.ToString(), p_objMcpNetEventArgs.response.ToText().Length/2, p_objMcpNetEventArgs.response.ToText());
                        else
                          ToolsUtility.LogGprsWriter(GprsLogChannel.MainSocket, GprsLogType.Receive, p_objMcpNetEventArgs.request.Event.ToString(), p_objMcpNetEventArgs.request.Method.ToString(), p_objMcpNetEventArgs.request.ToText().Length/2, p_objMcpNetEventArgs.request.ToText());   
                    }
                            catch
                    { }

               }
            // MCP Event 外发方法
			if (_mcpNetReceivedHandler!=null && p_objMcpNetEventArgs!=null)
				_mcpNetReceivedHandler(this, p_objMcpNetEventArgs);
		}

		#endregion

		#region Control Sender queue methods
		/// <summary>
		/// Stamps SentTime when the message is queued. For a request this starts its 20-second
		/// timeout window, so time spent waiting in the send queue counts toward it.
		/// </summary>
		private void _mthSenderEnQueue(McpMessage p_objMcpMessage, bool p_blnHighPiority)
		{
			if (p_objMcpMessage == null)
				return;
			p_objMcpMessage.SentTime=DateTime.Now;
			lock (_arlSendQueue.SyncRoot)
			{
				// Among several high-priority messages the last one queued goes first: with [X]
				// queued, sending A then B at high priority gives [B, A, X].
				if (p_blnHighPiority)
					_arlSendQueue.Insert(0, p_objMcpMessage);
				else
					_arlSendQueue.Add(p_objMcpMessage);
			}
		}
        /// <summary>
        // 从队首出队McpMessage，直到取得有效命令或队列为空
        /// </summary>
        /// <returns></returns>
		private McpMessage _objSenderDeQueue()
		{
			// Entries that are not McpMessage read as null and are discarded. The loop continues
			// until it finds a message or the queue is empty, and null means nothing to send.
			McpMessage objResult = null;
			lock (_arlSendQueue.SyncRoot)
			{
				while (objResult==null && _arlSendQueue!=null && _arlSendQueue.Count>0)
				{
					objResult=_arlSendQueue[0] as McpMessage;
					_arlSendQueue.RemoveAt(0);
				}
			}
			return objResult;
		}

		private void _mthClearSenderQueue()
		{
			lock (_arlSendQueue.SyncRoot)
			{
				_arlSendQueue.Clear();
			}
		}

		private void _mthDealWithSenderQueueLeftOverCommand(object[] p_objExceptionList)
		{
			McpMessage [] objArrCommand	= null;
			lock (_arlSendQueue.SyncRoot)
			{
				// The snapshot is taken and the queue emptied under one lock; the items are then
				// handled without holding it.
				objArrCommand = (McpMessage [])_arlSendQueue.ToArray(typeof(McpMessage));
				_arlSendQueue.Clear();
			}
			for (int i=0; objArrCommand!=null && i<objArrCommand.Length; i++)
			{
				//request of leftover command
				if (_blnHitsExceptions(objArrCommand[i], p_objExceptionList))
					continue;
				if (objArrCommand[i].IsResponse)
				{
					((McpResponse)objArrCommand[i]).StatusCode=StatusCodeSendFailure;
					_mthReceiverEnQueue(objArrCommand[i]);
				}
				else
				{
					// The request is buffered first so the 999 response queued next can find it
					// when dequeued, just as on a live send failure.
					_mthBufferSentRequest(objArrCommand[i] as McpRequest);
					_mthReceiverEnQueue(new McpResponse(objArrCommand[i] as McpRequest, StatusCodeSendFailure));
				}
			}
		}
        #endregion

		#region Control Receiver queue methods
		/// <summary>
		/// Null messages are ignored.
		/// </summary>
		private void _mthReceiverEnQueue(McpMessage p_objMessage)
		{
			if (p_objMessage==null)
				return;
			lock (_queReceiveQueue.SyncRoot)
			{
				_queReceiveQueue.Enqueue(p_objMessage);
			}
		}

		/// <summary>
		/// Returns null when the queue is empty. A request is wrapped as is, and a response is
		/// paired with its buffered request. A response with no buffered request and no synthetic
		/// status is discarded and the next message taken instead, recursively, so late replies to
		/// timed-out requests and second final responses never reach listeners.
		/// </summary>
		private McpNetEventArgs _objReceiverDeQueue()
		{
			McpNetEventArgs objResult	= null;
			McpMessage objMessage		= null;
			//取得接收命令(收到的是请求时，得到响应请求的请求命令)
            lock (_queReceiveQueue.SyncRoot)
			{
				if (_queReceiveQueue.Count>0)
					objMessage = _queReceiveQueue.Dequeue() as McpMessage;
			}
			if (objMessage==null)
				return objResult;
			objResult = new McpNetEventArgs(objMessage);
			if (objMessage.IsResponse)
			{
				// Looking up a final response also removes its request from the buffer; a
				// provisional one only refreshes the request's SentTime.
				objResult.request=_objRetriveSentRequest((McpResponse)objMessage);
				//如果找不到发送请求则继续递归取以保证有效命令不被扔出队列
				if (objResult.request==null &&
					objResult.response.StatusCode!=StatusCodeSendFailure && objResult.response.StatusCode!=StatusCodeSendTimeout)
					objResult = _objReceiverDeQueue();
			}
			return objResult;
		}

		/// <summary>
		/// Clears without reporting anything.
		/// </summary>
		private void _mthClearReceiverQueue()
		{
			lock (_queReceiveQueue.SyncRoot)
			{
				if (_queReceiveQueue.Count>0)
					_queReceiveQueue.Clear();
			}
		}

		/// <summary>
		/// Dequeues through the same pairing logic as the worker, so unmatched ordinary responses
		/// are still discarded here. Entries matching the exception list are dropped, and the rest
		/// are delivered.
		/// </summary>
		private void _mthDealWithReceiverQueueLeftOverCommand(object[] p_objExceptionList)
		{
			McpNetEventArgs objNetEventArgs = _objReceiverDeQueue();
			while (objNetEventArgs!=null)
			{
				McpMessage objMessage;
				if (!objNetEventArgs.IsResponse)
					objMessage			= objNetEventArgs.request as McpMessage;
				else
					objMessage			= objNetEventArgs.response as McpMessage;
				// A request is tested through the args' request, a response through its response.
				if (_blnHitsExceptions(objMessage, p_objExceptionList))
				{
					objNetEventArgs			= _objReceiverDeQueue();
					continue;
				}
				else
				{
					_mthFireNetReveivedEvent(objNetEventArgs);
					objNetEventArgs			= _objReceiverDeQueue();
				}
			}
		}
		#endregion

		#region Control Sent buffer methods
		/// <summary>
		/// A later request with the same method, call ID and CSeq overwrites the earlier table
		/// entry, which is then never reported.
		/// </summary>
		private void _mthBufferSentRequest(McpRequest p_objMcpRequest)
		{
            // ACK is never buffered, so it never times out; a reply to it reaches the receive
            // queue but is discarded by the dequeue unless it carries a failure code.
            if (p_objMcpRequest!=null && p_objMcpRequest.Method != Method.ACK)
            {
                string key= p_objMcpRequest.Method.ToString() + p_objMcpRequest.CallID.ToString() + p_objMcpRequest.CSeqNumber.ToString();
                Console.WriteLine("put in request buffer with key=" + key);
                lock (_hstRequestSent.SyncRoot)
                {
                    _hstRequestSent[p_objMcpRequest.Method.ToString() + p_objMcpRequest.CallID.ToString() + p_objMcpRequest.CSeqNumber.ToString()] = p_objMcpRequest;
                }
            }
		}

		/// <summary>
		/// Finds the buffered request with the response's key and refreshes its SentTime. A final
		/// response, status 200 or above (which includes 998 and 999), removes the entry. A
		/// provisional one leaves it buffered and so restarts the 20-second window: sent at t=0, a
		/// provisional reply at t=15 delays the timeout until after t=35.
		/// </summary>
		private McpRequest _objRetriveSentRequest(McpResponse p_objMcpResponse)
		{
			McpRequest objResult	= null;
			string strSeqNO			= string.Empty;
			if (p_objMcpResponse == null)
				return objResult;
            strSeqNO = p_objMcpResponse.Method.ToString() + p_objMcpResponse.CallID.ToString() + p_objMcpResponse.CSeqNumber.ToString();
			lock (_hstRequestSent.SyncRoot)
			{
                objResult = _hstRequestSent[strSeqNO] as McpRequest;
                //如果是临时响应,则不移除缓冲区内的请求
                if (_hstRequestSent.ContainsKey(strSeqNO) && p_objMcpResponse.StatusCode >= 200)
                {
                    Console.WriteLine("remove from request buffer with key=" + strSeqNO);
                    _hstRequestSent.Remove(strSeqNO);
                }
				//设置发送请求的发送时间
				if (objResult!=null)
					objResult.SentTime=DateTime.Now;
			}
			return objResult;
		}
		
		/// <summary>
		/// Scans the buffer under its lock, removes each request whose SentTime is more than 20
		/// seconds ago and returns those; an empty buffer gives an empty array, not null.
		/// </summary>
		private McpRequest[] _objArrRetriveTimeoutedRequest()
		{
			ArrayList objList = new ArrayList();
			McpRequest objRequest=null;
			object[] objKeys = null;
			lock (_hstRequestSent.SyncRoot)
			{
				// Keys are copied first because removing Hashtable entries while enumerating its
				// Keys collection throws.
				objKeys = new object[_hstRequestSent.Keys.Count];
				_hstRequestSent.Keys.CopyTo(objKeys, 0);

				foreach (object k in objKeys)
				{
					objRequest = _hstRequestSent[k] as McpRequest;
					if (objRequest != null)
					{
						// With SentTime 10:00:00, adding 20 s gives 10:00:20, so the request is
						// returned by the first check after 10:00:20.
						if (objRequest.SentTime.AddSeconds(_intSentRequestTimeout) < DateTime.Now)
						{
							objList.Add(objRequest);
							_hstRequestSent.Remove(k);
						}
					}
				}
			}
			return (McpRequest[])objList.ToArray(typeof(McpRequest));
		}

		private void _mthClearSentBuffer()
		{
			lock (_hstRequestSent.SyncRoot)
			{
				_hstRequestSent.Clear();
			}
		}

		/// <summary>
		/// Empties the buffer under its lock, then reports each entry outside the lock as a 998
		/// timeout unless it matches an exception.
		/// </summary>
		private void _mthDealWithSentBufferLeftOverCommand(object[] p_objExceptionList)
		{
			ArrayList objList=new ArrayList();
			McpMessage mcpMessage						= null;
			McpNetEventArgs objNetEventArgs	= null;
			lock (_hstRequestSent.SyncRoot)
			{
				foreach (object k in _hstRequestSent.Keys)
					objList.Add(_hstRequestSent[k]);
				_hstRequestSent.Clear();
			}
			for (int i=0; i<objList.Count; i++)
			{
				mcpMessage = objList[i] as McpMessage;
				if (mcpMessage==null)
					continue;
				if (_blnHitsExceptions(mcpMessage, p_objExceptionList))
				{
					continue;
				}
				else
				{
					if (!mcpMessage.IsResponse)
					{
						// Each buffered request becomes a synthetic 998 response with the request
						// attached, the same shape the live timeout check produces.
						objNetEventArgs=new McpNetEventArgs(new Mcp.McpResponse((McpRequest)mcpMessage, StatusCodeSendTimeout));
						objNetEventArgs.request=mcpMessage as McpRequest;
					}
					else
					{
						((McpResponse)mcpMessage).StatusCode=StatusCodeSendTimeout;
						objNetEventArgs=new McpNetEventArgs(mcpMessage);
					}
					_mthFireNetReveivedEvent(objNetEventArgs);
				}
			}
		}
		#endregion

		#region Clear all queues methods at one time
		/// <summary>
		/// Nothing is reported, so the order of the three clears does not matter.
		/// </summary>
		private void _mthClearAllQueue()
		{
			_mthClearSenderQueue();
			_mthClearReceiverQueue();
			_mthClearSentBuffer();
		}
		#endregion

		/// <summary>
		/// True when the message's Method equals any Method entry, or its Event equals any Event
		/// entry; entries of other types are ignored, and a null message or null list matches
		/// nothing. Example: { Method.ACK, Event.SMS_InputSMS } matches every ACK and every SMS
		/// input message.
		/// </summary>
		private bool _blnHitsExceptions(McpMessage p_objMcpMessage, object[] p_objExceptionList)
		{
			bool blnResult=false;
			if (p_objMcpMessage==null || p_objExceptionList==null)
				return blnResult;
			for (int i=0; i<p_objExceptionList.Length; i++)
			{
				if (p_objExceptionList[i] is Method)
				{
					if (p_objMcpMessage.Method==(Method)p_objExceptionList[i])
					{
						blnResult=true;
						break;
					}
				}
				else if (p_objExceptionList[i] is Event)
				{
					if (p_objMcpMessage.Event==(Event)p_objExceptionList[i])
					{
						blnResult=true;
						break;
					}
				}
			}
			return blnResult;
		}

        #region BusinessControl

        /// <summary>
        /// Shortcut that sends at normal priority.
        /// </summary>
        public void ServiceSender(Event p_enmEvent, McpBody p_objMcpBody, long p_lngCallID,string p_strToURI)
        {
            ServiceSender(p_enmEvent, p_objMcpBody, p_lngCallID, p_strToURI, false);
        }

        /// <summary>
        /// Builds a SERVICE request from the local user's Sid. Its CSeq comes from the GetSeqNO
        /// counter rather than from the caller.
        /// </summary>
        public void ServiceSender(Event p_enmEvent, McpBody p_objMcpBody, long p_lngCallID, string p_strToURI, bool p_blnHighPiority)
        {
            McpRequest objMcpRequest = new McpRequest(Method.SERVICE);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            // The To header is added only when the trimmed URI has two or more characters; a null,
            // empty or one-character URI sends the request without it.
            if (p_strToURI != null && p_strToURI.Trim().Length > 1)
                objMcpRequest.Headers.Add(new McpToHeader(p_strToURI.Trim()));
            objMcpRequest.Headers.Add(new McpEventHeader(p_enmEvent));
            objMcpRequest.Headers.Add(new McpCallIdHeader(p_lngCallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(this.GetSeqNO(), Mcp.Method.SERVICE));
            // A null body leaves whatever body the request was constructed with.
            if (p_objMcpBody != null)
                objMcpRequest.Body = p_objMcpBody;
            Send(objMcpRequest, p_blnHighPiority);
        }

        /// <summary>
        /// Answers with 200, echoing the call ID and CSeq; the Method passed as p_enmEvent labels
        /// the CSeq header.
        /// </summary>
        public void RspNotify(long p_logCallId, int p_intCSeq, Method p_enmEvent)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpCallIdHeader(p_logCallId));
            objMcpRequest.Headers.Add(new McpCSeqHeader(p_intCSeq, p_enmEvent));
            Send(objMcpRequest);
        }

        /// <summary>
        /// Same as the overload above plus a trimmed To header, so p_strToUri must not be null.
        /// </summary>
        public void RspNotify(long p_logCallId, int p_intCSeq, string p_strToUri, Method p_enmMethod)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpCallIdHeader(p_logCallId));
            objMcpRequest.Headers.Add(new McpCSeqHeader(p_intCSeq, p_enmMethod));
            objMcpRequest.Headers.Add(new McpToHeader(p_strToUri.Trim()));
            Send(objMcpRequest);
        }

        #endregion

        #region 事件发送BusinessControl

        /// <summary>
        /// Builds a SUBSCRIBE for login presence with a fixed CSeq of 1, adding Expires 0 when
        /// SubOrUnSub is false. The request is returned whether or not ExecultNow sent it, so a
        /// caller can send it later.
        /// </summary>
        public McpRequest Sub_Presence(long CallId, McpBody mcpBody, bool SubOrUnSub, bool ExecultNow)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.SUBSCRIBE);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpEventHeader(Zenmevio.Client.Net.Mcp.Event.LoginPresence));
            if (!SubOrUnSub)
                objMcpRequest.Headers.Add(new McpExpiresHeader(0));
            objMcpRequest.Headers.Add(new McpCallIdHeader(Convert.ToInt64(CallId)));
            objMcpRequest.Headers.Add(new McpCSeqHeader(1, Zenmevio.Client.Net.Mcp.Method.SUBSCRIBE));

            objMcpRequest.Body = mcpBody;
            if (ExecultNow)
                this.Send(objMcpRequest);

           return objMcpRequest;
        }
        #endregion

        #region MSG BusinessControl

        /// <summary>
        /// A null or empty toUri returns without sending. msg is trimmed, so it must not be null.
        /// </summary>
        public void SendSMS(long Callid, string toUri, string msg)
        {
            if (toUri == null || toUri == "")
                return;
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.MESSAGE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpEventHeader(Zenmevio.Client.Net.Mcp.Event.SMS_InputSMS));
            objMcpRequest.Headers.Add(new McpCallIdHeader(Callid));
            objMcpRequest.Headers.Add(new McpCSeqHeader(1, Zenmevio.Client.Net.Mcp.Method.MESSAGE));
            objMcpRequest.Body.Assign(msg.Trim());
            this.Send(objMcpRequest);
        }

       /// <summary>
       /// Like SendSMS, but with a text/plain content type and no Event header.
       /// </summary>
       public void MSG_SendOfflineMessage(string target_uri, long callID, string msg)
        {
            if (target_uri == null || target_uri == "")
                return;   
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.MESSAGE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(target_uri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(callID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(1, Zenmevio.Client.Net.Mcp.Method.MESSAGE));
            objMcpRequest.Headers.Add(new McpContentTypeHeader("text/plain"));
            objMcpRequest.Body.Assign(msg.Trim());
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Aliases share underlying values: IM and IM_SESSION equal Message, and IVR and VECHAT
        /// equal VoiceChat, so a comparison with Message also matches IM.
        /// </summary>
        public enum SessionType
        {
            Message,
            Group,
            VoiceChat,
            PGGroup,
            IM = Message,
            IM_SESSION = Message,
            IVR = VoiceChat,
            VECHAT = VoiceChat
        }

        /// <summary>
        /// The INVITE body carries the local user's URI plus the local address and port recorded on
        /// Connected, so Connected must have been reported first. Message gets a one-to-one body
        /// and VoiceChat a body listing user_list; Group and PGGroup keep the body the request was
        /// constructed with.
        /// </summary>
        public void INVITE_IM(string targetURI, string[] user_list, long CallID, int CSeq, SessionType type)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.INVITE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);

            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(targetURI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.INVITE));
            objMcpRequest.Headers.Add(new McpContentTypeHeader("application/sdp"));
            if (type == SessionType.Message)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
            else if (type == SessionType.VoiceChat)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, user_list, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
            objMcpRequest.eCommandID = Zenmevio.Client.Net.Mcp.CommandID.StartSingleChat;//invite
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Same as INVITE_IM, plus a VoiceClip Support header and a different command ID.
        /// </summary>
        public void INVITE_IM_WithVoiceClip(string targetURI, string[] user_list, long CallID, int CSeq, SessionType type)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.INVITE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);

            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(targetURI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpSupportHeader("VoiceClip"));
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.INVITE));
            objMcpRequest.Headers.Add(new McpContentTypeHeader("application/sdp"));
            if (type == SessionType.Message)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
            else if (type == SessionType.VoiceChat)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, user_list, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
            objMcpRequest.eCommandID = Zenmevio.Client.Net.Mcp.CommandID.StartSingleChatWithVoiceClip;//invite
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Answers an INVITE. For VoiceChat, a body listing source_URI is set first; a 200 then
        /// replaces the body, for VoiceChat with an empty user list. So a non-200 VoiceChat answer
        /// names source_URI, while a 200 names nobody.
        /// </summary>
        public void INVITE_RSP(int status_code, string source_URI, long callID, int cseq, SessionType type)
        {
            McpResponse objMcpRequest = new McpResponse(status_code);
            objMcpRequest.Headers.Add(new McpFromHeader(source_URI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(callID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.INVITE));
            if (type == SessionType.VoiceChat)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, new string[] { source_URI }, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());


            // This if has no braces and governs the whole following if/else chain, so non-200
            // statuses skip both replacements.
            if (status_code == 200)
                if (type == SessionType.Message)
                    objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
                else if (type == SessionType.VoiceChat)
                {
                    string[] empty = new string[0];
                    objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, empty, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
                }
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Identical to the five-argument overload except that bVoiceClip adds a VoiceClip Support
        /// header.
        /// </summary>
        public void INVITE_RSP(int status_code, string source_URI, long callID, int cseq, SessionType type, bool bVoiceClip)
        {
            McpResponse objMcpRequest = new McpResponse(status_code);

            if (bVoiceClip)
            {
                objMcpRequest.Headers.Add(new McpFromHeader(source_URI.Trim()));
                objMcpRequest.Headers.Add(new McpCallIdHeader(callID));
                objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.INVITE));
                objMcpRequest.Headers.Add(new McpSupportHeader("VoiceClip"));
            }
            else
            {
                objMcpRequest.Headers.Add(new McpFromHeader(source_URI.Trim()));
                objMcpRequest.Headers.Add(new McpCallIdHeader(callID));
                objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.INVITE));
            }

            if (type == SessionType.VoiceChat)
                objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, new string[] { source_URI }, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());


            if (status_code == 200)
                if (type == SessionType.Message)
                    objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
                else if (type == SessionType.VoiceChat)
                {
                    string[] empty = new string[0];
                    objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Invite_ivr_uac(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri, empty, _serverInfo.LocalIPEndPoint.Address.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
                }
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Answers a MESSAGE with 200, putting the sender's trimmed URI in the From header.
        /// </summary>
        public void MSG_RSP(string toUri, long callid, int cseq)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(callid));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.MESSAGE));

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// The CSeq is supplied by the caller. The CANCEL is buffered like any non-ACK request and
        /// can time out with 998.
        /// </summary>
        public void CANCEL_IM(string target_URI, long CallID, int Cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.CANCEL, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(target_URI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(Cseq, Zenmevio.Client.Net.Mcp.Method.CANCEL));
            this.Send(objMcpRequest);


        }

        /// <summary>
        /// Puts the local Sid in From and the target in To, and passes the domain to the
        /// constructor, unlike ACK_IM_UAS.
        /// </summary>
        public void ACK_IM_UAC(string target_URI, long CallID, int Cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.ACK, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(target_URI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(Cseq, Zenmevio.Client.Net.Mcp.Method.ACK));
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Passes the local Sid as the constructor's second argument and the target as From, with
        /// no To header.
        /// </summary>
        public void ACK_IM_UAS(string target_URI, long CallID, int Cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.ACK, ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid);
            objMcpRequest.Headers.Add(new McpFromHeader(target_URI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(Cseq, Mcp.Method.ACK));
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// A null or empty toSip returns without sending. The body builder takes its arguments as
        /// filename, size, url, desc, not in parameter order.
        /// </summary>
        public void MSG_SendWapPush(string toSip, long CallID, string filename, string url, string size, string desc)
        {
            if (toSip == null || toSip == "")
                return;
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.MESSAGE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toSip.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(1, Mcp.Method.MESSAGE));
            objMcpRequest.Headers.Add(new McpEventHeader(Event.MSG_WAPPUSH));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Msg_ShareContent(filename, size,url,desc);
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// The Support header selects SaveHistory or DisableSaveHistory. msg is assigned untrimmed,
        /// unlike in SendSMS.
        /// </summary>
        public void MSG_SendMSG(string toSip,bool SaveHistory , string msg, long CallID, int CSeq)
        {
            if (toSip == null || toSip == "")
                return;
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.MESSAGE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toSip.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            if (SaveHistory)
                objMcpRequest.Headers.Add(new McpSupportHeader("SaveHistory"));
            else
                objMcpRequest.Headers.Add(new McpSupportHeader("DisableSaveHistory"));
           
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Mcp.Method.MESSAGE));
            objMcpRequest.Headers.Add(new McpContentTypeHeader("text/plain"));
            objMcpRequest.Body.Assign(msg);

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Ends a session using the caller's CSeq; the BYE is buffered and paired with its final
        /// response.
        /// </summary>
        public void BYE_IM_UAC(string target_URI, long callID, int Cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.BYE, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(target_URI.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(callID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(Cseq, Mcp.Method.BYE));
            this.Send(objMcpRequest);
        }

        #endregion

        #region ShareContent

        /// <summary>
        /// Sends an INFO to the session starter whose body lists uri_list.
        /// </summary>
        public void UpgradeSession(string starter_uri,string[] uri_list, long CallID, int cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.INFO, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(starter_uri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Mcp.Method.INFO));

            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.UpgradeSession(uri_list);
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// The CSeq comes from ToolsUtility.GetFileID() instead of a parameter, and the builder
        /// takes url before fileID.
        /// </summary>
        public void SendInfoCancelShareContent(string toUri, long CallID, string fileID,string url)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.INFO, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(ToolsUtility.GetFileID(), Mcp.Method.INFO));

            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.INFO_CancelShareContent_UAC(url, fileID);
            objMcpRequest.eCommandID = CommandID.RejectShareContent;

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Uses the same GetFileID CSeq source; the body describes a GPRSPush transfer of the named
        /// file.
        /// </summary>
        public void ShareContent(string toUri, long CallID, string filename, string size, string url)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.INFO, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(ToolsUtility.GetFileID(), Mcp.Method.INFO));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.Info_ShareContent_UAC(TransmitType.GPRSPush, filename, size, url);
            objMcpRequest.eCommandID = CommandID.ShareContent;

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Sends an OPTIONS naming ShareContent. The body is built from LocalIPEndPoint (its full
        /// text twice, then its port), so Connected must have been reported.
        /// </summary>
        public void ShareContentOption(string toUri, long CallID, int cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.OPTIONS, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            objMcpRequest.Headers.Add(new McpSupportHeader("ShareContent"));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.ShareContentOptions(_serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());
            objMcpRequest.eCommandID = CommandID.Start_Transport;

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Answers a share-content OPTIONS with 200 and the same local-endpoint body the request
        /// carries.
        /// </summary>
        public void SendShareContentOption(string toUri, long CallID, int CSeq)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            objMcpRequest.Headers.Add(new McpSupportHeader("ShareContent"));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.ShareContentOptions(_serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Same as SendShareContentOption, but with status 420.
        /// </summary>
        public void SendShareContentOption_OptionNotSupported(string toUri, long CallID, int CSeq)
        {
            McpResponse objMcpRequest = new McpResponse(420);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            objMcpRequest.Headers.Add(new McpSupportHeader("ShareContent"));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.ShareContentOptions(_serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());

            this.Send(objMcpRequest);
        }
        /// <summary>
        /// Answers any request with 200, echoing its call ID, CSeq and method. Its Support header
        /// is copied only when present and non-empty.
        /// </summary>
        public void SendOptionResponse(McpRequest request)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri));
            objMcpRequest.Headers.Add(new McpCallIdHeader(request.CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(request.CSeqNumber, request.Method));
            // A missing or empty Support value leaves the response without a Support header.
            if (request.McpSupportHeader != null && request.McpSupportHeader.Value.Length > 0)
                objMcpRequest.Headers.Add(new McpSupportHeader(request.McpSupportHeader.Value));

            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Same as SendShareContentOption, but with status 405.
        /// </summary>
        public void SendShareContentOption_MethodNotAllowed(string toUri, long CallID, int CSeq)
        {
            McpResponse objMcpRequest = new McpResponse(405);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            objMcpRequest.Headers.Add(new McpSupportHeader("ShareContent"));
            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.ShareContentOptions(_serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.ToString(), _serverInfo.LocalIPEndPoint.Port.ToString());

            this.Send(objMcpRequest);
        }
        
        #endregion

        #region VoiceClip

        /// <summary>
        /// Sends an OPTIONS offering voice clips, with the codec list and size strings passed to
        /// the builder as given.
        /// </summary>
        public void SendOption_VoiceClip_UAC(string toUri, long CallID, int CSeq)
        {
            VoiceClipBuilder.OptionsVoiceClipBuilder ovclippbuidler = new VoiceClipBuilder.OptionsVoiceClipBuilder("amr515;gsm610", "1024");
            Mcp.McpRequest msg = new McpRequest(Zenmevio.Client.Net.Mcp.Method.OPTIONS, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            msg.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            msg.Headers.Add(new McpToHeader(toUri.Trim()));
            msg.Headers.Add(new McpCallIdHeader(CallID));
            msg.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            msg.Headers.Add(new McpSupportHeader("VoiceClip"));
            msg.Body = ovclippbuidler.ToGetRequestMcpBody();
            msg.eCommandID = CommandID.VoiceClipOptions;
            this.Send(msg);
        }

        /// <summary>
        /// Answers a voice-clip OPTIONS with 200; toFrom goes into From untrimmed.
        /// </summary>
        public void SendOption_VoiceClip_Resp_UAS(string toFrom, long CallID, int CSeq)
        {
            Zenmevio.Client.Net.App.VoiceClipBuilder.OptionsVoiceClipBuilder ovclippbuidler = new VoiceClipBuilder.OptionsVoiceClipBuilder("amr515;gsm610", "1024");
            
            Mcp.McpResponse msg = new McpResponse(200);
            msg.Headers.Add(new McpFromHeader(toFrom));
            msg.Headers.Add(new McpCallIdHeader(CallID));
            msg.Headers.Add(new McpSupportHeader("VoiceClip"));
            msg.Headers.Add(new McpCSeqHeader(CSeq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            msg.Body = ovclippbuidler.ToGetResponseMcpBody_UAS();
            this.Send(msg);
        }

        /// <summary>
        /// Sends an INFO carrying a voice-clip GPRSPush body, with its CSeq taken from GetFileID.
        /// </summary>
        public void SendVoiceClipInfo(string toUri, long CallID, string filename, string size, string url)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.INFO, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpToHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(ToolsUtility.GetFileID(), Mcp.Method.INFO));

            objMcpRequest.Body = Zenmevio.Client.Net.App.VoiceClipBuilder.InfoVoiceClipBuilder.ToGetRequestMcpBody(TransmitType.GPRSPush, filename, size, url);

            objMcpRequest.eCommandID = CommandID.SendVoiceClipGPRS_Url;

            this.Send(objMcpRequest);
        }


        #endregion

        #region VoiceChat session control

        /// <summary>
        /// Sends a SERVICE with the StartIVR event and a fixed CSeq of 0. BeginDate is formatted by
        /// DateTime.ToString, so the text follows the current culture.
        /// </summary>
        public void StartVoiceChat(long callID, DateTime BeginDate, string[] Sids)
        {
            McpRequest objMcpRequest = new McpRequest(Mcp.Method.SERVICE);
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpEventHeader(Event.StartIVR));
            objMcpRequest.Headers.Add(new McpCallIdHeader((callID)));
            objMcpRequest.Headers.Add(new McpCSeqHeader(0, Mcp.Method.SERVICE));

            objMcpRequest.Body = McpRequestBuilder.objRequestBuilder.StartVoiceChat(BeginDate.ToString(), Sids);
            this.Send(objMcpRequest);
        }

        #endregion

		#region KeepAlive
        /// <summary>
        /// Sends an INFO keep-alive with toUri untrimmed, a body from KeepAliveBuilder and a
        /// caller-supplied CSeq.
        /// </summary>
        public void Info_KeepAlive_UAC(string toUri, long CallID, int cseq)
        {
            McpRequest objMcpRequest = new McpRequest(Zenmevio.Client.Net.Mcp.Method.INFO, ToolsUtility._MyUserInfoConfig.userInfo.contact._Domain);
            objMcpRequest.Headers.Add(new McpToHeader(toUri));
            objMcpRequest.Headers.Add(new McpFromHeader(ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Mcp.Method.INFO));
            objMcpRequest.Body = KeepAliveBuilder.ToGetRequestMcpBody();
            objMcpRequest.eCommandID = CommandID.KeepAlive;
            this.Send(objMcpRequest);
        }
		#endregion

        /// <summary>
        /// Answers an INFO with 200, echoing the call ID and CSeq.
        /// </summary>
        public void INFO_RSP_IM_UAS(string toUri, long CallID, int cseq)
        {
            McpResponse objMcpRequest = new McpResponse(200);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Mcp.Method.INFO));
            this.Send(objMcpRequest);
        }

        /// <summary>
        /// Answers a keep-alive OPTIONS with 420, naming KeepAlive in its Support header.
        /// </summary>
        public void OPTIONS_RSP_KeepAlive_UAS_NotSupported(string toUri, long CallID, int cseq)
        {
            McpResponse objMcpRequest = new McpResponse(420);
            objMcpRequest.Headers.Add(new McpFromHeader(toUri.Trim()));
            objMcpRequest.Headers.Add(new McpCallIdHeader(CallID));
            objMcpRequest.Headers.Add(new McpCSeqHeader(cseq, Zenmevio.Client.Net.Mcp.Method.OPTIONS));
            objMcpRequest.Headers.Add(new McpSupportHeader("KeepAlive"));
            this.Send(objMcpRequest);
        }

    }
}
