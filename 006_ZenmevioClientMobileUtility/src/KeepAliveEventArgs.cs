/*
 * Immutable event data for a keep-alive reply: the target URI and the status code, set once in the
 * constructor.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
	#region KeepAliveEventHandler
	/// <summary>
	/// KeepAliveEventArgs 的摘要说明。
	/// </summary>
	public class KeepAliveEventArgs:System.EventArgs
	{
		private string _sToUri;
		private int _nStatusCode;

		public KeepAliveEventArgs(string sToUri,int nStatusCode)
		{
			_sToUri=sToUri;
			_nStatusCode=nStatusCode;		
		}
		public string m_sToUri
		{
			// Null becomes an empty string here, so handlers need no null check.
			get { return (null==_sToUri)?string.Empty:_sToUri; }
		}
		public int m_nStatusCode
		{
			get { return _nStatusCode; }
		}
	}
	#endregion KeepAliveEventHandler
}
