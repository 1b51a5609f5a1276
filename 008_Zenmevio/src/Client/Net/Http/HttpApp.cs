/*
 * Queues outgoing HTTP work items and processes them one at a time on a single thread-pool worker.
 * The worker passes each item by its HttpEventType to the matching HttpClient call, with a timeout
 * chosen per kind. It saves downloaded files where needed and reports each result through
 * HaveHttpRequestResult on a separate pool thread. Activate clears the queue and starts the
 * worker. Deactivate clears the active flag and blocks until the worker finishes its current
 * request and fails the leftover items with BadGateway. The queue, the active flag and the
 * cancelled file IDs are shared between callers and the worker, each behind a lock.
 */
#region

using System;
using System.Collections;
using System.Net;
using System.Threading;
using Zenmevio.Client.Mobile.Utility;

#endregion

namespace Zenmevio.Client.Net.Http
{
    #region HttpApp Class

    public class HttpApp
    {
        #region Constants

        /// <summary>
        /// The worker sleeps this many milliseconds between queue polls when nothing can be
        /// dequeued.
        /// </summary>
        private const int _intThreadSleepTime = 300;
        /// <summary>
        /// An on-hold item is handed to the worker only while fewer than this many seconds have
        /// passed since its SendTime, which EnQueue sets.
        /// </summary>
        private const int _intOnHoldTimeOut = 30; //OnHold命令等待超时(秒)
        /// <summary>
        /// Timeouts in milliseconds: 20 s for normal requests, 180 s for file transfers, 40 s for
        /// sign-in and the address-book count.
        /// </summary>
        private const int _TIMEOUT = 20000;
        private const int _FILETIMEOUT = 180000;
        private const int _SSITIMEOUT = 40000;

        #endregion

        #region Instances

        /// <summary>
        /// HttpRequestResult事件
        /// </summary>
        public event HttpRequestResultHandler HaveHttpRequestResult;
        

        /// <summary>
        /// 线程状态
        /// </summary>
        private readonly ManualResetEvent _objManualResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// 线程状态
        /// </summary>
        private bool _blnActive = false;

        /// <summary>
        /// 线程状态锁
        /// </summary>
        private readonly object _objActiveLocker = new object();

        /// <summary>
        /// 发送列表
        /// </summary>
        private readonly ArrayList _arlSendingList = new ArrayList();

        /// <summary>
        /// 取消ID列表
        /// </summary>
        private readonly ArrayList _CancelIDArr = new ArrayList();

        #endregion

        /// <summary>
        /// One client instance serves every request, and within this class only the worker thread
        /// calls it.
        /// </summary>
        private readonly HttpClient _httpClient;
        #region Constructor

        /// <summary>
        /// v2.0 Http消息管理类。
        /// </summary>
        public HttpApp()
        {
            _httpClient = new HttpClient();
        }
        #endregion

