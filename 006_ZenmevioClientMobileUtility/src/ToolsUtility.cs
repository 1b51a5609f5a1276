/*
 * Holds the mobile client's process-wide state and helpers as static members: install and data
 * folder paths created on demand, device and connection settings read lazily from text files in
 * the install folder's LiveUpdate directory, string and image resource sets loaded by the static
 * constructor, province and city tables loaded from a resource file, several log writers, and
 * text, layout and icon helpers. Path fields are filled by static initializers before the static
 * constructor calls SetRM, so resource loading can rely on the install path. The XML GPRS log
 * needs CreateLogGprsWrite to run before the per-record LogGprsWriter, since only it picks the
 * file name. Most readers and loggers swallow I/O errors and fall back to null, empty or default
 * values.
 */
#region Namespace Reference
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections;
using System.Resources;
using System.Text;
using Microsoft.Win32;

using Zenmevio.Client.Mobile.Api.Other;
using Zenmevio.Client.Mobile.Utility.StringTable;
#endregion

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// 定义手机客户端的工具类
    /// </summary>
    public class ToolsUtility
    {
        /// <summary>
        /// Runs after every static field initializer, so ApplicationPath2 is already set when SetRM
        /// builds resource paths from it; the resource sets are therefore loaded before any member
        /// of the class is first used.
        /// </summary>
        static ToolsUtility() { SetRM(); }
        #region Variable Declaration

        /// <summary>
        /// A single input panel instance is created during type initialization and shared through
        /// this field.
        /// </summary>
        public static Microsoft.WindowsCE.Forms.InputPanel ipanel = new Microsoft.WindowsCE.Forms.InputPanel();
        /// <summary>
        /// 用户信息修改最大文件尺寸(50k)
        /// </summary>
        public const int UserFaceMaxFileSize = 51200;
        /// <summary>
        /// 普通短信附件文件最大尺寸(200k)
        /// </summary>
        public const int MaxFileSize = 204800;
        #region 客户端UI尺寸和坐标变量
        public const int iTabpageStartY1 = 76; //每一个tabpage的起始Y坐标
        public const int iTabPageHeight1 = 76; //每一个tabpage的高度
        /// <summary>
        /// Scales 60 in Pocket PC mode and 20 otherwise; it is recomputed on every get, so it
        /// follows later changes to _IsPocketPCVersion.
        /// </summary>
        public static int TabControlHeight_History //每一个tabpage的高度
        {
            get
            {
                if (_IsPocketPCVersion)
                    return fg.helper.Scale(60);
                else
                    return fg.helper.Scale(20);
            }
        }

        /// <summary>
        /// Same rule as TabControlHeight_History, but with 40 outside Pocket PC mode.
        /// </summary>
        public static int TabControlHeight_MainForm //每一个tabpage的高度
        {
            get
            {
                if (_IsPocketPCVersion)
                    return fg.helper.Scale(60);
                else
                    return fg.helper.Scale(40);
            }

        }
        #endregion
        public static string _ssic = "";
        #region 一些常量
        public static System.Windows.Forms.Control TreeView;
        //收到系统消息话原始字符串分隔符
        public const string _strSystemMsgSplit =
            "#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*";

        //收到飞信消息话原始字符串分隔符
        public const string _strFeitionMsgSplit =
             "#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*";
        //收到彩信消息话原始字符串分隔符
        public const string _strGroupMsgSplit = "#*#";
        //检测程序是否打开使用互斥体的句柄
        public static IntPtr hMutex = IntPtr.Zero;
        /// <summary>
        /// 是否是compact framework版本，默认true，否则就是qvga模式
        /// </summary>        
        public static bool _IsPocketPCVersion = true;
        /// <summary>
        /// 是否从短信模式重新登录
        /// </summary>        
        public static bool _IsReLoginFromSmsModel = false;
        private static bool _IsCancelRecord = false;
        public static bool IsCancelRecord
        {
            get { return ToolsUtility._IsCancelRecord; }
            set { ToolsUtility._IsCancelRecord = value; }
        }
        /// <summary>
        /// 基础界面的宽度
        /// </summary>
        public static int _intBasicUIWidth = 176;
        /// <summary>
        /// 是否是240X320的qvga模式
        /// </summary>
        public static bool _IsQvgaModel = false;
        /// <summary>
        /// 不在任何组中的联系人的组标识
        /// </summary>
        public static readonly string _NotInGroupIdentity = "-101";
        public static bool _IsCurrentInfo = true;
        #endregion

        #region 全局共享的集合对象
        /// <summary>
        /// This class never assigns these configuration objects; the feature getters below check
        /// _systemConfig for null, while GetMySelfDeviceImage reads _Configure without a check.
        /// </summary>
        public static Configure _Configure;
        public static SystemConfig _systemConfig;
        public static Authorization _globalAuthorization;
        public static UserInfoConfig _MyUserInfoConfig = new UserInfoConfig();
        public static ArrayList alEmotionPrefix;
        public static ArrayList alEmotion;
        public static ArrayList _HoldonMessage = new ArrayList(10);
        public static Zenmevio.Client.Mobile.Utility.FolderBrowser.FolderBrowser FolderBrowser;
        /// <summary>
        /// 程序集所在的安装路径
        /// </summary>
        public static string ApplicationPath2 = System.IO.Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\";
        /// <summary>
        /// LogWriter, LogGprs, the plain-text LogGprsWriter and WriterLogFile all append through
        /// this one shared instance; the exception log and the XML GPRS log open their files
        /// themselves.
        /// </summary>
        public static IOManager ioManager = new IOManager();
        /// <summary>
        /// 省份列表
        /// </summary>
        public static Hashtable Provinces = new Hashtable();
        /// <summary>
        /// 城市列表
        /// </summary>
        public static Hashtable City = new Hashtable();
        #endregion
        #endregion

        #region 系统给开发商定制的手机型号
        private static string _ledShakeIndex;
        public static string LedShakeIndex
        {
            get
            {
                // Only a successful read is cached: while the file is missing or unreadable the
                // field stays null, so every get looks for the file again.
                if (_ledShakeIndex == null)
                {
                    string sFilePath = ApplicationPath2 + "LiveUpdate\\LedShakeIndex.xml";
                    if (File.Exists(sFilePath))
                    {
                        StreamReader sr = null;
                        try
                        {
                            sr = new StreamReader(sFilePath, Encoding.UTF8);
                            // The whole file, trimmed, becomes the value, not just its first line.
                            _ledShakeIndex = sr.ReadToEnd().Trim();
                        }
                        catch { }
                        finally
                        {
                            if (sr != null)
                                sr.Close();
                        }
                    }
                }
                return _ledShakeIndex;
            }
        }

        /// <summary>
        /// 将文件转存到根目录下
        /// </summary>
        /// <param name="p_strTargetFilepath"></param>
        /// <returns></returns>
        public static bool blnDumpFile(string p_strTargetFilepath)
        {
            bool blnRet = false;
            // A null or blank path fails at once.
            if (p_strTargetFilepath == null || p_strTargetFilepath.Trim().Length < 1) return blnRet;
            // A path that no longer exists counts as success, since there is nothing left to
            // remove.
            if (!File.Exists(p_strTargetFilepath)) return true;

            // The fallback target keeps the file name but places it in the data folder
            // ApplicationPath.
            string strTemp = ApplicationPath + new FileInfo(p_strTargetFilepath).Name;
            try
            {
                try
                {
                    // Deleting is tried first; only if File.Delete throws, for example for a file
                    // in use, does the code fall back to moving it out of the way.
                    File.Delete(p_strTargetFilepath);
                }
                catch
                {
                    if (File.Exists(strTemp))
                    {
                        // The counter is appended after the whole name, extension included: with
                        // "x.jpg" taken it tries "x.jpg0", then "x.jpg1", and so on until a free
                        // name is found.
                        int c = 0;
                        while (true)
                        {
                            if (!File.Exists(strTemp + c)) { strTemp += c; break; }
                            c++;
                        }
                    }
                    File.Move(p_strTargetFilepath, strTemp);
                }
            }
            catch
            { }

            // Success is judged only by the source being gone, so a failed move yields false;
            // errors from either step are swallowed.
            blnRet = !File.Exists(p_strTargetFilepath);
            return blnRet;
        }

        public static bool IsEvritraEt880
        {
            get
            {
                // True only on an exact match with this fixed identity string; while ModelIdentity
                // is null the result is false.
                if (ModelIdentity == "1020060020001")
                    return true;
                else
                    return false;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="dictory">虚拟目录名</param>
        /// <returns></returns>
        public static string GetCameraPicturePath(string dictory)
        {
            // Plain concatenation: dictory must end with a path separator for the file to land
            // inside that folder.
            return dictory + GetCameraPicturePath();
        }

        public static string GetCameraPicturePath()
        {
            // Builds a fixed prefix, the local year, month, day, hour, minute and second, then
            // ".jpg"; the parts are not zero-padded, so month 3 appends "3" and minute 5 appends
            // "5", giving names of varying length.
            StringBuilder sb = new StringBuilder();
            sb.Append("Fetion-");
            sb.Append(DateTime.Now.Year.ToString());
            sb.Append(DateTime.Now.Month.ToString());
            sb.Append(DateTime.Now.Day.ToString());
            sb.Append(DateTime.Now.Hour.ToString());
            sb.Append(DateTime.Now.Minute.ToString());
            sb.Append(DateTime.Now.Second.ToString());
            sb.Append(".jpg");
            return sb.ToString();
        }


        //默认的手机型号
        private static string _strDefaultModelIdentity;
        public static string ModelIdentity
        {
            //客户端手机型号从一个配置文件中读取
            get
            {
                // Read once from the first line of LiveUpdate\Identity.xml; if the file is
                // missing, empty (ReadLine returns null and Trim throws) or unreadable, the field
                // stays null and the file is tried again on the next get.
                if (_strDefaultModelIdentity == null)
                {
                    string sFilePath = ApplicationPath2 + "LiveUpdate\\Identity.xml";
                    if (File.Exists(sFilePath))
                    {
                        StreamReader sr = null;
                        try
                        {
                            sr = new StreamReader(sFilePath, Encoding.UTF8);
                            _strDefaultModelIdentity = sr.ReadLine().Trim();
                        }
                        catch { }
                        finally
                        {
                            if (sr != null)
                                sr.Close();
                        }
                    }
                }

                return _strDefaultModelIdentity;
            }
        }

        /// <summary>
        /// These defaults stay until ReadGPRSConnModel reads the values from the identity file; the
        /// GUID stays null if it is never read.
        /// </summary>
        public static string m_sGPRSConnType = "0";
        public static string m_sGPRSCreateConn = "0";
        public static string m_sGPRSConnGuid;
        /// <summary>
        /// 客户端手机版本及手机型号
        /// </summary>
        public static ApplicationConfig _AppConfig;
        /// <summary>
        /// Reads the same file as ModelIdentity but skips its first line; lines two to four give
        /// connection type, connection GUID and the create-connection flag, in that order. If the
        /// file ends early, the missing line makes Trim throw, the error is swallowed, and fields
        /// after that point keep their previous values: a two-line file updates only
        /// m_sGPRSConnType.
        /// </summary>
        public static void ReadGPRSConnModel()
        {
            string sFilePath = ApplicationPath2 + "LiveUpdate\\Identity.xml";
            if (File.Exists(sFilePath))
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(sFilePath, Encoding.UTF8);

                    string s = sr.ReadLine().Trim();
                    m_sGPRSConnType = sr.ReadLine().Trim();
                    m_sGPRSConnGuid = sr.ReadLine().Trim();
                    m_sGPRSCreateConn = sr.ReadLine().Trim();
                }
                catch { }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
        }
        /// <summary>
        /// 取得关于对话窗口内的手机型号，且检测文件是否存在
        /// </summary>
        /// <returns></returns>
        public static string AboutVersionCaptionInfo
        {
            //客户端手机型号从一个配置文件中读取
            get
            {
                // Starts from the cached model-identity field rather than the ModelIdentity
                // property, so the fallback is null unless ModelIdentity has been read before.
                string sModelIdentity = _strDefaultModelIdentity;
                string sFilePath = ApplicationPath2 + "LiveUpdate\\AboutCaption.xml";
                if (File.Exists(sFilePath))
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(sFilePath, Encoding.UTF8);
                        // When the about-caption file exists, its whole trimmed content wins over
                        // the model identity.
                        sModelIdentity = sr.ReadToEnd().Trim();
                    }
                    catch
                    {
                        sModelIdentity = _strDefaultModelIdentity;
                    }
                    finally
                    {
                        if (sr != null)
                            sr.Close();
                    }
                }
                else
                    sModelIdentity = _strDefaultModelIdentity;
                return sModelIdentity;
            }
        }

        #endregion

        #region 客户端DataDir路径管理

        private static string sCabFilePath;
        public static string m_sCabFilePath
        {
            get
            {
                // Built once from the personal folder root with a trailing backslash and created
                // if missing; later gets return the cached string without checking the folder
                // again.
                if (sCabFilePath == null || sCabFilePath.Length == 0)
                {
                    sCabFilePath = PInvokeLib.GetFolderPath(PInvokeLib.CSIDL.CSIDL_PERSONAL) + "\\";
                    if (!Directory.Exists(sCabFilePath))
                        Directory.CreateDirectory(sCabFilePath);
                }
                return sCabFilePath;
            }
        }
        public const string m_sCabFileName = "FetionUpdateSetup.cab";
        /// <summary>
        /// 飞信手机客户端应用程序所在路径
        /// </summary>
        private static string applicationPath;
        public static string ApplicationPath
        {
            get
            {
                // Built once as a subfolder of the personal folder and created if missing; every
                // data file path in this class is derived from it.
                if (applicationPath == null || applicationPath.Length == 0)
                {
                    applicationPath = PInvokeLib.GetFolderPath(PInvokeLib.CSIDL.CSIDL_PERSONAL) + "\\Fetion\\";
                    if (!Directory.Exists(applicationPath))
                        Directory.CreateDirectory(applicationPath);
                }
                return applicationPath;
            }
        }

        /// <summary>
        /// Static initializers like this one read ApplicationPath during type initialization, so
        /// the backing field applicationPath is filled before any method runs; WriterLogFile relies
        /// on that by reading the field directly.
        /// </summary>
        public static string engineer_mode_FolderPath = ApplicationPath + "CacheFile\\Enginerr_Mode.txt";

        /// <summary>
        /// 系统配置的缓存文件路径
        /// </summary>
        public static string _SystemConfigPath = System.IO.Path.Combine(ApplicationPath, "CacheFile\\SystemConfig.txt");

        /// <summary>
        /// Only the path is computed here; the getter below recreates the folder whenever it has
        /// gone missing.
        /// </summary>
        private static string defaultFolderPath = ApplicationPath + "ReceiveFile\\";

        /// <summary>
        /// 设置选择文件浏览的初始目录,存放接收到的文件的地方
        /// </summary>
        public static string DefaultFolderPath
        {
            get
            {
                if (!Directory.Exists(defaultFolderPath))
                    Directory.CreateDirectory(defaultFolderPath);
                return defaultFolderPath;
            }
        }

        /// <summary>
        /// 默认头像缓存路径
        /// </summary>
        private static string defaultPortraitPath2 = ApplicationPath + "Portrait2\\";
        /// <summary>
        /// 默认头像缓存路径
        /// </summary>
        public static string DefaultPortraitPath2
        {
            get
            {
                if (!Directory.Exists(defaultPortraitPath2))
                    Directory.CreateDirectory(defaultPortraitPath2);
                return defaultPortraitPath2;
            }
        }


        /// <summary>
        /// 存放默认的系统头像的申明的地方
        /// </summary>
        private static string defaultPortraitPath = ApplicationPath2 + "Portrait\\";
        /// <summary>
        /// 存放默认的系统头像的地方
        /// </summary>
        public static string DefaultPortraitPath
        {
            get
            {
                // Unlike the other folders, this one sits under the install folder
                // ApplicationPath2, not under the data folder.
                if (!Directory.Exists(defaultPortraitPath))
                    Directory.CreateDirectory(defaultPortraitPath);
                return defaultPortraitPath;

            }
        }

        /// <summary>
        /// 存放用户自定义系统头像的申明的地方
        /// </summary>
        private static string custPortrait = ApplicationPath + "CustPortrait\\";
        /// <summary>
        /// 存放用户自定义系统头像的地方
        /// </summary>
        public static string CustPortrait
        {
            get
            {
                if (!Directory.Exists(custPortrait))
                    Directory.CreateDirectory(custPortrait);
                return custPortrait;
            }
        }

        /// <summary>
        /// 获取或设置存放语音剪辑的路径（只读）
        /// </summary>
        private static string defaultVoiceClipPath = ApplicationPath + "VoiceClip\\";
        /// <summary>
        /// 获取或设置存放语音剪辑的路径（只读）
        /// </summary>
        public static string DefaultVoiceClipPath
        {
            get
            {
                if (!Directory.Exists(defaultVoiceClipPath))
                    Directory.CreateDirectory(defaultVoiceClipPath);
                return defaultVoiceClipPath;
            }
        }
        #endregion

        #region 存放语音剪辑的路径管理

        /// <summary>
        /// 获取语音文件或剪辑的类型(只读)
        /// </summary>
        public static string VoiceClipFileType
        {
            get
            {
                // The extension is given without a leading dot.
                return "wav";
            }
        }
        #endregion

        #region IsEnableSearchService / IsEnableAddressBook / IsAddress_Enabled / IsMatch_Enabled
        /// <summary>
        /// Any value other than exactly "1", including null and empty, reads as disabled in
        /// IsAddress_Enabled and IsMatch_Enabled.
        /// </summary>
        public static string _Address_Enabled;
        public static string _Match_Enabled;
        public static string _CheckImsi = string.Empty;
        /// <summary>
        /// 是否允许搜索服务状态
        /// </summary>
        public static bool IsEnableSearchService
        {
            get
            {
                // Missing configuration counts as disabled, and only the string "1" enables the
                // service.
                if (_systemConfig == null || _systemConfig.clientConfig == null) return false;
                if (_systemConfig.clientConfig.enable_search_service == "1")
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 是否允许通讯录服务
        /// </summary>
        public static bool IsEnableAddressBook
        {
            get
            {
                // Same rule as IsEnableSearchService, applied to the address-book flag.
                if (_systemConfig == null || _systemConfig.clientConfig == null) return false;
                if (_systemConfig.clientConfig.enable_addressbook == "1")
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 是否显示个人资料当前所在地按钮
        /// </summary>
        public static bool IsAddress_Enabled
        {
            get
            {
                if (_Address_Enabled == null || _Address_Enabled == string.Empty)
                    return false;
                else if (_Address_Enabled == "1")
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 是否显示星座按钮
        /// </summary>
        public static bool IsMatch_Enabled
        {
            get
            {
                if (_Match_Enabled == null || _Match_Enabled == string.Empty)
                    return false;
                else if (_Match_Enabled == "1")
                    return true;
                else
                    return false;
            }
        }

        public static bool IsSELMELIN_SIM
        {
            get
            {
                try
                {
                    // The IMSI is fetched on every get, but only the first five characters from
                    // the first successful read are kept in _CheckImsi and reused afterwards.
                    StringBuilder sbImsi = new StringBuilder(64);                    
                    ToolsUtility.LogWriter("robin add in 2009-8-13", "open");
                    OtherApi.GetIMSI(sbImsi);
                    if (_CheckImsi == null || _CheckImsi == string.Empty)
                    {
                        _CheckImsi = sbImsi.ToString().Substring(0, 5);
                        ToolsUtility.LogWriter("robin add in 2009-8-13", _CheckImsi);
                    }

                    // True only for one of four fixed prefixes; every other prefix gives false.
                    if (_CheckImsi.Equals("46000") || _CheckImsi.Equals("46002") || _CheckImsi.Equals("46007") || _CheckImsi.Equals("45412")) // 46007-TD
                        return true;
                    else
                        return false;
                }
                catch (Exception)
                {
                    // Any failure, such as an IMSI shorter than five characters making Substring
                    // throw, reads as false.
                    return false;
                }
            }

        }
        #endregion

        /// <summary>
        /// 是否只检测中国的卡
        /// </summary>
        public static bool _IsCheckImsi = true;
        /// <summary>
        /// 取得默认没有头像合作者的头像信息
        /// </summary>
        /// <returns></returns>
        public static Image GetDefaultPhoneContactProtrait()
        {
            return GetResourceImage("Chat_Single");
        }
        #region 加载资源
        /// <summary>
        /// 返回资源型的Image
        /// </summary>
        /// <param name="sImageName"></param>
        /// <returns></returns>
        public static Image GetResourceImage(string sImageName)
        {
            // ResourceSet.GetObject returns null for an unknown name and "as" returns null for a
            // non-image object, so callers get null rather than an exception in those cases.
            return rsImages.GetObject(sImageName) as Image;
        }

        public static void ReleaseAllResource()
        {
            // Setting rm to null lets a later SetRM call build the string resource sets again.
            rm.Close();
            rm.Dispose();
            rm = null;
            rsImages.Close();
        }
        /// <summary>
        /// 加载省地市区分
        /// </summary>
        public static void LoadStringResource()
        {
            // Loads only while the province table is empty; the guard does not look at City.
            if (Provinces.Count < 1)
            {
                using (ResourceReader rr =
                    new ResourceReader(ApplicationPath2 + "StringResource.resources"))
                {
                    IDictionaryEnumerator id = rr.GetEnumerator();
                    while (id.MoveNext())
                    {
                        string strKey = id.Key.ToString();
                        // Keys have the form "type;rest": type "1" adds a province keyed by rest,
                        // type "2" adds a city keyed by rest, and other types are ignored. City
                        // keys are themselves "province,code", which GetCityFromCode and
                        // getCityFromProvince split on the comma.
                        string[] keys = strKey.Split(";".ToCharArray());
                        switch (keys[0])
                        {
                            case "1":
                                // Hashtable.Add throws on a repeated key, which ends loading with
                                // the tables partly filled; the using block still disposes the
                                // reader.
                                ToolsUtility.Provinces.Add(keys[1], id.Value);
                                break;
                            case "2":
                                ToolsUtility.City.Add(keys[1], id.Value);
                                break;
                        }
                    }

                    id = null;
                }
            }
        }

        public static string GetProvinceCodeFromName(string ProvinceName)
        {
            // Linear search by display name that returns the first matching key, or "bj" when no
            // province matches; it does not load the table first.
            foreach (string deKey in ToolsUtility.Provinces.Keys)
                if (ToolsUtility.Provinces[deKey].ToString() == ProvinceName)
                    return deKey;
            return "bj";
        }

        /// <summary>
        /// 根据省份代码获得省份名
        /// </summary>
        /// <param name="code">省份代码</param>
        /// <returns>省份名</returns>
        public static string GetProvinceFromCode(string code)
        {
            string provinceName = "";
            // A null code returns the empty string without touching the table.
            if (code == null) return provinceName;
            try
            {
                if(ToolsUtility.Provinces.Count<1)
                    ToolsUtility.LoadStringResource();
                // The table is loaded first if empty. A missing code yields a null entry whose
                // ToString throws, and the catch turns that into the "未知" text.
                provinceName = ToolsUtility.Provinces[code].ToString();
            }
            catch
            {
                provinceName = "未知";
            }
            return provinceName;
        }
        public static string GetCityCodeFromName(string CityName)
        {
            // Returns the whole city key in its "province,code" form, not only the code, or "99"
            // when nothing matches; like the province search it does not load the table first.
            foreach (string deKey in ToolsUtility.City.Keys)
                if (ToolsUtility.City[deKey].ToString() == CityName)
                    return deKey;
            return "99";
        }
        /// <summary>
        /// 取得组的分类类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string SetGroupType(GroupType type)
        {
            // Maps Contacts to "2" and Statu to "1"; any other value, Device included, maps to
            // "3".
            if (type == GroupType.Contacts)
                return "2";
            else if (type == GroupType.Statu)
                return "1";
            else// (type == GroupType.Device)
                return "3";
        }
        /// <summary>
        /// 取得组类型
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static GroupType GetGroupType(string val)
        {
            // Inverse of SetGroupType, except that any unrecognised string, null included, maps to
            // Device: GetGroupType("7") returns Device.
            if (val == "2")
                return GroupType.Contacts;
            else if (val == "1")
                return GroupType.Statu;
            else// (type == GroupType.Device)
                return GroupType.Device;
        }
        /// <summary>
        /// 根据行政区划代码获得行政区划名
        /// </summary>
        /// <param name="code">行政区划代码</param>
        /// <returns>行政区划名</returns>
        public static string GetCityFromCode(string code)
        {
            string CityName = "";
            try
            {
                if (City.Count < 1)
                    LoadStringResource();
                foreach (string Province in ToolsUtility.City.Keys)
                {
                    // Only the code after the comma is compared, so one code under two provinces
                    // resolves to whichever key the Hashtable enumerates first. No match leaves
                    // the empty string; a key without a comma throws and gives "未知".
                    string sCode = Province.Split(",".ToCharArray())[1];
                    if (sCode == code)//只需要取得行政区划代码就行了
                    {
                        CityName = ToolsUtility.City[Province].ToString();
                        break;
                    }
                }
            }
            catch
            {
                CityName = "未知";
            }
            return CityName;
        }

        public static Hashtable getCityFromProvince(string ProvinceAbbreviation)
        {
            // Builds a new table of code to city name for one province abbreviation. It reads City
            // as it is, so it returns an empty table if LoadStringResource has not run, and two
            // cities with the same code under one province make Add throw.
            Hashtable result = new Hashtable();
            string[] keys;
            foreach (object o in ToolsUtility.City.Keys)
            {
                string strKey = o.ToString();
                keys = strKey.Split(",".ToCharArray());
                if (keys[0] == ProvinceAbbreviation)
                    result.Add(keys[1], ToolsUtility.City[o]);
            }
            return result;
        }


        /// <summary>
        /// 资源文件管理
        /// </summary>
        public static void SetRM()
        {
            // Guarded by rm only, so repeated calls are cheap, and after ReleaseAllResource a call
            // reloads all three string sets.
            if (rm == null)
            {
                // The UI string set follows the system language check; the error-description and
                // about-caption sets use the same files in both branches.
                if (PInvokeLib.IsCHS())
                {
                    rm = new System.Resources.ResourceSet(ApplicationPath2 + "FetionMUI.zh-CN.resources");
                    errorDescription = new System.Resources.ResourceSet(ApplicationPath2 + "FetionErrorDescription-CN.resources");
                    aboutCaption = new System.Resources.ResourceSet(ApplicationPath2 + "FetionAboutCaption.resources");
                }
                else
                {
                    rm = new System.Resources.ResourceSet(ApplicationPath2 + "FetionMUI.en-US.resources");
                    errorDescription = new System.Resources.ResourceSet(ApplicationPath2 + "FetionErrorDescription-CN.resources");
                    aboutCaption = new System.Resources.ResourceSet(ApplicationPath2 + "FetionAboutCaption.resources");
                }
            }
            if (rsImages == null)
            {
                rsImages = new ResourceSet(ApplicationPath2 + "ImageResource.resources");
            }
        }
        public static string GetErrorDescription(string sErrorKey)
        {
            try
            {
                // The lookup ignores case. A missing key gives "未知错误(key)", so key "E1" yields
                // "未知错误(E1)", and any exception, such as a set that was never loaded, gives the
                // same text.
                string sError = errorDescription.GetString(sErrorKey, true);
                if (sError == null)
                    return string.Format("未知错误({0})", sErrorKey);
                else
                    return sError;

            }
            catch
            {
                return string.Format("未知错误({0})", sErrorKey);
            }
        }
        public static string GetAboutCaption(string sContentKey)
        {
            try
            {
                // A case-sensitive lookup, unlike GetErrorDescription; a missing key and any
                // failure both give the empty string.
                string sContent = aboutCaption.GetString(sContentKey);
                if (sContent == null)
                    return string.Empty;
                else
                    return sContent;

            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 资源文件管理
        /// </summary>
        public static System.Resources.ResourceSet rm = null;
        /// <summary>
        /// 图片资源文件管理
        /// </summary>
        private static System.Resources.ResourceSet rsImages = null;
        private static System.Resources.ResourceSet errorDescription = null;
        private static System.Resources.ResourceSet aboutCaption = null;
        #endregion

        #region Log管理变量
        /// <summary>
        /// 用于实现日志记录的互斥访问
        /// </summary>
        public static object _lockobj4LogWriter = new Object();
        /// <summary>
        /// 用于实现联系人列表的互斥访问
        /// </summary>
        public static object _lockobj4ContactList = new Object();
        #endregion

        #region LogMemory
        public static void LogMemory(string Postion)
        {
        }
        #endregion

        #region Zenmevio_Exception.txt
        /// <summary>
        /// 写入发生异常的记录文件
        /// </summary>
        /// <param name="LogString">异常的详细信息</param>
        public static void LogExceptionLog(string LogString)
        {
            // Serializes calls to this method across threads so that lines from concurrent callers
            // do not interleave in the file.
            lock (_lockobj4LogWriter)
            {
                try
                {
                    string pFileName = "Zenmevio_Exception.txt";
                    string filename = System.IO.Path.Combine(ApplicationPath, pFileName);

                    //创建文件流对象
                    FileStream fs = new FileStream(filename, FileMode.Append);
                    //创建流写入对象
                    StreamWriter wfs = new StreamWriter(fs);
                    // One line per call: local time, a tab, then the message. FileMode.Append
                    // creates the file when it does not exist, and any error, including a failed
                    // open, is swallowed, so a logging failure never reaches the caller.
                    wfs.WriteLine(DateTime.Now.ToString() + "\t" + LogString);
                    wfs.Flush();
                    wfs.Close();
                    fs.Close();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Zenmevio_Sent.txt
        /// <summary>
        /// 写入各种消息发送的记录文件
        /// </summary>
        /// <param name="pLogString">记录信息</param>
        /// <param name="pPosition">代表具体的地址，比如Method;File;Line等</param>
        public static void LogSentLog(string pLogString, string pPosition)
        {
            // Same writer as LogReceivedLog; the two differ only in the file name and the index
            // field passed along.
            WriterLogFile("Zenmevio_Sent.txt",
                                      ref StringTable.ApplicationConst.ENCODE_INDEX1,
                                      pLogString,
                                      pPosition);
        }
        #endregion

        #region Zenmevio_Received.txt
        /// <summary>
        /// 写入各种消息接收的记录文件
        /// </summary>
        /// <param name="pLogString">记录信息</param>
        /// <param name="pPosition">代表具体的地址，比如Method;File;Line等</param>
        public static void LogReceivedLog(string pLogString, string pPosition)
        {
            WriterLogFile("Zenmevio_Received.txt",
                                      ref StringTable.ApplicationConst.ENCODE_INDEX2,
                                      pLogString,
                                      pPosition);
        }
        #endregion

        #region Zenmevio_Log.txt
        /// <summary>
        /// 写入各种记录文件
        /// </summary>
        /// <param name="LogString"></param>

        /// <param name="Position">代表具体的地址，比如Method;File;Line等</param>
        public static void LogWriter(string LogString, string Position)
        {

            // A null text or position drops the record silently.
            if (LogString == null || Position == null)
                return;

            // Mode on _AppConfig turns this log off; _AppConfig must be assigned before the first
            // call, since it is read here without a null check.
            if (_AppConfig.Mode)
                return;
            string filename = System.IO.Path.Combine(ApplicationPath, "Zenmevio_Log.txt");
            // Produces "time<TAB>text<TAB>position" as UTF-8 bytes; no line break is added here.
            string log = System.DateTime.Now.ToString() + "\t" + LogString + "\t" + Position;
            ioManager.AppendInfoToFile(filename, System.Text.Encoding.UTF8.GetBytes(log));
        }
        #endregion

        #region Zenmevio_GprsLog.txt
        /// <summary>
        /// 写入GPRSLog记录
        /// </summary>
        /// <param name="sCaption"></param>
        /// <param name="nSize"></param>
        public static void LogGprsWriter(string sCaption, int nSize)
        {
            // Only a null caption is rejected; unlike LogWriter, the Mode check sits inside the
            // try, so a missing _AppConfig is swallowed too.
            if (sCaption == null) return;
            try
            {
                if (_AppConfig.Mode)
                    return;
                string filename = System.IO.Path.Combine(ApplicationPath, "Zenmevio_GprsLog.txt");
                // For caption "send" and size 512 the line reads "time<TAB>send<TAB>512bytes".
                string log = string.Format("{0}\t{1}\t{2}bytes", System.DateTime.Now.ToString(), sCaption, nSize);
                ioManager.AppendInfoToFile(filename, System.Text.Encoding.UTF8.GetBytes(log));
            }
            catch { }
        }

        #region Xml方式记录每条Gprs

        private static void GetLogGprsName()
        {
            while (true)
            {
                // Tries serial numbers upward from the current m_xmlLogFileSN until no file with
                // that name exists in the data folder; with serials 0 and 1 already present for
                // today it settles on 2. The serial is static, so each later search starts where
                // the last one stopped.
                string fileName = string.Format(_xmlLogFileName, StringTable.StringTable.Help.About, DateTime.Now.ToString("yyMMdd"), m_xmlLogFileSN);
                if (File.Exists(ApplicationPath + fileName))
                    m_xmlLogFileSN++;
                else
                {
                    m_xmlLogFileName = fileName;
                    break;
                }
            }
        }

        private static void GetLogGprsName(string sFilePath)
        {
            FileInfo fi = new FileInfo(sFilePath);
            // Rolls over once the current file exceeds 1 MiB (1,048,576 bytes) by bumping the
            // serial, without checking whether the new name exists. The test runs before the
            // record is appended, so a file may end somewhat above the limit. FileInfo.Length
            // throws for a missing file, so the file must already have been created by
            // CreateLogGprsWrite.
            if (fi.Length > 1024 * 1024)
            {
                m_xmlLogFileSN++;
                m_xmlLogFileName = string.Format(_xmlLogFileName, StringTable.StringTable.Help.About, DateTime.Now.ToString("yyMMdd"), m_xmlLogFileSN); ;
            }
        }

        /// <summary>
        /// Xml文件头;
        /// </summary>
        public static void CreateLogGprsWrite(string sModel, string sVersion)
        {
            // Must run before the per-record LogGprsWriter: only this method chooses
            // m_xmlLogFileName and creates the file, starting it with a header element.
            if (_AppConfig.Mode)
                return;
            StreamWriter sw = null;
            try
            {
                GetLogGprsName();
                sw = new StreamWriter(ApplicationPath + m_xmlLogFileName, true, Encoding.UTF8);

                XmlTextWriter xtw = new XmlTextWriter(sw);
                xtw.WriteStartElement("LogHead");


                // WriteRaw puts the values in unescaped, so markup characters in the model or
                // version pass into the file as they are.
                xtw.WriteStartElement("TimeStamp"); xtw.WriteRaw(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss")); xtw.WriteEndElement();
                xtw.WriteStartElement("Model"); xtw.WriteRaw(sModel); xtw.WriteEndElement();
                xtw.WriteStartElement("Version"); xtw.WriteRaw(sVersion); xtw.WriteEndElement();

                xtw.WriteEndElement();
                xtw.Flush();
                // XmlTextWriter.Close also closes the underlying StreamWriter; the following
                // sw.Close then acts on an already closed writer and does nothing further.
                xtw.Close();
                sw.Close();
            }
            catch
            {
                // On failure only the stream writer is closed and the header is lost without
                // notice.
                if (null != sw)
                    sw.Close();
            }

        }


        /// <summary>
        /// xml方式记录每条Gprs
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="type"></param>
        public static void LogGprsWriter(GprsLogChannel channel, GprsLogType type, string sEvent, string sMothed, int nSize, string sBody)
        {
            if (_AppConfig.Mode)
                return;
            StreamWriter sw = null;
            try
            {
                // Uses the name set by CreateLogGprsWrite or by the last rollover. Each call
                // reopens the file, appends one Record element and closes it, so the file is a
                // sequence of top-level elements rather than a single XML document.
                string filePath = ApplicationPath + m_xmlLogFileName;
                GetLogGprsName(filePath);
                sw = new StreamWriter(filePath, true, Encoding.UTF8);

                XmlTextWriter xtw = new XmlTextWriter(sw);
                xtw.WriteStartElement("Record");
                xtw.WriteAttributeString("Time", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                xtw.WriteAttributeString("Channel", channel.ToString());
                xtw.WriteAttributeString("Type", type.ToString());
                // For the EventManager channel the two strings are stored as Event and Method; for
                // every other channel the same arguments become Method and RequestUrl.
                if (channel == GprsLogChannel.EventManager)
                {
                    xtw.WriteAttributeString("Event", sEvent);
                    xtw.WriteAttributeString("Method", sMothed);
                }
                else
                {
                    xtw.WriteAttributeString("Method", sEvent);
                    xtw.WriteAttributeString("RequestUrl", sMothed);
                }
                xtw.WriteAttributeString("Size", nSize.ToString());
                xtw.WriteStartElement("Body");
                // The body goes into a CDATA section so that markup in it needs no escaping; a
                // body containing "]]>" makes WriteCData throw, and the catch drops the record.
                xtw.WriteCData(sBody);
                xtw.WriteEndElement();
                xtw.WriteEndElement();
                xtw.Flush();
                xtw.Close();
                sw.Close();
            }
            catch
            {
                if (null != sw)
                    sw.Close();
            }

        }

        public static void LogGprs(string LogString, string Position)
        {

            if (LogString == null || Position == null)
                return;

            // This log is written only when LogGprs is on. It shares Zenmevio_Log.txt with LogWriter.
            if (!_AppConfig.LogGprs)
                return;
            string filename = System.IO.Path.Combine(ApplicationPath, "Zenmevio_Log.txt");
            // Same line format as LogWriter, but gated by the LogGprs flag instead of Mode.
            string log = System.DateTime.Now.ToString() + "\t" + LogString + "\t" + Position;
            ioManager.AppendInfoToFile(filename, System.Text.Encoding.UTF8.GetBytes(log));
        }
        #endregion

        #region 内部私有全局变量
        /// <summary>
        /// Name pattern: {0} is the about text from the string table, {1} the date as yyMMdd, {2}
        /// the serial number.
        /// </summary>
        private const string _xmlLogFileName = "W-V210-{0}-{1}-{2}.txt";
        /// <summary>
        /// Shared by both GetLogGprsName overloads; it only grows during a run.
        /// </summary>
        private static int m_xmlLogFileSN = 0;
        /// <summary>
        /// Null until CreateLogGprsWrite has run.
        /// </summary>
        public static string m_xmlLogFileName;
        #endregion
        #endregion

        #region 全局公用的函数

        #region 生成异常堆栈对象的字符串
        /// <summary>
        /// 对异常对象进行字符串的类型转换.
        /// </summary>
        /// <param name="pChainedException">异常对象</param>
        /// <returns>字符串类型的异常堆栈信息</returns>
        public static string BuildErrorStack(Exception pChainedException)
        {
            string strErrorStack = null;
            StringBuilder strBuilderErrorStack = new StringBuilder();
            int iLayer = 1;
            Exception objChainedException = null;

            if (pChainedException != null)
            {
                // Lists the outer exception and each InnerException below it, numbered from 1. An
                // outer message "A" wrapping an inner "B" gives "**Error Stack \r\n1)A\r\n2)B\r\n"
                // followed by the call-stack part.
                strBuilderErrorStack.Append("**Error Stack \r\n");
                objChainedException = pChainedException;

                while (objChainedException != null)
                {
                    strBuilderErrorStack.Append(iLayer).Append(")").Append(objChainedException.Message).Append("\r\n");
                    objChainedException = objChainedException.InnerException;
                    iLayer++;
                }

                // The "Call Stack" part repeats the outer exception's message, not its StackTrace.
                strBuilderErrorStack.Append("\r\n").Append("**Call Stack\r\n").Append(pChainedException.Message);
                strErrorStack = strBuilderErrorStack.ToString();
            }
            else
            {
                // A null exception returns null rather than an empty string.
                strErrorStack = null;
            }

            return (strErrorStack);
        }
        #endregion 生成异常堆栈对象的字符串

        #region 写入文件日志的功能函数
        /// <summary>
        /// 写入文件日志的功能函数.
        /// </summary>
        /// <param name="pFileName">文件名称</param>
        /// <param name="pIndex">加密顺序的下标值</param>
        /// <param name="pLogString">日志信息</param>
        /// <param name="pPosition">代表具体的地址，比如Method;File;Line等</param>
        private static void WriterLogFile(string pFileName,
                                          ref int pIndex,
                                          string pLogString,
                                          string pPosition)
        {
            // Mode on _AppConfig suppresses the sent and received logs as well.
            if (_AppConfig.Mode)
                return;
            //		日志信息
            //      地址位置信息（Method;File;Line）
            // 使用“=”字符分隔日志和地址信息

            StringBuilder pStrBuilder = new StringBuilder(pLogString);
            // Each entry is the message, ":" and CRLF, the position, then a line of "=" and CRLF,
            // so entries stay apart even though the file receives raw bytes.
            pStrBuilder.Append(":\r\n");
            pStrBuilder.Append(pPosition);
            pStrBuilder.Append("\r\n========================================================================");
            pStrBuilder.Append("\r\n");
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(pStrBuilder.ToString());
            // Reads the backing field filled during type initialization, so the entry lands in the
            // data folder.
            pFileName = System.IO.Path.Combine(ToolsUtility.applicationPath, pFileName);

            ioManager.AppendInfoToFile(pFileName, buffer);
        }
        /// <summary>
        /// 页面堆载数据(加密数据).
        /// </summary>
        /// <param name="pData">字节数据</param>
        /// <param name="pIndex">加密密钥的下标值</param>
        /// <returns>字节数据</returns>
        private static byte[] DoEncodeData(byte[] pData, ref int pIndex)
        {
            const string encodeKey = "ENCODE_KEY_PLACEHOLDER";
            int len = encodeKey.Length;

            byte xorIndex;

            for (int i = 0; i < pData.Length; i++)
            {
                if (pIndex >= len)
                    pIndex = 0;

                xorIndex = (byte)(encodeKey[pIndex]);
                pData[i] = (byte)(pData[i] ^ xorIndex);
                pIndex = pIndex + 1;
            }

            return (pData);
        }
        #endregion 写入文件日志的功能函数
        #endregion
        public static int IsVGAScale(int Num)
        {
            // Passes the number straight to the shared scale helper.
            return fg.helper.Scale(Num);
        }

        #region 控件尺寸位置的调整
        public static void InitControlsLocation(Control p_objControl)
        {
            // Does nothing outside QVGA mode. The ratio is the base width over the given control's
            // width: a 240-wide form with base 176 gives about 0.733, and dividing by it stretches
            // children, so an X of 100 becomes 136.
            if (!_IsQvgaModel) return;
            float _fltRatio = (float)_intBasicUIWidth / (float)p_objControl.Size.Width;
            // Only children are adjusted; the root control keeps its own location and size.
            foreach (Control c in p_objControl.Controls)
                InitControlsLocation(c, _fltRatio);
        }

        /// <summary>
        /// 以一个基准控件为出发点，来设置该基准控件内的其他控件的位置和尺寸
        /// </summary>
        /// <param name="p_objControl">一个基准控件，比如form</param>
        /// <param name="p_fltRatio">横向缩小系数，用于将240*320的界面，适应到176*220设备上</param>        
        public static void InitControlsLocation(Control p_objControl, float p_fltRatio)
        {
            // A non-positive ratio is rejected because every X and width below is divided by it.
            if (p_objControl == null || p_fltRatio <= 0) return;
            int iRatio = 2;
            // Y is doubled except for controls at Y 10 or less, which keep their position. Each
            // level is relative to its parent, so nested controls are doubled again inside an
            // already doubled parent.
            if (p_objControl.Location.Y <= 10) iRatio = 1;
            p_objControl.Location = new Point((int)(p_objControl.Location.X / p_fltRatio),
                                              p_objControl.Location.Y * iRatio);
            if (p_objControl is VScrollBar)
            {
                // Scroll bars, list views and tree views take their parent's full height; Parent
                // is read without a check, so it must be set.
                p_objControl.Size = new Size((int)(p_objControl.Size.Width / p_fltRatio), p_objControl.Parent.Size.Height);
            }
            else if (p_objControl is ListView || p_objControl is System.Windows.Forms.TreeView)
            {
                p_objControl.Size = new Size((int)(p_objControl.Size.Width / p_fltRatio), p_objControl.Parent.Size.Height);
                if (p_objControl is ListView)
                {
                    // List view columns are widened by the same ratio: a 60-wide column at ratio
                    // 0.733 becomes 81.
                    foreach (ColumnHeader ch in ((ListView)p_objControl).Columns)
                        ch.Width = (int)(ch.Width / p_fltRatio);
                }
            }
            else if (!(p_objControl is PictureBox))
            {
                // Labels and check boxes get an extra 1.5 times width and double height: with
                // ratio 0.733 a 60 by 13 label becomes 122 by 26. Picture boxes keep their size
                // but still move.
                if (p_objControl is System.Windows.Forms.Label)
                    p_objControl.Size = new Size((int)(p_objControl.Size.Width / p_fltRatio * 1.5), p_objControl.Size.Height * 2);
                else if (p_objControl is System.Windows.Forms.CheckBox)
                    p_objControl.Size = new Size((int)(p_objControl.Size.Width / p_fltRatio * 1.5), p_objControl.Size.Height * 2);
                else
                    p_objControl.Size = new Size((int)(p_objControl.Size.Width / p_fltRatio), p_objControl.Size.Height);
            }
            // Recurses into every child with the same ratio.
            foreach (Control c in p_objControl.Controls)
                InitControlsLocation(c, p_fltRatio);
        }
        #endregion
        #region 获取一个联系人在界面上应该显示的信息
        /// <summary>
        /// 获取看到的联系人的字符串
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public static string getDisplay(Contact contact)
        {
            // The contact must not be null. The result is the nickname plus at most one suffix:
            // pending verification when the relation is unknown and the contact is not a chat
            // friend, or rejected when the relation was declined.
            string display = contact.GetNickName;

            // 如果没有接受状态和请求状态都为未知的好友关系，判断为等待验证（只有订阅的接入点信息不为1,2,3,5，9的情况下）
            if (contact._relation_status == RelationStatus.UNKNOWN
                 && contact._friendsType != FriendsType.ChatFriend)
            {
                display += StringTable.StringTable.Contact.WaitValidate;
            }
            // 未通过验证的加上拒绝接受字眼
            else if (contact._relation_status == RelationStatus.Decline)
            {
                display += StringTable.StringTable.Contact.Rejected;
            }
            return display;
        }
        #endregion

        #region mode
        private static int iFileID = 10;
        private static object _lockgetfileid = new object();
        public static int GetFileID()
        {
            try
            {
                lock (_lockgetfileid)
                {
                    // Returns the current value and then increments it under the lock, so IDs stay
                    // distinct across threads; the first call returns 10.
                    return (int)(iFileID++);
                }
            }
            finally
            { }
        }
        #endregion
        #region 格式化界面输入或接收的文本
        //格式到一维不能显示的情况
        public static string FormatString(Graphics g, string sText, int rectTextWidth, Font font)
        {
            if (sText == null || sText == "") return "";
            // Line breaks are removed first so that the text is measured as a single line.
            string sTempText = sText.Replace("\r\n", "");
            sTempText = sTempText.Replace("\r", "");
            sTempText = sTempText.Replace("\n", "");
            if (g.MeasureString(sTempText, font).Width > rectTextWidth)
            {
                int sum = 0;
                // Per-character widths are truncated to int and summed, which can differ from the
                // whole-string measure above. With width 20 and characters 8 wide the sums are 8,
                // 16, 24, so at index 2 the text is cut to two characters plus ".". The i - 1 >= 0
                // test keeps at least one character, and if the sum never passes the width the
                // text is returned whole.
                for (int i = 0; i < sTempText.Length; i++)
                {
                    SizeF s = g.MeasureString(sTempText[i].ToString(), font);
                    sum += (int)s.Width;
                    if (sum > rectTextWidth && (i - 1) >= 0)
                    {
                        sTempText = sTempText.Substring(0, i) + ".";
                        sum = 0;//测试是否变为0次,应该是0
                        break;
                    }
                }
            }
            return sTempText;
        }

        /// <summary>
        /// 格式化尾部为...被截取的字符串.
        /// </summary>
        public static string FormatSusoensionString(Graphics g, string sText, int allWidth, Font font)
        {
            // sText must not be null, since Replace is called on it directly.
            sText = sText.Replace("\n", "");
            sText = sText.Replace("\r", "");
            sText = sText.Replace("\r\n", "");
            sText = sText.Replace("\n\r", "");
            SizeF nTextwidth = g.MeasureString(sText, font);
            String spice = "...";
            // The room left for text is the full width minus the width of "...".
            int commaWidth = (int)g.MeasureString(spice, font).Width;
            int sum;
            if (nTextwidth.Width > allWidth)
            {
                sum = 0;
                // Cuts at the first character whose running sum passes that room: with room 21 and
                // 8-wide characters the sums 8, 16, 24 cut at index 2, giving two characters plus
                // "...". After the cut the string is only i characters long, so the loop ends on
                // its next test.
                for (int i = 0; i < sText.Length; i++)
                {
                    sum += (int)g.MeasureString(sText.Substring(i, 1), font).Width;
                    if (sum > allWidth - commaWidth)
                    {
                        sText = sText.Substring(0, i);
                        sum = 0;
                    }
                }
                return sText + spice;
            }
            return sText;
        }
        //格式到一维不能显示的情况（接收文本）
        public static string InnerParse(string sInputText)
        {
            if (sInputText == null || sInputText == "") return "";
            string sTempText = sInputText;
            // Line breaks are dropped before the entities are decoded.
            sTempText = sTempText.Replace("\n", "");
            sTempText = sTempText.Replace("\r", "");
            sTempText = sTempText.Replace("\r\n", "");
            sTempText = sTempText.Replace("\n\r", "");
            //转出特殊字符
            sTempText = sTempText.Replace("&lt;", "<");
            sTempText = sTempText.Replace("&gt;", ">");
            // "&amp;" is decoded after "&lt;" and "&gt;". Because of this order, "&amp;lt;" ends
            // up as "<" and not as the literal "&lt;".
            sTempText = sTempText.Replace("&amp;", "&");
            sTempText = sTempText.Replace("&quot;", "\"");
            return sTempText;
        }
        public static string InnerParse2(string sInputText)
        {
            if (sInputText == null || sInputText == "") return "";
            string sTempText = sInputText;
            //处理特殊字符
            sTempText = sTempText.Replace("&", "&amp;");
            sTempText = sTempText.Replace("<", "&lt;");
            sTempText = sTempText.Replace(">", "&gt;");
            sTempText = sTempText.Replace("\"", "&quot;");
            return sTempText;
        }
        public static string InnerParse3(string sInputText)
        {
            if (sInputText == null || sInputText == "") return "";
            string sTempText = sInputText;
            // Drops line breaks and tabs; spaces and other whitespace stay.
            sTempText = sTempText.Replace("\n", "");
            sTempText = sTempText.Replace("\r", "");
            sTempText = sTempText.Replace("\t", "");
            sTempText = sTempText.Replace("\r\n", "");
            sTempText = sTempText.Replace("\n\r", "");
            return sTempText;
        }
        #endregion

        #region 汉字拼音的转换
        /// <summary>
        /// 取汉字串的拼音
        /// </summary>
        /// <param name="input">汉字字符串</param>
        /// <returns>拼音字符串</returns>
        public static string getSpells(string input)
        {
            // Input must not be null. The result is built by repeated string concatenation, with
            // one initial letter per character from getSpell.
            int len = input.Length;
            string output = "";
            for (int i = 0; i < len; i++)
                output += getSpell(input.Substring(i, 1));
            return output;
        }
        public static string ToSBC(string sText)
        {
            //半角转全角： 
            char[] c = sText.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Space maps to the ideographic space 12288, and every other char below 127 is
                // shifted up by 65248, so "A" (65) becomes 65313; chars from 127 upward are left
                // alone. sText must not be null.
                if (c[i] == 32)
                    c[i] = (char)12288;
                else if (c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        }
        public static string ToDBC(string sText)
        {
            //全角转半角： 
            char[] c = sText.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // The inverse mapping: 12288 goes back to space and 65281 to 65374 are shifted
                // down by 65248, so 65313 becomes "A" (65); printable ASCII round-trips through
                // ToSBC and back.
                if (c[i] == 12288)
                    c[i] = (char)32;
                else if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }
        /// <summary>
        /// 提取一个汉字的拼音中的第一个字母
        /// </summary>
        /// <param name="cn">汉字</param>
        /// <returns>拼音</returns>
        public static string getSpell(string cn)
        {
            //A-Z=>-20319~-20283 'A','B','C','D','E','F','G','H','J','K','L','M','N','O','P','Q','R','S','T','W','X','Y','Z'
            int[] spells = { 45217, 45253, 45761, 46318, 46826, 47010
                         , 47297, 47614, 48119, 48119, 49062, 49324
                         , 49896, 50371, 50614, 50622, 50906, 51387
                         , 51446, 52218, 52698, 52698, 52698, 52980
                         , 53689, 54481};
            // Encodes with code page 936; a single-byte result, such as an ASCII letter or digit,
            // is returned unchanged.
            byte[] zw = System.Text.Encoding.GetEncoding(936).GetBytes(cn);
            if (zw.Length > 1)
            {
                int i = zw[0];
                int j = zw[1];
                // The first two bytes form one number, first byte times 256 plus second, which is
                // compared with the ascending table. Range z runs from spells[z] up to but not
                // including spells[z + 1], with 55290 as the upper bound of the last range, and
                // yields the letter with code 65 + z: range 0 gives "A", range 2 gives "C". A
                // value below spells[0], or 55290 and above, gives "?".
                int cnValue = (i << 8) + j;
                for (int z = 0; z < 26; z++)
                {
                    int end = 55290;
                    if (z != 25)
                        end = spells[z + 1]; //上限
                    if (spells[z] <= cnValue && cnValue < end)
                        return System.Text.Encoding.Default.GetString(new byte[] { (byte)(65 + z) }, 0, 1);
                }
                return "?";
            }
            return cn;
        }
        #endregion
        #region 取联系人的显示图片
        /// <summary>
        /// 取得自己的设备图标
        /// </summary>
        public static Image GetMySelfDeviceImage(Contact c)
        {
            // _Configure must be set before this is called for an offline contact. Offline shows
            // the SMS icon unless SMS is rejected after going offline, in which case it shows the
            // offline icon; every other status shows the smartphone icon.
            if (c._statuType == StatusType.Offline)
                if (!_Configure.IsRejectSmsAfterOffline)//离线状态,但是不拒绝接收短信
                    return GetResourceImage("d_sms");
                else
                    return GetResourceImage("d_offline");
            else
                return GetResourceImage("d_smartphone");
        }

        public static Image getDeviceImage(Contact c)
        {
            // The checks run in order and the first match wins, so a declined contact that is not
            // a mobile friend shows the SMS icon even when its device is PC, mobile or WAP.
            Image img = null;
            //如果未通过验证,则图标为短信方式
            if (c._relation_status == RelationStatus.Decline
                 && c._friendsType != FriendsType.MobileFriend)
            {
                img = GetResourceImage("d_sms");
            }
            /// 在线状态可有 PC版 手机飞信 wap版
            //PC版飞信
            else if (c._deviceType == DeviceType.PC)
            {
                img = GetResourceImage("d_pc");
            }
            //飞信手机客户端上线
            else if (c._deviceType == DeviceType.Mobile)
            {
                img = GetResourceImage("d_smartphone");
            }
            //wap版
            else if (c._deviceType == DeviceType.Wap)
            {
                img = GetResourceImage("d_wap");
            }
            //手机关系用户(手机手机之间使用短信) 
            else if (c._friendsType == FriendsType.MobileFriend || c.BlockPrevType == FriendsType.MobileFriend)
            {
                // Reached only when no device type matched; a contact that is, or before blocking
                // was, a mobile friend gets this icon.
                img = GetResourceImage("d_mobilebuddy");
            }
            //离线状态  未知状态用以区别未注册飞信的成员
            else if ((c._statuType == StatusType.Offline || c._statuType == StatusType.UnKnown) &&
                     (c.AcceptSMS == RelationStatus.Accept || c.AcceptSMS == RelationStatus.UNKNOWN) ||
                     c._relation_status == RelationStatus.Decline)
            {
                // In the condition above && binds tighter than ||: the SMS icon applies to an
                // offline or unknown contact that accepts SMS or whose SMS acceptance is unknown,
                // or to a declined relation; everything else falls through to the offline icon.
                img = GetResourceImage("d_sms");
            }
            else
            {
                img = GetResourceImage("d_offline");
            }
            return img;
        }

        public static Image getDeviceImage(DeviceType dt)
        {
            // Returns the mobile-buddy icon whatever device type is passed.
            Image img = GetResourceImage("d_mobilebuddy");
            return img;
        }

        public static Image getStatusImage(StatusType st, FriendsType ft)
        {
            Image img = null;
            // A blocked friend shows the block icon whatever its status is.
            if (ft == FriendsType.Block)
            {
                img = GetResourceImage("Status_Block");
                return img;
            }
            switch (st)
            {
                case StatusType.Busy:
                    img = GetResourceImage("Status_Busy");
                    break;
                case StatusType.Away:
                    img = GetResourceImage("Status_Away");
                    break;
                // Statuses other than Busy and Away return null, so callers must handle a missing
                // icon.
                default:
                    break;
            }
            return img;
        }

        #endregion

        #region 验证移动手机号是否可用
        /// <summary>
        /// 验证移动手机号是否可用
        /// </summary>
        /// <param name="p_strMobileNumber"></param>
        /// <returns></returns>
        public static bool IsValidMobileNumber(string p_strMobileNumber)
        {
            bool blnRet = false;
            ulong lngCur = 0;
            ValidMobileNumberRange objTemp = null;
            // A null or blank number is invalid.
            if (p_strMobileNumber == null || p_strMobileNumber.Trim().Length < 1) return blnRet;
            // The range list is built on first use from the server configuration; if building
            // fails it stays null, so this call returns false and the next call tries to build it
            // again.
            if (_arlValidMobileNumberRange == null)
                _arlValidMobileNumberRange = _objConstructMobileNoDist();
            try
            {
                for (int i = 0; !blnRet && _arlValidMobileNumberRange != null && i < _arlValidMobileNumberRange.Count; i++)
                {
                    objTemp = _arlValidMobileNumberRange[i] as ValidMobileNumberRange;
                    if (objTemp == null) continue;

                    // Only the trailing digits are compared, as many as the range's Max has: for a
                    // range 1000 to 1999 the number "13800001234" yields 1234, which lies inside,
                    // so the result is true and the loop stops. A number shorter than that digit
                    // count, or one with non-digits, throws, and the catch ends the whole check
                    // with false even if a later range would match.
                    lngCur = ulong.Parse(p_strMobileNumber.Substring(p_strMobileNumber.Length - objTemp.Max.ToString().Length));
                    if (lngCur >= objTemp.Min && lngCur <= objTemp.Max) blnRet = true;
                }
            }
            catch { blnRet = false; }

            return blnRet;
        }

        /// <summary>
        /// Matches "13" followed by nine digits anywhere in the input, not only across the whole
        /// string; IgnoreCase has no effect on digits.
        /// </summary>
        public static Regex reg = new Regex(@"13\d{9}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static ArrayList _arlValidMobileNumberRange = null;
        private static ArrayList _objConstructMobileNoDist()
        {
            ArrayList arlRet = null;
            try
            {
                arlRet = new ArrayList();
                // Parses mobile_no_dist as XML. Each "d" element gives one range from its "s" and
                // "e" attributes, inclusive at both ends as IsValidMobileNumber tests them. With
                // XmlResolver set to null, external entities are not resolved.
                MemoryStream objData = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_systemConfig.clientConfig.mobile_no_dist));
                XmlTextReader objReader = new XmlTextReader(objData);
                objReader.XmlResolver = null;
                ValidMobileNumberRange aObj = null;
                while (objReader.Read())
                {
                    if (objReader.NodeType == XmlNodeType.Element && objReader.Name == "d")
                    {
                        aObj = new ValidMobileNumberRange(ulong.Parse(objReader.GetAttribute("s")), ulong.Parse(objReader.GetAttribute("e")));
                        arlRet.Add(aObj);
                    }
                }
            }
            catch
            {
                // A parse error, a missing or non-numeric attribute, or a missing configuration
                // discards the whole list rather than keeping the ranges read so far.
                arlRet = null;
            }

            return arlRet;
        }
        #endregion
    }
}
