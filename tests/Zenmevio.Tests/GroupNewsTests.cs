using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Api.Poom;
using Zenmevio.Client.Mobile.Poom;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Tests
{
    /// <summary>Alice logged in against the stand-in server, as the tests of a class share her.</summary>
    public sealed class LoggedIn : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server is up before the login
        /// in the constructor.
        /// </summary>
        internal readonly StandInServer Server = new StandInServer();
        public readonly NetClient Client = ManagerInstance.IMCoreNetClient;

        public LoggedIn() : this(null)
        {
        }

        /// <summary>Runs p_objBeforeLogin on the client first, to listen from the login on.</summary>
        internal LoggedIn(Action<NetClient> p_objBeforeLogin)
        {
            if (p_objBeforeLogin != null)
                p_objBeforeLogin(Client);
            // Alice's number, which the server state also uses to find her (see UserByNumber
            // below).
            ToolsUtility._AppConfig.MobileNo = "13900000001";
            TestEnv.LogIn(Client.GetRegistrationManager());
        }

        /// <summary>
        /// Logs out before stopping the server, so the logout still reaches it.
        /// </summary>
        public void Dispose()
        {
            Client.GetRegistrationManager().Logout();
            Server.Dispose();
        }
    }

    /// <summary>
    /// PG groups through PGGroupManager, as Alice, with Bob in a test driver process.
    /// </summary>
    public class PGGroupTests
    {
        private const string Hiking = "sip:PG1001@zenmevio.test", Books = "sip:PG1002@zenmevio.test", Chess = "sip:PG1003@zenmevio.test";
        /// <summary>
        /// Filled by the GroupsChanged handler and drained by Next, so every access holds its lock.
        /// </summary>
        private readonly List<PGGroupEventArgs> _events = new List<PGGroupEventArgs>();

        /// <summary>Takes the first GroupsChanged of the action not taken yet.</summary>
        private PGGroupEventArgs Next(PGGroupAction p_enmAction)
        {
            PGGroupEventArgs e = null;
            // Polls for up to 10 s for the first event of the action; the action name becomes the
            // failure message. Removing the event afterwards means a later call with the same
            // action waits for a newer event.
            Assert.True(TestEnv.Until(() => { lock (_events) return (e = _events.Find(x => x.Action == p_enmAction)) != null; }, 10000), p_enmAction.ToString());
            lock (_events) _events.Remove(e);
            return e;
        }

        private static string[] Uris(PGGroupEventArgs e)
        {
            // Sorted so the comparison does not depend on the table's key order. For example,
            // PG1001 sorts before PG1003, giving { Hiking, Chess }.
            return e.PGGroupArr.Keys.Cast<string>().OrderBy(u => u).ToArray();
        }

        private static PGGroup Group(PGGroupEventArgs e, string p_strUri)
        {
            return (PGGroup)e.PGGroupArr[p_strUri];
        }

        [Fact]
        public void ListInfoPortraitChat_SearchApplyCancelReapplyApprovedRemovedQuit_AndTheMembersNotices()
        {
            PGGroupManager groups = null;
            // The handlers are attached in the pre-login hook, so the group list fetched during
            // login is already recorded.
            using (var alice = new LoggedIn(c =>
            {
                (groups = c.GetPGGroupManager()).GroupsChanged += (s, e) => { lock (_events) _events.Add(e); };
                // The messenger and the contact list take replies only while someone listens, as a UI does.
                c.GetMessenger().GetMessage += (s, e) => { };
                c.GetContactManager().ContactChanged += (s, e) => { };
            }))
            using (var bob = new UserProcess(alice.Server, "Zenmevio.TestDriver.exe", "13900000002"))
            using (var carol = new UserProcess(alice.Server, "Zenmevio.TestDriver.exe", "13900000003"))
            {
                // Bob and Carol are told of Alice by her URI, which the server state maps from her
                // number.
                string aliceUri = alice.Server.State.UserByNumber("13900000001").Uri;

                // The list the login fetched, kept by the manager; info of a listed group, its
                // portrait, a message to it.
                Assert.Equal(new[] { Hiking }, Uris(Next(PGGroupAction.GetGrpList)));
                Assert.NotNull(groups[Hiking]);
                Assert.Equal(new[] { Hiking }, PGGroupManager._PGGroup.GetPGGroupArray().Select(g => g.Uri));
                groups.SVC_PGGetGroupInfo(new PGGroup(Hiking));
                PGGroup info = Group(Next(PGGroupAction.PGGetGroupInfo), Hiking);
                Assert.Equal(new object[] { "Hiking club", "11", "Weekend walks", 2 }, new object[] { info.Name, info.Category, info.Introduction, info.CurrentMemberCount });
                ShareContentEventArgs portrait = null;
                alice.Client.GetHttpManager().PGGroupPortraitChanged += (s, e) => portrait = e;
                alice.Client.GetHttpManager().GetGroupPortrait(Hiking, PortraitSize.SMALL);
                Assert.True(TestEnv.Until(() => portrait != null));
                // The portrait download must report success for the group and set a 16 px wide
                // thumbnail on the info object.
                Assert.Equal(new object[] { Hiking, ShareContentEventType.DownloadOK, 16 }, new object[] { portrait.uri, portrait.StatusType, info.ThumbNail.Width });
                Assert.True(bob.WaitFor("stage Running"));
                alice.Client.GetMessenger().GetIMManager(Hiking).SendMessage("Hello hikers", false, false);
                Assert.True(bob.WaitFor("message " + MessengerStatus.GetNewMessage + " 900001 Hello hikers"));

                // Search, apply to an open group: Bob, its owner, is told of the new member and
                // Alice's list grows.
                groups.SVC_PGSearchGroup("1003");
                // Searching "1003" must find exactly the chess group, on one page of size 1.
                Assert.Equal(Chess, ((PGGroup)Assert.Single(Next(PGGroupAction.SearchGroup).PGGroupArrList)).Uri);
                Assert.Equal(new[] { 1, 1 }, new[] { Zenmevio.Client.Net.App.GroupsBuilder.SearchGroupBuilder.GetGroupCount, Zenmevio.Client.Net.App.GroupsBuilder.SearchGroupBuilder.GetPageSize });
                groups.SVC_PGApplyGroup(Chess, "Alice", "Check");
                // An open group joins at once (AutoValidate), and the list fetched again now holds
                // both groups.
                Assert.Equal(PGGroupValidateType.AutoValidate, Group(Next(PGGroupAction.Subscribe), Chess).ValidateType);
                Assert.True(bob.WaitFor("pggroup " + PGGroupAction.JoinGroup + " " + Chess + " " + aliceUri));
                Assert.Equal(new[] { Hiking, Chess }, Uris(Next(PGGroupAction.GetGrpList)));

                // An application waiting for approval, of which Carol, the owner, is told; cancelled,
                // then made again.
                Assert.True(carol.WaitFor("stage Running"));
                groups.SVC_PGApplyGroup(Books, "Alice", "Hello");
                // The books group needs its owner's approval, so the application waits.
                Assert.Equal(PGGroupValidateType.OwnerMemberValidate, Group(Next(PGGroupAction.Subscribe), Books).ValidateType);
                Assert.True(carol.WaitFor("pggroup " + PGGroupAction.JoinGroup + " " + Books + " " + aliceUri));
                groups.SVC_PGCancelApplication(Books);
                Assert.Equal(new[] { Books }, Uris(Next(PGGroupAction.CancelApp)));
                groups.SVC_PGReApplyGroup(Books, "Alice", "Hello again");
                Assert.Equal(PGGroupValidateType.OwnerMemberValidate, Group(Next(PGGroupAction.Subscribe), Books).ValidateType);

                // The server approves (as the owner would): Alice is told and holds the group; then
                // it removes her, and she is told.
                Assert.True(alice.Server.Sipc.Approve("1002", "900001"));
                PGGroupEventArgs approved = Next(PGGroupAction.AppResult);
                Assert.Equal(new[] { Books }, Uris(approved));
                Assert.Equal(PGGroupSubscriptionStatus.JoinGroupAgree, Group(approved, Books).SubscriptionStatus);
                // Polled, as the manager and the static store may take the group after the event
                // is raised.
                Assert.True(TestEnv.Until(() => groups[Books] != null && PGGroupManager._PGGroup.GetPGGroup(Books) != null));
                Assert.True(alice.Server.Sipc.RemoveMember("1002", "900001"));
                Assert.Equal(aliceUri, Group(Next(PGGroupAction.DeleteMember), Books).MemberUri);

                // Alice quits the group she owns: Bob is told it is deleted, and she keeps it no more.
                groups.SVC_PGQuitGroup(Hiking);
                Assert.Equal(new[] { Hiking }, Uris(Next(PGGroupAction.QuitGroup)));
                // Right after the QuitGroup event, the group is gone from both the manager and the
                // static store.
                Assert.Null(groups[Hiking]);
                Assert.Null(PGGroupManager._PGGroup.GetPGGroup(Hiking));
                Assert.True(bob.WaitFor("pggroup " + PGGroupAction.GrpDeleted + " " + Hiking));
                // A member quits: the owner is told.
                groups.SVC_PGQuitGroup(Chess);
                Assert.Equal(new[] { Chess }, Uris(Next(PGGroupAction.QuitGroup)));
                Assert.True(bob.WaitFor("pggroup " + PGGroupAction.MemberQuit + " " + Chess + " " + aliceUri));
            }
        }
    }

    /// <summary>
    /// The HTTP jobs of HttpManager, NewsInfoManager and AddressBookManager, on the URLs and
    /// credential of one login.
    /// </summary>
    public class HttpJobTests : IClassFixture<LoggedIn>
    {
        private readonly LoggedIn _alice;

        /// <summary>
        /// xUnit passes the one LoggedIn shared by every test of the class.
        /// </summary>
        public HttpJobTests(LoggedIn p_objAlice)
        {
            _alice = p_objAlice;
        }

        [Fact]
        public void GroupCategory_FillsTheCategoryTable()
        {
            _alice.Client.GetHttpManager().GetGroupCategory();
            // Polls until category id "13" resolves to its name from the fetched table.
            Assert.True(TestEnv.Until(() => GroupCategoryUtility.GetGroupCategoryByID("13") == "Hobbies-Games"));
            Assert.Equal("1", GroupCategoryUtility.GroupCategoryInfo.Version);
        }

        [Fact]
        public void GeneralInfo_IsTheServiceText()
        {
            GeneralInfoArgs info = null;
            _alice.Client.GetHttpManager().GeneralInfoEvent += (s, e) => info = e;
            _alice.Client.GetHttpManager().GeneralGetInfo(GeneralGetInfoType.FeeText, svc_code_value.AddressBook, Size_value_type.S);
            Assert.True(TestEnv.Until(() => info != null));
            Assert.Equal(new object[] { System.Net.HttpStatusCode.OK, svc_code_value.AddressBook, "Address book backup is free of charge." }, new object[] { info.Status, info.Svc_type, info.values });
        }

        [Fact]
        public void AppUpdate_SavesTheFile_AndAFileCutShortFails()
        {
            var results = new List<UpdateOverEventArgs>();
            _alice.Client.GetHttpManager().OnAppUpdateOverEvent += (s, e) => { lock (results) results.Add((UpdateOverEventArgs)e); };
            // The install URI comes from the system config filled at login. The update body is the
            // server's "app-update" element.
            string url = ToolsUtility._systemConfig.ClientInfo.install_uri;
            System.Xml.XmlElement update = _alice.Server.State.Data["app-update"];
            _alice.Client.GetHttpManager().GetAppUpdate(url);
            Assert.True(TestEnv.Until(() => { lock (results) return results.Count == 1; }, 15000));
            Assert.True(results[0].m_bSuccess);
            // The saved file must be exactly the UTF-8 byte count of the element's text.
            Assert.Equal(Encoding.UTF8.GetByteCount(update.InnerText), new FileInfo(results[0].m_sCabFilePath).Length);

            // A declared size that differs from the body sent must make the second download fail
            // with error code "400". The attribute and the first file are removed afterwards, so
            // later tests see the old state.
            update.SetAttribute("size", "4096");
            _alice.Client.GetHttpManager().GetAppUpdate(url);
            Assert.True(TestEnv.Until(() => { lock (results) return results.Count == 2; }, 15000));
            update.RemoveAttribute("size");
            File.Delete(results[0].m_sCabFilePath);
            Assert.Equal(new object[] { false, "400" }, new object[] { results[1].m_bSuccess, results[1].m_sErrCode });
        }

        [Fact]
        public void News_CatalogueThenContentThenImage()
        {
            var seen = new List<NewsInfoEventArgs>();
            NewsInfoManager news = _alice.Client.GetNewsInfoManager();
            news.UpdateNewsInfo += (s, e) => { lock (seen) seen.Add(e); };
            // Unlike PGGroupTests.Next, this leaves the found event in the list, so asking again
            // for "a1" returns the same content event.
            Func<Func<NewsInfoEventArgs, bool>, NewsInfoEventArgs> next = match =>
            {
                NewsInfoEventArgs found = null;
                Assert.True(TestEnv.Until(() => { lock (seen) return (found = seen.Find(e => match(e))) != null; }, 15000));
                return found;
            };
            string root = ToolsUtility._systemConfig.HTTPApplications.phoenix_info_url;

            // "0" with an empty parent asks for the root catalogue, reported with id "Root".
            news.GetDetails("0", "", 0, 0);
            var channels = (NewsInfoCatalogEntry)next(e => e.Details.sID == "Root").Details;
            Assert.Equal(new[] { "Technology", "Sport" }, channels.oSubCatalogsArr.Cast<NewsInfoEntryBase>().Select(c => c.sTitle));
            news.GetDetails("tech", "Root", 0, 0);
            var tech = (NewsInfoCatalogEntry)next(e => e.Details.sID == "tech").Details;
            Assert.Equal("a1", ((NewsInfoEntryBase)Assert.Single(tech.oSubCatalogsArr)).sID);
            news.GetDetails("a1", "tech", 0, 0);
            var article = (NewsInfoContentEntry)next(e => e.Details.sID == "a1").Details;
            Assert.Equal(new object[] { HttpEventType.GetInfoBody, "New handsets open messages twice as quickly.", "Stand-in news desk", "phones", "Desk" },
                new object[] { next(e => e.Details.sID == "a1").httpEventType, article.BodyArr[0], article.sSource, article.sKeyworks, article.sAuthor });
            string photo = ((NewsInfoImageEntry)article.BodyArr[1]).sIconUrl;
            Assert.Equal(new Uri(new Uri(root), "photo").ToString(), photo);
            NewsInfoEventArgs image = next(e => e.httpEventType == HttpEventType.GetInfoImageList && e.Details.sIconUrl == photo);
            // The image event for that URL must carry a decoded 60×40 logo.
            Assert.Equal(new[] { 60, 40 }, new[] { image.Details.LogoImg.Width, image.Details.LogoImg.Height });
        }

        [Fact]
        public void AddressBook_BackedUpInPages_RestoredIntoAnEmptyStore_NoneStored_Stopped()
        {
            AddressBookManager book = _alice.Client.GetAddressBookManager();
            var up = new List<AddressBookArgs>();
            var down = new List<AddressBookArgs>();
            book.UploadAddressBookNotify += (s, e) => { lock (up) up.Add(e); };
            book.DownLoadAddressBookNotify += (s, e) => { lock (down) down.Add(e); };
            // Polls up to 15 s until the list holds a notice with the given status.
            Func<List<AddressBookArgs>, AddressBookStatus, bool> ended = (list, status) => TestEnv.Until(() => { lock (list) return list.Exists(a => a.m_AddressBookStatus == status); }, 15000);

            // Nothing stored yet.
            book.GetAddressBook(new PoomRestore());
            // Before any backup, the server holds no address book for Alice.
            Assert.True(ended(down, AddressBookStatus.NoAddressBook));

            EmptyPhone();
            // Numbers are "1380000" plus four digits; for example, i = 7 gives "13800000007".
            for (int i = 0; i < 35; i++)
                AddPhoneContact("Name" + i, "1380000" + i.ToString("D4"));
            string[] contacts = PhoneContacts();
            book.SetAddressBook(new PoomBackup());
            Assert.True(ended(up, AddressBookStatus.Completed));
            // The 35 contacts go up with two progress notices, and all 35 end up stored on the
            // server.
            Assert.Equal(2, up.Count(a => a.m_AddressBookStatus == AddressBookStatus.Progress));
            Assert.Equal(35, _alice.Server.State.UserByNumber("13900000001").AddressBook.Count);

            EmptyPhone();
            down.Clear();
            book.GetAddressBook(new PoomRestore());
            Assert.True(ended(down, AddressBookStatus.Completed));
            // Restoring into the emptied store must give back the same contacts in the same order.
            Assert.Equal(contacts, PhoneContacts());

            up.Clear();
            book.SetAddressBook(new PoomBackup());
            // Stopping right after starting must end the backup with Terminate.
            book.StopAddressBookOperation();
            Assert.True(ended(up, AddressBookStatus.Terminate));
            // The phone store is left empty for anything that runs later.
            EmptyPhone();
        }

        private static void AddPhoneContact(string p_strName, string p_strMobile)
        {
            // Each handle is released after saving, so none stays open.
            IntPtr hContact = PoomApi.AddContact();
            PoomApi.ContactSetValueEx(hContact, (int)PHONEPROP.FIRST_NAME, p_strName);
            PoomApi.ContactSetValueEx(hContact, (int)PHONEPROP.MOBILE_TELEPHONE_NUMBER, p_strMobile);
            PoomApi.SaveContact(hContact);
            PoomApi.ReleaseContact(hContact);
        }

        private static void EmptyPhone()
        {
            while (PoomApi.GetContactsCount() > 0)
            {
                // The store indexes from 1, and the first contact is deleted until the count
                // reaches zero.
                IntPtr hContact = PoomApi.GetContact_ByID(PoomApi.GetContactID_ByIndex(1));
                PoomApi.DeleteContact(hContact);
                PoomApi.ReleaseContact(hContact);
            }
        }

        /// <summary>The phone's contacts as "first last phone", in the store's order.</summary>
        private static string[] PhoneContacts()
        {
            var list = new List<string>();
            // Indexes run from 1 to the count, re-read on each pass.
            for (int i = 1; i <= PoomApi.GetContactsCount(); i++)
            {
                int id = 0;
                StringBuilder first = new StringBuilder(), last = new StringBuilder(), phone = new StringBuilder();
                PoomApi.ContactGetImportantValues_ByIndex(i, ref id, first, last, phone);
                // The builders are turned into strings by the concatenation, giving "first last
                // phone".
                list.Add(first + " " + last + " " + phone);
            }
            return list.ToArray();
        }
    }
}
