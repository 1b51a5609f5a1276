/*
 * Holds the client's shared constants and display strings, grouped by screen or feature into
 * separate classes. Compile-time constants cover protocol identifiers, menu and button IDs and
 * contact field names. Static fields hold UI text, either written inline or fetched by key through
 * ToolsUtility.rm when each class is initialized. The ApplicationConst navigation properties read
 * ToolsUtility._AppConfig.Environment on every access, the flag that ReadConfig fills from the
 * configuration file, and use it to pick between the production and test server entries.
 */
using System;
using System.Windows.Forms;

namespace Zenmevio.Client.Mobile.Utility.StringTable
{
	/// <summary>
	/// The string is fetched once by key through ToolsUtility.rm during static initialization. If
	/// that lookup throws, the class fails to initialize, and every later access to it throws
	/// TypeInitializationException. The same holds for each class below whose fields call
	/// ToolsUtility.rm.
	/// </summary>
	public class AddContactBuddyFrmText
	{
		public AddContactBuddyFrmText(){
		}
        public static string Tip_Input_MobileID_Or_FetionID = ToolsUtility.rm.GetString("Tip_Input_MobileID_Or_FetionID");
	}
    /// <summary>
    /// Const members are copied into calling assemblies at compile time, so changing one requires
    /// rebuilding those assemblies. The static fields and properties, by contrast, are read at run
    /// time.
    /// </summary>
    public class ApplicationConst
    {
        public const string USER_AGENT_STRING = "IIC2.0/PocketPC 0.8.0";  //User-Agent 头域 
        /// <summary>
        /// DEVICE_TYPE and DEVICE_TYPE_HTTP hold the same text, but they are separate constants, so
        /// editing one leaves the other unchanged.
        /// </summary>
        public const string DEVICE_TYPE = "PocketPC";                       //需要认证的物理设备类型
        public const string DEVICE_TYPE_HTTP = "PocketPC";                       //需要认证的物理设备类型
        public const string PLATFORM = "M0.2";                       //平台版本
        public const string CLIENT_VERSION = "2.2";
        public const string PROVISIONING_TYPE = "Client.Mobile.RichClient.WindowsMobile.PocketPc.";
        public const PortraitSize MY_PORTRAIT_SIZE = PortraitSize.big_96;
        public const PortraitSize CONTACT_PORTRAIT_BIG_SIZE = PortraitSize.middle_64; //需要获取的头像尺寸
        public const PortraitSize CONTACT_PORTRAIT_SIZE = PortraitSize.middle_32; //需要获取的头像尺寸
        /// <summary>
        /// This limit is a string rather than a number, so any caller that compares or computes
        /// with it has to parse it first.
        /// </summary>
        public const string MAX_FILE_SIZE = "200";                    //最大发送的文件大小

        public const string ENCODE_STRING = "ENCODE_STRING_PLACEHOLDER";   //用于解密的字符串
        public const int RECONNECT_TIMEOUT = 25; // 自动登录失败之后再次尝试登录的等待间隔

        public const char groupNodeSplit = ' ';

        /// <summary>
        /// These six fields are private and are read only by the three properties below. Each
        /// property pairs a production field with its test counterpart. The last two test fields
        /// hold identical text.
        /// </summary>
        private static string PRODUCT_ENVIRONMENT_NAV_SERVER = "http://nav.service.example/nav/getsystemconfig.aspx"; //导航服务器地址
        private static string PRODUCT_ENVIRONMENT_NAV_SERVER_BAK = "http://nav.service.example/nav/getsystemconfig.aspx"; //导航服务器备用地址
        private static string PRODUCT_ENVIRONMENT_NAV_SERVER_IP = "http://203.0.113.201/nav/getsystemconfig.aspx"; //导航服务器IP地址
        private static string TEST_ENVIRONMENT_NAV_SERVER = "http://203.0.113.236/nav/getsystemconfig.aspx";    //导航服务器地址
        private static string TEST_ENVIRONMENT_NAV_SERVER_BAK = "http://webim.test.example/nav/getsystemconfig.aspx";  //导航服务器备用地址
        private static string TEST_ENVIRONMENT_NAV_SERVER_IP = "http://webim.test.example/nav/getsystemconfig.aspx";  //导航服务器IP地址

