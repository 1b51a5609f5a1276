// Stand-in for the Windows Mobile device API (coredll/aygshell bindings of Win32Api).
// Each member returns a neutral value or hands on to the managed equivalent on this host.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Zenmevio.Client.Mobile.Api.Win32Struct;

namespace Zenmevio.Client.Mobile.Api
{
    public static class Win32Api
    {
        private const int LMEM_ZEROINIT = 0x40;
        private const int SPI_GETPLATFORMTYPE = 257;
        private const int SPI_GETOEMINFO = 258;

        // The device's pseudo id for "current process" (SYS_HANDLE_BASE + SH_CURPROC).
        private const int CurrentProcessPseudoId = 66;

        // HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_CONNECTED): there is no camera here.
        private const uint NoCameraResult = 0x8007048F;

        /// <summary>
        /// None of these stub members set an error code, so this gives only what the last
        /// SetLastError P/Invoke call left, not a failure of a call here.
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        public static IntPtr GetCapture()
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetFocus()
        {
            return IntPtr.Zero;
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            return IntPtr.Zero;
        }

        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            // No native windows exist on this host.
            return IntPtr.Zero;
        }

        public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return 0;
        }

        /// <summary>
        /// Flags other than LMEM_ZEROINIT are ignored, and a failed allocation throws
        /// OutOfMemoryException instead of returning zero as Windows does.
        /// </summary>
        public static IntPtr LocalAlloc(int uFlags, int uBytes)
        {
            IntPtr p = Marshal.AllocHGlobal(uBytes);
            if ((uFlags & LMEM_ZEROINIT) != 0)
            {
                Marshal.Copy(new byte[uBytes], 0, p, uBytes);
            }
            return p;
        }

        public static IntPtr LocalFree(IntPtr hMem)
        {
            if (hMem != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(hMem);
            }
            return IntPtr.Zero;
        }

        public static int SystemParametersInfo(int uiAction, int uiParam, byte[] pvParam, int fWinIni)
        {
            string text;
            if (uiAction == SPI_GETPLATFORMTYPE)
            {
                text = "PocketPC";
            }
            else if (uiAction == SPI_GETOEMINFO)
            {
                // Not a real handset: the name callers read as "emulator, no camera".
                text = "Microsoft DeviceEmulator";
            }
            else
            {
                return 0;
            }
            byte[] bytes = Encoding.Unicode.GetBytes(text + "\0");
            if (pvParam == null || pvParam.Length < bytes.Length)
            {
                return 0;
            }
            Array.Copy(bytes, pvParam, bytes.Length);
            return 1;
        }

        public static bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, int fCreate)
        {
            // CSIDL numbers are the values of Environment.SpecialFolder.
            if (!Enum.IsDefined(typeof(Environment.SpecialFolder), nFolder))
            {
                return false;
            }
            string path = Environment.GetFolderPath((Environment.SpecialFolder)nFolder);
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (fCreate != 0 && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            lpszPath.Length = 0;
            lpszPath.Append(path);
            return true;
        }

        public static int GetSystemMetrics(int nIndex)
        {
            // SM_CXSCREEN and SM_CYSCREEN of a portrait QVGA device.
            if (nIndex == 0)
            {
                return 240;
            }
            if (nIndex == 1)
            {
                return 320;
            }
            return 0;
        }

        public static int GetDiskFreeSpaceEx(string directoryName, ref long freeBytesAvailable, ref long totalBytes, ref long totalFreeBytes)
        {
            string full;
            try
            {
                // A null directory name lands in the catch and gives 0 here, whereas Windows then
                // reports the current disk.
                full = Path.GetFullPath(directoryName.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch (Exception)
            {
                return 0;
            }
            DriveInfo best = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.Ordinal)
                    && (best == null || root.Length > best.RootDirectory.FullName.Length))
                {
                    best = d;
                }
            }
            if (best == null)
            {
                return 0;
            }
            try
            {
                freeBytesAvailable = best.AvailableFreeSpace;
                totalBytes = best.TotalSize;
                totalFreeBytes = best.TotalFreeSpace;
            }
            catch (Exception)
            {
                return 0;
            }
            return 1;
        }

        public static IntPtr OpenProcess(int fdwAccess, int fInherit, int IDProcess)
        {
            // A process handle here is the process id itself.
            int id = IDProcess == CurrentProcessPseudoId ? Process.GetCurrentProcess().Id : IDProcess;
            try
            {
                using (Process.GetProcessById(id))
                {
                }
            }
            catch (ArgumentException)
            {
                return IntPtr.Zero;
            }
            return new IntPtr(id);
        }

        public static int CloseHandle(IntPtr hObject)
        {
            // Handles here are plain ids; there is nothing to release.
            return 1;
        }

        public static int ReleaseMutex(IntPtr hMutex)
        {
            // No mutex is ever created through this API.
            return 0;
        }

        public static int TerminateProcess(IntPtr hProcess, int uExitCode)
        {
            int id = hProcess.ToInt32();
            if (id == 0)
            {
                return 0;
            }
            if (id == Process.GetCurrentProcess().Id)
            {
                // Environment.Exit raises ProcessExit and other runtime shutdown steps, which
                // TerminateProcess on Windows skips; another process gets Kill, whose exit code is
                // not uExitCode.
                Environment.Exit(uExitCode);
            }
            try
            {
                using (Process p = Process.GetProcessById(id))
                {
                    p.Kill();
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return 1;
        }

        public static int SHRecognizeGesture(SHRGINFO shrg)
        {
            // No tap-and-hold gestures on this host.
            return 0;
        }

        public static int GetUserDefaultLCID()
        {
            // The current thread's culture stands in for the user default locale, so changing
            // CurrentCulture changes this result, which it would not on Windows.
            return CultureInfo.CurrentCulture.LCID;
        }

        public static uint SHCameraCapture(IntPtr pshcc)
        {
            return NoCameraResult;
        }
    }
}
