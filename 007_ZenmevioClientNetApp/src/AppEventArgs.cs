/*
 * Packages a network event for its handlers: a NetStatus with either a text value or a byte buffer
 * plus a received-byte count. Only the constructors set the fields, the properties only read them,
 * and unused fields keep null or zero.
 */
using System;

namespace Zenmevio.Client.Net.App
{
    public class AppEventArgs:System.EventArgs
    {
        private NetStatus _status;
        private byte[] _buffer;
        private string _value;
        private int _receivedLength;
        
        public AppEventArgs(NetStatus status,string value)
        {
            _value = value;
            _status = status;
        }

        public AppEventArgs(NetStatus pStatus, byte[] pBuffer, int pReceivedLength)
        {
            // The buffer is stored by reference, not copied.
            this._buffer = pBuffer;
            this._status = pStatus;
            this._receivedLength = pReceivedLength;
        }

        public AppEventArgs()
        {

        }        

        public int ReceivedLength
        {
            get { return _receivedLength; }
        }

        public byte[] Buffer
        {
            get { return _buffer; }
        }

        public string Value
        {
            get { return _value; }
        }

        public NetStatus Status
        {
            get { return _status; }
        }



       
    }
}
