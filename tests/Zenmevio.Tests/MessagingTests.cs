/*
 * Runs messaging, voice calls and file sharing between users logged in to a StandInServer: this
 * process logs in as Alice through the shared IM core client, while Bob and Carol are TestDriver
 * processes started through UserProcess. A test sends a driver its commands with Send and matches
 * the lines it prints with WaitFor, and reads Alice's side from the Messenger events gathered into
 * _messages and _shares and found with TestEnv.Await. The constructor subscribes and sets Alice's
 * number before any login; Dispose logs out, unsubscribes and stops the server, so the next test
 * starts from a fresh server with the same client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.History;
using ZenmevioServer;

namespace Zenmevio.Tests
{
    /// <summary>
    /// Messenger, IMManager and IVRManager jobs between logged-in users through the stand-in
    /// server: this process logs in as Alice, Bob (and Carol) run the test driver.
    /// </summary>
    public class MessagingTests : IDisposable
    {
        /// <summary>
        /// The drivers started with numbers 13900000002 and 13900000003 log in under these URIs,
        /// which events carry as their endpoints.
        /// </summary>
        private const string Bob = "sip:900002@zenmevio.test;p=1", Carol = "sip:900003@zenmevio.test;p=1";
        private readonly StandInServer _server = new StandInServer();
        /// <summary>
        /// The client comes from a shared instance and outlives the test, which is why Dispose
        /// removes every handler added here.
        /// </summary>
        private readonly NetClient _client = ManagerInstance.IMCoreNetClient;
        private readonly RegistrationManager _registration;
        private readonly Messenger _messenger;
        private readonly List<IMMessengerEventArgs> _messages = new List<IMMessengerEventArgs>();
        private readonly List<ShareContentEventArgs> _shares = new List<ShareContentEventArgs>();

        public MessagingTests()
        {
            _registration = _client.GetRegistrationManager();
            _messenger = _client.GetMessenger();
            _messenger.GetMessage += OnMessage;
            _messenger.ShareContentChanged += OnShare;
            // The contact list is kept only while someone listens to its changes, as a UI does.
            _client.GetContactManager().ContactChanged += OnContact;
            // Alice's number is read at login; the drivers print her as 900001.
            ToolsUtility._AppConfig.MobileNo = "13900000001";
        }

        public void Dispose()
        {
            // Logs out before the handlers are removed, so events raised while logging out still
            // have a listener.
            _registration.Logout();
            _messenger.GetMessage -= OnMessage;
            _messenger.ShareContentChanged -= OnShare;
            _client.GetContactManager().ContactChanged -= OnContact;
            _server.Dispose();
        }

        private void OnContact(object sender, IMContactEventArgs e) { }

        private void OnMessage(object sender, IMMessengerEventArgs e)
        {
            // Events arrive on client threads while tests search the same list, so both take its
            // lock.
            lock (_messages) _messages.Add(e);
        }

        private void OnShare(object sender, ShareContentEventArgs e)
        {
            lock (_shares) _shares.Add(e);
        }

        /// <summary>The first message event with the status (and text), waiting for it.</summary>
        private IMMessengerEventArgs Got(MessengerStatus p_enmStatus, string p_strText = null, int p_intMilliseconds = 20000)
        {
            // Waits up to 20 s by default; a null text matches any message with that status.
            return TestEnv.Await(_messages, m => m.Status == p_enmStatus && (p_strText == null || m.Message == p_strText), p_intMilliseconds);
        }

        private ShareContentEventArgs Got(ShareContentEventType p_enmStatus)
        {
            return TestEnv.Await(_shares, m => m.StatusType == p_enmStatus, 20000);
        }

        private UserProcess Driver(string p_strNumber)
        {
            var user = new UserProcess(_server, "Zenmevio.TestDriver.exe", p_strNumber);
            // The driver prints "stage Running" from its registration-stage handler, which this
            // waits for before returning.
            Assert.True(user.WaitFor("stage Running"));
            return user;
        }

        /// <summary>
        /// Logs in and waits for the contact list and the buddies named to be seen online: a
        /// session to a buddy still seen offline sends by the offline way.
        /// </summary>
        private void LogIn(params string[] p_strOnline)
        {
            TestEnv.LogIn(_registration);
            // The contact list exists and holds Bob before any buddy's presence is checked.
            Assert.True(TestEnv.Until(() => ContactManager._Contacts != null && ContactManager._Contacts.GetUserInfo(Bob) != null));
            foreach (string uri in p_strOnline)
                Assert.True(TestEnv.Until(() => ContactManager._Contacts.GetUserInfo(uri).contact._statuType == StatusType.Online));
        }

        [Fact]
        public void Message_ReachesTheOtherUser_SavedAsHistory_KeepAliveKeepsTheSession_ByeClosesIt()
        {
            // Clears Bob's history first, so the two entries counted below are this test's own.
            HistoryManager.DeleteHistoryInfo("900002");
            try
            {
                using (UserProcess bob = Driver("13900000002"))
                {
                    LogIn(Bob);
                    IMManager im = _messenger.GetIMManager(Bob);
                    im.SendMessage("hello bob", true, false);
                    // The driver prints message lines as status, sender's sid and text.
                    Assert.True(bob.WaitFor("message GetNewMessage 900001 hello bob"));
                    bob.Send("say 900001 hello alice");
                    IMMessengerEventArgs got = Got(MessengerStatus.GetNewMessage);
                    Assert.Equal("hello alice", got.Message);
                    Assert.Equal(Bob, got.endpoints);
                    // Bob's reply comes back into the same session: its ID equals the IMManager's.
                    Assert.Equal(im.ID, got.ID.ToString());

                    // Asked to save the chat, the caller writes what it sent and what it got.
                    HistoryManager.WriterHistory(new ArrayList
                    {
                        new HistoryData { _SentTime = DateTime.Now, _MessageType = HistoryMessageType.Message, FromName = "Alice", ToName = "Bob", Message = "hello bob" },
                        new HistoryData { _SentTime = DateTime.Now, _MessageType = HistoryMessageType.Message, FromName = "Bob", ToName = "Alice", Message = got.Message },
                    }, "900002", 0);
                    ArrayList history = null;
                    // Polls until the read returns both entries, since reading may give null or
                    // fewer entries before the write has landed.
                    Assert.True(TestEnv.Until(() => (history = HistoryManager.ReadHistoryInfo(0, 10, "900002")) != null && history.Count == 2));
                    Assert.Equal(new[] { "hello bob", "hello alice" }, history.Cast<HistoryData>().Select(h => h.Message));

                    KeepAliveEventArgs kept = null;
                    _client.GetHttpManager().KeepAliveRspEvent += (s, e) => kept = (KeepAliveEventArgs)e;
                    im.SendKeepAliveMessage();
                    Assert.True(TestEnv.Until(() => kept != null));
                    Assert.Equal(Bob, kept.m_sToUri);
                    // The keep-alive reply names Bob as target with status 200, showing the
                    // session is still open.
                    Assert.Equal(200, kept.m_nStatusCode);

                    im.Bye();
                    Assert.True(bob.WaitFor("message IMEnd"));
                    // Bye closes the session: Bob sees IMEnd and the manager is removed from
                    // MessengerList.
                    Assert.False(Messenger.MessengerList.ContainsKey(im.ID));
                }
            }
            finally
            {
                HistoryManager.DeleteHistoryInfo("900002");
            }
        }

        [Fact]
        public void InviteBeforeTheContactList_TheMessageArrives()
        {
            using (UserProcess bob = Driver("13900000002"))
            {
                LogIn(Bob);
                // As before the contact list reply has come.
                ContactManager._Contacts = null;
                bob.Send("say 900001 hello early");
                // The message arrives from Bob even with the contact list cleared.
                Assert.Equal(Bob, Got(MessengerStatus.GetNewMessage, "hello early").endpoints);
            }
        }

        [Fact]
        public void ToAnOfflineUser_KeptByTheServer_DeliveredAtLogin_AlsoBySms()
        {
            // No driver runs, so Bob is offline; no buddy is named, so LogIn waits only for the
            // contact list.
            LogIn();
            _messenger.GetIMManager(Bob).SendMessage("while you were out", false, false);
            _messenger.GetIMManager(Bob).SendMessage("by sms", false, true);
            User bobUser = _server.State.UserByNumber("13900000002");
            // The server keeps both messages for Bob; its state is read under its own lock.
            Assert.True(TestEnv.Until(() => { lock (_server.State) return bobUser.OfflineMessages.Count == 2; }));
            using (UserProcess bob = Driver("13900000002"))
            {
                Assert.True(bob.WaitFor("message GetNewMessage 900001 while you were out"));
                // At Bob's login both kept messages are delivered, the one sent with the last flag
                // set among them.
                Assert.True(bob.WaitFor("message GetNewMessage 900001 by sms"));
            }
        }

        [Fact]
        public void MultiParty_MessageReachesEveryParticipant()
        {
            using (UserProcess bob = Driver("13900000002"))
            using (UserProcess carol = Driver("13900000003"))
            {
                LogIn(Bob, Carol);
                // An array of URIs gives a multi-party session, which starts with Bob alone.
                IMManager im = _messenger.GetIMManager(new[] { Bob });
                // The first message invites (InviteIM) into a temporary group and waits for it.
                im.SendMessage("hello bob", false, false);
                Assert.True(bob.WaitFor("message GetNewMessage 900001 hello bob"));
                im.AddParticipant(Carol);
                // Waits until the server's one temporary group lists Carol, so the next message
                // reaches her too.
                Assert.True(TestEnv.Until(() => { lock (_server.State) return _server.State.TempGroups.Single().Members.ContainsKey(Carol); }));
                im.SendMessage("hello all", false, false);
                Assert.True(bob.WaitFor("message GetNewMessage 900001 hello all"));
                Assert.True(carol.WaitFor("message GetNewMessage 900001 hello all"));
            }
        }

        [Fact]
        public void VoiceCall_AcceptedAndStarted_AutoStarted_Declined_Cancelled_TimedOut()
        {
            using (UserProcess bob = Driver("13900000002"))
            {
                LogIn(Bob);
                IVRManager started = Call(bob, "accept");
                // Start returns 1 for an accepted call, and Alice then gets IVRStart with the
                // call's ID.
                Assert.Equal(1, started.Start());
                Assert.Equal(started._ID, Got(MessengerStatus.IVRStart).IVRID);

                // The sender loop starts a call IVRTIMEOUT (60 s) after it began.
                IVRManager auto = Call(bob, "accept");
                // Backdating the start by 60 s means the timeout has already passed, so the sender
                // loop starts the call by itself.
                auto._StartTime = DateTime.Now.AddSeconds(-60);
                Assert.True(TestEnv.Until(() => { lock (_messages) return _messages.Exists(m => m.Status == MessengerStatus.IVRStart && m.IVRID == auto._ID); }));

                IVRManager declined = Call(bob, "decline");
                // A declined call comes back as IVRCancel with its ID.
                Assert.Equal(declined._ID, Got(MessengerStatus.IVRCancel).IVRID);

                IVRManager cancelled = _messenger.GetIVRManager(new[] { Bob });
                cancelled.Invite();
                // Cancelled before Bob answers; Bob sees IVRCancel from 900001, then IVREnd.
                cancelled.Cancel();
                Assert.True(bob.WaitFor("message IVRCancel 900001"));
                Assert.True(bob.WaitFor("message IVREnd"));

                // Unanswered when its time is up: the waiting leg is cancelled, the call times out.
                IVRManager unanswered = _messenger.GetIVRManager(new[] { Bob });
                unanswered.Invite();
                unanswered._StartTime = DateTime.Now.AddSeconds(-60);
                IMMessengerEventArgs timeout = Got(MessengerStatus.IVRTimeout);
                Assert.Equal(unanswered._ID, timeout.IVRID);
                // The timeout event carries the call's ID and Bob's URI as the leg left waiting.
                Assert.Equal(Bob, timeout.endpoints);
            }
        }

        /// <summary>A voice call to Bob, who answers it (accept or decline).</summary>
        private IVRManager Call(UserProcess p_objBob, string p_strAnswer)
        {
            IVRManager ivr = _messenger.GetIVRManager(new[] { Bob });
            ivr.Invite();
            // The driver's ivr command waits for the invitation to arrive before answering it.
            p_objBob.Send("ivr " + p_strAnswer);
            if (p_strAnswer == "accept")
                Assert.True(TestEnv.Until(() => { lock (_messages) return _messages.Exists(m => m.Status == MessengerStatus.IVROK && m.IVRID == ivr._ID && m.endpoints == Bob); }));
            return ivr;
        }

        [Fact]
        public void File_UploadedAndAnnounced_DownloadedAsSentAndAccepted_CancelledOrRejected_MissingFails()
        {
            // A unique name keeps runs apart in the temp folder and in the folder the download
            // writes to.
            string name = "notes-" + Guid.NewGuid().ToString("N") + ".txt", path = Path.Combine(Path.GetTempPath(), name);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes("a shared file\r\n");
            File.WriteAllBytes(path, bytes);
            try
            {
                using (UserProcess bob = Driver("13900000002"))
                {
                    LogIn(Bob);
                    IMManager im = _messenger.GetIMManager(Bob);
                    // A cancelled transfer is dropped: no upload event, no offer.
                    im.SendFile(Bob, "cancelled.txt", path, bytes.Length, 7);
                    // File ID 7 is cancelled right after SendFile, before any upload event for it.
                    im.CancelFile(7);
                    im.SendFile(Bob, name, path, bytes.Length, 8);
                    ShareContentEventArgs uploaded = Got(ShareContentEventType.UploadOK);
                    Assert.Equal(8, uploaded.fileid);
                    // The driver prints share lines as status, type, file name, Base64 bytes and
                    // URL.
                    Assert.True(bob.WaitFor("share Request " + SendItemType.ShareContentFile + " " + name));
                    bob.Send("download");
                    // The Base64 text proves Bob received exactly the bytes written to the file.
                    Assert.True(bob.WaitFor("share DownloadOK " + SendItemType.ShareContentFile + " " + name + " " + Convert.ToBase64String(bytes)));
                    // The downloader writes the file on the thread pool after it reports the bytes.
                    Assert.True(TestEnv.Until(() => File.Exists(ToolsUtility.DefaultFolderPath + name) && File.ReadAllBytes(ToolsUtility.DefaultFolderPath + name).SequenceEqual(bytes)));
                    // Once Bob downloads the file, Alice gets Accept with the file name and Bob's
                    // URI.
                    ShareContentEventArgs accepted = Got(ShareContentEventType.Accept);
                    Assert.Equal(name, accepted.filename);
                    Assert.Equal(Bob, accepted.uri);
                    im.SendFile(Bob, "turned-down.txt", path, bytes.Length, 10);
                    Assert.True(bob.WaitFor("share Request " + SendItemType.ShareContentFile + " turned-down.txt"));
                    bob.Send("reject");
                    ShareContentEventArgs rejected = Got(ShareContentEventType.Cancel);
                    Assert.Equal("turned-down.txt", rejected.filename);
                    // The Cancel event carries the same URL as the UploadOK event for file ID 10,
                    // tying the rejection to that upload.
                    Assert.Equal(TestEnv.Await(_shares, e => e.StatusType == ShareContentEventType.UploadOK && e.fileid == 10).url, rejected.url);
                    lock (_shares)
                        Assert.DoesNotContain(_shares, e => e.fileid == 7);
                    // A timeout of 0 checks that Bob never announced the cancelled file.
                    Assert.False(bob.WaitFor("share Request " + SendItemType.ShareContentFile + " cancelled.txt", 0));

                    im.SendFile(Bob, "missing.txt", path + ".missing", 1, 9);
                    // A path that does not exist fails the upload of file ID 9 with error code
                    // 4108.
                    Assert.Equal(4108, TestEnv.Await(_shares, e => e.StatusType == ShareContentEventType.UploadFailed && e.fileid == 9).ErrorCode);
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(ToolsUtility.DefaultFolderPath + name);
            }
        }

        [Fact]
        public void VoiceClip_UploadedAndAnnounced_DownloadedAsRecorded()
        {
            string name = "clip-" + Guid.NewGuid().ToString("N") + ".wav", path = Path.Combine(Path.GetTempPath(), name);
            byte[] bytes = { 82, 73, 70, 70, 1, 2, 3, 4 };
            File.WriteAllBytes(path, bytes);
            try
            {
                using (UserProcess bob = Driver("13900000002"))
                {
                    LogIn(Bob);
                    IMManager im = _messenger.GetIMManager(Bob);
                    // Sent with Bob's sid 900002 and file ID 9; Alice's upload event reports the
                    // type VoiceClip.
                    im.SendFile_VoiceClip(Bob, "900002", name, path, bytes.Length, 9);
                    ShareContentEventArgs uploaded = Got(ShareContentEventType.UploadOK);
                    Assert.Equal(SendItemType.VoiceClip, uploaded.type);
                    Assert.Equal(name, uploaded.filename);
                    // Bob sees the clip offered as DownLoadVoiceClipFile, which makes the driver's
                    // download command take the voice-clip path.
                    Assert.True(bob.WaitFor("share Request " + SendItemType.DownLoadVoiceClipFile + " " + name));
                    bob.Send("download");
                    // The event names the folder the clip is written to.
                    Assert.True(bob.WaitFor("share DownloadOK " + SendItemType.DownLoadVoiceClipFile + " " + name + " " + Convert.ToBase64String(bytes) + " " + ToolsUtility.DefaultVoiceClipPath));
                    // Polls because the clip file is written after the event line is printed.
                    Assert.True(TestEnv.Until(() => File.Exists(ToolsUtility.DefaultVoiceClipPath + name)));
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(ToolsUtility.DefaultVoiceClipPath + name);
            }
        }

        [Fact]
        public void ToAnUnknownUri_UserNotFound_WithNoAnswerInTime_SendError()
        {
            using (UserProcess bob = Driver("13900000002"))
            {
                LogIn(Bob);
                // The unknown URI and Bob's session run at once, each later matched by its text.
                _messenger.GetIMManager("sip:999999@zenmevio.test;p=1").SendMessage("anyone?", false, false);
                IMManager im = _messenger.GetIMManager(Bob);
                im.SendMessage("hello bob", false, false);
                Assert.True(bob.WaitFor("message GetNewMessage 900001 hello bob"));
                bob.Send("freeze");
                // Once "frozen" is printed Bob's process is stopped and answers nothing, so the
                // next message gets no reply.
                Assert.True(bob.WaitFor("frozen"));
                im.SendMessage("are you there", false, false);

                // The unknown URI is answered with error code 4332.
                Assert.Equal(4332, Got(MessengerStatus.Error, "anyone?").ErrorCode);
                // The request times out after 20 s; the message is given up after 30 s.
                Assert.Equal(4316, Got(MessengerStatus.Error, "are you there", 30000).ErrorCode);
                // After the Error, SendError gives the message up with the same code 4316 and
                // Bob's URI.
                IMMessengerEventArgs lost = Got(MessengerStatus.SendError, "are you there", 20000);
                Assert.Equal(4316, lost.ErrorCode);
                Assert.Equal(Bob, lost.endpoints);
            }
        }
    }
}
