/*
 * Replaces component files and rolls them back. Replacement moves the current file into the backup
 * folder and then moves the downloaded file from the download buffer folder into place. Rollback
 * discards the current file and moves the backup back. Copy, move and delete run under one shared
 * static lock and report failure as false instead of throwing. Forced copies and moves first dump
 * the target. Dumping deletes a file, or moves it into the trash folder if the delete fails.
 */
using System;
using System.IO;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    public class CopyHandler
    {
        #region Private Static Field
        private static object _objLocker = new object();

        #endregion



        #region Private Instance Constructor

        private CopyHandler() { }
        #endregion

        #region Public Static Method


        /// <summary>
        /// 替换组件
        /// </summary>
        /// <param name="p_objComponent">组件</param>
        /// <returns>替换操作是否成功</returns>
        public static bool blnReplaceComponent(Component p_objComponent)
        {
            bool blnSucceed = false;


            if (p_objComponent == null)
                return blnSucceed;

            if (File.Exists(p_objComponent.strAbsolutePath))
            {
                // If the backup cannot be made, the method stops before touching the original
                // file, so that file stays in place.
                if (!CopyHandler.blnMoveFile(p_objComponent.strAbsolutePath, CommonTools.strBackupFolderPath + p_objComponent.strName, true))
                    return blnSucceed;
            }
            // Forced, so any file already at the target path is dumped before the downloaded file
            // is moved there.
            blnSucceed = CopyHandler.blnMoveFile(CommonTools.strDownloadBufferFolderPath + p_objComponent.strName, p_objComponent.strAbsolutePath, true);


            return blnSucceed;
        }

        /// <summary>
        /// 回滚组件( 用备份替换源文件 )
        /// </summary>
        /// <param name="p_objComponent">组件</param>
        /// <returns>替换操作是否成功</returns>
        public static bool blnRollbackComponent(Component p_objComponent)
        {
            bool blnSucceed = false;

            if (p_objComponent == null)
                return blnSucceed;

            // With no backup there is nothing to restore, and this counts as success.
            if (!File.Exists(CommonTools.strBackupFolderPath + p_objComponent.strName))
                return true;
            // The result is ignored here. If the file survives, the forced move below dumps it
            // again, and File.Move then fails and returns false.
            CopyHandler.blnDumpFile(p_objComponent.strAbsolutePath);

            blnSucceed = CopyHandler.blnMoveFile(CommonTools.strBackupFolderPath + p_objComponent.strName, p_objComponent.strAbsolutePath, true);

            return blnSucceed;
        }

        public static bool blnCopyFile(string p_strSourceFilePath, string p_strTargetFilePath, bool p_blnForceAction)
        {
            bool blnSuccess = false;
            if (p_strSourceFilePath == null || p_strTargetFilePath == null || p_strSourceFilePath.Trim().Length < 1 || p_strTargetFilePath.Trim().Length < 1)
                return blnSuccess;

            if (p_blnForceAction)
                CopyHandler.blnDumpFile(p_strTargetFilePath);

            lock (_objLocker)
            {
                try
                {
                    // The overwrite flag follows p_blnForceAction. Without force, an existing
                    // target makes File.Copy throw, so the method returns false.
                    File.Copy(p_strSourceFilePath.Trim(), p_strTargetFilePath.Trim(), p_blnForceAction);
                    blnSuccess = true;
                }
                catch
                {
                    blnSuccess = false;
                }

            }
            return blnSuccess;
        }

        public static bool blnMoveFile(string p_strSourceFilePath, string p_strTargetFilePath, bool p_blnForceAction)
        {
            bool blnSuccess = false;
            if (p_strSourceFilePath == null || p_strTargetFilePath == null || p_strSourceFilePath.Trim().Length < 1 || p_strTargetFilePath.Trim().Length < 1)
                return blnSuccess;

            if (p_blnForceAction)
                CopyHandler.blnDumpFile(p_strTargetFilePath);

            lock (_objLocker)
            {
                try
                {
                    // File.Move throws when the target exists, so without force a move onto an
                    // existing file returns false.
                    File.Move(p_strSourceFilePath.Trim(), p_strTargetFilePath.Trim());
                    blnSuccess = true;
                }
                catch
                {
                    blnSuccess = false;
                }

            }
            return blnSuccess;
        }

        public static bool blnDeleteFile(string p_strTargetFilePath)
        {
            bool blnSuccess = false;
            if (p_strTargetFilePath == null || p_strTargetFilePath.Trim().Length < 1)
                return blnSuccess;


            lock (_objLocker)
            {
                try
                {
                    File.Delete(p_strTargetFilePath.Trim());
                    blnSuccess = true;
                }
                catch
                {
                    blnSuccess = false;
                }
            }

            return blnSuccess;
        }

        public static bool blnDumpFile(string p_strTargetFilepath)
        {
            bool blnSuccess = false;
            if (p_strTargetFilepath == null || p_strTargetFilepath.Trim().Length < 1)
                return blnSuccess;

            // A file that does not exist counts as already dumped.
            if (!File.Exists(p_strTargetFilepath))
                return true;

            lock (_objLocker)
            {
                // Only the file name is kept. Files with the same name from different folders
                // therefore meet in the trash and rely on the suffix loop below.
                string strTrashFolderFilePath = CommonTools.strTrashFolderPath + new FileInfo(p_strTargetFilepath).Name;

                try
                {
                    try
                    {
                        File.Delete(p_strTargetFilepath);
                    }
                    catch
                    {
                        if (File.Exists(strTrashFolderFilePath))
                        {
                            // The first free numeric suffix is appended after the whole name. For
                            // example, if "a.dll" and "a.dll0" exist in the trash, counter 0 is
                            // taken and 1 is free, so the name becomes "a.dll1".
                            for (int intCounter = 0; ; intCounter++)
                            {
                                if (!File.Exists(strTrashFolderFilePath + intCounter.ToString()))
                                {
                                    strTrashFolderFilePath += intCounter.ToString();
                                    break;
                                }
                            }
                        }


                        File.Move(p_strTargetFilepath, strTrashFolderFilePath);
                    }
                }
                catch
                {
                }


                // Errors from the delete or the move are swallowed above. Success is decided only
                // by whether the file is gone from its original path.
                blnSuccess = !(File.Exists(p_strTargetFilepath));
            }
            return blnSuccess;
        }
        #endregion
    }
}
