/*
 * Frames bytes with configurable start and stop bytes. Encode wraps the payload in the outgoing
 * pair, and InterpretMessage returns the bytes seen between an incoming start and stop byte, with
 * both markers removed. The receiving flag and buffer persist across calls, so a frame may span
 * several chunks.
 */
using System.Collections.Generic;
using System;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public class DeviceProtocol_StartStop : DeviceProtocol
    {
        #region StartStop specific

        public byte IncomingStartByte
        {
            get;
            set;
        }

        public byte IncomingStopByte
        {
            get;
            set;
        }

        public byte OutgoingStartByte
        {
            get;
            set;
        }
        public byte OutgoingStopByte
        {
            get;
            set;
        }

        private bool _isReceiving;

        #region Protocol implementation

        protected override bool IsComplete()
        {
            throw new NotImplementedException();
        }

        public override byte[] Encode(byte[] data)
        {
            List<byte> commandData = new List<byte>() { this.OutgoingStartByte };
            commandData.AddRange(data);
            commandData.Add(this.OutgoingStopByte);

            return commandData.ToArray();
        }

        public override List<byte[]> InterpretMessage(byte[] data)
        {
            List<byte[]> commands = new List<byte[]>();
            foreach (byte b in data)
            {
                // A start byte always restarts the frame, discarding anything collected so far.
                if (b == this.IncomingStartByte)
                {
                    this._isReceiving = true;
                    ClearReceiveBuffer();
                }

                if (this.ReceiveBuffer.Count > 0xffff)
                {
                    this._isReceiving = false;
                    ClearReceiveBuffer();
                }

                // Start and stop bytes never end up in a payload, since both are filtered here.
                // Example with 0x02 and 0x03: 02 31 32 03 yields {0x31, 0x32}.
                if (this._isReceiving && b != this.IncomingStartByte && b != this.IncomingStopByte)
                {
                    this.ReceiveBuffer.Add(b);
                }

                // Emitted whether or not a frame is open; a stop byte with no start before it
                // yields an empty array, since the buffer is empty outside a frame.
                if (b == this.IncomingStopByte)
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
