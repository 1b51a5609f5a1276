/*
 * Holds a logging switch, off by default, and a log file path, empty by default.
 */
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App {
	public class DebugLog	{

		public bool	WriteLog = false;
		public string LogFilePath = "";
	}
}
