// Stand-in for the IM service the client talks to: its HTTP side, a TcpListener server reached as
// the client's HTTP proxy, answering what 001 HttpManager and 008 HttpApp send from ServerState
// (the README lists its jobs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Zenmevio.Services.Ssi;

namespace ZenmevioServer
{
    public class HttpService
    {
        class Request
        {
            public string Method, Path, Number, Ip;
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            public User User;
        }

        class Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
            /// <summary>The Content-Length sent, when not the body's length.</summary>
            public int? Length;
        }

        private static readonly string[] ServerNames = { "sub-service", "get-general-info", "group-category", "wap-client-sign-in" };
        private static readonly string[] AppNames = { "get-portrait", "set-portrait", "del-portrait", "upload-share-content", "set-personal-info", "get-group-portrait", "get-addressbook-config", "set-addressbook-info", "get-addressbook-info" };
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly ServerState _state;
        private TcpListener _listener;

        public HttpService(ServerState p_objState)
        {
            _state = p_objState;
        }

        /// <summary>
        /// Listens on the state's HTTP endpoint; port 0 takes a free port, recorded in the state.
        /// </summary>
        public void Start()
        {
            _listener = new TcpListener(_state.HttpEndPoint);
            _listener.Start();
            _state.HttpEndPoint = (IPEndPoint)_listener.LocalEndpoint;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                    ThreadPool.QueueUserWorkItem(Serve, _listener.AcceptTcpClient());
            }
            catch (SocketException) { } // stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(object p_objClient)
        {
            using (var client = (TcpClient)p_objClient)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request request = Read(stream);
                    request.Ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    Reply reply;
                    try
                    {
                        reply = Handle(request);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(request.Method + " " + request.Path + ": " + ex);
                        reply = Xml(500, "<results status-code=\"500\"/>");
                    }
                    byte[] head = Latin1.GetBytes("HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\nContent-Type: " + reply.ContentType
                        + "\r\nContent-Length: " + (reply.Length ?? reply.Body.Length) + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (Exception) { } // the client went away or sent no request
            }
        }

