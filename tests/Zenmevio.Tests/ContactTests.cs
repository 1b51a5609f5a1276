/*
 * Runs the IM core's contact-side managers against a StandInServer, with one xUnit test per area.
 * Each result is checked in the event the client raises and also in the server's User records or
 * in the client's own caches. Most manager calls return a call ID, and the test waits for the
 * event carrying that ID; the handlers collect events into lists that TestEnv.Await searches. Two
 * tests start a second user as a TestDriver process, then match the lines it prints and send it
 * commands. The client comes from the static ManagerInstance.IMCoreNetClient, so Dispose logs out
 * and detaches what the constructor attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Mcp;
using ZenmevioServer;

namespace Zenmevio.Tests
{
    /// <summary>
    /// The contact-side jobs of the IM core against the stand-in server: profile, password,
    /// presence and services (AccountsManager), contacts, groups and blacklist (ContactManager),
    /// permissions (PermissionManager) and portraits (HttpManager), each seen through its event.
    /// </summary>
    public class ContactTests : IDisposable
    {
        /// <summary>
        /// Created per test instance; xUnit builds a new ContactTests for every test and disposes
        /// it afterwards, so each test starts with fresh server state.
        /// </summary>
        private readonly StandInServer _server = new StandInServer();
        private readonly NetClient _client = ManagerInstance.IMCoreNetClient;
        private readonly RegistrationManager _registration;
        /// <summary>
        /// One list per event kind, filled by the handlers below and searched by the Await helpers;
        /// each is locked on itself when written.
        /// </summary>
        private readonly List<IMAccountsEventArgs> _accounts = new List<IMAccountsEventArgs>();
        private readonly List<IMContactEventArgs> _contacts = new List<IMContactEventArgs>();
        private readonly List<IMContactNotifyArgs> _notices = new List<IMContactNotifyArgs>();
        private readonly List<IMPermissionEventArgs> _permissions = new List<IMPermissionEventArgs>();
        private readonly List<ShareContentEventArgs> _portraits = new List<ShareContentEventArgs>();

        public ContactTests()
        {
            _registration = _client.GetRegistrationManager();
            // The number the login uses; tests look up the same number on the server to get the
            // matching User.
            ToolsUtility._AppConfig.MobileNo = "13900000001";
            _client.GetAccountsManager().AccountsChanged += OnAccounts;
            _client.GetContactManager().ContactChanged += OnContact;
            _client.GetContactManager().ContactNotified += OnNotice;
            _client.GetPermissionManager().PermissionChanged += OnPermission;
            _client.GetHttpManager().PortraitChanged += OnPortrait;
        }

        public void Dispose()
        {
            // Logout comes first, while the handlers are still attached; the server is disposed
            // last, after the client has stopped using it.
            _registration.Logout();
            _client.GetAccountsManager().AccountsChanged -= OnAccounts;
            _client.GetContactManager().ContactChanged -= OnContact;
            _client.GetContactManager().ContactNotified -= OnNotice;
            _client.GetPermissionManager().PermissionChanged -= OnPermission;
            _client.GetHttpManager().PortraitChanged -= OnPortrait;
            _server.Dispose();
        }

        /// <summary>
        /// Events may arrive on threads other than the test's, so each add takes the list's lock.
        /// </summary>
        private void OnAccounts(object s, IMAccountsEventArgs e) { lock (_accounts) _accounts.Add(e); }
        private void OnContact(object s, IMContactEventArgs e) { lock (_contacts) _contacts.Add(e); }
        private void OnNotice(object s, IMContactNotifyArgs e) { lock (_notices) _notices.Add(e); }
        private void OnPermission(object s, IMPermissionEventArgs e) { lock (_permissions) _permissions.Add(e); }
        private void OnPortrait(object s, ShareContentEventArgs e) { lock (_portraits) _portraits.Add(e); }

        /// <summary>
        /// Each manager call returns a call ID, and its reply event carries the same ID; waiting on
        /// that ID pairs a reply with its request even when other events arrive in between.
        /// </summary>
        private IMAccountsEventArgs Account(long p_lngCallId) { return TestEnv.Await(_accounts, e => e.CallID == p_lngCallId); }
        private IMContactEventArgs Contact(long p_lngCallId) { return TestEnv.Await(_contacts, e => e.CallID == p_lngCallId); }
        private IMPermissionEventArgs Permission(long p_lngCallId) { return TestEnv.Await(_permissions, e => e.CallID == p_lngCallId); }

        /// <summary>
        /// Logs in, then waits for the contact list of the login. Tests read
        /// ContactManager._Contacts right after LogIn, and that cache is empty before the list
        /// arrives.
        /// </summary>
        private void LogIn()
        {
            TestEnv.LogIn(_registration);
            // The first fetches of the login have been answered.
            TestEnv.Await(_contacts, e => e.Event == Event.GetContactList);
        }

        [Fact]
        public void Profile_Password_Presence_Services_AndPortrait()
        {
            LogIn();
            AccountsManager accounts = _client.GetAccountsManager();
            User alice = _server.State.UserByNumber("13900000001");

            UserInfoConfig config = new UserInfoConfig();
            config.userInfo.contact._nickName = "Alicia";
            config.userInfo.contact._presence = "Out hiking";
            // SetPersonalInfo's reply echoes the new nickname, and the server has stored the
            // presence text as its impresa field.
            IMAccountsEventArgs set = Account(accounts.SetPersonalInfo(config));
            Assert.Equal(200, set.status);
            Assert.Equal("Alicia", set.userConfig.userInfo.contact._nickName);
            Assert.Equal("Out hiking", alice.Profile["impresa"]);
            // Changed on the server directly, so the GetUserInfo that follows shows that the
            // client reads the flag as RelationStatus.ENABLED and also updates _MyUserInfoConfig.
            alice.Profile["ivr-enabled"] = "1";
            IMAccountsEventArgs got = Account(accounts.GetUserInfo("0", "0", "0", "0"));
            Assert.Equal("Alicia", got.userConfig.userInfo.contact._nickName);
            Assert.Equal(RelationStatus.ENABLED, got.userConfig.userInfo.ivr_enabled);
            Assert.Equal("Out hiking", got.userConfig.userInfo.contact._presence);
            Assert.Equal("Alicia", ToolsUtility._MyUserInfoConfig.userInfo.contact._nickName);

            // A wrong current password gets 401; only the call with the right one returns 200 and
            // changes the password the server stores.
            Assert.Equal(401, Account(accounts.SetPassword("wrong", "new1")).status);
            Assert.Equal(200, Account(accounts.SetPassword("alice1", "new1")).status);
            Assert.Equal("new1", alice.Password);

            // Reuses the same config object; the reply must give back the phrases in the order
            // they were sent.
            config.phrases = new ArrayList { "On my way", "Call me" };
            IMAccountsEventArgs phrases = Account(accounts.SetPersonalConfig(config));
            Assert.Equal(new[] { "On my way", "Call me" }, phrases.userConfig.phrases.Cast<string>());

            IMAccountsEventArgs busy = Account(accounts.SetPresence(StatusType.Busy, ""));
            // The reply's BasicPresence is a raw value, and Get_StatusType turns it back into the
            // StatusType that was set.
            Assert.Equal(StatusType.Busy, SipcCodeDefine.Get_StatusType(busy.presence.BasicPresence));
            Assert.Equal(StatusType.Busy, ToolsUtility._MyUserInfoConfig.userInfo.contact._statuType);
            // Refusing SMS puts the point from which SMS is accepted 36500 days ahead.
            IMAccountsEventArgs sms = Account(accounts.SetSMSPresence(false));
            Assert.Equal("36500.0:0:0", sms.presence.ExtendedSMS);
            Assert.Equal("36500.0:0:0", alice.SmsStatus);
            Assert.True(ToolsUtility._MyUserInfoConfig.userInfo.contact.AcceptSMSPoint > DateTime.Now.AddDays(36000));

            // The reply, then the service's notice, which turns friend matching on and off.
            Assert.Equal(200, Account(accounts.SubscribeService("1")).status);
            // FriendMatching is set by the service's notice, which can arrive after the reply, so
            // the test polls rather than asserting at once.
            Assert.True(TestEnv.Until(() => AccountsManager.FriendMatching));
            Assert.Equal(200, Account(accounts.UnscribeService("1")).status);
            Assert.True(TestEnv.Until(() => !AccountsManager.FriendMatching));
            // After unsubscribing, _SubscribeStatus still names service "1", while the server's
            // service list is empty.
            Assert.Equal("1", AccountsManager._SubscribeStatus.Service_id);
            Assert.Empty(alice.Services);

            // A GUID in the name keeps concurrent runs from sharing the file.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "portrait-" + Guid.NewGuid() + ".png");
            // The pixel's ARGB value has its top byte forced to FF by the OR, so it is fully
            // opaque; unchecked lets 0xFF000000 be read as an int.
            using (var image = new System.Drawing.Bitmap(8, 8))
            {
                // A colour of its own, so the portrait's CRC is new to the cache of earlier runs.
                image.SetPixel(0, 0, System.Drawing.Color.FromArgb(Guid.NewGuid().GetHashCode() | unchecked((int)0xFF000000)));
                image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            try
            {
                string me = ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri;
                _client.GetHttpManager().SetPortrait(file, ImageType.png);
                // The upload raises a Portrait event; its CRC must equal the one the server
                // stored, and the server must hold the file's bytes unchanged.
                ShareContentEventArgs uploaded = TestEnv.Await(_portraits, p => p.type == SendItemType.Portrait);
                Assert.Equal(ShareContentEventType.UploadOK, uploaded.StatusType);
                Assert.Equal(alice.Profile["portrait-crc"], uploaded.photo_crc);
                Assert.Equal(System.IO.File.ReadAllBytes(file), alice.Portrait);

                // A profile with a new portrait CRC fetches the portrait, which IOManager keeps with its CRC.
                _client.GetAccountsManager().GetUserInfo("0", "0", "0", "0");
                // Only a Photo event for the user's own URI counts, which separates this download
                // from the earlier upload event in the same list.
                ShareContentEventArgs downloaded = TestEnv.Await(_portraits, p => p.type == SendItemType.Photo && p.uri == me);
                Assert.Equal(ShareContentEventType.DownloadOK, downloaded.StatusType);
                Assert.Equal(alice.Portrait, downloaded.filestream);
                string crc, path;
                // LoadPortrait returns the cached image and gives its CRC through the out
                // argument; that CRC, and the one in the user's config, must match the upload's.
                Assert.NotNull(ToolsUtility.ioManager.LoadPortrait(me, out crc, out path));
                Assert.Equal(uploaded.photo_crc, crc);
                Assert.Equal(uploaded.photo_crc, ToolsUtility._MyUserInfoConfig.userInfo.PhotoCRC);
            }
            finally
            {
                // Deletes the temporary image whether or not the asserts pass.
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void ContactList_Groups_BuddyInfo_Blacklist_MatchAndInvite_MobileAndChatBuddies()
        {
            User alice = _server.State.UserByNumber("13900000001");
            const string phone = "tel:13800000009", chat = "sip:chat@zenmevio.test";
            // Added on the server before LogIn, so the contact list of the login already holds a
            // tel: and a sip: buddy for the later part of the test.
            alice.Buddies.Add(new Buddy { Uri = phone, LocalName = "Phone", GroupIds = "" });
            alice.Buddies.Add(new Buddy { Uri = chat, LocalName = "Chat", GroupIds = "" });
            LogIn();
            ContactManager contacts = _client.GetContactManager();
            string bob = _server.State.UserByNumber("13900000002").Uri, carol = _server.State.UserByNumber("13900000003").Uri;

            // The buddy's info reply is keyed by URI in UserInfoList, and it carries the mobile
            // number and nickname held by the server.
            IMContactEventArgs info = Contact(contacts.GetContactsInfo(ContactManager._Contacts.GetUserInfo(bob)));
            Assert.Equal(200, info.Status);
            Assert.Equal("13900000002", ((UserInfo)info.Data.UserInfoList[bob]).contact.MobileNo);
            Assert.Equal("Bob", ((UserInfo)info.Data.UserInfoList[bob]).contact._nickName);

            IMContactEventArgs added = Contact(contacts.AddGroup("Family"));
            // The reply holds exactly one group, the new one, and the contact cache has it under
            // the same id.
            Group family = added.Data.GroupList.Values.Cast<Group>().Single();
            Assert.Equal("Family", family.name);
            Assert.Equal("Family", ContactManager._Contacts.GetGroup(family.id).name);
            Assert.Equal("Kin", Contact(contacts.SetGroups(family.id, "Kin")).Data.GetGroup(family.id).name);
            // Moving Bob into the group shows in the reply as his parent list id.
            Assert.Equal(family.id, ((UserInfo)Contact(contacts.SetBuddyLists(bob, new[] { family.id }, FriendsType.AllFriends)).Data.UserInfoList[bob]).contact._parentContactListId);
            // The server keeps both changes: a new list has the renamed group and the moved buddy.
            IMContactEventArgs list = Contact(contacts.GetContactList("0"));
            Assert.Equal("Kin", list.Data.GetGroup(family.id).name);
            Assert.Equal(family.id, ContactManager._Contacts.GetUserInfo(bob).contact._parentContactListId);
            Assert.Equal(200, Contact(contacts.DeleteGroup(family.id)).Status);
            Assert.Null(ContactManager._Contacts.GetGroup(family.id));
            // Once the group is gone, deleting it again returns 404, not 200.
            Assert.Equal(404, Contact(contacts.DeleteGroup(family.id)).Status);

            UserInfo edit = new UserInfo();
            edit.contact._Uri = bob;
            edit.contact._locationName = "Bobby";
            edit.Memo = "met at work";
            // The server keeps the memo in the buddy's Info under "profile", as checked below.
            IMContactEventArgs buddy = Contact(contacts.SetBuddyInfo(edit));
            Assert.Equal("Bobby", ((UserInfo)buddy.Data.UserInfoList[bob]).contact._locationName);
            // The reply names no birthday flag and no primary email for a buddy who has neither.
            Assert.Equal("met at work", ((UserInfo)buddy.Data.UserInfoList[bob]).Memo);
            Assert.Equal("Bobby", ContactManager._Contacts.GetUserInfo(bob).contact._locationName);
            Assert.Equal("met at work", alice.Buddies.Find(b => b.Uri == bob).Info["profile"]);

            // Blocking Carol lists her in the reply, adds a blocked entry to the cache and sets
            // her friend type to Blacklist; unblocking undoes both on the client and empties the
            // server's list.
            IMContactEventArgs blocked = Contact(contacts.AddToBlackList(new[] { ContactManager._Contacts.GetUserInfo(carol) }));
            Assert.True(blocked.Data.UserInfoList.Contains(carol));
            Assert.NotNull(ContactManager._Contacts.GetBlockedInfo(carol));
            Assert.Equal(FriendsType.Blacklist, ContactManager._Contacts.GetUserInfo(carol).contact._friendsType);
            Assert.Equal(200, Contact(contacts.RemoveFromBlackList(carol)).Status);
            Assert.Null(ContactManager._Contacts.GetBlockedInfo(carol));
            Assert.NotEqual(FriendsType.Blacklist, ContactManager._Contacts.GetUserInfo(carol).contact._friendsType);
            Assert.Empty(alice.Blacklist);

            // The search passes only the text "car", with the other filters null or unknown, and
            // it must find Carol alone.
            IMContactEventArgs match = Contact(contacts.MatchFriends(20, "car", null, null, GenderType.UnKnown, null, null, null, ExBool.Unknow, ExBool.Unknow));
            Assert.Equal(new[] { carol }, match.Data.UserInfoList.Keys.Cast<string>());
            Assert.Equal("Carol", ((UserInfo)match.Data.UserInfoList[carol]).contact._nickName);
            Assert.Equal(200, Contact(contacts.InviteMobileUser("tel:13800000000", "join me")).Status);

            // A buddy who does not exist, then a bulk add of a known and an unknown number.
            Assert.Equal(404, Contact(contacts.AddContact("sip:999999@zenmevio.test;p=1", null, "Nobody", "hi", true, false, false)).Status);
            // Results are sorted before comparing, so the order of the reply does not matter: the
            // known number ends as "13900000002:OK" and the unknown one as "13911111111:NoExist".
            IMContactEventArgs bulk = Contact(contacts.AddContactAndMobile(new[] { "tel:13900000002", "tel:13911111111" }, null, new[] { "Bob", "Nobody" }, "hi", true, false, false, false));
            Assert.Equal(Event.SET_MAGIC_LABEL, bulk.Event);
            Assert.Equal(200, bulk.Status);
            Assert.Equal(new[] { "13900000002:OK", "13911111111:NoExist" }, bulk.Data.UserInfoList.Values.Cast<UserInfo>().Select(u => u.contact.MobileNo + ":" + u.status).OrderBy(x => x));

            // A mobile buddy (as a contact notice marks one) and a chat friend: edited and deleted
            // by their own requests.
            ContactManager._Contacts.GetUserInfo(phone).contact._friendsType = FriendsType.BIM;
            // The friend type set in the cache decides which request an edit or delete sends, as
            // the Event values of the replies show.
            ContactManager._Contacts.GetUserInfo(chat).contact._friendsType = FriendsType.Chatfriend;
            UserInfo mobile = new UserInfo();
            mobile.contact._Uri = phone;
            mobile.contact._locationName = "Phone 2";
            mobile.Memo = "old phone";
            mobile.contact._friendsType = FriendsType.BIM;
            IMContactEventArgs renamed = Contact(contacts.SetBuddyInfo(mobile));
            Assert.Equal(Event.SET_MOBILE_BUDDY_INFO, renamed.Event);
            Assert.Equal("Phone 2", ((UserInfo)renamed.Data.UserInfoList[phone]).contact._locationName);
            Assert.Equal("old phone", ((UserInfo)renamed.Data.UserInfoList[phone]).Memo);
            Assert.Equal(Event.DELETE_MOBILE_BUDDY, Contact(contacts.DeleteContact(phone)).Event);
            Assert.Equal(Event.DELETE_CHAT_FRIEND, Contact(contacts.DeleteContact(chat)).Event);
            Assert.Null(ContactManager._Contacts.GetUserInfo(phone));
            Assert.Null(ContactManager._Contacts.GetUserInfo(chat));
            // After the two deletions, only Bob and Carol remain among the server's buddies.
            Assert.Equal(new[] { bob, carol }, alice.Buddies.Select(b => b.Uri).OrderBy(u => u));
        }

        [Fact]
        public void ABuddyFetchesANewPortrait_ABlacklistedBuddysMessageIsRefused()
        {
            var messages = new List<IMMessengerEventArgs>();
            // Collects every message Alice receives; the test checks it last, after the blocked
            // Bob has tried to write.
            _client.GetMessenger().GetMessage += (s, e) => { lock (messages) messages.Add(e); };
            LogIn();
            string bob = _server.State.UserByNumber("13900000002").Uri;
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "portrait-" + Guid.NewGuid() + ".png");
            using (var image = new System.Drawing.Bitmap(8, 8))
                image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            try
            {
                // The driver prints one line per event, as "kind value value…", and WaitFor
                // matches such a line; enum values appear by name because they are concatenated
                // into the string.
                using (var other = new UserProcess(_server, "Zenmevio.TestDriver.exe", "13900000002"))
                {
                    Assert.True(other.WaitFor("presence 900001 " + StatusType.Online));
                    _client.GetHttpManager().SetPortrait(file, ImageType.png);
                    // Setting a new portrait must make Bob's client fetch it, and his driver
                    // reports a DownloadOK Photo event for 900001.
                    Assert.True(other.WaitFor("portrait " + ShareContentEventType.DownloadOK + " " + SendItemType.Photo + " 900001"));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }

            // Blocked before he logs in, Bob sees Alice offline and his message is refused.
            Assert.Equal(200, Contact(_client.GetContactManager().AddToBlackList(new[] { ContactManager._Contacts.GetUserInfo(bob) })).Status);
            // A second login for Bob, started only after he has been blocked.
            using (var other = new UserProcess(_server, "Zenmevio.TestDriver.exe", "13900000002"))
            {
                // The say command looks up its target by Sid in the contact cache, so the driver
                // waits for the contact list first.
                Assert.True(other.WaitFor("contact " + Event.GetContactList + " 200"));
                other.Send("say 900001 let me in");
                Assert.True(other.WaitFor("message " + MessengerStatus.Error));
                // The refusal must leave Alice without any GetNewMessage event.
                lock (messages)
                    Assert.DoesNotContain(messages, m => m.Status == MessengerStatus.GetNewMessage);
            }
        }

        [Fact]
        public void AddBuddy_Declined_ThenAccepted_ThenDeleted()
        {
            // Dan exists only on the server and is not logged in until his driver starts.
            User dan = _server.State.AddUser("13900000005", "");
            dan.Profile["nickname"] = "Dan";
            var presence = new List<UserInfo>();
            // Collects every contact whose presence changes, so the later check can find Dan
            // coming online.
            _client.GetContactManager().PresenceChanged += (s, e) => { lock (presence) presence.AddRange(e.TargetUserInfoList); };
            LogIn();
            ContactManager contacts = _client.GetContactManager();
            string alice = ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri;

            // Dan is offline: the request waits for him, and his contact list holds it as pending.
            IMContactEventArgs asked = Contact(contacts.AddContact(dan.Uri, new[] { "1" }, "Dan", "hello", true, false, false));
            Assert.Equal(200, asked.Status);
            // Until Dan answers, the cached relation status stays WaitAccept.
            Assert.Equal(RelationStatus.WaitAccept, ContactManager._Contacts.GetUserInfo(dan.Uri).contact._relation_status);
            using (var other = new UserProcess(_server, "Zenmevio.TestDriver.exe", dan.Number))
            {
                Assert.True(other.WaitFor("contact " + Event.GetContactList + " 200"));
                // The driver's answer command with 0 declines the request; Alice learns this
                // through a contact notice, not through a call reply.
                other.Send("answer " + alice + " 0");
                TestEnv.Await(_notices, n => n.UserInfos.ModifiedContact.Any(u => u.contact._Uri == dan.Uri && u.contact._relation_status == RelationStatus.Decline));
                Assert.Equal(RelationStatus.Decline, ContactManager._Contacts.GetUserInfo(dan.Uri).contact._relation_status);

                // Asked again while Dan is online, he is told at once.
                Assert.Equal(200, Contact(contacts.AddContact(dan.Uri, new[] { "1" }, "Dan", "again", true, false, false)).Status);
                // Dan is online this time, so the request reaches him at once; the driver prints
                // "apply" with Alice's URI for each add-buddy application it gets.
                Assert.True(other.WaitFor("apply " + alice));
                other.Send("answer " + alice + " 1");
                // Accepting makes both sides see each other: Dan's driver reports his reply and
                // Alice online, and Alice gets an ACTIVE notice and Dan's presence.
                Assert.True(other.WaitFor("contact " + Event.HandleContactRequest + " 200"));
                Assert.True(other.WaitFor("presence " + ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid + " " + StatusType.Online));
                TestEnv.Await(_notices, n => n.UserInfos.ModifiedContact.Any(u => u.contact._Uri == dan.Uri && u.contact._relation_status == RelationStatus.ACTIVE));
                Assert.True(TestEnv.Until(() => { lock (presence) return presence.Any(u => u.contact._Uri == dan.Uri && u.contact._statuType == StatusType.Online); }));
                Assert.Equal("Dan", ContactManager._Contacts.GetUserInfo(dan.Uri).contact._nickName);

                // Deleting Dan removes him from the contact cache and from Alice's buddies on the
                // server.
                Assert.Equal(200, Contact(contacts.DeleteContact(dan.Uri)).Status);
                Assert.Null(ContactManager._Contacts.GetUserInfo(dan.Uri));
                Assert.DoesNotContain(_server.State.UserByNumber("13900000001").Buddies, b => b.Uri == dan.Uri);
            }
        }

        [Fact]
        public void GlobalAndContactPermissions_AndTheChecksOnThem()
        {
            LogIn();
            PermissionManager permissions = _client.GetPermissionManager();
            User alice = _server.State.UserByNumber("13900000001");
            string bob = _server.State.UserByNumber("13900000002").Uri, carol = _server.State.UserByNumber("13900000003").Uri;

            Authorization global = new Authorization();
            global.PhoneNumber = BuddyRelationStatus.E_PERMISSION_ALLOW;
            global.Contact = BuddyRelationStatus.E_PERMISSION_DENY;
            global.GlobalAddedMe = BuddyRelationStatus.E_PERMISSION_ASK;
            global.BuddyMobileChat = IvrRelationStatus.IVR_RELATION_AUTH_TO_USE;
            // The reply's first authInfo entry echoes the global settings, and the server stores
            // the phone setting as "1".
            IMPermissionEventArgs set = Permission(permissions.SetGlobalPermission(global));
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_ALLOW, set.authInfo[0].PhoneNumber);
            Assert.Equal("1", alice.Permissions["phone"]);
            IMPermissionEventArgs got = Permission(permissions.GetGlobalPermission("0"));
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_DENY, got.authInfo[0].Contact);
            Assert.Equal(IvrRelationStatus.IVR_RELATION_AUTH_TO_USE, got.authInfo[0].BuddyMobileChat);
            // checkBuddy gives the GlobalAddedMe setting, and checkContact follows the global DENY
            // for a contact who has no setting of their own.
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_ASK, permissions.checkBuddy());
            Assert.False(permissions.checkContact(carol, FriendsType.MutiFriend));

            // Bob's and Carol's own settings in one call: each stands for its contact.
            Authorization forBob = new Authorization(), forCarol = new Authorization();
            forBob.uri = bob;
            forBob.Contact = BuddyRelationStatus.E_PERMISSION_ALLOW;
            forBob.BuddyMobileChat = IvrRelationStatus.IVR_RELATION_ALLOW;
            forCarol.uri = carol;
            forCarol.Contact = BuddyRelationStatus.E_PERMISSION_DENY;
            forCarol.BuddyMobileChat = IvrRelationStatus.DenyAll;
            // One call carries both contacts; the reply holds an entry per URI, each with its own
            // Contact value.
            IMPermissionEventArgs both = Permission(permissions.SetContactPermission(new[] { forBob, forCarol }));
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_ALLOW, both.authInfo.Single(a => a.uri == bob).Contact);
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_DENY, both.authInfo.Single(a => a.uri == carol).Contact);
            Assert.Equal(IvrRelationStatus.IVR_RELATION_ALLOW, Permission(permissions.GetContactPermission(new[] { bob })).authInfo.Single().BuddyMobileChat);
            // The full list holds exactly the two contacts given settings; the order is not fixed,
            // so the URIs are sorted.
            IMPermissionEventArgs all = Permission(permissions.GetAllContactPermission());
            Assert.Equal(new[] { bob, carol }, all.authInfo.Select(a => a.uri).OrderBy(u => u));
            // Per-contact settings now outrank the global DENY: Bob is allowed and Carol denied.
            Assert.True(permissions.checkContact(bob, FriendsType.One));
            Assert.False(permissions.checkContact(carol, FriendsType.One));
            // CheckIVR follows each contact's BuddyMobileChat value: IVR_RELATION_ALLOW gives
            // E_PERMISSION_ALLOW for Bob, and DenyAll gives E_PERMISSION_DENY for Carol.
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_ALLOW, permissions.CheckIVR(bob, FriendsType.cocall));
            Assert.Equal(BuddyRelationStatus.E_PERMISSION_DENY, permissions.CheckIVR(carol, FriendsType.cocall));
        }
    }
}
