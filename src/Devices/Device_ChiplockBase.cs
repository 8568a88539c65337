/*
 * Adapts one module on a shared Chiplock bus to the device model. The device has no port of its
 * own: it borrows the bus's DataPort, passes the bus's broadcast packets and module-discovery
 * events on to its own internal events, and queues outgoing messages on the bus. AddToBus must run
 * before DataPort, Availability or the queueing methods are used, because all of them read the bus
 * field it sets. Device functions created for it are the VCBus variants, which are given this
 * device as their owner.
 */
using System;
using System.Linq;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Devices
    {
    public abstract class Device_ChiplockBase : Device
        {
        /// <summary>
        /// Bus set by AddToBus. Several devices may hold the same instance and share its port.
        /// </summary>
        private VC_ChipLock_Bus _Bus;
        private CAControllerTYPE _Type;
        /// <summary>
        /// Keeps the base result when it is already Available. Otherwise an open bus port raises it
        /// to Available, whatever the base reported.
        /// </summary>
        public override AvailableEnum Availability
            {
            get
                {
                AvailableEnum res = base.Availability;
                if (res != AvailableEnum.Available)
                    {
                    if (DataPort.IsOpen)
                        res = AvailableEnum.Available;
                    }
                return res;
                }
            }

        /// <summary>
        /// Reads through to the bus, so every device on one bus sees the same port object.
        /// </summary>
        public override DataPort DataPort
            {
            get
                {
                return _Bus.DataPort;
                }
            }      

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        public Device_ChiplockBase(string connectionString)
            {

            }

        /// <summary>
        /// Add the device to a particular Chiplock bus (bus can be populated with multiple devices)
        /// </summary>
        /// <param name="bus"></param>
        public void AddToBus(VC_ChipLock_Bus bus)
            {
            // Handlers are added, not replaced, so each call registers all three once more on the
            // given bus.
            _Bus = bus;
            _Bus.BroadcastBusPacket += new VC_ChipLock_Bus.BusPacketReceivedHandle(_Bus_BroadcastBusPacket);
            _Bus.BusModulesFound += new VC_ChipLock_Bus.BusModulesHandle(_Bus_BusModulesFound);
            _Bus.DataPortConnectedChanged += DataPortConnectedChanged;
            }

        /// <summary>
        /// Raised by the bus after module discovery. It reports the bus and its current module
        /// count to listeners, then has the base class recompute availability.
        /// </summary>
        protected void _Bus_BusModulesFound()
            {
            if (IPModuleConnectedChanged != null)
                IPModuleConnectedChanged(_Bus, _Bus.BusModules.Count);
            UpdateAvailability();
            }

        /// <summary>
        /// Wraps each raw bus packet in DataEventArgs, with the bus as sender. When nobody has
        /// subscribed, the packet is dropped here.
        /// </summary>
        protected void _Bus_BroadcastBusPacket(byte BusID, Opcode Opcode, byte[] Data)
            {
            if (BroadcastData != null)
                BroadcastData(_Bus, new VC_ChipLock_Bus.DataEventArgs(BusID, Opcode, Data));
            }

        /// <summary>
        /// Queues the command with an empty payload on the shared bus.
        /// </summary>
        public void AddBusMessageToQueue(byte busId, BusCommand Command)
            {
            _Bus.AddBusMessageToQueue(busId, Command, new byte[] { });
            }

        public void AddBusMessageToQueue(byte busId, BusCommand Command, byte[] Data)
            {
            _Bus.AddBusMessageToQueue(busId, Command, Data);
            }

        /// <summary>
        /// Reads the first two bytes as a UInt16 in the machine's byte order and returns bit number
        /// index. On a little-endian machine, data {0x05, 0x00} gives 5 (binary 101), so index 2
        /// yields (5 &gt;&gt; 2) &amp; 1 = 1, true, and index 1 yields 0, false. data needs at
        /// least two bytes or BitConverter throws, and only indexes 0 to 15 address real bits.
        /// </summary>
        internal bool GetValueFromLockerBits(byte[] data, int index)
            {
            return ((BitConverter.ToUInt16(data, 0) >> index) & 1) == 1; // shift bit all the way to the right, then extract by anding it, result will be true or false
            }

        internal event VC_ChipLock_Bus.DataArrivedEventHandler BroadcastData;
        internal event VC_ChipLock_Bus.IPModuleConnectedChanged IPModuleConnectedChanged;
        
        public int CAControllerid { get; set; }
        
        public CAControllerTYPE TYPE
            {
            get { return _Type; }
            set { _Type = value; }
            }

        /// <summary>
        /// Returns the current clock time on every read, not a stored value.
        /// </summary>
        public DateTime LastResetTime
            {
            get { return DateTime.Now; }
            }

        /// <summary>
        /// Maps each supported type to its VCBus class. The identification reader gets reader type
        /// Undefined, and any other type throws NotImplementedException.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            DeviceFunction res = null;
            switch (type)
                {
                case DeviceFunctionTypeEnum.IdentificationReader:
                    res = new IdentificationReader_VCBus(this, posFunction, index, simulation, IdentificationReader.IdentificationReaderTypeEnum.Undefined);
                    break;
                case DeviceFunctionTypeEnum.Output:
                    res = new Output_VCBus(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.LineDisplay:
                    res = new LineDisplay_VCBus(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.LedIndicator:
                    res = new LedIndicator_VCBus(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.Input:
                    res = new Input_VCBus(this, posFunction, index, simulation);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device function type {0} not (yet) supported by Chiplock® Module", type.ToString()));
                }
            return res;
            }
        }
    }