        /// <summary>
        /// The property is evaluated on every get, so a change to Environment takes effect on the
        /// next read. Environment true picks the production address. ReadConfig sets it false when
        /// the file's Environment attribute is "debug", which switches this property to the test
        /// address.
        /// </summary>
        public static string NAV_SERVER
        {
            get
            {
                string serverStrTmp = string.Empty;
                try
                {
                    // If reading ToolsUtility._AppConfig throws, for example a
                    // NullReferenceException while it is still null, the catch falls back to
                    // production. Production is therefore the result whenever the setting cannot
                    // be read.
                    if (ToolsUtility._AppConfig.Environment)
                        serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER;
                    else
                        serverStrTmp = TEST_ENVIRONMENT_NAV_SERVER;
                }
                catch
                {
                    serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER;
                }

                return serverStrTmp;
            }
        }

        /// <summary>
        /// This uses the same selection as NAV_SERVER, applied to the backup pair, and its error
        /// fallback is the production backup.
        /// </summary>
        public static string NAV_SERVER_BAK
        {
            get
            {
                string serverStrTmp = string.Empty;
                try
                {
                    if (ToolsUtility._AppConfig.Environment)
                        serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER_BAK;
                    else
                        serverStrTmp = TEST_ENVIRONMENT_NAV_SERVER_BAK;
                }
                catch
                {
                    serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER_BAK;
                }

                return serverStrTmp;
            }
        }

        /// <summary>
        /// This applies the same selection to the IP pair. In test mode it returns the same text as
        /// NAV_SERVER_BAK, because those two test fields are equal.
        /// </summary>
        public static string NAV_SERVER_IP
        {
            get
            {
                string serverStrTmp = string.Empty;
                try
                {
                    if (ToolsUtility._AppConfig.Environment)
                        serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER_IP;
                    else
                        serverStrTmp = TEST_ENVIRONMENT_NAV_SERVER_IP;
                }
                catch
                {
                    serverStrTmp = PRODUCT_ENVIRONMENT_NAV_SERVER_IP;
                }

                return serverStrTmp;
            }
        }


