/*
 * NewsInfoManager serves news channel lists, catalogs and article bodies. It answers from a static
 * cache when it can, and otherwise queues HTTP requests and answers later through UpdateNewsInfo.
 * GetDetails is the entry point: a null, empty or "0" id asks for the channel list, and any other
 * id asks for that catalog or body. Responses arrive in the HttpManager Handler overload, which
 * parses them. The On* methods then store catalogs and bodies in _hstLocalCache by sID and images
 * by icon URL, and map child ids to their URLs in _hstNewsInfoUrl. The _bIsRun flag stays set
 * while a fetch is pending.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Http;

namespace Zenmevio.Client.IMCore
{
    /// <summary>
    /// Event Handler of NewsInfoManager
    /// </summary>
    public class NewsInfoManager : ManagerBase 
    {
        /// <summary>
        /// Raised with a null sender when GetDetails answers from the cache, and with this manager
        /// as sender when an HTTP response is handled.
        /// </summary>
        public event OnNewsInfoManagerHasEvent UpdateNewsInfo;

        SipcApp _objSipcApp = null;
        HttpManager _objHttpManager = null;
        /// <summary>
        /// Static, so every instance shares it. It holds three kinds of key: entry ids (catalogs
        /// and bodies), icon URLs (image entries), and "Root" for the channel list.
        /// </summary>
        private static Hashtable _hstLocalCache = new Hashtable();
        /// <summary>
        /// Store all the NewsInfo channel's details
        /// </summary>
        private static Hashtable _hstNewsInfoUrl = new Hashtable();
        /// <summary>
        /// Set by GetDetails before a lookup. It is cleared when a cached answer is delivered, or
        /// when Handler finishes or fails on a catalog or body response.
        /// </summary>
        bool _bIsRun = false;

        public NewsInfoManager(SipcApp p_objSipcApp, HttpManager p_objHttpManager)
        {
            this._objSipcApp = p_objSipcApp;
            this._objHttpManager = p_objHttpManager;
            // Every news HTTP response, including image downloads, comes back through
            // Handler(SendItemClass, HttpEventArgs).
            this._objHttpManager.NewsInfoEvent += new delOnNewsInfoManagerHasEvent(Handler);
        }

        /// <summary>
        /// Core of NewsInfoManager
        /// </summary>
        /// <param name="p_strID">ID of required Channel or Title</param>
        public void GetDetails(string p_strID, string sPid,
            int nSelectIndex, int nStartY)
        {
            // Only "0" is exempt, so a null or empty id is also dropped while a request is
            // pending.
            if ((_bIsRun) && (p_strID != "0")) // "0" is never skipped
                return;
            //store the catalog's selected index and start y pos
            if (sPid != null && sPid != "")
            {
                // sPid is the parent catalog's id; the selection index and scroll start are saved
                // on its cached entry so they come back when that entry is returned again.
                NewsInfoEntryBase objCatalog = _hstLocalCache[sPid] as NewsInfoEntryBase;
                if (objCatalog != null)
                {
                    objCatalog.m_nStartY = nStartY;
                    objCatalog.m_nSelectIndex = nSelectIndex;
                }
            }

            NewsInfoEventArgs args = null;
            // When the lookup only queues a fetch it returns null, so the flag stays set until
            // Handler processes the response.
            _bIsRun = true;
            if ((p_strID == null) || (p_strID == string.Empty) || (p_strID == "0"))
                args = GetNewsInfoChannels();
            else
                args = GetNewsInfoContent(p_strID);
            // With no subscriber the cached result is discarded and _bIsRun stays true, so later
            // non-"0" requests are dropped.
            if (UpdateNewsInfo != null && args != null)
            {
                UpdateNewsInfo(null, args);
                _bIsRun = false;
            }
        }

        #region Handler
        /// <summary>
        /// Handler of SipcApp
        /// </summary>
        internal override void Handler(McpNetEventArgs args)
        {
        }

        /// <summary>
        /// Handler of HttpManager
        /// Handle the response of news info
        /// </summary>
        internal void Handler(SendItemClass senditem, HttpEventArgs e)
        {
            NewsInfoEventArgs newsinfoEventArgs = null;
            // The request URL is copied into the event args, so image entries can be keyed by URL
            // and the parser receives the source URL.
            e.fileURI = senditem.url;
            try
            {
                switch (senditem.type)
                {
                    case HttpEventType.GetInfoImageList:
                        // Image responses with a non-OK status produce nothing and leave _bIsRun
                        // alone, since image downloads run alongside catalog and body requests.
                        if (e.status == System.Net.HttpStatusCode.OK)
                        {
                            newsinfoEventArgs = ChangeImage(e);
                            if (newsinfoEventArgs != null)
                                OnChangeImage(newsinfoEventArgs);

                        }
                        break;
                    case HttpEventType.GetInfoChannelList:
                    case HttpEventType.GetInfoCatalog:
                    case HttpEventType.GetInfoBody:
                        // ChangeNewsInfo reclassifies all three request types by the parsed nType,
                        // so a channel-list request can come back as GetInfoCatalog or
                        // GetInfoBody.
                        newsinfoEventArgs = ChangeNewsInfo(senditem, e);
                        // A null result means parsing failed; the pending request is released and
                        // no event is raised.
                        if (newsinfoEventArgs == null)
                        {
                            _bIsRun = false;
                            return;
                        }
                        if (newsinfoEventArgs.httpEventType == HttpEventType.GetInfoBody)
                            OnChangeContent(newsinfoEventArgs);
                        else
                            OnChangeCatalog(newsinfoEventArgs);
                        _bIsRun = false;
                        break;
                    default:
                        break;
                }

                // The cache is updated by the On* methods before subscribers are notified, so a
                // handler calling GetDetails finds the new entry.
                if (UpdateNewsInfo != null && newsinfoEventArgs != null)
                    UpdateNewsInfo(this, newsinfoEventArgs);
            }
            catch
            {
                // A failure on an image response leaves _bIsRun as it is, so a catalog or body
                // request still in flight stays pending.
                if (senditem.type != HttpEventType.GetInfoImageList)
                    _bIsRun = false;
            }
        }

        /// <summary>
        /// Response of Download Logo type imgage
        /// </summary>
        private NewsInfoEventArgs ChangeImage(HttpEventArgs e)
        {
            // With no payload Handler gets null and raises nothing.
            if (e.Files == null)
                return null;
            NewsInfoEventArgs newsinfoEventArgs = new NewsInfoEventArgs();
            newsinfoEventArgs.nResultStatus = e.status;
            newsinfoEventArgs.httpEventType = e.Type;
            NewsInfoEntryBase objEntryBase = new NewsInfoImageEntry();

            // A payload that is not a decodable image throws here, and the exception is caught in
            // Handler.
            MemoryStream ms = new MemoryStream(e.Files);
            objEntryBase.LogoImg = new Bitmap(ms);

            objEntryBase.sIconUrl = e.fileURI;
            newsinfoEventArgs.Details = objEntryBase;
            return newsinfoEventArgs;
        }

        /// <summary>
        /// Response of Channel Item, Catalog Type Item , Body type Item
        /// </summary>
        private NewsInfoEventArgs ChangeNewsInfo(SendItemClass senditem, HttpEventArgs e)
        {
            NewsInfoEventArgs newsinfoEventArgs = null;
            // The parser receives the request URL and the raw response bytes.
            NewsInfoEntryBase objEntryBase =
                Zenmevio.Client.Net.Http.NewsInfoBuilder.ParseNewsInfoResponse.ParseNewsInfo(e.fileURI, e.Files);

            if (objEntryBase != null)
            {
                newsinfoEventArgs = new NewsInfoEventArgs();
                newsinfoEventArgs.nResultStatus = e.status;
                newsinfoEventArgs.Details = objEntryBase;
                newsinfoEventArgs.nType = objEntryBase.nType;
                // nType 0 marks a catalog; every other value is treated as a body.
                if (objEntryBase.nType == 0)
                {
                    NewsInfoCatalogEntry catalogEntry = objEntryBase as NewsInfoCatalogEntry;
                    if (catalogEntry != null)
                    {
                        lock (_hstLocalCache)
                        {
                            for (int i = 0; i < catalogEntry.oSubCatalogsArr.Count; i++)
                            {
                                // Sub-entries whose icon URL is already cached get that image at
                                // once; the rest are requested later by OnChangeCatalog.
                                string iconUrl = (catalogEntry.oSubCatalogsArr[i] as NewsInfoEntryBase).sIconUrl;
                                if (_hstLocalCache.ContainsKey(iconUrl))
                                    (catalogEntry.oSubCatalogsArr[i] as NewsInfoEntryBase).LogoImg =
                                        (_hstLocalCache[iconUrl] as NewsInfoEntryBase).LogoImg;
                            }
                        }
                    }
                    newsinfoEventArgs.httpEventType = HttpEventType.GetInfoCatalog;
                }
                else
                    newsinfoEventArgs.httpEventType = HttpEventType.GetInfoBody;
            }
            else
            {
                // An OK response that parses to nothing is queued again; any other status is
                // dropped.
                if (e.status == System.Net.HttpStatusCode.OK)//Parse判断返回的值无数据为空
                    _objHttpManager.ResendEnQueue(senditem);
            }

            return newsinfoEventArgs;
        }

        /// <summary>
        /// GetNewsInfo from Class
        /// </summary>
        private NewsInfoEventArgs GetNewsInfoChannels()
        {
            // The channel list is looked up under the key "Root".
            if (_hstLocalCache.ContainsKey("Root"))
            {
                NewsInfoCatalogEntry objCatalog;
                lock (_hstLocalCache)
                {
                    objCatalog = _hstLocalCache["Root"] as NewsInfoCatalogEntry;
                    for (int i = 0; i < objCatalog.oSubCatalogsArr.Count; i++)
                    {
                        NewsInfoEntryBase objEntryBase = objCatalog.oSubCatalogsArr[i] as NewsInfoEntryBase;
                        // A channel without a logo takes the cached image for its icon URL or
                        // queues a download. The list is returned at once, and the logos arrive
                        // later through image events.
                        if (objEntryBase.LogoImg == null)
                            if (_hstLocalCache.ContainsKey(objEntryBase.sIconUrl))
                                objEntryBase.LogoImg = (_hstLocalCache[objEntryBase.sIconUrl] as NewsInfoEntryBase).LogoImg;
                            else
                                _objHttpManager.GetNewsInfoRequest(objEntryBase.sIconUrl, HttpEventType.GetInfoImageList);
                    }

                    NewsInfoEventArgs args = new NewsInfoEventArgs();
                    args.Details = objCatalog;
                    args.httpEventType = HttpEventType.GetInfoChannelList;
                    args.nType = objCatalog.nType;
                    return args;
                }
            }
            else
            {
                // Returning null makes GetDetails raise nothing now; the list is delivered when
                // Handler processes this response.
                _objHttpManager.GetNewsInfoRequest(ToolsUtility._systemConfig.HTTPApplications.phoenix_info_url,
                    HttpEventType.GetInfoChannelList);
                return null;
            }
        }

        /// <summary>
        /// Get News Content
        /// </summary>
        /// <param name="p_strID">ID of ConentView</param>
        private NewsInfoEventArgs GetNewsInfoContent(string p_strID)
        {
            if (_hstLocalCache.ContainsKey(p_strID))
            {
                lock (_hstLocalCache)
                {
                    NewsInfoEntryBase objEntryBase = _hstLocalCache[p_strID] as NewsInfoEntryBase;
                    if (objEntryBase.nType == 0)
                    {
                        NewsInfoCatalogEntry objCatalog = objEntryBase as NewsInfoCatalogEntry;
                        // Catalogs older than 30 minutes are refetched. For example, one
                        // downloaded 31 minutes ago has a stamp earlier than now minus 30 minutes,
                        // so a refetch is queued and null is returned.
                        if (objCatalog.dDowdLoadStamp < DateTime.Now.AddMinutes(-30))
                        {
                            GetNewsInfoCatalog(p_strID);
                            return null;
                        }

                        for (int i = 0; i < objCatalog.oSubCatalogsArr.Count; i++)
                        {
                            NewsInfoEntryBase obj = objCatalog.oSubCatalogsArr[i] as NewsInfoEntryBase;
                            if (obj.LogoImg == null)
                            {
                                // Empty icon URLs are skipped. PicImage and LogoImg of a cached
                                // image entry hold the same bitmap, because OnChangeImage sets one
                                // from the other.
                                if (obj.sIconUrl != "")
                                    if (_hstLocalCache.ContainsKey(obj.sIconUrl))
                                        obj.LogoImg = (_hstLocalCache[obj.sIconUrl] as NewsInfoImageEntry).PicImage;
                                    else
                                        _objHttpManager.GetNewsInfoRequest(obj.sIconUrl, HttpEventType.GetInfoImageList);
                            }
                        }
                        NewsInfoEventArgs args = new NewsInfoEventArgs();
                        args.Details = objEntryBase;
                        args.httpEventType = HttpEventType.GetInfoCatalog;
                        return args;
                    }
                    else
                    {
                        NewsInfoContentEntry objContent = objEntryBase as NewsInfoContentEntry;
                        int count = objContent.BodyArr.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // BodyArr mixes plain strings (text) and image entries; every
                            // non-string item is cast to NewsInfoImageEntry.
                            if (objContent.BodyArr[i].GetType().ToString().ToLower() != "system.string")
                            {
                                NewsInfoImageEntry _NewsInfoImageEntry = objContent.BodyArr[i] as NewsInfoImageEntry;
                                if ((_NewsInfoImageEntry.PicImage == null) && (_NewsInfoImageEntry.sIconUrl != ""))
                                    if (_hstLocalCache.ContainsKey(_NewsInfoImageEntry.sIconUrl))
                                        _NewsInfoImageEntry.LogoImg = ((_hstLocalCache[_NewsInfoImageEntry.sIconUrl])
                                            as NewsInfoImageEntry).LogoImg;
                                    else
                                        _objHttpManager.GetNewsInfoRequest(_NewsInfoImageEntry.sIconUrl, HttpEventType.GetInfoImageList);
                            }
                        }

                        NewsInfoEventArgs args = new NewsInfoEventArgs();
                        args.Details = objEntryBase;
                        args.httpEventType = HttpEventType.GetInfoBody;
                        return args;
                    }
                }
            }
            else
            {
                // An id not yet in the cache is fetched, and null is returned until the response
                // arrives.
                GetNewsInfoCatalog(p_strID);
                return null;
            }
        }

        /// <summary>
        /// Get catalog from class
        /// </summary>
        private void GetNewsInfoCatalog(string p_strID)
        {
            // An id's URL is known only after its parent catalog has passed through
            // OnChangeCatalog.
            if (_hstNewsInfoUrl.ContainsKey(p_strID))
            {
                string strURL;
                lock (_hstNewsInfoUrl)
                {
                    strURL = _hstNewsInfoUrl[p_strID] as string;
                    // Requested as a channel list even for a child id; ChangeNewsInfo decides
                    // catalog or body from the parsed nType.
                    _objHttpManager.GetNewsInfoRequest(strURL, HttpEventType.GetInfoChannelList);
                }
            }
            else
            {
                // For an unknown id, the channel list is refreshed from the cache (or requested)
                // and its result discarded, and then the root list is requested again explicitly.
                GetNewsInfoChannels();
                _objHttpManager.GetNewsInfoRequest(ToolsUtility._systemConfig.HTTPApplications.phoenix_info_url,
                    HttpEventType.GetInfoChannelList);
            }
        }

        /// <summary>
        /// Response of ChannelItem and CatalogType initial
        /// </summary>
        private void OnChangeCatalog(NewsInfoEventArgs args)
        {
            if (args == null)
                return;
            NewsInfoCatalogEntry catalog = args.Details as NewsInfoCatalogEntry;
            // This stamp drives the 30-minute refresh check in GetNewsInfoContent.
            catalog.dDowdLoadStamp = DateTime.Now;
            // Stored by sID, replacing any earlier copy of the same catalog.
            _hstLocalCache[catalog.sID] = catalog;
            int count = catalog.oSubCatalogsArr.Count;
            for (int i = 0; i < count; i++)
            {
                NewsInfoEntryBase obj = catalog.oSubCatalogsArr[i] as NewsInfoEntryBase;
                // Empty icon URLs and icons already cached are not requested.
                if (!_hstLocalCache.ContainsKey(obj.sIconUrl) && obj.sIconUrl != "")
                    _objHttpManager.GetNewsInfoRequest(obj.sIconUrl, HttpEventType.GetInfoImageList);
                // Records each child's URL so a later GetDetails on that child's id can fetch it.
                _hstNewsInfoUrl[obj.sID] = obj.sUrl;
            }
            // The catalog's own icon is taken from the cache or requested.
            if (catalog.sIconUrl != "")
                if (_hstLocalCache.ContainsKey(catalog.sIconUrl))
                    catalog.LogoImg = (_hstLocalCache[catalog.sIconUrl] as NewsInfoImageEntry).PicImage;
                else
                    _objHttpManager.GetNewsInfoRequest(catalog.sIconUrl, HttpEventType.GetInfoImageList);

        }

        /// <summary>
        /// Response of BodyType item initial
        /// </summary>
        private void OnChangeContent(NewsInfoEventArgs args)
        {
            if (args == null)
                return;
            NewsInfoContentEntry objContent = args.Details as NewsInfoContentEntry;
            // Stored by sID, replacing any earlier copy of the same body.
            _hstLocalCache[objContent.sID] = objContent;

            int count = objContent.BodyArr.Count;
            for (int i = 0; i < count; i++)
            {
                if (objContent.BodyArr[i].GetType().ToString().ToLower() != "system.string")
                {
                    NewsInfoImageEntry _NewsInfoImageEntry = objContent.BodyArr[i] as NewsInfoImageEntry;
                    // A cached image entry replaces the body item in place; otherwise its download
                    // is queued and the item keeps its current entry.
                    if (_hstLocalCache.ContainsKey(_NewsInfoImageEntry.sIconUrl))
                        objContent.BodyArr[i] = _hstLocalCache[_NewsInfoImageEntry.sIconUrl] as NewsInfoImageEntry;
                    else
                        _objHttpManager.GetNewsInfoRequest(_NewsInfoImageEntry.sIconUrl, HttpEventType.GetInfoImageList);
                }
            }
            // The body's own icon is skipped when its URL is null or empty.
            if (objContent.sIconUrl != null && objContent.sIconUrl != "")
                if (_hstLocalCache.ContainsKey(objContent.sIconUrl))
                    objContent.LogoImg = (_hstLocalCache[objContent.sIconUrl] as NewsInfoImageEntry).PicImage;
                else
                    _objHttpManager.GetNewsInfoRequest(objContent.sIconUrl, HttpEventType.GetInfoImageList);
        }

        /// <summary>
        /// Response of ImageType initial
        /// </summary>
        private void OnChangeImage(NewsInfoEventArgs e)
        {
            if (e == null)
                return;
            NewsInfoImageEntry objImage = new NewsInfoImageEntry();
            // The entry built in ChangeImage replaces the new instance made on the line above.
            objImage = e.Details as NewsInfoImageEntry;
            // PicImage and LogoImg now refer to the same decoded bitmap, so lookups that read
            // either property get the image.
            objImage.PicImage = (Image)e.Details.LogoImg;
            // The entry is stored under its URL, replacing any earlier one, so the most recent
            // download wins.
            if (_hstLocalCache.ContainsKey(objImage.sIconUrl))
                _hstLocalCache.Remove(objImage.sIconUrl);
            _hstLocalCache[objImage.sIconUrl] = objImage;
        }
        #endregion
    }
}
