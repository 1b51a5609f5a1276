// Stand-in for the IM service the client talks to: its SIPC side, a TCP server on --sipc framing
// with 009's McpParser/McpRequest/McpResponse and 006's enums as the client does. It answers
// REGISTER, SUBSCRIBE (presence) and SERVICE requests by event from ServerState, relays INVITE/
// ACK/MESSAGE/BYE/CANCEL/INFO/OPTIONS between logged-in users, and pushes notifications for
// presence, contact changes, add-buddy requests and group notices.
//
// Choices the client's code leaves open:
// - REGISTER carries the credential the HTTP sign-in issued in its Authorization header; a missing
//   or unknown one gets 401 with WWW-Authenticate. Expires 0 logs the user out. One login per user:
//   a new one closes the old connection.
// - The client rebuilds body ids from a reply's CSeq method and Event and the wire carries only
//   their low byte, so replies echo CallID, CSeq and Event, and bodies are written with the
//   Element/Attribute names the client's parsers read. Client bodies are read by low byte.
// - Notifications are requests of method BN, the method of the BN_* tags the parsers compare.
// - Relayed requests keep method, headers and body; From becomes the sender's uri. Replies go
//   back to the sender with To = the replier's uri (and a Date, which marks a message as sent).
// - A MESSAGE to a user who is offline, or with an Event (SMS, WAP push), is kept and delivered
//   as a plain MESSAGE from the sender once the user is online; the sender gets 200 at once.
//   INFO and CANCEL get 200 from the server (no client answers them); keep-alive INFOs are
//   answered and not relayed. An INVITE to an offline user gets 480.
// - Multi-party chats are groups sip:TG<n>@<domain>: the server INVITEs each member (with a
//   Require header and an SDP body naming a session) and ACKs the 200; MESSAGEs to a group or a
//   PG group go to the other online members with From = group uri and Source = sender.
// - Add-buddy requests wait in the target's Applications until answered; PG applications are
//   accepted at once (result 3).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

namespace ZenmevioServer
{
    public class SipcService
    {
        class Conn
        {
            public TcpClient Client;
            public McpParser Parser = new McpParser();
            public User User;
            public bool Subscribed;

            public void Send(McpMessage p_objMessage)
            {
                byte[] frame = p_objMessage.ToMcp();
                try
                {
                    lock (this)
                        Client.GetStream().Write(frame, 0, frame.Length);
                }
                catch (Exception) { } // gone; its reader ends the login
            }
        }

        /// <summary>
        /// Profile fields: wire name (as HttpService keeps them), then the attribute of the
        /// SetPersonalInfo request (also used by SetBuddyInfo), and the names the GetPersonalInfo,
        /// SetPersonalInfo and GetContactsInfo/SetBuddyInfo parsers read. SetBuddyInfo sends the
        /// first BuddyFields of them.
        /// </summary>
        private static readonly object[][] ProfileFields =
        {
            new object[] { "birth-date", Attribute.BIRTH_DATE, Attribute.birthday, Attribute.birthday, Attribute.birthday },
            new object[] { "nation", Attribute.NATIONALITY, Attribute.nation, Attribute.nationality, Attribute.nation },
            new object[] { "job-title", Attribute.JOB_TITLE, Attribute.job_title, Attribute.job_title, Attribute.job_title },
            new object[] { "blood-type", Attribute.BLOOD_TYPE, Attribute.BloodType, Attribute.blood_type, Attribute.blood },
            new object[] { "home-phone", Attribute.HOME_PHONE, Attribute.home_phone, Attribute.home_voice_uri, Attribute.home_phone },
            new object[] { "work-phone", Attribute.WORK_PHONE, Attribute.work_phone, Attribute.work_voice_uri, Attribute.work_phone },
            new object[] { "other-phone", Attribute.OTHER_PHONE, Attribute.other_phone, Attribute.voice_uri, Attribute.other_phone },
            new object[] { "personal-email", Attribute.PERSONAL_EMAIL, Attribute.personal_email, Attribute.email_1, Attribute.personal_email },
            new object[] { "work-email", Attribute.WORK_EMAIL, Attribute.bussiness_email, Attribute.email_2, Attribute.work_email },
            new object[] { "other-email", Attribute.OTHER_EMAIL, Attribute.other_email, Attribute.email_3, Attribute.other_email },
            new object[] { "primary-email", Attribute.PRIMARY_EMAIL, Attribute.primary_email, Attribute.primary_email, Attribute.primary_email },
            new object[] { "company", Attribute.COMPANY, Attribute.company, Attribute.company, Attribute.company },
            new object[] { "company-website", Attribute.COMPANY_WEBSITE, Attribute.company_website, Attribute.company_url, Attribute.company_website },
            new object[] { "nickname", Attribute.NICK_NAME, Attribute.nickname, Attribute.local_nickname, Attribute.nickname },
            new object[] { "name", Attribute.NAME, Attribute.name, Attribute.local_name, Attribute.name },
            new object[] { "gender", Attribute.GENDER, Attribute.gender, Attribute.gender, Attribute.gender },
            new object[] { "impresa", Attribute.IMPERSO, Attribute.presence, Attribute.free_text, Attribute.presence },
            new object[] { "province", Attribute.PROVINCE, Attribute.province, Attribute.us_province, Attribute.province },
            new object[] { "city", Attribute.CITY, Attribute.city, Attribute.citycode, Attribute.city },
            new object[] { "profile", Attribute.PROFILE, Attribute.memo, Attribute.personal_note, Attribute.memo },
            new object[] { "lunar-animal", Attribute.LUNAR_ANIMAL, Attribute.lunar_animal, Attribute.zodiac_sign, Attribute.lunar_animal },
            new object[] { "horoscope", Attribute.HOROSCOPE, Attribute.horoscope, Attribute.sun_sign, Attribute.horoscope },
            new object[] { "occupation", Attribute.OCCUPATION, Attribute.Occupation, Attribute.occupation, Attribute.occupation },
            new object[] { "hobby", Attribute.HOBBY, Attribute.Hobby, Attribute.hobby, Attribute.hobby },
            new object[] { "portrait-crc", null, Attribute.crc_value, null, Attribute.profile_photo_crc },
        };
        private const int BuddyFields = 13;
        private const int PgGroupLimit = 100;

