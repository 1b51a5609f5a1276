using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.App.GroupsBuilder;
using Zenmevio.Client.Net.Mcp;
using ZenmevioServer;
using Authorization = Zenmevio.Client.Mobile.Utility.Authorization;

namespace Zenmevio.Tests
{
    /// <summary>
    /// The client's builders and parsers against the stand-in server: each body crosses the wire
    /// and is read in the (method, event) of the message that carries it.
    /// </summary>
    public class ServerVocabularyTests : IDisposable
    {
        /// <summary>A logged-in user on a plain socket: sends requests, keeps what the server sends.</summary>
        class Client : IDisposable
        {
            private readonly TcpClient _tcp = new TcpClient();
            private readonly McpParser _parser = new McpParser();
            private readonly List<McpMessage> _got = new List<McpMessage>();
            private long _lngCallId = 100;
            public readonly User User;

            public Client(ServerState p_objState, User u)
            {
                User = u;
                u.Credential = "credential-" + u.Sid;
                u.CredentialExpiry = DateTime.UtcNow.AddHours(1);
                _parser.ParseMcpMessage += (s, m) => { lock (_got) _got.Add(m); if (!m.IsResponse && m.Method == Method.INVITE) Answer(m); };
                _tcp.Connect(p_objState.SipcEndPoint);
                new Thread(() =>
                {
                    try
                    {
                        byte[] buffer = new byte[8192];
                        for (int n; (n = _tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0; )
                            _parser.Parse(buffer, n);
                    }
                    catch (Exception) { } // closed
                }) { IsBackground = true }.Start();
            }

            void Write(McpMessage m)
            {
                byte[] frame = m.ToMcp();
                lock (_tcp)
                    _tcp.GetStream().Write(frame, 0, frame.Length);
            }

            /// <summary>A group INVITE from the server is accepted at once.</summary>
            void Answer(McpMessage m)
            {
                var ok = new McpResponse(200);
                ok.Headers.Add(new McpCallIdHeader(m.CallID));
                ok.Headers.Add(new McpCSeqHeader(m.CSeqNumber, Method.INVITE));
                Write(ok);
            }

            public McpResponse Send(McpRequest r)
            {
                Write(r);
                McpMessage reply = null;
                Assert.True(TestEnv.Until(() => { lock (_got) return (reply = _got.Find(m => m.IsResponse && m.CallID == r.CallID)) != null; }));
                lock (_got) _got.Remove(reply);
                return (McpResponse)reply;
            }

            public McpResponse Register()
            {
                var register = new McpRequest(Method.REGISTER, User.Uri);
                register.Headers.Add(new McpFromHeader(User.Sid));
                register.Headers.Add(new McpCallIdHeader(_lngCallId++));
                register.Headers.Add(new McpCSeqHeader(1, Method.REGISTER));
                register.Headers.Add(new McpAuthorizationHeader(User.Credential));
                register.Body = McpRequestBuilder.objRequestBuilder.REG2(StatusType.Busy, "ext-" + User.Sid);
                return Send(register);
            }

            /// <summary>A SERVICE request as SipcApp.ServiceSender sends it; its reply must be 200.</summary>
            public McpBody Service(Event p_enmEvent, McpBody p_objBody, string p_strTo = null)
            {
                var r = new McpRequest(Method.SERVICE);
                r.Headers.Add(new McpFromHeader(User.Sid));
                if (p_strTo != null)
                    r.Headers.Add(new McpToHeader(p_strTo));
                r.Headers.Add(new McpEventHeader(p_enmEvent));
                r.Headers.Add(new McpCallIdHeader(_lngCallId++));
                r.Headers.Add(new McpCSeqHeader(1, Method.SERVICE));
                r.Body = p_objBody;
                McpResponse reply = Send(r);
                Assert.Equal(p_enmEvent + " 200", reply.Event + " " + reply.StatusCode);
                return reply.Body;
            }

            public McpBody Subscribe()
            {
                var r = new McpRequest(Method.SUBSCRIBE);
                r.Headers.Add(new McpFromHeader(User.Sid));
                r.Headers.Add(new McpEventHeader(Event.presence));
                r.Headers.Add(new McpCallIdHeader(_lngCallId++));
                r.Headers.Add(new McpCSeqHeader(1, Method.SUBSCRIBE));
                Send(r);
                return Notice(Event.presence);
            }

            /// <summary>The next notification (method BN) of the event.</summary>
            public McpBody Notice(Event p_enmEvent)
            {
                McpMessage n = null;
                Assert.True(TestEnv.Until(() => { lock (_got) return (n = _got.Find(m => !m.IsResponse && m.Method == Method.BN && m.Event == p_enmEvent)) != null; }));
                lock (_got) _got.Remove(n);
                return n.Body;
            }

            public void Dispose()
            {
                _tcp.Close();
            }
        }

