/*
 * Drives an external camera wizard through Windows messages. Capture finds the wizard executable
 * through the registry, locates or starts its window, and fills the unmanaged block held by
 * CameraConfiguration with the current settings. It then sends that block's address inside a
 * pinned CopyData with WM_COPYDATA. Replies arrive as WM_COPYDATA at the hidden CallbackWnd, whose
 * handle goes into the configuration at construction. Its WndProc decodes the reply, raises
 * CaptureCompleted with a file path or raw bytes depending on CaptureType, and releases the pinned
 * CopyData kept in _data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using Zenmevio.Client.Mobile.Api;
using Zenmevio.Client.Mobile.Api.Proc;

namespace Zenmevio.Client.Mobile.Utility
{
	public class Camera
	{
		//camera flag
		internal static ECamera _myECamera = ECamera.Unknow;

		//camera configuration and events
		private CameraConfiguration _camConfig = null;
		private CallbackWnd cbWnd = null;

		internal int _camera = 0;
		/// <summary>
		/// Holds the pinned header from the latest Capture until the callback window disposes it. A
		/// later Capture replaces it.
		/// </summary>
		internal CopyData _data = null;
		private const int WM_COPYDATA = 0x4A;
		
		#region Interface

		private CameraEventHandler _captureCompleted;
		/// <summary>
		/// Add and remove are synchronized on the instance. The callback window invokes the stored
		/// delegate directly.
		/// </summary>
		public event CameraEventHandler CaptureCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_captureCompleted = (CameraEventHandler) Delegate.Combine(_captureCompleted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_captureCompleted = (CameraEventHandler) Delegate.Remove(_captureCompleted, value);
			}
		}

		//properties 

		public CaptureMode CaptureMode
		{
			get
			{
				return _camConfig.CaptureMode;
			}
			// Choosing Video or Image also resets FileType to AVI or JPEG, so a custom FileType
			// must be set after CaptureMode. Other mode values leave FileType alone.
			set
			{
				_camConfig.CaptureMode = value;	
				switch (value)
				{	
					case CaptureMode.Video:
						_camConfig.FileType = FileType.AVI;
						break;
					case CaptureMode.Image:
						_camConfig.FileType = FileType.JPEG;
						break;					
				}
			}
		}

		public FileType FileType
		{
			get
			{
				return _camConfig.FileType;
			}
			set
			{
				_camConfig.FileType = value;
			}
		}

		public Resolution Resolution
		{
			get
			{
				return _camConfig.Resolution;
			}
			set
			{
				_camConfig.Resolution = value;
			}
		}

		internal CaptureType _captureType;
		/// <summary>
		/// The callback reads this copy, not the configuration block, to decide how to decode a
		/// reply. Capture overwrites both.
		/// </summary>
		public CaptureType CaptureType
		{
			get
			{
				return _captureType;
			}
			set
			{
				_captureType = value;
			}
		}

		/// <summary>
		/// Only stored here; it is copied into the configuration block when Capture runs.
		/// </summary>
		internal Orientation _orientation;
		public Orientation Orientation
		{
			get
			{
				return _orientation;
			}
			set
			{
				_orientation = value;
			}
		}

		//Captures an image byte stream, resulting in a CaptureCompleted event
		public void Capture(string saveFolder)
		{
			Capture(saveFolder, CaptureType.File);
		}

		/// <summary>
		/// Does nothing, without error, when the wizard path is missing, the wizard is not
		/// installed or its window cannot be found. A result is reported only later, through
		/// CaptureCompleted.
		/// </summary>
		public void Capture(string saveFolder, CaptureType captureType)
		{
			string cameraPath = string.Empty;
			if (GetCameraPath(ref cameraPath) && IsCameraInstalled(cameraPath))
			{
				// 260 characters is the size of the SaveFolder field in the configuration block.
				if (saveFolder.Length > 260)
					throw new ArgumentOutOfRangeException("The max length of saveFolder is 260 characters");

				IntPtr hCamera = GetCameraWizardWnd(cameraPath);
				if (hCamera != IntPtr.Zero)
				{
					_camConfig.SaveFolder = saveFolder;
					_camConfig.CaptureType = _captureType = captureType;
					_camConfig.Orientation = _orientation;

					// cbData 548 is the whole configuration block: 28 bytes of settings plus 260
					// UTF-16 characters (520 bytes). Handle pins _data so its address can travel
					// in lParam.
					_data = new CopyData();
					_data.dwData = 47000;
					_data.cbData = 548;
					_data.lpData = _camConfig.ToPointer();

					Win32Api.SendMessage(hCamera, WM_COPYDATA, 0, (int)_data.Handle);
				}
			}
		}

		#endregion

		#region  Construtor
		/// <summary>
		/// The callback window must exist first because its handle is written at offset 0 of the
		/// configuration block.
		/// </summary>
		public Camera()
		{
			//create and register window handle to receive camera events
			cbWnd = new CallbackWnd(this);
			//allocate config object using the window handle obtained
			_camConfig = new CameraConfiguration(cbWnd.Hwnd);
		}
		#endregion

		/// <summary>
		/// Starts the executable when no window of the class exists, then polls every 50 ms up to
		/// 50 times, about 2.5 seconds. When the counter reaches 50, an error box is shown and
		/// IntPtr.Zero is returned.
		/// </summary>
		private IntPtr GetCameraWizardWnd(string path)
		{
			int iTime = 0;
			IntPtr hWnd = Win32Api.FindWindow("IACW_AGENT", null);
			if (hWnd == IntPtr.Zero)
			{
				ProcApi.StartProcess(path, "");

				hWnd = Win32Api.FindWindow("IACW_AGENT", null);
				while (hWnd == IntPtr.Zero && iTime < 50)
				{
					System.Threading.Thread.Sleep(50);
					hWnd = Win32Api.FindWindow("IACW_AGENT", null);
					iTime++;
				}
			}

			if (iTime == 50)
			{
				MessageBox.Show("Failed to invoke the Camera Wizard, please try again or make sure IA Camera Wizard is already installed properly.",
								"Error", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				hWnd = IntPtr.Zero;
			}

			return hWnd;
		}

		#region static method

		/// <summary>
		/// Returns false when the key is absent. Otherwise it copies the Path value into path and
		/// returns true, closing the key either way.
		/// </summary>
		public static bool GetCameraPath(ref string path)
		{
			bool bRet = false;
			RegistryKey rk = null;
			if ((rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IA Style\IPC\Camera")) == null)
				return false;

			try
			{
				path = rk.GetValue("Path").ToString();
				bRet = true; ;
			}
			finally
			{
				if (rk != null)
					rk.Close();
			}
			return bRet;
		}

		/// <summary>
		/// The emulator reports no camera. On OS major version 4 or lower the file must exist, and
		/// an empty path throws. Later versions return true without looking at path.
		/// </summary>
		public static bool IsCameraInstalled(string path)
		{
			if (PInvokeLib.GetDeviceType() == "Microsoft DeviceEmulator")
				return false;
			else if (Environment.OSVersion.Version.Major <= 4)
			{
				if (path == "" || path == string.Empty)
					throw new ArgumentException("szPath cannot be an empty string");

				return File.Exists((string)path);
			}
			return true; ;
		}


		/// <summary>
		/// Same checks as Capture's precondition, except that above version 4 the registry is not
		/// read at all.
		/// </summary>
		public static bool IsHaveCamera()
		{
			if (PInvokeLib.GetDeviceType() == "Microsoft DeviceEmulator")
				return false;
			else if (Environment.OSVersion.Version.Major <= 4)
			{
				string path = "";
				if (GetCameraPath(ref path) && IsCameraInstalled(path))
					return true;
				return false;
			}
			return true;
		}

		#endregion

		#region private class

		/// <summary>
		/// Message-only window whose handle is stored in the configuration so replies have a
		/// target.
		/// </summary>
		internal class CallbackWnd : MessageWindow
		{
			private const int WM_COPYDATA = 0x4A;
			private Camera _parent = null;

			public CallbackWnd(Camera parent)
			{
				_parent = parent;
			}

			protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
			{
				if (m.Msg == WM_COPYDATA)
				{
					string tmpPath = string.Empty;
					// The reply data starts with a CaptureData header of five 32-bit fields (20
					// bytes), followed by the payload.
					CopyData cpData = (CopyData)Marshal.PtrToStructure(m.LParam, typeof(CopyData));
					CaptureData capData = (CaptureData)Marshal.PtrToStructure(cpData.lpData, typeof(CaptureData));
					// Only the 48000 tag is decoded, but every WM_COPYDATA still releases the
					// pending CopyData below.
					if (cpData.dwData == 48000)
					{
						if (capData.ReturnCode == 0)
						{
							if (_parent.CaptureType == CaptureType.File)
							{
                                // The path follows the 20-byte header, which is 10 characters of 2
                                // bytes on this platform. The remaining cbData bytes are read as
                                // UTF-16 and NUL padding is trimmed.
                                int nStructSize = 10 * Marshal.SystemDefaultCharSize;
                                string sPath = Marshal.PtrToStringUni(new IntPtr((int)cpData.lpData + nStructSize), (cpData.cbData - nStructSize) / Marshal.SystemDefaultCharSize);
								string path = sPath.Trim(new char[] { '\0' });
								if (_parent._captureCompleted != null) _parent._captureCompleted(this, new CameraEventArgs(path, capData.Width, capData.Height));
							}
							else if (_parent.CaptureType == CaptureType.Data)
							{
								byte[] imageData = new byte[capData.cbData];
								// capData.cbData bytes of image data are copied from just after
								// the 20-byte header.
								Marshal.Copy(new IntPtr((int)cpData.lpData + 20), imageData, 0, capData.cbData);
                                if (_parent._captureCompleted != null) _parent._captureCompleted(this, new CameraEventArgs(imageData, capData.Width, capData.Height));
							}
						}
						else if (capData.ReturnCode == 1)
							MessageBox.Show("Capture cancelled by user.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						else
							MessageBox.Show("Please check the options you have configured for the camera.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					}

					// Unpins the CopyData sent by Capture, which is needed only until a reply
					// comes back.
					if (_parent._data != null)
						_parent._data.Dispose();
				}
				else
					base.WndProc(ref m);
			}

		}

		#endregion
	}
}