        private readonly ServerState _state;
        private TcpListener _listener;
        /// <summary>Logged-in users by sid.</summary>
        private readonly Dictionary<string, Conn> _online = new Dictionary<string, Conn>();
        /// <summary>Requests relayed to a user (Key) to the connection their replies go back to.</summary>
        private readonly Dictionary<string, Conn> _relayed = new Dictionary<string, Conn>();
        /// <summary>The server's INVITEs into a temporary group (Key), waiting for the member's 200.</summary>
        private readonly Dictionary<string, PgGroup> _invites = new Dictionary<string, PgGroup>();
        private long _lngNextCallId = 1;
        private int _intNextGroup = 1;

        public SipcService(ServerState p_objState)
        {
            _state = p_objState;
        }

        /// <summary>
        /// Listens on the state's SIPC endpoint; port 0 takes a free port, recorded in the state.
        /// </summary>
        public void Start()
        {
            _listener = new TcpListener(_state.SipcEndPoint);
            _listener.Start();
            _state.SipcEndPoint = (IPEndPoint)_listener.LocalEndpoint;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_state)
                foreach (Conn c in new List<Conn>(_online.Values))
                    c.Client.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                    new Thread(Serve) { IsBackground = true }.Start(_listener.AcceptTcpClient());
            }
            catch (SocketException) { } // stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(object p_objClient)
        {
            var c = new Conn { Client = (TcpClient)p_objClient };
            c.Parser.ParseMcpMessage += (sender, message) =>
            {
                lock (_state)
                {
                    try
                    {
                        Handle(c, message);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("sipc " + message.Method + ": " + ex);
                    }
                }
            };
            try
            {
                NetworkStream stream = c.Client.GetStream();
                byte[] buffer = new byte[8192];
                for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
                    c.Parser.Parse(buffer, n);
            }
            catch (Exception) { } // the client went away
            lock (_state)
                Offline(c);
            c.Client.Close();
        }

        private void Handle(Conn c, McpMessage p_objMessage)
        {
            if (p_objMessage.IsResponse)
            {
                Answered(c, (McpResponse)p_objMessage);
                return;
            }
            var r = (McpRequest)p_objMessage;
            if (r.Method == Method.REGISTER)
                Register(c, r);
            else if (c.User == null)
                Reply(c, r, 401, null);
            else if (r.Method == Method.SERVICE)
                Service(c, r);
            else if (r.Method == Method.SUBSCRIBE)
            {
                c.Subscribed = r.McpExpiresHeader == null || r.McpExpiresHeader.Value != "0";
                Reply(c, r, 200, null);
                var body = new McpBody();
                foreach (Buddy b in c.User.Buddies)
                {
                    User t = _state.UserByUri(b.Uri);
                    if (c.Subscribed && t != null && Sees(c.User, t))
                        PresenceOf(body, t);
                }
                if (body.BinCount > 0)
                    Notify(c.User, Event.presence, body);
            }
            else
                Relay(c, r);
        }

        private void Register(Conn c, McpRequest r)
        {
            User u = _state.UserByCredential(r.McpAuthorizationHeader == null ? null : r.McpAuthorizationHeader.Value);
            if (u == null)
            {
                Reply(c, r, 401, null, new McpWWWAuthenticateHeader("credential realm=\"" + _state.Domain + "\""));
                return;
            }
            if (r.McpExpiresHeader != null && r.McpExpiresHeader.Value == "0")
            {
                Offline(c);
                Reply(c, r, 200, null);
                return;
            }
            Conn old;
            if (_online.TryGetValue(u.Sid, out old) && old != c)
            {
                old.User = null;
                old.Client.Close();
            }
            c.User = u;
            _online[u.Sid] = c;
            List<KeyValuePair<int, string>> a = Read(r.Body);
            u.Presence = V(a, Attribute.BASIC_TYPE) ?? "400";
            u.ExtendPresence = V(a, Attribute.EXTEND_TYPE) ?? "";
            Reply(c, r, 200, new McpBody()
                .El(Element.SSR_UUL, Attribute.public_ip, ((IPEndPoint)c.Client.Client.RemoteEndPoint).Address)
                .El(Element.SSR_VL, Attribute.personal_info_version, u.ProfileVersion, Attribute.contact_version, u.ContactVersion, Attribute.permission_version, u.PermissionVersion)
                .El(Element.SSR_P, Attribute.result_code, 200));
            PushPresence(u);
            foreach (OfflineMessage m in u.OfflineMessages)
                Deliver(u, m);
            u.OfflineMessages.Clear();
        }

        /// <summary>
        /// Ends a login: the user goes offline for its buddies and leaves its temporary groups.
        /// </summary>
        private void Offline(Conn c)
        {
            User u = c.User;
            Conn current;
            if (u == null || !_online.TryGetValue(u.Sid, out current) || current != c)
                return;
            _online.Remove(u.Sid);
            c.User = null;
            c.Subscribed = false;
            PushPresence(u);
            foreach (PgGroup g in _state.TempGroups.ToArray())
                Leave(g, u);
        }

