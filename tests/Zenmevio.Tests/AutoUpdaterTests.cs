/*
 * Drives the auto-updater on real folders under the application path: parsing and writing version
 * descriptions, comparing them, updating, rolling back, starting and killing processes, caching
 * versions and emptying its work folders. xUnit builds a new instance for every test, so the
 * constructor installs core.dll and ui.dll at 2.4 and saves a matching local description before
 * each one, and Dispose removes the install folder and the updater's output afterwards. Part and
 * Describe build description XML as text, DescriptionHandler saves and compares it, and
 * UpdateHandler and RollbackHandler act on it, reporting captions through Show into _messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using Zenmevio.Client.Mobile.AutoUpdater.Common;

namespace Zenmevio.Tests
{
    /// <summary>A component action: ActionHandler loads this assembly from the install folder.</summary>
    public class UpdaterActions
    {
        /// <summary>
        /// Static because the updater creates its own instance of this type by reflection, so the
        /// test cannot hand it a list; tests that read it clear it first.
        /// </summary>
        public static List<string> Steps = new List<string>();
        /// <summary>
        /// Appends the action's parameter text and reports success; the rollback test names a
        /// method Missing instead, which makes ui.dll's update fail.
        /// </summary>
        public bool Record(string p_strStep) { Steps.Add(p_strStep); return true; }
    }

    /// <summary>The install folder is CommonTools.strApplicationPath: the test output folder.</summary>
    public class AutoUpdaterTests : IDisposable
    {
        /// <summary>
        /// Parse input with two components, sizes 100 and 200 in C_S; the round-trip test reads
        /// ui.dll's 200 back, and the comparison test strips ui.dll's C_S to get a description that
        /// does not parse.
        /// </summary>
        const string Description =
            "<SP S_I=\"IM\" S_V=\"2.5\" S_U=\"http://127.0.0.1/\" S_S=\"300\" S_CV=\"2.1\" S_A=\"0\">" +
            "<CS><C C_N=\"core.dll\" C_V=\"2.5\" C_P=\"core.dll\" C_U=\"u1\" C_S=\"100\" C_A=\"1\" />" +
            "<C C_N=\"ui.dll\" C_V=\"2.4\" C_P=\"ui.dll\" C_U=\"u2\" C_S=\"200\" C_A=\"0\" /></CS></SP>";

        /// <summary>
        /// Folder names are appended without a separator, so this path has to end in one.
        /// </summary>
        static readonly string App = CommonTools.strApplicationPath;
        /// <summary>
        /// Taken before the constructor switches culture, so Dispose can put back the culture other
        /// tests run under.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        readonly List<string> _messages = new List<string>();

        public AutoUpdaterTests()
        {
            // Captions are compared with English text such as "The update succeeded.", so every
            // test runs under en-US.
            CultureInfo.CurrentCulture = new CultureInfo("en-US"); // the captions' culture
            Directory.CreateDirectory(App + "UpdaterApp");
            Directory.CreateDirectory(App + "LiveUpdate");
            // The file contents name the installed versions; the update and rollback tests read
            // them back to see which copy sits in the install folder.
            File.WriteAllText(App + "UpdaterApp\\core.dll", "core 2.4");
            File.WriteAllText(App + "UpdaterApp\\ui.dll", "ui 2.4");
            // Baseline for every comparison: version 2.4, compatible 2.0, status "0", both
            // components at 2.4 with size 1.
            DescriptionHandler.blnSaveAsLocalVersionDescription(Describe("2.4", "2.0", "0",
                Part("core.dll", "2.4", 1, "0"), Part("ui.dll", "2.4", 1, "0")));
        }

        public void Dispose()
        {
            Directory.Delete(App + "UpdaterApp", true);
            // What the updater made: LiveUpdate also holds the install folder's own data files.
            foreach (string strPath in Directory.GetDirectories(App + "LiveUpdate"))
                Directory.Delete(strPath, true);
            // Only version description files are removed, keeping the other data files LiveUpdate
            // holds.
            foreach (string strPath in Directory.GetFiles(App + "LiveUpdate", "*Version*.xml"))
                File.Delete(strPath);
            CultureInfo.CurrentCulture = _culture;
        }

        /// <summary>
        /// One component element: name, version, size and status fill C_N, C_V, C_S and C_A, the
        /// path lies under UpdaterApp, and p_strActions becomes its child elements, which is how
        /// the tests attach pre- and post-actions.
        /// </summary>
        static string Part(string p_strName, string p_strVersion, int p_intSize, string p_strStatus, string p_strActions = "") =>
            $"<C C_N=\"{p_strName}\" C_V=\"{p_strVersion}\" C_P=\"0x999\\UpdaterApp\\{p_strName}\" C_U=\"http://127.0.0.1/{p_strName}\" " +
            $"C_S=\"{p_intSize}\" C_A=\"{p_strStatus}\">{p_strActions}</C>";

        /// <summary>
        /// Wraps the parts in a whole description with its version, compatible version and status,
        /// S_S fixed at 9, and parses it from UTF-8 bytes as a file would be read.
        /// </summary>
        static VersionDescription Describe(string p_strVersion, string p_strCompatible, string p_strStatus, params string[] p_aParts) =>
            new VersionDescription(new MemoryStream(Encoding.UTF8.GetBytes(
                $"<SP S_I=\"IM\" S_V=\"{p_strVersion}\" S_U=\"http://127.0.0.1/\" S_S=\"9\" S_CV=\"{p_strCompatible}\" S_A=\"{p_strStatus}\"><CS>" +
                string.Concat(p_aParts) + "</CS></SP>")));

        /// <summary>
        /// Matches the callback the update and rollback handlers take; progress is ignored and null
        /// messages skipped, so _messages holds captions in the order shown.
        /// </summary>
        void Show(string p_strMessage, int p_intProgress) { if (p_strMessage != null) _messages.Add(p_strMessage); }

        [Fact]
        public void VersionDescription_RoundTripsThroughToXml()
        {
            var parsed = new VersionDescription(new MemoryStream(Encoding.UTF8.GetBytes(Description)));
            var buffer = new MemoryStream();
            // ToXml writes into the buffer; parsing those bytes again checks that every asserted
            // field survives the write.
            Assert.True(parsed.ToXml(buffer));
            var again = new VersionDescription(new MemoryStream(buffer.ToArray()));

            // Traced from Description: S_V 2.5, S_CV 2.1, two C elements, and the second one is
            // ui.dll at 2.4 with size 200.
            Assert.Equal(2.5, again.dblVersion);
            Assert.Equal(2.1, again.dblCompatibleVersion);
            Assert.Equal(2, again.objComponents.intCount);
            Assert.Equal("ui.dll", again.objComponents[1].strName);
            Assert.Equal(2.4, again.objComponents[1].dblVersion);
            Assert.Equal(200, again.objComponents[1].dblSize);
        }

        [Fact]
        public void Compare_ListsChangedComponentsNotYetDownloaded_WithSpaceNeeded()
        {
            // help.dll is new and already in the buffer, marked by its downloader (C_A = UpdateAvailable)
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "help.dll", "help 2.5");
            // Against the 2.4 baseline: core.dll moves to 2.5 with size 3, ui.dll keeps 2.4, and
            // help.dll is new with size 4 and status "3" while its file already sits in the
            // buffer.
            DescriptionHandler.blnSaveAsNewVersionDescription(Describe("2.5", "2.1", "0",
                Part("core.dll", "2.5", 3, "0"), Part("ui.dll", "2.4", 1, "0"), Part("help.dll", "2.5", 4, "3")));

            Assert.True(DescriptionHandler.blnCompareVersionDescription(out CompareResult result));
            Assert.Equal(CompareResult.SuggestedUpdate, result);
            // ui.dll is left out because its version is unchanged, help.dll because it is marked
            // as downloaded, leaving core.dll.
            Assert.Equal(new[] { "core.dll" }, DescriptionHandler.objNewVersionDescription.objGetComponentDownlaodList().Select(c => c.strName));
            // 3 is core.dll's size alone; help.dll's 4 is not counted because it needs no
            // download.
            Assert.Equal(3, DescriptionHandler.dblGetSpaceNeededInKByteForDownload());
            // 1 is the size the local description gives the one component to be replaced.
            Assert.Equal(1, DescriptionHandler.dblGetSpaceNeededForBackup());
            // More than 4 KB must be free: 3 to download plus 1 to back up.
            Assert.True(CommonTools.dblAvailableSpaceInKByte(App) > 4);
            var saved = new VersionDescription(File.OpenRead(CommonTools.strNewVersionDescriptionFilePath));
            // The comparison writes the new description back to its file with core.dll marked
            // ForeceUpdateNeeded, so it is read from disk rather than from memory.
            Assert.Equal(UpdateStatus.ForeceUpdateNeeded, saved.objComponents["core.dll"].enmUpdateStatus);
        }

        [Fact]
        public void Compare_LocalDescriptionThatDoesNotParse_ForcesAFullUpdate_NewOneStartsNone()
        {
            // The handler reads a description file at its first use.
            void Forget(string p_strField) => typeof(DescriptionHandler).GetField(p_strField, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Cut off inside an attribute, so the local description cannot be parsed.
            File.WriteAllText(CommonTools.strLocalVersionDescriptionFilePath, "<SP S_I=");
            // Clears the cached description held in a private static field, so the next use reads
            // the broken file; otherwise the copy loaded in the constructor would still be used.
            Forget("_objLocalVersionDescription");
            DescriptionHandler.blnSaveAsNewVersionDescription(Describe("2.5", "2.1", "0", Part("core.dll", "2.5", 3, "0"), Part("ui.dll", "2.4", 1, "0")));

            Assert.True(DescriptionHandler.blnCompareVersionDescription(out CompareResult result));
            // With no readable local description the result is ForeceUpdate and both components
            // are listed, even ui.dll whose version 2.4 has not changed.
            Assert.Equal(CompareResult.ForeceUpdate, result);
            Assert.Equal(2, DescriptionHandler.objNewVersionDescription.objGetComponentDownlaodList().Length);

            // A new description with a component's size left out is not half read.
            File.WriteAllText(CommonTools.strNewVersionDescriptionFilePath, Description.Replace(" C_S=\"200\"", ""));
            Forget("_objNewVersionDescription");
            // Removing one C_S makes the comparison return false rather than work from a partly
            // read description.
            Assert.False(DescriptionHandler.blnCompareVersionDescription(out result));
        }

        [Fact]
        public void Update_ReplacesDownloadedComponent_KeepsBackup_RunsActions_ShowsCaptions()
        {
            // Steps is static and outlives earlier tests.
            UpdaterActions.Steps.Clear();
            // 2048 characters of 'n' make a 2 KB file, told apart from the installed "core 2.4" by
            // size.
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "core.dll", new string('n', 2048));
            string strActions =
                "<C_P_A C_P_A_A=\"Zenmevio.Tests.dll\" C_P_A_T=\"Zenmevio.Tests.UpdaterActions\" C_P_A_M=\"Record\"><C_P_A_P>pre core</C_P_A_P></C_P_A>" +
                "<C_T_A C_T_A_A=\"Zenmevio.Tests.dll\" C_T_A_T=\"Zenmevio.Tests.UpdaterActions\" C_T_A_M=\"Record\"><C_T_A_P>post core</C_T_A_P></C_T_A>";
            // core.dll carries status "3" and a pre- and a post-action, each calling
            // UpdaterActions.Record in this test assembly with its parameter text.
            DescriptionHandler.blnSaveAsNewVersionDescription(Describe("2.5", "2.1", "3",
                Part("core.dll", "2.5", 2, "3", strActions), Part("ui.dll", "2.4", 1, "0")));

            Assert.True(new UpdateHandler(Show).blnUpdateSoftware(DescriptionHandler.objNewVersionDescription));
            // 2 KB shows the buffered file replaced the installed one.
            Assert.Equal(2, CommonTools.GetFileSizeInKByte(App + "UpdaterApp\\core.dll"));
            // The replaced 2.4 file is moved into the backup folder rather than deleted.
            Assert.Equal("core 2.4", File.ReadAllText(CommonTools.strBackupFolderPath + "core.dll"));
            // The pre-action runs before the component is replaced, the post-action after it.
            Assert.Equal(new[] { "pre core", "post core" }, UpdaterActions.Steps);
            Assert.Contains("Updating core.dll", _messages);
            Assert.Equal("The update succeeded.", _messages.Last());
        }

        [Fact]
        public void Rollback_AfterAComponentFails_RestoresBackupsAndKeepsFilesNotReplaced()
        {
            // core.dll is replaced (backed up); ui.dll's pre-action fails before anything of it is replaced
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "core.dll", "core 2.5");
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "ui.dll", "ui 2.5");
            string strFailingAction = "<C_P_A C_P_A_A=\"Zenmevio.Tests.dll\" C_P_A_T=\"Zenmevio.Tests.UpdaterActions\" C_P_A_M=\"Missing\"></C_P_A>";
            // Both components are to be updated; ui.dll's pre-action names a method UpdaterActions
            // does not have.
            DescriptionHandler.blnSaveAsNewVersionDescription(Describe("2.5", "2.1", "3", Part("core.dll", "2.5", 1, "3"), Part("ui.dll", "2.5", 1, "3", strFailingAction)));

            // The update stops at ui.dll and reports failure with its caption as the last message.
            Assert.False(new UpdateHandler(Show).blnUpdateSoftware(DescriptionHandler.objNewVersionDescription));
            Assert.Equal("Updating ui.dll failed.", _messages.Last());
            // core.dll came first, so it is already replaced when ui.dll fails, which gives the
            // rollback something to restore.
            Assert.Equal("core 2.5", File.ReadAllText(App + "UpdaterApp\\core.dll"));
            // The rollback is given both descriptions, the local one as the target state.
            Assert.True(new RollbackHandler(Show).blnRollBackSoftware(DescriptionHandler.objLocalVersionDescription, DescriptionHandler.objNewVersionDescription));
            Assert.Equal("core 2.4", File.ReadAllText(App + "UpdaterApp\\core.dll"));
            // ui.dll was never replaced, so it keeps its installed content through the rollback.
            Assert.Equal("ui 2.4", File.ReadAllText(App + "UpdaterApp\\ui.dll"));
            Assert.Equal("The rollback finished.", _messages.Last());
        }

        [Fact]
        public void ProcessDealer_StartsWithParameters_AndKillsByName()
        {
            // A copy of /bin/sleep under its own name lets the test find and kill it by name
            // without touching any other sleep process.
            string strExe = CommonTools.GetFolderPath(SystemSpecialFolder.Windows) + "/zvupdsleep";
            File.Copy("/bin/sleep", strExe, true);
            try
            {
                // ProcessDealer reads its arguments as KEY="value" strings; PARAMETERS 30 keeps
                // the process alive for 30 seconds, long enough to find and kill it.
                Assert.True(new ProcessDealer().CreateProcess("FILEPATH=\"0x24\\zvupdsleep\"", "PARAMETERS=\"30\""));
                Process started = Process.GetProcesses().Single(p => p.ProcessName == "zvupdsleep");
                // /proc cmdline separates arguments with NUL bytes, so a command line ending in
                // the program name, NUL, "30", NUL shows 30 reached the process as one argument.
                Assert.EndsWith("zvupdsleep\030\0", File.ReadAllText("/proc/" + started.Handle + "/cmdline"));

                Assert.True(new ProcessDealer().KillProcess("PROCESSNAME=\"zvupdsleep\""));
                // Until polls because the process may still be listed for a moment after being
                // killed.
                Assert.True(TestEnv.Until(() => !Process.GetProcesses().Any(p => p.ProcessName == "zvupdsleep")));
            }
            finally { File.Delete(strExe); }
        }

        [Fact]
        public void VersionCache_SavedVersions_AreReadAtTheNextStart()
        {
            // Saves 2.6 and 2.5 as the cached major and minor versions.
            CommonTools.SaveVersion(2.6, 2.5);
            // A new AppDomain with the same setup loads CommonTools afresh, so its static values
            // come from the saved cache and not from this domain's memory.
            AppDomain next = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static ReadVersionCache inside the new domain; the values
                // come back through SetData and GetData as doubles.
                next.DoCallBack(ReadVersionCache);
                Assert.Equal(2.6, (double)next.GetData("major"));
                Assert.Equal(2.5, (double)next.GetData("minor"));
            }
            finally { AppDomain.Unload(next); }
        }

        static void ReadVersionCache()
        {
            AppDomain.CurrentDomain.SetData("major", CommonTools.dblMajorVersion);
            AppDomain.CurrentDomain.SetData("minor", CommonTools.dblMinorVersion);
        }

        [Fact]
        public void CleanUp_EmptiesBufferBackupAndTrash()
        {
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "a.dll", "a");
            File.WriteAllText(CommonTools.strBackupFolderPath + "b.dll", "b");
            File.WriteAllText(CommonTools.strTrashFolderPath + "c.dll", "c");

            // Each call empties one of the three folders filled above, checked with one assertion
            // per folder.
            CommonTools.CleanUpDownloadBuffer();
            CommonTools.CleanUpBackupFolder();
            CommonTools.EmptyTrash();
            Assert.Empty(Directory.GetFiles(CommonTools.strDownloadBufferFolderPath));
            Assert.Empty(Directory.GetFiles(CommonTools.strBackupFolderPath));
            Assert.Empty(Directory.GetFiles(CommonTools.strTrashFolderPath));
        }
    }
}
