/*
 * Keeps two cached version descriptions, the installed one and the newly downloaded one, and loads
 * each lazily from its own file on first access. Both can be written back to disk, and a
 * successful save replaces the cached copy. blnCompareVersionDescription sets the overall and
 * per-component update status on the new description from the installed one, and it persists the
 * result. The two size methods read those statuses, so they give meaningful totals only after a
 * comparison has run. A single lock guards every file read and write.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;
    using System.IO;

    public class DescriptionHandler
    {
        private static VersionDescription _objLocalVersionDescription;
        private static VersionDescription _objNewVersionDescription;
        /// <summary>
        /// One lock object shared by the loaders and the saver, so only one file operation runs at
        /// a time.
        /// </summary>
        private static readonly object _objLocker = new object();

        private DescriptionHandler() { }

        public static VersionDescription objLocalVersionDescription
        {
            get
            {
                // A failed load leaves the field null, so the next read tries the file again
                // rather than caching the failure.
                if (_objLocalVersionDescription == null)
                {
                    Stream objFileStream = null;
                    lock (_objLocker)
                    {
                        try
                        {
                            objFileStream = File.Open(CommonTools.strLocalVersionDescriptionFilePath, FileMode.Open);
                            _objLocalVersionDescription = new VersionDescription(objFileStream);
                        }
                        catch (Exception)
                        {
                            _objLocalVersionDescription = null;
                        }
                        finally
                        {
                            if (objFileStream != null) objFileStream.Close();
                        }
                    }
                }
                return _objLocalVersionDescription;
            }
        }

        public static VersionDescription objNewVersionDescription
        {
            get
            {
                if (_objNewVersionDescription == null)
                {
                    Stream objFileStream = null;
                    lock (_objLocker)
                    {
                        try
                        {
                            objFileStream = File.Open(CommonTools.strNewVersionDescriptionFilePath, FileMode.Open);
                            _objNewVersionDescription = new VersionDescription(objFileStream);
                        }
                        catch (Exception)
                        {
                            _objNewVersionDescription = null;
                        }
                        finally
                        {
                            if (objFileStream != null) objFileStream.Close();
                        }
                    }
                }
                return _objNewVersionDescription;
            }
        }

        /// <summary>
        /// Null is refused, and the cache is replaced only after the file write succeeds, so a
        /// failed save leaves the cache as it was.
        /// </summary>
        public static bool blnSaveAsLocalVersionDescription(VersionDescription p_objVersionDescription)
        {
            bool blnReturn = false;
            if (p_objVersionDescription == null) return blnReturn;
            blnReturn = _blnSaveVersionDescripton(p_objVersionDescription, CommonTools.strLocalVersionDescriptionFilePath);
            if (blnReturn) _objLocalVersionDescription = p_objVersionDescription;
            return blnReturn;
        }

        public static bool blnSaveAsNewVersionDescription(VersionDescription p_objVersionDescription)
        {
            bool blnReturn = false;
            if (p_objVersionDescription == null) return blnReturn;
            blnReturn = _blnSaveVersionDescripton(p_objVersionDescription, CommonTools.strNewVersionDescriptionFilePath);
            if (blnReturn) _objNewVersionDescription = p_objVersionDescription;
            return blnReturn;
        }

        /// <summary>
        /// Returns false only when no new description can be loaded or an exception occurs during
        /// the comparison. p_enmCompareResult says whether the update is forced, suggested, or not
        /// needed.
        /// </summary>
        public static bool blnCompareVersionDescription(out CompareResult p_enmCompareResult)
        {
            bool blnReturn = false;
            p_enmCompareResult = CompareResult.Normal;
            if (objNewVersionDescription == null) return blnReturn;
            // Without an installed description, the whole version and each of its components must
            // be force-updated.
            if (objLocalVersionDescription == null)
            {
                p_enmCompareResult = CompareResult.ForeceUpdate;
                objNewVersionDescription.enmUpdateStatus = UpdateStatus.ForeceUpdateNeeded;
                for (int intIndex = 0; intIndex < objNewVersionDescription.objComponents.intCount; intIndex++)
                    objNewVersionDescription.objComponents[intIndex].enmUpdateStatus = UpdateStatus.ForeceUpdateNeeded;
                blnReturn = true;
                return blnReturn;
            }
            try
            {
                // Equal version numbers leave every status unchanged, but the description is still
                // saved below.
                if (objNewVersionDescription.dblVersion != objLocalVersionDescription.dblVersion)
                {
                    // Example: installed version 1.0 and new version 1.2. A compatible version of
                    // 1.1 exceeds 1.0, so the update is forced; a compatible version of 1.0 would
                    // make it only suggested.
                    if (objNewVersionDescription.dblCompatibleVersion > objLocalVersionDescription.dblVersion)
                    {
                        p_enmCompareResult = CompareResult.ForeceUpdate;
                        objNewVersionDescription.enmUpdateStatus = UpdateStatus.ForeceUpdateNeeded;
                    }
                    else
                    {
                        p_enmCompareResult = CompareResult.SuggestedUpdate;
                        objNewVersionDescription.enmUpdateStatus = UpdateStatus.SuggestedUpdateNeeded;
                    }
                    // A component needs updating when it is absent from the installed description
                    // or its version differs. Its status is left alone only if it is already
                    // UpdateAvailable and its file exists in the download buffer; otherwise it is
                    // marked ForeceUpdateNeeded. Names are looked up upper-cased and trimmed.
                    for (int intIndex = 0; intIndex < objNewVersionDescription.objComponents.intCount; intIndex++)
                        if (objLocalVersionDescription.objComponents[objNewVersionDescription.objComponents[intIndex].strName.Trim().ToUpper()] == null ||
                            objNewVersionDescription.objComponents[intIndex].dblVersion != objLocalVersionDescription.objComponents[objNewVersionDescription.objComponents[intIndex].strName.Trim().ToUpper()].dblVersion)
                            if (objNewVersionDescription.objComponents[intIndex].enmUpdateStatus != UpdateStatus.UpdateAvailable ||
                                !File.Exists(CommonTools.strDownloadBufferFolderPath + objNewVersionDescription.objComponents[intIndex].strName))
                                objNewVersionDescription.objComponents[intIndex].enmUpdateStatus = UpdateStatus.ForeceUpdateNeeded;
                }
                // Writes the new description, with its updated statuses, back to its file so the
                // statuses survive a restart.
                UpdateNewVersionDescription();
                blnReturn = true;
            }
            catch (Exception)
            {
                blnReturn = false;
            }
            return blnReturn;
        }

        /// <summary>
        /// Adds up the dblSize of components still waiting to be fetched (forced, suggested or
        /// loading). It returns 0 when there is no new description.
        /// </summary>
        public static double dblGetSpaceNeededInKByteForDownload()
        {
            double dblReturn = 0;
            for (int intIndex = 0; objNewVersionDescription != null && intIndex < objNewVersionDescription.objComponents.intCount; intIndex++)
                if (objNewVersionDescription.objComponents[intIndex].enmUpdateStatus == UpdateStatus.ForeceUpdateNeeded ||
                    objNewVersionDescription.objComponents[intIndex].enmUpdateStatus == UpdateStatus.Loading ||
                    objNewVersionDescription.objComponents[intIndex].enmUpdateStatus == UpdateStatus.SuggestedUpdateNeeded)
                    dblReturn += objNewVersionDescription.objComponents[intIndex].dblSize;
            return dblReturn;
        }

        /// <summary>
        /// Adds up the installed sizes of components whose new status is not Normal and which exist
        /// in the installed description. Components new to this version add nothing because they
        /// have nothing to back up.
        /// </summary>
        public static double dblGetSpaceNeededForBackup()
        {
            double dblReturn = 0;
            if (objLocalVersionDescription == null) return dblReturn;
            for (int intIndex = 0; objNewVersionDescription != null && intIndex < objNewVersionDescription.objComponents.intCount; intIndex++)
                if (objNewVersionDescription.objComponents[intIndex].enmUpdateStatus != UpdateStatus.Normal &&
                    objLocalVersionDescription.objComponents[objNewVersionDescription.objComponents[intIndex].strName.Trim().ToUpper()] != null)
                    dblReturn += objLocalVersionDescription.objComponents[objNewVersionDescription.objComponents[intIndex].strName.Trim().ToUpper()].dblSize;
            return dblReturn;
        }

        private static bool _blnSaveVersionDescripton(VersionDescription p_objVersionDescription, string p_strFilePath)
        {
            bool blnReturn = false;
            if (p_objVersionDescription == null || p_strFilePath == null || p_strFilePath.Trim().Length < 1) return blnReturn;
            MemoryStream objMemoryStream = null;
            FileStream objFileStream = null;
            byte[] aBytes = null;
            lock (_objLocker)
            {
                try
                {
                    objMemoryStream = new MemoryStream();
                    // Serializing into memory first means the target file is opened, and
                    // FileMode.Create truncates it, only when ToXml succeeds. A failed
                    // serialization therefore leaves the old file untouched.
                    if (p_objVersionDescription.ToXml(objMemoryStream))
                    {
                        objFileStream = File.Open(p_strFilePath.Trim(), FileMode.Create);
                        aBytes = objMemoryStream.ToArray();
                        objFileStream.Write(aBytes, 0, aBytes.Length);
                        blnReturn = true;
                    }
                }
                catch (Exception)
                {
                    blnReturn = false;
                }
                finally
                {
                    if (objMemoryStream != null) objMemoryStream.Close();
                    if (objFileStream != null) objFileStream.Close();
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// Persists the cached new description as it is now. It does nothing if that description
        /// cannot be loaded.
        /// </summary>
        public static void UpdateNewVersionDescription()
        {
            if (objNewVersionDescription == null) return;
            blnSaveAsNewVersionDescription(objNewVersionDescription);
        }
    }
}
