// Stand-in for the Windows Mobile Connection Manager wrapper (device wrapper compiled into 006
// Utility). This host's network is always there: the status starts Connected, Connect makes it
// Connected again and Disconnect makes it Disconnected until the next Connect.
using System;

namespace Zenmevio.Client.Mobile.Utility
{
    public class ConnectionManager
    {
        private static int _lastHandle;
        private readonly object _sync = new object();
        private readonly IntPtr _handle;
        private ConnectionStatus _status = ConnectionStatus.Connected;

        public ConnectionManager()
        {
            _handle = new IntPtr(System.Threading.Interlocked.Increment(ref _lastHandle));
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }

        public ConnectionStatus Status
        {
            get
            {
                lock (_sync)
                {
                    return _status;
                }
            }
        }

        public void Connect(Guid destination, bool exclusive, ConnectionMode mode)
        {
            lock (_sync)
            {
                _status = ConnectionStatus.Connected;
            }
        }

        public void Disconnect(IntPtr handle)
        {
            if (handle != _handle)
            {
                return;
            }
            lock (_sync)
            {
                _status = ConnectionStatus.Disconnected;
            }
        }
    }
}
