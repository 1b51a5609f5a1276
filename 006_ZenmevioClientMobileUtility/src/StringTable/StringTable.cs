using System;

namespace Zenmevio.Client.Mobile.Utility.StringTable
{
	/// <summary>
	/// Shared texts, grouped by the part of the client that shows them. Every field is looked up
	/// through ToolsUtility.rm when its class is first used, so SetRM must have run before that.
	/// The resource key is the field name; the two fields named Title take their class name as a
	/// prefix (FolderBrowser_Title, Emotion_Title) so that they stay apart.
	/// </summary>
	public class StringTable
	{
		public StringTable(){
		}
		/// <summary>
		/// Start of every window title; the window's own title follows it directly.
		/// </summary>
		public static string Windows_Form_Title = ToolsUtility.rm.GetString("Windows_Form_Title");

		/// <summary>
		/// Client identity texts. About goes into log file names, AboutVersion and AboutPlatForm
		/// are sent to the server, and AboutDebug is "1" only in test builds.
		/// </summary>
		public class Help
		{
			public Help(){}
			public static string About = ToolsUtility.rm.GetString("About");
			public static string AboutVersion = ToolsUtility.rm.GetString("AboutVersion");
			public static string AboutPlatForm = ToolsUtility.rm.GetString("AboutPlatForm");
			public static string AboutDebug = ToolsUtility.rm.GetString("AboutDebug");
		}

		/// <summary>
		/// Error texts by client error code.
		/// </summary>
		public class ErrorCode
		{
			public ErrorCode(){}
			public static string Error4000 = ToolsUtility.rm.GetString("Error4000");
			public static string Error4001 = ToolsUtility.rm.GetString("Error4001");
			public static string Error4002 = ToolsUtility.rm.GetString("Error4002");
			public static string Error4004 = ToolsUtility.rm.GetString("Error4004");
			public static string Error4006 = ToolsUtility.rm.GetString("Error4006");
			public static string Error4008 = ToolsUtility.rm.GetString("Error4008");
			public static string Error4010 = ToolsUtility.rm.GetString("Error4010");
			public static string Error4012 = ToolsUtility.rm.GetString("Error4012");
			public static string Error4014 = ToolsUtility.rm.GetString("Error4014");
			public static string Error4016 = ToolsUtility.rm.GetString("Error4016");
			public static string Error4018 = ToolsUtility.rm.GetString("Error4018");
			public static string Error4019 = ToolsUtility.rm.GetString("Error4019");
			public static string Error4020 = ToolsUtility.rm.GetString("Error4020");
			public static string Error4022 = ToolsUtility.rm.GetString("Error4022");
			public static string Error4024 = ToolsUtility.rm.GetString("Error4024");
			public static string Error4026 = ToolsUtility.rm.GetString("Error4026");
			public static string Error4028 = ToolsUtility.rm.GetString("Error4028");
			public static string Error4032 = ToolsUtility.rm.GetString("Error4032");
			public static string Error4100 = ToolsUtility.rm.GetString("Error4100");
			public static string Error4102 = ToolsUtility.rm.GetString("Error4102");
			public static string Error4104 = ToolsUtility.rm.GetString("Error4104");
			public static string Error4106 = ToolsUtility.rm.GetString("Error4106");
			public static string Error4108 = ToolsUtility.rm.GetString("Error4108");
			public static string Error4110 = ToolsUtility.rm.GetString("Error4110");
			public static string Error4112 = ToolsUtility.rm.GetString("Error4112");
			public static string Error4114 = ToolsUtility.rm.GetString("Error4114");
			public static string Error4200 = ToolsUtility.rm.GetString("Error4200");
			public static string Error4202 = ToolsUtility.rm.GetString("Error4202");
			public static string Error4204 = ToolsUtility.rm.GetString("Error4204");
			public static string Error4206 = ToolsUtility.rm.GetString("Error4206");
			public static string Error4208 = ToolsUtility.rm.GetString("Error4208");
			public static string Error4210 = ToolsUtility.rm.GetString("Error4210");
			public static string Error4212 = ToolsUtility.rm.GetString("Error4212");
			public static string Error4214 = ToolsUtility.rm.GetString("Error4214");
			public static string Error4300 = ToolsUtility.rm.GetString("Error4300");
			public static string Error4302 = ToolsUtility.rm.GetString("Error4302");
			public static string Error4304 = ToolsUtility.rm.GetString("Error4304");
			public static string Error4306 = ToolsUtility.rm.GetString("Error4306");
			public static string Error4308 = ToolsUtility.rm.GetString("Error4308");
			public static string Error4310 = ToolsUtility.rm.GetString("Error4310");
			public static string Error4312 = ToolsUtility.rm.GetString("Error4312");
			public static string Error4314 = ToolsUtility.rm.GetString("Error4314");
			public static string Error4316 = ToolsUtility.rm.GetString("Error4316");
			public static string Error4318 = ToolsUtility.rm.GetString("Error4318");
			public static string Error4320 = ToolsUtility.rm.GetString("Error4320");
			public static string Error4322 = ToolsUtility.rm.GetString("Error4322");
			public static string Error4324 = ToolsUtility.rm.GetString("Error4324");
			public static string Error4326 = ToolsUtility.rm.GetString("Error4326");
			public static string Error4328 = ToolsUtility.rm.GetString("Error4328");
			public static string Error4330 = ToolsUtility.rm.GetString("Error4330");
			public static string Error4332 = ToolsUtility.rm.GetString("Error4332");
			public static string Error4334 = ToolsUtility.rm.GetString("Error4334");
			public static string Error4336 = ToolsUtility.rm.GetString("Error4336");
			public static string Error4338 = ToolsUtility.rm.GetString("Error4338");
			public static string Error4340 = ToolsUtility.rm.GetString("Error4340");
		}

