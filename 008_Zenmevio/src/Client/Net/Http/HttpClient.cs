/*
 * Wraps HttpWebRequest for the client's server calls, giving each call back as a RequestResult
 * with a status code, raw bytes, UTF-8 text and an error description. Public-facing methods build
 * the URL with AddValue2URI and AddSSIC2URI, then create a request with GetWebRequest or
 * GetWebRequestForUploadVoiceClip and pass it to SendHttpMessage, which writes any POST body,
 * reads the whole response and maps failures onto status codes. DownLoadCabFile is separate and
 * streams a response straight into a file. Traffic is logged through ToolsUtility only when its
 * config Mode flag is false, and the constructor's proxy and connection-limit settings apply to
 * the whole process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Zenmevio.Client.Mobile.Utility;
using System.IO;
namespace Zenmevio.Client.Net.Http
{
    /// <summary>
    /// Client for HTTP requests to the servers.
    /// </summary>
    public class HttpClient
    {

        /// <summary>
        /// Chunk size in bytes for copying response streams, used both when reading into memory and
        /// when writing a download to disk.
        /// </summary>
        private const int BUFFER_SIZE = 2048;
        /// <summary>
        /// Constructor.
        /// </summary>
        public HttpClient()
        {
            // When the NET config flag is set, every WebRequest in the process goes through this
            // fixed proxy on port 80, because GlobalProxySelection is global rather than per
            // request; each new HttpClient sets it again.
            if (ToolsUtility._AppConfig.NET)
            {
                WebProxy wp = new WebProxy("10.0.0.172", 80);

                GlobalProxySelection.Select = wp;
            }

            // Process-wide setting that allows up to 100 open connections per host instead of the
            // framework's small default, so parallel calls are not queued behind each other.
            ServicePointManager.DefaultConnectionLimit = 100;
        }
        /// <summary>
        /// Send http message.
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="buffer">Message to send</param>
        /// <returns>Result</returns>
        private RequestResult SendHttpMessage(HttpWebRequest request, byte[] buffer)
        {
            // Holds the URL and one "name: value" line per request header; it is built only for
            // the logs below.
            StringBuilder sendwordstr = new StringBuilder();//记录请求头
            // Send logging runs only when Mode is false; any exception while building or writing
            // the log is swallowed so it cannot stop the request.
            if (!ToolsUtility._AppConfig.Mode)
            {
                try
                {
                    sendwordstr.Append(request.RequestUri.AbsoluteUri + "\r\n");

                    string key = null;
                    foreach (string tmpKey in request.Headers.AllKeys)
                    {
                        key = tmpKey;
                        sendwordstr.Append(String.Format("{0}: {1} \r\n", key, request.Headers[key]));
                    }

                    string data = "HttpWebRequest Sender" + DateTime.Now;
                    ToolsUtility.LogSentLog(data, sendwordstr.ToString());
                    if (buffer != null)
                    {
                        // The logged length is the header text length plus the body byte count,
                        // and the body is decoded as UTF-8 so it can be appended to the header
                        // text.
                        ToolsUtility.LogGprsWriter(GprsLogChannel.PCSCF, GprsLogType.Send, request.Method, request.RequestUri.AbsoluteUri, (sendwordstr.ToString().Length + buffer.Length), sendwordstr.ToString() + Encoding.UTF8.GetString(buffer, 0, buffer.Length));
                    }
                    else
                    {
                        ToolsUtility.LogGprsWriter(GprsLogChannel.PCSCF, GprsLogType.Send, request.Method, request.RequestUri.AbsoluteUri, sendwordstr.ToString().Length, sendwordstr.ToString());
                    }
                }
                catch { }
            }

            // Res is returned on every path, including failures, so callers always get an object
            // and must check StatusCode rather than test for null.
            RequestResult Res = new RequestResult();
            Stream reqStream = null;
            HttpWebResponse response = null;
            Stream resStream = null; ;

            try
            {
                byte[] bytes = new byte[BUFFER_SIZE];

                // Only POST requests get a request stream; the body is written in full and the
                // stream closed before GetResponse, because the request is not sent until that
                // stream is closed. A POST with a null or empty buffer still opens and closes the
                // stream and sends no body.
                if (request.Method == "POST")
                {
                    reqStream = request.GetRequestStream();
                    if (buffer != null && buffer.Length > 0)
                    {
                        reqStream.Write(buffer, 0, buffer.Length);
                        reqStream.Flush();
                    }
                    reqStream.Close();
                    reqStream = null;
                }

                // Write buffering is turned off only after the body is written, just before the
                // response is requested.
                request.AllowWriteStreamBuffering = false;
                response = (HttpWebResponse)request.GetResponse();

                resStream = response.GetResponseStream();
                int len;
                using (MemoryStream ms = new MemoryStream())
                {
                    // Copies the response in BUFFER_SIZE chunks until Read returns 0, so a body of
                    // any length ends up whole in the MemoryStream; for example a 5000-byte body
                    // takes reads of 2048, 2048 and 904.
                    while ((len = resStream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        ms.Write(bytes, 0, len);
                    }
                    ms.Flush();

                    Res.buffer = ms.ToArray();
                    // The same bytes are kept both raw, for binary content such as images and
                    // audio, and decoded as UTF-8 text.
                    Res.strResult = Encoding.UTF8.GetString(Res.buffer, 0, Res.buffer.Length);

                    Res.StatusCode = response.StatusCode;

                    // A 200 response can carry an application result in the x-sp-result header;
                    // when that value is numeric it replaces the HTTP status, so a header of "401"
                    // makes the caller see 401 even though the transport succeeded. A missing or
                    // non-numeric header leaves 200.
                    if (Res.StatusCode == HttpStatusCode.OK)
                    {
                        string strErrorCode = response.Headers["x-sp-result"];
                        if (Microsoft.VisualBasic.Information.IsNumeric(strErrorCode))
                        {
                            Res.StatusCode = (HttpStatusCode)System.Int32.Parse(strErrorCode);
                        }
                    }

                    LogReceived(request, response, Res.strResult);
                }

                // When Content-Disposition is present, strResult is replaced by the text after the
                // first double quote minus its last character, so attachment; filename="a.wav"
                // yields a.wav; with no quote in the header, IndexOf gives -1, the whole value is
                // kept and only its final character is dropped.
                string szContentDisposition = response.Headers["Content-Disposition"];
                if (szContentDisposition != null)
                {
                    Res.strResult = szContentDisposition.Substring(szContentDisposition.IndexOf("\"") + 1);
                    Res.strResult = Res.strResult.Remove(Res.strResult.Length - 1, 1);
                }

                resStream.Close();
                response.Close();
                resStream = null;
                response = null;

            }
            catch (WebException webEx)
            {
                // ProtocolError means the server answered with an error status, so its response
                // and body can still be read.
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    if (webEx.Response is HttpWebResponse)
                    {
                        HttpWebResponse rsp = webEx.Response as HttpWebResponse;
                        // The real server status is kept, and the error body is read as text,
                        // stored and logged the same way as a successful response.
                        Res.StatusCode = rsp.StatusCode;

                        Stream responseStream = null;
                        StreamReader reader = null;
                        try
                        {
                            responseStream = rsp.GetResponseStream();
                            if (responseStream != null)
                            {
                                reader = new StreamReader(responseStream);
                                Res.strResult = reader.ReadToEnd();
                                Res.ErrorDescripton = Res.strResult;
                                LogReceived(request, rsp, Res.strResult);
                            }
                        }
                        catch { }
                        finally
                        {
                            if (reader != null)
                                reader.Close();
                            if (responseStream != null)
                                responseStream.Close();
                            reader = null;
                            responseStream = null;
                        }

                        // ErrorDescripton first holds the error body but is then overwritten with
                        // the exception's error stack; the body itself stays in strResult.
                        Res.ErrorDescripton = ToolsUtility.BuildErrorStack(webEx);
                    }
                    else
                    {
                        // A protocol error without an HttpWebResponse is reported as status 400,
                        // described by the WebExceptionStatus name.
                        Res.StatusCode = (HttpStatusCode)400;
                        Res.ErrorDescripton = webEx.Status.ToString();
                    }
                    ToolsUtility.LogWriter("HttpClient.CallBack.WebException", Res.StatusCode.ToString() + ":" + Res.ErrorDescripton + ":" + webEx.Status);
                }
                else
                {
                    // Any other WebException status, such as a connection or timeout failure, is
                    // reported as status 502 with that code's enum name as the description.
                    Res.StatusCode = (HttpStatusCode)502;
                    Res.ErrorDescripton = ((HttpStatusCode)502).ToString();
                    ToolsUtility.LogWriter("HttpClient.CallBack.WebException", webEx.Status.ToString());
                }

            }
            catch (Exception e)
            {
                ToolsUtility.LogWriter("HttpClient.CallBack", ToolsUtility.BuildErrorStack(e));
                // Exceptions that are not WebExceptions are all reported as status 306 with the
                // exception message.
                Res.StatusCode = (HttpStatusCode)306;
                Res.ErrorDescripton = e.Message;
            }
            finally
            {
                // Streams left open by an exception part way through are closed here; the success
                // path already closed them and set them to null.
                if (reqStream != null)
                {
                    reqStream.Close();
                    reqStream = null;
                }

                if (resStream != null)
                {
                    resStream.Close();
                    resStream = null;
                }
                if (resStream != null)
                {
                    resStream.Close();
                    resStream = null;
                }
            }
            return Res;

        }

        /// <summary>
        /// Post message.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="pSendMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult PostMessage(string pUrl, byte[] pSendMessage, string pContentType, int Timeout)
        {
            // The request becomes a POST only when there is a non-empty body; a null or empty
            // message produces a GET request with no body.
            HttpWebRequest request = GetWebRequest(pUrl, (pSendMessage != null && pSendMessage.Length > 0), pContentType, Timeout);
            if (pSendMessage != null && pSendMessage.Length > 0)
            {
                // Replaces the zero ContentLength set by GetWebRequest with the real payload size,
                // which must match the bytes SendHttpMessage writes.
                request.ContentLength = pSendMessage.Length;
            }
            return SendHttpMessage(request, pSendMessage);
        }
        /// <summary>
        /// Post message.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="pMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult PostMessage(string pUrl, string pMessage, string pContentType, int Timeout)
        {
            byte[] buffer;
            // A null or empty string becomes a null buffer, so the byte overload sends it as a
            // GET.
            if (pMessage != null && pMessage != "")
            {
                buffer = Encoding.UTF8.GetBytes(pMessage);
            }
            else
            {
                buffer = null;
            }
            return PostMessage(pUrl, buffer, pContentType, Timeout);
        }
        /// <summary>
        /// Get Voice Clip.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="pMessage">Message</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult GetVoiceClipFile(string pUrl, string pMessage, string pContentType, int Timeout)
        {
            // Appends the encoded session value as parameter c and then Action=voiceclip; the
            // request is a POST with no body, ContentLength 0, asking from byte 0 onward in wav
            // form.
            pUrl = AddSSIC2URI(pUrl);
            pUrl = AddValue2URI(pUrl, "Action", "voiceclip");
            HttpWebRequest request = GetWebRequest(pUrl, true, "", Timeout);
            request.AddRange(0);
            request.Accept = "audio/wav;type=pcm";

            return SendHttpMessage(request, null);
        }
        /// <summary>
        /// Download cab file.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="p_strTargetFileFullPath">Target file path</param>
        /// <param name="TimeOut">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult DownLoadCabFile(string pUrl, string p_strTargetFileFullPath, int TimeOut)
        {
            RequestResult Res = new RequestResult();
            HttpWebResponse response = null;
            Stream resStream = null;
            HttpWebRequest wrq = null;
            FileStream fs = null;
            byte[] cache = null;
            int len = 0;
            bool blnResult = false;
            // A null, empty or blank URL or target path returns status 400 at once, without
            // touching the network or the file system.
            if (pUrl == null || pUrl.Trim().Length < 1)
            {
                Res.StatusCode = (HttpStatusCode)400;
                return Res;
            }
            if (p_strTargetFileFullPath == null || p_strTargetFileFullPath.Trim().Length < 1)
            {
                Res.StatusCode = (HttpStatusCode)400;
                return Res;
            }
            try
            {
                // Called before File.Create, which creates the target file or truncates an
                // existing one.
                ToolsUtility.blnDumpFile(p_strTargetFileFullPath);

                wrq = WebRequest.Create(pUrl.Trim()) as HttpWebRequest;
                // The download timeout is fixed at 10000 ms.
                wrq.Timeout = 10000;

                fs = File.Create(p_strTargetFileFullPath);
                cache = new byte[BUFFER_SIZE];
                wrq.AllowWriteStreamBuffering = false;
                // Sends the HttpWebRequest, and waits for a response.
                response = (HttpWebResponse)wrq.GetResponse();
                // Gets the stream associated with the response.
                resStream = response.GetResponseStream();
                // Streams the body to disk in BUFFER_SIZE chunks, so the whole file is never held
                // in memory.
                while ((len = resStream.Read(cache, 0, cache.Length)) > 0)
                {
                    fs.Write(cache, 0, len);
                }
                fs.Flush();
                // Success requires the written byte count to equal the Content-Length header; if
                // the server sends no length, ContentLength is -1 and the download counts as
                // failed.
                blnResult = (fs.Length == response.ContentLength);
                fs.Close();
                fs = null;

            }
            catch (WebException)
            {
                // Any status taken from the response here is replaced below, since the final
                // status is set only from blnResult.
                if (response != null)
                    Res.StatusCode = response.StatusCode;
                blnResult = false;
            }
            catch (Exception)
            {
                blnResult = false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();

                if (resStream != null)
                {
                    resStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }

            }
            // The returned status is always 200 or 400: 200 only when the full expected length was
            // written, 400 for every failure, including a partial file left on disk.
            if (blnResult)
            {
                Res.StatusCode = HttpStatusCode.OK;
            }
            else
            {
                Res.StatusCode = (HttpStatusCode)400;
            }
            return Res;

        }
        /// <summary>
        /// Post message with ssic.
        /// <param name="pUrl">Url</param>
        /// <param name="pMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        /// </summary>
        internal RequestResult PostMessageWithSSIC(string pUrl, string pMessage, string pContentType, int Timeout)
        {
            // Adds the encoded session value as parameter c before the string is UTF-8 encoded and
            // posted.
            pUrl = AddSSIC2URI(pUrl);
            return this.PostMessage(pUrl, pMessage, pContentType, Timeout);
        }

        /// <summary>
        /// Post message with ssic.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="pMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult PostMessageWithSSIC(string pUrl, byte[] pMessage, string pContentType, int Timeout)
        {
            // Same as the string overload but takes bytes ready to send.
            pUrl = AddSSIC2URI(pUrl);
            return this.PostMessage(pUrl, pMessage, pContentType, Timeout);
        }

        /// <summary>
        /// Get portrait.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="uri">Uri</param>
        /// <param name="size">Size</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult GetPortrait(string pUrl, string uri, string size, int Timeout)
        {
            // Parameters are appended in the order Uri, c, Size; the values of uri and size go
            // into the URL as given, without encoding.
            pUrl = AddValue2URI(pUrl, "Uri", uri);
            pUrl = AddSSIC2URI(pUrl);
            pUrl = AddValue2URI(pUrl, "Size", size);
            HttpWebRequest request = GetWebRequest(pUrl, false, "", Timeout);

            // Limits the response to the four image types listed; the image bytes come back in
            // RequestResult.buffer.
            request.Accept = "image/gif,image/jpeg,image/bmp,image/png";
            return SendHttpMessage(request, null);
        }
        /// <summary>
        /// Get message.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns></returns>
        internal RequestResult GetMessage(string pUrl, int Timeout)
        {
            // Sends the URL as given, without adding the session parameter.
            HttpWebRequest request = GetWebRequest(pUrl, false, "", Timeout);
            return SendHttpMessage(request, null);
        }
        /// <summary>
        /// Get message.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns></returns>
        internal RequestResult GetNewsInfoMessage(string pUrl, int Timeout)
        {
            // Same as GetMessage except that the encoded session value is appended as parameter c.
            pUrl = AddSSIC2URI(pUrl);
            HttpWebRequest request = GetWebRequest(pUrl, false, "", Timeout);
            return SendHttpMessage(request, null);
        }
        /// <summary>
        /// Upload share content.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="pMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="fileLength">File length</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult UploadShareContent(string pUrl, byte[] pMessage, string pContentType, int fileLength, int Timeout)
        {
            // FileSize and c are appended, then the Range header asks for bytes 0 to fileLength -
            // 1; for fileLength 5000 that is bytes 0-4999.
            pUrl = AddValue2URI(pUrl, "FileSize", fileLength.ToString());
            pUrl = AddSSIC2URI(pUrl);

            HttpWebRequest request = GetWebRequest(pUrl, true, pContentType, Timeout);
            request.AddRange(0, fileLength - 1);
            if (pMessage != null && pMessage.Length > 0)
            {
                request.ContentLength = pMessage.Length;
            }
            return SendHttpMessage(request, pMessage);
        }

        /// <summary>
        /// upload voice clip.
        /// </summary>
        /// <param name="pUrl">Url</param>
        /// <param name="sid">Receiver</param>
        /// <param name="pMessage">Message to send</param>
        /// <param name="pContentType">Content type</param>
        /// <param name="fileLength">File length</param>
        /// <param name="Timeout">Timeout</param>
        /// <returns>Result</returns>
        internal RequestResult UploadVoiceClip(string pUrl, string sid, byte[] pMessage, string pContentType, int fileLength, int Timeout)
        {
            // Adds FileSize, Action=voiceclip, the receiver as To, and the session value as c, in
            // that order; the upload goes through the dedicated request builder, which also sends
            // the session in a Cookie header.
            pUrl = AddValue2URI(pUrl, "FileSize", fileLength.ToString());
            pUrl = AddValue2URI(pUrl, "Action", "voiceclip");
            pUrl = AddValue2URI(pUrl, "To", sid);
            pUrl = AddSSIC2URI(pUrl);
            HttpWebRequest request = GetWebRequestForUploadVoiceClip(pUrl, pMessage.Length, true, pContentType, Timeout);
            if (pMessage != null && pMessage.Length > 0)
            {
                request.ContentLength = pMessage.Length;
            }
            return SendHttpMessage(request, pMessage);
        }
        /// <summary>
        /// 获取系统配置
        /// </summary>
        /// <param name="pUrl"></param>
        /// <param name="sPlatform"></param>
        /// <param name="sVersion"></param>
        /// <param name="nTimeOut"></param>
        /// <returns></returns>
        internal RequestResult GetAddressBookConfig(string pUrl, string sPlatform, string sVersion, int nTimeOut)
        {
            // A GET with Platform, Version and the session parameter appended to the URL.
            pUrl = AddValue2URI(pUrl, "Platform", sPlatform);
            pUrl = AddValue2URI(pUrl, "Version", sVersion);
            pUrl = AddSSIC2URI(pUrl);

            HttpWebRequest oWebRequest = GetWebRequest(pUrl, false, "", nTimeOut);
            return SendHttpMessage(oWebRequest, null);
        }

        /// <summary>
        /// 上传本地通讯录
        /// </summary>
        /// <param name="sUrl"></param>
        /// <param name="sPlatform"></param>
        /// <param name="pMessage">xml数据的byte[]</param>
        /// <param name="sSessionString"></param>
        /// <param name="nTimeOut"></param>
        /// <returns></returns>
        internal RequestResult UploadAddressBook(string sUrl, string sPlatform, byte[] pMessage, string sSessionString, int nTimeOut)
        {
            // The session string goes into the URL unencoded as SessionString, next to the encoded
            // c parameter.
            sUrl = AddValue2URI(sUrl, "Platform", sPlatform);
            sUrl = AddValue2URI(sUrl, "SessionString", sSessionString);
            sUrl = AddSSIC2URI(sUrl);

            // The content type is set to text/xml after GetWebRequest, since an empty content type
            // is passed to it; ContentLength is set from pMessage so it matches the body written.
            HttpWebRequest oWebRequest = GetWebRequest(sUrl, true, "", nTimeOut);
            oWebRequest.ContentLength = pMessage.Length;
            oWebRequest.ContentType = "text/xml";
            return SendHttpMessage(oWebRequest, pMessage);
        }

        /// <summary>
        /// 获取所有联系人
        /// </summary>
        /// <param name="sPlatform">Android/WM等</param>
        /// <param name="sPage">页码</param>
        /// <param name="sPageSize">页面大小</param>
        /// <param name="nTimeOut">超时时间</param>
        /// <returns></returns>
        internal RequestResult GetAddressBook(string sUrl, string sPlatform, string sPage, string sPageSize, int nTimeOut)
        {
            // Unlike the other builders, c is appended first, so Platform, Page and PageSize
            // follow it with &.
            sUrl = AddSSIC2URI(sUrl);
            sUrl = AddValue2URI(sUrl, "Platform", sPlatform);
            sUrl = AddValue2URI(sUrl, "Page", sPage);
            sUrl = AddValue2URI(sUrl, "PageSize", sPageSize);
            HttpWebRequest oWebRequest = GetWebRequest(sUrl, false, "", nTimeOut);
            oWebRequest.Headers.Add("Accept-Language", "utf-8");
            return SendHttpMessage(oWebRequest, null);
        }

        /// <summary>
        /// Unlike GetWebRequest, this always makes a POST, always asks for a range from byte 0,
        /// sends the encoded session value as a Cookie header and sets no X-Online-Host header or
        /// redirect settings.
        /// </summary>
        private HttpWebRequest GetWebRequestForUploadVoiceClip(string sUrl, int nLenght, bool pIsPost, string pContentType, int nTimeout)
        {
            HttpWebRequest request = WebRequest.Create(sUrl) as HttpWebRequest;
            request.Timeout = nTimeout;
            request.UserAgent = "IIC2.0/PocketPC 0.8.0";

            request.ContentType = pContentType;
            request.Method = "POST";
            request.AddRange(0);
            request.Headers.Add("Cookie", HttpWebRequestHelper.UrlEncode(ToolsUtility._ssic));
            request.Headers.Add("Accept-Charset", "utf-8");

            if (!ToolsUtility._AppConfig.NET)
            {
                request.Headers.Add("X-UP-CALLING-LINE-ID", ToolsUtility._AppConfig.MobileNo);
            }

            return request;
        }
        /// <summary>
        /// add value to Uri.
        /// </summary>
        private string AddSSIC2URI(string pUrl)
        {
            // The session value is URL-encoded before being appended as parameter c.
            return AddValue2URI(pUrl, "c", HttpWebRequestHelper.UrlEncode(ToolsUtility._ssic));
        }
        private string AddValue2URI(string url, string type, string value)
        {
            StringBuilder sb = new StringBuilder(url);
            if (url.IndexOf("?") >= 0)
            {
                sb.Append("&");
            }
            else
            {
                sb.Append("?");
            }
            sb.Append(type).Append("=").Append(value);
            return sb.ToString();
        }
        /// <summary>
        /// Get web request.
        /// </summary>
        private HttpWebRequest GetWebRequest(string pUrl, bool pIsPost, string pContentType, int Timeout)
        {
            // Every request gets the same timeout in milliseconds, user agent, UTF-8
            // Accept-Charset and an X-Online-Host header holding the host taken from the URL.
            HttpWebRequest request = WebRequest.Create(pUrl) as HttpWebRequest;

            request.Timeout = Timeout;

            request.UserAgent = "IIC2.0/PocketPC 0.8.0";
            request.Headers.Add("Accept-Charset", "utf-8");
            request.Headers.Add("X-Online-Host", HttpWebRequestHelper.GetHostByUrl(pUrl));
            // The caller-line header with the configured mobile number is sent only when the NET
            // flag is off, which is also when the constructor sets no proxy.
            if (!ToolsUtility._AppConfig.NET)
            {
                request.Headers.Add("X-UP-CALLING-LINE-ID", ToolsUtility._AppConfig.MobileNo);
            }
            // A content type is applied only to POST requests and only when it is non-empty; GET
            // requests never get one.
            if (pContentType != "" && pContentType != null)
            {
                if (pIsPost)
                {
                    request.ContentType = pContentType;
                }
            }
            if (pIsPost)
            {
                // POSTs start with ContentLength 0 so a request with no body is valid; callers
                // that send a body overwrite it with the real length.
                request.Method = "POST";
                request.ContentLength = 0;
            }

            request.AllowAutoRedirect = true;
            // Redirects are followed automatically, up to 10 in a row.
            request.MaximumAutomaticRedirections = 10;

            return request;
        }
        /// <summary>
        /// Log received response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="result"></param>
        private void LogReceived(HttpWebRequest request, HttpWebResponse response, string result)
        {
            // Receive logging shares the Mode check and the swallowed exceptions of the send
            // logging in SendHttpMessage.
            if (!ToolsUtility._AppConfig.Mode)
            {
                try
                {
                    // Builds status, status description, one "name:value" line per response header
                    // and then the body text, each line ending in CRLF.
                    StringBuilder resstr = new StringBuilder();
                    string linefinal = "\r\n";
                    string compart = ":";
                    resstr.Append("StatusCode");
                    resstr.Append(compart);
                    resstr.Append(response.StatusCode);
                    resstr.Append(linefinal);
                    resstr.Append("StatusDescription");
                    resstr.Append(compart);
                    resstr.Append(response.StatusDescription);
                    resstr.Append(linefinal);
                    foreach (String key in response.Headers.Keys)
                    {
                        resstr.Append(key);
                        resstr.Append(compart);
                        resstr.Append(response.Headers[key]);
                        resstr.Append(linefinal);
                    }
                    resstr.Append(result);
                    // The length passed to the log is the body text length only, not the length of
                    // the full logged text with its headers.
                    ToolsUtility.LogGprsWriter(GprsLogChannel.PCSCF, GprsLogType.Recv, request.Method, request.RequestUri.AbsoluteUri, result.Length, resstr.ToString());
                }
                catch { }
            }
        }
    }
}
