/*
 * Runs HttpApp against a real HttpListener on a loopback port and checks both sides of each
 * exchange. The constructor starts the listener, a background Serve thread and an activated
 * HttpApp. Serve records every incoming request in _received and answers it with whatever _reply
 * returns for that request's 1-based position. The HaveHttpRequestResult handler collects results
 * in _results, which Send polls, so results pile up across calls within one test. Tests may
 * replace _reply before sending, and Dispose deactivates the app before closing the listener,
 * which ends Serve.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Services.Ssi;

// ToolsUtility._AppConfig is process-wide and ReadConfig briefly holds a fresh one (NET true, the
// carrier proxy); test classes must not run while another one swaps it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenmevio.Tests
{
    /// <summary>
    /// HttpApp jobs against an HttpListener on 127.0.0.1, with PCDebug settings (no carrier proxy).
    /// </summary>
    public class HttpTests : IDisposable
    {
        /// <summary>
        /// Snapshot of one request as Serve saw it; Body holds the whole input stream, read before
        /// the reply is written.
        /// </summary>
        class Received { public string Method; public NameValueCollection Query, Headers; public byte[] Body; }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _base;
        private readonly List<Received> _received = new List<Received>();
        private readonly List<RequestResult> _results = new List<RequestResult>();
        private readonly HttpApp _app;
        /// <summary>Reply for the n-th request (from 1): status, body, x-sp-result header or null.</summary>
        private Func<int, Tuple<int, byte[], string>> _reply = n => Tuple.Create(200, Encoding.UTF8.GetBytes("<ok/>"), (string)null);

        public HttpTests()
        {
            // The config is shared by the whole process, so these overrides stay set for later
            // tests; MobileNo is what AssertCodeHeaders expects in X-UP-CALLING-LINE-ID.
            TestEnv.EnsureAppConfig();
            ToolsUtility._AppConfig.NET = false;
            ToolsUtility._AppConfig.MobileNo = "13900000001";
            // A credential as the sign-in returns it: Base64, with characters a URL must escape.
            ToolsUtility._ssic = "AbC+/x==";
            // _base has no trailing slash, because test URLs join it with paths such as
            // "/hds/upload.aspx"; the listener prefix adds the slash HttpListener requires.
            _base = "http://127.0.0.1:" + FreePort();
            _listener.Prefixes.Add(_base + "/");
            _listener.Start();
            // Runs in the background, so a Serve thread blocked in GetContext cannot keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            _app = new HttpApp();
            // The event is raised off the test thread while Send polls the list, so both sides
            // lock _results.
            _app.HaveHttpRequestResult += (item, result) => { lock (_results) _results.Add(result); };
            _app.Activate(); // as RegistrationManager starts it
        }

        public void Dispose()
        {
            _app.Deactivate();
            _listener.Close();
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port, and the listener is stopped at once so the
        /// number can be reused: for the HttpListener, and in FailedRequests as a port nothing
        /// listens on.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = _listener.GetContext();
                    var ms = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(ms);
                    int n;
                    // n is taken under the same lock as the add, so each request gets a distinct
                    // position, the first one getting 1.
                    lock (_received)
                    {
                        _received.Add(new Received { Method = ctx.Request.HttpMethod, Query = ctx.Request.QueryString, Headers = ctx.Request.Headers, Body = ms.ToArray() });
                        n = _received.Count;
                    }
                    // _reply is read only when the reply is built, so a test that assigns it
                    // before Send changes the answers to all later requests.
                    var reply = _reply(n);
                    ctx.Response.StatusCode = reply.Item1;
                    // The header is added only when the reply names one; FailedRequests sets "486"
                    // with status 200 to check that HttpApp reports this value instead of the HTTP
                    // status.
                    if (reply.Item3 != null) ctx.Response.AddHeader("x-sp-result", reply.Item3);
                    ctx.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { } // listener closed
        }

        RequestResult Send(SendItemClass item, int resultCount = 1)
        {
            _app.EnQueue(item);
            // resultCount is the running total expected so far, not a per-call count: the third
            // Send in a test passes 3. The test fails if that total is not reached within 15 s.
            Assert.True(TestEnv.Until(() => { lock (_results) return _results.Count >= resultCount; }, 15000));
            // Returns the newest result, which belongs to this item when sends are made one after
            // another.
            lock (_results) return _results[_results.Count - 1];
        }

        void AssertCodeHeaders(Received r)
        {
            Assert.Equal("IIC2.0/PocketPC 0.8.0", r.Headers["User-Agent"]);
            Assert.Equal("utf-8", r.Headers["Accept-Charset"]);
            Assert.Equal(_base.Substring(7), r.Headers["X-Online-Host"]);
            Assert.Equal("13900000001", r.Headers["X-UP-CALLING-LINE-ID"]);
        }

        [Fact]
        public void GetPortrait_SendsCredential_AndSavesThePortraitFromTheResult()
        {
            var png = new MemoryStream();
            // A 4x4 PNG, so the saved thumbnail's width can be checked after the send.
            new Bitmap(4, 4).Save(png, ImageFormat.Png);
            _reply = n => Tuple.Create(200, png.ToArray(), (string)null);
            // FileName carries the requested size and is expected back as the Size query value.
            var item = new SendItemClass { type = HttpEventType.GetPortrait, RequestUrl = _base + "/hds/getportrait.aspx", uri = "sip:900001@zenmevio.test;p=1", ThumbNailCrc = "12345", FileName = "96" };

            RequestResult result = Send(item);

            Received r = _received[0];
            Assert.Equal("GET", r.Method);
            Assert.Equal("AbC+/x==", r.Query["c"]);
            Assert.Equal("sip:900001@zenmevio.test;p=1", r.Query["Uri"]);
            Assert.Equal("96", r.Query["Size"]);
            AssertCodeHeaders(r);
            Assert.Same(item, result.sendItem);
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            Assert.Equal(SendItemStatus.Sent, item.status);
            Assert.Equal(4, item.ThumbNail.Width);
            // The portrait file is written asynchronously, so poll until it exists with every PNG
            // byte.
            Assert.True(TestEnv.Until(() => File.Exists(item.url) && new FileInfo(item.url).Length == png.Length));
        }

        [Fact]
        public void GetConfig_PostsItsXmlBody_AndTheReplyComesBack()
        {
            _reply = n => Tuple.Create(200, Encoding.UTF8.GetBytes("<config><servers version=\"1\"/></config>"), (string)null);
            const string body = "<config><client type=\"PPC\" version=\"1.0\"/><servers version=\"0\"/></config>";
            var item = new SendItemClass { type = HttpEventType.GetConfig, RequestUrl = _base + "/nav/getsystemconfig.aspx", RequestPostData = body };

            RequestResult result = Send(item);

            Received r = _received[0];
            Assert.Equal("POST", r.Method);
            // Unlike the portrait and upload requests, GetConfig carries no credential in the
            // query.
            Assert.Null(r.Query["c"]);
            Assert.Equal("text/xml", r.Headers["Content-Type"]);
            Assert.Equal(body, Encoding.UTF8.GetString(r.Body));
            AssertCodeHeaders(r);
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            Assert.Equal("<config><servers version=\"1\"/></config>", result.strResult);
        }

        [Fact]
        public void UploadFile_SendsTheFileBytesInOneMultipartPart()
        {
            byte[] file = new byte[300];
            // The fixed seed gives the same 300 bytes on every run.
            new Random(5).NextBytes(file);
            var item = new SendItemClass { type = HttpEventType.UploadFile, RequestUrl = _base + "/hds/upload.aspx", FileName = "photo.bmp", FileStream = file, Size = "300" };

            Assert.Equal(HttpStatusCode.OK, Send(item).StatusCode);

            Received r = _received[0];
            Assert.Equal("POST", r.Method);
            Assert.Equal("300", r.Query["FileSize"]);
            Assert.Equal("AbC+/x==", r.Query["c"]);
            // The whole file is sent in one range: 300 bytes span offsets 0 to 299.
            Assert.Equal("bytes=0-299", r.Headers["Range"]);
            string boundary = r.Headers["Content-Type"].Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            // Code page 28591 (ISO-8859-1) maps each byte to exactly one char, so string indices
            // here are also byte offsets into r.Body.
            string text = Encoding.GetEncoding(28591).GetString(r.Body);
            // The file data starts after the first blank line, which ends the part's headers.
            int start = text.IndexOf("\r\n\r\n") + 4;
            Assert.StartsWith("--" + boundary + "\r\nContent-Disposition: form-data; name=\"UploadFile\"; filename=\"photo.bmp\"\r\nContent-Type: image/bmp", text);
            Assert.EndsWith("\r\n--" + boundary + "--\r\n", text);
            // The trailer "\r\n--" + boundary + "--\r\n" is boundary.Length + 8 chars long, so
            // this length covers exactly the data between the headers and the trailer; for a
            // 300-byte file it comes to 300.
            byte[] part = new byte[text.Length - start - boundary.Length - 8];
            Array.Copy(r.Body, start, part, 0, part.Length);
            Assert.Equal(file, part);
        }

        [Fact]
        public void Credential_ExpiryReadsBackThroughPCClientlib()
        {
            var cs = new CredentialStruct { Flag = 1, ExpireTime = 1893456000, EncryptedData = Encoding.ASCII.GetBytes("0123456789abcdef") };
            // The credential as a Base64 string of the serialized struct, the form
            // GetExpirationTime reads.
            string credential = Convert.ToBase64String(BinarySerializer.Struct2Bytes(cs));

            Assert.Equal(1893456000, new PCClientlib().GetExpirationTime(credential));
            // The encrypted part must survive the round trip byte for byte.
            Assert.Equal("0123456789abcdef", Encoding.ASCII.GetString(BinarySerializer.Bytes2Struct(Convert.FromBase64String(credential)).EncryptedData));
            // The sign-in a credential carries after its header, as the stand-in issues it.
            cs.EncryptedData = BinarySerializer.GetSignInInfoString(new SignInInfo { UserType = SSIUserType.WapUser, UserUri = "sip:900001@zenmevio.test", Domain = "zenmevio.test", UserIp = "127.0.0.1", UserMobileNo = "13900000001", SignInTime = DateTime.UtcNow, SignInTimeOut = DateTime.UtcNow.AddDays(1), UserSid = "900001" });
            // The sign-in info placed in EncryptedData is read back from the raw struct bytes,
            // without Base64.
            Assert.Equal("sip:900001@zenmevio.test", new Credential().GetSignInInfoFromCredential(BinarySerializer.Struct2Bytes(cs)).UserUri);
        }

        [Fact]
        public void FailedRequests_ComeBackWithTheirStatus()
        {
            _reply = n => Tuple.Create(200, new byte[0], "486");
            // Taken while free and then released, so nothing listens on this port.
            int closedPort = FreePort();

            // The item has no RequestUrl, and the test expects BadRequest without any connection
            // being made.
            Assert.Equal(HttpStatusCode.BadRequest, Send(new SendItemClass { type = HttpEventType.GetGroupCategory }, 1).StatusCode);
            // Nothing listens on the port, so the request is expected back as BadGateway.
            Assert.Equal(HttpStatusCode.BadGateway, Send(new SendItemClass { type = HttpEventType.GetGroupCategory, RequestUrl = "http://127.0.0.1:" + closedPort + "/gc" }, 2).StatusCode);
            // Status 200 with x-sp-result 486: the header value becomes the reported status.
            Assert.Equal((HttpStatusCode)486, Send(new SendItemClass { type = HttpEventType.GetSsiCode, RequestUrl = _base + "/ssi/signin.aspx" }, 3).StatusCode);
            // Only the third request reaches the listener.
            Assert.Single(_received);
        }
    }
}
