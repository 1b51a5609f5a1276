/*
 * Runs one update cycle end to end inside a throwaway folder. It writes a local description at
 * version 1.0, a new description at 1.1 and a 1.1 client.exe in the download buffer. It then
 * compares the two descriptions and marks the components to download as available. Finally it
 * either saves the new description as local or rolls back, and prints the resulting version and
 * file text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Zenmevio.Client.Mobile.AutoUpdater.Common;

/// <summary>
/// Runs the auto-updater over a temporary install folder: compares the local and the new version
/// description, takes the component waiting in the download buffer, updates and prints the installed version.
/// </summary>
class UpdaterExample
{
    /// <summary>
    /// The same template serves both descriptions, which differ only in the two version attributes.
    /// Each holds the single component client.exe.
    /// </summary>
    static string Describe(string p_strVersion, string p_strComponentVersion) =>
        $"<SP S_I=\"IM\" S_V=\"{p_strVersion}\" S_U=\"http://127.0.0.1/\" S_S=\"1\" S_CV=\"1.0\" S_A=\"0\"><CS>" +
        $"<C C_N=\"client.exe\" C_V=\"{p_strComponentVersion}\" C_P=\"0x999\\client.exe\" C_U=\"http://127.0.0.1/client.exe\" C_S=\"1\" C_A=\"0\" /></CS></SP>";

    /// <summary>
    /// The progress value is ignored, and null messages print nothing.
    /// </summary>
    static void Show(string p_strMessage, int p_intProgress)
    {
        if (p_strMessage != null) Console.WriteLine("  " + p_strMessage);
    }

    static void Main()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); // the captions' culture
        // The shipped path is kept for copying the captions, because the next line repoints the
        // application path at the temporary folder.
        string strShipped = CommonTools.strApplicationPath;
        // The trailing "/" lets later paths be built by plain string concatenation. The "N" format
        // gives 32 hex digits, so each run gets its own folder.
        string strInstall = Path.Combine(Path.GetTempPath(), "UpdaterExample-" + Guid.NewGuid().ToString("N")) + "/";
        CommonTools.strApplicationPath = strInstall;
        try
        {
            Directory.CreateDirectory(strInstall + "LiveUpdate");
            File.Copy(strShipped + "AutoUpdaterCaptions.xml", strInstall + "AutoUpdaterCaptions.xml");
            File.WriteAllText(strInstall + "client.exe", "client 1.0");
            File.WriteAllText(CommonTools.strLocalVersionDescriptionFilePath, Describe("1.0", "1.0"));
            File.WriteAllText(CommonTools.strNewVersionDescriptionFilePath, Describe("1.1", "1.1"));
            File.WriteAllText(CommonTools.strDownloadBufferFolderPath + "client.exe", "client 1.1");

            // enmResult receives the comparison outcome. The returned bool is not used.
            DescriptionHandler.blnCompareVersionDescription(out CompareResult enmResult);
            VersionDescription objNew = DescriptionHandler.objNewVersionDescription;
            Component[] aDownload = objNew.objGetComponentDownlaodList();
            Console.WriteLine($"compare: {enmResult}; download {string.Join(", ", aDownload.Select(c => c.strName))}: " +
                $"{DescriptionHandler.dblGetSpaceNeededInKByteForDownload()} K, backup {DescriptionHandler.dblGetSpaceNeededForBackup()} K, " +
                $"free {CommonTools.dblAvailableSpaceInKByte(strInstall)} K");

            // The downloader found each component in the buffer and marks it, and the description, available.
            foreach (Component objComponent in aDownload) objComponent.enmUpdateStatus = UpdateStatus.UpdateAvailable;
            objNew.enmUpdateStatus = UpdateStatus.UpdateAvailable;
            // Runs after the status changes above, so the stored description carries them.
            DescriptionHandler.UpdateNewVersionDescription();

            Console.WriteLine("update:");
            // On failure, the rollback gets both the local and the new description.
            if (new UpdateHandler(Show).blnUpdateSoftware(objNew))
                DescriptionHandler.blnSaveAsLocalVersionDescription(objNew);
            else
                new RollbackHandler(Show).blnRollBackSoftware(DescriptionHandler.objLocalVersionDescription, objNew);
            // The file's text is "client 1.0" or "client 1.1" as written above, which shows which
            // copy ended up installed.
            Console.WriteLine($"installed version: {CommonTools.dblMajorVersion} ({File.ReadAllText(strInstall + "client.exe")})");
        }
        finally
        {
            // Runs even when a step throws, and removes the whole temporary tree. The application
            // path is left pointing at it.
            Directory.Delete(strInstall, true);
        }
    }
}
