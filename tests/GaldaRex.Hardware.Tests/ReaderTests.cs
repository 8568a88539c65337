using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;
using ReaderType = GaldaRex.Hardware.DeviceFunctions.IdentificationReader.IdentificationReaderTypeEnum;

namespace GaldaRex.Hardware.Tests
{
    public class ReaderTests
    {
        private static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            // Two hex digits per byte once spaces are removed; an odd trailing digit is ignored by
            // the integer division.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] Frame(string hex)
        {
            // Canned device frames use the Login escaping, matching what is sent on the
            // connection.
            return new DeviceProtocol_Login().Encode(Hex(hex));
        }

        private static IdentificationReader Reader(TcpPeer peer, DeviceTypeEnum type, List<IdentificationReader.Identification> reads)
        {
            var reader = Devices.Init<IdentificationReader>(type, PosFunctionEnum.CardReader, peer.ConnectionString);
            // Waits for the connection so the peer's first Send is not made before the library is
            // connected.
            Assert.True(peer.WaitConnected());
            // Reads arrive on another thread, so every access to the list takes this lock.
            reader.IdentificationRead += (r, id) => { lock (reads) reads.Add(id); };
            return reader;
        }

        // the bytes each device sends when a tag is presented, and the number the reader reports
        [Theory]
        [InlineData(DeviceTypeEnum.Elatec_Idecenter, "02 313233343536373839 03", "0000000000075BCD15", ReaderType.MIFARE)]
        [InlineData(DeviceTypeEnum.Glancetron_MagneticIN, "43 31323334353637383930 0D", "1234567890", ReaderType.MagneticCard)]
        [InlineData(DeviceTypeEnum.Metrologic_Scanner, "02 5643 3030303132333435 03", "12345", ReaderType.Barcode)]
        [InlineData(DeviceTypeEnum.Tiris, "01 09 0C 1132547698BADCFE 04", "FEDCBA9876543211", ReaderType.TIRIS)]
        [InlineData(DeviceTypeEnum.Display_Module_Tiris, "02 FF 15 08 1132547698BADCFE 03", "FEDCBA9876543211", ReaderType.TIRIS)]
        [InlineData(DeviceTypeEnum.Display_Module_Mifare, "02 FF 15 07 F6E5D4C3B2A104 03", "04A1B2C3D4E5F6", ReaderType.MIFARE)]
        [InlineData(DeviceTypeEnum.Display_Module_Tiris_3antennas, "02 01 15 08 1132547698BADCFE 03", "FEDCBA9876543211", ReaderType.TIRIS)]
        [InlineData(DeviceTypeEnum.Kyoto_Hybrid_Magnetic, "23 31323334353637383930313233343536 0D", "1234567890123456", ReaderType.MagneticCard)]
        [InlineData(DeviceTypeEnum.Kyoto_Hybrid_Mifare, "23 30303034413142324333443445354636 0D", "0004A1B2C3D4E5F6", ReaderType.MIFARE)]
        public void ReaderReportsTheTagItsDeviceSends(DeviceTypeEnum type, string sent, string number, ReaderType readerType)
        {
            var reads = new List<IdentificationReader.Identification>();
            using (var peer = new TcpPeer())
            {
                Reader(peer, type, reads);
                peer.Send(Hex(sent));
                Assert.True(Wait.Until(() => { lock (reads) return reads.Count > 0; }), "no identification read");
                // For example, Elatec sends ASCII 123456789 and it is reported as hex 75BCD15
                // padded to 18 digits. TIRIS and Display_Module_Mifare tags arrive lowest byte
                // first and are reported reversed, and Metrologic's 00012345 loses its leading
                // zeros.
                Assert.Equal(number, reads[0].Number);
                Assert.Equal(readerType, reads[0].Type);
            }
        }

        // a message shorter than its length byte says is dropped, and the tag read after it in the same read is still reported
        [Theory]
        [InlineData(DeviceTypeEnum.Display_Module_Tiris, "02 FF 15 04 112233 03")]
        [InlineData(DeviceTypeEnum.Display_Module_Tiris_3antennas, "02 01 03")]
        [InlineData(DeviceTypeEnum.Display_Module_Swallow_Tiris, "02 FF 15 04 112233 03")]
        [InlineData(DeviceTypeEnum.Display_Module_Swallow_Tiris, "02 01 15 04 112233 03")]
        [InlineData(DeviceTypeEnum.Display_Module_Swallow_Tiris, "02 01 18 01 03")]
        public void AShortMessageIsDroppedAndTheNextTagRead(DeviceTypeEnum type, string shortMessage)
        {
            var reads = new List<IdentificationReader.Identification>();
            using (var peer = new TcpPeer())
            {
                Reader(peer, type, reads);
                // The full tag follows the short message in the same send. Its second byte is 01
                // for the three-antenna module and FF for the others.
                peer.Send(Hex(shortMessage + (type == DeviceTypeEnum.Display_Module_Tiris_3antennas ? "02 01" : "02 FF") + " 15 04 11223344 03"));
                Assert.True(Wait.Until(() => { lock (reads) return reads.Count > 0; }), "the tag after the short message was lost");
                // 11223344 sent lowest byte first is reported as 44332211.
                Assert.Equal("44332211", reads[0].Number);
            }
        }