        private void Service(Conn c, McpRequest r)
        {
            User u = c.User, t;
            Buddy bd;
            List<KeyValuePair<int, string>> a = Read(r.Body);
            var b = new McpBody();
            int status = 200;
            Action after = null;
            switch (r.Event)
            {
                case Event.GetPersonalInfo:
                    b.El(Element.PersonalInfo, Fields(u.Profile, 2, Attribute.version, u.ProfileVersion));
                    b.El(Element.ServiceInfos, Attribute.version, u.ProfileVersion);
                    foreach (string s in u.Services)
                        b.El(Element.ServiceInfo, Attribute.service_id, s, Attribute.name, s);
                    b.El(Element.PhrasesList, Attribute.version, u.ProfileVersion);
                    foreach (string p in u.Phrases)
                        b.El(Element.Phrases, Attribute.desc, p);
                    break;
                case Event.SetPersonalInfo:
                    foreach (object[] f in ProfileFields)
                        if (f[1] != null && V(a, (Attribute)f[1]) != null)
                            u.Profile[(string)f[0]] = V(a, (Attribute)f[1]);
                    u.ProfileVersion++;
                    b.El(Element.result, Fields(u.Profile, 3, Attribute.version, u.ProfileVersion));
                    PushPresence(u);
                    break;
                case Event.SetPersonalConfig:
                    u.Phrases = Vs(a, Attribute.VALUE);
                    u.ProfileVersion++;
                    foreach (string p in u.Phrases)
                        b.El(Element.setting, Attribute.name, p);
                    break;
                case Event.SetPassword:
                    if (V(a, Attribute.OLD) != u.Password)
                        status = V(a, Attribute.OLD) == null ? 400 : 401;
                    else
                        u.Password = V(a, Attribute.NEW);
                    break;
                case Event.SetPresence:
                    if (V(a, Attribute.BASIC_TYPE) != null)
                    {
                        u.Presence = V(a, Attribute.BASIC_TYPE);
                        u.ExtendPresence = V(a, Attribute.EXTEND_TYPE) ?? "";
                    }
                    if (V(a, Attribute.CHANNEL) == "sms")
                        u.SmsStatus = V(a, Attribute.Unknown);
                    b.El(Element.basic, Attribute.value, u.Presence, Attribute.networkAvailabilityState, u.ExtendPresence);
                    b.Open(Element.extended, Attribute.service, "sms").AddText(u.SmsStatus);
                    b.AddElementEnd(Element.extended);
                    PushPresence(u);
                    break;
                case Event.SubscribeService:
                case Event.UnsubscribeService:
                    string id = V(a, Attribute.ID);
                    bool subscribe = r.Event == Event.SubscribeService, known = u.Services.Remove(id);
                    if (subscribe)
                        u.Services.Add(id);
                    int result = subscribe || known ? 200 : 404;
                    after = () => Notify(u, r.Event, new McpBody().El(subscribe ? Element.NTF_S : Element.NTF_U, Attribute.service_id, id, Attribute.service_status, result));
                    break;
                case Event.GetContactList:
                    b.El(Element.result_contact_list, Attribute.delta_number, u.ContactVersion);
                    foreach (BuddyGroup g in u.Groups)
                        b.El(Element.group, Attribute.id, g.Id, Attribute.displayName, g.Name);
                    foreach (Buddy x in u.Buddies)
                        b.El(Element.buddy, Attribute.uri, x.Uri, Attribute.local_nickName_01, x.LocalName, Attribute.group, x.GroupIds, Attribute.relationStatus, x.Relation, Attribute.defaultSubscriber, x.OnlineNotify);
                    foreach (string from in u.Applications.Keys)
                        b.El(Element.pending_buddy, Attribute.uri, from);
                    foreach (string blocked in u.Blacklist)
                        b.El(Element.blocked, Attribute.uri, blocked, Attribute.local_nickName_01, LocalName(u, blocked));
                    break;
                case Event.GetContactsInfo:
                    foreach (string uri in Vs(a, Attribute.USER_URI))
                        if ((t = _state.UserByUri(uri)) != null)
                            b.El(Element.item, Attribute.uri, t.Uri).El(Element.sip_account, Fields(t.Profile, 4, Attribute.version, t.ProfileVersion, Attribute.mobile, t.Number));
                    break;
                case Event.AddBuddy:
                    t = _state.UserByUri(V(a, Attribute.USER_URI));
                    if (t == null || t == u)
                    {
                        status = 404;
                        break;
                    }
                    bd = u.Buddies.Find(x => x.Uri == t.Uri);
                    if (bd == null)
                    {
                        bd = new Buddy { Uri = t.Uri, LocalName = V(a, Attribute.DISPLAY_NAME), GroupIds = V(a, Attribute.PARENT) ?? "", Relation = "0", OnlineNotify = V(a, Attribute.ONLINE_STATUS) ?? "1" };
                        u.Buddies.Add(bd);
                        u.ContactVersion++;
                    }
                    if (t.Buddies.Exists(x => x.Uri == u.Uri))
                        Accept(u, t);
                    else if (bd.Relation != "1")
                    {
                        t.Applications[u.Uri] = V(a, Attribute.DESCRIPTION) ?? "";
                        Notify(t, Event.contact, new McpBody().El(Element.contactAckData, Attribute.Mop, "AddBuddyApplication")
                            .El(Element.AddBuddyApplicationData, Attribute.uri, u.Uri, Attribute.msg, t.Applications[u.Uri], Attribute.Mop, "AddBuddy", Attribute.BA_timestamp, DateTime.Now.ToString("s")));
                    }
                    b.El(Element.contact_list, Attribute.version, u.ContactVersion)
                        .El(Element.item, Attribute.uri, bd.Uri, Attribute.name, bd.LocalName, Attribute.groups, bd.GroupIds, Attribute.status, bd.Relation, Attribute.online_notify, bd.OnlineNotify);
                    break;
                case Event.DeleteBuddy:
                case Event.DeleteChatFriend:
                case Event.DeleteMobileBuddy:
                    t = _state.UserByUri(V(a, Attribute.USER_URI));
                    string gone = t == null ? V(a, Attribute.USER_URI) : t.Uri;
                    if (u.Buddies.RemoveAll(x => x.Uri == gone) == 0)
                    {
                        status = 404;
                        break;
                    }
                    u.ContactVersion++;
                    if (r.Event == Event.DeleteBuddy)
                        b.El(Element.contact_list, Attribute.version, u.ContactVersion).El(Element.item, Attribute.uri, gone);
                    else if (r.Event == Event.DeleteMobileBuddy)
                        b.El(Element.friends_list, Attribute.version, u.ContactVersion).El(Element.mobile_sip_contact, Attribute.abnum, gone);
                    else
                        b.El(Element.nickname_list, Attribute.version, u.ContactVersion).El(Element.item, Attribute.abnum, gone);
                    // The other side keeps the user, no longer accepted.
                    if (t != null && (bd = t.Buddies.Find(x => x.Uri == u.Uri)) != null && bd.Relation == "1")
                    {
                        bd.Relation = "0";
                        t.ContactVersion++;
                        ContactChanged(t, bd);
                    }
                    break;
                case Event.SetBuddyInfo:
                case Event.SetMobileBuddyInfo:
                    if ((bd = BuddyOf(u, V(a, Attribute.USER_URI))) == null)
                    {
                        status = 404;
                        break;
                    }
                    bd.LocalName = V(a, Attribute.DISPLAY_NAME) ?? bd.LocalName;
                    for (int i = 0; i < BuddyFields; i++)
                        if (V(a, (Attribute)ProfileFields[i][1]) != null)
                            bd.Info[(string)ProfileFields[i][0]] = V(a, (Attribute)ProfileFields[i][1]);
                    // DESCRIPTION (the memo) shares its byte with BIRTH_DATE and comes after it.
                    List<string> texts = Vs(a, Attribute.DESCRIPTION);
                    if (texts.Count > (V(a, Attribute.BIRTH_DATE_IS_VALID) == null ? 0 : 1))
                        bd.Info["profile"] = texts[texts.Count - 1];
                    if (V(a, Attribute.BIRTH_DATE_IS_VALID) == null)
                        bd.Info.Remove("birth-date");
                    u.ContactVersion++;
                    if (r.Event == Event.SetMobileBuddyInfo)
                        b.El(Element.friends_list, Attribute.version, u.ContactVersion);
                    b.El(r.Event == Event.SetBuddyInfo ? Element.sip_account : Element.mobile_sip_account, Fields(bd.Info, 4, Attribute.version, u.ContactVersion, Attribute.uri, bd.Uri,
                        Attribute.name, bd.LocalName, Attribute.use_real_birthday, bd.Info.ContainsKey("birth-date") ? "1" : "0", Attribute.primary_email, bd.Info.ContainsKey("primary-email") ? null : "0"));
                    break;
                case Event.SetBuddyLists:
                    if ((bd = BuddyOf(u, V(a, Attribute.USER_URI))) == null)
                    {
                        status = 404;
                        break;
                    }
                    bd.GroupIds = V(a, Attribute.PARENT) ?? "";
                    u.ContactVersion++;
                    b.El(Element.contactList, Attribute.version, u.ContactVersion).El(Element.moblieContact, Attribute.uri, bd.Uri, Attribute.parentContactListId, bd.GroupIds);
                    break;
                case Event.CreateBuddyList:
                    int next = 1;
                    foreach (BuddyGroup g in u.Groups)
                        next = Math.Max(next, int.Parse(g.Id) + 1);
                    var group = new BuddyGroup { Id = next.ToString(), Name = V(a, Attribute.DISPLAY_NAME) };
                    u.Groups.Add(group);
                    u.ContactVersion++;
                    b.El(Element.contactListAckData, Attribute.version, u.ContactVersion).El(Element.contactList, Attribute.DisplayName, group.Name, Attribute.contactListID, group.Id);
                    break;
                case Event.DeleteBuddyList:
                case Event.SetBuddyListInfo:
                    BuddyGroup listed = u.Groups.Find(g => g.Id == V(a, Attribute.ID));
                    if (listed == null)
                    {
                        status = 404;
                        break;
                    }
                    u.ContactVersion++;
                    if (r.Event == Event.SetBuddyListInfo)
                    {
                        listed.Name = V(a, Attribute.NAME) ?? listed.Name;
                        b.El(Element.setContactListAckData, Attribute.version, u.ContactVersion).El(Element.contactsListInfo, Attribute.DisplayName, listed.Name, Attribute.contactListID, listed.Id);
                        break;
                    }
                    u.Groups.Remove(listed);
                    foreach (Buddy x in u.Buddies)
                        x.GroupIds = string.Join(";", Array.FindAll(x.GroupIds.Split(';'), id2 => id2 != listed.Id));
                    b.El(Element.deleteListAckData, Attribute.version, u.ContactVersion).El(Element.deleteGList, Attribute.contactListID, listed.Id);
                    break;
                case Event.InviteMobileUser:
                    status = V(a, Attribute.USER_URI) == null ? 400 : 200;
                    b.El(Element.UpdateFriendAck, Attribute.TransactionID, r.CallID);
                    break;
                case Event.HandleContactRequest:
                    t = _state.UserByUri(V(a, Attribute.USER_URI));
                    string accept = V(a, Attribute.ACCEPT);
                    if (t == null || !u.Applications.Remove(t.Uri))
                    {
                        status = 404;
                        break;
                    }
                    if (accept == "1")
                    {
                        if ((bd = u.Buddies.Find(x => x.Uri == t.Uri)) == null)
                            u.Buddies.Add(bd = new Buddy { Uri = t.Uri });
                        bd.LocalName = V(a, Attribute.DISPLAY_NAME) ?? bd.LocalName;
                        bd.GroupIds = V(a, Attribute.PARENT) ?? bd.GroupIds ?? "";
                        Accept(u, t);
                    }
                    else if (accept == "0" && (bd = t.Buddies.Find(x => x.Uri == u.Uri)) != null)
                    {
                        bd.Relation = "2";
                        t.ContactVersion++;
                        ContactChanged(t, bd);
                    }
                    bd = u.Buddies.Find(x => x.Uri == t.Uri) ?? new Buddy();
                    b.El(Element.contactRequest, Attribute.uri, t.Uri, Attribute.authorize, accept, Attribute.displayName, bd.LocalName, Attribute.parentContactListId, bd.GroupIds, Attribute.onlineNotification, bd.OnlineNotify);
                    break;
                case Event.AddToBlacklist:
                    b.El(Element.blockedContactListAckData, Attribute.version, ++u.ContactVersion);
                    foreach (string uri in Vs(a, Attribute.USER_URI))
                    {
                        t = _state.UserByUri(uri);
                        string blocked = t == null ? uri : t.Uri;
                        if (!u.Blacklist.Contains(blocked))
                            u.Blacklist.Add(blocked);
                        b.El(Element.blockedContact, Attribute.uri, blocked, Attribute.displayName, LocalName(u, blocked));
                    }
                    break;
                case Event.RemoveFromBlacklist:
                    t = _state.UserByUri(V(a, Attribute.USER_URI));
                    string unblocked = t == null ? V(a, Attribute.USER_URI) : t.Uri;
                    if (!u.Blacklist.Remove(unblocked))
                        status = 404;
                    u.ContactVersion++;
                    b.El(Element.UpdateBlockedContactListAck, Attribute.transactionID, unblocked);
                    break;
                case Event.GetGlobalPermission:
                    b.El(Element.GetGlobal, Attribute.GetGlobal_version, u.PermissionVersion, Attribute.GetGlobal_type, Permissions(u));
                    break;
                case Event.SetGlobalPermission:
                    foreach (string pair in (V(a, Attribute.VALUE) ?? "").Split(';'))
                        if (pair.IndexOf('=') > 0)
                            u.Permissions[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
                    u.PermissionVersion++;
                    b.El(Element.SetGlobal, Attribute.SetGlobal_version, u.PermissionVersion, Attribute.SetGlobal_type, Permissions(u));
                    break;
                case Event.GetContactPermission:
                    List<string> uris = Vs(a, Attribute.USER_URI).FindAll(x => _state.UserByUri(x) != null);
                    if (uris.Count == 0)
                        uris = u.Buddies.ConvertAll(x => x.Uri);
                    foreach (string uri in uris)
                    {
                        string value;
                        b.El(Element.GetBuddy, Attribute.GetBuddy_type, u.ContactPermissions.TryGetValue(uri, out value) ? value : Permissions(u), Attribute.GetBuddy_strange_uri, uri);
                    }
                    break;
                case Event.SetContactPermission:
                    // USER_URI and VALUE pairs, all on one element.
                    string contact = null;
                    foreach (KeyValuePair<int, string> kv in a)
                    {
                        if (kv.Key == ((int)Attribute.USER_URI & 0xFF))
                            contact = kv.Value;
                        else if (kv.Key == ((int)Attribute.VALUE & 0xFF) && contact != null)
                        {
                            u.ContactPermissions[contact] = kv.Value.TrimEnd(';') + ";";
                            b.El(Element.SetBuddy, Attribute.SetBuddy_type, u.ContactPermissions[contact], Attribute.SetBuddy_strange_uri, contact);
                        }
                    }
                    u.PermissionVersion++;
                    break;
                case Event.MatchFriends:
                    int size = int.Parse(V(a, Attribute.PAGE_SIZE) ?? "20");
                    string nick = V(a, Attribute.MATCH_NICK_NAME);
                    // Ages and birthdays are not matched.
                    foreach (User x in _state.Users)
                        if (x != u && (nick == null || Profile(x, "nickname").IndexOf(nick, StringComparison.OrdinalIgnoreCase) >= 0)
                            && !Unlike(a, Attribute.MATCH_GENDER, x, "gender") && !Unlike(a, Attribute.MATCH_PROVINCE, x, "province") && !Unlike(a, Attribute.MATCH_CITY, x, "city")
                            && (V(a, Attribute.MATCH_MOBILE_ONLINE) != "1" || _online.ContainsKey(x.Sid)) && size-- > 0)
                            b.El(Element.Item, Attribute.Uri, x.Uri, Attribute.NickName, Profile(x, "nickname"), Attribute.Sex, Profile(x, "gender"), Attribute.Province, Profile(x, "province"),
                                Attribute.City, Profile(x, "city"), Attribute.BirthDate, Profile(x, "birth-date"), Attribute.Presence, Profile(x, "impresa"));
                    break;
                case Event.CreateTemporaryGroup:
                    var temp = new PgGroup { Uri = "sip:TG" + _intNextGroup++ + "@" + _state.Domain };
                    temp.Members[u.Uri] = "1";
                    foreach (string uri in Vs(a, Attribute.USER_URI))
                        if ((t = _state.UserByUri(uri)) != null && _online.ContainsKey(t.Sid))
                            temp.Members[t.Uri] = "3";
                    _state.TempGroups.Add(temp);
                    b.El(Element.ResTempg, Attribute.ResTempg_uri, temp.Uri);
                    foreach (string member in temp.Members.Keys)
                        b.El(Element.Addition, Attribute.ResTempg_uri, member);
                    // The creator's INVITE carries its session's CallID.
                    after = () =>
                    {
                        foreach (string member in temp.Members.Keys)
                            InviteInto(temp, _state.UserByUri(member), member == u.Uri ? r.CallID : _lngNextCallId++);
                    };
                    break;
                case Event.AddParticipant:
                    PgGroup joined = _state.TempGroups.Find(g => g.Uri == r.ToUri);
                    List<string> invitees = Vs(a, Attribute.USER_URI);
                    t = invitees.Count == 0 ? null : _state.UserByUri(invitees[invitees.Count - 1]);
                    if (joined == null || t == null || !_online.ContainsKey(t.Sid) || !joined.Members.ContainsKey(u.Uri))
                    {
                        status = 404;
                        break;
                    }
                    joined.Members[t.Uri] = "3";
                    InviteInto(joined, t, _lngNextCallId++);
                    break;
                case Event.StartVoiceChat:
                    break;
                case Event.PGSearchGroup:
                    string pgId = V(a, Attribute.GROUPID), category = V(a, Attribute.CATEGORYID), keywords = V(a, Attribute.KEYWORDS);
                    List<PgGroup> found = _state.PgGroups.FindAll(g => pgId != null ? g.Uri == "sip:PG" + pgId + "@" + _state.Domain
                        : (category == null || g.Category == category) && (keywords == null || g.Name.Contains(keywords) || g.Intro.Contains(keywords)));
                    b.El(Element.SEARCHGROUPS_RESULTCOUNT, Attribute.TOTALNUMBER, found.Count, Attribute.PAGESIZE, found.Count);
                    foreach (PgGroup g in found)
                        b.El(Element.SEARCHGROUPS_GROUP, Attribute.GROUPURI, g.Uri, Attribute.GROUPNAME, g.Name, Attribute.CATEGORYID, g.Category, Attribute.INTRODUCTION, g.Intro,
                            Attribute.CURRENTCOUNT, Members(g).Count, Attribute.LIMITEDCOUNT, PgGroupLimit, Attribute.VALIDATETYPE, "1");
                    break;
                case Event.PGApplyGroup:
                    PgGroup applied = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.uri));
                    if (applied == null)
                    {
                        status = 404;
                        break;
                    }
                    if (!Members(applied).Contains(u.Uri))
                    {
                        applied.Members[u.Uri] = "3";
                        PgNotice(applied, u, "joingroup", Element.BN_PGGroup_GROUP, Attribute.uri, applied.Uri, Attribute.memberUri, u.Uri);
                        after = () => Notify(u, Event.PGGroupList, GroupList(u));
                    }
                    b.El(Element.S_PGApplyGroup_STATUS_CODE, Attribute.result, "3").El(Element.applyItem, Attribute.uri, applied.Uri);
                    break;
                case Event.PGCancelApplication:
                    PgGroup cancelled = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.uri));
                    string role;
                    if (cancelled == null || !cancelled.Members.TryGetValue(u.Uri, out role) || role != "4")
                        status = 404;
                    else
                        cancelled.Members.Remove(u.Uri);
                    break;
                case Event.PGQuitGroup:
                    PgGroup left = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.PGURI));
                    if (left == null || !Members(left).Contains(u.Uri))
                    {
                        status = 404;
                        break;
                    }
                    left.Members.Remove(u.Uri);
                    PgNotice(left, u, "exitgroup", Element.NTF_PG_QUITJOIN, Attribute.NTF_PGURI, left.Uri, Attribute.FROM, u.Uri);
                    b.El(Element.GROUP, Attribute.PGURI, left.Uri);
                    after = () => Notify(u, Event.PGGroupList, GroupList(u));
                    break;
                case Event.PGGetGroupList:
                    foreach (PgGroup g in _state.PgGroups)
                        if (Members(g).Contains(u.Uri))
                            b.El(Element.idItem, Attribute.uri, g.Uri, Attribute.subscriptionStatus, "1");
                    break;
                case Event.PGGetGroupInfo:
                    foreach (string uri in Vs(a, Attribute.uri))
                    {
                        PgGroup g = _state.PgGroups.Find(x => x.Uri == uri);
                        if (g != null)
                            b.El(Element.S_PGGetGroupInfo_GROUP, Attribute.uri, g.Uri, Attribute.version, 1, Attribute.groupName, g.Name, Attribute.category, g.Category, Attribute.introduction, g.Intro,
                                Attribute.memberCount, Members(g).Count, Attribute.onLineMemberCount, Members(g).FindAll(m => _state.UserByUri(m) != null && _online.ContainsKey(_state.UserByUri(m).Sid)).Count,
                                Attribute.ValidateType, "1", Attribute.Searchable, "1", Attribute.subscriptionStatus, Members(g).Contains(u.Uri) ? "1" : "4");
                    }
                    break;
                default:
                    status = 400;
                    break;
            }
            Reply(c, r, status, b);
            if (after != null)
                after();
        }

        /// <summary>
        /// u and t accept each other: both entries become accepted, both see the change and each other's presence.
        /// </summary>
        private void Accept(User u, User t)
        {
            u.Applications.Remove(t.Uri);
            t.Applications.Remove(u.Uri);
            foreach (User[] pair in new[] { new[] { u, t }, new[] { t, u } })
            {
                Buddy bd = pair[0].Buddies.Find(x => x.Uri == pair[1].Uri);
                if (bd == null || bd.Relation == "1")
                    continue;
                bd.Relation = "1";
                pair[0].ContactVersion++;
                if (pair[0] == t)
                    ContactChanged(t, bd);
                Conn c;
                if (_online.TryGetValue(pair[0].Sid, out c) && c.Subscribed && Sees(pair[0], pair[1]))
                    Notify(pair[0], Event.presence, PresenceOf(new McpBody(), pair[1]));
            }
        }

        /// <summary>
        /// Tells the owner of a buddy entry that the other side changed it (accepted, declined, deleted).
        /// </summary>
        private void ContactChanged(User p_objOwner, Buddy p_objBuddy)
        {
            Notify(p_objOwner, Event.contact, new McpBody().El(Element.contactAckData, Attribute.Mop, "UpdateBuddy").El(Element.NotifyData, Attribute.version, p_objOwner.ContactVersion)
                .El(Element.contact, Attribute.uri, p_objBuddy.Uri, Attribute.displayName, p_objBuddy.LocalName, Attribute.parentContactListId, p_objBuddy.GroupIds,
                    Attribute.authorize, p_objBuddy.Relation, Attribute.onlineNotification, p_objBuddy.OnlineNotify));
        }

        /// <summary>
        /// Whether w sees t's presence: t is w's accepted buddy and has not blacklisted w.
        /// </summary>
        private bool Sees(User w, User t)
        {
            return w.Buddies.Exists(x => x.Uri == t.Uri && x.Relation == "1") && !t.Blacklist.Contains(w.Uri);
        }

        private McpBody PresenceOf(McpBody b, User t)
        {
            b.El(Element.NTF_Presence, Attribute.uri, t.Uri)
                .El(Element.Device, Attribute.id, t.Sid, Attribute.type, _online.ContainsKey(t.Sid) ? t.Presence : "0", Attribute.extended_presence_type, t.ExtendPresence,
                    Attribute.caps, "simple-im;im-session;temp-group;personal-group", Attribute.client_type, "pocketpc")
                .El(Element.Personal, Attribute.nickname, Profile(t, "nickname"), Attribute.impresa, Profile(t, "impresa"), Attribute.crc, Profile(t, "portrait-crc"));
            b.Open(Element.field, Attribute.name, "sms").AddText(t.SmsStatus);
            b.AddElementEnd(Element.field);
            b.Open(Element.field, Attribute.name, "mobile-no").AddText(t.Number);
            b.AddElementEnd(Element.field);
            return b;
        }

        /// <summary>
        /// Sends t's presence to every logged-in user subscribed to presence who sees t.
        /// </summary>
        private void PushPresence(User t)
        {
            foreach (Conn w in new List<Conn>(_online.Values))
                if (w.Subscribed && w.User != t && Sees(w.User, t))
                    Notify(w.User, Event.presence, PresenceOf(new McpBody(), t));
        }

        private List<string> Members(PgGroup g)
        {
            return new List<string>(g.Members.Keys).FindAll(m => g.Members[m] != "4");
        }

        private McpBody GroupList(User u)
        {
            var b = new McpBody();
            foreach (PgGroup g in _state.PgGroups)
                if (Members(g).Contains(u.Uri))
                    b.El(Element.BN_PGGroupList_GROUP, Attribute.uri, g.Uri, Attribute.subscriptionStatus, "1");
            return b;
        }

        /// <summary>
        /// A PG group event (joingroup, exitgroup) to the group's other logged-in members.
        /// </summary>
        private void PgNotice(PgGroup g, User p_objWho, string p_strType, Element p_enmDetail, params object[] p_objAttributes)
        {
            foreach (string m in Members(g))
                if (m != p_objWho.Uri)
                    Notify(_state.UserByUri(m), Event.PGGroup, new McpBody().El(Element.BN_PGGroup_EVENT, Attribute.type, p_strType).El(p_enmDetail, p_objAttributes));
        }

        /// <summary>
        /// The server's INVITE of a member into a temporary group; its 200 gets an ACK and a notice.
        /// </summary>
        private void InviteInto(PgGroup g, User p_objMember, long p_lngCallId)
        {
            var invite = new McpRequest(Method.INVITE, _state.Domain);
            invite.Headers.Add(new McpFromHeader(g.Uri));
            invite.Headers.Add(new McpToHeader(p_objMember.Uri));
            invite.Headers.Add(new McpCallIdHeader(p_lngCallId));
            invite.Headers.Add(new McpCSeqHeader(1, Method.INVITE));
            invite.Headers.Add(new McpRequireHeader("temp-group"));
            invite.Headers.Add(new McpContentTypeHeader("application/sdp"));
            invite.Body.Assign("v=0\r\ns=session\r\nm=message 0 sip " + g.Uri);
            _invites[Key(p_objMember, invite)] = g;
            Send(p_objMember, invite);
        }

        private void Leave(PgGroup g, User u)
        {
            if (!g.Members.Remove(u.Uri))
                return;
            GroupNotice(g, u, false);
            if (g.Members.Count == 0)
                _state.TempGroups.Remove(g);
        }

        private void GroupNotice(PgGroup g, User p_objWho, bool p_blnEntered)
        {
            foreach (string m in g.Members.Keys)
                if (m != p_objWho.Uri)
                    Notify(_state.UserByUri(m), Event.Group, new McpBody().El(Element.NTM_TempgP, Attribute.NTF_Group_group, g.Uri, Attribute.NTF_Group_type, p_blnEntered ? "UserEntered" : "UserLeft")
                        .El(Element.SendTempgP, Attribute.NTF_Group_uri, p_objWho.Uri));
        }

        /// <summary>
        /// A reply from a client: to one of the server's group INVITEs, or to a request relayed to it.
        /// </summary>
        private void Answered(Conn c, McpResponse m)
        {
            if (c.User == null)
                return;
            string key = Key(c.User, m);
            PgGroup g;
            Conn origin;
            if (_invites.TryGetValue(key, out g))
            {
                if (m.StatusCode < 200)
                    return;
                _invites.Remove(key);
                if (m.StatusCode >= 300)
                {
                    Leave(g, c.User);
                    return;
                }
                var ack = new McpRequest(Method.ACK);
                ack.Headers.Add(new McpFromHeader(g.Uri));
                ack.Headers.Add(new McpToHeader(c.User.Uri));
                ack.Headers.Add(new McpCallIdHeader(m.CallID));
                ack.Headers.Add(new McpCSeqHeader(m.CSeqNumber, Method.ACK));
                c.Send(ack);
                GroupNotice(g, c.User, true);
            }
            else if (_relayed.TryGetValue(key, out origin))
            {
                if (m.StatusCode >= 200)
                    _relayed.Remove(key);
                m.Headers.Remove(Header.To);
                m.Headers.Add(new McpToHeader(c.User.Uri));
                if (m.Method == Method.MESSAGE && m.McpDateHeader == null)
                    m.Headers.Add(new McpDateHeader(DateTime.UtcNow.ToString("R")));
                origin.Send(m);
            }
        }

        private void Relay(Conn c, McpRequest r)
        {
            User u = c.User, t = _state.UserByUri(r.ToUri);
            PgGroup g = _state.PgGroups.Find(x => x.Uri == r.ToUri) ?? _state.TempGroups.Find(x => x.Uri == r.ToUri);
            if (g != null)
            {
                ToGroup(c, r, g);
                return;
            }
            Conn target = t == null || !_online.ContainsKey(t.Sid) ? null : _online[t.Sid];
            string to = t == null ? r.ToUri : t.Uri;
            if (t != null && r.Method == Method.MESSAGE && (target == null || r.McpEventHeader != null))
            {
                var m = new OfflineMessage { FromUri = u.Uri, ToUri = t.Uri, ContentType = "text/plain", Text = r.Body.ToText(), Date = DateTime.UtcNow };
                if (target == null)
                    t.OfflineMessages.Add(m);
                else
                    Deliver(t, m);
                Reply(c, r, 200, null, new McpToHeader(to), new McpDateHeader(m.Date.ToString("R")));
                return;
            }
            if (target == null)
            {
                if (r.Method != Method.ACK)
                    Reply(c, r, t == null ? 404 : 480, null, new McpToHeader(to));
                return;
            }
            r.Headers.Remove(Header.From);
            r.Headers.Add(new McpFromHeader(u.Uri));
            if (r.Method == Method.INFO || r.Method == Method.CANCEL)
                Reply(c, r, 200, null, new McpToHeader(to));
            else if (r.Method != Method.ACK)
                _relayed[Key(t, r)] = c;
            if (!(r.Method == Method.INFO && r.Body.Contains("keep-alive")))
                target.Send(r);
        }

        /// <summary>
        /// A request to a temporary or PG group: a MESSAGE goes to the other logged-in members, a
        /// BYE leaves a temporary group; the server answers.
        /// </summary>
        private void ToGroup(Conn c, McpRequest r, PgGroup g)
        {
            if (!Members(g).Contains(c.User.Uri))
            {
                Reply(c, r, 403, null, new McpToHeader(g.Uri));
                return;
            }
            if (r.Method == Method.MESSAGE)
                foreach (string m in Members(g))
                {
                    User member = _state.UserByUri(m);
                    if (member == c.User || !_online.ContainsKey(member.Sid))
                        continue;
                    var message = new McpRequest(Method.MESSAGE, _state.Domain);
                    message.Headers.Add(new McpFromHeader(g.Uri));
                    message.Headers.Add(new McpToHeader(member.Uri));
                    message.Headers.Add(new McpSourceHeader(c.User.Uri));
                    message.Headers.Add(new McpCallIdHeader(_lngNextCallId++));
                    message.Headers.Add(new McpCSeqHeader(1, Method.MESSAGE));
                    message.Headers.Add(new McpContentTypeHeader("text/plain"));
                    message.Body.Assign(r.Body.ToMcp());
                    Send(member, message);
                }
            else if (r.Method == Method.BYE && _state.TempGroups.Contains(g))
                Leave(g, c.User);
            if (r.Method != Method.ACK)
                Reply(c, r, 200, null, new McpToHeader(g.Uri), new McpDateHeader(DateTime.UtcNow.ToString("R")));
        }

        /// <summary>
        /// A kept message as a MESSAGE from its sender.
        /// </summary>
        private void Deliver(User p_objTo, OfflineMessage m)
        {
            var message = new McpRequest(Method.MESSAGE, _state.Domain);
            message.Headers.Add(new McpFromHeader(m.FromUri));
            message.Headers.Add(new McpToHeader(p_objTo.Uri));
            message.Headers.Add(new McpCallIdHeader(_lngNextCallId++));
            message.Headers.Add(new McpCSeqHeader(1, Method.MESSAGE));
            message.Headers.Add(new McpContentTypeHeader(m.ContentType));
            message.Headers.Add(new McpDateHeader(m.Date.ToString("R")));
            message.Body.Assign(m.Text);
            Send(p_objTo, message);
        }

        /// <summary>
        /// A notification (method BN) to a logged-in user.
        /// </summary>
        private void Notify(User u, Event p_enmEvent, McpBody p_objBody)
        {
            var n = new McpRequest(Method.BN);
            n.Headers.Add(new McpEventHeader(p_enmEvent));
            n.Headers.Add(new McpCallIdHeader(_lngNextCallId++));
            n.Headers.Add(new McpCSeqHeader(1, Method.BN));
            p_objBody.Flush();
            n.Body = p_objBody;
            Send(u, n);
        }

        private void Send(User u, McpMessage m)
        {
            Conn c;
            if (u != null && _online.TryGetValue(u.Sid, out c))
                c.Send(m);
        }

        /// <summary>
        /// The reply to a request, with its CallID, CSeq and Event.
        /// </summary>
        private static void Reply(Conn c, McpRequest r, int p_intStatus, McpBody p_objBody, params McpHeader[] p_objHeaders)
        {
            var m = new McpResponse(p_intStatus);
            m.Headers.Add(new McpCallIdHeader(r.CallID));
            m.Headers.Add(new McpCSeqHeader(r.CSeqNumber, r.Method));
            if (r.McpEventHeader != null)
                m.Headers.Add(new McpEventHeader(r.Event));
            foreach (McpHeader h in p_objHeaders)
                m.Headers.Add(h);
            if (p_objBody != null)
            {
                p_objBody.Flush();
                m.Body = p_objBody;
            }
            c.Send(m);
        }

        /// <summary>
        /// Matches a reply from a user to the request sent to it: method, CallID and CSeq.
        /// </summary>
        private static string Key(User u, McpMessage m)
        {
            return u.Sid + " " + (int)m.Method + " " + m.CallID + " " + m.CSeqNumber;
        }

        private Buddy BuddyOf(User u, string p_strUri)
        {
            User t = _state.UserByUri(p_strUri);
            return u.Buddies.Find(x => x.Uri == (t == null ? p_strUri : t.Uri));
        }

        private string LocalName(User u, string p_strUri)
        {
            Buddy bd = u.Buddies.Find(x => x.Uri == p_strUri);
            return bd == null ? null : bd.LocalName;
        }

        private static string Profile(User u, string p_strName)
        {
            string value;
            return u.Profile.TryGetValue(p_strName, out value) ? value : "";
        }

        private static bool Unlike(List<KeyValuePair<int, string>> a, Attribute p_enmCondition, User u, string p_strName)
        {
            return V(a, p_enmCondition) != null && V(a, p_enmCondition) != Profile(u, p_strName);
        }

        private static string Permissions(User u)
        {
            var sb = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, string> p in u.Permissions)
                sb.Append(p.Key + "=" + p.Value + ";");
            return sb.ToString();
        }

        /// <summary>
        /// Attribute pairs for the profile fields present in p_objValues, in the given column of
        /// ProfileFields, after the pairs in p_objHead.
        /// </summary>
        private static object[] Fields(Dictionary<string, string> p_objValues, int p_intColumn, params object[] p_objHead)
        {
            var list = new List<object>(p_objHead);
            foreach (object[] f in ProfileFields)
                if (f[p_intColumn] != null && p_objValues.ContainsKey((string)f[0]))
                {
                    list.Add(f[p_intColumn]);
                    list.Add(p_objValues[(string)f[0]]);
                }
            return list.ToArray();
        }

        /// <summary>
        /// A client body as (low byte, value) pairs in order: attributes under their byte, text
        /// under 0. Names on the client's side hold one (method, event) each, so only the byte
        /// says which attribute it is.
        /// </summary>
        private static List<KeyValuePair<int, string>> Read(McpBody p_objBody)
        {
            var list = new List<KeyValuePair<int, string>>();
            byte[] data = p_objBody.ToMcp();
            for (int i = 0; i < data.Length; )
            {
                byte code = data[i++];
                if (code < 0x80)
                    list.Add(new KeyValuePair<int, string>(0, CommonTools.GetString(data, ref i)));
                else if (code < 0xC0)
                    list.Add(new KeyValuePair<int, string>(code, CommonTools.GetString(data, ref i)));
            }
            return list;
        }

        private static List<string> Vs(List<KeyValuePair<int, string>> a, Attribute p_enmAttribute)
        {
            return a.FindAll(kv => kv.Key == ((int)p_enmAttribute & 0xFF)).ConvertAll(kv => kv.Value);
        }

        private static string V(List<KeyValuePair<int, string>> a, Attribute p_enmAttribute)
        {
            List<string> values = Vs(a, p_enmAttribute);
            return values.Count == 0 ? null : values[0];
        }
    }

    /// <summary>
    /// Writes reply and notification bodies.
    /// </summary>
    static class McpBodyWriter
    {
        /// <summary>
        /// Opens an element with its attributes, given as name, value pairs (null values left out).
        /// </summary>
        public static McpBody Open(this McpBody b, Element e, params object[] p_objAttributes)
        {
            b.AddElement(e);
            for (int i = 0; i + 1 < p_objAttributes.Length; i += 2)
                if (p_objAttributes[i + 1] != null)
                    b.AddAttribute((Attribute)p_objAttributes[i], p_objAttributes[i + 1].ToString());
            return b;
        }

        /// <summary>
        /// A whole element with its attributes and no content.
        /// </summary>
        public static McpBody El(this McpBody b, Element e, params object[] p_objAttributes)
        {
            b.Open(e, p_objAttributes).AddElementEnd(e);
            return b;
        }
    }
}
