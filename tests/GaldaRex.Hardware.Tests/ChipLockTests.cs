/*
 * Exercises the chip-lock bus code, and the device functions built on it, against a TcpPeer that
 * stands in for the bus. Frame and Message build bytes the way a module would send them. Bus sets
 * up a peer whose modules answer the discovery broadcast and every message addressed to them. The
 * tests either wait for exact bytes the code writes (WaitReceived, Count) or send bytes and wait
 * for the events and state they cause. Functions come from Devices.Init or Devices.Extension given
 * the peer's connection string, while two tests drive VC_ChipLock_Bus directly, and several tests
 * wait for Poll first because polling starts only after discovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Tests
{
    public class ChipLockTests
    {
        // a frame as a module sends it: STX, address, (length, command, data)..., xor checksum, ETX; STX, ETX and DLE escaped
        private static byte[] Frame(params byte[] content)
        {
            // Worked example with content 10 03 38 02 39: the xor is 10, so the frame is 02 10 50
            // 10 43 38 10 42 39 10 50 03, with the checksum escaped like the content.
            var frame = new List<byte> { 0x02 };
            // The checksum is appended before escaping, and each 02, 03 or 10 becomes 10 followed
            // by the byte plus 0x40. Aggregate needs at least one content byte, which Message
            // always supplies.
            foreach (var b in content.Concat(new[] { content.Aggregate((x, y) => (byte)(x ^ y)) }))
                frame.AddRange(b == 0x02 || b == 0x03 || b == 0x10 ? new[] { (byte)0x10, (byte)(b + 0x40) } : new[] { b });
            frame.Add(0x03);
            return frame.ToArray();
        }

        private static byte[] Message(byte busId, BusCommand command, params byte[] data)
        {
            // The length byte counts the command and its data, so Message(0, SetLed, 0, 1) has the
            // content 00 03, then the SetLed byte, then 00 01.
            return Frame(new[] { busId, (byte)(data.Length + 1), (byte)command }.Concat(data).ToArray());
        }

        // the bus polls once its modules are found
        private static readonly byte[] Poll = { 0x02, 0xFF, 0x01, (byte)BusCommand.PollEvents };

        /// <summary>A bus whose modules 0, 1... answer each broadcast with their type and what is sent to them with ack.</summary>
        private static TcpPeer Bus(BusCommand ack, params CAControllerTYPE[] types)
        {
            var peer = new TcpPeer();
            var modules = new List<byte>();
            // Module ids are the positions in types, so the first type is module 0.
            for (byte id = 0; id < types.Length; id++)
            {
                // The ModuleInfo messages of all modules are gathered here and sent back together
                // as the single answer to a broadcast.
                modules.AddRange(Message(id, BusCommand.ModuleInfo, (byte)types[id]));
                // Any frame whose address byte, right after STX, equals this id gets the ack
                // message back.
                peer.Answer(new byte[] { 0x02, id }, Message(id, ack));
            }
            peer.Answer(new byte[] { 0x02, 0xFF }, modules.ToArray());
            return peer;
        }

        /// <summary>
        /// Returns the function of type T for a PosFunctionConfig that points at the peer; Index is
        /// the output or input number, as in the outputs test, which uses 2 and 3.
        /// </summary>
        private static T Init<T>(TcpPeer peer, DeviceTypeEnum deviceType, DeviceFunctionTypeEnum function, int deviceId, int index = 0) where T : DeviceFunction
        {
            return Devices.Extension<T>(new PosFunctionConfig
            {
                DeviceId = deviceId, DeviceType = deviceType, ConnectionString = peer.ConnectionString, Index = index
            }, function);
        }

        private static int Count(TcpPeer peer, byte[] sequence)
        {
            var data = peer.Received;
            int count = 0;
            // Searching again from at + 1 counts overlapping matches too.
            for (int at = TcpPeer.IndexOf(data, sequence, 0); at >= 0; at = TcpPeer.IndexOf(data, sequence, at + 1))
                count++;
            return count;
        }

        [Fact]
        public void HolderReaderReportsATransponderTag()
        {
            using (var peer = Bus(BusCommand.NoEvents, CAControllerTYPE.ChiplockAccessTiris))
            {
                var reader = Devices.Init<IdentificationReader>(DeviceTypeEnum.Chiplock_Holder_Tiris, PosFunctionEnum.CardReader, peer.ConnectionString);
                var reads = new List<IdentificationReader.Identification>();
                reader.IdentificationRead += (r, identification) => { lock (reads) reads.Add(identification); };
                // The first poll shows that discovery is over, so the transponder message is only
                // sent after that.
                Assert.True(peer.WaitReceived(Poll, 10000));

                peer.Send(Message(0, BusCommand.Transponder, 1, 2, 3, 4, 5, 6, 7, 8));
                Assert.True(Wait.Until(() => { lock (reads) return reads.Count == 1; }));
                Assert.Equal(IdentificationReader.IdentificationReaderTypeEnum.TIRIS, reads[0].Type);
                // The data bytes 01 to 08 come back as hex text with the last byte first.
                Assert.Equal("0807060504030201", reads[0].Number);
            }
        }

        [Fact]
        public void LineDisplayTextGoesToItsModule()
        {
            // DisplayTextSet is the ack here, so each SetDisplayText is confirmed.
            using (var peer = Bus(BusCommand.DisplayTextSet, CAControllerTYPE.ChiplockAccessTiris))
            {
                var display = Devices.Init<LineDisplay>(DeviceTypeEnum.Chiplock_Holder_Tiris, PosFunctionEnum.LineDisplay, peer.ConnectionString);
                display.Show(new LineDisplay.Content { Lines = new[] { "Locker 12", "open" } });
                // Each line is padded to 20 characters, so the message carries 40 ASCII bytes.
                var text = Encoding.ASCII.GetBytes("Locker 12".PadRight(20) + "open".PadRight(20));
                Assert.True(peer.WaitReceived(Message(0, BusCommand.SetDisplayText, text), 10000));
            }
        }

        [Fact]
        public void OutputsSwitchAndBlinkAndInputChangesAreReported()
        {
            using (var peer = Bus(BusCommand.NoEvents, CAControllerTYPE.ChiplockIOModule))
            {
                int deviceId = TcpPeer.NewDeviceId();
                // Output and input share one deviceId and differ only by Index, 2 and 3.
                var output = Init<Output>(peer, DeviceTypeEnum.Chiplock_IOHolder, DeviceFunctionTypeEnum.Output, deviceId, 2);
                var input = Init<Input>(peer, DeviceTypeEnum.Chiplock_IOHolder, DeviceFunctionTypeEnum.Input, deviceId, 3);
                var changes = new List<bool>();
                input.InputChanged += i => { lock (changes) changes.Add(i.Get()); };

                // output 2 is bit 2 of a 16 bit mask
                var on = Message(0, BusCommand.CMD_IP_SET_OUTPUTS, 0x04, 0x00);
                // The mask 0x0004 goes low byte first, as 04 00, and the reset carries the same
                // mask as the set.
                var off = Message(0, BusCommand.CMD_IP_RESET_OUTPUTS, 0x04, 0x00);
                output.Set(Output.OutputStateEnum.On);
                Assert.True(peer.WaitReceived(on, 10000));
                output.Set(Output.OutputStateEnum.Off);
                Assert.True(peer.WaitReceived(off));
                output.Set(Output.OutputStateEnum.Blink);
                // The counts include the On and Off sent just above, so Blink has to add at least
                // two more on messages and one more off message.
                Assert.True(Wait.Until(() => Count(peer, on) >= 3 && Count(peer, off) >= 2));
                output.Set(Output.OutputStateEnum.Off);

                // input 3 is the top bit of the fourth I/O status byte; a falling flank is reported
                var status = new byte[12];
                // Twelve status bytes with only the top bit of byte 3 set, so input 3 goes high.
                status[3] = 0x80;
                peer.Send(Message(0, BusCommand.IOstatus, status));
                // Waiting for the high state first makes sure the next status is a fall, not a
                // repeat of the starting low state.
                Assert.True(Wait.Until(() => input.Get()));
                status[3] = 0x00;
                peer.Send(Message(0, BusCommand.IOstatus, status));
                Assert.True(Wait.Until(() => { lock (changes) return changes.Count == 1; }));
                // If the rise had been reported too, the first entry would be true, so this also
                // shows that the rise is not reported.
                Assert.False(changes[0]);
            }
        }

        [Fact]
        public void LedIndicatorSendsRedAndGreen()
        {
            using (var peer = Bus(BusCommand.NoEvents, CAControllerTYPE.ChiplockAccessTiris))
            {
                var led = Init<LedIndicator>(peer, DeviceTypeEnum.Chiplock_Holder_Tiris, DeviceFunctionTypeEnum.LedIndicator, TcpPeer.NewDeviceId());
                Assert.True(peer.WaitReceived(Poll, 10000));
                led.SetGreenStatus(LedIndicator.LedStatusEnum.On);
                // Green and red each go out in their own SetLed message with two data bytes.
                Assert.True(peer.WaitReceived(Message(0, BusCommand.SetLed, 0, 1)));
                led.SetRedStatus(LedIndicator.LedStatusEnum.FastBlink);
                Assert.True(peer.WaitReceived(Message(0, BusCommand.SetLed, 4, 1)));
            }
        }

        [Fact]
        public void BusFramesHaveAnXorChecksumAndEscapeControlBytesBothWays()
        {
            using (var peer = new TcpPeer())
            {
                // Used directly, without a device function, so the test sees raw frames and
                // received messages.
                var bus = new VC_ChipLock_Bus(peer.ConnectionString);
                var messages = new List<string>();
                bus.BusMessageReceived += (id, command, data) => { lock (messages) messages.Add(id + " " + command + " " + BitConverter.ToString(data)); };
                bus.BusIntelligenceActive = false; // no discovery: a message goes out at once

                // 10 03 38 02 39 and their xor 10: junk byte, STX, DLE-escaped STX, ETX and DLE, ETX (sent again until connected)
                var frame = new byte[] { 0x00, 0x02, 0x10, 0x50, 0x10, 0x43, 0x38, 0x10, 0x42, 0x39, 0x10, 0x50, 0x03 };
                // Address 10 and data byte 02 put control bytes into the content, so the expected
                // frame shows escaping of content and checksum alike.
                Assert.True(peer.WaitReceived(() => bus.AddBusMessageToQueue(0x10, BusCommand.SetLed, new byte[] { 0x02, 0x39 }), frame));

                // noise, a wrong checksum and a wrong escape are dropped; one frame carries two messages
                peer.Send(0x55, 0x02, 0x00, 0x01, 0x09, 0x07, 0x03,
                    0x02, 0x00, 0x10, 0x41, 0x01, 0x09, 0x08, 0x03,
                    0x02, 0x10, 0x42, 0x10, 0x42, 0x07, 0x10, 0x43, 0x01, 0x09, 0x0C, 0x03);
                Assert.True(Wait.Until(() => { lock (messages) return messages.Count == 2; }));
                // Both messages take id 2 from the frame's address byte, and the empty data of
                // NoEvents gives an empty hex string.
                Assert.Equal(new[] { "2 ModuleInfo 03", "2 NoEvents " }, messages);
                bus.Dispose();
            }
        }

        [Fact]
        public void DiscoveryListsModulesNumberedWithoutGapsAndStartsOverOnAnUnknownOne()
        {
            using (var peer = Bus(BusCommand.NoEvents, CAControllerTYPE.ChiplockAccessTiris, CAControllerTYPE.ChiplockAccessMifare))
            using (var gap = new TcpPeer())
            {
                gap.Answer(new byte[] { 0x02, 0xFF }, Message(0, BusCommand.ModuleInfo, 20).Concat(Message(2, BusCommand.ModuleInfo, 20)).ToArray());
                var bus = new VC_ChipLock_Bus(peer.ConnectionString);
                var gapBus = new VC_ChipLock_Bus(gap.ConnectionString);
                bus.SetDebugSettings(false, 200, true);
                gapBus.SetDebugSettings(false, 200, true);
                var found = new List<int>();
                // Records the module count each time BusModulesFound fires, so a later 0 shows
                // that the list was emptied.
                bus.BusModulesFound += () => { lock (found) found.Add(bus.BusModules.Count); };
                var packets = new List<string>();
                bus.BroadcastBusPacket += (id, opcode, data) => { lock (packets) packets.Add(id + " " + opcode + " " + BitConverter.ToString(data)); };

                // Waits until the latest report lists both modules.
                Assert.True(Wait.Until(() => { lock (found) return found.LastOrDefault() == 2; }, 10000));
                Assert.Equal(new[] { "0 ChiplockAccessTiris", "1 ChiplockAccessMifare" }, bus.BusModules.Select(m => m.ID + " " + m.Type));

                // a module's type shapes its transponder: Mifare keeps 7 bytes
                peer.Send(Message(1, BusCommand.Transponder, 1, 2, 3, 4, 5, 6, 7, 8));
                Assert.True(Wait.Until(() => { lock (packets) return packets.Contains("1 Transponder 01-01-02-03-04-05-06-07"); }));

                // display text is sent again until the module answers DisplayTextSet
                bus.AddBusMessageToQueue(1, BusCommand.SetDisplayText, new byte[] { 0x41 });
                // This bus's ack is NoEvents, so SetDisplayText is never confirmed and has to go
                // out at least twice.
                Assert.True(Wait.Until(() => Count(peer, Message(1, BusCommand.SetDisplayText, 0x41)) >= 2));

                // a module above the last one found: the modules are dropped and looked for again
                peer.Send(Message(2, BusCommand.NoEvents));
                Assert.True(Wait.Until(() => !bus.BusIsUp));
                lock (found) Assert.Equal(0, found.Last());

                // modules 0 and 2 without 1: a second round of discovery starts and the bus is never polled
                var getModuleInfo = Message(0xFF, BusCommand.GetModuleInfo);
                // Three broadcasts reaching the gap peer show that discovery is being repeated
                // rather than finished.
                Assert.True(Wait.Until(() => Count(gap, getModuleInfo) >= 3, 10000));
                Assert.False(gapBus.BusIsUp);
                // -1 means the Poll bytes never appear in what the gap peer received.
                Assert.Equal(-1, TcpPeer.IndexOf(gap.Received, Poll, 0));
                bus.Dispose();
                gapBus.Dispose();
            }
        }
    }
}