        /// <summary>
        /// These two values are public, static and writable, unlike the constants above. Both start
        /// at 0, and any assignment made at run time is seen by every later reader.
        /// </summary>
        public static int ENCODE_INDEX1 = 0;  //摘要信息加密算法不足8位的位补充数
        public static int ENCODE_INDEX2 = 0;  //加密密码加密算法不足8位的位补充数
    }
    /// <summary>
    /// Each constant's value is exactly its own identifier; for example, FileAs holds "FileAs". As
    /// consts, these values are compiled into callers.
    /// </summary>
    public class ContactPoomText
    {
        public const string FileAs = "FileAs";
        public const string Title = "Title";
        public const string FirstName = "FirstName";
        public const string MiddleName = "MiddleName";
        public const string LastName = "LastName";
        public const string Suffix = "Suffix";
        public const string YomiFirstName = "YomiFirstName";
        public const string YomiLastName = "YomiLastName";
        public const string YomiCompanyName = "YomiCompanyName";
        public const string CompanyName = "CompanyName";
        public const string Department = "Department";
        public const string JobTitle = "JobTitle";
        public const string OfficeLocation = "OfficeLocation";
        public const string AssistantName = "AssistantName";
        public const string Email1Address = "Email1Address";
        public const string Email2Address = "Email2Address";
        public const string Email3Address = "Email3Address";
        public const string MobileTelephoneNumber = "MobileTelephoneNumber";
        public const string BusinessTelephoneNumber = "BusinessTelephoneNumber";
        public const string Business2TelephoneNumber = "Business2TelephoneNumber";
        public const string HomeTelephoneNumber = "HomeTelephoneNumber";
        public const string Home2TelephoneNumber = "Home2TelephoneNumber";
        public const string BusinessFaxNumber = "BusinessFaxNumber";
        public const string HomeFaxNumber = "HomeFaxNumber";
        public const string CarTelephoneNumber = "CarTelephoneNumber";
        public const string RadioTelephoneNumber = "RadioTelephoneNumber";
        public const string PagerNumber = "PagerNumber";
        public const string AssistantTelephoneNumber = "AssistantTelephoneNumber";
        public const string Spouse = "Spouse";
        public const string Children = "Children";
        public const string WebPage = "WebPage";
        public const string BusinessAddressStreet = "BusinessAddressStreet";
        public const string BusinessAddressCity = "BusinessAddressCity";
        public const string BusinessAddressState = "BusinessAddressState";
        public const string BusinessAddressPostalCode = "BusinessAddressPostalCode";
        public const string BusinessAddressCountry = "BusinessAddressCountry";
        public const string HomeAddressStreet = "HomeAddressStreet";
        public const string HomeAddressCity = "HomeAddressCity";
        public const string HomeAddressState = "HomeAddressState";
        public const string HomeAddressPostalCode = "HomeAddressPostalCode";
        public const string HomeAddressCountry = "HomeAddressCountry";
        public const string OtherAddressStreet = "OtherAddressStreet";
        public const string OtherAddressCity = "OtherAddressCity";
        public const string OtherAddressState = "OtherAddressState";
        public const string OtherAddressPostalCode = "OtherAddressPostalCode";
        public const string OtherAddressCountry = "OtherAddressCountry";
        public const string Birthday = "Birthday";
        public const string Anniversary = "Anniversary";
        public const string Nickname = "Nickname";
        public const string Manager = "Manager";
        public const string IM1Address = "IM1Address";
        public const string IM2Address = "IM2Address";
        public const string IM3Address = "IM3Address";
        public const string CompanyTelephoneNumber = "CompanyTelephoneNumber";
        public const string Sms = "Sms";
        public const string Mms = "Mms";
        public const string DisplayName = "DisplayName";
        public const string RingTone = "RingTone";
        public const string CustomerId = "CustomerId";
        public const string GovernmentId = "GovernmentId";
        public const string AccountName = "AccountName";
        public const string BusinessAddress = "BusinessAddress";
        public const string HomeAddress = "HomeAddress";
        public const string OtherAddress = "OtherAddress";
        public const string SmartProperty = "SmartProperty";
        public const string Picture = "Picture";
        public const string YomiFileAs = "YomiFileAs";
        public const string SIMPhone = "SIMPhone";
    }


	/// <summary>
	/// These strings are written inline rather than fetched by key, so they do not change with
	/// ToolsUtility.rm. Because they are public static fields without readonly, any code can
	/// overwrite them at run time.
	/// </summary>
	public class FileTransferText
	{
		public FileTransferText(){
		}
		//发送文件
		public static string Transfer_ReSend_Text = "重新发送";
		public static string Transfer_Cancel_Text = "取消发送";
		//下载失败
		public static string Download_Failed_ReDownload_Text = "重新下载";
		public static string Download_Failed_Cancel_Text    = "取消";
		//下载
		public static string Download_Accept_Text            = "接收";
		/// <summary>
		/// VoiceClip_SaveAs_Text holds the same text, but it is a separate field, so changing this
		/// one does not change the other.
		/// </summary>
		public static string Download_SaveAs_Text            = "另存为...";
		public static string Download_Reject_Text       = "拒绝";		
		public static string Download_Completed_Text       = "打开";
		//语音片段
		public static string VoiceClip_Play_Text       = "播放";
		public static string VoiceClip_Stop_Text       = "停止";
		public static string VoiceClip_SaveAs_Text       = "另存为...";
		public static string VoiceClip_Save_Text       = "保存";

		/// <summary>
		/// Both texts begin with a space, which separates them from whatever text is concatenated
		/// in front of them.
		/// </summary>
		public static string OutputPanel_Send_File_NickName       = " 发送文件";
		public static string OutputPanel_Send_Voice_Clip_Text       = " 发送语音消息";
        
        /// <summary>
        /// This is a composite format string. For example,
        /// string.Format(DownloadShareContentSuccess, "a.txt") yields "a.txt 已经接收完成".
        /// </summary>
        public static string DownloadShareContentSuccess = "{0} 已经接收完成";

