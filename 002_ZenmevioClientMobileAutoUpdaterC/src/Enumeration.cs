using System;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
	/// <summary>
	/// Stored as its integer value in the S_A and C_A attributes, so inserting or reordering
	/// members changes the meaning of saved descriptions.
	/// </summary>
	public enum UpdateStatus
	{
		//status for remote vd and remote comp
		Normal,
		SuggestedUpdateNeeded,
		ForeceUpdateNeeded,

		//comp download status
		UpdateAvailable,
		Loading,
		LoadFailed,
		
		//local comp update status
		Updating,
		Updated,
		UpdateFailed,

		//local comp rollback status
		RollingBack,
		RollBacked,
		RollBackFailed,
		
		//comp process status
		PreActioning,
		Replacing,
		PostActioning
	}

	public enum CompareResult
	{
		Normal,
		SuggestedUpdate,
		ForeceUpdate,
		Invalid
	}

	/// <summary>
	/// Member names are used verbatim as XML element names, so renaming one changes the file
	/// format.
	/// </summary>
	public enum NodeType
	{
		SP,			//for SoftwareProfile
		CS,			//for Components
		C,			//for Component
		C_P_A,		//for Pre Action of the Component
		C_P_A_P,	//for Pre Action Param of the Component
		C_T_A,		//for Post Action of the Component
		C_T_A_P,	//for Post Action Param of the Component
		S_P_A,		//for Pre Action of the Software
		S_P_A_P,	//for Pre Action Param of the Software
		S_T_A,		//for Post Action of the Software
		S_T_A_P		//for Post Action Param of the Software
	}
	/// <summary>
	/// Member names are used verbatim as XML attribute names. C_I is written but never read back,
	/// because the order of C elements sets the index.
	/// </summary>
	public enum AttributeType
	{
		S_I,		//for SoftwareProfile,Index,Attribute
		S_V,		//for SoftwareProfile,Version,Attribute
		S_T_M_V,			//for SoftwareProfile,TempMajorVersion,Attribute
		S_U,		//for SoftwareProfile,URL,Attribute
		S_S,		//for SoftwareProfile,Size,Attribute
		S_CV,		//for CompatibleVersion,Attribute
		S_A,		//for SoftwareProfile,Action,Attribute
		S_D,		//for SoftwareProfile,Description,Attribute
		S_T,		//for SoftwareProfile,Tag,Attribute
		S_N,		//for SoftwareProfile,New Feature,Attribute
		
		C_I,		//for Component,Index,Attribute
		C_N,		//for Component,Name,Attribute
		C_V,		//for Component,Version,Attribute
		C_P,		//for Component,Path,Attribute
		C_U,		//for Component,URL,Attribute
		C_S,		//for Component,Size,Attribute
		C_A,		//for Component,Action,Attribute
		C_D,		//for Component,Description,Attribute
		C_T,		//for Component,Tag,Attribute
		
		C_P_A_A,	//for Component's PreAction,Assembly,Attribute
		C_P_A_T,	//for Component's PreAction,Type,Attribute
		C_P_A_M,	//for Component's PreAction,Method,Attribute
		
		C_T_A_A,	//for Component's PostAction,Assembly,Attribute
		C_T_A_T,	//for Component's PostAction,Type,Attribute
		C_T_A_M,	//for Component's PostAction,Method,Attribute

		S_P_A_A,	//for SoftwareProfile's PreAction,Assembly,Attribute
		S_P_A_T,	//for SoftwareProfile's PreAction,Type,Attribute
		S_P_A_M,	//for SoftwareProfile's PreAction,Method,Attribute
		
		S_T_A_A,	//for SoftwareProfile's PostAction,Assembly,Attribute
		S_T_A_T,	//for SoftwareProfile's PostAction,Type,Attribute
		S_T_A_M		//for SoftwareProfile's PostAction,Method,Attribute
	}

	/// <summary>
	/// Each member has an explicit number. Those numbers, not declaration order, identify the
	/// folder, so they must not be renumbered.
	/// </summary>
	public enum SystemSpecialFolder
	{
		FetionInstallationPath = 2457,	//Fetion installation path
		Programs  = 0x2, // %USERPROFILE%\Start Menu\Programs
		Personal = 0x0005, // %USERPROFILE%\My Documents
		Favorites = 0x0006, // %USERPROFILE%\Favorites
		Startup = 0x0007, // %USERPROFILE%\Start Menu\Programs\Startup
		Recent = 0x0008, // %USERPROFILE%\Recent
		StartMenu = 0x000b, // %USERPROFILE%\Start Menu
		DesktopDirectory = 0x0010, // %USERPROFILE%\Desktop
		Fonts = 0x0014, // windows\fonts
		ApplicationData = 0x001a, // %USERPROFILE%\Application Data
		Windows = 0x0024, // GetWindowsDirectory()
		ProgramFiles = 0x0026, // C:\Program Files
	}
}
