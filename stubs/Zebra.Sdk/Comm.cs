// Replacement for Zebra's SDK (Zebra.Sdk.Comm): a USB connection is the printer's device path, opened for writing. Not Zebra's code.
using System;
using System.IO;

namespace Zebra.Sdk.Comm
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public abstract class Connection
    {
        public abstract bool Connected { get; }

        public abstract void Open();

        public abstract void Close();

        public abstract void Write(byte[] data);
    }

    public class UsbConnection : Connection
    {
        private readonly string _address;
        private FileStream _stream;

        public UsbConnection(string address)
        {
            _address = address;
        }

        public override bool Connected => _stream != null;

        public override void Open()
        {
            try
            {
                _stream = new FileStream(_address, FileMode.Create, FileAccess.Write);
            }
            catch (Exception ex)
            {
                throw new ConnectionException($"Cannot open {_address}", ex);
            }
        }

        public override void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public override void Write(byte[] data)
        {
            try
            {
                _stream.Write(data, 0, data.Length);
                _stream.Flush();
            }
            catch (Exception ex)
            {
                throw new ConnectionException($"Cannot write to {_address}", ex);
            }
        }
    }
}