        /// <summary>
        /// This is the only entry in the class not tied to sending or receiving files. It is still
        /// initialized inline like its neighbours.
        /// </summary>
        public static string Max_Black_List_Text = "您的黑名单中好友已达上限，请先删除黑名单中其他好友！";
    }
	/// <summary>
	/// AddContact reads the key "AddBuddy1", the same key that
	/// MobileContactMenuText.AddContact_Text uses, so both resolve to the same resource entry.
	/// </summary>
	public class frmAddContactText
	{
        public static string AddContact = ToolsUtility.rm.GetString("AddBuddy1");
        public static string Label_Add_Address_List_Contact_Text = ToolsUtility.rm.GetString("Label_Add_Address_List_Contact_Text");
		public static string Label_Add_Address_List_Contact_SaveAs_Text = ToolsUtility.rm.GetString("Label_Add_Address_List_Contact_SaveAs_Text");
		public static string ComBox_Add_Address_List_Contact_To_Sim = ToolsUtility.rm.GetString("ComBox_Add_Address_List_Contact_To_Sim");
		public static string ComBoc_Add_Address_List_Contact_To_Mobile = ToolsUtility.rm.GetString("ComBoc_Add_Address_List_Contact_To_Mobile");

		public frmAddContactText(){}
	}
	/// <summary>
	/// These texts belong to the phone selection screen. Each is looked up once by key during
	/// static initialization; the empty instance constructor plays no part in that.
	/// </summary>
	public class frmPhoneSelectText
	{
		public frmPhoneSelectText(){}
		public static string Title_Select_Phone_Text = ToolsUtility.rm.GetString("Title_Select_Phone_Text");
		public static string Label_Select_Phone_Text = ToolsUtility.rm.GetString("Label_Select_Phone_Text");
		public static string Label_Modify_Phone_Text = ToolsUtility.rm.GetString("Label_Modify_Phone_Text");
		public static string Combox_Mobile_Telephone_Number = ToolsUtility.rm.GetString("Combox_Mobile_Telephone_Number");
		public static string Combox_Company_Telephone_Number = ToolsUtility.rm.GetString("Combox_Company_Telephone_Number");
		public static string Combox_Business_Telephone_Number = ToolsUtility.rm.GetString("Combox_Business_Telephone_Number");
		public static string Combox_Business2_Telephone_Number = ToolsUtility.rm.GetString("Combox_Business2_Telephone_Number");
		public static string Combox_Home_Telephone_Number = ToolsUtility.rm.GetString("Combox_Home_Telephone_Number");
		public static string Combox_Home2_Telephone_Number = ToolsUtility.rm.GetString("Combox_Home2_Telephone_Number");
		public static string Combox_Sim_Phone_Number = ToolsUtility.rm.GetString("Combox_Sim_Phone_Number");
	}
	/// <summary>
	/// This class mixes key-based lookups with inline literals. Only the fields initialized from
	/// ToolsUtility.rm can cause a type-initialization failure.
	/// </summary>
	public class HistoryText
	{
		public HistoryText(){}
		public static string MI_SaveAs_To_AddressList = ToolsUtility.rm.GetString("MI_SaveAs_To_AddressList");
		public static string MI_Delete_The_Log = ToolsUtility.rm.GetString("MI_Delete_The_Log");
		public static string MI_Clear_All_Logs   = ToolsUtility.rm.GetString("MI_Clear_All_Logs");
        
        public static string MI_Filtrate = ToolsUtility.rm.GetString("MI_Filtrate");
        /// <summary>
        /// The four display-filter texts are literals, while their parent MI_Filtrate above is
        /// fetched by key.
        /// </summary>
        public static string MI_Display_All = "全部";
        public static string MI_Display_Accepted = "已接电话";
        public static string MI_Display_UnAccept = "未接电话";
        public static string MI_Display_MakeCalled = "已拨电话";

        public static string Panel_No_Call_To_Display = "没有要显示的电话";
        
        public static string Delete_Called_History = "要永久删除此通话记录吗？";
        public static string Delete_All_Called_History = "你确定清空所有记录吗? 手机通讯录也将被清空";        
         
		public static string History_Message_Title_Text = "历史消息";
		/// <summary>
		/// This field reads a key whose name differs from the field's own name, unlike the
		/// neighbouring fields, whose keys match their names.
		/// </summary>
		public static string Message_History_Fetion_Message_Text = ToolsUtility.rm.GetString("Message_History_Fetion_Node_Text");
		public static string Message_History_AddressList_Sms_Text = ToolsUtility.rm.GetString("Message_History_AddressList_Sms_Text");
		public static string Message_History_Other_Sms_Text = ToolsUtility.rm.GetString("Message_History_Other_Sms_Text");
		public static string Message_History_Manager_Text = ToolsUtility.rm.GetString("Message_History_Manager_Text");

