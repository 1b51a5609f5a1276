/*
 * Holds a local and a remote IP endpoint and a protocol type, which defaults to ProtocolType.IP.
 */
using System.Net;
using System.Net.Sockets;

using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.App.Config
{
	public class ServerInfo {
		public IPEndPoint LocalIPEndPoint;
		public IPEndPoint RemoteIPEndPoint;
		public ProtocolType Protocol = ProtocolType.IP;
	}
}
