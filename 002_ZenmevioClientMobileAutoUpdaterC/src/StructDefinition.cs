/*
 * Defines sequential-layout structs whose field order matches the Win32 FILETIME and
 * WIN32_FILE_ATTRIBUTE_DATA structures and a disk free-space result, for passing to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{		
	[StructLayout(LayoutKind.Sequential)]

	public struct FILETIME
	{

		public UInt32 lowDateTime;

		public UInt32 highDateTime;
	}

	[StructLayout(LayoutKind.Sequential)]

	public struct DiskFreeSpace
	{
		public long FreeBytesAvailable;
		public long TotalBytes;
		public long TotalFreeBytes;
	}

	[StructLayout(LayoutKind.Sequential)]

	public struct WIN32_FILE_ATTRIBUTE_DATA
	{
		public UInt32 fileAttributes;
		public FILETIME creationTime;
		public FILETIME lastAccessTime;
		public FILETIME lastWriteTime;
		/// <summary>
		/// The 64-bit file size is (fileSizeHigh &lt;&lt; 32) | fileSizeLow.
		/// </summary>
		public UInt32 fileSizeHigh;
		public UInt32 fileSizeLow;
	}
}
