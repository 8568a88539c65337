/*
 * Frames traffic with start and stop bytes followed by an XOR check byte, and handles the
 * single-byte ACK, NAK, ENQ and EOT signals configured through its properties. Encode builds a
 * frame and appends the check byte. InterpretMessage walks a state machine from Idle through
 * Receiving to CalculatingLrc, returns checked payloads and single control bytes, and raises
 * SendSignal so a subscriber can answer with ACK or NAK. State and the receive buffer persist
 * across calls, and IsComplete reports whether the last started frame has reached its check byte.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.Devices.DeviceProtocols
{
    public class DeviceProtocol_Midaria : DeviceProtocol
    {
        #region MIDARIA specific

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

        public byte EndOfTransmission
        {
            get;
            set;
        }

        public byte Enquiry
        {
            get;
            set;
        }

        public byte Acknowledge
        {
            get;
            set;
        }

        public byte NegativeAcknowledge
        {
            get;
            set;
        }

        #endregion

        #region Protocol implementation

        private enum ReceivingStateEnum
        {
            Idle = 0,
            Receiving = 1,
            CalculatingLrc = 2
        }

        private ReceivingStateEnum _isReceivingState;
        private bool _isComplete;

        /// <summary>
        /// Raised with the byte the protocol wants sent back to the peer; it is raised only when a
        /// handler is attached, otherwise the reply is skipped.
        /// </summary>
        public delegate void SendSignalDelegate(byte Signal);
        public event SendSignalDelegate SendSignal;

        public override byte[] Encode(byte[] data)
        {
            // A lone ACK or NAK is sent raw, without frame or check byte; any other payload,
            // including other single bytes, is framed.
            if (data.Length == 1)
            {
                if (data[0] == this.Acknowledge || data[0] == this.NegativeAcknowledge)
                {
                    return data;
                }
            }
            List<byte> encodedData = new List<byte>();
            encodedData.Add(this.OutgoingStartByte);
            encodedData.AddRange(data);
            encodedData.Add(this.OutgoingStopByte);
            // The check byte covers everything after the start byte, i.e. payload plus stop byte.
            // Example with start 0x02 and stop 0x03: payload {0x31} gives 0x31 ^ 0x03 = 0x32 and
            // the frame {0x02, 0x31, 0x03, 0x32}.
            encodedData.Add(this.CalculateLrc(encodedData));
            return encodedData.ToArray();
        }

        public override List<byte[]> InterpretMessage(byte[] data)
        {
            // Logs each chunk and the buffered partial frame as ASCII text on every call.
            DebugLog.LogDebug(string.Format("Incoming data: {0}, _isReceivingState: {1}, ReceiveBuffer: {2}",
                System.Text.Encoding.ASCII.GetString(data), this._isReceivingState, System.Text.Encoding.ASCII.GetString(this.ReceiveBuffer.ToArray())));
            List<byte[]> commands = new List<byte[]>();
            foreach (byte b in data)
            {
                // handle incoming data based on state of the protocol

                if (this._isReceivingState == ReceivingStateEnum.Idle)
                {
                    if (b == this.IncomingStartByte)
                    {
                        this._isComplete = false;
                        this._isReceivingState = ReceivingStateEnum.Receiving;
                        this.ClearReceiveBuffer();
                        this.ReceiveBuffer.Add(b);
                    }
                    else
                    {
                        // EOT only empties any stale buffer content; like ENQ and any other stray
                        // byte, it is then returned as a one-byte command. ACK and NAK are left to
                        // the checks below so they are returned only once.
                        if (b == this.EndOfTransmission)
                        {
                            _isReceivingState = ReceivingStateEnum.Idle;
                            this.ClearReceiveBuffer();
                        }
                        if (b != this.Acknowledge && b != this.NegativeAcknowledge) // added once below
                        {
                            commands.Add(new byte[] { b });
                        }
                    }
                }
                else if (this._isReceivingState == ReceivingStateEnum.CalculatingLrc)
                {
                    // The byte after the stop byte is always taken as the check byte. On a match
                    // the returned payload is the buffer without its start and stop bytes; e.g.
                    // buffer {0x02, 0x31, 0x03} with check byte 0x32 yields {0x31} and an ACK
                    // signal.
                    this._isComplete = true;
                    if (CheckLrc(this.ReceiveBuffer, b))
                    {
                        commands.Add(this.ReceiveBuffer.ToArray().Take(this.ReceiveBuffer.Count() - 1).Skip(1).ToArray());
                        this.ClearReceiveBuffer();
                        if (this.SendSignal != null)
                        {
                            this.SendSignal(this.Acknowledge);
                        }
                    }
                    else
                    {
                        // On a mismatch nothing is returned and the buffer is kept until the next
                        // start byte clears it; the peer gets a NAK.
                        if (this.SendSignal != null)
                        {
                            this.SendSignal(this.NegativeAcknowledge);
                        }
                    }
                    this._isReceivingState = ReceivingStateEnum.Idle;
                    continue; // the checksum byte is no signal, whatever its value
                }
                else
                {
                    // check if message is to be cut off
                    if (this.ReceiveBuffer.Count > 65535)
                    {
                        this._isReceivingState = ReceivingStateEnum.Idle;
                        this.ClearReceiveBuffer();
                    }

                    if (this._isReceivingState == ReceivingStateEnum.Receiving)
                    {
                        this.ReceiveBuffer.Add(b);
                    }

                    // The stop byte is stored too, so the check computation includes it; the next
                    // byte will be handled as the check byte.
                    if (b == this.IncomingStopByte && this._isReceivingState == ReceivingStateEnum.Receiving)
                    {
                        this._isReceivingState = ReceivingStateEnum.CalculatingLrc;
                    }
                }
                // Reached in Idle and Receiving states: an ACK or NAK byte, even inside a frame,
                // drops any partial frame and is returned as a one-byte command.
                if (b == this.Acknowledge)
                {
                    this._isReceivingState = ReceivingStateEnum.Idle;
                    this.ClearReceiveBuffer();
                    commands.Add(new byte[] { b });
                }
                if (b == this.NegativeAcknowledge)
                {
                    this._isReceivingState = ReceivingStateEnum.Idle;
                    this.ClearReceiveBuffer();
                    commands.Add(new byte[] { b });
                }
                // An ENQ is answered with ACK whenever a handler is attached, in Idle or inside a
                // frame; inside a frame the ENQ byte is also stored as data.
                if (b == this.Enquiry && this.SendSignal != null)
                {
                    this.SendSignal(this.Acknowledge);
                }
            }
            return commands;
        }

        /// <summary>
        /// True from the moment a check byte is received until the next start byte, whether or not
        /// the check matched.
        /// </summary>
        protected override bool IsComplete()
        {
            return this._isComplete;
        }
        #endregion

        /// <summary>
        /// Longitudinal redundancy detection
        /// </summary>
        private bool CheckLrc(List<byte> receiveBuffer, byte expected)
        {
            return this.CalculateLrc(receiveBuffer).Equals(expected);
        }

        /// <summary>
        /// Longitudinal redundancy detection
        /// </summary>
        private byte CalculateLrc(IEnumerable<byte> buffer)
        {
            byte lrc = 0;
            foreach (byte _b in buffer.Skip(1))
            {
                lrc ^= _b;
            }
            return lrc;
        }
    }
}