		public static string Message_History_Open_MenuItem_Text = "打开";
		public static string Message_History_Extend_MenuItem_Text = "展开";
		public static string Message_History_Delete_MenuItem_Text = "删除";
		public static string Message_History_Clear_Group_Messages_MenuItem_Text = "清空该组消息";
		public static string Message_History_Clear_All_Messages_MenuItem_Text = "清空全部消息";
        public static string Message_History_Reply_Text = "回复";

        public static string Call_Phone_Fee_Tip = "本次通话将产生资费";
    }

    /// <summary>
    /// Each ID in this class is distinct, so a menu handler can tell items apart by value alone.
    /// The values group roughly by hundreds: left contact-list menus in the 100s, right menus in
    /// the 200s, and chat menus in the 300s.
    /// </summary>
    public class MenuItemIdDefine
    {
        //联系人左键菜单

        //一级菜单
        public const int Contact_List_Left_MenuItem_Send_Message_ID = 100;		                    //发消息
        public const int Contact_List_Left_MenuItem_Add_Buddy_ID                 = 101;		//加好友
        /// <summary>
        /// The parent IDs 119 to 122 are higher than the sub-item IDs 102 to 118 listed beneath
        /// them, so numeric order does not follow the order in which items appear in this class.
        /// </summary>
        public const int Contact_List_Left_Friend_Matching_ID = 119;                               //好友匹配
        public const int Contact_List_Left_Buddy_Manager_ID                      = 120;		//好友管理
        //好友管理
        public const int Contact_List_Left_Buddy_Manager_Modify_NickName_ID      = 102;		//修改好友昵称
        public const int Contact_List_Left_Buddy_Manager_AddBy_Buddy_ID          = 103;		//添加关联好友
        public const int Contact_List_Left_Buddy_Manager_Set_Authorize_ID        = 104;		//设置授权
        public const int Contact_List_Left_Buddy_Manager_MoveTo_Group_ID         = 105;		//移动到
        public const int Contact_List_Left_Buddy_Manager_CopyTo_Group_ID         = 106;		//拷贝到
        public const int Contact_List_Left_Buddy_Manager_Delete_From_Group_ID    = 107;		//从组中删除
        public const int Contact_List_Left_Buddy_Manager_AddTo_BlockList_ID      = 108;		//添加到黑名单
        public const int Contact_List_Left_Buddy_Manager_Delete_Buddy_ID         = 109;		//删除此好友
        public const int Contact_List_Left_Buddy_Manager_Invite_RegFetion_ID     = 110;		//邀请注册飞信

        //分组管理
        public const int Contact_List_Left_Group_Manager_ID                      = 121;		//分组管理
        public const int Contact_List_Left_Group_Manager_Add_Group_ID            = 111;		//添加分组
        public const int Contact_List_Left_Group_Manager_Modify_GroupName_ID     = 112;		//修改组名
        public const int Contact_List_Left_Group_Manager_Delete_Group_ID         = 113;		//删除组

        public const int Contact_List_Message_Manager_ID = 114;	                    //消息管理

        //管理多个联系人 主菜单
        public const int Contact_List_Multi_ID = 122;	                        //管理多个联系人 主菜单

        //多个联系人信息菜单
        public const int Contact_List_Multi_SendMessage_ID = 115;		            //发送消息
        public const int Contact_List_Multi_SendSms_ID = 116;		            //发送SMS
        public const int Contact_List_Multi_IVR_ID = 117;		                //语音对话

        //查看联系人信息菜单 
        public const int Contact_List_View_BuddyInfo_ID = 118;		            //查看联系人信息菜单 

        //联系人右键菜单
        public const int Contact_List_Right_Status_ID = 200;		                //状态
        public const int Contact_List_Right_Status_Online_ID = 201;		            //在线
        public const int Contact_List_Right_Status_Busy_ID = 202;		            //忙碌
        public const int Contact_List_Right_Status_Away_ID = 203;		            //离开
        public const int Contact_List_Right_Status_Offline_ID = 204;		        //离线隐身

