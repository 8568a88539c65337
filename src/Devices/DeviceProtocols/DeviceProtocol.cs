/*
 * Base for byte-stream framers: subclasses wrap outgoing payloads with Encode and split incoming
 * bytes into messages with InterpretMessage. Partial frames stay in the shared receive buffer
 * between calls, so one frame may span several reads.
 */
using System.Collections.Generic;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public abstract class DeviceProtocol
    {
        #region Public members

        protected List<byte> ReceiveBuffer
        {
            get;
            private set;
        }

        protected DeviceProtocol()
        {
            this.ReceiveBuffer = new List<byte>();
        }

        #endregion

        #region Public interface

        protected abstract bool IsComplete();
        public abstract byte[] Encode(byte[] data);
        public abstract List<byte[]> InterpretMessage(byte[] data);
        #endregion

        protected void ClearReceiveBuffer()
        {
            this.ReceiveBuffer.Clear();
        }
    }
}
