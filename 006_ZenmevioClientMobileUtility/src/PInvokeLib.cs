using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Zenmevio.Client.Mobile.Api;
using Zenmevio.Client.Mobile.Api.Win32Struct;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// PInvoke Helper
	/// </summary>
	public class PInvokeLib
	{
		private const int GMEM_FIXED = 0;
		private const int LMEM_MOVEABLE = 0x2;
		private const int LMEM_ZEROINIT = 0x40;
		/// <summary>
		/// LMEM_FIXED is 0, so LPTR equals 0x40.
		/// </summary>
		private const int LPTR = (LMEM_ZEROINIT | 0);	// Combines LMEM_FIXED and LMEM_ZEROINIT
		private const int MaxPath = 260;
		private const int SH_CURPROC = 2; //Current process
		public class CSIDL
		{
			public const int CSIDL_PERSONAL = 0x0005;
		}

		private const int SYS_HANDLE_BASE = 64;        /* first fixed handle value */
		private const int INVALID_HANDLE_VALUE = -1;

		private const int PROCESS_TERMINATE = 1;    //Process termination

		//
		// ShellAPI defines
		//
		private static readonly int HIWORDMASK	= unchecked((int) 0xFFFF0000);
		private const uint GN_CONTEXTMENU = 1000;  //Gesture notification for context menu
		private const uint SHRG_RETURNCMD = 0x00000001;
		private const uint SHRG_NOTIFYPARENT = 0x00000002;
		private const uint SHRG_LONGDELAY = 0x00000008;
		private const uint SHRG_NOANIMATION = 0x00000010;

		/// <remarks>
		/// See DOC: Mobile Windows CE PlatForm/Include/AygSDK/windows/aygshell.h
		/// </remarks>
		public const uint EM_SETINPUTMODE = 222;
		public const uint EIM_SPELL   =  (0x00000000);
		public const uint EIM_AMBIG   =  (0x00000001);
		public const uint EIM_NUMBERS =  (0x00000002);

		/// <summary>
		/// Memory Mngt
		/// </summary>
		/// <param name="pws"></param>
		/// <returns></returns>
		[DllImport("mscoree.dll", EntryPoint = "#1", SetLastError = true)]
		static extern int String_wcslen(IntPtr pws);
		public static IntPtr AllocHGlobal(int cb)
		{
			// Throws instead of returning zero, so callers never check for a null block.
			IntPtr pReserved = Win32Api.LocalAlloc(LPTR, cb);
			if (IntPtr.Zero == pReserved)
				throw new OutOfMemoryException();
			return pReserved;
		}

		public static void FreeHGlobal(IntPtr hGlobal)
		{
			// Rejects values whose high 16 bits are all zero. For example, 0x0000C001 throws and
			// 0x00A10000 passes.
			if (!IsNotWin32Atom(hGlobal))
				throw new ArgumentException("hGlobal is not an unmanaged atom.");
			Win32Api.LocalFree(hGlobal);
		}

		public static void FreeHLocal(IntPtr hMem)
		{
			// Zero is skipped, so callers may pass an unallocated handle.
			if (hMem != IntPtr.Zero)
				Win32Api.LocalFree(hMem);
		}

		public static string  PlatformName
		{
			get
			{
				byte[] buffer = new byte[48];
				if ( 0 == Win32Api.SystemParametersInfo(257, buffer.Length, buffer, 0) )
					throw new Exception("Retrieving platform name failed");
				string strTemp = Encoding.Unicode.GetString(buffer,0,buffer.Length);
				// The name must end with a NUL within the 24 characters of the buffer, or
				// Substring throws.
				return strTemp.Substring(0,strTemp.IndexOf("\0")); 
			}
		}

		public static IntPtr ReadIntPtr(IntPtr ptr, int ofs)
		{
			// Reads 4 bytes, matching the 32-bit pointers used throughout.
			int val = Marshal.ReadInt32(ptr, ofs);
			return new IntPtr(val);
		}

		/// <summary>
		/// Determines whether ptr is not a Win32 atom.
		/// </summary>
		/// <param name="ptr">The pointer to check</param>
		/// <returns><b>true</b> if the pointer has bits set in its high word, otherwise <b>false</b>.</returns>
		private static bool IsNotWin32Atom(IntPtr ptr)
		{
			long val = (long)ptr;
			// The int mask sign-extends to 0xFFFFFFFFFFFF0000 when widened to long.
			return !(0L == (val & HIWORDMASK));
		}

		/// <summary>
		/// Write a UInt32 to a memory location.
		/// </summary>
		/// <param name="ptr">The base address</param>
		/// <param name="ofs">The additional byte offset</param>
		/// <param name="val">The value to write</param>
		public static void WriteUInt32(IntPtr ptr, int ofs, uint val)
		{
			byte[] tuppel = System.BitConverter.GetBytes(val);
			// Address arithmetic goes through ToInt32, so these helpers assume 32-bit pointers.
			// Bytes are written in machine order.
			Marshal.Copy(tuppel, 0, new System.IntPtr(ptr.ToInt32() + ofs), tuppel.Length);
		}

		public static void WriteInt32(IntPtr ptr, int ofs, Int32 val)
		{
			Marshal.WriteInt32(ptr,ofs,val);
		}
		public static void WriteIntPtr(IntPtr ptr, int ofs, IntPtr val)
		{
			WriteInt32(ptr, ofs, val.ToInt32());
		}

		public static int ReadInt32(IntPtr ptr, int ofs)
		{
			return Marshal.ReadInt32(ptr, ofs);
		}
		
		public static byte[] ReadByteArray(IntPtr ptr, int ofs, int len)
		{
			byte[] buf = new byte[len];
			Marshal.Copy(new IntPtr(ptr.ToInt64() + ofs), buf, 0, len);
			return buf;
		}

		public static void WriteByteArray(IntPtr ptr, int ofs, byte[] val)
		{
			Marshal.Copy(val, 0, new IntPtr(ptr.ToInt64() + ofs), val.Length);
		}

		public static string GetFolderPath(int folder)
		{
			StringBuilder path = new StringBuilder(MaxPath + 2);
			// fCreate is 0, so a folder that does not exist fails and throws instead of being
			// created.
			if (!Win32Api.SHGetSpecialFolderPath(IntPtr.Zero, path, folder, 0))
				throw new Exception("Don't get SystemSpecialFolder,Error Code="
									+ Marshal.GetLastWin32Error());
			return path.ToString();
		}

		public static ScreenExpulpate GetScreenExpulpate()
		{
			Point p = new Point();
			p.X = Win32Api.GetSystemMetrics(0);
			p.Y = Win32Api.GetSystemMetrics(1);
			// Both dimensions must exceed the limits. 240x320 and 320x240 give QVGA, 176x220 gives
			// VGA.
			if (p.X > 177 && p.Y > 221) //QVGA 240x320
				return ScreenExpulpate.QVGA;
			return ScreenExpulpate.VGA;
		}

		//Get FreeDiskSpace
		public static DiskFreeSpace GetDiskFreeSpace(string directoryName)
		{
			DiskFreeSpace diskStats = new DiskFreeSpace();
			// The fields receive results by reference. FreeBytesAvailable can be smaller than
			// TotalFreeBytes when quotas apply.
			if (0 == Win32Api.GetDiskFreeSpaceEx(directoryName,
				ref diskStats.FreeBytesAvailable, ref diskStats.TotalBytes, ref diskStats.TotalFreeBytes))
				throw new System.ComponentModel.Win32Exception(
					Marshal.GetLastWin32Error(), "Error retrieving free disk space");
			return diskStats;
		}

		//Struct DiskFreeSpace,It contains information about the free disk space
		public struct DiskFreeSpace
		{
			public long FreeBytesAvailable;
			public long TotalBytes;
			public long TotalFreeBytes;
		}

		//Type of the try-saved screen
		public enum ScreenExpulpate
		{
			VGA = 0,
			QVGA
		}


		/// <summary>
		/// Exit Application
		/// </summary>
		/// <remarks> See DOC: Terminating an Application</remarks> 
		public static void ExitApplication()
		{
			IntPtr hProc = GetCurrentProcessId();	// Current process
			IntPtr handle = Win32Api.OpenProcess(PROCESS_TERMINATE, 0, hProc.ToInt32());
			if (handle != (IntPtr)INVALID_HANDLE_VALUE)
			{
				// Released before TerminateProcess because no code runs after that call succeeds.
				Win32Api.ReleaseMutex(ToolsUtility.hMutex); 
				bool bResult = Win32Api.TerminateProcess(handle, 0) != 0 ? true : false;
				Win32Api.CloseHandle(handle);
			}
		}

		private static IntPtr GetCurrentProcessId()
		{ 
			// 64 + 2 = 66, used below as the process ID.
			int iSysHandle = SYS_HANDLE_BASE + SH_CURPROC;
			return (IntPtr) iSysHandle;
		}

		public static string GetDeviceType()
		{
			byte[] buffer = new byte[128];
			int SPI_GETPLATFORMTYPE = 258;
			if (0 == Win32Api.SystemParametersInfo(SPI_GETPLATFORMTYPE, buffer.Length, buffer, 0))
			{

			}
			string strTemp = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
			return strTemp.Substring(0, strTemp.IndexOf("\0"));
		}

		/// <summary>
		/// Shell Notifies you when the user gestures in your windows.  
		/// </summary>
		/// <remarks> See DOC: Recognizing Gestures</remarks>
		/// <param name="hWnd"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public static bool RecognizeGesture(IntPtr hWnd, int x, int y)
		{
			SHRGINFO shrg = new SHRGINFO();
			shrg.cbSize = (uint) Marshal.SizeOf(shrg);
			shrg.hwndClient = hWnd;
			shrg.x = x;
			shrg.y = y;
			// RETURNCMD makes the call return the gesture code instead of notifying the parent
			// window.
			shrg.dwFlags = SHRG_RETURNCMD ;

			int iRes = Win32Api.SHRecognizeGesture(shrg);
			// Only a tap-and-hold context-menu gesture yields true.
			return iRes == GN_CONTEXTMENU  ? true : false; //Gesture notification for context menu
		}

		public static bool IsCHS()
		{
			// 2052 is 0x0804, Chinese (Simplified, PRC).
			return Win32Api.GetUserDefaultLCID() == 2052;
		}

		#region Shell Camera Support [Camera,VideoRecord] depends on winresrv.dll
		/// <remarks> See DOC:Using Shell Camera with ArrCam3.0</remarks>
		/// <param name="f">Owner-suggest as f as a wayward pointer in native</param>
		/// <param name="shcc">Param-recieve capture-file's path and filename</param>
		/// <returns>user-result,ok/cancel/error</returns>
		public static DialogResult ShowCameraDialog(Form f, SHCAMERACAPTURE shcc)
		{
			DialogResult dialogResult = DialogResult.Cancel;
			// SHCAMERACAPTURE is a class, so this reset and the path set below reach the caller.
			// On cancel or exception the caller sees "".
			shcc.szFile = "";
			IntPtr ptrStruct = IntPtr.Zero, ptrTemp1 = IntPtr.Zero, ptrTemp2 = IntPtr.Zero;
			IntPtr ptrTemp3 = IntPtr.Zero, ptrTemp4 = IntPtr.Zero;
			int sizeTotal = 0;

			
			#region Manage hwndOwner
			//change the input focus to avoid the enter key and other key up flow to Camera UI
			if (shcc.hwndOwner != IntPtr.Zero)
			{
				//Find out the current focused control.
				IntPtr hWndCurrentFocus = Win32Api.GetFocus();
				f.Focus();              // Owner take focus
				// Whatever control holds focus right after f.Focus() supplies the native owner
				// handle. When hwndOwner is zero, ptrTemp1 stays zero and the camera gets no
				// owner.
				ptrTemp1 = Win32Api.GetFocus();  // Get Owner's handle which Take Focus Just now
				Win32Api.SetFocus(hWndCurrentFocus);  // recover the focus state
			}
			#endregion


			try
			{
				#region Trans *PInvokeLib.SHCAMERACAPTURE* [Managerd Struct] to Native Struct (IntPtr)
				//Process Managed String (change the string to unmanaged)-- TRUE->Pin or Copy
				if (shcc.pszInitialDir != null && shcc.pszInitialDir.Length > 0)
					ptrTemp2 = ToUnmanagedString(shcc.pszInitialDir);
				if (shcc.pszDefaultFileName != null && shcc.pszDefaultFileName.Length > 0)
					ptrTemp3 = ToUnmanagedString(shcc.pszDefaultFileName);
				// A null title or exactly "Camera" leaves the pointer zero.
				if (shcc.pszTitle != null && shcc.pszTitle != "Camera")
					ptrTemp4 = ToUnmanagedString(shcc.pszTitle);

				// Get other values - [Enum=>Int][Struct=>struct]
				int iStillQuality = (int)shcc.StillQuality;
				int iVideoTypes = (int)shcc.VideoTypes;
				int nResWidth = shcc.nResolutionWidth;
				int nResHeight = shcc.nResolutionHeight;
				int nVTlimit = shcc.nVideoTimeLimit;
				int nCMode = (int)shcc.Mode;

				// Step-Get The Sum Of Memory Of SHCAMERACAPTURE
				sizeTotal = Marshal.SizeOf(sizeTotal) + Marshal.SizeOf(ptrTemp1) + MaxPath * Marshal.SystemDefaultCharSize + //szFile
					Marshal.SizeOf(ptrTemp2) + Marshal.SizeOf(ptrTemp3) + Marshal.SizeOf(ptrTemp4) //szDefDir/szDefFileName/szTitle
					+ Marshal.SizeOf(iStillQuality) + Marshal.SizeOf(iVideoTypes) + Marshal.SizeOf(nResWidth) + Marshal.SizeOf(nResHeight) + //set res
					Marshal.SizeOf(nVTlimit) + Marshal.SizeOf(nCMode); //others

				ptrStruct = AllocUnmanagedBuffer(sizeTotal);
				IntPtr ptrTemp = ptrStruct;
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, sizeTotal);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(sizeTotal));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, ptrTemp1.ToInt32());
				// Skips the inline szFile buffer, so pszInitialDir lands at byte 528. szFile stays
				// zeroed because the buffer came from LPTR.
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(ptrTemp1) +  MaxPath * Marshal.SystemDefaultCharSize);
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, ptrTemp2.ToInt32());
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(ptrTemp2));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, ptrTemp3.ToInt32());
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(ptrTemp3));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, ptrTemp4.ToInt32());
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(ptrTemp4));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, iStillQuality);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(iStillQuality));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, iVideoTypes);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(iVideoTypes));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, nResWidth);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(nResWidth));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, nResHeight);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(nResHeight));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, nVTlimit);
				ptrTemp = new IntPtr(ptrTemp.ToInt64() + Marshal.SizeOf(nVTlimit));
				System.Runtime.InteropServices.Marshal.WriteInt32(ptrTemp, nCMode);
				#endregion


				#region Show Camera UI [device user operation]
				//Show Camera UI by Pass SHCAMERACAPTURE - Native Struct
				dialogResult = LaunchCameraCaptureDialog(ptrStruct);
				if (dialogResult == DialogResult.OK)
				{
					//Recive Pass File Path File Name
					ptrTemp = new IntPtr(ptrStruct.ToInt64() + Marshal.SizeOf(sizeTotal) + Marshal.SizeOf(ptrTemp1));
					shcc.szFile = Marshal.PtrToStringUni(ptrTemp, MaxPath);
					//Dismiss invaild data
					int iPos = shcc.szFile.IndexOf('\0');
					// When all 260 characters are used there is no terminator, and the full string
					// is returned as read.
					if (iPos == -1)
						return dialogResult;
					else
						shcc.szFile = shcc.szFile.Substring(0, iPos);
				}
				#endregion
			}
			finally
			{
				#region Free PInokeLib.SHCAMERACAPTURE struct - Native Struct .
				// Manage memeory by ourself-PInvoke;s Win32 calls 
				if (ptrTemp2 != IntPtr.Zero)
				{
					Win32Api.LocalFree(ptrTemp2);
					ptrTemp2 = IntPtr.Zero;
				}
				if (ptrTemp3 != IntPtr.Zero)
				{
					Win32Api.LocalFree(ptrTemp3);
					ptrTemp3 = IntPtr.Zero;
				}
				if (ptrTemp4 != IntPtr.Zero)
				{
					Win32Api.LocalFree(ptrTemp4);
					ptrTemp4 = IntPtr.Zero;
				}

				if (ptrStruct != IntPtr.Zero)
				{
					Win32Api.LocalFree(ptrStruct);
					ptrStruct = IntPtr.Zero;
				}
				#endregion
			}

			return dialogResult;
		}

		//Manaed to Unmanaged
		private static IntPtr ToUnmanagedString(string str)
		{
			IntPtr ptrUnmanaged = IntPtr.Zero;
			if (str != null)
			{
				// Two bytes per character plus the terminator, so "abc" takes 8 bytes. LPTR
				// zero-fills the block.
				ptrUnmanaged = AllocUnmanagedBuffer((str.Length + 1) * sizeof(char));
				char[] chars = (str + '\0').ToCharArray();
				Marshal.Copy(chars, 0, ptrUnmanaged, chars.Length);
			}
			return ptrUnmanaged;
		}

		private static IntPtr AllocUnmanagedBuffer(int bytes)
		{
			// Zero is accepted here.
			if (bytes < 0)
				throw new System.ArgumentException
					("Invalid number of bytes of unmanaged buffer to allocate.");
			IntPtr ptrBuffer = Win32Api.LocalAlloc(LPTR, bytes);
			if (ptrBuffer == IntPtr.Zero)
				throw new System.OutOfMemoryException
					("Failed to allocate unmanaged buffer.");
			else
				return ptrBuffer; 
		}

		private static DialogResult LaunchCameraCaptureDialog(IntPtr ptrStruct)
		{
			DialogResult dialogResult = DialogResult.Cancel;
			uint uiResult = Win32Api.SHCameraCapture(ptrStruct);
			switch (uiResult)
			{
				// 0 is S_OK and 1 is S_FALSE, which is treated as the user cancelling. The next
				// two are E_OUTOFMEMORY and E_INVALIDARG.
				case 0:
					return DialogResult.OK;
				case 1:
					return dialogResult;
				case (uint)0x8007000E:
					throw new System.OutOfMemoryException("Operation ran out of memory.");
				case (uint)0x80070057:
					throw new System.ArgumentException("An invalid argument was specified.");
				default:
					throw new System.InvalidOperationException("An unknown error occurred.");
			}
		}

		public enum CAMERACAPTURE_STILLQUALITY
		{
			CAMERACAPTURE_STILLQUALITY_DEFAULT = 0,
			CAMERACAPTURE_STILLQUALITY_LOW,
			CAMERACAPTURE_STILLQUALITY_NORMAL,
			CAMERACAPTURE_STILLQUALITY_HIGH
		}
		public enum CAMERACAPTURE_VIDEOTYPES
		{
			CAMERACAPTURE_VIDEOTYPE_ALL = 0xffff,
			CAMERACAPTURE_VIDEOTYPE_STANDARD = 0x0001,
			CAMERACAPTURE_VIDEOTYPE_MESSAGING = 0x0002
		}
		public enum CAMERACAPTURE_MODE
		{
			CAMERACAPTURE_MODE_STILL = 0,
			CAMERACAPTURE_MODE_VIDEOONLY,
			CAMERACAPTURE_MODE_VIDEOWITHAUDIO
		}

		public class SHCAMERACAPTURE
		{
			public int cbSize;
			public IntPtr hwndOwner;
			public CAMERACAPTURE_STILLQUALITY StillQuality;
			public CAMERACAPTURE_VIDEOTYPES VideoTypes;
			//set ver
			public int nResolutionWidth;
			public int nResolutionHeight;
			public int nVideoTimeLimit;
			//Camera Mode Still - 0;Videoonly - 1 ;Video and Audio -2
			public CAMERACAPTURE_MODE Mode;
			public string szFile = "";
			public string pszInitialDir = "";
			public string pszDefaultFileName = "";
			public string pszTitle = "";
		}
		#endregion

		#region Shell Common File Dialog Support depends on common.lib

		public enum SortOrder
		{
			DateAscending,
			DateDescending,
			NameAscending,
			NameDescending,
			SizeAscending,
			SizeDescending
		}

		public class OpenFileDialogEx
		{
			[DllImport("aygshell.dll")]
			private static extern int GetOpenFileNameEx(ref OpenFileName ofnex);

			private enum CSIDL
			{
				PERSONAL = 5,       //My Documents, My Pictures is \My Documents\My Pictures
			}

			#region Members
			struct OpenFileName
			{
				public uint lStructSize;
				public IntPtr hwndOwner;
				public IntPtr hInstance;
				public IntPtr pszFilter;
				public IntPtr lpstrCustomFilter;
				public uint nMaxCustFilter;
				public uint nFilterIndex;
				public IntPtr pszFile;
				public uint maxFile;
				public IntPtr lpstrFileTitle;
				public uint nMaxFileTitle;
				public IntPtr pszInitialDir;
				public IntPtr pszTitle;
				public uint flags;
				public ushort nFileOffset;
				public ushort nFileExtension;
				public IntPtr lpstrDefExt;
				public uint lCustData;
				public IntPtr lpfnHook;
				public IntPtr lpTemplateName;
				public uint dwSortOrder;
				public uint ExFlags;
			}

			private const string DefaultFilter = "Image Files(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF";
			private const string DefaultTitle = "Select Picture";
			private const int MAX_PATH = 260;

			/// <summary>
			/// Output FileName
			/// </summary>
			private string file;
			private OpenFileName ofnex;

			private Control owner;
			private string filter = DefaultFilter;
			private int filterIndex = 1;
			private string initialDir = @"\";
			private int maxFilterIndex = 1;
			private SortOrder sortOrder = SortOrder.DateDescending;
			private string title = "Select Picture2";
			#endregion

			#region Construction
			public OpenFileDialogEx(Control _owner, bool IsPicture)
			{
				owner = _owner;
				if (IsPicture)
					filter = "Image Files(*.BMP;*.PNG;*.JPG;*.JPEG;*.GIF)|*.BMP;*.PNG;*.JPG;*.JPEG;*.GIF";
				else
					filter = "All Files(*.*)|*.*";
				filterIndex = 1;
				maxFilterIndex = 1;
				sortOrder = SortOrder.DateDescending;
				title = StringTable.StringTable.FolderBrowser.Title2;

				// Must be set before the call, or the dialog cannot tell which structure size it
				// received.
				ofnex.lStructSize = (uint)Marshal.SizeOf(ofnex);
				ofnex.maxFile = MAX_PATH;
				ofnex.ExFlags = (uint)0x00000002; // OFN_EX_NOPLACESBAR = 0x00000002 /*FLAG for WM 6.1 Execlude "MyPictures" Entry*/
				CameraAccess = true;

				StringBuilder sysDir = new StringBuilder(MAX_PATH);
				// Folder 5 is CSIDL.PERSONAL and fCreate is 1. The return value is ignored, so a
				// failure leaves only "\My Pictures".
				Win32Api.SHGetSpecialFolderPath( 
					IntPtr.Zero, sysDir, 5, 1 ); // MyDocuments
				initialDir=sysDir.ToString() + @"\My Pictures";

			}
			#endregion

			#region Properties
			public string FileName
			{
				get
				{
					return file;
				}
			}

			public string Filter
			{
				get
				{
					return filter;
				}
				set
				{
					// Starts at -1 because the loop also counts the final failed search, so it
					// ends equal to the number of '|'. Valid pairs need an odd count;
					// "A|*.a|B|*.b" has 3.
					int vertCount = -1;

					// Make sure there are ever number of | characters
					if (value != null)
					{
						int pos = -1;
						do
						{
							pos = value.IndexOf("|", pos + 1);
							vertCount++;
						}
						while (pos != -1);

						if (vertCount > 0 && (vertCount & 1) == 0)
							throw new ArgumentException("Invalid filter");
					}

					// Three bars give 2 filters. No bars give 0. Null leaves vertCount at -1 and
					// also gives 0.
					maxFilterIndex = (vertCount + 1) >> 1; // Half of the elemements are patterns
					filter = value;
				}
			}

			public int FilterIndex
			{
				get
				{
					return filterIndex;
				}
				set
				{
					filterIndex = value;
				}
			}

			public string InitialDirectory
			{
				get
				{
					return initialDir;
				}
				set
				{
					initialDir = value;
				}
			}

			public Control Owner
			{
				get
				{
					return owner;
				}
				set
				{
					owner = value;
				}
			}

			public string Title
			{
				get
				{
					return title;
				}
				set
				{
					title = value;
				}
			}

			public SortOrder SortOrder
			{
				get
				{
					return sortOrder;
				}
				set
				{
					// Casts of undefined integers are rejected, since dwSortOrder assumes values
					// 0..5.
					if (!Enum.IsDefined(typeof(SortOrder), value))
						throw new ArgumentOutOfRangeException();

					sortOrder = value;
				}
			}

			public bool CameraAccess
			{
				get
				{
					// The camera-roll exclusion bit is clear, so camera rolls are available.
					return (ofnex.ExFlags & 0x200) == 0;
				}
				set
				{
					// OFN_EX_NOCAMERAROLL = 0x00000200 /* turn off access to on camera rolls */

					if (value)
						ofnex.ExFlags &= ~(uint)0x00000200; // If set, the dialog box won't have access to camera rolls.
					else
						ofnex.ExFlags |= (uint)0x00000200;
				}
			}
			#endregion

			/// <summary>
			/// Runs a common dialog box with a default owner.
			/// </summary>
			/// <returns>
			/// DialogResult.OK if successful, otherwise DialogResult.Cancel.
			/// </returns>
			public DialogResult ShowDialog()
			{
				DialogResult dialogResult = DialogResult.Cancel;
				file = "";

				//change the input focus to avoid the enter key and other key up flow to Camera UI
				if (owner != null)
				{
					//Find out the current focused control.
					IntPtr hWndCurrentFocus = Win32Api.GetFocus();
					owner.Focus();              // Owner take focus
					ofnex.hwndOwner = Win32Api.GetFocus();  // Get Owner's handle which Take Focus Just now
					Win32Api.SetFocus(hWndCurrentFocus);  // recover the focus state
				}

				try
				{
					// pszTitle - Init
					if (title != DefaultTitle)
						ofnex.pszTitle = ToUnmanagedStr(title);
					if (initialDir != "")
						ofnex.pszInitialDir = ToUnmanagedStr(initialDir);
					// Allocates the full maxFile characters so the dialog can write the chosen
					// path back. Only the terminator is initialised.
					ofnex.pszFile = ToUnmanagedStr(file, (int)ofnex.maxFile);

					// pszFilter - Init
					if (filter != null && filter != "")
					{
						// Turns "name|pattern" pairs into NUL-separated strings. The appended NUL
						// plus the one ToUnmanagedStr adds gives the double-NUL end the dialog
						// expects.
						StringBuilder pf = new StringBuilder(filter);
						pf.Replace('|', '\0');
						pf.Append('\0');
						ofnex.pszFilter = ToUnmanagedStr(pf.ToString());
					}

					// Clamps the index into 0..maxFilterIndex.
					if (filterIndex < 0)
						ofnex.nFilterIndex = 0;
					else
						ofnex.nFilterIndex = (uint)(filterIndex > maxFilterIndex ? maxFilterIndex : filterIndex);

					// Set the sorting order.
					ofnex.dwSortOrder = (((uint)SortOrder >> 1) + 1) | (~((uint)SortOrder & 1) << 31);

					// Show dialog!!!
					if (GetOpenFileNameEx(ref ofnex) == 0)
						return dialogResult;

					// Create final file name.
					char[] fileData = new char[ofnex.maxFile];
					Marshal.Copy(ofnex.pszFile, fileData, 0, (int)ofnex.maxFile);
					file = new string(fileData);
					// LocalAlloc(0) does not zero the buffer, so everything after the first NUL is
					// discarded.
					int pos = file.IndexOf('\0');
					if (pos != -1)
						file = file.Substring(0, pos);

					FileInfo fi = new FileInfo(file);

					// 204800 = 200 × 1024 bytes. Larger files return Cancel after the warning.
					if (fi.Length > 204800)
					//200K
					{
						MessageBox.Show(StringTable.StringTable.FileShare.FileSizeWarning,
								StringTable.StringTable.MessageBox.InfoCaption);
						return dialogResult;
					}

				    dialogResult = DialogResult.OK;
				}
				finally
				{
					// Free Up Heap Memory.

					Win32Api.LocalFree(ofnex.pszFilter);
					// Every pointer is reset after freeing. The title and directory are only set
					// conditionally, so a later ShowDialog would otherwise free a stale pointer
					// again.
					ofnex.pszFilter = IntPtr.Zero;
					Win32Api.LocalFree(ofnex.pszFile);
					ofnex.pszFile = IntPtr.Zero;
					Win32Api.LocalFree(ofnex.pszInitialDir);
					ofnex.pszInitialDir = IntPtr.Zero;
					Win32Api.LocalFree(ofnex.pszTitle);
					ofnex.pszTitle = IntPtr.Zero;
				}
				return dialogResult;
			}

			#region Helpers
			private static IntPtr ToUnmanagedStr(string str)
			{
				// Null gives a zero pointer, which leaves the dialog field unset.
				if (str == null) // Send back an empty string.
					return IntPtr.Zero;

				return ToUnmanagedStr(str, str.Length + 1);
			}

			private static IntPtr ToUnmanagedStr(string str, int cchSize)
			{

				// First make sure that 'str' is not too long to fit
				// in 'cchSize' WCHARS including the 0 terminator.
				if (str.Length + 1 > cchSize)
					throw new ArgumentOutOfRangeException("String too long for buffer");

				// Allocate a buffer on the heap.
				IntPtr ptrStr = Win32Api.LocalAlloc(0, cchSize * sizeof(char));
				if (ptrStr == IntPtr.Zero)
					throw new OutOfMemoryException("Failed to allocate unmanaged buffer");

				// Copy the string into it.
				char[] charArr = (str + '\0').ToCharArray();
				Marshal.Copy(charArr, 0, ptrStr, charArr.Length);

				return ptrStr;
			}

			#endregion
		}

		#endregion
	}
}