        public const int Contact_List_Right_Set_ID = 211;		                //设置
        public const int Contact_List_Right_Set_OwnerInfo_ID = 212;		        //个人信息
        public const int Contact_List_Right_Set_Auth_ID = 213;		            //授权管理
        public const int Contact_List_Right_Set_System_ID = 214;		            //系统设置
        public const int Contact_List_Right_Set_BlockManage_ID = 215;		        //黑名单管理

        public const int Contact_List_Right_Service_ID = 220;		            //服务
        public const int Contact_List_Right_Service_CloseFetion_ID = 221;        //关闭飞信
        public const int Contact_List_Right_Service_RegisterFriendMatching = 222;
        /// <summary>
        /// This right-menu item is 190, which lies in the 100s used by the left menu, yet it
        /// collides with no other ID here.
        /// </summary>
        public const int Contact_List_Right_Service_RegisterAddressBook = 190;		        //登记同学录

        public const int Contact_List_Right_Help_ID = 230;		                //帮助
        public const int Contact_List_Right_Help_Fee_ID = 231;		            //按次计费

        public const int Contact_List_Right_Display_Group_ID = 240;		        //联系人分组显示
        public const int Contact_List_Right_Display_Statu_ID = 241;		        //联系人状态显示
        public const int Contact_List_Right_Display_Device_ID = 242;		        //电话手机
        public const int Contact_List_Right_Display_Detail_ID = 243;		        //详细
        public const int Contact_List_Right_Display_Imprese_ID = 244;		        //个性签名
        public const int Contact_List_Right_Display_Id = 245;		            //用户号码

        /// <summary>
        /// Chat IDs split into 300 to 301 for the top level and 310 to 312 for the send-message
        /// submenu.
        /// </summary>
        public const int Contact_Chat_Last_Message_ID = 300;		            //查看未读消息
        public const int Contact_Chat_Fast_Input_ID = 301;		                //快捷办公菜单

        //发送消息
        public const int Contact_Chat_Send_Message_Default_ID = 310;		            //发送消息
        public const int Contact_Chat_Send_Message_Cancel_IVR_ID = 311;		            //取消语音通话
        public const int Contact_Chat_Send_Message_Send_VoiceClip_ID = 312;		            //发送语音消息
    }

    /// <summary>
    /// These are the right-click menu texts for the mobile address list. Like the other
    /// ToolsUtility.rm-backed classes, they are fetched by key during static initialization.
    /// </summary>
    public class MobileContactMenuText
	{
		public MobileContactMenuText(){}

		//移动通讯录右键菜单
		public static string Mobile_Address_List_String       = ToolsUtility.rm.GetString("Mobile_Address_List_String");
		public static string MakeCallText       = ToolsUtility.rm.GetString("MakeCallText");
		public static string ModifyContactText       = ToolsUtility.rm.GetString("ModifyContactText");
		public static string AddressListManager_Text       = ToolsUtility.rm.GetString("AddressListManager_Text");
		/// <summary>
		/// This reads the same "AddBuddy1" key as frmAddContactText.AddContact.
		/// </summary>
		public static string AddContact_Text       = ToolsUtility.rm.GetString("AddBuddy1");
		public static string ManualRefreshContactList_Text      = ToolsUtility.rm.GetString("ManualRefreshContactList_Text");
		public static string BackupAddressList_Text      = ToolsUtility.rm.GetString("BackupAddressList_Text");
		public static string ResumeAddressList_Text  = ToolsUtility.rm.GetString("ResumeAddressList_Text");
    }

    /// <summary>
    /// The button IDs run from 0 to 6 with no gaps, so each one can index a seven-element array
    /// directly.
    /// </summary>
    public class OutputPanelButtonIdDefine
    {
        public const int InsertFaceId = 0;		    //插入表情
        public const int FileBrowserId = 1;		    //文件浏览器
        public const int CamerId = 2;		        //拍照
        public const int DirectCallId = 3;		    //直拨电话
        public const int InviteCallId = 4;		    //邀请通话
        public const int InviteAddBuddy = 5;		//邀请加飞信好友
        public const int VoiceClipId = 6;		    //语音消息
    }
}