        /// <summary>
        /// 线程状态
        /// </summary>
        public bool Active
        {
            get
            {
                var blnResult = false;

                // The lock pairs with _mthSetActiveStage, so the worker loop sees a Deactivate
                // call made on another thread.
                lock (_objActiveLocker)
                {
                    blnResult = _blnActive;
                }

                return blnResult;
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void Activate()
        {
            // Returns early when the worker is already running, so a second worker is not started.
            if (Active)
            {
                return;
            }

            ToolsUtility.LogWriter("HttpApp.SendingThread", "_objManualResetEvent.Reset()");
            // Items queued while the app was inactive are dropped here without any result event.
            _mthClearQueue();
            _mthSetActiveStage(true);

            // The worker runs on a pool thread and loops until Active turns false.
            ThreadPool.QueueUserWorkItem(_mthSendingThreaProc);
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Deactivate()
        {
            if (!Active)
            {
                return;
            }

            // The worker checks Active only between items. It therefore stops after the request in
            // progress, which can run until its timeout, up to 180 s for files.
            _mthSetActiveStage(false);

            ToolsUtility.LogWriter("HttpApp.SendingThread", "_objManualResetEvent.WaitOne()");
            // The event starts signalled; the worker resets it when it begins and sets it when it
            // ends. This wait returns once the worker has finished, including its leftover
            // handling.
            _objManualResetEvent.WaitOne();
        }

        /// <summary>
        /// 获取数据项
        /// </summary>
        /// <returns>数据项</returns>
        private SendItemClass _objDeQueue()
        {
            SendItemClass objSendItem = null;
            SendItemClass objTempSendItem = null;

            lock (_arlSendingList.SyncRoot)
            {
                // The list is scanned from the front under its lock. An item not on hold is taken
                // whatever its status. An on-hold item is taken only within _intOnHoldTimeOut
                // seconds of SendTime and is then switched to Pending. For example, an item queued
                // at t and checked at t+20 s is taken, while at t+40 s it stays in the list and is
                // skipped.
                for (var i = 0; (i < _arlSendingList.Count) && (objSendItem == null); i++)
                {
                    objTempSendItem = _arlSendingList[i] as SendItemClass;
                    // Entries that are not SendItemClass are skipped.
                    if (objTempSendItem == null)
                    {
                        continue;
                    }

                    var enmStatus = objTempSendItem.status;

                    if (enmStatus == SendItemStatus.onhold)
                    {
                        if (objTempSendItem.SendTime.AddSeconds(_intOnHoldTimeOut) > DateTime.Now)
                        {
                            objTempSendItem.status = SendItemStatus.Pending;
                            objSendItem = objTempSendItem;
                        }
                    }
                    else
                    {
                        objSendItem = objTempSendItem;
                    }
                }

                if (objSendItem != null)
                {
                    // Removal happens under the same lock as the scan, so no item is handed out
                    // twice.
                    _arlSendingList.Remove(objSendItem);
                }
            }

            return objSendItem;
        }

        /// <summary>
        /// 设置线程状态
        /// </summary>
        /// <param name="p_blnStage">线程状态</param>
        private void _mthSetActiveStage(bool p_blnStage)
        {
            lock (_objActiveLocker)
            {
                _blnActive = p_blnStage;
            }
        }

        /// <summary>
        /// 发送队列入队方法A
        /// </summary>
        /// <param name="p_objSendItem">
        /// The param _objSendItem.
        /// </param>
        public void EnQueue(SendItemClass p_objSendItem)
        {
            if (p_objSendItem == null)
            {
                return;
            }

            // Non-priority items go to the back of the queue.
            EnQueue(p_objSendItem, false);
        }

        /// <summary>
        /// 发送队列入队方法B
        /// </summary>
        /// <param name="p_objSendItem">
        /// The param _objSendItem.
        /// </param>
        /// <param name="p_blnPiority">
        /// The param _blnPiority.
        /// </param>
        public void EnQueue(SendItemClass p_objSendItem, bool p_blnPiority)
        {
            if (p_objSendItem == null)
            {
                return;
            }
            // SendTime records when the item was enqueued, and the on-hold timeout counts from
            // that moment.
            p_objSendItem.SendTime = DateTime.Now;

            if (p_blnPiority)
            {
                lock (_arlSendingList.SyncRoot)
                {
                    // Priority items go to the front, where the dequeue scan reaches them first.
                    _arlSendingList.Insert(0, p_objSendItem);
                }
            }
            else
            {
                lock (_arlSendingList.SyncRoot)
                {
                    _arlSendingList.Add(p_objSendItem);
                }
            }
        }

        /// <summary>
        /// 取消正在发送的数据
        /// </summary>
        /// <param name="p_intFileID">文件标识</param>
        /// <returns>数据项</returns>
        public bool Cancel(int p_intFileID)
        {
            lock (_CancelIDArr.SyncRoot)
            {
                // Only the ID is recorded, and the request itself still runs. The next result
                // whose item has this fileid is dropped, and the ID is removed. Adding the same ID
                // twice suppresses two results.
                _CancelIDArr.Add(p_intFileID);
            }

            // The method always returns true.
            return true;
        }

        /// <summary>
        /// 取消正在发送的数据
        /// </summary>
        /// <param name="p_objSendItem">
        /// The param _objSendID.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Cancel(SendItemClass p_objSendItem)
        {
            var blnResult = false;

            if (p_objSendItem == null)
            {
                return blnResult;
            }

            lock (_arlSendingList.SyncRoot)
            {
                // Only items still waiting in the queue can be marked, so once the worker has
                // taken an item this returns false. A Canceled item is not Pending, so when it is
                // dequeued no request is made for it.
                if (_arlSendingList.Contains(p_objSendItem))
                {
                    p_objSendItem.status = SendItemStatus.Canceled;
                    blnResult = true;
                }
            }

            return blnResult;
        }

        #region 线程工作者方法

        #region DealWithLeftOverCommand 线程方法

        /// <summary>
        /// 处理清空消息队列里还没处理的方法
        /// </summary>
        public void DealWithLeftOverCommand(HttpEventType[] p_enmArrExceptionHttpEventType)
        {
            // This runs synchronously on the caller's thread, not on the worker.
            _mthDealWithLeftOverCommandThreadProc(p_enmArrExceptionHttpEventType);
        }

        #endregion DealWithLeftOverCommand 线程方法

        #region ClearCommand 线程方法

        /// <summary>
        /// 清空消息队列里还没处理的方法
        /// </summary>
        public void ClearCommand()
        {
            // Pending items are discarded without any result event.
            _mthClearQueue();
        }

        #endregion ClearCommand 线程方法

        #region UploadFileOptionResult 线程方法

        /// <summary>
        /// 上传文件选项响应
        /// </summary>
        /// <param name="p_strToUri">Http传输URI</param>
        /// <param name="p_strSize">文件大小</param>
        public void UploadFileOptionResult(string p_strToUri, string p_strSize)
        {
            if (p_strToUri == null || p_strSize == null || p_strToUri.Trim().Length < 1 || p_strSize.Trim().Length < 1)
            {
                return;
            }

            SendItemClass objSendItem = null;

            lock (_arlSendingList.SyncRoot)
            {
                for (var i = 0; i < _arlSendingList.Count; i++)
                {
                    objSendItem = _arlSendingList[i] as SendItemClass;

                    // Only on-hold uploads are matched, on uri ignoring case and surrounding
                    // spaces. Every match in the queue is updated, not just the first.
                    if (objSendItem != null && objSendItem.uri != null &&
                        objSendItem.type == HttpEventType.UploadFile &&
                        objSendItem.status == SendItemStatus.onhold &&
                        objSendItem.uri.Trim().ToUpper() == p_strToUri.Trim().ToUpper())
                    {
                        // p_strSize is multiplied by 1024 before it is compared with Size. For
                        // example, "2" gives 2048, so an item of Size 2000 becomes Pending and one
                        // of Size 3000 becomes FileSizeTooLarge. A Pending item is then taken by
                        // the dequeue scan regardless of the on-hold timeout. A non-numeric size
                        // makes Convert.ToInt64 throw.
                        if ((Convert.ToInt64(p_strSize)*1024) >= (Convert.ToInt64(objSendItem.Size)))
                        {
                            objSendItem.status = SendItemStatus.Pending;
                        }
                        else
                        {
                            objSendItem.status = SendItemStatus.FileSizeTooLarge;
                        }
                    }
                }
            }
        }

        #endregion UploadFileOptionResult 线程方法

        /// <summary>
        /// 清空队列
        /// </summary>
        private void _mthClearQueue()
        {
            lock (_arlSendingList.SyncRoot)
            {
                _arlSendingList.Clear();
            }
        }

        /// <summary>
        /// 触发HttpRequestResult事件
        /// </summary>
        /// <param name="p_objRequestResult">HTTP获取数据项</param>
        private void _mthFireHttpEvent(RequestResult p_objRequestResult)
        {
            // With no subscribers nothing is queued, and the result is dropped.
            if (this.HaveHttpRequestResult == null)
            {
                return;
            }

            // Each result gets its own pool thread, so handlers can run concurrently and in any
            // order relative to each other.
            ThreadPool.QueueUserWorkItem(_mthFireHttpEventThreadProc, p_objRequestResult);
        }

        #region _mthFireHttpEventThreadProc 线程方法

        /// <summary>
        /// 触发HttpRequestResult时间线程方法
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        private void _mthFireHttpEventThreadProc(object state)
        {
            // The subscriber check is repeated because handlers may have been removed between
            // queuing and running.
            if (this.HaveHttpRequestResult == null)
            {
                return;
            }

            var objResult = state as RequestResult;

            // This covers results without an item, including the null result the worker passes on
            // for items that were not Pending.
            if (objResult == null || objResult.sendItem == null)
            {
                ToolsUtility.LogWriter("_mthFireHttpEventThreadProc", "objResult Or objResult.SendItem is null");
                return;
            }

            // A result for a cancelled fileid consumes one matching ID and is not raised.
            if (_CancelIDArr.IndexOf(objResult.sendItem.fileid) > -1)
            {
                lock (_CancelIDArr.SyncRoot)
                {
                    _CancelIDArr.Remove(objResult.sendItem.fileid);
                }

                return;
            }

            this.HaveHttpRequestResult(objResult.sendItem, objResult);
        }

        #endregion _mthFireHttpEventThreadProc 线程方法

        /// <summary>
        /// Set Portrait种类6
        /// Type:6
        /// </summary>
        /// <param name="RequestUrl">
        /// The request url.
        /// </param>
        /// <param name="images">
        /// The images.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The <see cref="RequestResult"/>.
        /// </returns>
        private RequestResult SetPortrait(string RequestUrl, byte[] images, ImageType type)
        {
            var strContentType = "";

            // ImageType is mapped to a MIME type, and unknown values are sent as image/jpeg.
            switch (type)
            {
                case ImageType.Bmp:
                    strContentType = "image/bmp";
                    break;
                case ImageType.Gif:
                    strContentType = "image/gif";
                    break;
                case ImageType.Jpeg:
                    strContentType = "image/jpeg";
                    break;
                case ImageType.Png:
                    strContentType = "image/png";
                    break;
                default:
                    strContentType = "image/jpeg";
                    break;
            }

            // The raw image bytes are posted with the normal 20-second timeout.
            return _httpClient.PostMessageWithSSIC(RequestUrl, images, strContentType, _TIMEOUT);
        }

        #region _mthSendingThreaProc

        /// <summary>
        /// 数据发送线程。
        /// </summary>
        private void _mthSendingThreaProc(object p_objState)
        {
            // Reset makes a later Deactivate block until the Set at the end of this method.
            this._objManualResetEvent.Reset();

            SendItemClass objSendItem = null;
            RequestResult objResult = null;

            while (this.Active)
            {
                objSendItem = this._objDeQueue();

                if (objSendItem == null)
                {
                    // When nothing can be taken, the worker sleeps briefly instead of spinning.
                    Thread.Sleep(_intThreadSleepTime);
                    continue;
                }

                objResult = null;
                // Every dequeue is counted, including those that end with no request.
                objSendItem.SentCount++;

                try
                {
                    // An empty or whitespace URL yields a BadRequest result without any network
                    // call.
                    if (objSendItem.RequestUrl == null || objSendItem.RequestUrl.Trim().Length < 1)
                    {
                        objResult = new RequestResult();
                        objResult.sendItem = objSendItem;
                        objResult.StatusCode = HttpStatusCode.BadRequest;
                    }
                    else if (objSendItem.status == SendItemStatus.Pending)
                    {
                        switch (objSendItem.type)
                        {
                            case HttpEventType.MakeCallRequest:
                                objResult = _httpClient.PostMessageWithSSIC(objSendItem.RequestUrl, "", "", _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.DownLoadVoiceClipFile:
                                objResult = _httpClient.GetVoiceClipFile(objSendItem.RequestUrl, "", "", _FILETIMEOUT);

                                // On OK the bytes are written to DefaultVoiceClipPath plus
                                // FileName, and that path is stored in url. Any other status is
                                // replaced with BadGateway, so handlers see one failure code for
                                // downloads.
                                if (objResult.StatusCode == HttpStatusCode.OK)
                                {
                                    objSendItem.url = ToolsUtility.DefaultVoiceClipPath + objSendItem.FileName;

                                    ToolsUtility.ioManager.WriteInfoToFile(objSendItem.url, objResult.buffer);
                                }
                                else
                                {
                                    objResult.StatusCode = HttpStatusCode.BadGateway;
                                }

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.DownLoadFile:
                                objResult = _httpClient.PostMessageWithSSIC(objSendItem.RequestUrl, "", "", _FILETIMEOUT);

                                if (objResult.StatusCode == HttpStatusCode.OK)
                                {
                                    // The name returned by GetFileName replaces FileName and,
                                    // joined to the folder, becomes url, so handlers get the path
                                    // that was written.
                                    objSendItem.FileName = ToolsUtility.ioManager.GetFileName(ToolsUtility.DefaultFolderPath, objSendItem.FileName);

                                    objSendItem.url = ToolsUtility.DefaultFolderPath + objSendItem.FileName;

                                    ToolsUtility.ioManager.WriteInfoToFile(objSendItem.url, objResult.buffer);
                                }
                                else
                                {
                                    // As with voice clips, any non-OK download status is reported
                                    // as BadGateway.
                                    objResult.StatusCode = HttpStatusCode.BadGateway;
                                }

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GetAppUpdate:
                                // The target path is built from m_sCabFilePath and a fixed file
                                // name, passed to DownLoadCabFile and kept in url for the handler.
                                objSendItem.url = ToolsUtility.m_sCabFilePath + "FetionUpdateSetup.cab";

                                objResult = _httpClient.DownLoadCabFile(objSendItem.RequestUrl, objSendItem.url, _FILETIMEOUT);

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.ActivateEvent:
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GetConfig:
                            case HttpEventType.OperateEvent:
                                objResult = _httpClient.PostMessage(objSendItem.RequestUrl, objSendItem.RequestPostData, "text/xml", _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GetSsiCode:
                            case HttpEventType.GetAddressBookCountEvent:
                                // Both of these kinds use the longer 40-second timeout.
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _SSITIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.SubscribeEvent:
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.SendSmsEvent:
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GetPortrait:
                                objResult = _httpClient.GetPortrait(objSendItem.RequestUrl, objSendItem.uri, objSendItem.FileName, _FILETIMEOUT);

                                if (objResult.StatusCode == HttpStatusCode.OK)
                                {
                                    try
                                    {
                                        // The bitmap is decoded and saved only when a ThumbNailCrc
                                        // is given. An OK result without one is passed on with
                                        // nothing stored.
                                        if (objResult.StatusCode == HttpStatusCode.OK && objSendItem.ThumbNailCrc != null &&
                                            objSendItem.ThumbNailCrc.Trim().Length > 0)
                                        {
                                            objSendItem.ThumbNail = new System.Drawing.Bitmap(new System.IO.MemoryStream(objResult.buffer));
                                            objSendItem.url = ToolsUtility.ioManager.SavePortrait(objSendItem.uri, objSendItem.ThumbNailCrc, objResult.buffer, (System.Drawing.Bitmap)objSendItem.ThumbNail);
                                        }
                                    }
                                    catch
                                    {
                                        // A decode or save failure clears ThumbNail and turns the
                                        // result into BadGateway. The event is still raised,
                                        // rather than the outer catch dropping the item.
                                        objSendItem.ThumbNail = null;
                                        objResult.StatusCode = HttpStatusCode.BadGateway;
                                    }
                                }

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.SetPortrait:
                                // For this type, FileName carries the ImageType as its integer
                                // value and FileStream holds the image bytes. A non-numeric
                                // FileName throws into the outer catch, so no result event is
                                // raised.
                                objResult = SetPortrait(objSendItem.RequestUrl, objSendItem.FileStream, (ImageType)int.Parse(objSendItem.FileName));

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.SetPersonalInfo:
                            case HttpEventType.SetPresenceEvent:
                                objResult = _httpClient.PostMessageWithSSIC(objSendItem.RequestUrl, objSendItem.RequestPostData, "text/xml", _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.Subscribe:
                            case HttpEventType.SendSMSEvent:
                                // These are form-encoded POSTs, unlike the text/xml posts above.
                                objResult = _httpClient.PostMessage(objSendItem.RequestUrl, objSendItem.RequestPostData, "application/x-www-form-urlencoded; charset=utf-8", _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GeneralGetInfo:
                            case HttpEventType.GetGroupCategory:
                            case HttpEventType.GetDynamicStatusEvent:
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.UploadFile:
                                {
                                    HttpWebRequestHelper httpUtility = new HttpWebRequestHelper();

                                    // The helper builds the multipart body, and ContentType is
                                    // read from that same helper instance. The size argument is
                                    // the raw file's length, not the length of DataBuff.
                                    byte[] DataBuff = httpUtility.CreateFieldData("UploadFile", objSendItem.FileName, "image/bmp", objSendItem.FileStream);
                                    objResult = _httpClient.UploadShareContent(objSendItem.RequestUrl, DataBuff, httpUtility.ContentType, objSendItem.FileStream.Length, _FILETIMEOUT);
                                    objResult.sendItem = objSendItem;
                                    objSendItem.status = SendItemStatus.Sent;
                                }
                                break;
                            case HttpEventType.UploadVoiceClipFile:
                                {
                                    HttpWebRequestHelper httpUtility = new HttpWebRequestHelper();

                                    // This follows the UploadFile pattern, with an audio part type
                                    // and the item's sid passed along.
                                    byte[] DataBuff = httpUtility.CreateFieldData("UploadFile", objSendItem.FileName, "audio/wav;type=pcm", objSendItem.FileStream);
                                    objResult = _httpClient.UploadVoiceClip(objSendItem.RequestUrl, objSendItem.sid, DataBuff, httpUtility.ContentType, objSendItem.FileStream.Length, _FILETIMEOUT);
                                    objResult.sendItem = objSendItem;
                                    objSendItem.status = SendItemStatus.Sent;
                                }
                                break;
                            case HttpEventType.GetUserPresenceEvent:
                                objResult = _httpClient.GetMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;

                            case HttpEventType.GetGroupPortrait:
                            case HttpEventType.GetPortraitInHomePage:
                                // Unlike GetPortrait, these results are passed on without decoding
                                // or saving.
                                objResult = _httpClient.GetPortrait(objSendItem.RequestUrl, objSendItem.uri, objSendItem.FileName, _FILETIMEOUT);

                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            case HttpEventType.GetInfoImageList:
                            case HttpEventType.GetInfoChannelList:
                            case HttpEventType.GetInfoCatalog:
                            case HttpEventType.GetInfoBody:
                                // The four news-info kinds share GetNewsInfoMessage with the
                                // normal timeout.
                                objResult = _httpClient.GetNewsInfoMessage(objSendItem.RequestUrl, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            
                            // 获取通讯录配置文件
                            case HttpEventType.GetAddressBookConfig:
                                objResult = this._httpClient.GetAddressBookConfig(objSendItem.RequestUrl, objSendItem.clientVersion, "0", _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            // 获取通讯录
                            case HttpEventType.GetAddressBookInfo:
                                // The page number and page size are sent as strings taken from the
                                // item's nAddressBookPageNum and nAddressBookPageSize.
                                objResult = this._httpClient.GetAddressBook(objSendItem.RequestUrl, objSendItem.clientVersion, objSendItem.nAddressBookPageNum.ToString(), objSendItem.nAddressBookPageSize.ToString(), _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            // 上传通讯录
                            case HttpEventType.SetAddressBookInfo:
                                objResult = this._httpClient.UploadAddressBook(objSendItem.RequestUrl, objSendItem.clientVersion, objSendItem.FileStream, objSendItem.url, _TIMEOUT);
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Sent;
                                break;
                            
                            default:
                                objResult.sendItem = objSendItem;
                                objSendItem.status = SendItemStatus.Error;
                                break;
                        }
                    }

                    
                    // Each path through the try that reaches this line raises an event, possibly
                    // with a null result. An exception thrown above skips it.
                    this._mthFireHttpEvent(objResult);
                }
                catch (Exception ex)
                {
                    // An exception from a request or a file write is logged, and the item is
                    // dropped with no result event. The loop then continues with the next item.
                    ToolsUtility.LogWriter("HttpApp.SendingThread", ex.Message);
                }
            }

            // On stop, items still queued are reported as BadGateway, with no types excepted.
            this._mthDealWithLeftOverCommandThreadProc(null);

            ToolsUtility.LogWriter("HttpApp.SendingThread", "_objManualResetEvent.Set()");
            // This releases a caller blocked in Deactivate.
            this._objManualResetEvent.Set();
        }

        #endregion

        #region _mthDealWithLeftOverCommandThreadProc 线程方法

        /// <summary>
        /// 处理清空队列里未及时处理的方法
        /// </summary>
        /// <param name="p_objState">
        /// The param _objState.
        /// </param>
        private void _mthDealWithLeftOverCommandThreadProc(object p_objState)
        {
            // A null or non-array state means no exceptions, so every leftover item is reported.
            var enmArrExceptionHttpEventType = p_objState as HttpEventType[];

            SendItemClass[] objArrSendItem = null;
            RequestResult objResult = null;

            lock (_arlSendingList.SyncRoot)
            {
                // The snapshot and the clear happen under one lock, so an item enqueued afterwards
                // stays in the list. Events are then fired outside the lock.
                objArrSendItem = (SendItemClass[])(_arlSendingList.ToArray(typeof(SendItemClass)));
                _arlSendingList.Clear();
            }

            for (var i = 0; objArrSendItem != null && i < objArrSendItem.Length; i++)
            {
                // Items whose type is in the exception list are discarded without an event, and
                // all others get a BadGateway result.
                if (!_blnHitsExcpetion(objArrSendItem[i], enmArrExceptionHttpEventType))
                {
                    objResult = new RequestResult();
                    objResult.StatusCode = HttpStatusCode.BadGateway;
                    objResult.sendItem = objArrSendItem[i];
                    _mthFireHttpEvent(objResult);
                }
            }
        }

        /// <summary>
        /// 查看锁定的例外命令能不能不理
        /// </summary>
        /// <param name="p_objSendItem">SendItemClass数据类型</param>
        /// <param name="p_enmArrExceptionHttpEventType">
        /// The param _enmArrExceptionHttpEventType.
        /// </param>
        /// <returns>
        /// 锁定的例外命令能否不理
        /// </returns>
        private bool _blnHitsExcpetion(SendItemClass p_objSendItem, HttpEventType[] p_enmArrExceptionHttpEventType)
        {
            var blnResult = false;

            // A null item or a null array gives false, so every item is reported when no list is
            // supplied.
            if (p_objSendItem == null || p_enmArrExceptionHttpEventType == null)
            {
                return blnResult;
            }

            for (var i = 0; i < p_enmArrExceptionHttpEventType.Length; i++)
            {
                // The result is true when any entry equals the item's type; matching stops at the
                // first hit.
                if (p_enmArrExceptionHttpEventType[i] == p_objSendItem.type)
                {
                    blnResult = true;
                    break;
                }
            }

            return blnResult;
        }

        #endregion _mthDealWithLeftOverCommandThreadProc 线程方法

        #endregion 线程工作者方法
    }

    #endregion HttpApp Class
}
