/*
 * Calls the device utilities (notification, LED, backlight, GPRS provisioning, network monitor,
 * camera, file dialog) over the native device library, which records each call as a line in log
 * files under Root, and compares those lines with what the calls should have done. Log remembers
 * how long a file was when it was created, so a test reads only the lines written after that point
 * even though the files are shared. Some calls complete on other threads, so tests poll with
 * TestEnv.Until before comparing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Tests
{
    /// <summary>Device jobs over the native stand-in (stubs/devicelib): what it recorded under its root.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// DEVICELIB_ROOT is used when set and not empty, otherwise /tmp/devicelib; the native
        /// library has to write its logs to the same folder.
        /// </summary>
        static readonly string Root = Environment.GetEnvironmentVariable("DEVICELIB_ROOT") is string r && r != "" ? r : "/tmp/devicelib";

        /// <summary>The lines a log of the stand-in gets from here on.</summary>
        class Log
        {
            readonly string _path;
            readonly long _start;
            public Log(string name)
            {
                _path = Path.Combine(Root, name);
                // A file that does not exist yet starts at 0, so all of its later lines count.
                _start = File.Exists(_path) ? new FileInfo(_path).Length : 0;
            }
            public string[] Lines()
            {
                // No file means nothing has been recorded, returned as an empty array.
                if (!File.Exists(_path)) return new string[0];
                // FileShare.ReadWrite lets the file be opened while the native library may still
                // hold it open for writing.
                using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Position = _start;
                    // Empty entries are dropped, so the trailing newline adds no empty last line.
                    return new StreamReader(stream).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }

        public DeviceTests()
        {
            // The utilities read the application configuration, which has to exist before any of
            // them runs.
            TestEnv.EnsureAppConfig();
        }

        [Fact]
        public void MsgNotify_ShakePlayAndBeep_LightsBacklightVibratesHalfASecondAndBeeps()
        {
            var log = new Log("device.log");
            Assert.True(MsgNotify.ShakePlay());
            MsgNotify.SoundPlay(64);
            // Vibration is switched off later on another thread, so the test waits for that line
            // before comparing the whole sequence.
            Assert.True(TestEnv.Until(() => log.Lines().Contains("Vibrate off")));
            // Order asserted: backlight event, vibration on, the beep with the value passed to
            // SoundPlay, vibration off.
            Assert.Equal(new[] { "Event BackLightChangeEvent set", "Vibrate on", "MessageBeep 64", "Vibrate off" }, log.Lines());
        }

        [Fact]
        public void Led_OnAndBlink_EachSwitchedOffAfterHalfASecond()
        {
            // The LED the install folder names (LiveUpdate), on the stand-in's one LED.
            var log = new Log("device.log");
            var led = new Led();
            Assert.Equal(1, led.Count);
            led.SetLedStatus(0, Led.LedState.On);
            // Two lines: the LED switched on and, later, off again.
            Assert.True(TestEnv.Until(() => log.Lines().Length == 2));
            led.SetLedStatus(0, Led.LedState.Blink);
            // Blink adds its own pair, making four lines in all.
            Assert.True(TestEnv.Until(() => log.Lines().Length == 4));
            Assert.Equal(new[] { "LED 0 on", "LED 0 off", "LED 0 blink", "LED 0 off" }, log.Lines());
        }

        [Fact]
        public void BackLight_KeepAwake_ResetsIdleTimerUntilDisabled()
        {
            var log = new Log("device.log");
            // Set before the thread starts, so KeepAwake sees the flag enabled.
            BackLight._IsKeepAwake = true;
            new Thread(BackLight.KeepAwake) { IsBackground = true }.Start();
            Assert.True(TestEnv.Until(() => log.Lines().Length > 0));
            BackLight.DisableKeepAwake();
            // One idle-timer reset is expected by the time the flag is cleared, and
            // DisableKeepAwake leaves _IsKeepAwake false.
            Assert.Equal(new[] { "SystemIdleTimerReset" }, log.Lines());
            Assert.False(BackLight._IsKeepAwake);
        }

        [Fact]
        public void GprsProvisioning_CmnetAndCmwap_DocumentsReachTheStore_CmwapPreferred()
        {
            var store = new Log("provisioning.log");
            Assert.True(GPRSConfig.blnOneStepCofnigCMNETToInetnetConn(out string error), error);
            Assert.True(NetworkMonitor.CreateGPRSConnConfig());

            string[] docs = store.Lines();
            // Five documents in this order: removal of FetionNetConn, the CMNET connection, the
            // CMWAP connection, then the HTTP and WAP proxies.
            Assert.Equal(5, docs.Length);
            Assert.Contains("<nocharacteristic type=\"FetionNetConn\"/>", docs[0]);
            XmlDocument cmnet = Load(docs[1]);
            // The CMNET connection points at the internet connection ID, written in braces.
            Assert.Equal("{" + GPRSConfig.strInternetConnID + "}", Parm(cmnet, "DestId"));
            Assert.Equal("CMNET", Parm(cmnet, "GPRSInfoAccessPointName"));
            XmlDocument cmwap = Load(docs[2]);
            // The CMWAP connection is found as the characteristic holding a Phone parm, and its
            // type must equal the exact name string given.
            Assert.Equal("移动飞信(GPRS)", cmwap.SelectSingleNode("//characteristic[parm[@name='Phone']]").Attributes["type"].Value);
            Assert.Equal("cmwap", Parm(cmwap, "GPRSInfoAccessPointName"));
            Assert.Equal(GPRSConfig.strCMWAPHttpProxy, Parm(Load(docs[3]), "Proxy"));
            Assert.Equal(GPRSConfig.strCMWAPWapProxy, Parm(Load(docs[4]), "Proxy"));
            // Processing the CMWAP document returns it unchanged.
            Assert.Equal(docs[2], ConfigurationManager.ProcessConfigXml(docs[2], ConfigXmlFlags.Process)); // the result document

            // CMWAP made the preferred connection of its destination: the others of it are disabled.
            Assert.True(GPRSConfig.blnAddNewAPNConnConfiguration("OtherWorkConn", "cmwap", GPRSConfig.strMyWorkConnID, out error), error);
            // The extra cmwap connection on the work destination starts enabled.
            Assert.Equal(1, Enabled("OtherWorkConn"));
            Assert.True(NetworkMonitor.ApplyConfig(out error), error);
            // Applying the configuration disables the other connection of that destination while
            // both Fetion connections stay enabled.
            Assert.Equal(0, Enabled("OtherWorkConn"));
            Assert.Equal(1, Enabled("FetionWapConn18AD"));
            Assert.Equal(1, Enabled("FetionNetConn"));
            Assert.True(GPRSConfig.blnOneStepConfigCMWAPToMyWorkConn(out error), error);
        }

        static int Enabled(string connection)
        {
            // Where the connection keys live depends on whether the OS major version is 5.
            string connections = (Environment.OSVersion.Version.Major == 5 ? "Comm" : "SOFTWARE\\Microsoft") + "\\ConnMgr\\Providers\\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\\Connections";
            return (int)Registry.LocalMachine.OpenSubKey(connections).OpenSubKey(connection).GetValue("Enabled");
        }

        static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        static string Parm(XmlDocument doc, string name)
        {
            // Returns the value attribute of the first parm with that name anywhere in the
            // document.
            return doc.SelectSingleNode("//parm[@name='" + name + "']").Attributes["value"].Value;
        }

        [Fact]
        public void NetworkMonitor_WithoutOperatorSim_StopsWithoutConnecting()
        {
            var changes = new List<ConnStatus>();
            // Events may come from the monitor's thread, so the list is locked on both sides.
            NetowkMonitorEventHandler handler = (manager, e) => { lock (changes) changes.Add(e.ConnectionStatus); };
            NetworkMonitor.OnConnStatusChange += handler;
            try
            {
                Assert.False(ToolsUtility.IsSELMELIN_SIM);
                NetworkMonitor.Activate();
                // Long enough for a first pass to report, which is what an operator SIM would make
                // happen.
                Thread.Sleep(1500); // with an operator SIM the first pass reports at once
                Assert.Empty(changes);
                Assert.Equal(ConnStatus.Disconnected, NetworkMonitor.ConnStatus);

                NetworkMonitor.DeActivate();
                // After DeActivate both status properties read Disconnected and no change event
                // was raised.
                Assert.Equal(ConnectionStatus.Disconnected, NetworkMonitor.ConnectionStatus);
                Assert.Empty(changes);
            }
            finally { NetworkMonitor.OnConnStatusChange -= handler; }
        }

        [Fact]
        public void Camera_NoCameraOnTheDevice_CaptureDoesNothingAndTheShellDialogFails()
        {
            var camera = new Camera();
            bool captured = false;
            camera.CaptureCompleted += (sender, e) => captured = true;
            // With no camera, Capture returns without raising CaptureCompleted.
            camera.Capture(Path.GetTempPath());
            Assert.False(captured);
            Assert.False(Camera.IsHaveCamera());

            var shcc = new PInvokeLib.SHCAMERACAPTURE { szFile = "old.jpg", pszInitialDir = "\\My Documents", pszTitle = "Photo" };
            Assert.Throws<InvalidOperationException>(() => PInvokeLib.ShowCameraDialog(null, shcc));
            // The failed dialog clears szFile to an empty string.
            Assert.Equal("", shcc.szFile);
        }

        [Fact]
        public void OpenFileDialogEx_ReturnsTheConfiguredFile()
        {
            // A unique name keeps runs apart in the shared temp folder.
            string file = Path.Combine(Path.GetTempPath(), "pick" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(file, new byte[100]);
            // The native library returns the file this variable names as the dialog's choice.
            Environment.SetEnvironmentVariable("DEVICELIB_OPEN_FILE", file);
            try
            {
                var dialog = new PInvokeLib.OpenFileDialogEx(null, true);
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal(file, dialog.FileName);
            }
            finally
            {
                // Cleared so later tests see no configured file.
                Environment.SetEnvironmentVariable("DEVICELIB_OPEN_FILE", null);
                File.Delete(file);
            }
        }
    }
}
