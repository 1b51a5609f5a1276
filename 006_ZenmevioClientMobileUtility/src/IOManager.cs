/*
 * Central file access for the client: fixed paths under the application folder, write helpers,
 * configuration XML, portrait images and the list of last sent strings. The write helpers all take
 * a WriteFileArgs boxed as object so they fit WaitCallback. Some callers run them through
 * QueueWrite, a chain of tasks that runs one write at a time in call order, while others hand them
 * straight to the thread pool with no ordering. Overwrites and appends are guarded by two separate
 * locks. Portraits are cached in a hashtable keyed by the trimmed, lower-cased path, which is
 * shared by loading and saving.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
    public class IOManager
    {
        #region 字段...

        /// <summary>
        /// 文件序列化的路径
        /// </summary>
        string _FilePath;

        /// <summary>
        /// 头像保存路径
        /// </summary>
        string _PortraitPath;
        string _CustPortraitPath;
        /// <summary>
        /// Lies under ApplicationPath2, unlike the other folders, and holds the built-in "NN.png"
        /// portraits read by LoadPortraitByID and MobileBuddyPortrait.
        /// </summary>
        string _DefaultPortraitPath;

        /// <summary>
        /// 通讯录序列化文件路径
        /// </summary>
        string _ContactListPath;

        /// <summary>
        /// 用户账号文件路径
        /// </summary>
        string _AccountInfoPath;

        /// <summary>
        /// 系统配置文件路径
        /// </summary>
        string _SystemConfigPath;

        /// <summary>
        /// 手机飞信配置文件路径
        /// </summary>
        string _ConfigurePath;
        /// <summary>
        /// 飞信的配置文件
        /// </summary>
        string _ApplicatonConfigPath;
        /// <summary>
        /// 最后发送出的10条内容，文件路径
        /// </summary>
        string _LastSentStringPath;

        /// <summary>
        /// 最后接收到的10条内容，文件路径
        /// </summary>
        string _LastReceivedStringPath;

        /// <summary>
        /// 用户认证文件
        /// </summary>
        string _authInfoPath;

        /// <summary>
        /// 本地用户登陆信息
        /// </summary>
        string _LoginUserInfoPath;


        /// <summary>
        /// Lazily filled caches of the scaled built-in portraits; each stays null until its first
        /// successful load.
        /// </summary>
        Image _DefaultMobileBuddyPortrait;
        Image _DefaultBoyPortrait;
        Image _DefaultGirlPortrait;
        Image _DefaultUnknownPortrait;

        /// <summary>
        /// The overwrite methods (WriteFile, WriteLastMessageFile) share one lock and the append
        /// methods (AppendFile, WriteHistoryAppendFile) share the other, so an overwrite and an
        /// append can run at the same time, even on the same path.
        /// </summary>
        readonly object _objWriteFileLocker = new object();
        readonly object _objAppendFileLocker = new object();

        /// <summary>
        /// 头像的缓存句柄
        /// </summary>
        Hashtable _hstPortrait = new Hashtable();

        /// <summary>
        /// The write queued last; each write is chained after it, so queued writes run on the
        /// thread pool one at a time in the order they were asked for.
        /// </summary>
        System.Threading.Tasks.Task _tskLastWrite = System.Threading.Tasks.Task.FromResult(0);
        /// <summary>
        /// Guards reading and replacing _tskLastWrite so that two callers never chain onto the same
        /// task, which would let their writes run concurrently and out of order.
        /// </summary>
        readonly object _objQueueWriteLocker = new object();

        #endregion

        #region 构造函数...

        /// <summary>
        /// 构造函数
        /// </summary>
        public IOManager()
        {
            // The constructor fixes every path and creates the application and CacheFile folders,
            // but not the portrait folders; WriteFile creates those on first save.
            _FilePath = Path.Combine(ToolsUtility.ApplicationPath, "CacheFile");
            _PortraitPath = Path.Combine(ToolsUtility.ApplicationPath, "Portrait2");
            _CustPortraitPath = Path.Combine(ToolsUtility.ApplicationPath, "CustPortrait");
            _DefaultPortraitPath = Path.Combine(ToolsUtility.ApplicationPath2, @"Portrait");
            _ContactListPath = Path.Combine(_FilePath, "ContactList.xml");
            _AccountInfoPath = Path.Combine(_FilePath, "UserOwnerInfo.xml");
            _SystemConfigPath = Path.Combine(_FilePath, "SystemConfig.xml");
            _ApplicatonConfigPath = Path.Combine(_FilePath, "Fetion.xml");
            _ConfigurePath = Path.Combine(_FilePath, "Configure.xml");
            _LastSentStringPath = Path.Combine(_FilePath, "LastSentString.xml");
            _LastReceivedStringPath = Path.Combine(_FilePath, "LastReceivedString.xml");
            _authInfoPath = Path.Combine(_FilePath, "Authorization.xml");
            _LoginUserInfoPath = Path.Combine(_FilePath, "LoginUserInfo.xml");
            CheckDirectory(ToolsUtility.ApplicationPath);
            CheckDirectory(_FilePath);
        }

        /// <summary>
        /// Failures are logged and swallowed, so construction succeeds even if a folder cannot be
        /// created, and later file operations then meet the missing folder themselves.
        /// </summary>
        private void CheckDirectory(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
            }
            catch (Exception ex)
            {
                ToolsUtility.LogWriter("FileManager.CheckDirectory", ex.ToString());
            }
        }

        #endregion

        #region 文件操作方法...

        void QueueWrite(WaitCallback write, object param)
        {
            // ContinueWith runs the next write whether the previous one succeeded or threw, so one
            // failed write does not block the queue; its exception stays in its own task.
            lock (_objQueueWriteLocker)
                _tskLastWrite = _tskLastWrite.ContinueWith(t => write(param));
        }

        /// <summary>
        /// 追加历史记录到文件，线程安全
        /// </summary>
        /// <param name="param"></param>
        internal void WriteHistoryAppendFile(object param)
        {
            WriteHistoryArgs receiveArg = param as WriteHistoryArgs;
            if (receiveArg == null)
                return;

            // Opens with FileMode.Append, which creates a missing file. IOException is ignored, so
            // a failed append loses its data without a log entry.
            lock (_objAppendFileLocker)
            {
                try
                {
                    FileStream fsTemp = new FileStream(receiveArg.Path, FileMode.Append);
                       fsTemp.Write(receiveArg.Buffer, 0, receiveArg.Buffer.Length);
                    fsTemp.Close();
                }
                catch (IOException)
                {

                }
            }
        }

        /// <summary>
        /// 写文件线程安全
        /// </summary>
        /// <param name="param"></param>
        internal void AppendFile(object param)
        {
            // Decodes the bytes as UTF-8 and writes them with WriteLine, so every append gains a
            // trailing line break; HistoryManager relies on this to close its last record with a
            // blank line. A wrong argument type fails inside the try and is logged.
            WriteFileArgs receiveArg = param as WriteFileArgs;
            lock (_objAppendFileLocker)
            {
                FileStream fileStream = null;
                StreamWriter sw = null;
                try
                {
                    fileStream = new FileStream(receiveArg.Path, FileMode.Append);
                    sw = new StreamWriter(fileStream, Encoding.UTF8);
                    sw.WriteLine(Encoding.UTF8.GetString(receiveArg.Buffer, 0, receiveArg.Buffer.Length));
                    sw.Flush();
                }
                catch (Exception ex)
                {
                    ToolsUtility.LogWriter("IOManager.AppendFile", ex.Message);
                }
                finally
                {
                    // Closing the StreamWriter also closes fileStream, so the second Close below
                    // then has nothing left to do.
                    if (sw != null)
                    {
                        sw.Close();
                        sw = null;
                    }

                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                }
            }
        }

        /// <summary>
        /// 覆盖文件线程安全
        /// </summary>
        /// <param name="param"></param>
        internal void WriteFile(object param)
        {
            // A wrong argument type leaves receiveArg null, and the resulting exception is
            // swallowed with every other failure, so nothing is written and nothing is logged.
            WriteFileArgs receiveArg = param as WriteFileArgs;
            lock (_objWriteFileLocker)
            {

                FileStream fileStream = null;
                try
                {
                    string path = Path.GetDirectoryName(receiveArg.Path);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets
                    // other readers open the file while it is being written.
                    fileStream = new FileStream(receiveArg.Path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    fileStream.Write(receiveArg.Buffer, 0, receiveArg.Buffer.Length);
                    fileStream.Flush();
                }
                catch
                {

                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                }
            }

        }

        /// <summary>
        /// 直接覆盖文件，线程安全
        /// </summary>
        /// <param name="param"></param>
        internal void WriteLastMessageFile(object param)
        {
            // Overwrites the file under the same lock as WriteFile and, like it, swallows every
            // failure; the queued last-string saves use it.
            WriteFileArgs receiveArg = param as WriteFileArgs;
            lock (_objWriteFileLocker)
            {

                FileStream fileStream = null;
                try
                {
                    string path = Path.GetDirectoryName(receiveArg.Path);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                        fileStream = new FileStream(receiveArg.Path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                    else
                    {
                        fileStream = new FileStream(receiveArg.Path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        fileStream.SetLength(0);
                    }

                    fileStream.Write(receiveArg.Buffer, 0, receiveArg.Buffer.Length);
                    fileStream.Flush();
                }
                catch
                {

                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                }
            }

        }

        /// <summary>
        /// 追加文件内容
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="buffer"></param>
        public void AppendInfoToFile(string FileName, byte[] buffer)
        {
            // Goes through QueueWrite, so appends issued in order reach the file in that order,
            // after any earlier queued write.
            WriteFileArgs fileArgs = new WriteFileArgs(FileName, buffer);
            QueueWrite(new WaitCallback(AppendFile), fileArgs);
        }

        /// <summary>
        /// 追加信息到文件
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destTempFileName"></param>
        /// <param name="buffer"></param>
        public void AppendInfoToFile(string sourceFileName, string destTempFileName, byte[] buffer)
        {
            WriteHistoryArgs fileArgs = new WriteHistoryArgs(sourceFileName, buffer, destTempFileName);
            // Unlike the two-argument overload, this bypasses the QueueWrite chain; concurrent
            // calls are serialised only by the append lock, in no guaranteed order.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteHistoryAppendFile), fileArgs);
        }

        /// <summary>
        /// 覆盖信息到文件
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="buffer"></param>
        public void WriteInfoToFile(string FileName, byte[] buffer)
        {
            WriteFileArgs fileArgs = new WriteFileArgs(FileName, buffer);
            // Runs straight on the thread pool, outside the QueueWrite chain, so two calls for the
            // same file may finish in either order and the last one to run wins.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteFile), fileArgs);
        }
        #endregion

        static object _objModifyFileNameLocker = new object();

        /// <summary>
        /// 取不重名的文件名
        /// </summary>
        /// <returns></returns>
        public string GetFileName(string sPath, string sFileName)
        {
            // sPath is joined by plain concatenation and must end with a separator. The base name
            // is cut at the first dot, while the extension is taken after the last one, so if
            // "a.b.txt" exists the candidates are "a(1).txt", "a(2).txt" and so on. Only the name
            // is returned, and the loop ends at the first free one.
            int count = 1;

            // list file info
            FileInfo oFileInfo = new FileInfo(sFileName);
            // decide if file is exist 
            if (File.Exists(sPath + sFileName))
            {
                string sTempFileNameNoEx = sFileName.Split(new char[] { '.' })[0];
                string sNewFileName = string.Empty;
                while (true)
                {
                    sNewFileName = string.Format("{0}({1}){2}", sTempFileNameNoEx,
                                count.ToString(), oFileInfo.Extension);
                    if (File.Exists(sPath + sNewFileName) == false)
                        return sNewFileName;
                    else
                        count++;
                }
            }
            else
            {
                return sFileName;
            }
        }

        #region 配置文件操作...
        public Configure LoadConfigure()
        {
            // A missing file, or any read or parse error, yields DefaultConfigure as a whole and
            // discards values read before the error. If several Config elements appear, the last
            // one's attributes win.
            Configure pConfig = new Configure();
            if (File.Exists(_ConfigurePath))
            {
                FileStream fs = null;
                XmlTextReader xml = null;

                try
                {
                    fs = new FileStream(_ConfigurePath, FileMode.Open);
                    xml = new XmlTextReader(fs);
                    // With no resolver, external DTDs and entities are not fetched.
                    xml.XmlResolver = null;
                    xml.WhitespaceHandling = WhitespaceHandling.None;
                    // MoveToContent stops on the root element and the loop's first Read steps past
                    // it, so Config is looked for below the root, where SaveConfigure puts it.
                    xml.MoveToContent();
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element && xml.Name == "Config")
                        {
                            // Attribute names must match SaveConfigure: SendTime is stored as
                            // "Time" and IsDisplayDoubleMode as "DisplayMode".
                            pConfig._StatuType = SipcCodeDefine.Get_StatusType(xml.GetAttribute("StatusType"));
                            pConfig.MsgSound = SipcCodeDefine.getBool(xml.GetAttribute("MsgSound"));
                            pConfig.MsgShake = SipcCodeDefine.getBool(xml.GetAttribute("MsgShake"));
                            pConfig.SingleNick = SipcCodeDefine.getBool(xml.GetAttribute("SingleNick"));
                            pConfig.SendTime = SipcCodeDefine.getBool(xml.GetAttribute("Time"));
                            pConfig.OnlinePrompt = SipcCodeDefine.getBool(xml.GetAttribute("OnlinePrompt"));
                            pConfig.IsDisplayDoubleMode = SipcCodeDefine.getBool(xml.GetAttribute("DisplayMode"));
                            pConfig.IsShowImpresa = SipcCodeDefine.getBool(xml.GetAttribute("ShowImpresa"));
                            pConfig.Extend_Status = xml.GetAttribute("ExtendStatus");
                            pConfig.DestinationGuid = xml.GetAttribute("DestinationGuid");
                            pConfig.IsSaveMsg = SipcCodeDefine.getBool(xml.GetAttribute("IsSaveMsg"));
                            pConfig._groupType = ToolsUtility.GetGroupType(xml.GetAttribute("groupType"));
                            pConfig.IsRejectSmsAfterOffline = SipcCodeDefine.getBool(xml.GetAttribute("RejectSmsAfterOffline"));
                        }
                    }
                }
                catch
                {
                    pConfig = DefaultConfigure();
                }
                finally
                {
                    if (xml != null)
                    {
                        xml.Close();
                        xml = null;
                    }
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                }
            }
            else
                pConfig = DefaultConfigure();
            return pConfig;
        }

        public Configure DefaultConfigure()
        {
            // Used both for a missing file and after a failed load. IsRejectSmsAfterOffline is not
            // set here and keeps whatever value Configure's constructor gives it.
            Configure pConfig = new Configure();
            pConfig.MsgSound = true;
            pConfig.MsgShake = false;
            pConfig.MsgSound = true;
            pConfig.SingleNick = true;
            pConfig.SendTime = false;
            pConfig.OnlinePrompt = false;
            pConfig._StatuType = StatusType.Online;
            pConfig.IsDisplayDoubleMode = false;
            pConfig.IsShowImpresa = true;
            pConfig.Extend_Status = "";
            pConfig.DestinationGuid = "";
            pConfig.IsSaveMsg = true;
            pConfig._groupType = GroupType.Contacts;
            return pConfig;
        }

        public void SaveConfigure(Configure pConfig)
        {
            // Serialises into memory first and queues a file write only when serialisation
            // succeeded, so a failure leaves the old Configure.xml in place. Because the write is
            // queued, a LoadConfigure right after this may still read the previous file.
            WriteFileArgs setAccountArg = null;
            MemoryStream writer = null;
            XmlTextWriter xml = null;

            try
            {
                writer = new MemoryStream();
                xml = new XmlTextWriter(writer, Encoding.GetEncoding("UTF-8"));

                // No XML declaration is written; the output starts with the configuration root.
                xml.WriteStartElement("configuration");
                xml.WriteStartElement("Config");
                xml.WriteAttributeString("MsgSound", SipcCodeDefine.setBool(pConfig.MsgSound));
                xml.WriteAttributeString("MsgShake", SipcCodeDefine.setBool(pConfig.MsgShake));
                xml.WriteAttributeString("SingleNick", SipcCodeDefine.setBool(pConfig.SingleNick));
                xml.WriteAttributeString("Time", SipcCodeDefine.setBool(pConfig.SendTime));
                xml.WriteAttributeString("OnlinePrompt", SipcCodeDefine.setBool(pConfig.OnlinePrompt));
                // StatusType is stored as the enum's integer value, which LoadConfigure passes to
                // Get_StatusType.
                xml.WriteAttributeString("StatusType", ((int)pConfig._StatuType).ToString());
                xml.WriteAttributeString("DisplayMode", SipcCodeDefine.setBool(pConfig.IsDisplayDoubleMode));
                xml.WriteAttributeString("ShowImpresa", SipcCodeDefine.setBool(pConfig.IsShowImpresa));
                xml.WriteAttributeString("ExtendStatus", pConfig.Extend_Status);
                xml.WriteAttributeString("RejectSmsAfterOffline", SipcCodeDefine.setBool(pConfig.IsRejectSmsAfterOffline));
                xml.WriteAttributeString("DestinationGuid", pConfig.DestinationGuid);
                xml.WriteAttributeString("IsSaveMsg", SipcCodeDefine.setBool(pConfig.IsSaveMsg));
                xml.WriteAttributeString("groupType", ToolsUtility.SetGroupType(pConfig._groupType));
                xml.WriteEndElement();
                xml.WriteEndElement();

                // Flush pushes the writer's buffered output into the MemoryStream; without it,
                // ToArray could return a truncated document.
                xml.Flush();

                setAccountArg = new WriteFileArgs(_ConfigurePath, writer.ToArray());
            }
            catch (Exception ex)
            {
                ToolsUtility.LogWriter("WriteConfigFile", ex.ToString());
            }
            finally
            {
                if (xml != null)
                {
                    xml.Close();
                    xml = null;
                }

                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }

            if (setAccountArg != null)
                QueueWrite(new WaitCallback(WriteFile), setAccountArg);
        }

        #endregion

        #region 头像操作...

        public Image LoadPortrait(string uri, out string crc, out string path)
        {
            // Looks for "<sid>.bmp" in the portrait folder. If it does not exist, the method
            // returns null with path still set to where the file would be and crc empty. The crc
            // is read from the ".crc" companion before the image, so a bitmap without that file
            // makes the reader throw, and all three outputs are cleared.
            crc = string.Empty;
            Image pImage = null;
            path = string.Empty;
            StreamReader sr = null;
            string sid = SipcCodeDefine.getSidFromUri(uri);
            path = sid + ".bmp";
            path = Path.Combine(_PortraitPath, path);
            try
            {
                if (File.Exists(path))
                {
                    sr = new StreamReader(path + ".crc", Encoding.UTF8);
                    crc = sr.ReadLine();
                    // The cache key is the trimmed, lower-cased path, the same form that
                    // SavePortrait and LoadPortraitByID use; callers get the cached Bitmap
                    // instance itself.
                    pImage = _hstPortrait[path.Trim().ToLower()] as Bitmap;
                    if (pImage == null)
                    {
                        // Loading through a MemoryStream means the Bitmap does not keep the file
                        // open, so a later save can overwrite it.
                        pImage = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));

                        _hstPortrait[path.Trim().ToLower()] = pImage;
                    }
                }
            }
            catch (Exception ex)
            {
                pImage = null;
                crc = string.Empty;
                path = string.Empty;
                ToolsUtility.LogWriter("FileManager.LoadPortrait", ex.ToString());
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }

            return pImage;
        }

        public string MobileBuddyPortraitPath
        {
            get
            {
                return Path.Combine(_DefaultPortraitPath, "00.png");
            }
        }

        public Image MobileBuddyPortrait
        {
            get
            {
                // Loads "00.png" from the default folder, scales it to 32x32 and keeps it in
                // _DefaultMobileBuddyPortrait, separate from the hashtable. A missing file or a
                // failed load returns null and is retried on the next access.
                if (_DefaultMobileBuddyPortrait != null)
                {
                    return _DefaultMobileBuddyPortrait;
                }
                string sPath = MobileBuddyPortraitPath;
                if (!File.Exists(sPath))
                    return null;
                try
                {
                    Bitmap b1 = new Bitmap(new MemoryStream(File.ReadAllBytes(sPath)));
                    Bitmap b2 = new Bitmap(32, 32);
                    Graphics g = Graphics.FromImage(b2);
                    g.DrawImage(b1, new Rectangle(0, 0, 32, 32), new Rectangle(0, 0, b1.Width, b1.Height), GraphicsUnit.Pixel);
                    g.Dispose();
                    g = null;
                    b1.Dispose();
                    b1 = null;
                    _DefaultMobileBuddyPortrait = b2;
                    return b2;
                }
                catch (Exception ex)
                {
                    ToolsUtility.LogWriter("FileManager.LoadPortrait", ex.ToString());
                }
                return null;
            }
        }

        public Image LoadDefaultPortrait(GenderType pType, out string pPath)
        {
            // Boy maps to "02.png", Girl to "01.png" and UnKnown to "00.png". pPath is filled only
            // on the call that loads the image; once the image is cached, later calls return it
            // with pPath empty.
            pPath = string.Empty;
            switch (pType)
            {
                case GenderType.Boy:
                    if (_DefaultBoyPortrait == null)
                        _DefaultBoyPortrait = LoadPortraitByID("02", out pPath);
                    return _DefaultBoyPortrait;
                case GenderType.Girl:
                    if (_DefaultGirlPortrait == null)
                        _DefaultGirlPortrait = LoadPortraitByID("01", out pPath);
                    return _DefaultGirlPortrait;
                case GenderType.UnKnown:
                    if (_DefaultUnknownPortrait == null)
                        _DefaultUnknownPortrait = LoadPortraitByID("00", out pPath);
                    return _DefaultUnknownPortrait;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 保存头像
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="crc"></param>
        /// <param name="buffer"></param>
        /// <param name="image"></param>
        public string SavePortrait(string uri, string crc, byte[] buffer, Bitmap image)
        {
            // The new image goes into the cache at once, so LoadPortrait returns it even before
            // the disk writes finish. The disk gets buffer, not image, and nothing checks that
            // they hold the same picture.
            string sid = SipcCodeDefine.getSidFromUri(uri);
            string path = sid + ".bmp";
            path = Path.Combine(_PortraitPath, path);

            _hstPortrait[path.Trim().ToLower()] = image;
            // The bitmap and its ".crc" file are two separate pool items outside QueueWrite. The
            // write lock keeps them from overlapping, but they may land in either order.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteFile), new WriteFileArgs(path, buffer));
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteFile), new WriteFileArgs(path + ".crc", Encoding.UTF8.GetBytes(crc)));
            return path;
        }

        private Image LoadPortraitByID(string id, out string path)
        {
            // The cache is consulted only after File.Exists succeeds, so a deleted file yields
            // null even if a cached copy exists. New images are drawn at 64x64 and stored under
            // the same key form as LoadPortrait uses; on failure, path is cleared and null is
            // returned.
            path = id + ".png";
            path = Path.Combine(_DefaultPortraitPath, path);

            if (File.Exists(path))
            {
                try
                {
                    Bitmap b1 = null;
                    //尝试从缓存中加载此头像
                    Bitmap pimage = _hstPortrait[path.Trim().ToLower()] as Bitmap;
                    if (pimage != null)
                    {
                        return pimage;
                    }

                    b1 = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                    pimage = new Bitmap(64, 64);
                    Graphics g = Graphics.FromImage(pimage);
                    g.DrawImage(b1, new Rectangle(0, 0, 64, 64), new Rectangle(0, 0, b1.Width, b1.Height), GraphicsUnit.Pixel);
                    g.Dispose();
                    g = null;
                    b1.Dispose();
                    b1 = null;
                    _hstPortrait[path.Trim().ToLower()] = pimage;
                    return pimage;
                }
                catch (Exception ex)
                {
                    ToolsUtility.LogWriter("FileManager.LoadPortraitByID", ex.ToString());
                    path = string.Empty;
                }
            }
            return null;
        }

        #endregion

        #region 缓存发送记录的操作操作...

        /// <summary>
        /// 写入内容
        /// </summary>
        /// <param name="path"></param>
        /// <param name="list"></param>
        void SaveLastString(string path, ArrayList list)
        {
            // A null list writes nothing, while an empty list queues an empty file. Each entry is
            // followed by CRLF; entries must be strings, because foreach casts them, and must be
            // single-line for LoadLastString to read them back one per entry.
            if (list == null)
                return;

            string newLine = "\r\n";

            StringBuilder sb = new StringBuilder();
            foreach (String s in list)
            {
                sb.Append(s);
                sb.Append(newLine);
            }

            WriteFileArgs args = new WriteFileArgs(path, Encoding.UTF8.GetBytes(sb.ToString()));
            // Queued, so successive saves reach the file in call order and the last one wins.
            QueueWrite(new WaitCallback(WriteLastMessageFile), args);

            sb = null;
        }

        ArrayList LoadLastString(string path)
        {
            // Returns at most the first 10 lines. A missing or unreadable file is logged and
            // yields an empty list, never null, and entries read before an error are kept.
            ArrayList list = new ArrayList();

            FileStream fileStream = null;
            StreamReader sr = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open);
                sr = new StreamReader(fileStream, Encoding.UTF8);

                int count = 0;
                while (sr.Peek() >= 0)
                {
                    count++;
                    list.Add(sr.ReadLine());
                    if (count >= 10)
                        break;
                }
            }
            catch (Exception ex)
            {
                ToolsUtility.LogWriter("IMCore.IOManager.LoadReceivedString", ex.ToString());
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            return list;
        }

        public void SaveLastSentString(ArrayList list)
        {
            SaveLastString(_LastSentStringPath, list);
        }

        public ArrayList LoadLastSentString()
        {
            return LoadLastString(_LastSentStringPath);
        }

        #endregion
    }
}
