/*
 * Turns the client's HTTP traffic and its share-content signalling into events for the rest of the
 * client. Each request method builds a SendItemClass, gives it an HttpEventType and a target
 * address, and puts it on the HttpApp queue. When HttpApp reports a result,
 * _httper_HaveHttpRequestResult routes it by that type to one result handler. The handler parses
 * the body, updates profile state where needed, and then either requeues the item or raises the
 * matching event. Handler processes MCP INFO and OPTIONS traffic, and matches a peer's accept or
 * cancel against _hstSentFileCollection, which OnUploadShareContent fills with each successful
 * upload keyed by the url the server returned. Failed configuration, subscription, sign-in code,
 * personal-info and general-info requests are requeued while SentCount stays below 3, and a
 * configuration request then moves on to two fallback addresses.
 */
namespace Zenmevio.Client.IMCore
{
    using Zenmevio.Client.Mobile.Utility;
    using Zenmevio.Client.Net.App;
    using Zenmevio.Client.Net.Http;
    using Zenmevio.Client.Net.Mcp;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;
    using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

    /// <summary>
    /// Most result handlers return at once when their event has no listener, before any retry
    /// check. A result that arrives with nobody subscribed is therefore dropped, not requeued.
    /// OnAppUpdateOver, OnGetGroupCategory and OnAddressBookEvent are the handlers that do not
    /// return early this way.
    /// </summary>
    public class HttpManager : ManagerBase
    {
        /// <summary>
        /// Every request built here goes to this HttpApp, and its results come back only through
        /// the HaveHttpRequestResult subscription made in the constructor.
        /// </summary>
        private Zenmevio.Client.Net.Http.HttpApp _httper = ManagerInstance.HttpAppHelper;
        /// <summary>
        /// Maps the url parsed from a successful share-content upload response to the SendItemClass
        /// that was uploaded. OnUploadShareContent writes an entry, and Handler reads and removes
        /// it when the peer's accept or cancel INFO names the same url. The Synchronized wrapper
        /// serializes these writes and removals.
        /// </summary>
        private Hashtable _hstSentFileCollection = Hashtable.Synchronized(new Hashtable());
        private const int c_intRetryCount = 3;
        private ShareContentHandler _shareContentNotify;
        private ADHandler _adEvent;
        private HttpEventHandler _httpTransEvent;
        private ShareContentHandler _portraitChanged;
        private ShareContentHandler _pgGroupPortraitChanged;
        private ShareContentHandler _voiceClipNotifyEvent;
        private GeneralInfoHandler _generalInfoEvent;
        private EventHandler _keepAliveRspEvent;
        private delOnNewsInfoManagerHasEvent _newsInfoEvent;
        private OnAddressBookHandler _addressBookEvent;
        private EventHandler _appUpdateOverEvent;
        private GenderType _reg_gender;
        private string _reg_nickname = null;
        private string _reg_age = null;

        /// <summary>
        /// The subscription made here holds for the life of the manager, so from construction on
        /// every HttpApp result passes through _httper_HaveHttpRequestResult.
        /// </summary>
        internal HttpManager(Zenmevio.Client.Net.App.SipcApp app)
        {
            this.Type = ManagerType.HttpManager;
            base._app = app;
            this._httper.HaveHttpRequestResult += new HttpRequestResultHandler(this._httper_HaveHttpRequestResult);
        }

        /// <summary>
        /// Null items and items whose status is Canceled are dropped before the type is looked at,
        /// so no listener hears of them. A type with no case here is ignored as well. Each handler
        /// checks the type again against its own value.
        /// </summary>
        private void _httper_HaveHttpRequestResult(SendItemClass senditem, RequestResult objResult)
        {
            if ((senditem == null) || (senditem.status == SendItemStatus.Canceled))
            {
                return;
            }
            switch (senditem.type)
            {
                case HttpEventType.UploadFile:
                    this.OnUploadShareContent(senditem, objResult);
                    break;

                case HttpEventType.DownLoadFile:
                    this.OnDownLoadShareContent(senditem, objResult);
                    break;

                case HttpEventType.UploadVoiceClipFile:
                    this.OnUploadVoiceClip(senditem, objResult);
                    break;

                case HttpEventType.DownLoadVoiceClipFile:
                    this.OnDownLoadVoiceClip(senditem, objResult);
                    break;

                case HttpEventType.GetGroupPortrait:
                    this.OnGetGroupPhoto(senditem, objResult);
                    break;

                case HttpEventType.GetPortrait:
                    this.OnGetUserPhoto(senditem, objResult);
                    break;

                case HttpEventType.SetPortrait:
                    this.OnSetUserPhoto(senditem, objResult);
                    break;

                case HttpEventType.DeletePortrait:
                    this.OnDeleteUserPhoto(senditem, objResult);
                    break;

                case HttpEventType.GeneralGetInfo:
                    this.OnGeneralGetInfo(senditem, objResult);
                    break;

                case HttpEventType.SetPersonalInfo:
                    this.OnSetUserInfo(senditem, objResult);
                    break;

                // Results of this type are matched and then discarded; no event is raised for
                // them.
                case HttpEventType.GetWGList:
                    break;

                case HttpEventType.GetSsiCode:
                    this.OnGetSsis(senditem, objResult);
                    break;

                case HttpEventType.GetConfig:
                    this.OnGetConfig(senditem, objResult);
                    break;

                case HttpEventType.Subscribe:
                    this.OnSubscribe(senditem, objResult);
                    break;

                // The four news types share one handler, and the listener tells them apart by
                // senditem.type.
                case HttpEventType.GetInfoImageList:
                case HttpEventType.GetInfoChannelList:
                case HttpEventType.GetInfoCatalog:
                case HttpEventType.GetInfoBody:
                    this.OnNewsInfoEvent(senditem, objResult);
                    break;

                // The three address-book types share one handler, and the listener tells them
                // apart by senditem.type.
                case HttpEventType.GetAddressBookInfo:
                case HttpEventType.SetAddressBookInfo:
                case HttpEventType.GetAddressBookConfig:
                    this.OnAddressBookEvent(senditem, objResult);
                    break;

                case HttpEventType.GetGroupCategory:
                    this.OnGetGroupCategory(senditem, objResult);
                    break;

                case HttpEventType.GetAppUpdate:
                    this.OnAppUpdateOver(senditem, objResult);
                    break;
            }
        }