        private static Request Read(Stream p_objStream)
        {
            var head = new StringBuilder();
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                int b = p_objStream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed");
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] first = lines[0].Split(' ');
            var r = new Request { Method = first[0] };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    r.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            // Proxy form "http://host/path?query": only the path and query count.
            string target = first[1];
            if (target.StartsWith("http://"))
            {
                int slash = target.IndexOf('/', 7);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            r.Path = q < 0 ? target : target.Substring(0, q);
            if (q >= 0)
            {
                foreach (string pair in target.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        r.Query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            r.Number = Header(r, "X-UP-CALLING-LINE-ID");
            if (Header(r, "Expect").ToLower().Contains("100-continue"))
            {
                byte[] cont = Latin1.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                p_objStream.Write(cont, 0, cont.Length);
            }
            int length = Header(r, "Content-Length") == "" ? 0 : int.Parse(Header(r, "Content-Length"));
            r.Body = new byte[length];
            for (int done = 0, n; done < length; done += n)
            {
                n = p_objStream.Read(r.Body, done, length - done);
                if (n <= 0)
                    throw new IOException("connection closed");
            }
            return r;
        }

        private Reply Handle(Request r)
        {
            lock (_state)
            {
                if (r.Query.ContainsKey("c"))
                {
                    r.User = _state.UserByCredential(r.Query["c"]);
                    if (r.User == null)
                        return Xml(401, "<results status-code=\"401\"/>");
                }
                string name = r.Path.TrimStart('/');
                if (r.Path == "/nav/getsystemconfig.aspx")
                    return Config(r);
                if (name.StartsWith("news/"))
                    return News(name.Substring(5));
                if (name.StartsWith("files/"))
                    return Download(r, name.Substring(6));
                if (name.StartsWith("update/"))
                    return Update(name.Substring(7));
                switch (name)
                {
                    case "wap-client-sign-in":
                        return SignIn(r);
                    case "sub-service":
                        return Subscribe(r);
                    case "get-general-info":
                        return GeneralInfo(r);
                    case "group-category":
                        return Xml(200, _state.Data["group-category"].OuterXml);
                    case "get-portrait":
                        User user = _state.UserByUri(Arg(r, "Uri"));
                        return user == null ? NotFound() : Binary(user.Portrait, user.PortraitType);
                    case "get-group-portrait":
                        PgGroup group = _state.PgGroups.Find(g => g.Uri == Arg(r, "Uri"));
                        return group == null ? NotFound() : Binary(group.Portrait, "image/png");
                }
                // The rest change the signed-in user's own data.
                if (r.User == null)
                    return Xml(401, "<results status-code=\"401\"/>");
                switch (name)
                {
                    case "set-personal-info":
                        foreach (KeyValuePair<string, string> a in Attributes(LoadXml(r.Body).DocumentElement["personal"]))
                            r.User.Profile[a.Key] = a.Value;
                        r.User.ProfileVersion++;
                        var personal = new Dictionary<string, string>(r.User.Profile);
                        personal["version"] = r.User.ProfileVersion.ToString();
                        return Xml(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?><results>" + Element("personal", personal) + "</results>");
                    case "set-portrait":
                        uint crc = 0;
                        foreach (byte b in r.Body)
                            crc = crc * 31 + b;
                        r.User.Portrait = r.Body;
                        r.User.PortraitType = Header(r, "Content-Type");
                        r.User.Profile["portrait-crc"] = crc.ToString();
                        if (_state.Sipc != null)
                            _state.Sipc.PushPresence(r.User);
                        return new Reply { Status = 200, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(crc.ToString()) };
                    case "del-portrait":
                        r.User.Portrait = null;
                        r.User.Profile.Remove("portrait-crc");
                        return Xml(200, "<results status-code=\"200\"/>");
                    case "upload-share-content":
                        return Upload(r);
                    case "get-addressbook-config":
                        return Xml(200, "<results status-code=\"200\">" + _state.Data["addressbook-fields"].InnerXml + "</results>");
                    case "get-addressbook-info":
                        return AddressBook(r);
                    case "set-addressbook-info":
                        XmlElement contacts = LoadXml(r.Body).DocumentElement["contacts"];
                        // Pages of one backup share a SessionString; the last page replaces the stored book.
                        if (Arg(r, "SessionString") != r.User.AddressBookSession)
                        {
                            r.User.AddressBookSession = Arg(r, "SessionString");
                            r.User.PendingAddressBook = new List<Dictionary<string, string>>();
                        }
                        foreach (XmlElement c in contacts.SelectNodes("contact"))
                            r.User.PendingAddressBook.Add(Attributes(c));
                        if (contacts.GetAttribute("current-page") == contacts.GetAttribute("page-count"))
                            r.User.AddressBook = r.User.PendingAddressBook;
                        return Xml(200, "<results status-code=\"200\"/>");
                }
                return NotFound();
            }
        }

        private Reply Config(Request r)
        {
            string h = "http://" + _state.HttpEndPoint + "/";
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><config mobile-no=\"" + Esc(r.Number) + "\"><servers version=\"1\">");
            sb.Append(Text("sipc-proxy", _state.SipcEndPoint.ToString()));
            foreach (string n in ServerNames)
                sb.Append(Text(n, h + n));
            sb.Append("</servers>");
            foreach (string n in new[] { "service-no", "parameters", "hints" })
                sb.Append(_state.Data[n].OuterXml);
            sb.Append("<http-applications version=\"1\">");
            foreach (string n in AppNames)
                sb.Append(Text(n, h + n));
            sb.Append(Text("phoenix-info-url", h + "news/Root") + "</http-applications>");
            XmlElement update = _state.Data["app-update"];
            sb.Append("<client version=\"1\">" + Text("compatible", update.GetAttribute("compatible")) + Text("date", update.GetAttribute("date"))
                + Text("install-uri", h + "update/" + update.GetAttribute("file")) + "</client>");
            sb.Append(_state.Data["client-config"].OuterXml + "</config>");
            return Xml(200, sb.ToString());
        }

        private Reply SignIn(Request r)
        {
            User user = _state.UserByNumber(r.Number);
            if (user == null)
                return Xml(200, "<results status-code=\"404\"/>");
            // A credential still valid is handed out again.
            user.SignIns++;
            if (_state.UserByCredential(user.Credential) != user)
            {
                DateTime now = DateTime.UtcNow;
                user.CredentialExpiry = now.AddDays(1);
                var info = new SignInInfo { UserType = SSIUserType.WapUser, UserUri = user.Uri, Domain = _state.Domain, UserIp = r.Ip, UserMobileNo = user.Number, SignInTime = now, SignInTimeOut = user.CredentialExpiry, UserSid = user.Sid };
                var cs = new CredentialStruct { Flag = 1, ExpireTime = (int)(user.CredentialExpiry - new DateTime(1970, 1, 1)).TotalSeconds, EncryptedData = BinarySerializer.GetSignInInfoString(info) };
                user.Credential = Convert.ToBase64String(BinarySerializer.Struct2Bytes(cs));
            }
            return Xml(200, "<results status-code=\"200\"><user uri=\"" + Esc(user.Uri) + "\" mobile-no=\"" + Esc(user.Number) + "\" user-status=\"200\"><credential>"
                + user.Credential + "</credential></user></results>");
        }

        private Reply Subscribe(Request r)
        {
            if (r.Number == "")
                return Xml(200, "<results><error code=\"400\" user-msg=\"no mobile number\"/></results>");
            User user = _state.UserByNumber(r.Number);
            string fresh = "1";
            if (user == null)
            {
                user = _state.AddUser(r.Number, null);
                fresh = "0";
            }
            return Xml(200, "<results><user sid=\"" + user.Sid + "\" uri=\"" + Esc(user.Uri) + "\" is-fresh-user=\"" + fresh + "\" is-free-user=\"0\" free-end-month=\"\"/></results>");
        }

        private Reply GeneralInfo(Request r)
        {
            string element = Arg(r, "T") == "FeeText" ? "fee" : "agreement";
            foreach (XmlElement e in _state.Data["general-info"].SelectNodes(element))
            {
                if (e.GetAttribute("svc") == Arg(r, "p1"))
                    return Xml(200, "<results>" + e.OuterXml + "</results>");
            }
            return NotFound();
        }

        /// <summary>
        /// Stores the one file part of a multipart upload (or a plain body) and answers its download URL.
        /// </summary>
        private Reply Upload(Request r)
        {
            string contentType = Header(r, "Content-Type");
            byte[] data = r.Body;
            int boundary = contentType.IndexOf("boundary=");
            if (boundary >= 0)
            {
                string body = Latin1.GetString(r.Body), end = "\r\n--" + contentType.Substring(boundary + 9).Trim('"');
                int start = body.IndexOf("\r\n\r\n") + 4;
                string head = body.Substring(0, start);
                contentType = Between(head, "Content-Type: ", "\r\n");
                data = Latin1.GetBytes(body.Substring(start, body.IndexOf(end, start) - start));
            }
            int id = _state.Files.Count + 1;
            _state.Files[id] = new StoredFile { ContentType = contentType, Data = data, OwnerUri = r.User.Uri };
            return Xml(200, "<results><uri download=\"http://" + _state.HttpEndPoint + "/files/" + id + "\"/></results>");
        }

        /// <summary>
        /// A stored file; its owner is told that the signed-in user who downloads it accepted it.
        /// </summary>
        private Reply Download(Request r, string p_strId)
        {
            StoredFile file;
            int id;
            if (!int.TryParse(p_strId, out id) || !_state.Files.TryGetValue(id, out file))
                return NotFound();
            if (r.User != null && r.User.Uri != file.OwnerUri && _state.Sipc != null)
                _state.Sipc.ShareAccepted(file.OwnerUri, r.User.Uri, "http://" + _state.HttpEndPoint + "/files/" + id);
            return new Reply { Status = 200, ContentType = file.ContentType, Body = file.Data };
        }

        private Reply AddressBook(Request r)
        {
            List<Dictionary<string, string>> book = r.User.AddressBook;
            if (book.Count == 0)
                return Xml(200, "<results status-code=\"424\"/>");
            int size = Math.Max(1, int.Parse(Arg(r, "PageSize"))), page = int.Parse(Arg(r, "Page"));
            var sb = new StringBuilder("<results status-code=\"200\"><contacts page-count=\"" + ((book.Count + size - 1) / size) + "\" current-page=\"" + page + "\" contacts-count=\"" + book.Count + "\">");
            for (int i = (page - 1) * size; i < Math.Min(book.Count, page * size); i++)
                sb.Append(Element("contact", book[i]));
            return Xml(200, sb + "</contacts></results>");
        }

        /// <summary>
        /// A catalogue or article node of data.xml as XML, or an image element drawn as a PNG.
        /// </summary>
        private Reply News(string p_strId)
        {
            foreach (XmlElement e in _state.Data["news"].SelectNodes("*"))
            {
                if (e.GetAttribute("id") != p_strId)
                    continue;
                if (e.Name != "image")
                    return Xml(200, e.OuterXml);
                return Binary(Png(int.Parse(e.GetAttribute("w")), int.Parse(e.GetAttribute("h")), e.GetAttribute("color")), "image/png");
            }
            return NotFound();
        }

        /// <summary>
        /// A PNG of the given size filled with one colour ("#3366CC").
        /// </summary>
        public static byte[] Png(int p_intWidth, int p_intHeight, string p_strColor)
        {
            using (var bmp = new Bitmap(p_intWidth, p_intHeight))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(ColorTranslator.FromHtml(p_strColor));
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private Reply Update(string p_strFile)
        {
            XmlElement update = _state.Data["app-update"];
            if (update.GetAttribute("file") != p_strFile)
                return NotFound();
            byte[] file = Encoding.UTF8.GetBytes(update.InnerText);
            // A declared size past the content sends the file cut short, as a broken transfer would.
            return new Reply { Status = 200, ContentType = "application/octet-stream", Body = file, Length = update.HasAttribute("size") ? int.Parse(update.GetAttribute("size")) : file.Length };
        }

        private static Reply Xml(int p_intStatus, string p_strXml)
        {
            return new Reply { Status = p_intStatus, ContentType = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(p_strXml) };
        }

        private static Reply NotFound()
        {
            return Xml(404, "<results status-code=\"404\"/>");
        }

        private static Reply Binary(byte[] p_bytData, string p_strType)
        {
            return p_bytData == null ? NotFound() : new Reply { Status = 200, ContentType = p_strType, Body = p_bytData };
        }

        private static XmlDocument LoadXml(byte[] p_bytBody)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(new MemoryStream(p_bytBody));
            return doc;
        }

        private static Dictionary<string, string> Attributes(XmlElement p_objElement)
        {
            var values = new Dictionary<string, string>();
            foreach (XmlAttribute a in p_objElement.Attributes)
                values[a.Name] = a.Value;
            return values;
        }

        private static string Element(string p_strName, Dictionary<string, string> p_objAttributes)
        {
            var sb = new StringBuilder("<" + p_strName);
            foreach (KeyValuePair<string, string> a in p_objAttributes)
                sb.Append(" " + a.Key + "=\"" + Esc(a.Value) + "\"");
            return sb + "/>";
        }

        private static string Text(string p_strName, string p_strValue)
        {
            return "<" + p_strName + ">" + Esc(p_strValue) + "</" + p_strName + ">";
        }

        private static string Esc(string p_strValue)
        {
            return SecurityElement.Escape(p_strValue ?? "");
        }

        private static string Header(Request r, string p_strName)
        {
            string value;
            return r.Headers.TryGetValue(p_strName, out value) ? value : "";
        }

        private static string Arg(Request r, string p_strName)
        {
            string value;
            return r.Query.TryGetValue(p_strName, out value) ? value : "";
        }

        private static string Between(string p_strText, string p_strStart, string p_strEnd)
        {
            int i = p_strText.IndexOf(p_strStart);
            if (i < 0)
                return "";
            i += p_strStart.Length;
            int j = p_strText.IndexOf(p_strEnd, i);
            return j < 0 ? p_strText.Substring(i) : p_strText.Substring(i, j - i);
        }
    }
}