        private readonly ServerState _state;
        private readonly SipcService _server;
        private readonly User _alice, _bob, _carol, _dave;
        private readonly List<Client> _clients = new List<Client>();
        private static readonly McpRequestBuilder Req = McpRequestBuilder.objRequestBuilder;
        private static readonly McpResponseBuilder Rsp = McpResponseBuilder.objResponseBuilder;

        public ServerVocabularyTests()
        {
            TestEnv.EnsureAppConfig();
            _state = ServerState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.xml"), new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.Loopback, 0));
            _alice = _state.UserByNumber("13900000001");
            _bob = _state.UserByNumber("13900000002");
            _carol = _state.UserByNumber("13900000003");
            _dave = _state.AddUser("13900000004", "");
            _dave.Profile["nickname"] = "Dave";
            _server = new SipcService(_state);
            _server.Start();
        }

        public void Dispose()
        {
            foreach (Client c in _clients)
                c.Dispose();
            _server.Stop();
        }

        Client LogIn(User u)
        {
            var c = new Client(_state, u);
            _clients.Add(c);
            Assert.Equal(200, c.Register().StatusCode);
            return c;
        }

        static UserInfo Contact(string p_strUri, string p_strLocalName = null)
        {
            var info = new UserInfo();
            info.contact._Uri = p_strUri;
            info.contact._locationName = p_strLocalName;
            return info;
        }

