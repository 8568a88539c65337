/*
 * Frames traffic that Encode ends with a carriage-return stop byte and that InterpretMessage
 * collects from a '#' delimiter up to that stop byte. The receiving flag and the receive buffer
 * persist between calls, so a frame split across reads is joined.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public class DeviceProtocol_Kyoto : DeviceProtocol
    {
        #region Protocol specific

        private byte _stopByte = 0x0D; //13
        private byte _statusDelimiter = 0x23; //35

        private bool _isReceiving;

        #region Protocol implementation
        protected override bool IsComplete()
        {
            throw new NotImplementedException();
        }

        public override byte[] Encode(byte[] data)
        {
            List<byte> commandData = new List<byte>();
            commandData.AddRange(data);
            commandData.Add(this._stopByte);
            return commandData.ToArray();
        }

        public override List<byte[]> InterpretMessage(byte[] data)
        {
            List<byte[]> commands = new List<byte[]>();

            foreach (byte b in data)
            {
                // A delimiter only opens a frame when none is open; inside a frame it falls
                // through and is stored as data. The delimiter itself stays as the first byte of
                // the frame, e.g. 0x23 0x41 0x0D yields {0x23, 0x41}.
                if (b == this._statusDelimiter && !this._isReceiving)
                {
                    this._isReceiving = true;
                    ClearReceiveBuffer();
                }

                // Checked before the current byte is stored, so a frame may hold at most 100 bytes
                // when its stop byte arrives; at 101 the stop byte finds the frame already dropped
                // and nothing is returned.
                if (this.ReceiveBuffer.Count > 0x64)
                {
                    this._isReceiving = false;
                    ClearReceiveBuffer();
                }

                if (this._isReceiving && b != this._stopByte)
                {
                    this.ReceiveBuffer.Add(b);
                }

                // A stop byte outside a frame is ignored.
                if (b == this._stopByte && this._isReceiving)
                {
                    commands.Add(this.ReceiveBuffer.ToArray());
                    ClearReceiveBuffer();
                    this._isReceiving = false;
                }
            }
            return commands;

        }
        #endregion
        #endregion
    }
}