        [Fact]
        public void SwallowTirisTakesTheCardThroughBothLids()
        {
            const string tag = "1132547698BADCFE";
            using (var peer = new TcpPeer())
            {
                // lid status: 01 18 <top> <bottom>, 1 = closed, 3 = opened; set lid: 01 16 <bottom?> <open?>
                peer.Answer(Frame("01 17"), Frame("01 18 01 01"));
                // Each lid command is answered with a status that shows its effect, so the swallow
                // can move on to the next step.
                peer.Answer(Frame("01 16 00 01"), Frame("01 18 03 01"));
                peer.Answer(Frame("01 16 00 00"), Frame("01 18 01 01"));
                peer.Answer(Frame("01 16 01 01"), Frame("01 18 01 03"));
                peer.Answer(Frame("01 16 01 00"), Frame("01 18 01 01"));
                // The tag answered here is the one later found in LastReadOnBottomReader,
                // byte-reversed.
                peer.Answer(Frame("01 14"), Frame("01 15 08 " + tag));
                var reader = Devices.Init<IdentificationReader>(DeviceTypeEnum.Display_Module_Swallow_Tiris, PosFunctionEnum.CardReader, peer.ConnectionString);
                // the module's init (FF 11 32) has arrived, so the lid commands are not sent while the connection is being announced
                Assert.True(peer.WaitReceived(Frame("FF 11 32"), Wait.ReInit));
                var statuses = new List<IdentificationReader.IdentificationReaderStatus>();
                // Subscribed after init, so only the swallow's statuses are collected.
                reader.StatusChanged += r => { lock (statuses) statuses.Add(r.Status); };

                reader.Swallow();
                // back to idle: the top reader is polled again
                Assert.True(peer.WaitReceived(Frame("FF 14")), "swallow did not finish");
                lock (statuses) Assert.Contains(IdentificationReader.IdentificationReaderStatus.SwallowOk, statuses);
                Assert.Equal("FEDCBA9876543211", ((IdentificationReader_DisplayModuleSwallow)reader).LastReadOnBottomReader.Number);

                // top lid opened then closed, then the bottom lid opened then closed
                var received = peer.Received;
                // IndexOf finds the first occurrence. Every command must be present, and their
                // first positions must rise in this order.
                var order = new[] { "01 16 00 01", "01 16 00 00", "01 16 01 01", "01 16 01 00" }
                    .Select(c => TcpPeer.IndexOf(received, Frame(c), 0)).ToArray();
                Assert.DoesNotContain(-1, order);
                // Sorting leaves the array unchanged only if the positions already rise.
                Assert.Equal(order.OrderBy(i => i), order);
            }
        }

        [Fact]
        public void SwallowTirisRecoversFromAnObstructedLidWhileStillReadingTags()
        {
            var reads = new List<IdentificationReader.Identification>();
            using (var peer = new TcpPeer())
            {
                peer.Answer(Frame("01 17"), Frame("01 18 01 01"));
                Reader(peer, DeviceTypeEnum.Display_Module_Swallow_Tiris, reads);
                Assert.True(peer.WaitReceived(Frame("FF 11 32"), Wait.ReInit));

                // the top lid reports an obstruction; a tag presented meanwhile is reported at once
                int obstructed = peer.Received.Length;
                peer.Send(Frame("01 18 04 01"));
                peer.Send(Hex("02 FF 15 04 11223344 03"));
                Assert.True(Wait.Until(() => { lock (reads) return reads.Count > 0; }), "messages stalled during the reset");
                // the lid status asked for after the obstruction shows both lids closed: back to idle, the top reader is polled
                Assert.True(Wait.Until(() => TcpPeer.IndexOf(peer.Received, Frame("FF 14"), obstructed) >= 0, 10000), "the reader did not recover");
            }
        }

        [Fact]
        public void RepeatedReadsAreSuppressedAndMifareTirisNumbersPadded()
        {
            var reads = new List<IdentificationReader.Identification>();
            // Copies under the lock, so each assertion sees a fixed array.
            Func<string[]> numbers = () => { lock (reads) return reads.Select(r => r.Number).ToArray(); };
            const string a = "02 FF 15 04 44332211 03", b = "02 FF 15 04 88776655 03", c = "02 FF 15 04 CCBBAA99 03";
            using (var peer = new TcpPeer())
            {
                var reader = Reader(peer, DeviceTypeEnum.Display_Module_Mifare, reads);
                // the module's init has arrived: the library has announced the connection and does not drop the poll below
                Assert.True(peer.WaitReceived(Frame("FF 11 32"), Wait.ReInit));

                // the same tag again within 500 ms is a repeat; another tag is not
                peer.Send(Hex(a + a + b));
                Assert.True(Wait.Until(() => numbers().Length >= 2));
                // The second a is dropped as a repeat; a and b give 11223344 and 55667788.
                Assert.Equal(new[] { "11223344", "55667788" }, numbers());

                // once the host has processed a tag and polls, a re-read of that tag within 500 ms is dropped too
                peer.Answer(Hex("02 FF 14 03"), Hex(a + c));
                reader.Device.PollTopTransponder(reads[0]);
                Assert.True(Wait.Until(() => numbers().Length >= 3));
                // a is dropped again and only c comes through as the third read.
                Assert.Equal("99AABBCC", numbers()[2]);

                // after 500 ms the same tag counts as a new read
                Thread.Sleep(600);
                peer.Send(Hex(c));
                Assert.True(Wait.Until(() => numbers().Length >= 4));
                Assert.Equal("99AABBCC", numbers()[3]);

                // a number given with its type is cut or padded to 14 digits for MIFARE, 16 for TIRIS
                var notify = typeof(IdentificationReader).GetMethod("NotifyIdentificationRead", BindingFlags.NonPublic | BindingFlags.Instance);
                notify.Invoke(reader, new object[] { reader, "1A2B", ReaderType.MIFARE });
                notify.Invoke(reader, new object[] { reader, "00112233445566778899", ReaderType.TIRIS });
                // 1A2B is padded with ten zeros to 14 digits; the 20-digit TIRIS number keeps its
                // last 16.
                Assert.Equal(new[] { "00000000001A2B", "2233445566778899" }, numbers().Skip(4));
            }
        }
    }
}