        [Fact]
        public void RepliesAndNotices_FromTheServersState_ParseBackInTheClientsOwnParsers()
        {
            string[] plain = { "nickname", "name", "impresa", "nation", "job-title", "lunar-animal", "horoscope", "blood-type", "occupation", "hobby", "profile",
                "home-phone", "work-phone", "other-phone", "personal-email", "work-email", "other-email", "company", "company-website", "portrait-crc" };
            foreach (string f in plain)
                _alice.Profile[f] = f + "-of-alice";
            _alice.Profile["gender"] = "2";
            _alice.Profile["birth-date"] = "1980-05-01";
            _alice.Services.AddRange(new[] { "friendmatching", "7" });
            _alice.Phrases.AddRange(new[] { "hello", "bye" });
            _bob.Profile["impresa"] = "bob's mood";
            _alice.Permissions["email"] = "2";
            _alice.Buddies.Add(new Buddy { Uri = "tel:13800000009", LocalName = "Phone", GroupIds = "" });
            _alice.Buddies.Add(new Buddy { Uri = "sip:chat@zenmevio.test", LocalName = "Chat", GroupIds = "" });

            Client bob = LogIn(_bob), dave = LogIn(_dave), alice = new Client(_state, _alice);
            _clients.Add(alice);
            McpResponse registered = alice.Register();
            string ip = null, result = null, personal = null, contacts = null, permission = null;
            Rsp.REG(registered.Body, ref ip, ref result, ref personal, ref contacts, ref permission);
            Assert.Equal(new[] { "127.0.0.1", "200", "1", "1", "1" }, new[] { ip, result, personal, contacts, permission });

            // Own profile, services, phrases; the answers to setting them.
            UserInfoConfig config = Rsp.GetPersonalInfo(alice.Service(Event.GetPersonalInfo, Req.GetPersonalInfo("0", "0", "0", "0")));
            UserInfo me = config.userInfo;
            Assert.Equal(new[] { "nickname-of-alice", "name-of-alice", "impresa-of-alice", "nation-of-alice", "job-title-of-alice", "lunar-animal-of-alice", "horoscope-of-alice",
                    "blood-type-of-alice", "occupation-of-alice", "hobby-of-alice", "profile-of-alice", "home-phone-of-alice", "work-phone-of-alice", "other-phone-of-alice",
                    "personal-email-of-alice", "work-email-of-alice", "other-email-of-alice", "company-of-alice", "company-website-of-alice", "portrait-crc-of-alice", "1980-05-01", "1" },
                new[] { me.contact._nickName, me.Name, me.contact._presence, me.Nation, me.job_title, me.lunar_animal, me.horoscope, me.BloodType, me.occupation, me.hobby, me.Memo,
                    me.home_phone, me.work_phone, me.other_phone, me.personal_email, me.work_email, me.other_email, me.Company, me.Company_website, me.PhotoCRC, me.BirthDate, me.version });
            Assert.Equal(GenderType.Girl, me.contact._genderType);
            Assert.Equal(new[] { ServersType.FriendMatching, ServersType.AddressBook }, config.serviceInfo.Select(s => s.id).ToArray());
            Assert.Equal(new[] { "hello", "bye" }, (string[])config.phrases.ToArray(typeof(string)));
            UserInfo set = Rsp.SetPersonalInfo(alice.Service(Event.SetPersonalInfo, Req.SetPersonalInfo(new UserInfo { Name = "Alice A" })));
            Assert.Equal(new[] { "Alice A", "nickname-of-alice", "work-email-of-alice", "2" }, new[] { set.Name, set.contact._nickName, set.work_email, set.version });
            Assert.Equal(new[] { "fine", "thanks" }, (string[])Rsp.SetPersonalConfig(alice.Service(Event.SetPersonalConfig, Req.SetPersonalConfig(new[] { "fine", "thanks" }))).ToArray(typeof(string)));
            Presence presence = Rsp.SetPresence(alice.Service(Event.SetPresence, Req.SetPresence(StatusType.Away, "meeting")));
            Assert.Equal(new object[] { StatusType.Away, "meeting", SMSStatusType.sms }, new object[] { presence.presence_type, presence.extended_presence_type, presence.extended_sms_status_value });
            Assert.Equal("36500.0:0:0", Rsp.SVC_RSP_SetPresence(alice.Service(Event.SetPresence, Req.SetPresence(false))).ExtendedSMS);

            // Services: the notices of subscribing and unsubscribing.
            alice.Service(Event.SubscribeService, Req.SubscribeService("zenmevio"));
            SubscribeStatus subscribed = Rsp.OnNTF_SubscribeResult(alice.Notice(Event.SubscribeService));
            alice.Service(Event.UnsubscribeService, Req.SubscribeService("7"));
            SubscribeStatus unsubscribed = Rsp.OnNTF_UnsubscribeResult(alice.Notice(Event.UnsubscribeService));
            Assert.Equal(new object[] { "zenmevio", 200, "7", 200 }, new object[] { subscribed.Service_id, subscribed.Service_status, unsubscribed.Service_id, unsubscribed.Service_status });

            // Contact list, contact details, buddies' presence.
            RspContacts list = Rsp.GetContactList(alice.Service(Event.GetContactList, Req.GetContactList("0", true, true, true)));
            Assert.Equal(_alice.ContactVersion.ToString(), list.DeltaNumber);
            Assert.Equal(new[] { "Friends", "Colleagues" }, new[] { list.GetGroup("1").name, list.GetGroup("2").name });
            UserInfo listed = list.GetUserInfo(_bob.Uri);
            Assert.Equal(new object[] { "Bob", "1", RelationStatus.Accept }, new object[] { listed.contact._locationName, listed.contact._parentContactListId, listed.contact._relation_status });
            Assert.Equal(_alice.Buddies.Count, list.UserInfoCount);
            Hashtable details = Rsp.GetContactsInfo(alice.Service(Event.GetContactsInfo, Req.GetContactsInfo(null, null, new[] { Contact(_bob.Uri), Contact(_carol.Uri) })));
            UserInfo bobInfo = (UserInfo)details[_bob.Uri];
            Assert.Equal(new[] { "Bob", "13900000002", "bob's mood", "Carol" }, new[] { bobInfo.contact._nickName, bobInfo.contact.MobileNo, bobInfo.contact._presence, ((UserInfo)details[_carol.Uri]).contact._nickName });
            McpBody seen = alice.Subscribe();
            OnlinePresence[] onlines = Rsp.OnNTF_Presence(seen);
            Presence[] presences = Rsp.NTF_Presence(seen);
            Assert.Equal(new[] { _bob.Uri, _carol.Uri, _bob.Uri, _carol.Uri }, onlines.Select(p => p.Uri).Concat(presences.Select(p => p.uri)).ToArray());
            OnlinePresence online = onlines[0];
            Presence bobPresence = presences[0];
            Assert.Equal(new[] { _bob.Uri, "600", "ext-" + _bob.Sid, "Bob", "bob's mood", "0.0:0:0", "13900000002" },
                new[] { online.Uri, online.BasicPresence, online.ExtendedPresence, online.NickName, online.Impresa, online.ExtendedSMS, online.MobileNumber });
            Assert.Equal(new object[] { _bob.Uri, StatusType.Busy, "Bob", "13900000002" }, new object[] { bobPresence.uri, bobPresence.presence_type, bobPresence.personal_nickname, bobPresence.mobile_no });

            // Adding a buddy: the answer, the request the other side sees, its acceptance.
            UserInfo added = Rsp.AddBuddy(alice.Service(Event.AddBuddy, Req.AddBuddy(_dave.Uri, new[] { "2" }, "Dave D", "it's me", true, false, false)));
            Assert.Equal(new object[] { _dave.Uri, "Dave D", "2", RelationStatus.Unknown }, new object[] { added.contact._Uri, added.contact._locationName, added.contact._parentContactListId, added.contact._relation_status });
            AddBuddyApplicationClass application = Assert.Single(Rsp.NTF_Contact(dave.Notice(Event.contact)).AddBuddyApplication);
            Assert.Equal(new[] { _alice.Uri, "it's me" }, new[] { application.uri, application.desc });
            UserInfo answer = Contact(_alice.Uri, "Alice");
            answer.contact._relation_status = RelationStatus.WE_AGREED;
            answer.contact._parentContactListId = "1";
            UserInfo handled = Rsp.HandleContactRequest(dave.Service(Event.HandleContactRequest, Req.HandleContactRequest(answer)));
            Assert.Equal(new object[] { _alice.Uri, "Alice", "1" }, new object[] { handled.contact._Uri, handled.contact._locationName, handled.contact._parentContactListId });
            UserInfo accepted = Assert.Single(Rsp.NTF_Contact(alice.Notice(Event.contact)).ModifiedContact);
            Assert.Equal(new object[] { _dave.Uri, "Dave D", RelationStatus.Accept }, new object[] { accepted.contact._Uri, accepted.contact._locationName, accepted.contact._relation_status });
            Assert.Equal(_dave.Uri, Assert.Single(Rsp.OnNTF_Presence(alice.Notice(Event.presence))).Uri);

            // Buddy details and lists.
            UserInfo bobEdit = Contact(_bob.Uri, "Bobby");
            bobEdit.job_title = "pilot";
            bobEdit.Memo = "met at school";
            UserInfo buddy = Rsp.SetBuddyInfo(alice.Service(Event.SetBuddyInfo, Req.SetBuddyInfo(bobEdit)));
            Assert.Equal(new[] { _bob.Uri, "Bobby", "pilot", "met at school" }, new[] { buddy.contact._Uri, buddy.contact._locationName, buddy.job_title, buddy.Memo });
            UserInfo phone = Rsp.SetMobileBuddyInfo(alice.Service(Event.SetMobileBuddyInfo, Req.SetMobileBuddyInfo(Contact("tel:13800000009", "Phone 2"))));
            Assert.Equal(new[] { "tel:13800000009", "Phone 2" }, new[] { phone.contact._Uri, phone.contact._locationName });
            UserInfo moved = Rsp.SetBuddyLists(alice.Service(Event.SetBuddyLists, Req.SetBuddyLists(_bob.Uri, new[] { "1", "2" }, FriendsType.Buddies)));
            Assert.Equal(new[] { _bob.Uri, "1 2" }, new[] { moved.contact._Uri, moved.contact._parentContactListId });
            string version = null;
            Group created = Rsp.CreateBuddyList(alice.Service(Event.CreateBuddyList, Req.CreateBuddyList("Family")), ref version);
            Assert.Equal(new[] { "3", "Family", _alice.ContactVersion.ToString() }, new[] { created.id, created.name, version });
            Group renamed = Rsp.SetBuddyListInfo(alice.Service(Event.SetBuddyListInfo, Req.SetBuddyListInfo("3", "Kin")), ref version);
            Assert.Equal(new[] { "3", "Kin" }, new[] { renamed.id, renamed.name });
            Assert.Equal("3", Rsp.DeleteBuddyList(alice.Service(Event.DeleteBuddyList, Req.DeleteBuddyList("3")), ref version));
            Assert.Equal(new[] { "tel:13800000009" }, Rsp.DeleteMobileBuddy(alice.Service(Event.DeleteMobileBuddy, Req.DeleteMobileBuddy("tel:13800000009")), ref version));
            Assert.Equal(new[] { "sip:chat@zenmevio.test" }, Rsp.DeleteChatFriend(alice.Service(Event.DeleteChatFriend, Req.DeleteChatFriend("sip:chat@zenmevio.test")), ref version));
            Assert.Equal(new[] { _dave.Uri }, Rsp.DeleteBuddy(alice.Service(Event.DeleteBuddy, Req.DeleteBuddy(_dave.Uri)), ref version));
            Assert.Equal(_alice.ContactVersion.ToString(), version);
            UserInfo dropped = Assert.Single(Rsp.NTF_Contact(dave.Notice(Event.contact)).ModifiedContact);
            Assert.Equal(new object[] { _alice.Uri, RelationStatus.Unknown }, new object[] { dropped.contact._Uri, dropped.contact._relation_status });
            McpBody invited = alice.Service(Event.InviteMobileUser, Req.InviteMobileUser("tel:13800000008", "join"));
            Assert.False(string.IsNullOrEmpty(Rsp.InviteMobileUser(invited)));
            Hashtable blocked = Rsp.AddToBlacklist(alice.Service(Event.AddToBlacklist, Req.AddToBlacklist(new[] { Contact(_carol.Uri, "Carol") })), ref version);
            Assert.Equal("Carol", ((UserInfo)blocked[_carol.Uri]).contact._locationName);
            Assert.Equal(_carol.Uri, Rsp.RemoveFromBlacklist(alice.Service(Event.RemoveFromBlacklist, Req.RemoveFromBlacklist(_carol.Uri))));

            // Permissions, friend matching.
            Authorization global = Rsp.GetGlobalPermission(alice.Service(Event.GetGlobalPermission, Req.GetGlobalPermission("0")));
            Assert.Equal(new object[] { _alice.PermissionVersion.ToString(), SipcCodeDefine.Get_BuddyRelationStatus("2") }, new object[] { global.version, global.Email });
            Authorization changed = Rsp.SetGlobalPermission(alice.Service(Event.SetGlobalPermission, Req.SetGlobalPremission(new Authorization { PhoneNumber = BuddyRelationStatus.YES })));
            Assert.Equal(new object[] { _alice.PermissionVersion.ToString(), SipcCodeDefine.Get_BuddyRelationStatus("1") }, new object[] { changed.version, changed.PhoneNumber });
            Authorization perContact = Assert.Single(Rsp.GetContactPermission(alice.Service(Event.GetContactPermission, Req.GetContactPermission(new[] { _bob.Uri }))));
            Assert.Equal(new object[] { _bob.Uri, SipcCodeDefine.Get_BuddyRelationStatus("1") }, new object[] { perContact.uri, perContact.PhoneNumber });
            Authorization setContact = Assert.Single(Rsp.SetContactPermission(alice.Service(Event.SetContactPermission, Req.SetContactPermission(new[] { new Authorization { uri = _bob.Uri, Email = BuddyRelationStatus.NO } }))));
            Assert.Equal(new object[] { _bob.Uri, SipcCodeDefine.Get_BuddyRelationStatus("0") }, new object[] { setContact.uri, setContact.Email });
            Hashtable friends = Rsp.MatchFriends(alice.Service(Event.MatchFriends, Req.MatchFriends(10, "da", null, null, GenderType.UNKOWN, null, null, null, ExBool.Unknow, ExBool.Unknow)));
            Assert.Equal(new[] { _dave.Uri, "Dave" }, new[] { (string)Assert.Single(friends.Keys), ((UserInfo)friends[_dave.Uri]).contact._nickName });

            // A temporary group and the notice of a member entering it.
            string[] members;
            string temp = Rsp.CreateTemporaryGroup(alice.Service(Event.CreateTemporaryGroup, Req.CreateTemporaryGroup(new[] { _bob.Uri })), out members);
            Assert.StartsWith("sip:TG", temp);
            Assert.Equal(new[] { _alice.Uri, _bob.Uri }, members);
            NTFGroupChat entered = Assert.Single(Rsp.NTF_Group(alice.Notice(Event.Group)));
            Assert.Equal(new object[] { temp, _bob.Uri, true }, new object[] { entered.group, entered.uri, entered.InOrOut });

            // PG groups: search, apply and its notices, list, quit and its notice, cancel.
            string pg = "sip:PG1001@zenmevio.test";
            PGGroup found = (PGGroup)Assert.Single(SearchGroupBuilder.ParseResponse(dave.Service(Event.PGSearchGroup, new SearchGroupBuilder("1001").ToGetRequestMcpBody())));
            Assert.Equal(new[] { pg, "Hiking club", "11", "Weekend walks" }, new[] { found.Uri, found.Name, found.Category, found.Introduction });
            HybridDictionary applied = ApplyGroupBuilder.ParseResponse(dave.Service(Event.PGApplyGroup, new ApplyGroupBuilder(pg, "Dave", "hello").ToGetRequestMcpBody()));
            Assert.Equal(PGGroupValidateType.AutoValidate, ((PGGroup)applied[pg]).ValidateType);
            McpBody joined = alice.Notice(Event.PGGroup);
            Assert.Equal(PGGroupAction.PGGroupJoinInGroup, PGGroupBuilder.ParseRequest(joined));
            Assert.Equal(_dave.Uri, ((PGGroup)PGJoinGroupBuilder.ParseNTFRequest(joined)[pg]).MemberUri);
            Assert.Equal(PGGroupSubscriptionStatus.Subscription, ((PGGroup)GetGroupsListBuilder.ParseNTFRequest(dave.Notice(Event.PGGroupList))[pg]).SubscriptionStatus);
            Assert.Equal(new[] { pg }, new ArrayList(GetGroupsListBuilder.ParseResponse(dave.Service(Event.PGGetGroupList, new GetGroupsListBuilder(0).ToGetRequestMcpBody())).Keys).ToArray());
            Assert.Equal(new[] { pg }, new ArrayList(QuitGroupBuilder.ParseResponse(dave.Service(Event.PGQuitGroup, new QuitGroupBuilder(pg).ToGetRequestMcpBody())).Keys).ToArray());
            McpBody exited = alice.Notice(Event.PGGroup);
            Assert.Equal(PGGroupAction.PGGroupExit, PGGroupBuilder.ParseRequest(exited));
            Assert.Equal(_dave.Uri, ((PGGroup)QuitGroupBuilder.ParseNTFRequest(exited)[pg]).MemberUri);
            _state.PgGroups[0].Members[_dave.Uri] = "4"; // an application waiting for approval
            HybridDictionary cancelled = CancelApplicationBuilder.ParseResponse(dave.Service(Event.PGCancelApplication, new CancelApplicationBuilder(pg).ToGetRequestMcpBody()));
            Assert.Equal(new[] { pg }, new ArrayList(cancelled.Keys).ToArray());
        }

