/*
 * Feeds known byte streams to the device protocols' Encode and InterpretMessage, and checks the
 * frames they build and the messages they extract. A protocol keeps unfinished input between
 * InterpretMessage calls, so a frame split over two reads comes back whole on the second read.
 * DeviceProtocol_Midaria also reports, through SendSignal, the handshake byte to send back for
 * each frame it reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using Xunit;

namespace GaldaRex.Hardware.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void LoginEscapesControlBytesBothWays()
        {
            var protocol = new DeviceProtocol_Login();
            var payload = new byte[] { 0x41, 0x02, 0x03, 0x10, 0x42 };

            var frame = protocol.Encode(payload);
            // Each 02, 03 and 10 in the payload becomes 10 followed by that byte plus 0x40: 02
            // becomes 10 42, 03 becomes 10 43, and 10 becomes 10 50. The result is then framed by
            // 02 and 03.
            Assert.Equal(new byte[] { 0x02, 0x41, 0x10, 0x42, 0x10, 0x43, 0x10, 0x50, 0x42, 0x03 }, frame);

            // noise before the frame is dropped, a frame split over two reads is joined, two frames in one read are two messages
            Assert.Empty(protocol.InterpretMessage(new byte[] { 0x55 }.Concat(frame.Take(4)).ToArray()));
            // The first read held 02 41 10 42. The rest of that frame and a whole second frame
            // arrive together, and the escapes are undone in the returned payloads.
            var messages = protocol.InterpretMessage(frame.Skip(4).Concat(protocol.Encode(new byte[] { 0x07 })).ToArray());
            Assert.Equal(2, messages.Count);
            Assert.Equal(payload, messages[0]);
            Assert.Equal(new byte[] { 0x07 }, messages[1]);
        }

        [Fact]
        public void MidariaFramesWithLrcAndSignals()
        {
            var signals = new List<byte>();
            var protocol = new DeviceProtocol_Midaria
            {
                OutgoingStartByte = 0x02, OutgoingStopByte = 0x03, IncomingStartByte = 0x02, IncomingStopByte = 0x03,
                EndOfTransmission = 0x04, Enquiry = 0x05, Acknowledge = 0x06, NegativeAcknowledge = 0x15
            };
            protocol.SendSignal += signals.Add;

            var frame = protocol.Encode(Encoding.ASCII.GetBytes("AB"));
            // The checksum XORs the data and ETX, so 0x41 ^ 0x42 ^ 0x03 gives 0x00. A lone
            // handshake byte is encoded as it is, without framing.
            Assert.Equal(new byte[] { 0x02, 0x41, 0x42, 0x03, 0x41 ^ 0x42 ^ 0x03 }, frame);
            Assert.Equal(new byte[] { 0x06 }, protocol.Encode(new byte[] { 0x06 }));

            var messages = protocol.InterpretMessage(frame);
            Assert.Equal(Encoding.ASCII.GetBytes("AB"), Assert.Single(messages));
            // A good frame makes the protocol signal ACK.
            Assert.Equal(new byte[] { 0x06 }, signals);

            // Flipping every checksum bit spoils the frame: no message comes back, and a NAK is
            // signaled.
            frame[frame.Length - 1] ^= 0xFF;
            Assert.Empty(protocol.InterpretMessage(frame));
            Assert.Equal(new byte[] { 0x06, 0x15 }, signals);

            // a checksum byte equal to ACK (41 ^ 44 ^ 03) or ENQ (41 ^ 47 ^ 03) is no signal of its own
            Assert.Equal(Encoding.ASCII.GetBytes("AD"), Assert.Single(protocol.InterpretMessage(protocol.Encode(Encoding.ASCII.GetBytes("AD")))));
            Assert.Equal(Encoding.ASCII.GetBytes("AG"), Assert.Single(protocol.InterpretMessage(protocol.Encode(Encoding.ASCII.GetBytes("AG")))));
            // Both good frames signal ACK, adding two 0x06 entries.
            Assert.Equal(new byte[] { 0x06, 0x15, 0x06, 0x06 }, signals);

            // Lone EOT, ACK and NAK bytes come back as one-byte messages.
            Assert.Equal(new byte[] { 0x04 }, Assert.Single(protocol.InterpretMessage(new byte[] { 0x04 })));
            Assert.Equal(new byte[] { 0x06 }, Assert.Single(protocol.InterpretMessage(new byte[] { 0x06 })));
            Assert.Equal(new byte[] { 0x15 }, Assert.Single(protocol.InterpretMessage(new byte[] { 0x15 })));
        }

        [Fact]
        public void StartStopStartLengthAndKyotoCutMessages()
        {
            var startStop = new DeviceProtocol_StartStop { IncomingStartByte = 0x02, IncomingStopByte = 0x03, OutgoingStartByte = 0x0A, OutgoingStopByte = 0x0D };
            // Outgoing frames use the outgoing pair 0A and 0D, and incoming frames 02 and 03;
            // messages are returned without them.
            Assert.Equal(new byte[] { 0x0A, 0x31, 0x0D }, startStop.Encode(new byte[] { 0x31 }));
            // The 0x99 before the start byte is dropped, and 02 31 waits for its stop byte.
            Assert.Empty(startStop.InterpretMessage(new byte[] { 0x99, 0x02, 0x31 }));
            Assert.Equal(new byte[] { 0x31, 0x32 }, Assert.Single(startStop.InterpretMessage(new byte[] { 0x32, 0x03 })));

            // start byte, length at index 1, then that many bytes and a checksum
            var startLength = new DeviceProtocol_StartLength { StartByte = 0xAA, LengthIndex = 1 };
            Assert.Empty(startLength.InterpretMessage(new byte[] { 0xAA, 0x02, 0x10 }));
            // The whole frame is returned, start byte, length and checksum included. The start and
            // length bytes, two data bytes and a checksum give five bytes.
            Assert.Equal(new byte[] { 0xAA, 0x02, 0x10, 0x11, 0x5F }, Assert.Single(startLength.InterpretMessage(new byte[] { 0x11, 0x5F })));
            // bytes before a frame are dropped, a start byte within one is data
            Assert.Equal(new byte[] { 0xAA, 0x02, 0xAA, 0xAA, 0x5F }, Assert.Single(startLength.InterpretMessage(new byte[] { 0x55, 0xAA, 0x02, 0xAA, 0xAA, 0x5F })));

            var kyoto = new DeviceProtocol_Kyoto();
            // Kyoto ends each outgoing message with a carriage return.
            Assert.Equal(new byte[] { 0x41, 0x0D }, kyoto.Encode(new byte[] { 0x41 }));
            var message = Assert.Single(kyoto.InterpretMessage(Encoding.ASCII.GetBytes("#1234\r")));
            // Only the end of the message is checked, so the test passes whatever the protocol
            // keeps before "#1234".
            Assert.EndsWith("#1234", Encoding.ASCII.GetString(message));
        }
    }
}
