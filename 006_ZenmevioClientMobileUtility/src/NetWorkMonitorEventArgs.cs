/*
 * Event data carrying a connection status. The field defaults to Disconnected, but the only
 * constructor always replaces it, and handlers can change it through the setter.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
	#region NetworkMonitorEventHandler
	/// <summary>
	/// NetworkMonitorEventArgs 的摘要说明。
	/// </summary>
	public class NetworkMonitorEventArgs : System.EventArgs
	{
		private ConnStatus _enmStatus=ConnStatus.Disconnected;

		public NetworkMonitorEventArgs(ConnStatus p_enmStatus)
		{
			_enmStatus = p_enmStatus;
		}
		public ConnStatus ConnectionStatus
		{
			get
			{
				return _enmStatus;
			}
			set
			{
				_enmStatus = value;
			}
		}
	}
	#endregion NetworkMonitorEventHandler
}
