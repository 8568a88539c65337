/*
 * Cuts incoming bytes into frames that begin with StartByte and carry a length byte at position
 * LengthIndex, followed by that many bytes and one check byte. Bytes before a start byte are
 * skipped, and the partial frame persists between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public class DeviceProtocol_StartLength : DeviceProtocol
    {
        public byte StartByte
        {
            get;
            set;
        }
        public byte LengthIndex
        {
            get;
            set;
        }

        #region Protocol implementation

        protected override bool IsComplete()
        {
            throw new NotImplementedException();
        }

        public override byte[] Encode(byte[] data)
        {
            throw new NotImplementedException();
        }

        public override List<byte[]> InterpretMessage(byte[] data)
        {
            List<byte[]> commands = new List<byte[]>();
            foreach (byte b in data)
            {
                // A start byte is only looked for while no frame is open; inside a frame it is
                // ordinary data.
                if (b != this.StartByte && this.ReceiveBuffer.Count == 0)
                {
                    continue;
                }
                this.ReceiveBuffer.Add(b);
                if (this.ReceiveBuffer.Count() > 65535)
                {
                    this.ClearReceiveBuffer();
                }
                if (this.ReceiveBuffer.Count > this.LengthIndex)
                {
                    // Example: StartByte 0x02, LengthIndex 1 and input 02 03 41 42 43 5A give
                    // length 3, so the frame is complete at 3 + 1 + 1 + 1 = 6 bytes, and the whole
                    // frame, start byte through check byte, is returned as received.
                    int length = this.ReceiveBuffer[this.LengthIndex];
                    int checkSumLength = 1;
                    if (this.ReceiveBuffer.Count() >= length + this.LengthIndex + 1 + checkSumLength)
                    {
                        commands.Add(this.ReceiveBuffer.ToArray());
                        this.ClearReceiveBuffer();
                    }
                }
            }
            return commands;
        }
        #endregion
    }
}