        [Fact]
        public void Requests_FromTheClientsBuilders_AreReadBackByTheServer()
        {
            _alice.Buddies.Add(new Buddy { Uri = "tel:13800000009", LocalName = "Phone", GroupIds = "" });
            _alice.Buddies.Add(new Buddy { Uri = "sip:chat@zenmevio.test", LocalName = "Chat", GroupIds = "" });
            Client alice = LogIn(_alice), dave = LogIn(_dave);
            Assert.Equal(new[] { "600", "ext-" + _alice.Sid }, new[] { _alice.Presence, _alice.ExtendPresence });

            // Own profile, phrases, password, presence, services.
            var me = new UserInfo { Name = "Alice A", BirthDate = "1981-02-03", Nation = "CN", Province = "bj", City = "10", Memo = "about me", lunar_animal = "ox", job_title = "chef",
                horoscope = "leo", BloodType = "AB", occupation = "cook", hobby = "chess", home_phone = "1", work_phone = "2", other_phone = "3", personal_email = "p@x",
                work_email = "w@x", other_email = "o@x", primary_email = "1", Company = "Acme", Company_website = "acme.test" };
            me.contact._nickName = "Ali";
            me.contact._presence = "happy";
            me.contact._genderType = GenderType.Girl;
            alice.Service(Event.SetPersonalInfo, Req.SetPersonalInfo(me));
            string[] fields = { "name", "birth-date", "nation", "province", "city", "profile", "lunar-animal", "job-title", "horoscope", "blood-type", "occupation", "hobby",
                "home-phone", "work-phone", "other-phone", "personal-email", "work-email", "other-email", "primary-email", "company", "company-website", "nickname", "impresa", "gender" };
            Assert.Equal(new[] { "Alice A", "1981-02-03", "CN", "bj", "10", "about me", "ox", "chef", "leo", SipcCodeDefine.Set_BloodType("AB"), "cook", "chess",
                "1", "2", "3", "p@x", "w@x", "o@x", "1", "Acme", "acme.test", "Ali", "happy", SipcCodeDefine.Set_Gender(GenderType.Girl) }, fields.Select(f => _alice.Profile[f]).ToArray());
            alice.Service(Event.SetPersonalConfig, Req.SetPersonalConfig(new[] { "fine", "thanks" }));
            Assert.Equal(new[] { "fine", "thanks" }, _alice.Phrases);
            alice.Service(Event.SetPassword, Req.SetPassword("alice1", "secret", null));
            Assert.Equal("secret", _alice.Password);
            alice.Service(Event.SetPresence, Req.SetPresence(StatusType.Away, "meeting"));
            alice.Service(Event.SetPresence, Req.SetPresence(false));
            Assert.Equal(new[] { "100", "meeting", "36500.0:0:0" }, new[] { _alice.Presence, _alice.ExtendPresence, _alice.SmsStatus });
            alice.Service(Event.SubscribeService, Req.SubscribeService("friendmatching"));
            Assert.Contains("friendmatching", _alice.Services);
            alice.Service(Event.UnsubscribeService, Req.SubscribeService("friendmatching"));
            Assert.DoesNotContain("friendmatching", _alice.Services);

            // Contacts: details asked for, a buddy added and accepted, buddy details and lists.
            Assert.Equal(new[] { _bob.Uri }, new ArrayList(Rsp.GetContactsInfo(alice.Service(Event.GetContactsInfo, Req.GetContactsInfo(null, null, new[] { Contact(_bob.Uri) }))).Keys).ToArray());
            alice.Service(Event.AddBuddy, Req.AddBuddy(_dave.Uri, new[] { "1", "2" }, "Dave D", "it's me", false, true, true));
            Buddy added = _alice.Buddies.Find(b => b.Uri == _dave.Uri);
            Assert.Equal(new[] { "Dave D", "1;2", "0", "it's me" }, new[] { added.LocalName, added.GroupIds, added.OnlineNotify, _dave.Applications[_alice.Uri] });
            UserInfo answer = Contact(_alice.Uri, "Al");
            answer.contact._relation_status = RelationStatus.WE_AGREED;
            answer.contact._parentContactListId = "1";
            dave.Service(Event.HandleContactRequest, Req.HandleContactRequest(answer));
            Buddy accepted = _dave.Buddies.Find(b => b.Uri == _alice.Uri);
            Assert.Equal(new[] { "Al", "1", "1", "1" }, new[] { accepted.LocalName, accepted.GroupIds, accepted.Relation, added.Relation });
            var bob = new UserInfo { BirthDate = "1979-01-02", Nation = "FR", job_title = "pilot", BloodType = "A", home_phone = "11", other_phone = "12", work_phone = "13",
                personal_email = "bp@x", work_email = "bw@x", other_email = "bo@x", primary_email = "2", Company = "Air", Company_website = "air.test", Memo = "met at school" };
            bob.contact._Uri = _bob.Uri;
            bob.contact._locationName = "Bobby";
            alice.Service(Event.SetBuddyInfo, Req.SetBuddyInfo(bob));
            Buddy edited = _alice.Buddies.Find(b => b.Uri == _bob.Uri);
            string[] buddyFields = { "birth-date", "nation", "job-title", "blood-type", "home-phone", "other-phone", "work-phone", "personal-email", "work-email", "other-email", "primary-email", "company", "company-website", "profile" };
            Assert.Equal(new[] { "Bobby", "1979-01-02", "FR", "pilot", SipcCodeDefine.Set_BloodType("A"), "11", "12", "13", "bp@x", "bw@x", "bo@x", "2", "Air", "air.test", "met at school" },
                new[] { edited.LocalName }.Concat(buddyFields.Select(f => edited.Info[f])).ToArray());
            UserInfo phone = Contact("tel:13800000009", "Phone 2");
            phone.Memo = "landline";
            alice.Service(Event.SetMobileBuddyInfo, Req.SetMobileBuddyInfo(phone));
            Buddy phoned = _alice.Buddies.Find(b => b.Uri == "tel:13800000009");
            Assert.Equal(new[] { "Phone 2", "landline" }, new[] { phoned.LocalName, phoned.Info["profile"] });
            alice.Service(Event.SetBuddyLists, Req.SetBuddyLists(_bob.Uri, new[] { "1", "2" }, FriendsType.Buddies));
            Assert.Equal("1;2", edited.GroupIds);
            alice.Service(Event.CreateBuddyList, Req.CreateBuddyList("Family"));
            Assert.Equal("Family", _alice.Groups.Find(g => g.Id == "3").Name);
            alice.Service(Event.SetBuddyListInfo, Req.SetBuddyListInfo("3", "Kin"));
            Assert.Equal("Kin", _alice.Groups.Find(g => g.Id == "3").Name);
            alice.Service(Event.DeleteBuddyList, Req.DeleteBuddyList("3"));
            Assert.DoesNotContain(_alice.Groups, g => g.Id == "3");
            alice.Service(Event.DeleteBuddy, Req.DeleteBuddy(_dave.Uri));
            alice.Service(Event.DeleteMobileBuddy, Req.DeleteMobileBuddy("tel:13800000009"));
            alice.Service(Event.DeleteChatFriend, Req.DeleteChatFriend("sip:chat@zenmevio.test"));
            Assert.Equal(new[] { _bob.Uri, _carol.Uri }, _alice.Buddies.Select(b => b.Uri).ToArray());
            alice.Service(Event.InviteMobileUser, Req.InviteMobileUser("tel:13800000008", "join"));
            alice.Service(Event.AddToBlacklist, Req.AddToBlacklist(new[] { Contact(_carol.Uri, "Carol") }));
            Assert.Contains(_carol.Uri, _alice.Blacklist);
            alice.Service(Event.RemoveFromBlacklist, Req.RemoveFromBlacklist(_carol.Uri));
            Assert.DoesNotContain(_carol.Uri, _alice.Blacklist);

            // Permissions, friend matching.
            alice.Service(Event.SetGlobalPermission, Req.SetGlobalPremission(new Authorization { PhoneNumber = BuddyRelationStatus.YES }));
            Assert.Equal(new[] { "1", "0" }, new[] { _alice.Permissions["phone"], _alice.Permissions["email"] });
            alice.Service(Event.SetContactPermission, Req.SetContactPermission(new[] { new Authorization { uri = _bob.Uri, Email = BuddyRelationStatus.NO } }));
            Assert.Contains("email=0;", _alice.ContactPermissions[_bob.Uri]);
            Assert.Equal(_bob.Uri, Assert.Single(Rsp.GetContactPermission(alice.Service(Event.GetContactPermission, Req.GetContactPermission(new[] { _bob.Uri })))).uri);
            _dave.Profile["gender"] = "1";
            _dave.Profile["city"] = "10";
            Hashtable match(GenderType g, string city) => Rsp.MatchFriends(alice.Service(Event.MatchFriends, Req.MatchFriends(10, "Da", null, null, g, null, null, city, ExBool.TRUE, ExBool.Unknow)));
            Assert.Equal(new[] { _dave.Uri }, new ArrayList(match(GenderType.Boy, "10").Keys).ToArray());
            Assert.Empty(match(GenderType.Girl, "10"));
            Assert.Empty(match(GenderType.Boy, "11"));

            // A temporary group and a participant added to it.
            string[] members;
            string temp = Rsp.CreateTemporaryGroup(alice.Service(Event.CreateTemporaryGroup, Req.CreateTemporaryGroup(new[] { _bob.Uri, _dave.Uri })), out members);
            PgGroup group = _state.TempGroups.Find(g => g.Uri == temp);
            Assert.Equal(new[] { _alice.Uri, _dave.Uri }, group.Members.Keys.ToArray()); // bob is not logged in
            LogIn(_bob);
            alice.Service(Event.AddParticipant, Req.AddParticipant(temp, _bob.Uri), temp);
            Assert.Contains(_bob.Uri, group.Members.Keys);

            // PG groups: search by id and by category and keyword, group info, apply, quit, cancel.
            string pg = "sip:PG1001@zenmevio.test";
            Func<GroupBuilderBase, ArrayList> search = b => SearchGroupBuilder.ParseResponse(dave.Service(Event.PGSearchGroup, b.ToGetRequestMcpBody()));
            Assert.Equal(pg, ((PGGroup)Assert.Single(search(new SearchGroupBuilder("1001")))).Uri);
            Assert.Equal(pg, ((PGGroup)Assert.Single(search(new SearchGroupBuilder("11", null, 1, "walks")))).Uri);
            Assert.Empty(search(new SearchGroupBuilder("12", null, 1, "walks")));
            Assert.Empty(search(new SearchGroupBuilder("11", null, 1, "swims")));
            var known = new HybridDictionary { { pg, new PGGroup(pg) } };
            McpBody info = dave.Service(Event.PGGetGroupInfo, new GetGroupsListBuilder(known).ToGetRequestMcpBody());
            info.RefreshReader();
            var infoUris = new List<string>();
            while (info.Read())
                if (info.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element && info.CurrentFragment.Element == Element.S_PGGetGroupInfo_GROUP)
                    infoUris.Add((string)info.CurrentFragment.Attributes[Zenmevio.Client.Net.Mcp.Attribute.S_PGGetGroupInfo_URI]);
            Assert.Equal(new[] { pg }, infoUris);
            dave.Service(Event.PGApplyGroup, new ApplyGroupBuilder(pg, "Dave", "hello").ToGetRequestMcpBody());
            Assert.Equal("3", _state.PgGroups[0].Members[_dave.Uri]);
            dave.Service(Event.PGQuitGroup, new QuitGroupBuilder(pg).ToGetRequestMcpBody());
            Assert.False(_state.PgGroups[0].Members.ContainsKey(_dave.Uri));
            _state.PgGroups[0].Members[_dave.Uri] = "4";
            dave.Service(Event.PGCancelApplication, new CancelApplicationBuilder(pg).ToGetRequestMcpBody());
            Assert.False(_state.PgGroups[0].Members.ContainsKey(_dave.Uri));
        }
    }
}