		/// <summary>
		/// File transfer texts. FileSMSText is followed by the download address in the message
		/// sent by SMS.
		/// </summary>
		public class FileShare
		{
			public FileShare(){}
			public static string ConfirmDownloadTip = ToolsUtility.rm.GetString("ConfirmDownloadTip");
			public static string FileOpenTip = ToolsUtility.rm.GetString("FileOpenTip");
			public static string FileCancelTip = ToolsUtility.rm.GetString("FileCancelTip");
			public static string RejectTip = ToolsUtility.rm.GetString("RejectTip");
			public static string FileSMSText = ToolsUtility.rm.GetString("FileSMSText");
			public static string FileSizeWarning = ToolsUtility.rm.GetString("FileSizeWarning");
		}

		/// <summary>
		/// Contact list texts. WaitValidate and Rejected share their keys with EnumToString.
		/// </summary>
		public class Contact
		{
			public Contact(){}
			public static string TreeView_Last_Contacts_Name = ToolsUtility.rm.GetString("TreeView_Last_Contacts_Name");
			public static string ClientID = ToolsUtility.rm.GetString("ClientID");
			public static string WaitValidate = ToolsUtility.rm.GetString("WaitValidate");
			public static string Rejected = ToolsUtility.rm.GetString("Rejected");
		}

		/// <summary>
		/// Control texts. TreeViewExType is compared with a control's full type name.
		/// </summary>
		public class Control
		{
			public Control(){}
			public static string TreeviewFilterTip = ToolsUtility.rm.GetString("TreeviewFilterTip");
			public static string GroupTreeviewFilterTip = ToolsUtility.rm.GetString("GroupTreeviewFilterTip");
			public static string TreeViewExType = ToolsUtility.rm.GetString("TreeViewExType");
		}

		/// <summary>
		/// Mobile phone states shown for a contact.
		/// </summary>
		public class NetWork
		{
			public NetWork(){}
			public static string MobilePhone_open = ToolsUtility.rm.GetString("MobilePhone_open");
			public static string MobilePhone_close = ToolsUtility.rm.GetString("MobilePhone_close");
			public static string MobilePhone_meeting = ToolsUtility.rm.GetString("MobilePhone_meeting");
			public static string MobilePhone_phoning = ToolsUtility.rm.GetString("MobilePhone_phoning");
			public static string MobilePhone_unknow = ToolsUtility.rm.GetString("MobilePhone_unknow");
		}

		/// <summary>
		/// User presence names.
		/// </summary>
		public class CommonClass
		{
			public CommonClass(){}
			public static string User_Status_Online = ToolsUtility.rm.GetString("User_Status_Online");
			public static string User_Status_Busy = ToolsUtility.rm.GetString("User_Status_Busy");
			public static string User_Status_Away = ToolsUtility.rm.GetString("User_Status_Away");
			public static string User_Status_Offline = ToolsUtility.rm.GetString("User_Status_Offline");
			public static string User_Status_Unknow = ToolsUtility.rm.GetString("User_Status_Unknow");
		}

		/// <summary>
		/// Folder browser titles: Title for the managed browser, Title2 for the native dialog.
		/// </summary>
		public class FolderBrowser
		{
			public FolderBrowser(){}
			public static string Title = ToolsUtility.rm.GetString("FolderBrowser_Title");
			public static string Title2 = ToolsUtility.rm.GetString("Title2");
		}

		/// <summary>
		/// Message box captions.
		/// </summary>
		public class MessageBox
		{
			public MessageBox(){}
			public static string InfoCaption = ToolsUtility.rm.GetString("InfoCaption");
		}

		/// <summary>
		/// Dialog button and menu texts.
		/// </summary>
		public class DialogButton
		{
			public DialogButton(){}
			public static string OK = ToolsUtility.rm.GetString("OK");
			public static string Cancel = ToolsUtility.rm.GetString("Cancel");
			public static string Select = ToolsUtility.rm.GetString("Select");
		}

		/// <summary>
		/// Emoticon picker title.
		/// </summary>
		public class Emotion
		{
			public Emotion(){}
			public static string Title = ToolsUtility.rm.GetString("Emotion_Title");
		}
	}
}
