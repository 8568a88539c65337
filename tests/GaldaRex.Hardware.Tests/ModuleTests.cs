/*
 * Tests for the Login-framed I/O module, display module and manager panel, and for the Epson_Pos
 * line display, each against a TcpPeer. Every test checks the exact bytes a function sends and how
 * it reacts to frames the peer sends. Frame builds a framed, escaped payload, Text builds the
 * display module's text command, and InOrder checks that frames appear one after another in
 * peer.Received. The I/O module tests first wait for the module's FF 05 request, so that the
 * connection is up before the steps they drive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using GaldaRex.Gpl;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void LineDisplaysShowTextOnEpsonAndDisplayModule()
        {
            using (var epson = new TcpPeer())
            using (var module = new TcpPeer())
            {
                // Each line is padded to 20 characters in the bytes expected below.
                var content = new LineDisplay.Content { Lines = new[] { "Hello", "World" } };
                var display = Devices.Init<LineDisplay>(DeviceTypeEnum.Epson_Pos, PosFunctionEnum.LineDisplay, epson.ConnectionString);
                Assert.IsType<LineDisplay_Epson>(display);
                display.Show(content);
                // selects the display, clears it, initialises it, then writes both lines of 20
                Assert.True(epson.WaitReceived(new byte[] { 0x1B, 0x3D, 0x02, 0x0B, 0x1B, 0x40 }, Wait.ReInit));
                Assert.True(epson.WaitReceived(Ascii("Hello".PadRight(20) + "World".PadRight(20))));

                var moduleDisplay = Devices.Init<LineDisplay>(DeviceTypeEnum.Display_Module_Mifare, PosFunctionEnum.LineDisplay, module.ConnectionString);
                Assert.IsType<LineDisplay_Login>(moduleDisplay);
                // Waiting for this frame first means the module is connected before Show is
                // called.
                Assert.True(module.WaitReceived(Frame(0xFF, 0x11, 0x32), Wait.ReInit));
                moduleDisplay.Show(content);
                // clear (FF 0B), then FF 0D with 80 bytes: each line written twice
                Assert.True(module.WaitReceived(Frame(0xFF, 0x0B)));
                Assert.True(module.WaitReceived(Text("Hello", "World")));
                // a text shown while the last one is still being written follows on the display's tick
                moduleDisplay.Show(new LineDisplay.Content { Lines = new[] { "Bye" } });
                // Bye with an empty second line gives Bye padded to 20 twice, then 40 spaces.
                Assert.True(module.WaitReceived(Text("Bye", "")));
            }
        }

        [Fact]
        public void IoModuleSwitchesOutputsAndReportsInputChanges()
        {
            using (var peer = new TcpPeer())
            {
                var config = Config(peer, DeviceTypeEnum.InputOutput_Module, DeviceFlankDetectionEnum.FallingAndRising);
                // Index 2 is bit 0x04, so On sends value 04 with mask 04, and Off sends value 00
                // with mask 04.
                config.Index = 2;
                var output = Devices.Extension<Output>(config, DeviceFunctionTypeEnum.Output);
                var input = Devices.Extension<Input>(config, DeviceFunctionTypeEnum.Input);
                Assert.IsType<Output_Login>(output);
                Assert.IsType<Input_Login>(input);
                // Output and input built from one config share one device.
                Assert.Same(output.Device, input.Device);
                Assert.True(peer.WaitReceived(Frame(0xFF, 0x05), Wait.ReInit));

                // FF 07 value mask, the bit of the output's index
                var on = Frame(0xFF, 0x07, 0x04, 0x04);
                var off = Frame(0xFF, 0x07, 0x00, 0x04);
                output.Set(Output.OutputStateEnum.On);
                output.Set(Output.OutputStateEnum.Off);
                output.Set(Output.OutputStateEnum.Blink);
                // Blink starts with an on frame, so the frames expected are on, off, on.
                Assert.True(Wait.Until(() => InOrder(peer.Received, on, off, on)));
                Assert.Equal(Output.OutputStateEnum.Blink, output.Get());

                var changed = new List<bool>();
                input.InputChanged += i => { lock (changed) changed.Add(i.Get()); };
                // Bit 0x04 is set, so input 2 reads true.
                peer.Send(Frame(0xFF, 0x06, 0x04));
                Assert.True(Wait.Until(() => { lock (changed) return changed.Count == 1; }));
                Assert.True(changed[0]);
            }
        }

        [Fact]
        public void ManagerPanelSendsStatusAndReportsShortAndLongClicks()
        {
            using (var peer = new TcpPeer())
            {
                var panel = Devices.Extension<ManagerPanel>(Config(peer, DeviceTypeEnum.Manager_Panel), DeviceFunctionTypeEnum.ManagerPanel);
                Assert.IsType<ManagerPanel_IxsaRix>(panel);
                panel.HandleMessage(Bytes(new byte[] { 0xFF, 0xC9, 1, 1 }, Ascii("3"), new byte[] { 0, 0x54, 0, 0x0C, 0, 0, 0 })); // heard by no one
                var clicks = new List<string>();
                panel.ManagerPanelCommand += (p, pos, command) => { lock (clicks) clicks.Add(pos + " " + command); };
                // sent until it arrives: what is sent while the connection is being announced may be dropped, and the panel has no
                // re-init to mend an availability that its constructor set last (it stays NoInitResponse), so it is not waited for
                var status = Frame(Bytes(new byte[] { 0xFF, 0xC9, 1, 1 }, Ascii("3"), new byte[] { 0 }, Ascii("T1"),
                    new byte[] { 0, 1, 0, 0, 0, 1, 0 }, Ascii("Hi"), new byte[] { 0 }));
                Assert.True(peer.WaitReceived(() => panel.SendStatus("3", "T1", "Hi", LedIndicator.LedStatusEnum.On, LedIndicator.LedStatusEnum.Off),
                    status, Wait.ReInit));

                // pos text, tu text, then a 32-bit command: 12 short, 13 long; panel 0 reports nothing
                foreach (var click in new[] { "0\x0C", "3\x0C", "4\x0D" })
                    peer.Send(Frame(Bytes(new byte[] { 0xFF, 0xC9, 1, 1 }, Ascii(click.Substring(0, 1)), new byte[] { 0, 0x54, 0, (byte)click[1], 0, 0, 0 })));
                Assert.True(Wait.Until(() => { lock (clicks) return clicks.Count >= 2; }));
                Assert.Equal(new[] { "3 ShortClick", "4 LongClick" }, clicks);
            }
        }

        [Fact]
        public void InputFlankDetectionChoosesTheChangesReported()
        {
            // Repeated values report nothing; Falling gives only the fall of input 1, Rising gives
            // its two rises, and FallingAndRising gives rise, fall, rise.
            var expected = new Dictionary<DeviceFlankDetectionEnum, bool[]>
            {
                { DeviceFlankDetectionEnum.Falling, new[] { false } },
                { DeviceFlankDetectionEnum.Rising, new[] { true, true } },
                { DeviceFlankDetectionEnum.FallingAndRising, new[] { true, false, true } }
            };
            foreach (var pair in expected)
            {
                using (var peer = new TcpPeer())
                {
                    var config = Config(peer, DeviceTypeEnum.InputOutput_Module, pair.Key);
                    // Index 1 is bit 0x02, and input 0 is bit 0x01.
                    config.Index = 1;
                    var input = Devices.Extension<Input>(config, DeviceFunctionTypeEnum.Input);
                    config.Index = 0;
                    var last = Devices.Extension<Input>(config, DeviceFunctionTypeEnum.Input); // handles each message after input 1
                    var reported = new List<bool>();
                    input.InputChanged += i => { lock (reported) reported.Add(i.Get()); };
                    Assert.True(peer.WaitReceived(Frame(0xFF, 0x05), Wait.ReInit));

                    // input 1 rises, repeats, falls, repeats, rises; then only input 0 changes
                    foreach (var bits in new byte[] { 0x02, 0x02, 0x00, 0x00, 0x02, 0x03 })
                        peer.Send(Frame(0xFF, 0x06, bits));
                    // Only the final 0x03 sets input 0, so once last reads true, every earlier
                    // message has reached input 1 too.
                    Assert.True(Wait.Until(() => last.Get()));
                    // The list is read under the same lock the handler writes it with.
                    lock (reported) Assert.Equal(pair.Value, reported);
                }
            }
        }

        [Fact]
        public void BlinkTogglesUntilTheOutputIsSetSteady()
        {
            using (var peer = new TcpPeer())
            {
                var output = Devices.Extension<Output>(Config(peer, DeviceTypeEnum.InputOutput_Module), DeviceFunctionTypeEnum.Output);
                ((ThreadTimer)typeof(Output).GetField("_timerBlink", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(output)).Interval = 100;
                Assert.True(peer.WaitReceived(Frame(0xFF, 0x05), Wait.ReInit));
                // The default index 0 is bit 0x01.
                var on = Frame(0xFF, 0x07, 0x01, 0x01);
                var off = Frame(0xFF, 0x07, 0x00, 0x01);

                output.Set(Output.OutputStateEnum.Blink);
                Assert.True(Wait.Until(() => InOrder(peer.Received, on, off, on, off)));

                // On stops the blinking: after at most one tick in flight, the last frame is on and no more follow
                int mark = peer.Received.Length;
                output.Set(Output.OutputStateEnum.On);
                // 400 ms is four blink intervals, so more than two frames after the mark would
                // mean it kept blinking.
                Thread.Sleep(400);
                var after = peer.Received.Skip(mark).ToArray();
                Assert.True(after.Length <= 2 * on.Length, "still blinking");
                Assert.Equal(on, after.Skip(after.Length - on.Length));

                // blinking again starts with on
                mark = peer.Received.Length;
                output.Set(Output.OutputStateEnum.Blink);
                // Only frames after the mark are searched, so the on must be new.
                Assert.True(Wait.Until(() => InOrder(peer.Received.Skip(mark).ToArray(), on, off)));
                output.Set(Output.OutputStateEnum.Off);
            }
        }

        private static PosFunctionConfig Config(TcpPeer peer, DeviceTypeEnum deviceType, DeviceFlankDetectionEnum flank = DeviceFlankDetectionEnum.Falling)
        {
            return new PosFunctionConfig
            {
                DeviceId = TcpPeer.NewDeviceId(), DeviceType = deviceType,
                ConnectionString = peer.ConnectionString, FlankDetection = flank
            };
        }

        /// <summary>A Login frame: STX, payload with 02/03/10 escaped as 10 42/10 43/10 50, ETX.</summary>
        private static byte[] Frame(params byte[] payload)
        {
            // Example: the payload FF 03 becomes 02 FF 10 43 03.
            var frame = new List<byte> { 0x02 };
            foreach (var b in payload)
                frame.AddRange(b == 0x02 || b == 0x03 || b == 0x10 ? new[] { (byte)0x10, (byte)(b | 0x40) } : new[] { b });
            frame.Add(0x03);
            return frame.ToArray();
        }

        /// <summary>The display module's text command: both lines of 20, each written twice.</summary>
        private static byte[] Text(string line1, string line2)
        {
            // The length byte 80 is four lines of 20.
            return Frame(Bytes(new byte[] { 0xFF, 0x0D, 80 }, Ascii(line1.PadRight(20) + line1.PadRight(20) + line2.PadRight(20) + line2.PadRight(20))));
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] Bytes(params byte[][] parts)
        {
            // Joins the parts in order into one array.
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// Each frame is searched from the end of the last match, so repeats must occur separately:
        /// on, off, on needs two on frames with an off between them.
        /// </summary>
        private static bool InOrder(byte[] data, params byte[][] frames)
        {
            int at = 0;
            foreach (var frame in frames)
            {
                at = TcpPeer.IndexOf(data, frame, at);
                if (at < 0)
                    return false;
                at += frame.Length;
            }
            return true;
        }
    }
}