        /// <summary>
        /// Processes the INFO and OPTIONS parts of MCP traffic, both incoming requests and the
        /// responses to this client's own requests. The empty catch at the end ends processing on
        /// any exception without a reply or an event. For example, if ShareContent returns null for
        /// an unreadable body, reading its tag throws and the peer gets no RspNotify.
        /// </summary>
        internal override void Handler(McpNetEventArgs e)
        {
            try
            {
                // Incoming requests take this branch and always return at its end. Only responses
                // go on to the OPTIONS and INFO checks below.
                if (!e.IsResponse)
                {
                    if (e.request.Method == Method.INFO)
                    {
                        // Only a 200 status leads to parsing. Any other status produces a bare
                        // Unknown notification carrying only the sender's uri.
                        if (e.status == 200)
                        {
                            // The parsed item's tag holds the verb, and its url, size and file
                            // name come from the peer's message. A tag other than the three cases
                            // below leaves the switch with no reply sent.
                            SendItemClass receivedItem = this.ShareContent(e.request.Body);
                            switch (receivedItem.tag)
                            {
                                case "request":
                                    // Each of the three verbs first acknowledges the INFO with the
                                    // request's call id and CSeq, and only then notifies
                                    // listeners. A peer is therefore answered even when nobody is
                                    // subscribed.
                                    this._app.RspNotify(e.request.CallID, e.request.CSeqNumber, e.request.FromUri, Method.INFO);
                                    if (this._shareContentNotify != null)
                                    {
                                        ShareContentEventArgs args = new ShareContentEventArgs();
                                        args.filename = receivedItem.FileName;
                                        args.size = receivedItem.Size;
                                        args.url = receivedItem.url;
                                        args.ID = receivedItem.ID;
                                        args.uri = e.request.FromUri;
                                        // The ReceivedFrom header is copied only when both the
                                        // header and its value exist; otherwise m_sSoUir keeps
                                        // whatever the new args object starts with.
                                        if ((e.request.Headers[Header.ReceivedFrom] != null) && (e.request.Headers[Header.ReceivedFrom].Value != null))
                                        {
                                            args.m_sSoUir = e.request.Headers[Header.ReceivedFrom].Value;
                                        }
                                        args.StatusType = ShareContentEventType.Request;
                                        args.StatusType = ShareContentEventType.Request;
                                        // A voice-clip offer is typed DownLoadVoiceClipFile and
                                        // any other offer is typed ShareContentFile, so the
                                        // listener can choose which download method to call.
                                        if (receivedItem.actionType == ActionType.VoiceClip)
                                        {
                                            args.type = SendItemType.DownLoadVoiceClipFile;
                                        }
                                        else
                                        {
                                            args.type = SendItemType.ShareContentFile;
                                        }
                                        // Sender is null for events that come from MCP signalling.
                                        // Events that come from HTTP results pass the
                                        // SendItemClass as the sender.
                                        this._shareContentNotify(null, args);
                                    }
                                    break;

                                case "accept":
                                    this._app.RspNotify(e.request.CallID, e.request.CSeqNumber, e.request.FromUri, Method.INFO);
                                    // The url the peer sends back is looked up under the key
                                    // OnUploadShareContent stored after a successful upload.
                                    // Voice-clip uploads are never stored in this table, so an
                                    // accept for them finds nothing and raises no event.
                                    SendItemClass sentItem = this._hstSentFileCollection[receivedItem.url] as SendItemClass;
                                    if (sentItem != null)
                                    {
                                        // The entry is removed on first use, so a repeated accept
                                        // or cancel for the same url finds nothing and raises no
                                        // second event.
                                        this._hstSentFileCollection.Remove(receivedItem.url);
                                    }
                                    if ((sentItem != null) && (this._shareContentNotify != null))
                                    {
                                        ShareContentEventArgs args2 = new ShareContentEventArgs();
                                        args2.filename = sentItem.FileName;
                                        // The file name comes from the item this client uploaded,
                                        // while the size and ID are taken from the peer's message.
                                        args2.size = receivedItem.Size;
                                        args2.url = receivedItem.url;
                                        args2.uri = e.request.FromUri;
                                        args2.ID = receivedItem.ID;
                                        args2.type = SendItemType.ShareContentMessage;
                                        args2.StatusType = ShareContentEventType.Accept;
                                        this._shareContentNotify(null, args2);
                                    }
                                    break;

                                case "cancel":
                                    this._app.RspNotify(e.request.CallID, e.request.CSeqNumber, e.request.FromUri, Method.INFO);
                                    SendItemClass canceledItem = this._hstSentFileCollection[receivedItem.url] as SendItemClass;
                                    if (canceledItem != null)
                                    {
                                        this._hstSentFileCollection.Remove(receivedItem.url);
                                    }
                                    if ((canceledItem != null) && (this._shareContentNotify != null))
                                    {
                                        ShareContentEventArgs args3 = new ShareContentEventArgs();
                                        args3.filename = canceledItem.FileName;
                                        args3.size = receivedItem.Size;
                                        args3.url = receivedItem.url;
                                        args3.uri = e.request.FromUri;
                                        args3.ID = receivedItem.ID;
                                        args3.type = SendItemType.ShareContentMessage;
                                        args3.StatusType = ShareContentEventType.Cancel;
                                        this._shareContentNotify(null, args3);
                                    }
                                    break;
                            }
                        }
                        else if (this._shareContentNotify != null)
                        {
                            ShareContentEventArgs args4 = new ShareContentEventArgs();
                            args4.type = SendItemType.ShareContentMessage;
                            args4.StatusType = ShareContentEventType.Unknown;
                            args4.uri = e.request.FromUri;
                            this._shareContentNotify(null, args4);
                        }
                    }
                    else if (e.request.Method == Method.OPTIONS)
                    {
                        // A sender with a blocked record always gets MethodNotAllowed. Only
                        // unblocked senders reach the support-header checks.
                        string keyWord = e.request.FromUri;
                        if (ContactManager._Contacts.GetBlockedInfo(keyWord) == null)
                        {
                            // IndexOf is a case-sensitive substring test, so any support header
                            // value containing ShareContent qualifies.
                            if ((e.request.McpSupportHeader != null) && (e.request.McpSupportHeader.Value.IndexOf("ShareContent") > -1))
                            {
                                // A body whose POLICY attribute is "block" gets
                                // SendShareContentOption; any other body gets the
                                // OptionNotSupported reply.
                                if (e.request.Body.Contains(Attribute.POLICY, "block"))
                                {
                                    this._app.SendShareContentOption(keyWord, e.request.CallID, e.request.CSeqNumber);
                                }
                                else
                                {
                                    this._app.SendShareContentOption_OptionNotSupported(keyWord, e.request.CallID, e.request.CSeqNumber);
                                }
                            }
                            else if ((e.request.McpSupportHeader == null) || (e.request.McpSupportHeader.Value.IndexOf("VoiceClip") < 0))
                            {
                                // Peers that advertise neither ShareContent nor VoiceClip get the
                                // generic OPTIONS response; the Messenger answers a VoiceClip one.
                                this._app.SendOptionResponse(e.request);
                            }
                        }
                        else
                        {
                            this._app.SendShareContentOption_MethodNotAllowed(keyWord, e.request.CallID, e.request.CSeqNumber);
                        }
                    }
                    return;
                }
                if (e.response.Method == Method.OPTIONS)
                {
                    // These args only carry the translated status as a size string for HttpApp and
                    // are never raised as an event.
                    ShareContentEventArgs args5 = new ShareContentEventArgs();
                    // A 200 response yields the value that McpResponseBuilder parses from the
                    // body; 420 and the next listed status both yield "0"; every other status
                    // yields "-1". For example, a 420 reply passes "0".
                    if (e.response.StatusCode == 200)
                    {
                        args5.size = McpResponseBuilder.objResponseBuilder.ShareContentOptions(e.response.Body);
                    }
                    else if (e.response.StatusCode == 420)
                    {
                        args5.size = "0";
                    }
                    else if (e.response.StatusCode == 0x195)
                    {
                        args5.size = "0";
                    }
                    else
                    {
                        args5.size = "-1";
                    }
                    // The result is keyed by the To URI of the response, which is the peer the
                    // OPTIONS query was sent to.
                    this._httper.UploadFileOptionResult(e.response.McpToHeader.URI, args5.size);
                }
                else if ((e.response.Method == Method.INFO) && (e.status == 200))
                {
                    // The body of the matching request, not of the response, decides whether this
                    // was a keep-alive. The sender is the To URI string, and the args carry the
                    // same URI and the status code. Other INFO responses are ignored.
                    if (e.request.Body.Contains("keep-alive") && (this._keepAliveRspEvent != null))
                    {
                        this._keepAliveRspEvent(e.response.McpToHeader.URI, new KeepAliveEventArgs(e.response.McpToHeader.URI, e.response.StatusCode));
                    }
                    return;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes the same blocked and support-header decisions as the OPTIONS branch in Handler,
        /// with two differences. A ShareContent peer always gets SendShareContentOption, without
        /// the POLICY check. The voice-clip test reads the subject header in lower case rather than
        /// the support header.
        /// </summary>
        private void OnMethod_O_Request(McpNetEventArgs e)
        {
            string keyWord = e.request.FromUri;
            if (ContactManager._Contacts.GetBlockedInfo(keyWord) == null)
            {
                if ((e.request.McpSupportHeader != null) && (e.request.McpSupportHeader.Value.IndexOf("ShareContent") > -1))
                {
                    this._app.SendShareContentOption(keyWord, e.request.CallID, e.request.CSeqNumber);
                }
                else if ((e.request.McpSupportHeader == null) || (e.request.McpSubjectHeader.Value.ToLower().IndexOf("voiceclip") <= -1))
                {
                    this._app.SendOptionResponse(e.request);
                }
            }
            else
            {
                this._app.SendShareContentOption_MethodNotAllowed(keyWord, e.request.CallID, e.request.CSeqNumber);
            }
        }

        private void OnMethod_O_Response(McpNetEventArgs e)
        {
        }

        /// <summary>
        /// Runs without a listener check at the start. On OK the item's url is reported as the cab
        /// file path. On failure the numeric HTTP status is reported as text, so NotFound gives
        /// "404".
        /// </summary>
        private void OnAppUpdateOver(SendItemClass senditem, RequestResult objResult)
        {
            UpdateOverEventArgs e = new UpdateOverEventArgs();
            if (objResult.StatusCode == HttpStatusCode.OK)
            {
                e.m_bSuccess = true;
                e.m_sUrl = senditem.RequestUrl;
                e.m_sCabFilePath = senditem.url;
            }
            else
            {
                e.m_bSuccess = false;
                e.m_sUrl = senditem.RequestUrl;
                e.m_sErrCode = ((int) objResult.StatusCode).ToString();
            }
            if (this._appUpdateOverEvent != null)
            {
                this._appUpdateOverEvent(null, e);
            }
        }

        private void OnGetGroupCategory(SendItemClass senditem, RequestResult objResult)
        {
            // The raw body goes to GroupCategoryParse whatever the status is, and no event is
            // raised from here.
            GroupCategoryParse.Parse(objResult.strResult);
        }

        /// <summary>
        /// Reports a voice-clip upload to VoiceClipNotifyEvent only. Unlike OnUploadShareContent,
        /// it stores nothing in _hstSentFileCollection.
        /// </summary>
        private void OnUploadVoiceClip(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._voiceClipNotifyEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.UploadVoiceClipFile)))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            // Success is judged from args.status, which HttpEventArgs derives from objResult,
            // rather than from objResult directly.
            if ((objResult != null) && (args.status == HttpStatusCode.OK))
            {
                ShareContentEventArgs args2 = new ShareContentEventArgs();
                args2.type = SendItemType.VoiceClip;
                args2.uri = senditem.uri;
                args2.StatusType = ShareContentEventType.UploadOK;
                args2.CallID = senditem.CallID;
                args2.ID = senditem.ID;
                args2.filename = senditem.FileName;
                args2.fileid = senditem.fileid;
                // The url is parsed out of the upload response body and is the value the listener
                // passes on for the clip.
                args2.url = McpResponseBuilder.objResponseBuilder.UploadShareContent(objResult.strResult);
                args2.size = senditem.Size;
                this._voiceClipNotifyEvent(senditem, args2);
            }
            else
            {
                ShareContentEventArgs args3 = new ShareContentEventArgs();
                args3.type = SendItemType.VoiceClip;
                args3.uri = senditem.uri;
                args3.StatusType = ShareContentEventType.UploadFailed;
                args3.CallID = senditem.CallID;
                args3.ID = senditem.ID;
                args3.filename = senditem.FileName;
                args3.fileid = senditem.fileid;
                // Found and Unauthorized share one code, and InternalServerError shares the
                // default code. For example, UnsupportedMediaType reports 0x1008 and a 503 reports
                // 4002.
                switch (args.status)
                {
                    case HttpStatusCode.BadRequest:
                        args3.ErrorCode = 0x1004;
                        break;

                    case HttpStatusCode.Found:
                        args3.ErrorCode = 0x1006;
                        break;

                    case HttpStatusCode.Unauthorized:
                        args3.ErrorCode = 0x1006;
                        break;

                    case HttpStatusCode.UnsupportedMediaType:
                        args3.ErrorCode = 0x1008;
                        break;

                    case HttpStatusCode.InternalServerError:
                        args3.ErrorCode = 4002;
                        break;

                    default:
                        args3.ErrorCode = 4002;
                        break;
                }
                // The log line records the chosen code, the HTTP status and the file name before
                // the listener is called.
                ToolsUtility.LogWriter("HttpManager ErrorCode:", string.Concat(new object[] { args3.ErrorCode.ToString(), "HttpStatusCode=", args.status, "  , Filename:", args3.filename }));
                this._voiceClipNotifyEvent(senditem, args3);
            }
        }

