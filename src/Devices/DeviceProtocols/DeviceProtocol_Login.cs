/*
 * Implements STX/ETX framing with DLE byte stuffing. Encode wraps the payload in STX and ETX and
 * replaces each control byte with DLE plus that byte with bit 6 set. InterpretMessage runs a
 * three-state machine (Idle, Normal, Escaped) that undoes this and returns each payload without
 * its frame bytes. The state and the receive buffer persist between calls, so frames may arrive in
 * pieces.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public class DeviceProtocol_Login : DeviceProtocol
    {
        #region Login specific

        private enum ReceptionState { Idle = 1, Normal = 2, Escaped = 3 }
        private ReceptionState _state = ReceptionState.Idle;

        const byte STX = 0x02;
        const byte ETX = 0x03;
        const byte DLE = 0x10;
        const byte OFFSET = 0x40;

        #region Protocol implementation

        protected override bool IsComplete()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Example: payload {0x01, 0x02, 0x10} encodes to {0x02, 0x01, 0x10, 0x42, 0x10, 0x50,
        /// 0x03}; every other byte is copied unchanged.
        /// </summary>
        public override byte[] Encode(byte[] b)
        {
            List<byte> data = new List<byte>();
            List<byte> commandData = new List<byte>();
            data.AddRange(b);

            commandData.Add(STX);

            for (int i = 0; i < data.Count; i++)
            {
                // escaping: 
                // 0x02 (STX) -> 0x10, 0x42
                // 0x03 (ETX) -> 0x10, 0x43
                // 0x10 (DLE) -> 0x10, 0x50

                switch (data[i])
                {
                    case STX :
                        commandData.Add(DLE);
                        commandData.Add((byte)(STX | OFFSET));
                        break;
                    case ETX :
                        commandData.Add(DLE);
                        commandData.Add((byte)(ETX | OFFSET));
                        break;
                    case DLE:
                        commandData.Add(DLE);
                        commandData.Add((byte)(DLE | OFFSET));
                        break;
                    default:
                        commandData.Add(data[i]);
                        break;
                }
            }

            commandData.Add(ETX);

            return commandData.ToArray();
        }

        public override List<byte[]> InterpretMessage(byte[] bytes)
        {
            List<byte[]> commands = new List<byte[]>();

            byte[] tElem = null;

            try
            {
                foreach (byte b in bytes)
                {
                    // When the buffer passes 65535 bytes the partial frame is logged and dropped,
                    // and the current byte is then handled as usual from Idle.
                    if (ReceiveBuffer.Count > 65535)
                    {
                        Gpl.Logging.DebugLog.LogDebug(string.Format("DeviceProtocol_Login.InterpretMessage - buffer overflow [{0}]",
                            Gpl.StringHelper.GetHexStringFromBytes(ReceiveBuffer.ToArray(), " ", "")));
                        this.ClearReceiveBuffer();
                        _state = ReceptionState.Idle;
                    }

                    switch (b)
                    {
                        // An STX always starts a fresh frame, even in the middle of one, so a
                        // frame cut short by a new STX is discarded. The STX is stored so the ETX
                        // branch can strip it by position.
                        case STX:
                            ClearReceiveBuffer();
                            ReceiveBuffer.Add(b);
                            _state = ReceptionState.Normal;
                            break;

                        case ETX:
                            // continue moves on to the next input byte, so an ETX in Idle or
                            // Escaped state is dropped and the state is left unchanged.
                            if (_state != ReceptionState.Normal) continue;

                            ReceiveBuffer.Add(b);

                            // Example: buffer {0x02, 0x41, 0x42, 0x03} gives len 2 and payload
                            // {0x41, 0x42}; an empty frame STX ETX gives an empty array.
                            int len = ReceiveBuffer.Count() - 2; // datalength is length of the telegram minus STX and ETX chars
                            tElem = new byte[len];
                            ReceiveBuffer.Skip(1).Take(len).ToList().CopyTo(tElem);

                            this.ClearReceiveBuffer();
                            commands.Add(tElem);   // we have a valid telegram! Add it to the collection

                            _state = ReceptionState.Idle;
                            break;

                        case DLE:       // Escape char
                            // Outside a frame a DLE is dropped; inside one it only switches the
                            // state and is not stored.
                            if (_state != ReceptionState.Normal) continue;
                            _state = ReceptionState.Escaped;
                            break;

                        // In Idle any byte other than STX is dropped.
                        default:            // not an control character -> just add it to the buffer
                            // In Normal the byte is stored as is. In Escaped, masking with 0xBF
                            // clears bit 6, so 0x42, 0x43 and 0x50 become STX, ETX and DLE again,
                            // and reception then returns to Normal.
                            if (_state == ReceptionState.Normal)
                            {
                                ReceiveBuffer.Add(b);
                            }
                            else if (_state == ReceptionState.Escaped)
                            {
                                // 0x02 (STX) -> 0x10, 0x42
                                // 0x03 (ETX) -> 0x10, 0x43
                                // 0x10 (DLE) -> 0x10, 0x50
                                ReceiveBuffer.Add((byte)(b & 0xbF));
                                _state = ReceptionState.Normal;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends processing of this chunk. It is logged, and the telegrams
                // completed before it are still returned, while the state and buffer keep whatever
                // they held.
                Gpl.Logging.DebugLog.LogError(" - exception occurred: " + ex.ToString());
            }
            return commands;
        }
        #endregion

        #endregion
    }
}
