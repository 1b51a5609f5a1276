// Stand-in for the IM service the client talks to: its SIPC side, a TCP server framed with 009's
// McpParser/McpRequest/McpResponse that answers, relays and notifies from ServerState, reading and
// writing each body with its own message's Element/Attribute members (the README lists its jobs).
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Profile fields: wire name (as HttpService keeps them), then the field, named in each
        /// message's pair as prefix + field (S_SetPersonalInfo_NICKNAME, S_GetContactsInfo_NICKNAME
        /// ...). SetBuddyInfo and SetMobileBuddyInfo carry the first BuddyFields of them.
        /// </summary>
        private static readonly string[][] ProfileFields =
        {
            new[] { "birth-date", "BIRTH_DATE" }, new[] { "nation", "NATION" }, new[] { "job-title", "JOB_TITLE" },
            new[] { "blood-type", "BLOOD_TYPE" }, new[] { "home-phone", "HOME_PHONE" }, new[] { "work-phone", "WORK_PHONE" },
            new[] { "other-phone", "OTHER_PHONE" }, new[] { "personal-email", "PERSONAL_EMAIL" }, new[] { "work-email", "WORK_EMAIL" },
            new[] { "other-email", "OTHER_EMAIL" }, new[] { "primary-email", "PRIMARY_EMAIL" }, new[] { "company", "COMPANY" },
            new[] { "company-website", "COMPANY_WEBSITE" }, new[] { "nickname", "NICKNAME" }, new[] { "name", "NAME" },
            new[] { "gender", "GENDER" }, new[] { "impresa", "IMPRESA" }, new[] { "province", "PROVINCE" }, new[] { "city", "CITY" },
            new[] { "profile", "PROFILE" }, new[] { "lunar-animal", "LUNAR_ANIMAL" }, new[] { "horoscope", "HOROSCOPE" },
            new[] { "occupation", "OCCUPATION" }, new[] { "hobby", "HOBBY" }, new[] { "portrait-crc", "PORTRAIT_CRC" },
            new[] { "ivr-enabled", "IVR_ENABLED" },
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
            _state.Sipc = this;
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
                McpBody body = Notice(Event.presence);
                foreach (Buddy b in c.User.Buddies)
                {
                    User t = _state.UserByUri(b.Uri);
                    if (c.Subscribed && t != null && Sees(c.User, t))
                        PresenceOf(body, t);
                }
                if (body.BinCount > 0)
                    Notify(c.User, body);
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
            bool blnRefresh = c.User == u;
            if (_online.TryGetValue(u.Sid, out old) && old != c)
            {
                Notify(u, Notice(Event.registration).El(Element.BN_registration_EVENT, Attribute.BN_registration_TYPE, "deregistered"));
                old.User = null;
                old.Client.Close();
            }
            c.User = u;
            _online[u.Sid] = c;
            Dictionary<Attribute, List<string>> a = Read(r.Body);
            u.Presence = V(a, Attribute.BASIC_TYPE) ?? (blnRefresh ? u.Presence : "400");
            u.ExtendPresence = V(a, Attribute.EXTEND_TYPE) ?? (blnRefresh ? u.ExtendPresence : "");
            Reply(c, r, 200, new McpBody(r)
                .El(Element.R_USER_INFO, Attribute.R_PUBLIC_IP, ((IPEndPoint)c.Client.Client.RemoteEndPoint).Address)
                .El(Element.R_CONFIG, Attribute.R_PERSONAL_INFO_VERSION, u.ProfileVersion, Attribute.R_CONTACT_VERSION, u.ContactVersion, Attribute.R_PERMISSION_VERSION, u.PermissionVersion)
                .El(Element.R_PRESENCE, Attribute.R_RESULT, 200));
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
            Dictionary<Attribute, List<string>> a = Read(r.Body);
            var b = new McpBody(r);
            int status = 200;
            Action after = null;
            switch (r.Event)
            {
                case Event.GetPersonalInfo:
                    b.El(Element.S_GetPersonalInfo_PERSONAL, Fields(u.Profile, "S_GetPersonalInfo_", Attribute.S_GetPersonalInfo_VERSION, u.ProfileVersion));
                    b.El(Element.S_GetPersonalInfo_SERVICES, Attribute.S_GetPersonalInfo_VERSION, u.ProfileVersion);
                    foreach (string s in u.Services)
                        b.El(Element.S_GetPersonalInfo_SERVICE, Attribute.S_GetPersonalInfo_ID, s, Attribute.S_GetPersonalInfo_NAME, s);
                    b.El(Element.S_GetPersonalInfo_PHRASES, Attribute.S_GetPersonalInfo_VERSION, u.ProfileVersion);
                    foreach (string p in u.Phrases)
                        b.El(Element.S_GetPersonalInfo_PHRASE, Attribute.S_GetPersonalInfo_DESC, p);
                    break;
                case Event.SetPersonalInfo:
                    foreach (string[] f in ProfileFields)
                        if (V(a, Field("S_SetPersonalInfo_", f[1])) != null)
                            u.Profile[f[0]] = V(a, Field("S_SetPersonalInfo_", f[1]));
                    u.ProfileVersion++;
                    b.El(Element.S_SetPersonalInfo_RESULTS, Fields(u.Profile, "S_SetPersonalInfo_", Attribute.S_SetPersonalInfo_VERSION, u.ProfileVersion));
                    PushPresence(u);
                    break;
                case Event.SetPersonalConfig:
                    u.Phrases = Vs(a, Attribute.S_SetPersonalConfig_CONTENT);
                    u.ProfileVersion++;
                    foreach (string p in u.Phrases)
                        b.El(Element.S_SetPersonalConfig_CONFIG, Attribute.S_SetPersonalConfig_CONTENT, p);
                    break;
                case Event.SetPassword:
                    if (V(a, Attribute.S_SetPassword_OLD_VALUE) != u.Password)
                        status = V(a, Attribute.S_SetPassword_OLD_VALUE) == null ? 400 : 401;
                    else
                        u.Password = V(a, Attribute.S_SetPassword_VALUE);
                    break;
                case Event.SetPresence:
                    if (V(a, Attribute.S_SetPresence_VALUE) != null)
                    {
                        u.Presence = V(a, Attribute.S_SetPresence_VALUE);
                        u.ExtendPresence = V(a, Attribute.networkAvailabilityState) ?? "";
                    }
                    if (V(a, Attribute.CHANNEL) == "sms")
                        u.SmsStatus = V(a, Attribute.Unknown);
                    b.El(Element.S_SetPresence_BASIC, Attribute.S_SetPresence_VALUE, u.Presence, Attribute.networkAvailabilityState, u.ExtendPresence);
                    b.Open(Element.S_SetPresence_EXTENDED, Attribute.service, "sms").AddText(u.SmsStatus);
                    b.AddElementEnd(Element.S_SetPresence_EXTENDED);
                    PushPresence(u);
                    break;
                case Event.SubscribeService:
                case Event.UnsubscribeService:
                    bool subscribe = r.Event == Event.SubscribeService;
                    string id = V(a, subscribe ? Attribute.S_SubscribeService_ID : Attribute.S_UnsubscribeService_ID);
                    bool known = u.Services.Remove(id);
                    if (subscribe)
                        u.Services.Add(id);
                    int result = subscribe || known ? 200 : 404;
                    after = () => Notify(u, Notice(r.Event).El(subscribe ? Element.BN_SubscribeService_Service : Element.BN_UnsubscribeService_Service,
                        subscribe ? Attribute.BN_SubscribeService_ID : Attribute.BN_UnsubscribeService_ID, id, subscribe ? Attribute.BN_SubscribeService_Status : Attribute.BN_UnsubscribeService_Status, result));
                    break;
                case Event.GetContactList:
                    b.El(Element.S_GetContactList_RESULTS, Attribute.S_GetContactList_VERSION, u.ContactVersion);
                    foreach (BuddyGroup g in u.Groups)
                        b.El(Element.S_GetContactList_BUDDY_LIST, Attribute.S_GetContactList_ID, g.Id, Attribute.S_GetContactList_NAME, g.Name);
                    foreach (Buddy x in u.Buddies)
                        b.El(Element.S_GetContactList_BUDDY, Attribute.S_GetContactList_URI, x.Uri, Attribute.S_GetContactList_LOCAL_NAME, x.LocalName, Attribute.S_GetContactList_BUDDY_LISTS, x.GroupIds,
                            Attribute.S_GetContactList_RELATION_STATUS, x.Relation, Attribute.S_GetContactList_ONLINE_NOTIFY, x.OnlineNotify);
                    foreach (string from in u.Applications.Keys)
                        b.El(Element.pending_buddy, Attribute.S_GetContactList_URI, from);
                    foreach (string blocked in u.Blacklist)
                        b.El(Element.S_GetContactList_BLOCKED, Attribute.S_GetContactList_URI, blocked, Attribute.S_GetContactList_LOCAL_NAME, LocalName(u, blocked));
                    break;
                case Event.GetContactsInfo:
                    foreach (string uri in Vs(a, Attribute.S_GetContactsInfo_URI))
                        if ((t = _state.UserByUri(uri)) != null)
                            b.El(Element.S_GetContactsInfo_CONTACT, Attribute.S_GetContactsInfo_URI, t.Uri).El(Element.S_GetContactsInfo_PERSONAL,
                                Fields(t.Profile, "S_GetContactsInfo_", Attribute.S_GetContactsInfo_VERSION, t.ProfileVersion, Attribute.S_GetContactsInfo_MOBILE_NO, t.Number));
                    break;
                case Event.AddBuddy:
                    t = _state.UserByUri(V(a, Attribute.S_AddBuddy_URI));
                    if (t == null || t == u)
                    {
                        status = 404;
                        break;
                    }
                    bd = u.Buddies.Find(x => x.Uri == t.Uri);
                    if (bd == null)
                    {
                        bd = new Buddy { Uri = t.Uri, LocalName = V(a, Attribute.S_AddBuddy_LOCAL_NAME), GroupIds = V(a, Attribute.S_AddBuddy_BUDDY_LISTS) ?? "", Relation = "0", OnlineNotify = V(a, Attribute.S_AddBuddy_ONLINE_NOTIFY) ?? "1" };
                        u.Buddies.Add(bd);
                        u.ContactVersion++;
                    }
                    if (t.Buddies.Exists(x => x.Uri == u.Uri))
                        Accept(u, t);
                    else if (bd.Relation != "1")
                    {
                        t.Applications[u.Uri] = V(a, Attribute.S_AddBuddy_DESC) ?? "";
                        Notify(t, Notice(Event.contact).El(Element.contactAckData, Attribute.Mop, "AddBuddyApplication")
                            .El(Element.BN_contact_APPLICATION, Attribute.BN_contact_URI, u.Uri, Attribute.msg, t.Applications[u.Uri], Attribute.Mop, "AddBuddy", Attribute.BN_contact_TIME, DateTime.Now.ToString("s")));
                    }
                    b.El(Element.S_AddBuddy_RESULTS, Attribute.S_AddBuddy_VERSION, u.ContactVersion)
                        .El(Element.S_AddBuddy_BUDDY, Attribute.S_AddBuddy_URI, bd.Uri, Attribute.S_AddBuddy_LOCAL_NAME, bd.LocalName, Attribute.S_AddBuddy_BUDDY_LISTS, bd.GroupIds,
                            Attribute.S_AddBuddy_RELATION_STATUS, bd.Relation, Attribute.S_AddBuddy_ONLINE_NOTIFY, bd.OnlineNotify);
                    break;
                case Event.DeleteBuddy:
                case Event.DeleteChatFriend:
                case Event.DeleteMobileBuddy:
                    string asked = V(a, r.Event == Event.DeleteBuddy ? Attribute.S_DeleteBuddy_URI : r.Event == Event.DeleteMobileBuddy ? Attribute.S_DeleteMobileBuddy_URI : Attribute.S_DeleteChatFriend_URI);
                    t = _state.UserByUri(asked);
                    string gone = t == null ? asked : t.Uri;
                    if (u.Buddies.RemoveAll(x => x.Uri == gone) == 0)
                    {
                        status = 404;
                        break;
                    }
                    u.ContactVersion++;
                    if (r.Event == Event.DeleteBuddy)
                        b.El(Element.S_DeleteBuddy_RESULTS, Attribute.S_DeleteBuddy_VERSION, u.ContactVersion).El(Element.S_DeleteBuddy_BUDDY, Attribute.S_DeleteBuddy_URI, gone);
                    else if (r.Event == Event.DeleteMobileBuddy)
                        b.El(Element.friends_list, Attribute.S_DeleteMobileBuddy_VERSION, u.ContactVersion).El(Element.S_DeleteMobileBuddy_MOBILE_BUDDY, Attribute.S_DeleteMobileBuddy_URI, gone);
                    else
                        b.El(Element.nickname_list, Attribute.S_DeleteChatFriend_VERSION, u.ContactVersion).El(Element.S_DeleteChatFriend_CHAT_FRIEND, Attribute.S_DeleteChatFriend_URI, gone);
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
                    string prefix = r.Event == Event.SetBuddyInfo ? "S_SetBuddyInfo_" : "S_SetMobileBuddyInfo_";
                    if ((bd = BuddyOf(u, V(a, Field(prefix, "URI")))) == null)
                    {
                        status = 404;
                        break;
                    }
                    bd.LocalName = V(a, Field(prefix, "LOCAL_NAME")) ?? bd.LocalName;
                    for (int i = 0; i < BuddyFields; i++)
                        if (V(a, Field(prefix, ProfileFields[i][1])) != null)
                            bd.Info[ProfileFields[i][0]] = V(a, Field(prefix, ProfileFields[i][1]));
                    if (V(a, Field(prefix, "PROFILE")) != null)
                        bd.Info["profile"] = V(a, Field(prefix, "PROFILE"));
                    if (V(a, Field(prefix, "BIRTHDAY_VALID")) == null)
                        bd.Info.Remove("birth-date");
                    u.ContactVersion++;
                    if (r.Event == Event.SetMobileBuddyInfo)
                        b.El(Element.S_SetMobileBuddyInfo_RESULTS, Attribute.S_SetMobileBuddyInfo_VERSION, u.ContactVersion);
                    b.El(r.Event == Event.SetBuddyInfo ? Element.S_SetBuddyInfo_BUDDY : Element.S_SetMobileBuddyInfo_MOBILE_BUDDY, Fields(bd.Info, prefix, Field(prefix, "VERSION"), u.ContactVersion,
                        Field(prefix, "URI"), bd.Uri, Field(prefix, "LOCAL_NAME"), bd.LocalName, Field(prefix, "BIRTHDAY_VALID"), bd.Info.ContainsKey("birth-date") ? "1" : null));
                    break;
                case Event.SetBuddyLists:
                    if ((bd = BuddyOf(u, V(a, Attribute.S_SetBuddyLists_URI))) == null)
                    {
                        status = 404;
                        break;
                    }
                    bd.GroupIds = V(a, Attribute.S_SetBuddyLists_BUDDY_LISTS) ?? "";
                    u.ContactVersion++;
                    b.El(Element.contactList, Attribute.S_SetBuddyLists_VERSION, u.ContactVersion).El(Element.moblieContact, Attribute.S_SetBuddyLists_URI, bd.Uri, Attribute.S_SetBuddyLists_BUDDY_LISTS, bd.GroupIds);
                    break;
                case Event.CreateBuddyList:
                    int next = 1;
                    foreach (BuddyGroup g in u.Groups)
                        next = Math.Max(next, int.Parse(g.Id) + 1);
                    var group = new BuddyGroup { Id = next.ToString(), Name = V(a, Attribute.S_CreateBuddyList_NAME) };
                    u.Groups.Add(group);
                    u.ContactVersion++;
                    b.El(Element.contactListAckData, Attribute.S_CreateBuddyList_VERSION, u.ContactVersion).El(Element.S_CreateBuddyList_BUDDY_LIST, Attribute.S_CreateBuddyList_NAME, group.Name, Attribute.S_CreateBuddyList_ID, group.Id);
                    break;
                case Event.DeleteBuddyList:
                case Event.SetBuddyListInfo:
                    BuddyGroup listed = u.Groups.Find(g => g.Id == V(a, r.Event == Event.SetBuddyListInfo ? Attribute.S_SetBuddyListInfo_ID : Attribute.S_DeleteBuddyList_ID));
                    if (listed == null)
                    {
                        status = 404;
                        break;
                    }
                    u.ContactVersion++;
                    if (r.Event == Event.SetBuddyListInfo)
                    {
                        listed.Name = V(a, Attribute.S_SetBuddyListInfo_NAME) ?? listed.Name;
                        b.El(Element.setContactListAckData, Attribute.S_SetBuddyListInfo_VERSION, u.ContactVersion).El(Element.contactsListInfo, Attribute.S_SetBuddyListInfo_NAME, listed.Name, Attribute.S_SetBuddyListInfo_ID, listed.Id);
                        break;
                    }
                    u.Groups.Remove(listed);
                    foreach (Buddy x in u.Buddies)
                        x.GroupIds = string.Join(";", Array.FindAll(x.GroupIds.Split(';'), id2 => id2 != listed.Id));
                    b.El(Element.deleteListAckData, Attribute.S_DeleteBuddyList_VERSION, u.ContactVersion).El(Element.deleteGList, Attribute.S_DeleteBuddyList_ID, listed.Id);
                    break;
                case Event.InviteMobileUser:
                    status = V(a, Attribute.S_InviteMobileUser_URI) == null ? 400 : 200;
                    b.El(Element.UpdateFriendAck, Attribute.TransactionID, r.CallID);
                    break;
                case Event.HandleContactRequest:
                    t = _state.UserByUri(V(a, Attribute.S_HandleContactRequest_URI));
                    string accept = V(a, Attribute.ACCEPT);
                    if (t == null || !u.Applications.Remove(t.Uri))
                    {
                        status = 404;
                        break;
                    }
                    if (accept == "1")
                    {
                        if ((bd = u.Buddies.Find(x => x.Uri == t.Uri)) == null)
                            u.Buddies.Add(bd = new Buddy { Uri = t.Uri, Relation = "0" });
                        bd.LocalName = V(a, Attribute.S_HandleContactRequest_LOCAL_NAME) ?? bd.LocalName;
                        bd.GroupIds = V(a, Attribute.S_HandleContactRequest_BUDDY_LISTS) ?? bd.GroupIds ?? "";
                        // After the reply, which puts the requester in the answering client's list,
                        // so the requester's presence that follows finds it there.
                        after = () => Accept(u, t);
                    }
                    else if (accept == "0" && (bd = t.Buddies.Find(x => x.Uri == u.Uri)) != null)
                    {
                        bd.Relation = "2";
                        t.ContactVersion++;
                        ContactChanged(t, bd);
                    }
                    bd = u.Buddies.Find(x => x.Uri == t.Uri) ?? new Buddy();
                    b.El(Element.contactRequest, Attribute.S_HandleContactRequest_URI, t.Uri, Attribute.S_HandleContactRequest_RELATION_STATUS, accept, Attribute.S_HandleContactRequest_LOCAL_NAME, bd.LocalName,
                        Attribute.S_HandleContactRequest_BUDDY_LISTS, bd.GroupIds, Attribute.S_HandleContactRequest_ONLINE_NOTIFY, bd.OnlineNotify);
                    break;
                case Event.AddToBlacklist:
                    b.El(Element.blockedContactListAckData, Attribute.S_AddToBlacklist_VERSION, ++u.ContactVersion);
                    foreach (string uri in Vs(a, Attribute.S_AddToBlacklist_URI))
                    {
                        t = _state.UserByUri(uri);
                        string blocked = t == null ? uri : t.Uri;
                        if (!u.Blacklist.Contains(blocked))
                            u.Blacklist.Add(blocked);
                        b.El(Element.blockedContact, Attribute.S_AddToBlacklist_URI, blocked, Attribute.S_AddToBlacklist_LOCAL_NAME, LocalName(u, blocked));
                    }
                    break;
                case Event.RemoveFromBlacklist:
                    t = _state.UserByUri(V(a, Attribute.S_RemoveFromBlacklist_URI));
                    string unblocked = t == null ? V(a, Attribute.S_RemoveFromBlacklist_URI) : t.Uri;
                    if (!u.Blacklist.Remove(unblocked))
                        status = 404;
                    u.ContactVersion++;
                    b.El(Element.UpdateBlockedContactListAck, Attribute.transactionID, unblocked);
                    break;
                case Event.GetGlobalPermission:
                    b.El(Element.GetGlobal, Attribute.S_GetGlobalPermission_VERSION, u.PermissionVersion, Attribute.GetGlobal_type, Permissions(u));
                    break;
                case Event.SetGlobalPermission:
                    foreach (string pair in (V(a, Attribute.S_SetGlobalPermission_VALUES) ?? "").Split(';'))
                        if (pair.IndexOf('=') > 0)
                            u.Permissions[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
                    u.PermissionVersion++;
                    b.El(Element.SetGlobal, Attribute.S_SetGlobalPermission_VERSION, u.PermissionVersion, Attribute.SetGlobal_type, Permissions(u));
                    break;
                case Event.GetContactPermission:
                    List<string> uris = Vs(a, Attribute.S_GetContactPermission_URI).FindAll(x => _state.UserByUri(x) != null);
                    if (uris.Count == 0)
                        uris = u.Buddies.ConvertAll(x => x.Uri);
                    foreach (string uri in uris)
                    {
                        string value;
                        b.El(Element.GetBuddy, Attribute.GetBuddy_type, u.ContactPermissions.TryGetValue(uri, out value) ? value : Permissions(u), Attribute.S_GetContactPermission_URI, uri);
                    }
                    break;
                case Event.SetContactPermission:
                    List<string> contacts = Vs(a, Attribute.S_SetContactPermission_URI), values = Vs(a, Attribute.S_SetContactPermission_VALUES);
                    for (int i = 0; i < Math.Min(contacts.Count, values.Count); i++)
                    {
                        u.ContactPermissions[contacts[i]] = values[i].TrimEnd(';') + ";";
                        b.El(Element.SetBuddy, Attribute.SetBuddy_type, u.ContactPermissions[contacts[i]], Attribute.S_SetContactPermission_URI, contacts[i]);
                    }
                    u.PermissionVersion++;
                    break;
                case Event.MatchFriends:
                    int size = int.Parse(V(a, Attribute.PAGE_SIZE) ?? "20");
                    string nick = V(a, Attribute.S_MatchFriends_NICKNAME);
                    // Ages and birthdays are not matched.
                    foreach (User x in _state.Users)
                        if (x != u && (nick == null || Profile(x, "nickname").IndexOf(nick, StringComparison.OrdinalIgnoreCase) >= 0)
                            && !Unlike(a, Attribute.S_MatchFriends_GENDER, x, "gender") && !Unlike(a, Attribute.S_MatchFriends_PROVINCE, x, "province") && !Unlike(a, Attribute.S_MatchFriends_CITY, x, "city")
                            && (V(a, Attribute.S_MatchFriends_SMART_CLIENT_ONLINE) != "1" || _online.ContainsKey(x.Sid)) && size-- > 0)
                            b.El(Element.S_MatchFriends_FRIEND, Attribute.S_MatchFriends_URI, x.Uri, Attribute.S_MatchFriends_NICKNAME, Profile(x, "nickname"), Attribute.S_MatchFriends_GENDER, Profile(x, "gender"),
                                Attribute.S_MatchFriends_PROVINCE, Profile(x, "province"), Attribute.S_MatchFriends_CITY, Profile(x, "city"), Attribute.S_MatchFriends_BIRTHDAY, Profile(x, "birth-date"),
                                Attribute.S_MatchFriends_IMPRESA, Profile(x, "impresa"));
                    break;
                case Event.CreateTemporaryGroup:
                    var temp = new PgGroup { Uri = "sip:TG" + _intNextGroup++ + "@" + _state.Domain };
                    temp.Members[u.Uri] = "1";
                    foreach (string uri in Vs(a, Attribute.S_CreateTemporaryGroup_URI))
                        if ((t = _state.UserByUri(uri)) != null && _online.ContainsKey(t.Sid))
                            temp.Members[t.Uri] = "3";
                    _state.TempGroups.Add(temp);
                    b.El(Element.S_CreateTemporaryGroup_TEMPORARY_GROUP, Attribute.S_CreateTemporaryGroup_URI, temp.Uri);
                    foreach (string member in temp.Members.Keys)
                        b.El(Element.Addition, Attribute.S_CreateTemporaryGroup_URI, member);
                    // The creator's INVITE carries its session's CallID.
                    after = () =>
                    {
                        foreach (string member in temp.Members.Keys)
                            InviteInto(temp, _state.UserByUri(member), member == u.Uri ? r.CallID : _lngNextCallId++);
                    };
                    break;
                case Event.AddParticipant:
                    PgGroup joined = _state.TempGroups.Find(g => g.Uri == r.ToUri);
                    List<string> invitees = Vs(a, Attribute.S_AddParticipant_URI);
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
                    // A call starts with the users named, each of them logged in.
                    foreach (string sid in Vs(a, Attribute.S_StartVoiceChat_SID))
                        if (!_online.ContainsKey(sid))
                            status = 480;
                    break;
                case Event.PGSearchGroup:
                    string pgId = V(a, Attribute.S_PGSearchGroup_SID), category = V(a, Attribute.S_PGSearchGroup_CATEGORY), keywords = V(a, Attribute.S_PGSearchGroup_KEYWORDS);
                    List<PgGroup> found = _state.PgGroups.FindAll(g => pgId != null ? g.Uri == "sip:PG" + pgId + "@" + _state.Domain
                        : (category == null || g.Category == category) && (keywords == null || g.Name.Contains(keywords) || g.Intro.Contains(keywords)));
                    b.El(Element.S_PGSearchGroup_GROUPS, Attribute.S_PGSearchGroup_GROUP_COUNT, found.Count, Attribute.S_PGSearchGroup_PAGE_SIZE, found.Count);
                    foreach (PgGroup g in found)
                        b.El(Element.S_PGSearchGroup_GROUP, Attribute.S_PGSearchGroup_URI, g.Uri, Attribute.S_PGSearchGroup_NAME, g.Name, Attribute.S_PGSearchGroup_CATEGORY, g.Category,
                            Attribute.S_PGSearchGroup_INTRODUCE, g.Intro, Attribute.S_PGSearchGroup_CURRENT_MEMBER_COUNT, Members(g).Count, Attribute.S_PGSearchGroup_LIMIT_MEMBER_COUNT, PgGroupLimit,
                            Attribute.S_PGSearchGroup_VALID_TYPE, g.Validate);
                    break;
                case Event.PGApplyGroup:
                    PgGroup applied = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.S_PGApplyGroup_URI));
                    if (applied == null)
                    {
                        status = 404;
                        break;
                    }
                    bool waits = applied.Validate == "2";
                    if (!Members(applied).Contains(u.Uri))
                    {
                        applied.Members[u.Uri] = waits ? "4" : "3";
                        if (!waits)
                        {
                            PgNotice(applied, u, "joingroup", Element.BN_PGGroup_GROUP, Attribute.BN_PGGroup_URI, applied.Uri, Attribute.BN_PGGroup_MEMBER_URI, u.Uri);
                            after = () => Notify(u, GroupList(u));
                        }
                        else // the owner is asked
                            Notify(_state.UserByUri(applied.Members.First(m => m.Value == "1").Key), PgEvent("joingroup", Element.BN_PGGroup_GROUP, Attribute.BN_PGGroup_URI, applied.Uri, Attribute.BN_PGGroup_MEMBER_URI, u.Uri));
                    }
                    b.El(Element.S_PGApplyGroup_STATUS_CODE, Attribute.S_PGApplyGroup_VALUE, waits && !Members(applied).Contains(u.Uri) ? "2" : "3").El(Element.S_PGApplyGroup_GROUP, Attribute.S_PGApplyGroup_URI, applied.Uri);
                    break;
                case Event.PGCancelApplication:
                    PgGroup cancelled = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.S_PGCancelApplication_GROUP_URI));
                    string role;
                    if (cancelled == null || !cancelled.Members.TryGetValue(u.Uri, out role) || role != "4")
                        status = 404;
                    else
                    {
                        cancelled.Members.Remove(u.Uri);
                        b.El(Element.S_PGCancelApplication_APPLICATIONS, Attribute.S_PGCancelApplication_GROUP_URI, cancelled.Uri);
                    }
                    break;
                case Event.PGQuitGroup:
                    PgGroup left = _state.PgGroups.Find(g => g.Uri == V(a, Attribute.S_PGQuitGroup_URI));
                    if (left == null || !Members(left).Contains(u.Uri))
                    {
                        status = 404;
                        break;
                    }
                    // The owner leaving dissolves the group.
                    if (left.Members[u.Uri] == "1")
                    {
                        PgNotice(left, u, "groupdeleted", Element.BN_PGGroup_GROUP, Attribute.BN_PGGroup_URI, left.Uri);
                        _state.PgGroups.Remove(left);
                    }
                    else
                        PgNotice(left, u, "exitgroup", Element.BN_PGGroup_MEMBER, Attribute.BN_PGGroup_GROUP_URI, left.Uri, Attribute.BN_PGGroup_EXIT_MEMBER_URI, u.Uri);
                    left.Members.Remove(u.Uri);
                    b.El(Element.S_PGQuitGroup_GROUP, Attribute.S_PGQuitGroup_URI, left.Uri);
                    after = () => Notify(u, GroupList(u));
                    break;
                case Event.PGGetGroupList:
                    foreach (PgGroup g in _state.PgGroups)
                        if (Members(g).Contains(u.Uri))
                            b.El(Element.S_PGGetGroupList_GROUP, Attribute.S_PGGetGroupList_URI, g.Uri, Attribute.S_PGGetGroupList_IDENTITY, "1");
                    break;
                case Event.PGGetGroupInfo:
                    foreach (string uri in Vs(a, Attribute.S_PGGetGroupInfo_URI))
                    {
                        PgGroup g = _state.PgGroups.Find(x => x.Uri == uri);
                        if (g != null)
                            b.El(Element.S_PGGetGroupInfo_GROUP, Attribute.S_PGGetGroupInfo_URI, g.Uri, Attribute.S_PGGetGroupInfo_ATTRIBUTES_VERSION, 1, Attribute.S_PGGetGroupInfo_NAME, g.Name,
                                Attribute.S_PGGetGroupInfo_CATEGORY, g.Category, Attribute.S_PGGetGroupInfo_INTRODUCE, g.Intro, Attribute.S_PGGetGroupInfo_CURRENT_MEMBER_COUNT, Members(g).Count,
                                Attribute.S_PGGetGroupInfo_LIMIT_MEMBER_COUNT, PgGroupLimit, Attribute.S_PGGetGroupInfo_JOIN_APPROVED_TYPE, g.Validate, Attribute.S_PGGetGroupInfo_SEARCHABLE, "1",
                                Attribute.S_PGGetGroupInfo_PORTRAIT_CRC, g.Portrait == null ? null : (object)BitConverter.ToUInt32(System.Security.Cryptography.MD5.Create().ComputeHash(g.Portrait), 0));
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
                    Notify(pair[0], PresenceOf(Notice(Event.presence), pair[1]));
            }
        }

        /// <summary>
        /// Tells the owner of a buddy entry that the other side changed it (accepted, declined, deleted).
        /// </summary>
        private void ContactChanged(User p_objOwner, Buddy p_objBuddy)
        {
            Notify(p_objOwner, Notice(Event.contact).El(Element.contactAckData, Attribute.Mop, "UpdateBuddy").El(Element.NotifyData, Attribute.BN_contact_VERSION, p_objOwner.ContactVersion)
                .El(Element.BN_contact_CONTACT, Attribute.BN_contact_URI, p_objBuddy.Uri, Attribute.BN_contact_LOCAL_NAME, p_objBuddy.LocalName, Attribute.BN_contact_BUDDY_LISTS, p_objBuddy.GroupIds,
                    Attribute.BN_contact_RELATION_STATUS, p_objBuddy.Relation, Attribute.BN_contact_ONLINE_NOTIFY, p_objBuddy.OnlineNotify));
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
            b.El(Element.BN_presence_PRESENCE, Attribute.BN_presence_URI, t.Uri)
                .El(Element.BN_presence_BASIC, Attribute.BN_presence_DEVICE_ID, t.Sid, Attribute.BN_presence_TYPE, _online.ContainsKey(t.Sid) ? t.Presence : "0", Attribute.extended_presence_type, t.ExtendPresence,
                    Attribute.BN_presence_DEVICE_CAPS, "simple-im;im-session;temp-group;personal-group", Attribute.BN_presence_DEVICE_TYPE, "pocketpc")
                .El(Element.BN_presence_PERSONAL, Attribute.BN_presence_NICKNAME, Profile(t, "nickname"), Attribute.BN_presence_IMPRESA, Profile(t, "impresa"), Attribute.BN_presence_PORTRAIT_CRC, Profile(t, "portrait-crc"));
            b.Open(Element.BN_presence_SETTING, Attribute.BN_presence_NAME, "sms").AddText(t.SmsStatus);
            b.AddElementEnd(Element.BN_presence_SETTING);
            b.Open(Element.BN_presence_SETTING, Attribute.BN_presence_NAME, "mobile-no").AddText(t.Number);
            b.AddElementEnd(Element.BN_presence_SETTING);
            return b;
        }

        /// <summary>
        /// Sends t's presence to every logged-in user subscribed to presence who sees t; the HTTP
        /// side calls it when t's portrait changes, as the notice carries its CRC.
        /// </summary>
        public void PushPresence(User t)
        {
            foreach (Conn w in new List<Conn>(_online.Values))
                if (w.Subscribed && w.User != t && Sees(w.User, t))
                    Notify(w.User, PresenceOf(Notice(Event.presence), t));
        }

        private List<string> Members(PgGroup g)
        {
            return new List<string>(g.Members.Keys).FindAll(m => g.Members[m] != "4");
        }

        private McpBody GroupList(User u)
        {
            McpBody b = Notice(Event.PGGroupList);
            foreach (PgGroup g in _state.PgGroups)
                if (Members(g).Contains(u.Uri))
                    b.El(Element.BN_PGGroupList_GROUP, Attribute.BN_PGGroupList_URI, g.Uri, Attribute.BN_PGGroupList_IDENTITY, "1");
            return b;
        }

        /// <summary>
        /// A PG group event (joingroup, exitgroup) to the group's other logged-in members.
        /// </summary>
        private void PgNotice(PgGroup g, User p_objWho, string p_strType, Element p_enmDetail, params object[] p_objAttributes)
        {
            foreach (string m in Members(g))
                if (m != p_objWho.Uri)
                    Notify(_state.UserByUri(m), PgEvent(p_strType, p_enmDetail, p_objAttributes));
        }

        /// <summary>
        /// A PG group event notice: its type, then one element with its attributes.
        /// </summary>
        private static McpBody PgEvent(string p_strType, Element p_enmDetail, params object[] p_objAttributes)
        {
            return Notice(Event.PGGroup).El(Element.BN_PGGroup_EVENT, Attribute.BN_PGGroup_TYPE, p_strType).El(p_enmDetail, p_objAttributes);
        }

        /// <summary>
        /// The owner approves the waiting application of the user with the sid to the PG group with
        /// the id: the applicant is told (approveresult) and gets the new group list. False when no
        /// such application waits.
        /// </summary>
        public bool Approve(string p_strGroupId, string p_strSid)
        {
            lock (_state)
            {
                PgGroup g = _state.PgGroups.Find(x => x.Uri == "sip:PG" + p_strGroupId + "@" + _state.Domain);
                User u = _state.UserByUri(_state.UriOf(p_strSid));
                string role;
                if (g == null || u == null || !g.Members.TryGetValue(u.Uri, out role) || role != "4")
                    return false;
                g.Members[u.Uri] = "3";
                Notify(u, PgEvent("approveresult", Element.BN_PGGroup_AUTHORIZE, Attribute.BN_PGGroup_GROUP_URI, g.Uri, Attribute.BN_PGGroup_NAME, g.Name,
                    Attribute.BN_PGGroup_APPROVE_RESULT, "1", Attribute.BN_PGGroup_MEMBER_URI, u.Uri));
                Notify(u, GroupList(u));
                return true;
            }
        }

        /// <summary>
        /// The owner removes a member (not the owner) from the PG group with the id: the member is
        /// told (deletemember) and gets the new group list. False when there is no such member.
        /// </summary>
        public bool RemoveMember(string p_strGroupId, string p_strSid)
        {
            lock (_state)
            {
                PgGroup g = _state.PgGroups.Find(x => x.Uri == "sip:PG" + p_strGroupId + "@" + _state.Domain);
                User u = _state.UserByUri(_state.UriOf(p_strSid));
                if (g == null || u == null || !Members(g).Contains(u.Uri) || g.Members[u.Uri] == "1")
                    return false;
                g.Members.Remove(u.Uri);
                Notify(u, PgEvent("deletemember", Element.BN_PGGroup_MEMBER, Attribute.BN_PGGroup_GROUP_URI, g.Uri, Attribute.BN_PGGroup_URI, u.Uri));
                Notify(u, GroupList(u));
                return true;
            }
        }

        /// <summary>
        /// The server's INVITE of a member into a temporary group; its 200 gets an ACK and a notice.
        /// </summary>
        private void InviteInto(PgGroup g, User p_objMember, long p_lngCallId)
        {
            McpRequest invite = ServerRequest(Method.INVITE, g.Uri, p_objMember.Uri, p_lngCallId);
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
                    Notify(_state.UserByUri(m), Notice(Event.Group).El(Element.NTM_TempgP, Attribute.BN_Group_GROUP, g.Uri, Attribute.BN_Group_TYPE, p_blnEntered ? "UserEntered" : "UserLeft")
                        .El(Element.SendTempgP, Attribute.BN_Group_URI, p_objWho.Uri));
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
            // Someone who has blacklisted the sender gets no message or invitation from it.
            if (t != null && t.Blacklist.Contains(u.Uri) && (r.Method == Method.MESSAGE || r.Method == Method.INVITE))
            {
                Reply(c, r, 486, null, new McpToHeader(to));
                return;
            }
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
                    McpRequest message = ServerRequest(Method.MESSAGE, g.Uri, member.Uri, _lngNextCallId++);
                    message.Headers.Add(new McpSourceHeader(c.User.Uri));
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
        /// Tells the owner of a shared file that a user took it: an INFO whose share content
        /// (named by its download url) is accepted.
        /// </summary>
        public void ShareAccepted(string p_strOwnerUri, string p_strFromUri, string p_strUrl)
        {
            McpRequest info = ServerRequest(Method.INFO, p_strFromUri, p_strOwnerUri, _lngNextCallId++);
            info.Body = new McpBody(info).Open(Element.IN_ARGS, Attribute.IN_ACTION, "share-content", Attribute.STATUS, "accept")
                .El(Element.IN_SHARE_CONTENT, Attribute.IN_URL, p_strUrl);
            info.Body.AddElementEnd(Element.IN_ARGS);
            info.Body.Flush();
            Send(_state.UserByUri(p_strOwnerUri), info);
        }

        /// <summary>
        /// A kept message as a MESSAGE from its sender.
        /// </summary>
        private void Deliver(User p_objTo, OfflineMessage m)
        {
            McpRequest message = ServerRequest(Method.MESSAGE, m.FromUri, p_objTo.Uri, _lngNextCallId++);
            message.Headers.Add(new McpContentTypeHeader(m.ContentType));
            message.Headers.Add(new McpDateHeader(m.Date.ToString("R")));
            message.Body.Assign(m.Text);
            Send(p_objTo, message);
        }

        /// <summary>
        /// A request the server sends a user: From, To, the CallID and CSeq 1 of its method.
        /// </summary>
        private McpRequest ServerRequest(Method p_enmMethod, string p_strFrom, string p_strTo, long p_lngCallId)
        {
            var r = new McpRequest(p_enmMethod, _state.Domain);
            r.Headers.Add(new McpFromHeader(p_strFrom));
            r.Headers.Add(new McpToHeader(p_strTo));
            r.Headers.Add(new McpCallIdHeader(p_lngCallId));
            r.Headers.Add(new McpCSeqHeader(1, p_enmMethod));
            return r;
        }

        /// <summary>
        /// An empty notification body, written in the pair (BN, event).
        /// </summary>
        private static McpBody Notice(Event p_enmEvent)
        {
            var n = new McpRequest(Method.BN);
            n.Headers.Add(new McpEventHeader(p_enmEvent));
            n.Headers.Add(new McpCSeqHeader(1, Method.BN));
            return new McpBody(n);
        }

        /// <summary>
        /// A notification (method BN, the body's Event) to a logged-in user.
        /// </summary>
        private void Notify(User u, McpBody p_objBody)
        {
            var n = (McpRequest)p_objBody.McpMessage;
            n.Headers.Add(new McpCallIdHeader(_lngNextCallId++));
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

        private static bool Unlike(Dictionary<Attribute, List<string>> a, Attribute p_enmCondition, User u, string p_strName)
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
        /// The member named p_strPrefix + p_strField (S_GetContactsInfo_ + NICKNAME), or Unknown
        /// where that pair has no such field.
        /// </summary>
        private static Attribute Field(string p_strPrefix, string p_strField)
        {
            return Enum.IsDefined(typeof(Attribute), p_strPrefix + p_strField) ? (Attribute)Enum.Parse(typeof(Attribute), p_strPrefix + p_strField) : Attribute.Unknown;
        }

        /// <summary>
        /// Attribute pairs for the profile fields present in p_objValues, named with p_strPrefix
        /// (the fields the pair has), after the pairs in p_objHead.
        /// </summary>
        private static object[] Fields(Dictionary<string, string> p_objValues, string p_strPrefix, params object[] p_objHead)
        {
            var list = new List<object>(p_objHead);
            for (int i = 0; i < ProfileFields.Length; i++)
                if (Field(p_strPrefix, ProfileFields[i][1]) != Attribute.Unknown && p_objValues.ContainsKey(ProfileFields[i][0]))
                {
                    list.Add(Field(p_strPrefix, ProfileFields[i][1]));
                    list.Add(p_objValues[ProfileFields[i][0]]);
                }
            return list.ToArray();
        }

        /// <summary>
        /// A client body read as the client reads one: McpBody decodes each id with the method
        /// and Event of the request that carries it. Attribute values in order of elements, text
        /// under Unknown.
        /// </summary>
        private static Dictionary<Attribute, List<string>> Read(McpBody p_objBody)
        {
            var a = new Dictionary<Attribute, List<string>>();
            Action<Attribute, string> add = (k, v) => { if (!a.ContainsKey(k)) a[k] = new List<string>(); a[k].Add(v); };
            p_objBody.RefreshReader();
            while (p_objBody.Read())
                if (p_objBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Text)
                    add(Attribute.Unknown, p_objBody.CurrentFragment.Value);
                else
                    foreach (System.Collections.DictionaryEntry kv in p_objBody.CurrentFragment.Attributes)
                        add((Attribute)kv.Key, (string)kv.Value);
            return a;
        }

        private static List<string> Vs(Dictionary<Attribute, List<string>> a, Attribute p_enmAttribute)
        {
            List<string> values;
            return a.TryGetValue(p_enmAttribute, out values) ? values : new List<string>();
        }

        private static string V(Dictionary<Attribute, List<string>> a, Attribute p_enmAttribute)
        {
            List<string> values = Vs(a, p_enmAttribute);
            return values.Count == 0 ? null : values[0];
        }
    }

    /// <summary>
    /// Writes reply and notification bodies in the pair of the message they belong to.
    /// </summary>
    static class McpBodyWriter
    {
        /// <summary>
        /// Opens an element with its attributes, given as name, value pairs (null values left out).
        /// Each name must be of the body's (method, event), as the client decodes it.
        /// </summary>
        public static McpBody Open(this McpBody b, Element e, params object[] p_objAttributes)
        {
            b.AddElement(Own(b, e));
            for (int i = 0; i + 1 < p_objAttributes.Length; i += 2)
                if (p_objAttributes[i + 1] != null)
                    b.AddAttribute(Own(b, (Attribute)p_objAttributes[i]), p_objAttributes[i + 1].ToString());
            return b;
        }

        /// <summary>
        /// p_objName when it is a member of the body's pair: CSeq method (a request's own method)
        /// and Event, as McpBody rebuilds ids on decode.
        /// </summary>
        private static T Own<T>(McpBody b, T p_objName)
        {
            McpMessage m = b.McpMessage;
            int method = (int)(m.IsResponse ? m.McpCSeqHeader.Method : ((McpRequest)m).Method);
            int pair = method << 8 | (m.McpEventHeader == null ? 0 : (int)m.McpEventHeader.Event);
            if (Convert.ToInt32(p_objName) >> 8 != pair)
                throw new ArgumentException(p_objName + " is not of the pair " + (Method)method + "," + (m.McpEventHeader == null ? Event.Unknown : m.McpEventHeader.Event));
            return p_objName;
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
