/*
 * Drives login, subscribe, forced exit, reconnect and presence through the process-wide
 * ManagerInstance.IMCoreNetClient, using a StandInServer created for each test and set as the
 * default web proxy. Every RegistrationStageChanged event is stored in _stages, and Saw polls that
 * list for a given event; TestEnv.LogIn waits for the Running stage. Tests that need a second user
 * start ChatExample.exe through UserProcess and wait for its output lines. Dispose logs out,
 * unhooks the handler and stops the server, which also restores the earlier proxy, so the shared
 * client begins the next test from Initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;
using Zenmevio.Client.IMCore;
using System.Net.Sockets;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;
using Zenmevio.Client.Net.Mcp;
using ZenmevioServer;

namespace Zenmevio.Tests
{
    /// <summary>
    /// Login, logout, subscribe and reconnect through ManagerInstance.IMCoreNetClient against the
    /// stand-in server; a second user runs in a chat example process.
    /// </summary>
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The constructor starts the HTTP and SIPC services on free loopback ports and routes the
        /// client through them.
        /// </summary>
        private readonly StandInServer _server = new StandInServer();
        /// <summary>
        /// Shared by every test; only the handlers and the server belong to this instance.
        /// </summary>
        private readonly NetClient _client = ManagerInstance.IMCoreNetClient;
        private readonly RegistrationManager _registration;
        private readonly List<RegistrationStageEventArgs> _stages = new List<RegistrationStageEventArgs>();

        public LoginTests()
        {
            _registration = _client.GetRegistrationManager();
            // Hooked before any Login, so the first stage change is recorded.
            _registration.RegistrationStageChanged += OnStage;
            // The server looks users up by this number; UnknownNumber overrides it for its own
            // test.
            ToolsUtility._AppConfig.MobileNo = "13900000001";
        }

        public void Dispose()
        {
            _registration.Logout();
            // The registration manager outlives this instance, so the handler must be removed or
            // later tests would keep feeding this list.
            _registration.RegistrationStageChanged -= OnStage;
            _server.Dispose();
        }

        private void OnStage(object sender, RegistrationStageEventArgs e)
        {
            lock (_stages) _stages.Add(e);
        }

        private bool Saw(RegistrationManagerEvent p_enmEvent, int p_intMilliseconds = 20000)
        {
            // Looks for the event anywhere in this instance's list, so the order in which events
            // arrived does not matter.
            return TestEnv.Until(() => { lock (_stages) return _stages.Exists(s => s.RegEvent == p_enmEvent); }, p_intMilliseconds);
        }

        [Fact]
        public void KnownUser_LogsIn_WithProfileAndContacts_ThenLogsOut()
        {
            IMAccountsEventArgs profile = null;
            IMContactEventArgs contacts = null;
            _client.GetAccountsManager().AccountsChanged += (s, e) => { if (e.eventType == Event.GetPersonalInfo) profile = e; };
            _client.GetContactManager().ContactChanged += (s, e) => { if (e.Event == Event.GetContactList) contacts = e; };
            TestEnv.LogIn(_registration);
            // Repeated stage reports collapse; only the order LoginProcess then Running must hold.
            lock (_stages)
                Assert.Equal(new[] { RegistrationStage.LoginProcess, RegistrationStage.Running },
                    _stages.Select(s => s.NextStage).Distinct().ToArray());
            // The first recorded change must start from Initialized, the stage the previous test's
            // Logout leaves.
            Assert.Equal(RegistrationStage.Initialized, _stages[0].PreviousStage);
            User alice = _server.State.UserByNumber("13900000001");
            Assert.Equal(alice.Uri, ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri);
            Assert.Equal(1, alice.SignIns); // a successful sign-in is reported, not sent again

            // The profile and the contact list arrive by events after the login runs, so poll for
            // both.
            Assert.True(TestEnv.Until(() => profile != null && contacts != null));
            Assert.Equal("Alice", ToolsUtility._MyUserInfoConfig.userInfo.contact._nickName);
            // Both sides are sorted, so the order in which the server stores buddies does not
            // matter.
            Assert.Equal(alice.Buddies.Select(b => b.Uri).OrderBy(u => u), ContactManager._Contacts.GetUserInfoArray().Select(u => u.contact._Uri).OrderBy(u => u));
            // The group with id "-1" is left out; the remaining names must be exactly these two.
            Assert.Equal(new[] { "Colleagues", "Friends" }, ContactManager._Contacts.GroupList.Values.Cast<Group>().Where(g => g.id != "-1").Select(g => g.name).OrderBy(n => n));

            _registration.Logout();
            Assert.Equal(RegistrationStage.Initialized, _registration.RegistrationStage);
            Assert.True(Saw(RegistrationManagerEvent.Logouted));
        }

        [Fact]
        public void UnknownNumber_IsSubscribed_ThenLogsIn()
        {
            // A number the users file lacks, so the server asks for a subscription.
            ToolsUtility._AppConfig.MobileNo = "13900000077";
            _registration.Login();
            Assert.True(Saw(RegistrationManagerEvent.SubscribeNeeded));
            Assert.Equal(RegistrationStage.SubscribeProcess, _registration.RegistrationStage);
            // The server must store the given nickname on the new user, as checked below.
            _registration.Subscribe("Dave", GenderType.Boy);
            // The subscription and the login after it can take up to 60 s.
            Assert.True(TestEnv.Until(() => _registration.RegistrationStage == RegistrationStage.Running, 60000));
            User dave = _server.State.UserByNumber("13900000077");
            Assert.Equal(dave.Uri, ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri);
            Assert.Equal("Dave", dave.Profile["nickname"]);
        }

        [Fact]
        public void NoServer_GivesGetConfigError()
        {
            // A proxy port nothing listens on, as a client whose server is not running.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            // Binding and then stopping the listener leaves a loopback port that refuses
            // connections.
            closed.Start();
            // This replaces the proxy the server set; _server.Dispose restores the one that was in
            // place before the server started.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + closed.LocalEndpoint);
            closed.Stop();
            _registration.Login();
            // With the config request failing, the stage must end in Error.
            Assert.True(Saw(RegistrationManagerEvent.GetConfigError, 60000));
            Assert.Equal(RegistrationStage.Error, _registration.RegistrationStage);
        }

        [Fact]
        public void SameNumberElsewhere_ForcesThisLoginOut()
        {
            TestEnv.LogIn(_registration);
            // Same number as this client, so the server signs this login out once the other
            // process is running.
            using (var elsewhere = new UserProcess(_server, "ChatExample.exe", "13900000001", "--seconds", "20"))
            {
                // ChatExample prints "stage Running" when its own login completes.
                Assert.True(elsewhere.WaitFor("stage Running"));
                Assert.True(Saw(RegistrationManagerEvent.ForceExited));
                Assert.Equal(RegistrationStage.Initialized, _registration.RegistrationStage);
            }
        }

        [Fact]
        public void DroppedConnection_RegistersAgain_AlsoAfterTheServerRestarts()
        {
            TestEnv.LogIn(_registration);
            // Stopping only SIPC drops the connection while the HTTP side keeps serving.
            _server.Sipc.Stop();
            Assert.True(Saw(RegistrationManagerEvent.ReConnectStarted));
            Assert.Equal(RegistrationStage.ReConnProcess, _registration.RegistrationStage);
            // Restarted over the same State, so the credential issued before is still known.
            _server.RestartSipc();
            // RECONNECT_TIMEOUT is in seconds, and 10 s are added to allow for the retry itself.
            Assert.True(TestEnv.Until(() => _registration.RegistrationStage == RegistrationStage.Running, (ApplicationConst.RECONNECT_TIMEOUT + 10) * 1000));
            // The server must again hold presence "400" for this user.
            Assert.Equal("400", _server.State.UserByNumber("13900000001").Presence);

            // A restarted server has forgotten the credential: the client signs in again.
            _server.Restart();
            Assert.True(TestEnv.Until(() => _registration.RegistrationStage == RegistrationStage.ReConnProcess));
            // A wider margin, because the client also signs in again over HTTP.
            Assert.True(TestEnv.Until(() => _registration.RegistrationStage == RegistrationStage.Running, (ApplicationConst.RECONNECT_TIMEOUT + 20) * 1000));
            Assert.Equal("400", _server.State.UserByNumber("13900000001").Presence);
        }

        [Fact]
        public void RefusedRegister_GivesRegError_ThenLogsInAgain()
        {
            // A fresh state loaded from the users file knows no credential issued by the running
            // HTTP side, so the register is refused.
            _server.RestartSipc(StandInServer.LoadState(_server.State.HttpEndPoint, _server.State.SipcEndPoint));
            _registration.Login();
            Assert.True(Saw(RegistrationManagerEvent.RegError));
            Assert.Equal(RegistrationStage.Error, _registration.RegistrationStage);
            // Back to the server's own state, so the next login registers.
            _server.RestartSipc();
            TestEnv.LogIn(_registration);
        }

        [Fact]
        public void PresenceAndLogout_ReachALoggedInBuddy()
        {
            // Bob runs for 40 s, long enough for the whole presence exchange.
            using (var bob = new UserProcess(_server, "ChatExample.exe", "13900000002", "--seconds", "40"))
            {
                Assert.True(bob.WaitFor("stage Running"));
                var seen = new List<UserInfo>();
                // The contact list is kept only while someone listens to its changes, as a UI does.
                _client.GetContactManager().ContactChanged += (s, e) => { };
                // Collects every user whose presence changed; the handler runs off the test
                // thread, so it locks the list.
                _client.GetContactManager().PresenceChanged += (s, e) => { lock (seen) seen.AddRange(e.TargetUserInfoList); };
                TestEnv.LogIn(_registration);
                // Bob's Sid is 900002; wait until he is seen online.
                Assert.True(TestEnv.Until(() => { lock (seen) return seen.Any(u => u.contact._Sid == "900002" && u.contact._statuType == StatusType.Online); }));
                // Bob prints this client's Sid, 900001, followed by the StatusType name.
                Assert.True(bob.WaitFor("presence 900001 " + StatusType.Online));
                // Busy, set here, must reach Bob as a presence change.
                _client.GetAccountsManager().SetPresence(StatusType.Busy, "");
                Assert.True(bob.WaitFor("presence 900001 " + StatusType.Busy));
                _registration.Logout();
                // Logout must reach Bob as OffLine.
                Assert.True(bob.WaitFor("presence 900001 " + StatusType.OffLine));
            }
        }
    }
}
