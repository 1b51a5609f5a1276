/*
 * Static helpers for a Windows CE auto-updater: localized caption lookup, a cached version number,
 * the LiveUpdate folder paths, folder cleanup, disk and file size queries, and process launching
 * through native calls. Captions load lazily from an XML file next to the executable into a static
 * table the first time a key is requested. The version pair is read lazily from
 * LiveUpdate\Version.xml, or from DescriptionHandler when that fails, and SaveVersion writes it
 * back. Process launching allocates native strings with the local-heap helpers at the end of the
 * class and frees them once the shell call returns.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Text;
using System.Reflection;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    /// <summary>
    /// Holds no instance state: the private constructor prevents instances, and every field is
    /// static and shared by all callers in the process.
    /// </summary>
    public class CommonTools
    {
        #region Constant
        //Win CE function
        private const int intMaxPath = 260;
        /// <summary>
        /// GMEM_FIXED and LMEM_ZEROINIT together describe the flags that LPTR combines; only LPTR
        /// and LMEM_MOVEABLE are passed to native calls here.
        /// </summary>
        private const int GMEM_FIXED = 0;
        private const int LMEM_MOVEABLE = 2;
        private const int LMEM_ZEROINIT = 64;

        /// <summary>
        /// 64 is LMEM_ZEROINIT with the fixed flag 0, so fnAllocHLocal returns zero-filled,
        /// non-moving memory; fnStringToHLocalUni relies on that zero fill to get its string
        /// terminator.
        /// </summary>
        private const int LPTR = 64;
        #endregion Constant

        #region Private Static Field
        /// <summary>
        /// Filled once by the hstCaptionMgr getter and then only read; keys are trimmed,
        /// upper-cased caption keys.
        /// </summary>
        private static Hashtable _hstCaptionMgr;
        private static object _objLocker = new object();
        /// <summary>
        /// -1 means not loaded yet; while both values stay -1, each property read tries the load
        /// again.
        /// </summary>
        private static double _dblMajorVersion = -1;
        private static double _dblMinorVersion = -1;
        #endregion

        #region Custom Struct

        /// <summary>
        /// Sequential layout matching the native shell structure; the string members are IntPtr so
        /// they can point at LocalAlloc'd Unicode buffers that the struct owns until Dispose.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public int fMask;
            public IntPtr hwnd;
            public IntPtr lpVerb;
            public IntPtr lpFile;
            public IntPtr lpParameters;
            public IntPtr lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public IntPtr lpClass;
            public int hkeyClass;
            public int dwHotKey;
            public int hIcon;
            public IntPtr hProcess;

            /// <summary>
            /// Frees only the four string buffers this class fills; fnFreeHLocal skips zero
            /// pointers and clears each one it frees, so a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                CommonTools.fnFreeHLocal(ref this.lpVerb);
                CommonTools.fnFreeHLocal(ref this.lpFile);
                CommonTools.fnFreeHLocal(ref this.lpParameters);
                CommonTools.fnFreeHLocal(ref this.lpDirectory);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }
        /// <summary>
        /// Only cb is set before use; all other members stay zero so CreateProcess uses its
        /// defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct STARTUPINFO
        {
            public int cb;
            public IntPtr lpReserved;
            public IntPtr lpDesktop;
            public IntPtr lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public int lpReserved2;
            public int hStdInput;
            public int hStdOutput;
            public int hStdError;
        } 
        #endregion


        #region Private Method
        /// <summary>
        /// Fills lpszPath with the folder for the numeric id nFolder; the buffer must be at least
        /// intMaxPath characters, which GetFolderPath provides.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, System.Text.StringBuilder lpszPath, int nFolder, int fCreate);

        [DllImport("coredll")]
        static extern bool GetDiskFreeSpaceEx(string directoryName, ref long freeBytesAvailable, ref long totalBytes, ref long totalFreeBytes);

        [DllImport("Coredll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool GetFileAttributesEx(string path, int level, out WIN32_FILE_ATTRIBUTE_DATA dat);


        [DllImport("coredll.dll")]
        static extern int CreateProcess(string imageName, string cmdLine,
                   IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
                   int boolInheritHandles, int dwCreationFlags,
                   IntPtr lpEnvironment, IntPtr lpszCurrentDir,
                   ref STARTUPINFO si, out PROCESS_INFORMATION pi);



        [DllImport("CoreDll.dll")]
        static extern int CloseHandle(IntPtr Handle);

        [DllImport("coredll.dll")]
        static extern int WaitForSingleObjectEx(IntPtr hHandle, int dwMilliseconds, int bAlertable);

        [DllImport("coredll.dll")]
        static extern int ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);


        //Win CE Direct Memory
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr LocalAlloc(uint uFlags, uint Bytes);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr LocalAlloc(int uFlags, int Bytes);

        [DllImport("coredll.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        static extern IntPtr LocalReAllocCE(IntPtr hMem, int uBytes, int fuFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr LocalLock(IntPtr hMem);

        [DllImport("mscoree.dll", EntryPoint = "#1", SetLastError = true)]
        static extern int String_wcslen(IntPtr pws);

        /// <summary>
        /// The coredll and kernel32 variants of the same export; the private LocalReAlloc wrapper
        /// picks one at run time by platform.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        static extern IntPtr LocalReAllocCe(IntPtr hMem, uint uBytes, uint fuFlags);

        [DllImport("coredll.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        static extern IntPtr LocalReAllocCe(IntPtr hMem, int uBytes, int fuFlags);

        [DllImport("kernel32.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        static extern IntPtr LocalReAllocXp(IntPtr hMem, uint uBytes, uint fuFlags);

        [DllImport("kernel32.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        static extern IntPtr LocalReAllocXp(IntPtr hMem, int uBytes, int fuFlags);

        #endregion


        #region Public Static Field
        /// <summary>
        /// Directory of the executing assembly with a trailing backslash, computed once at type
        /// initialization; every file and folder path below is built on it.
        /// </summary>
        public static string strApplicationPath = System.IO.Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + @"\";

        #endregion


        #region Public Static Properties
        /// <summary>
        /// 大版本号
        /// </summary>
        public static double dblMajorVersion
        {
            // Both getters test the minor value because the load always sets the two values
            // together.
            get
            {
                if (_dblMinorVersion < 0)
                    _mthReadLocalCacheVersion();
                return _dblMajorVersion;
            }
        }

        /// <summary>
        /// 小版本号
        /// </summary>
        public static double dblMinorVersion
        {
            get
            {
                if (_dblMinorVersion < 0)
                    _mthReadLocalCacheVersion();
                return _dblMinorVersion;
            }
        }
        #endregion


        #region Private Instance Constructor
        private CommonTools()
        { }
        #endregion

        #region Public Static Method
        /// <summary>
        /// Looks the key up trimmed and upper-cased, so "ok " and "OK" match; a blank key gives "",
        /// and a key with no caption for the current culture returns the trimmed key itself, e.g.
        /// "Retry " gives "Retry".
        /// </summary>
        public static string strGetString(string p_strKey)
        {
            string strResult = "";
            if (p_strKey == null || p_strKey.Trim().Length < 1)
                return strResult;


            strResult = (string)hstCaptionMgr[p_strKey.Trim().ToUpper()];
            if (strResult == null)
                strResult = p_strKey.Trim();

            return strResult;
        }

        /// <summary>
        /// 初始化Caption管理对象
        /// </summary>
        /// <returns></returns>
        private static Hashtable hstInitCaptionMgr()
        {
            // Builds a new table rather than filling the shared one, so the static field is only
            // assigned a finished table.
            Hashtable hstLoc = new Hashtable();

            // Serializes reading of the captions file between threads that build the table at the
            // same time.
            lock (_objLocker)
            {
                FileStream fs = null;
                XmlTextReader reader = null;

                string strName = "";
                string strType = "";
                // Any error, such as a missing file, malformed XML or an absent attribute, ends
                // reading silently and keeps the entries stored so far, which can be none.
                try
                {
                    fs = File.Open(strCaptionsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    reader = new XmlTextReader(fs);
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.MoveToContent();


                    // MoveToContent has already positioned the reader on the root element, so the
                    // loop inspects that node before the first Read advances it.
                    do
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name.Trim().ToUpper())
                                {
                                    case "ENTRY":
                                        // Each ENTRY element sets the key that the following text
                                        // nodes are stored under, until the next ENTRY.
                                        strName = reader.GetAttribute("KEY");
                                        break;
                                    case "TEXT":
                                        // The TYPE attribute names the culture of the text that
                                        // follows, e.g. "en-US".
                                        strType = reader.GetAttribute("TYPE");
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case XmlNodeType.Text:
                                // Keeps text only for the current UI culture, compared
                                // case-insensitively: with culture en-US, <Entry Key="ok"><Text
                                // Type="en-US">Confirm</Text></Entry> stores "OK" → "Confirm", and
                                // a Text of another Type is skipped.
                                if (CultureInfo.CurrentCulture.Name.ToUpper() != strType.Trim().ToUpper())
                                    break;

                                // A later text for the same key and culture replaces the earlier
                                // one.
                                hstLoc[strName.Trim().ToUpper()]
                                     = reader.Value.Trim();
                                break;

                            default:
                                break;
                        }
                    }
                    while (reader.Read());

                }
                catch
                { }
                finally
                {
                    if (reader != null)
                        reader.Close();

                    if (fs != null)
                        fs.Close();
                }
            }
            return hstLoc;
        }

        /// <summary>
        /// Builds the table on first access; an empty table from a failed load is still cached, so
        /// the file is not read again.
        /// </summary>
        private static Hashtable hstCaptionMgr
        {
            get
            {
                if (_hstCaptionMgr == null)
                    _hstCaptionMgr = hstInitCaptionMgr();
                return _hstCaptionMgr;
            }
        }

        public static string strCaptionsFilePath
        {
            get
            {
                return CommonTools.strApplicationPath + "AutoUpdaterCaptions.xml";
            }
        }

        /// <summary>
        /// 获取绝对路径
        /// </summary>
        /// <param name="p_strRelativePath"></param>
        /// <returns></returns>
        public static string strGetAbsolutePath(string p_strRelativePath)
        {
            string strPath = "";
            if (p_strRelativePath == null || p_strRelativePath.Trim().Length < 1)
                return strPath;

            // Paths without a "0x" prefix, any case, come back unchanged and untrimmed.
            if (!p_strRelativePath.Trim().ToUpper().StartsWith("0X"))
                return p_strRelativePath;

            // The hex digits between "0x" and the first backslash select the special folder, e.g.
            // "0x05\Data\a.xml" gives folder id 5 and remainder "Data\a.xml"; with no backslash,
            // IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
            string strFolder = p_strRelativePath.Substring(2, p_strRelativePath.IndexOf(@"\") - 2);

            // GetFolderPath throws when the native lookup fails, and int.Parse throws on non-hex
            // digits; neither is caught here.
            string strFolderPath = CommonTools.GetFolderPath((SystemSpecialFolder)int.Parse(strFolder, NumberStyles.HexNumber));

            if(!strFolderPath.EndsWith(@"\"))
                strFolderPath += @"\";

            // Joins the folder with everything after the first backslash; the check above
            // guarantees exactly one separator between them.
            strPath = strFolderPath + p_strRelativePath.Substring(p_strRelativePath.IndexOf(@"\") + 1);

            return strPath;
        }

        /// <summary>
        /// 获取引号中的参数值
        /// </summary>
        /// <param name="p_strParameter"></param>
        /// <returns></returns>
        public static string strGetParameterValue(string p_strParameter)
        {
            string strValue = "";
            if (p_strParameter == null || p_strParameter.Trim().Length < 1)
                return strValue;



            p_strParameter = p_strParameter.Trim();
            // Returns the text between the first and second double quote, e.g. /dir "My Files"
            // gives My Files; with fewer than two quotes the second Substring gets a length of -1
            // and throws.
            strValue = p_strParameter.Substring(p_strParameter.IndexOf("\"") + 1);
            strValue = strValue.Substring(0, strValue.IndexOf("\""));

            return strValue;
        }

        /// <summary>
        /// 本地版本描述文件路径
        /// </summary>
        public static string strLocalVersionDescriptionFilePath
        {
            get
            {
                string strPath = strApplicationPath + "LiveUpdate\\LocalVersionDescription.xml";

                return strPath;
            }
        }

        /// <summary>
        /// 新版本描述文件路径
        /// </summary>
        public static string strNewVersionDescriptionFilePath
        {
            get
            {
                string strPath = strApplicationPath + "LiveUpdate\\NewVersionDescription.xml";

                return strPath;
            }
        }

        /// <summary>
        /// 保存版本号的完整路径
        /// </summary>
        private static string _strVersionPath
        {
            get
            {
                string strPath = strApplicationPath + "LiveUpdate\\Version.xml";

                return strPath;
            }
        }

        /// <summary>
        /// 读取本地版本缓存文件
        /// </summary>
        private static void _mthReadLocalCacheVersion()
        {
            // With a missing or unreadable file, the version falls back to the local version
            // description; if that is null as well, both values stay -1.
            if (File.Exists(_strVersionPath))
            {
                StreamReader rader = null;

                try
                {
                    rader = new StreamReader(_strVersionPath, Encoding.UTF8);

                    string strVersion = rader.ReadToEnd();

                    // The file holds "minor/major", the same order SaveVersion writes, e.g.
                    // "3.5/2" gives minor 3.5 and major 2.
                    string[] strVersions = strVersion.Split('/');

                    _dblMinorVersion = Double.Parse(strVersions[0]);
                    try
                    {
                        // A file holding one number, e.g. "4", has no second part, so the index
                        // throws and major takes the minor value.
                        _dblMajorVersion = Double.Parse(strVersions[1]);
                    }
                    catch
                    {
                        _dblMajorVersion = _dblMinorVersion;
                    }

                }
                catch
                {
                    // Reached when reading the file or parsing the first value fails; with a null
                    // description the values are left as they were.
                    if (DescriptionHandler.objLocalVersionDescription != null)
                    {
                        _dblMinorVersion = DescriptionHandler.objLocalVersionDescription.dblVersion;
                        _dblMajorVersion = _dblMinorVersion;
                    }
                }
                finally
                {
                    if (rader != null)
                        rader.Close();
                }
            }
            else if (DescriptionHandler.objLocalVersionDescription != null)
            {
                _dblMinorVersion = DescriptionHandler.objLocalVersionDescription.dblVersion;
                _dblMajorVersion = _dblMinorVersion;
            }
            else
            {
                _dblMinorVersion = -1;
                _dblMajorVersion = -1;
            }
        }

        /// <summary>
        /// 保存本地版本号
        /// </summary>
        public static void SaveVersion(double p_dblMajorVersion)
        {
            // Reading the property triggers the lazy load, so _dblMinorVersion holds the cached
            // minor value before it is written back with the new major.
            double dblLocalMinorVersion = dblMinorVersion;
            _dblMajorVersion = p_dblMajorVersion;

            StreamWriter writer = null;

            try
            {
                writer = new StreamWriter(_strVersionPath, false, Encoding.UTF8);
                // Replaces the whole file; a write failure is swallowed, but the in-memory values
                // are already updated.
                writer.Write(_dblMinorVersion.ToString() + "/" + _dblMajorVersion.ToString());

            }
            catch
            { }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// 保存本地版本号
        /// </summary>
        public static void SaveVersion(double p_dblMajorVersion, double p_dblMinorVersion)
        {
            // Sets both cached values before writing, so later property reads return them even if
            // the file write fails.
            _dblMinorVersion = p_dblMinorVersion;
            _dblMajorVersion = p_dblMajorVersion;

            StreamWriter writer = null;

            try
            {
                writer = new StreamWriter(_strVersionPath, false, Encoding.UTF8);
                writer.Write(_dblMinorVersion.ToString() + "/" + _dblMajorVersion.ToString());

            }
            catch
            { }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// 获取磁盘剩余空间大小
        /// </summary>
        /// <param name="p_strPath">磁盘路径</param>
        /// <returns>剩余空间大小（单位K)</returns>
        public static double dblAvailableSpaceInKByte(string p_strPath)
        {
            double dblAvailableSpace = -1;

            if (p_strPath == null || p_strPath.Trim().Length < 1)
                return dblAvailableSpace;

            // Reports free bytes available to the caller as kilobytes; GetDiskFreeSpace throws
            // Win32Exception when the native query fails, and this method does not catch it.
            dblAvailableSpace = Math.Ceiling((double)(CommonTools.GetDiskFreeSpace(p_strPath.Trim()).FreeBytesAvailable / 1024));

            return dblAvailableSpace;
        }

        /// <summary>
        /// 清理临时文件
        /// </summary>
        public static void CleanUpDownloadBuffer()
        {
            try
            {
                // Reading the folder path property creates the folder when it is missing, so a
                // new, empty folder just yields no files.
                DirectoryInfo di = new DirectoryInfo(CommonTools.strDownloadBufferFolderPath);
                string[] strFilePaths = Directory.GetFiles(di.FullName);
                // Each file is passed to CopyHandler.blnDumpFile; any exception, from listing or
                // from that call, stops the loop and is swallowed.
                for (int i = 0; strFilePaths != null && strFilePaths.Length > i; i++)
                    CopyHandler.blnDumpFile(strFilePaths[i]);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 清理备份文件
        /// </summary>
        public static void CleanUpBackupFolder()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(CommonTools.strBackupFolderPath);
                string[] strFilePaths = Directory.GetFiles(di.FullName);
                for (int i = 0; strFilePaths != null && strFilePaths.Length > i; i++)
                    CopyHandler.blnDumpFile(strFilePaths[i]);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 清空垃圾箱
        /// </summary>
        public static void EmptyTrash()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(CommonTools.strTrashFolderPath);
                string[] strFilePaths = Directory.GetFiles(di.FullName);
                for (int i = 0; strFilePaths != null && strFilePaths.Length > i; i++)
                {
                    // Each delete has its own try, so one file that cannot be deleted does not
                    // stop the rest.
                    try
                    {
                        File.Delete(strFilePaths[i]);
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 下载缓存目录
        /// </summary>
        public static string strDownloadBufferFolderPath
        {
            get
            {
                // Each of these folder getters creates its folder on every read if missing and
                // returns the path with a trailing backslash, ready for a file name to be
                // appended.
                string strPath = strApplicationPath + "LiveUpdate\\DownloadBuffer";

                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);


                return strPath + "\\";
            }
        }

        /// <summary>
        /// 备份目录
        /// </summary>
        public static string strBackupFolderPath
        {
            get
            {
                string strPath = strApplicationPath + "LiveUpdate\\Backup";

                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);


                return strPath + "\\";
            }
        }

        /// <summary>
        /// 垃圾箱目录
        /// </summary>
        public static string strTrashFolderPath
        {
            get
            {
                string strPath = strApplicationPath + "LiveUpdate\\To Be Delete";

                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);


                return strPath + "\\";
            }
        }

        /// <summary>
        /// 获取系统特殊文件夹路径
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static string GetFolderPath(SystemSpecialFolder folder)
        {
            // This one enum member maps to the application folder and never reaches the native
            // call.
            if (folder == SystemSpecialFolder.FetionInstallationPath)
                return CommonTools.strApplicationPath;

            // Two characters over intMaxPath leave room beyond the largest path the native call
            // may write.
            StringBuilder s = new StringBuilder(intMaxPath + 2);
            if (!SHGetSpecialFolderPath(IntPtr.Zero, s, (int)folder, 0))
                throw new Exception("Don't get SystemSpecialFolder,Error Code=" + Marshal.GetLastWin32Error().ToString());
            return s.ToString();
        }

        private static DiskFreeSpace GetDiskFreeSpace(string directoryName)
        {
            DiskFreeSpace dfs = new DiskFreeSpace();


            // The three counts are written straight into the struct fields passed by reference.
            if (!GetDiskFreeSpaceEx(directoryName, ref dfs.FreeBytesAvailable, ref dfs.TotalBytes, ref dfs.TotalFreeBytes))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Error retrieving free disk space");


            return dfs;
        }


        /// <summary>
        /// 获取文件大小（单位K）
        /// </summary>
        /// <param name="p_strFilePath"></param>
        /// <returns></returns>
        public static double GetFileSizeInKByte(string p_strFilePath)
        {
            double dblFileSize = -1;

            // Returns -1 for a blank path or a missing file, and it stays -1 when the native
            // attribute query fails.
            if (p_strFilePath == null || p_strFilePath.Trim().Length < 1 || !File.Exists(p_strFilePath.Trim()))
                return dblFileSize;

            WIN32_FILE_ATTRIBUTE_DATA attrib;

            if (GetFileAttributesEx(p_strFilePath.Trim(), 0, out attrib))
            {
                dblFileSize = (0xffffffff00000000 & attrib.fileSizeHigh) + attrib.fileSizeLow;
                // Rounds the byte count up to whole kilobytes, e.g. 1025 bytes gives 2 and 1024
                // bytes gives 1.
                dblFileSize = Math.Ceiling(dblFileSize / 1024);
            }

            return dblFileSize;
        }


        public static int ProcessStart(string ExecutePath)
        {

            SHELLEXECUTEINFO shlexeinfo = new SHELLEXECUTEINFO();

            STARTUPINFO si = new STARTUPINFO();
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

            // The native calls check these size fields, so they must be set before the structs are
            // passed.
            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            shlexeinfo.cbSize = Marshal.SizeOf(typeof(SHELLEXECUTEINFO));
            shlexeinfo.lpFile = fnStringToHLocalUni(ExecutePath);
            shlexeinfo.lpParameters = IntPtr.Zero;
            // ShellExecuteEx returns nonzero on success; the native strings are only needed during
            // the call, so Dispose frees them right after.
            int result = ShellExecuteEx(ref shlexeinfo);
            shlexeinfo.Dispose();
            // Falls back to CreateProcess, with the path as both image name and command line, only
            // when the shell call fails.
            if (result == 0)
            {
                result = CreateProcess(ExecutePath, ExecutePath, IntPtr.Zero,
                               IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
                               ref si, out pi);
                // The caller never waits on the new process, so both handles are closed at once; a
                // nonzero result from either call means success.
                if (result != 0)
                {
                    CloseHandle(pi.hThread);
                    CloseHandle(pi.hProcess);
                }
            }
            return result;

        }

        /// <summary>
        /// Same flow as the one-argument overload, but Parameters are passed to the shell call; the
        /// CreateProcess fallback receives only ExecutePath.
        /// </summary>
        public static int ProcessStart(string ExecutePath, string Parameters)
        {

            SHELLEXECUTEINFO shlexeinfo = new SHELLEXECUTEINFO();

            STARTUPINFO si = new STARTUPINFO();
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            shlexeinfo.cbSize = Marshal.SizeOf(typeof(SHELLEXECUTEINFO));
            shlexeinfo.lpFile = fnStringToHLocalUni(ExecutePath);
            shlexeinfo.lpParameters = fnStringToHLocalUni(Parameters);
            int result = ShellExecuteEx(ref shlexeinfo);
            shlexeinfo.Dispose();
            if (result == 0)
            {
                result = CreateProcess(ExecutePath, ExecutePath, IntPtr.Zero,
                               IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
                               ref si, out pi);
                if (result != 0)
                {
                    CloseHandle(pi.hThread);
                    CloseHandle(pi.hProcess);
                }
            }

            return result;
        }

        public static IntPtr fnAllocHLocal(int ni_i32Size)
        {
            // Returns zero-filled fixed memory, or IntPtr.Zero on failure; the caller owns it and
            // frees it with fnFreeHLocal.
            return CommonTools.LocalAlloc(LPTR, ni_i32Size);
        }

        public static int fnFreeHLocal(ref IntPtr ni_pLocal)
        {
            int res = 0;
            // A zero pointer is skipped and gives 0.
            if (!ni_pLocal.Equals(IntPtr.Zero))
            {
                res = CommonTools.LocalFree(ni_pLocal).ToInt32();
                // LocalFree returns null on success, so only then is the caller's pointer cleared;
                // on failure the nonzero handle comes back and the pointer is left as it was.
                if (res == 0)
                    ni_pLocal = IntPtr.Zero;
            }
            return res;
        }

        public static IntPtr fnReAllocHLocal(IntPtr ni_pIn, int ni_i32Size)
        {
            // LMEM_MOVEABLE lets the block move, so callers must use the returned pointer, not
            // ni_pIn.
            return CommonTools.LocalReAlloc(ni_pIn, ni_i32Size, LMEM_MOVEABLE);
        }

        public static IntPtr fnStringToHLocalUni(string ni_strIn)
        {
            int l_i32Size;
            IntPtr l_hLocal;


            l_hLocal = IntPtr.Zero;


            if (ni_strIn != null)
            {
                if (ni_strIn.Length == 0)
                    return IntPtr.Zero;
                // One extra UTF-16 unit for the terminator, e.g. "abc" needs (3 + 1) * 2 = 8
                // bytes.
                l_i32Size = (ni_strIn.Length + 1) * 2;

                l_hLocal = fnAllocHLocal(l_i32Size);
                // Only the characters are copied; the final two bytes stay zero from LPTR's zero
                // fill, which terminates the string. A null or empty string, or a failed
                // allocation, gives IntPtr.Zero.
                if (!l_hLocal.Equals(IntPtr.Zero))
                {
                    System.Runtime.InteropServices.Marshal.Copy(ni_strIn.ToCharArray(),
                      0, l_hLocal, ni_strIn.Length);
                    return l_hLocal;
                }
            }

            return l_hLocal;
        } 
        
        #endregion Public Static Method


        #region Private Static Method

        private static IntPtr LocalReAlloc(
           IntPtr hMem,
           int uBytes,
           int fuFlags)
        {
            // Windows CE takes the coredll export; every other platform takes the kernel32 one.
            if (Environment.OSVersion.Platform == System.PlatformID.WinCE)
                return CommonTools.LocalReAllocCe(hMem, uBytes, fuFlags);
            return CommonTools.LocalReAllocXp(hMem, uBytes, fuFlags);
        }
        
        #endregion Private Static Method


    }
}
