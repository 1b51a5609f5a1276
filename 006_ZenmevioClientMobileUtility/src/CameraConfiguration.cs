/*
 * Keeps camera settings in a 548-byte unmanaged block so its address can be handed to another
 * window. Each property reads or writes a fixed offset in that block rather than a managed field.
 * The offsets are: 0 callback window handle, 4 capture mode, 8 file type, 12 orientation, 16
 * resolution, 20 video size, 24 capture type, and 28 save folder of 260 UTF-16 characters (28 +
 * 520 = 548). Placing offset 4 right after the handle assumes 4-byte pointers.
 */
using Zenmevio.Client.Mobile.Utility;

using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Zenmevio.Client.Mobile.Api;

namespace Zenmevio.Client.Mobile.Utility
{
	internal sealed class CameraConfiguration : IDisposable
	{

		//FIELDS AND PROPERTIES
		internal IntPtr _ptr = IntPtr.Zero;

		

		//CONSTRUCTORS
		internal CameraConfiguration()
		{
			// Allocates the block first, because every property setter writes into it.
			_ptr = PInvokeLib.AllocHGlobal(548);
		}

		/// <summary>
		/// Sets all eight fields, including a zeroed save folder, before the block can be sent.
		/// </summary>
		public CameraConfiguration(IntPtr hCallbackWnd) : this()
		{
			this.hWndCallback = hCallbackWnd;
			this.CaptureMode = CaptureMode.Image;
			this.FileType = FileType.JPEG;
			this.Orientation = Orientation.Landscape;
			this.Resolution = Resolution.VGA;
            
			VideoSize = 0;
			SaveFolder = string.Empty;
			this.CaptureType = CaptureType.File;
		}

		//METHODS
		public IntPtr hWndCallback
		{
			get { return PInvokeLib.ReadIntPtr(_ptr, 0); }
			set { PInvokeLib.WriteIntPtr(_ptr, 0, value); }
		}

		public Zenmevio.Client.Mobile.Utility.CaptureMode CaptureMode
		{
			get { return (Zenmevio.Client.Mobile.Utility.CaptureMode)PInvokeLib.ReadInt32(_ptr, 4); }
			set { PInvokeLib.WriteInt32(_ptr, 4, Convert.ToInt32(value)); }
		}

		public Zenmevio.Client.Mobile.Utility.FileType FileType
		{
			get { return (Zenmevio.Client.Mobile.Utility.FileType)PInvokeLib.ReadInt32(_ptr, 8); }
			set { PInvokeLib.WriteInt32(_ptr, 8, Convert.ToInt32(value)); }
		}

		internal Zenmevio.Client.Mobile.Utility.Orientation Orientation
		{
			get { return (Zenmevio.Client.Mobile.Utility.Orientation)PInvokeLib.ReadInt32(_ptr, 12); }
			set { PInvokeLib.WriteInt32(_ptr, 12, Convert.ToInt32(value)); }
		}

		public Resolution Resolution
		{
			get { return (Resolution)PInvokeLib.ReadInt32(_ptr, 16); }
			set { PInvokeLib.WriteInt32(_ptr, 16, Convert.ToInt32(value)); }
		}

		public int VideoSize
		{
			get { return PInvokeLib.ReadInt32(_ptr, 20); ; }
			set { PInvokeLib.WriteInt32(_ptr, 20, value); }
		}

		public Zenmevio.Client.Mobile.Utility.CaptureType CaptureType
		{
			get { return (Zenmevio.Client.Mobile.Utility.CaptureType)PInvokeLib.ReadInt32(_ptr, 24); }
			set { PInvokeLib.WriteInt32(_ptr, 24, Convert.ToInt32(value)); }
		}

		public string SaveFolder
		{
			get
			{
				// Reads the whole 520-byte field and trims the NUL padding.
				byte[] buf = PInvokeLib.ReadByteArray(_ptr, 28, 260 * UnicodeEncoding.CharSize);
				string path = Encoding.Unicode.GetString(buf, 0, buf.Length);
				return path.Trim(new char[] { '\0' });
			}
			set
			{
				// A fresh zeroed buffer clears any longer earlier path. Text over 260 characters
				// does not fit, and Encoding.GetBytes throws.
				byte[] buf = new byte[260 * UnicodeEncoding.CharSize];
				Encoding.Unicode.GetBytes(value, 0, value.Length, buf, 0);
				PInvokeLib.WriteByteArray(_ptr, 28, buf);
			}
		}

		

		//IDisposable PATTERN
		public IntPtr ToPointer()
		{
			return _ptr;
		}

		/// <summary>
		/// Zeroing the pointer makes a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (_ptr != IntPtr.Zero)
			{
				PInvokeLib.FreeHGlobal(_ptr);
				_ptr = IntPtr.Zero;
			}
		}
	}
}
