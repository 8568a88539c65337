/*
 * Tests for HardwareManager, Device, DataPort and ConnectionStringParser, each run against a local
 * TcpPeer that plays the remote side of a TCP connection. The tests check the device catalogue
 * against what Device.Create can build. They check that functions built through InitDeviceFunction
 * and Devices.Init share devices and ports as the assertions demand, and that data ports are
 * chosen, send, receive and reconnect. Two tests point HardwareManager.PosFunctionMap[Extension]
 * at Output or Input around an Init call and set it back to Extension straight after, so that
 * static map is shared state the tests rely on. Steps that depend on timing retry with Wait.Until
 * or resend until the peer has the bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GaldaRex.Gpl;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.Devices;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void CatalogueListsDevicesThatCanBeCreated()
        {
            // GetDeviceTypes must list the concrete Device_EpsonPos but not Device_ChiplockBase.
            var types = HardwareManager.GetDeviceTypes().ToList();
            Assert.Contains(typeof(Device_EpsonPos), types);
            Assert.DoesNotContain(typeof(Device_ChiplockBase), types);

            // DeviceFunctionsWithDevices maps each function type to the device types offering it;
            // the loop below checks every entry of it.
            var catalogue = HardwareManager.DeviceFunctionsWithDevices;
            Assert.Contains(DeviceTypeEnum.Epson_Pos, catalogue[DeviceFunctionTypeEnum.CashDrawer]);
            Assert.Contains(DeviceTypeEnum.Chiplock_IOHolder, catalogue[DeviceFunctionTypeEnum.Output]);
            // One peer serves every device built in the loop, and each device gets a fresh id from
            // NewDeviceId so no two calls map to the same device.
            using (var peer = new TcpPeer())
            {
                foreach (var pair in catalogue)
                {
                    foreach (var deviceType in pair.Value)
                    {
                        // Each device type listed under a function must offer at least one index
                        // of it; the message names the failing pair.
                        Assert.True(Device.GetDeviceFunctionIndexCount(deviceType, pair.Key) >= 1, deviceType + " " + pair.Key);
                        Assert.NotNull(Device.Create(TcpPeer.NewDeviceId(), deviceType, peer.ConnectionString, Model.DeviceFlankDetectionEnum.Falling));
                    }
                }
            }
            // Counts are per device type: Chiplock_IOHolder has 12 inputs and a bus count of 0xFF,
            // while Epson_Pos has no inputs and a bus count of 0.
            Assert.Equal(12, Device.GetDeviceFunctionIndexCount(DeviceTypeEnum.Chiplock_IOHolder, DeviceFunctionTypeEnum.Input));
            Assert.Equal(0, Device.GetDeviceFunctionIndexCount(DeviceTypeEnum.Epson_Pos, DeviceFunctionTypeEnum.Input));
            Assert.Equal(0xFF, Device.GetDeviceFunctionBusCount(DeviceTypeEnum.Chiplock_IOHolder));
            Assert.Equal(0, Device.GetDeviceFunctionBusCount(DeviceTypeEnum.Epson_Pos));
            // DeviceTypeEnum.None gives null instead of a device, even with an empty connection
            // string.
            Assert.Null(Device.Create(1, DeviceTypeEnum.None, "", Model.DeviceFlankDetectionEnum.Falling));
        }

        [Fact]
        public void InitDeviceFunctionBuildsOneDevicePerIdAndRefusesAUsedConnection()
        {
            using (var epson = new TcpPeer())
            using (var chiplock = new TcpPeer())
            {
                // One config object is reused and only PosFunction changes between the calls, so
                // all three functions share DeviceId and connection string.
                var config = new Model.PosFunctionConfig
                {
                    DeviceId = TcpPeer.NewDeviceId(), DeviceType = DeviceTypeEnum.Epson_Pos, ConnectionString = epson.ConnectionString
                };
                config.PosFunction = PosFunctionEnum.LineDisplay;
                var display = HardwareManager.InitDeviceFunction<LineDisplay>(config);
                config.PosFunction = PosFunctionEnum.ReceiptPrinter_NonFiscal;
                var printer = HardwareManager.InitDeviceFunction<ReceiptPrinter>(config);
                config.PosFunction = PosFunctionEnum.CashDrawer;
                var drawer = HardwareManager.InitDeviceFunction<CashDrawer>(config);
                Assert.IsType<LineDisplay_Epson>(display);
                Assert.IsType<ReceiptPrinter_Epson>(printer);
                Assert.Equal("CashDrawer_CashBases", drawer.GetType().Name);
                // The same DeviceId yields one Device for display and drawer, and asking for
                // CashDrawer again returns the function object built before.
                Assert.Same(display.Device, drawer.Device);
                Assert.Same(drawer, HardwareManager.InitDeviceFunction<CashDrawer>(config));
                // a function that the device lacks fails and leaves the device open to the functions it has
                config.PosFunction = PosFunctionEnum.CardReader;
                Assert.Throws<NotImplementedException>(() => HardwareManager.InitDeviceFunction<IdentificationReader>(config));
                Assert.True(display.Device.DataPort.IsOpen);

                // A different device type on a connection string the Epson_Pos device already
                // holds is refused with an ApplicationException naming that string.
                var error = Assert.Throws<ApplicationException>(() =>
                    Devices.Init<IdentificationReader>(DeviceTypeEnum.Tiris, PosFunctionEnum.CardReader, epson.ConnectionString));
                Assert.Contains(epson.ConnectionString, error.Message);
                Assert.Contains("already used", error.Message);

                // The same call on a connection string not yet in use succeeds, so the refusal
                // above comes from the shared string alone.
                Assert.IsType<IdentificationReader_Tiris>(Devices.Init<IdentificationReader>(DeviceTypeEnum.Tiris, PosFunctionEnum.CardReader, "COM9"));

                // ChipLock modules on one address share one bus, and so one connection
                HardwareManager.PosFunctionMap[PosFunctionEnum.Extension] = DeviceFunctionTypeEnum.Output;
                // With Extension mapped to Output, both calls build Output functions; bus ids 1
                // and 2 give two devices over one DataPort.
                var first = Devices.Init<Output>(DeviceTypeEnum.Chiplock_IOHolder, PosFunctionEnum.Extension, chiplock.ConnectionString, busId: 1);
                var second = Devices.Init<Output>(DeviceTypeEnum.Chiplock_IOHolder, PosFunctionEnum.Extension, chiplock.ConnectionString, busId: 2);
                HardwareManager.PosFunctionMap[PosFunctionEnum.Extension] = DeviceFunctionTypeEnum.Extension;
                Assert.IsType<Output_VCBus>(first);
                Assert.NotSame(first.Device, second.Device);
                Assert.Same(first.Device.DataPort, second.Device.DataPort);
                // WaitConnected comes first so that the connection count is read only after the
                // port has connected; one connection proves the bus is shared.
                Assert.True(chiplock.WaitConnected());
                Assert.Equal(1, chiplock.Connections);
            }
        }

        [Fact]
        public void DataPortsAreChosenFromTheConnectionStringAndTcpReconnects()
        {
            // A COM name gives a serial port, and a string of no known form gives null.
            Assert.IsType<DataPort_Serial>(DataPort.Create("COM3"));
            Assert.Null(DataPort.Create("nowhere"));

            var parser = ConnectionStringParser.Parse("127.0.0.1:4001;10.0.0.300:1;192.168.1.5;com4");
            Assert.Equal(4, parser.Connections.Count);
            Assert.Equal(4001, parser.Connections[0].IpAddress.Port);
            Assert.False(parser.Connections[1].IsIpAddress);
            Assert.Equal(1001, parser.Connections[2].IpAddress.Port);
            Assert.True(parser.Connections[3].IsComPort);
            // IsSingleIpAddress holds only for one address; two joined by ';' give false.
            Assert.True(ConnectionStringParser.IsSingleIpAddress("127.0.0.1:4001"));
            Assert.False(ConnectionStringParser.IsSingleIpAddress("127.0.0.1:4001;127.0.0.1:4002"));

            using (var peer = new TcpPeer())
            {
                var port = DataPort.Create(peer.ConnectionString);
                Assert.IsType<DataPort_TcpIp>(port);
                var received = new List<byte>();
                // The handler may run on the port's receive thread, so the list is locked both
                // here and where it is counted.
                port.DataReceived += data => { lock (received) received.AddRange(data); };
                port.Initialize(peer.ConnectionString, null);
                Assert.True(port.Open(true));
                // what is sent while the connection is being announced may be dropped, so send until it arrives
                Assert.True(peer.WaitReceived(() => port.Send(new byte[] { 1, 2, 3 }), new byte[] { 1, 2, 3 }, Wait.ReInit));
                // The two bytes the peer sends must arrive as exactly two received bytes.
                peer.Send(4, 5);
                Assert.True(Wait.Until(() => { lock (received) return received.Count == 2; }));

                // The count before the drop is kept so that the wait sees a new connection made by
                // the port itself.
                int connections = peer.Connections;
                peer.Drop();
                Assert.True(Wait.Until(() => peer.Connections > connections, Wait.ReInit));
                // After the reconnect, sending works again; the bytes are resent until they
                // arrive, as on the first connection.
                Assert.True(peer.WaitReceived(() => port.Send(new byte[] { 6 }), new byte[] { 6 }, Wait.ReInit));
                port.Close();
            }

            // an address that is IPv6 is connected over IPv6
            var listener = new TcpListener(IPAddress.IPv6Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the client.
            listener.Start();
            var client = new IpAsyncClient("::1") { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
            client.StartClient();
            // LastError becomes the failure message if the client never connects.
            Assert.True(Wait.Until(() => client.Connected), client.LastError);
            client.Dispose();
            listener.Stop();
        }

        [Fact]
        public void DeviceInitPresenceAndAvailability()
        {
            // a device without a connection string, as simulations are given, is built not connected, and its presence poll runs
            // through to the handlers after the device's own
            var presenceTimer = typeof(Device).GetField("_timerCheckPresence", BindingFlags.NonPublic | BindingFlags.Instance);
            var simulated = Devices.Init<IdentificationReader>(DeviceTypeEnum.Tiris, PosFunctionEnum.CardReader, "", simulation: true);
            Assert.Equal(AvailableEnum.NotConnected, simulated.Device.Availability);
            // A Display_Module_Tiris built the same way also starts as NotConnected.
            Assert.Equal(AvailableEnum.NotConnected, Devices.Init<IdentificationReader>(DeviceTypeEnum.Display_Module_Tiris, PosFunctionEnum.CardReader, "", simulation: true).Device.Availability);
            // Reflection reaches the private presence timer; the counting handler is added after
            // the device's own, and the 100 ms interval makes a tick come soon.
            var poll = (ThreadTimer)presenceTimer.GetValue(simulated.Device);
            int ticks = 0;
            poll.Tick += (s, e) => ticks++;
            poll.Interval = 100;
            Assert.True(Wait.Until(() => ticks > 0));

            using (var peer = new TcpPeer())
            {
                // the I/O module asks for its configuration on connect (FF 05) and is initiated by the answer (.. 06 ..)
                var answer = new byte[] { 0x02, 0x01, 0x06, 0x04, 0x03 };
                // The peer is set to reply to the configuration request with answer; the resend
                // loop below sends it on its own as well.
                peer.Answer(new byte[] { 0x02, 0xFF, 0x05, 0x03 }, answer);
                // Extension is mapped to Input for this one call only, then set back.
                HardwareManager.PosFunctionMap[PosFunctionEnum.Extension] = DeviceFunctionTypeEnum.Input;
                var input = Devices.Init<Input>(DeviceTypeEnum.InputOutput_Module, PosFunctionEnum.Extension, peer.ConnectionString);
                HardwareManager.PosFunctionMap[PosFunctionEnum.Extension] = DeviceFunctionTypeEnum.Extension;
                var changes = new List<AvailableEnum>();
                // The list is read under the same lock in the wait after the drop.
                input.AvailabilityChanged += (f, a) => { lock (changes) changes.Add(a); };
                // an answer that comes before the library has marked its init as pending is lost until the next re-init, under load
                // again and again: the module answers again until it is initiated
                Func<bool> initiated = () => Wait.Until(() =>
                {
                    // Each outer round resends the answer and waits up to 500 ms for Available;
                    // rounds repeat until Wait.ReInit runs out.
                    peer.Send(answer);
                    return Wait.Until(() => input.Device.Availability == AvailableEnum.Available, 500);
                }, Wait.ReInit);
                Assert.True(initiated());

                // presence is polled (FF 03, escaped); no reply within three polls: not present; a reconnect initiates it again
                var presence = (ThreadTimer)presenceTimer.GetValue(input.Device);
                // With a 100 ms interval, three unanswered polls pass in about 300 ms.
                presence.Interval = 100;
                Assert.True(peer.WaitReceived(new byte[] { 0x02, 0xFF, 0x10, 0x43, 0x03 }, Wait.ReInit));
                // The peer never answers the poll, so the function's availability drops to
                // NotPresent.
                Assert.True(Wait.Until(() => input.Availability == AvailableEnum.NotPresent));

                peer.Drop();
                // The drop must be reported through AvailabilityChanged as NotConnected within 10
                // s.
                Assert.True(Wait.Until(() => { lock (changes) return changes.Contains(AvailableEnum.NotConnected); }, 10000));
                // The same resend loop initiates the device again on the new connection.
                Assert.True(initiated());
                Assert.Equal(AvailableEnum.Available, input.Availability);
            }
        }
    }
}
