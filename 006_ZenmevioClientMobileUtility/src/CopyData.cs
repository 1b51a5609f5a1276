/*
 * Mirrors the Win32 COPYDATASTRUCT with sequential fields. Handle pins the object on first use and
 * returns its address for WM_COPYDATA's lParam. Dispose releases the pin, after which that address
 * is no longer valid.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenmevio.Client.Mobile.Utility
{
	[StructLayout(LayoutKind.Sequential)]
	internal class CopyData : IDisposable
	{
		public int dwData;
		public int cbData;
		public IntPtr lpData;

		GCHandle _handle;
		public IntPtr Handle
		{
			get
			{
				if (!_handle.IsAllocated)
					_handle = GCHandle.Alloc(this, GCHandleType.Pinned);
				
				return _handle.AddrOfPinnedObject();
			}
		}

		public void Dispose()
		{
			if (_handle.IsAllocated)
				_handle.Free();
		}
	}
}