        /// <summary>
        /// Reports a voice-clip download to VoiceClipNotifyEvent. The listener gets the file bytes
        /// on success, and only an error code on failure.
        /// </summary>
        private void OnDownLoadVoiceClip(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._voiceClipNotifyEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.DownLoadVoiceClipFile)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.DownLoadVoiceClipFile;
            args.uri = senditem.uri;
            args.fileid = senditem.fileid;
            args.ID = senditem.ID;
            // The file bytes are passed to the listener in memory, with the voice-clip folder the
            // downloader writes the clip to as url.
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.StatusType = ShareContentEventType.DownloadOK;
                args.filename = senditem.FileName;
                args.filestream = objResult.buffer;
                args.url = ToolsUtility.DefaultVoiceClipPath;
            }
            else
            {
                args.StatusType = ShareContentEventType.DownloadFailed;
                switch (objResult.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        args.ErrorCode = 0x1006;
                        break;

                    case HttpStatusCode.NotFound:
                        args.ErrorCode = 0x100a;
                        break;

                    case HttpStatusCode.Found:
                        args.ErrorCode = 0x1006;
                        break;

                    default:
                        args.ErrorCode = 4002;
                        break;
                }
            }
            this._voiceClipNotifyEvent(senditem, args);
        }

        /// <summary>
        /// Reports a shared-file upload to ShareContentNotify, with the item itself as the sender.
        /// The upload's identifying fields are copied before the status is examined, so both
        /// outcomes carry them.
        /// </summary>
        private void OnUploadShareContent(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._shareContentNotify == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.UploadFile)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.ShareContentMessage;
            args.uri = senditem.uri;
            args.CallID = senditem.CallID;
            args.ID = senditem.ID;
            args.fileid = senditem.fileid;
            args.filename = senditem.FileName;
            args.size = senditem.Size;
            // Success needs both a non-null result and an OK status. Any other combination is
            // reported as UploadFailed.
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.StatusType = ShareContentEventType.UploadOK;
                args.url = McpResponseBuilder.objResponseBuilder.UploadShareContent(objResult.strResult);
                // The indexer replaces any earlier entry with the same url. This stored item is
                // what Handler later pairs with the peer's accept or cancel.
                this._hstSentFileCollection[args.url] = senditem;
            }
            else
            {
                args.StatusType = ShareContentEventType.UploadFailed;
                // When objResult is null, no ErrorCode is assigned and the args keep their
                // starting value.
                if (objResult != null)
                {
                    switch (objResult.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            args.ErrorCode = 0x1004;
                            break;

                        case HttpStatusCode.Found:
                            args.ErrorCode = 0x1006;
                            break;

                        case HttpStatusCode.Unauthorized:
                            args.ErrorCode = 0x1006;
                            break;

                        case HttpStatusCode.UnsupportedMediaType:
                            args.ErrorCode = 0x1008;
                            break;

                        case HttpStatusCode.InternalServerError:
                            args.ErrorCode = 4002;
                            break;

                        default:
                            args.ErrorCode = 4002;
                            break;
                    }
                }
                ToolsUtility.LogWriter("HttpManager ErrorCode:", string.Concat(new object[] { args.ErrorCode.ToString(), "HttpStatusCode=", objResult.StatusCode, "  , Filename:", args.filename }));
            }
            this._shareContentNotify(senditem, args);
        }

        /// <summary>
        /// Mirrors OnDownLoadVoiceClip for shared files, with the general download folder in url in
        /// place of the voice-clip folder.
        /// </summary>
        private void OnDownLoadShareContent(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._shareContentNotify == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.DownLoadFile)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.ShareContentFile;
            args.uri = senditem.uri;
            args.fileid = senditem.fileid;
            args.ID = senditem.ID;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.StatusType = ShareContentEventType.DownloadOK;
                args.filename = senditem.FileName;
                args.filestream = objResult.buffer;
                // The bytes reach the listener in filestream, and url names the folder the
                // listener writes them to.
                args.url = ToolsUtility.DefaultFolderPath;
            }
            else
            {
                args.StatusType = ShareContentEventType.DownloadFailed;
                switch (objResult.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        args.ErrorCode = 0x1006;
                        break;

                    case HttpStatusCode.NotFound:
                        args.ErrorCode = 0x100a;
                        break;

                    case HttpStatusCode.Found:
                        args.ErrorCode = 0x1006;
                        break;

                    default:
                        args.ErrorCode = 4002;
                        break;
                }
            }
            this._shareContentNotify(senditem, args);
        }

        /// <summary>
        /// Decodes a downloaded group picture and assigns it to the matching group. An event is
        /// raised only when the group exists and AssignThumbNail returns true. No failure path
        /// raises an event, so a failed download or decode is seen only in the log.
        /// </summary>
        private void OnGetGroupPhoto(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._pgGroupPortraitChanged == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.GetGroupPortrait)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.Photo;
            args.uri = senditem.uri;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.filestream = objResult.buffer;
                args.StatusType = ShareContentEventType.DownloadOK;
                // A null buffer on an OK result ends the handler without decoding and without an
                // event.
                if (args.filestream != null)
                {
                    try
                    {
                        MemoryStream stream = null;
                        Image toImage = null;
                        try
                        {
                            stream = new MemoryStream(args.filestream);
                            toImage = new Bitmap(stream);
                        }
                        catch (OutOfMemoryException)
                        {
                            // Waits for the finalizer queue to run, which can release memory held
                            // by earlier images, then builds the bitmap from the same stream once
                            // more. A second failure goes to the outer catch.
                            GC.WaitForPendingFinalizers();
                            toImage = new Bitmap(stream);
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Close();
                                stream = null;
                            }
                        }
                        // The file id is passed as text, along with the group uri, so
                        // AssignThumbNail can record which picture the group now shows.
                        PGGroup pGGroup = PGGroupManager._PGGroup.GetPGGroup(senditem.uri);
                        if ((pGGroup != null) && pGGroup.AssignThumbNail(toImage, senditem.fileid.ToString(), senditem.uri))
                        {
                            this._pgGroupPortraitChanged(senditem, args);
                        }
                    }
                    catch (Exception exception)
                    {
                        args.StatusType = ShareContentEventType.DownloadFailed;
                        ToolsUtility.LogWriter("HttpManager.GetGroupPhoto.SaveFile", exception.ToString());
                    }
                }
            }
            else
            {
                args.StatusType = ShareContentEventType.DownloadFailed;
            }
        }

        /// <summary>
        /// On a successful portrait download, the stored profile is updated: this client's own
        /// profile if the uri is its own, and the contact's profile otherwise. PortraitChanged is
        /// raised only after that update. Failures raise nothing.
        /// </summary>
        private void OnGetUserPhoto(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._portraitChanged == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.GetPortrait)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.Photo;
            args.uri = senditem.uri;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.filestream = objResult.buffer;
                args.ThumbNail = senditem.ThumbNail;
                args.StatusType = ShareContentEventType.DownloadOK;
                if (args.filestream != null)
                {
                    try
                    {
                        // The uri is compared with the signed-in user's contact uri by ordinal
                        // string equality. Any other uri goes to the contact list, and an unknown
                        // contact is skipped while the event is still raised.
                        if (AccountsManager._MyUserInfoConfig.userInfo.contact._Uri == senditem.uri)
                        {
                            AccountsManager._MyUserInfoConfig.userInfo.contact._userFace = senditem.ThumbNail;
                            AccountsManager._MyUserInfoConfig.userInfo.PhotoCRC = senditem.ThumbNailCrc;
                            AccountsManager._MyUserInfoConfig.userInfo._Is_Photo_Default = true;
                            AccountsManager._MyUserInfoConfig.userInfo.Photo_Path = senditem.url;
                        }
                        else
                        {
                            UserInfo userInfo = ContactManager._Contacts.GetUserInfo(senditem.uri);
                            if (userInfo != null)
                            {
                                userInfo.contact._userFace = senditem.ThumbNail;
                                userInfo.PhotoCRC = senditem.ThumbNailCrc;
                                userInfo._Is_Photo_Default = true;
                                userInfo.Photo_Path = senditem.url;
                            }
                        }
                        // The CRC copied above is the one GetPortrait stored in ThumbNailCrc, so
                        // later requests can compare against it.
                        this._portraitChanged(senditem, args);
                    }
                    catch (Exception exception)
                    {
                        ToolsUtility.LogWriter("HttpManager.GetUserPhoto.SaveFile", exception.ToString());
                        args.StatusType = ShareContentEventType.DownloadFailed;
                    }
                }
            }
            else
            {
                args.StatusType = ShareContentEventType.DownloadFailed;
            }
        }

        /// <summary>
        /// Reports a portrait upload to PortraitChanged with type Portrait, and raises the event on
        /// both success and failure.
        /// </summary>
        private void OnSetUserPhoto(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._portraitChanged == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.SetPortrait)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.Portrait;
            args.uri = senditem.uri;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                // On success the whole response body is taken as the new photo CRC, and filename
                // is the local path SetPortrait put in url.
                args.photo_crc = objResult.strResult;
                args.filename = senditem.url;
                args.StatusType = ShareContentEventType.UploadOK;
            }
            else
            {
                args.StatusType = ShareContentEventType.UploadFailed;
                // This table differs from the share-content one. BadRequest gives 4108, Found
                // gives 4002, and UnsupportedMediaType gives 4104.
                switch (objResult.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        args.ErrorCode = 4108;
                        break;

                    case HttpStatusCode.Found:
                        args.ErrorCode = 4002;
                        break;

                    case HttpStatusCode.Unauthorized:
                        args.ErrorCode = 0x1006;
                        break;

                    case HttpStatusCode.UnsupportedMediaType:
                        args.ErrorCode = 4104;
                        break;

                    case HttpStatusCode.InternalServerError:
                        args.ErrorCode = 4002;
                        break;

                    default:
                        args.ErrorCode = 4002;
                        break;
                }
            }
            this._portraitChanged(senditem, args);
        }

        /// <summary>
        /// A delete reuses UploadOK and UploadFailed with type PortraitDelete, and sets no error
        /// code on failure.
        /// </summary>
        private void OnDeleteUserPhoto(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._portraitChanged == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.DeletePortrait)))
            {
                return;
            }
            ShareContentEventArgs args = new ShareContentEventArgs();
            args.type = SendItemType.PortraitDelete;
            args.uri = senditem.uri;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.StatusType = ShareContentEventType.UploadOK;
            }
            else
            {
                args.StatusType = ShareContentEventType.UploadFailed;
            }
            this._portraitChanged(senditem, args);
        }

        /// <summary>
        /// Reports the final attempt of a general-info request. Each earlier failed attempt is
        /// requeued, and its args are discarded.
        /// </summary>
        private void OnGeneralGetInfo(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._generalInfoEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.GeneralGetInfo)))
            {
                return;
            }
            GeneralInfoArgs args = new GeneralInfoArgs();
            // A missing result counts as BadGateway, so it still takes part in the retry check
            // below.
            if (objResult != null)
            {
                args.Status = objResult.StatusCode;
            }
            else
            {
                args.Status = HttpStatusCode.BadGateway;
            }
            args.Size_type = senditem.GetInfo_Size_type;
            args.Svc_type = senditem.GetInfo_Svc_type;
            args.Type = senditem.GetInfo_Type;
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.values = McpResponseBuilder.objResponseBuilder.GeneralInfo(objResult.strResult);
            }
            else
            {
                // On failure values holds the Error4001 string instead of parsed data.
                args.values = Zenmevio.Client.Mobile.Utility.StringTable.StringTable.ErrorCode.Error4001;
            }
            // Worked case: a failure seen with SentCount 2 is requeued with status InQueue, and a
            // failure seen with SentCount 3 reaches the listener. A success reaches the listener
            // at any count.
            if ((args.Status != HttpStatusCode.OK) && (senditem.SentCount < 3))
            {
                senditem.status = SendItemStatus.InQueue;
                this._httper.EnQueue(senditem, true);
            }
            else
            {
                this._generalInfoEvent(senditem, args);
            }
        }

        /// <summary>
        /// Reports a personal-info update to HttpTransEvent, and requeues failed attempts like
        /// OnGeneralGetInfo.
        /// </summary>
        private void OnSetUserInfo(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._httpTransEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.SetPersonalInfo)))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.userinfo = McpResponseBuilder.objResponseBuilder.SetPersonalInfo(objResult.strResult);
                // An OK response whose body does not parse into a UserInfo is downgraded to
                // BadGateway, so it is retried like a transport failure.
                if (args.userinfo == null)
                {
                    args.status = HttpStatusCode.BadGateway;
                }
            }
            // With SentCount below 3 a failure is requeued, and from 3 on it is reported.
            if ((args.status != HttpStatusCode.OK) && (senditem.SentCount < 3))
            {
                senditem.status = SendItemStatus.InQueue;
                this._httper.EnQueue(senditem, true);
            }
            else
            {
                this._httpTransEvent(senditem, args);
            }
        }

        /// <summary>
        /// Turns the sign-in code response into an HTTP-like status. The outer code in the body
        /// replaces the transport status. Only when that code is 200 does the inner result code
        /// replace it, and an empty ssis_code then forces BadGateway.
        /// </summary>
        private void OnGetSsis(SendItemClass senditem, RequestResult objResult)
        {
            string strCode = null;
            string strResultCode = null;
            if (((this._httpTransEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.GetSsiCode)))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                try
                {
                    McpResponseBuilder.objResponseBuilder.GetSsiCode(objResult.strResult, out strCode, out strResultCode, out args.PhoneNumber, out args.Uri, out args.ssis_code);
                    // int.Parse throws on a code that is not numeric. The catch then sets
                    // BadGateway, which the switch below retries. For example, outer "200" and
                    // inner "404" give status 404, which is final and reported.
                    args.status = (HttpStatusCode) int.Parse(strCode);
                    if (args.status == HttpStatusCode.OK)
                    {
                        args.status = (HttpStatusCode) int.Parse(strResultCode);
                        if ((args.ssis_code == null) || (args.ssis_code.Trim().Length < 1))
                        {
                            args.status = HttpStatusCode.BadGateway;
                        }
                    }
                }
                catch
                {
                    args.status = HttpStatusCode.BadGateway;
                }
            }
            // Success and statuses 98, 99, 100, 101 and 404 are final and reach the listener at
            // once. Every other status is resent while SentCount is below 3, and only the last
            // attempt is reported.
            switch ((int) args.status)
            {
                case 98:
                case 99:
                case 100:
                case 101:
                case 200:
                case 404:
                    break;

                default:
                    // Worked case: a 500 seen with SentCount 1 is requeued, while the same status
                    // with SentCount 3 is reported to the listener.
                    if (senditem.SentCount < 3)
                    {
                        senditem.status = SendItemStatus.InQueue;
                        this._httper.EnQueue(senditem, true);
                    }
                    else
                    {
                        this._httpTransEvent(senditem, args);
                    }
                    return;
            }
            // Reached only for the final statuses listed above. The default branch has already
            // returned.
            this._httpTransEvent(senditem, args);
        }

        /// <summary>
        /// Reports the configuration download. CallID serves as a stage counter: stage 0 is the
        /// address GetConfig set, stage 1 the backup address, stage 2 the IP address. Each stage is
        /// retried while SentCount is below 3, and the next stage starts from a SentCount of 0.
        /// </summary>
        private void OnGetConfig(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._httpTransEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.GetConfig)))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.system_config = McpResponseBuilder.objResponseBuilder.GetConfig(objResult.strResult);
                if (args.system_config == null)
                {
                    args.status = HttpStatusCode.BadGateway;
                }
            }
            // A missing result leaves the status from HttpEventArgs, and an unparsable body is
            // forced to BadGateway, so both failures enter the stage logic.
            if (args.status != HttpStatusCode.OK)
            {
                if (senditem.SentCount < 3)
                {
                    senditem.status = SendItemStatus.InQueue;
                    this._httper.EnQueue(senditem, true);
                }
                else if (senditem.CallID == 0L)
                {
                    // Stage 1 starts for an item whose CallID is still 0, the value it holds here
                    // when GetConfig does not set it. The stage change uses the one-argument
                    // EnQueue, while same-stage retries pass true.
                    senditem.CallID = 1L;
                    senditem.SentCount = 0;
                    senditem.status = SendItemStatus.InQueue;
                    // The fallback address replaces RequestUrl, the address HttpApp sends to.
                    senditem.RequestUrl = Zenmevio.Client.Mobile.Utility.StringTable.ApplicationConst.NAV_SERVER_BAK;
                    this._httper.EnQueue(senditem);
                }
                else if (senditem.CallID == 1L)
                {
                    // Stage 2 replaces the address with the IP form and again starts counting
                    // attempts from 0.
                    senditem.SentCount = 0;
                    senditem.CallID = 2L;
                    senditem.status = SendItemStatus.InQueue;
                    senditem.RequestUrl = Zenmevio.Client.Mobile.Utility.StringTable.ApplicationConst.NAV_SERVER_IP;
                    this._httper.EnQueue(senditem);
                }
                else
                {
                    // Only after the third stage has used up its retries is the failure reported.
                    // Success at any stage is reported at once in the outer else.
                    this._httpTransEvent(senditem, args);
                }
            }
            else
            {
                this._httpTransEvent(senditem, args);
            }
        }

        /// <summary>
        /// Reports a subscription result to HttpTransEvent. Failed attempts, including an OK
        /// response whose body does not parse, are requeued while SentCount is below 3.
        /// </summary>
        private void OnSubscribe(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._httpTransEvent == null) || (senditem == null)) || ((senditem.status == SendItemStatus.Canceled) || (senditem.type != HttpEventType.Subscribe)))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.subscribeInfo = McpResponseBuilder.objResponseBuilder.Subscribe(objResult.strResult);
                if (args.subscribeInfo == null)
                {
                    args.status = HttpStatusCode.BadGateway;
                }
            }
            if ((args.status != HttpStatusCode.OK) && (senditem.SentCount < 3))
            {
                senditem.status = SendItemStatus.InQueue;
                this._httper.EnQueue(senditem, true);
            }
            else
            {
                this._httpTransEvent(senditem, args);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one does not check the item type and has no retry. The
        /// listener gets the raw buffer in Files only on success, and args without it otherwise.
        /// </summary>
        private void OnNewsInfoEvent(SendItemClass senditem, RequestResult objResult)
        {
            if (((this._newsInfoEvent == null) || (senditem == null)) || (senditem.status == SendItemStatus.Canceled))
            {
                return;
            }
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.Files = objResult.buffer;
            }
            this._newsInfoEvent(senditem, args);
        }

        /// <summary>
        /// Has no null or cancel check of its own and relies on the dispatcher for that. The event
        /// is raised for every result, with Files set only on OK.
        /// </summary>
        private void OnAddressBookEvent(SendItemClass senditem, RequestResult objResult)
        {
            HttpEventArgs args = new HttpEventArgs(senditem.type, objResult);
            if ((objResult != null) && (objResult.StatusCode == HttpStatusCode.OK))
            {
                args.Files = objResult.buffer;
            }
            if (this._addressBookEvent != null)
            {
                this._addressBookEvent(senditem, args);
            }
        }

        /// <summary>
        /// The download address is used both as the item's url and as the RequestUrl HttpApp
        /// fetches. The result returns through OnDownLoadShareContent because of the DownLoadFile
        /// type.
        /// </summary>
        public void DownloadFile(string ID, string filename, string url, string uri, int fileid)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.DownLoadFile;
            objSendItem.ID = ID;
            objSendItem.uri = uri;
            objSendItem.url = url;
            objSendItem.FileName = filename;
            objSendItem.fileid = fileid;
            objSendItem.RequestUrl = url;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Same as DownloadFile except for the type, which routes the result to OnDownLoadVoiceClip
        /// and VoiceClipNotifyEvent.
        /// </summary>
        public void DownloadVoiceClipFile(string ID, string filename, string url, string uri, int fileid)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.DownLoadVoiceClipFile;
            objSendItem.ID = ID;
            objSendItem.uri = uri;
            objSendItem.url = url;
            objSendItem.FileName = filename;
            objSendItem.fileid = fileid;
            objSendItem.RequestUrl = url;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Does nothing, and raises no event, for a null or empty path or a file that does not
        /// exist. A read error is logged and reported as UploadFailed with code 4108 on
        /// ShareContentNotify, not on PortraitChanged.
        /// </summary>
        public void SetPortrait(string images, ImageType type)
        {
            if (((images != null) && (images != "")) && File.Exists(images))
            {
                FileStream stream = null;
                BinaryReader reader = null;
                string errorMessage = null;
                try
                {
                    FileInfo info = new FileInfo(images);
                    // The file length is cast to int in an unchecked context. A file larger than
                    // int.MaxValue gives a negative count, ReadBytes then throws
                    // ArgumentOutOfRangeException, and the catch below reports it.
                    int length = (int) info.Length;
                    byte[] buffer;
                    stream = new FileStream(images, FileMode.Open, FileAccess.Read, FileShare.Read, 0x1000, true);
                    reader = new BinaryReader(stream);
                    buffer = reader.ReadBytes(length);
                    SendItemClass objSendItem = new SendItemClass();
                    objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.set_portrait;
                    objSendItem.uri = ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri;
                    objSendItem.type = HttpEventType.SetPortrait;
                    objSendItem.FileStream = buffer;
                    // FileName carries the ImageType's numeric value as text, and url keeps the
                    // local path that OnSetUserPhoto returns as filename.
                    objSendItem.FileName = ((int) type).ToString();
                    objSendItem.url = images;
                    this._httper.EnQueue(objSendItem);
                }
                catch (IOException ex)
                {
                    errorMessage = ex.Message;
                }
                catch (NullReferenceException ex)
                {
                    errorMessage = ex.Message;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    errorMessage = ex.Message;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                finally
                {
                    if (errorMessage != null)
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        if (stream != null)
                        {
                            stream.Close();
                        }
                        ToolsUtility.LogWriter("HttpManager.SetPortrait", errorMessage);
                        if (this._shareContentNotify != null)
                        {
                            ShareContentEventArgs args = new ShareContentEventArgs();
                            args.StatusType = ShareContentEventType.UploadFailed;
                            args.type = SendItemType.ShareContentMessage;
                            args.filename = images;
                            args.tag = errorMessage;
                            args.ErrorCode = 4108;
                            this._shareContentNotify(null, args);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the stage chain in OnGetConfig at NAV_SERVER. The item leaves CallID unset and
        /// that chain reads it as stage 0.
        /// </summary>
        public void GetConfig()
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.GetConfig;
            objSendItem.RequestUrl = Zenmevio.Client.Mobile.Utility.StringTable.ApplicationConst.NAV_SERVER;
            // The post data carries the client's About version followed by six "0" arguments.
            objSendItem.RequestPostData = McpRequestBuilder.objRequestBuilder.GetConfig(Zenmevio.Client.Mobile.Utility.StringTable.StringTable.Help.AboutVersion, "0", "0", "0", "0", "0", "0");
            this._httper.EnQueue(objSendItem, true);
        }

        /// <summary>
        /// Requeues an existing item in the status HttpApp sends. Its SentCount is not reset here.
        /// </summary>
        public void ResendEnQueue(SendItemClass objSendItem)
        {
            objSendItem.status = SendItemStatus.InQueue;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// The result is handed straight to GroupCategoryParse, and no event follows.
        /// </summary>
        public void GetGroupCategory()
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.GetGroupCategory;
            objSendItem.RequestUrl = ToolsUtility._systemConfig.Servers.group_category;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// FileName carries the PortraitSize's numeric value as text, the same encoding GetPortrait
        /// uses.
        /// </summary>
        public void GetGroupPortrait(string sUri, PortraitSize size)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.get_group_portrait;
            objSendItem.type = HttpEventType.GetGroupPortrait;
            objSendItem.uri = sUri;
            objSendItem.FileName = ((int) size).ToString();
            this._httper.EnQueue(objSendItem);
        }

        public void GetNewsInfoRequest(string sUrl, HttpEventType eventType)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = eventType;
            objSendItem.url = sUrl;
            string str = DateTime.Now.ToString("yyMMddhhmmss");
            // The address gets "?p=" and a twelve-digit stamp from the local clock, while url
            // keeps sUrl unchanged. sUrl must not already hold a query string, since a second "?"
            // would be added.
            objSendItem.RequestUrl = sUrl + "?p=" + str;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Page number, page size and version travel as item fields; nothing is put in
        /// RequestPostData here.
        /// </summary>
        public void GetAddressBookRequest(int nAddressBookPageNum, int nAddressBookPageSize, string sOSVersion)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.GetAddressBookInfo;
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.get_addressbook_info;
            objSendItem.nAddressBookPageNum = nAddressBookPageNum;
            objSendItem.nAddressBookPageSize = nAddressBookPageSize;
            objSendItem.clientVersion = sOSVersion;
            this._httper.EnQueue(objSendItem);
        }

        public void SetAddressBookRequest(byte[] fileStream, string sGuidString, string sOSVersion)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.SetAddressBookInfo;
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.set_addressbook_info;
            objSendItem.FileStream = fileStream;
            // The GUID string is carried in url, a field other requests use for addresses or local
            // paths.
            objSendItem.url = sGuidString;
            objSendItem.clientVersion = sOSVersion;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Reads a voice clip whole and queues it for upload, but only when checkOption is false.
        /// With checkOption true the item is built and dropped, and no OPTIONS query is sent. Read
        /// errors go to ShareContentNotify typed VoiceClip with code 4108.
        /// </summary>
        public void SetVoiceClipRequest(string uri, string sid, string filename, string filestream, long size, string ID, long callid, int cseq, int fileid, bool checkOption, ExBool NotifyOption)
        {
            string errorMessage = null;
            FileStream stream = null;
            BinaryReader reader = null;
            try
            {
                FileInfo info = new FileInfo(filestream);
                int length = (int) info.Length;
                byte[] buffer;
                Encoding utf = Encoding.UTF8;
                stream = new FileStream(filestream, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(stream, utf);
                buffer = reader.ReadBytes(length);
                stream.Flush();
                reader.Close();
                stream.Close();
                SendItemClass objSendItem = new SendItemClass();
                objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.upload_share_content;
                objSendItem.type = HttpEventType.UploadVoiceClipFile;
                objSendItem.FileName = filename;
                objSendItem.FileStream = buffer;
                objSendItem.Size = size.ToString();
                objSendItem.CallID = callid;
                objSendItem.ID = ID;
                objSendItem.uri = uri;
                objSendItem.sid = sid;
                objSendItem.url = filestream;
                objSendItem.fileid = fileid;
                objSendItem.tag = NotifyOption.ToString();
                // This is the only place the item is enqueued.
                if (!checkOption)
                {
                    this._httper.EnQueue(objSendItem);
                }
            }
            catch (IOException ex)
            {
                errorMessage = ex.Message;
            }
            catch (NullReferenceException ex)
            {
                errorMessage = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                errorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                reader = null;
                stream = null;
                // The reader and stream are closed in the finally on every path, even after the
                // explicit closes in the try. Closing them a second time is allowed by the stream
                // classes.
                if (errorMessage != null)
                {
                    ToolsUtility.LogWriter("HttpManager.SendFile", errorMessage);
                    if (this._shareContentNotify != null)
                    {
                        ShareContentEventArgs args = new ShareContentEventArgs();
                        args.StatusType = ShareContentEventType.UploadFailed;
                        args.type = SendItemType.VoiceClip;
                        args.size = size.ToString();
                        args.filename = filename;
                        args.ID = ID;
                        args.CallID = callid;
                        args.fileid = fileid;
                        args.tag = errorMessage;
                        args.ErrorCode = 4108;
                        this._shareContentNotify(null, args);
                    }
                }
            }
        }

        public void GetAddressBookConfig(string sOSVersion)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.type = HttpEventType.GetAddressBookConfig;
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.get_addressbook_config;
            objSendItem.clientVersion = sOSVersion;
            this._httper.EnQueue(objSendItem);
        }

        public void GeneralGetInfo(GeneralGetInfoType type, svc_code_value svc_type, Size_value_type size_type)
        {
            SendItemClass objSendItem = new SendItemClass();
            // Enum ToString gives member names, so the query holds names rather than numbers, for
            // example T=<type name>. The three values are also stored on the item so
            // OnGeneralGetInfo can copy them into its args.
            objSendItem.RequestUrl = string.Format("{0}?T={1}&p1={2}&p2={3}", new object[] { 
                ToolsUtility._systemConfig.Servers.get_general_info, 
                type.ToString(), svc_type.ToString(), 
                size_type.ToString()
             });

            objSendItem.type = HttpEventType.GeneralGetInfo;
            objSendItem.GetInfo_Type = type;
            objSendItem.GetInfo_Svc_type = svc_type;
            objSendItem.GetInfo_Size_type = size_type;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Nickname and gender travel as item fields. The form post itself holds only fixed values:
        /// the request source text, a zero order flag, no SMS notice and an empty OemTag.
        /// </summary>
        public void SubscribeIIC(string p_strNickName, GenderType p_enmGenderType)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = ToolsUtility._systemConfig.Servers.sub_service;
            objSendItem.type = HttpEventType.Subscribe;
            objSendItem.Subscribe_Nickname = p_strNickName;
            objSendItem.Subscribe_GenderType = p_enmGenderType;
            objSendItem.RequestPostData = string.Format("RequestSource={0}&ExternalOrderFlag=00000000000000000000000000000000&SendSuccessNotifySms=0&OemTag=", "Client.Mobile.RichClient.WindowsMobile.PocketPc.");
            this._httper.EnQueue(objSendItem, true);
        }

        public void GetSSISCode()
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = ToolsUtility._systemConfig.Servers.wap_client_sign_in;
            objSendItem.type = HttpEventType.GetSsiCode;
            this._httper.EnQueue(objSendItem, true);
        }

        /// <summary>
        /// An XML declaration is prepended to the body McpRequestBuilder builds for the profile.
        /// </summary>
        public void SetPersonalInfo(UserInfo userinfo)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.set_personal_info;
            objSendItem.type = HttpEventType.SetPersonalInfo;
            objSendItem.userinfo = userinfo;
            // The UserInfo is kept on the item, and the post data is built once, so a requeued
            // retry resends the same body.
            objSendItem.RequestPostData = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + McpRequestBuilder.objRequestBuilder.SetPersonalInfo_Http(userinfo);
            this._httper.EnQueue(objSendItem, true);
        }

        /// <summary>
        /// The caller's address is fetched as given, and OnAppUpdateOver reports the outcome.
        /// </summary>
        public void GetAppUpdate(string sUrl)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = sUrl;
            objSendItem.type = HttpEventType.GetAppUpdate;
            this._httper.EnQueue(objSendItem, true);
        }

        /// <summary>
        /// Reads the file whole and queues a share-content upload. When checkOption is set, the
        /// contact's state decides the item status and whether an OPTIONS query goes out first.
        /// Handler later hands the peer's OPTIONS answer to UploadFileOptionResult by uri. Read
        /// errors are logged and reported as UploadFailed on ShareContentNotify.
        /// </summary>
        internal void SendFile(string uri, string filename, string filestream, long size, string ID, long callid, int cseq, int fileid, bool checkOption, ExBool NotifyOption)
        {
            string errorMessage = null;
            FileStream stream = null;
            BinaryReader reader = null;
            int lastError = 0;
            try
            {
                FileInfo info = new FileInfo(filestream);
                // As in SetPortrait, a length beyond int.MaxValue wraps to a negative count,
                // ReadBytes throws, and the failure is reported with code 4108.
                int length = (int) info.Length;
                byte[] buffer;
                Encoding utf = Encoding.UTF8;
                stream = new FileStream(filestream, FileMode.Open, FileAccess.Read, FileShare.Read, 0x800, true);
                reader = new BinaryReader(stream, utf);
                buffer = reader.ReadBytes(length);
                stream.Flush();
                reader.Close();
                stream.Close();
                SendItemClass objSendItem = new SendItemClass();
                objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.upload_share_content;
                objSendItem.type = HttpEventType.UploadFile;
                objSendItem.FileName = filename;
                objSendItem.FileStream = buffer;
                objSendItem.Size = size.ToString();
                objSendItem.CallID = callid;
                objSendItem.ID = ID;
                objSendItem.uri = uri;
                objSendItem.url = filestream;
                objSendItem.fileid = fileid;
                objSendItem.tag = NotifyOption.ToString();
                if (checkOption)
                {
                    UserInfo userInfo = ContactManager._Contacts.GetUserInfo(uri);
                    if (userInfo != null)
                    {
                        switch (userInfo.contact._statuType)
                        {
                            // An OfflineAwaited or Hidden contact is queued without a query and
                            // keeps the status a new item starts with.
                            case StatusType.OfflineAwaited:
                            case StatusType.Hidden:
                                this._httper.EnQueue(objSendItem);
                                break;

                            default:
                                // Any other known contact gets an OPTIONS query and a Waiting item
                                // when it is marked as supporting shared content. Otherwise the
                                // item is queued InQueue with no query.
                                if ((userInfo.contact != null) && (userInfo.contact.m_SharedContent == OptionType.Supported))
                                {
                                    this.ShareContentOptions(uri, callid, cseq);
                                    objSendItem.status = SendItemStatus.Waiting;
                                    this._httper.EnQueue(objSendItem);
                                }
                                else
                                {
                                    objSendItem.status = SendItemStatus.InQueue;
                                    this._httper.EnQueue(objSendItem);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // An unknown contact is treated like a supporting one, except that the
                        // item is queued before the OPTIONS query is sent.
                        objSendItem.status = SendItemStatus.Waiting;
                        this._httper.EnQueue(objSendItem);
                        this.ShareContentOptions(uri, callid, cseq);
                    }
                }
                else
                {
                    this._httper.EnQueue(objSendItem);
                }
            }
            catch (IOException ex)
            {
                // The Win32 last-error code is read only for IOException; every other exception
                // leaves lastError at 0.
                lastError = Zenmevio.Client.Mobile.Api.Win32Api.GetLastError();
                errorMessage = ex.Message;
            }
            catch (NullReferenceException ex)
            {
                errorMessage = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                errorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                reader = null;
                stream = null;
                if (errorMessage != null)
                {
                    ToolsUtility.LogWriter("HttpManager.SendFile", errorMessage);
                    if (this._shareContentNotify != null)
                    {
                        ShareContentEventArgs args = new ShareContentEventArgs();
                        args.StatusType = ShareContentEventType.UploadFailed;
                        args.type = SendItemType.ShareContentMessage;
                        args.size = size.ToString();
                        args.filename = filename;
                        args.ID = ID;
                        args.CallID = callid;
                        args.fileid = fileid;
                        args.tag = errorMessage;
                        // Two specific last-error values map to 0x10f6, and every other failure,
                        // including lastError 0, maps to 4108.
                        if ((lastError == 0x20) || (lastError == 6))
                        {
                            args.ErrorCode = 0x10f6;
                        }
                        else
                        {
                            args.ErrorCode = 4108;
                        }
                        this._shareContentNotify(null, args);
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards the id to HttpApp. A result that later arrives for an item whose status is
        /// Canceled is dropped by the dispatcher.
        /// </summary>
        internal void CancelFile(int fileid)
        {
            this._httper.Cancel(fileid);
        }

        /// <summary>
        /// The CRC the caller already has is stored on the item, and OnGetUserPhoto copies it into
        /// the profile when the download succeeds.
        /// </summary>
        internal void GetPortrait(string uri, string Crc, PortraitSize size)
        {
            SendItemClass objSendItem = new SendItemClass();
            objSendItem.RequestUrl = ToolsUtility._systemConfig.HTTPApplications.get_portrait;
            objSendItem.uri = uri;
            objSendItem.ThumbNailCrc = Crc;
            objSendItem.FileName = ((int) size).ToString();
            objSendItem.type = HttpEventType.GetPortrait;
            this._httper.EnQueue(objSendItem);
        }

        /// <summary>
        /// Sends the share-content OPTIONS query through the SIP-C app, using the caller's call id
        /// and CSeq.
        /// </summary>
        private void ShareContentOptions(string toUri, long callid, int cseq)
        {
            this._app.ShareContentOption(toUri, callid, cseq);
        }

        /// <summary>
        /// Parses a share_content INFO body into a SendItemClass used only as a carrier. The action
        /// or response code goes in tag, the file name, size and url go in the matching fields, and
        /// the voice-clip flag goes in actionType. It returns null for a null body or when parsing
        /// throws. Elements other than the root, response and share_content are skipped.
        /// </summary>
        private SendItemClass ShareContent(McpBody p_objMcpBody)
        {
            SendItemClass item = null;
            if (p_objMcpBody == null)
            {
                return item;
            }
            try
            {
                item = new SendItemClass();
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    switch (p_objMcpBody.CurrentFragment.Element)
                    {
                        case Element.IN_ARGS:
                        case Element._voiceclip:
                        case Element.CANCEL:
                            {
                                // The body's root carries the verb as its status. Handler switches
                                // on this tag and knows only "request", "accept" and "cancel". Any
                                // other value, or null, falls through without a reply.
                                item.tag = p_objMcpBody.CurrentFragment.Attributes[Attribute.STATUS] as string;
                                string sActionType = p_objMcpBody.CurrentFragment.Attributes[Attribute._role] as string ?? string.Empty;
                                item.actionType = this.GetActionType(sActionType);
                                continue;
                            }
                        case Element.IN_RESPONSE:
                            {
                                // A response element writes its code into the same tag as the
                                // root's status, so when both are present the later element in the
                                // body wins.
                                item.tag = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_CODE] as string;
                                continue;
                            }
                        case Element.IN_SHARE_CONTENT:
                            {
                                // The values are read with as string, so an attribute that is not
                                // a string leaves the field null.
                                item.FileName = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_NAME] as string;
                                item.Size = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_SIZE] as string;
                                item.url = p_objMcpBody.CurrentFragment.Attributes[Attribute.IN_URL] as string;
                                continue;
                            }
                    }
                }
            }
            catch
            {
                item = null;
            }
            return item;
        }

        /// <summary>
        /// Only "voice-clip", compared without regard to case, maps to VoiceClip. Every other value
        /// maps to Normal. The input must not be null, because ToLower is called on it before any
        /// check; ShareContent passes an empty mark for a body without one (a file offer).
        /// </summary>
        private ActionType GetActionType(string sActionType)
        {
            sActionType = sActionType.ToLower();
            if (sActionType == "voice-clip")
            {
                return ActionType.VoiceClip;
            }
            return ActionType.Normal;
        }

        /// <summary>
        /// Raised for INFO requests, accepts and cancels, for shared-file uploads and downloads,
        /// and for local read failures in SetPortrait, SetVoiceClipRequest and SendFile. Every
        /// accessor in this class locks on the manager instance itself while combining or removing
        /// delegates.
        /// </summary>
        internal event ShareContentHandler ShareContentNotify
        {
            add
            {
                lock (this)
                {
                    this._shareContentNotify = (ShareContentHandler) Delegate.Combine(this._shareContentNotify, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._shareContentNotify = (ShareContentHandler) Delegate.Remove(this._shareContentNotify, value);
                }
            }
        }

        public event ADHandler ADEvent
        {
            add
            {
                lock (this)
                {
                    this._adEvent = (ADHandler) Delegate.Combine(this._adEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._adEvent = (ADHandler) Delegate.Remove(this._adEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised by OnSetUserInfo, OnGetSsis, OnGetConfig and OnSubscribe. Each of them reports
        /// only its final outcome, after any retries.
        /// </summary>
        public event HttpEventHandler HttpTransEvent
        {
            add
            {
                lock (this)
                {
                    this._httpTransEvent = (HttpEventHandler) Delegate.Combine(this._httpTransEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._httpTransEvent = (HttpEventHandler) Delegate.Remove(this._httpTransEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised for portrait download, upload and delete. The listener tells them apart by
        /// args.type: Photo, Portrait or PortraitDelete.
        /// </summary>
        public event ShareContentHandler PortraitChanged
        {
            add
            {
                lock (this)
                {
                    this._portraitChanged = (ShareContentHandler) Delegate.Combine(this._portraitChanged, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._portraitChanged = (ShareContentHandler) Delegate.Remove(this._portraitChanged, value);
                }
            }
        }

        /// <summary>
        /// Raised only after a downloaded group picture has been decoded and accepted by
        /// AssignThumbNail.
        /// </summary>
        public event ShareContentHandler PGGroupPortraitChanged
        {
            add
            {
                lock (this)
                {
                    this._pgGroupPortraitChanged = (ShareContentHandler) Delegate.Combine(this._pgGroupPortraitChanged, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._pgGroupPortraitChanged = (ShareContentHandler) Delegate.Remove(this._pgGroupPortraitChanged, value);
                }
            }
        }

        /// <summary>
        /// Raised for voice-clip upload and download results. A failure to read the clip file
        /// before upload goes to ShareContentNotify instead.
        /// </summary>
        public event ShareContentHandler VoiceClipNotifyEvent
        {
            add
            {
                lock (this)
                {
                    this._voiceClipNotifyEvent = (ShareContentHandler) Delegate.Combine(this._voiceClipNotifyEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._voiceClipNotifyEvent = (ShareContentHandler) Delegate.Remove(this._voiceClipNotifyEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised once per general-info request, with the result of the final attempt.
        /// </summary>
        public event GeneralInfoHandler GeneralInfoEvent
        {
            add
            {
                lock (this)
                {
                    this._generalInfoEvent = (GeneralInfoHandler) Delegate.Combine(this._generalInfoEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._generalInfoEvent = (GeneralInfoHandler) Delegate.Remove(this._generalInfoEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised when a response to a keep-alive INFO arrives with status 200. The sender is the
        /// To URI string.
        /// </summary>
        public event EventHandler KeepAliveRspEvent
        {
            add
            {
                lock (this)
                {
                    this._keepAliveRspEvent = (EventHandler) Delegate.Combine(this._keepAliveRspEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._keepAliveRspEvent = (EventHandler) Delegate.Remove(this._keepAliveRspEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised for the four news request types, whether the request succeeded or not.
        /// </summary>
        public event delOnNewsInfoManagerHasEvent NewsInfoEvent
        {
            add
            {
                lock (this)
                {
                    this._newsInfoEvent = (delOnNewsInfoManagerHasEvent) Delegate.Combine(this._newsInfoEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._newsInfoEvent = (delOnNewsInfoManagerHasEvent) Delegate.Remove(this._newsInfoEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised for the three address-book request types, whatever their status.
        /// </summary>
        public event OnAddressBookHandler AddressBookEvent
        {
            add
            {
                lock (this)
                {
                    this._addressBookEvent = (OnAddressBookHandler) Delegate.Combine(this._addressBookEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._addressBookEvent = (OnAddressBookHandler) Delegate.Remove(this._addressBookEvent, value);
                }
            }
        }

        /// <summary>
        /// Raised once per update download, with UpdateOverEventArgs holding either the file path
        /// or the status code as text.
        /// </summary>
        public event EventHandler OnAppUpdateOverEvent
        {
            add
            {
                lock (this)
                {
                    this._appUpdateOverEvent = (EventHandler) Delegate.Combine(this._appUpdateOverEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._appUpdateOverEvent = (EventHandler) Delegate.Remove(this._appUpdateOverEvent, value);
                }
            }
        }
    }
}
