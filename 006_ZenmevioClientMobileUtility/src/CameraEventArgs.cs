/*
 * Carries a capture result to CaptureCompleted handlers: either a file path or raw image bytes,
 * plus the size when known. Each constructor sets only one of Path and Data, and the other stays
 * an empty string or null. Width and Height stay 0 with the one-argument constructors.
 */
using System;
using System.IO;

namespace Zenmevio.Client.Mobile.Utility
{
	public class CameraEventArgs : EventArgs
	{
		public CameraEventArgs(string path)
		{
			m_path = path;
		}

		public CameraEventArgs(string path, int width, int height)
		{
			m_path = path;
			m_width = width;
			m_height = height;
		}

		public CameraEventArgs(byte[] data)
		{
			m_data = data;
		}

		public CameraEventArgs(byte[] data, int width, int height)
		{
			m_data = data;
			m_width = width;
			m_height = height;
		}

		// Camera Event Args 
		private string m_path = string.Empty;		
		public string Path
		{
			get { return m_path;}
		}

		private int m_width = 0;
		public int Width
		{
			get { return m_width; }
		}

		private int m_height = 0;
		public int Height
		{
			get { return m_height; }
		}

		private byte[] m_data = null;
		public byte[] Data
		{
			get { return m_data;}
		}
		
	}
}
