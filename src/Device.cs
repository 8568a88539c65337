/*
 * Base class for hardware devices. It creates the concrete subclass for a DeviceTypeEnum by
 * reflection, sends commands through a DataPort after optional DeviceProtocol encoding, and
 * decodes received data into messages that it raises as MessageReceived. Availability is worked
 * out from three flags: port connected, IsInitiated and IsPresent. Three ThreadTimers keep those
 * flags current: a presence poll every 5 s, a retry of Init every 15 s, and a one-shot 3 s delay
 * that finishes Init. DeviceFunction objects are created on demand, either as simulations or
 * through the subclass's OnCreateDeviceFunction, and cached per device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.Devices;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware
{
    public abstract class Device : IDisposable
    {
        #region internal classes
        /// <summary>
        /// Signature of MessageReceived, raised from OnMessageComplete once per decoded message, or
        /// once with the raw chunk when there is no protocol.
        /// </summary>
        internal delegate void MessageReceivedDelegate(byte[] message);
        /// <summary>
        /// Signature of AvailabilityChanged; the new value is passed as captured inside the
        /// Availability setter's lock.
        /// </summary>
        internal delegate void AvailabilityChangedDelegate(Device device, AvailableEnum availability);

        /// <summary>
        /// Per-device command bytes and options; a null or empty command array turns off the
        /// feature that uses it (hard reset, transponder poll, presence check).
        /// </summary>
        public class DeviceSettings
        {
            /// <summary>
            /// Copied from the FlankDetection argument of Create.
            /// </summary>
            public DeviceFlankDetectionEnum FlankDetection { get; set; }
            /// <summary>
            /// If non-empty when InitDeviceCommands runs, the presence timer is hooked and enabled,
            /// and this command is sent on each tick while the port is connected.
            /// </summary>
            public byte[] DetectPresenceCmd { get; set; }
            /// <summary>
            /// Prefix compared with the start of every received message; a match refreshes
            /// _timestampLastPresence. When non-empty, it also turns on the presence timeout check
            /// in _timerCheckPresence_Tick.
            /// </summary>
            public byte[] DetectPresenceReply { get; set; }
            public byte[] PollTopTransponderCmd { get; set; }
            public byte[] HardResetCmd { get; set; }
            public byte[] FirmwareCmd { get; set; }
            public int DiscardIdentificationTimeout { get; set; }
        }
        #endregion

        /// <summary>
        /// Maps each supported DeviceTypeEnum to its concrete class. Create returns null and the
        /// attribute lookups return 0 for any type missing here.
        /// </summary>
        private static Dictionary<DeviceTypeEnum, System.Type> _dictionaryDeviceTypes = new Dictionary<DeviceTypeEnum, System.Type>() {
            { DeviceTypeEnum.Midaria_Pos,                           typeof(Device_MidariaPos) },
            { DeviceTypeEnum.Midaria_Pci,                           typeof(Device_Midaria) },
            { DeviceTypeEnum.Epson_Pos,                         typeof(Device_EpsonPos) },
            { DeviceTypeEnum.Epson_EPos,                        typeof(Device_EpsonEPos) },
            { DeviceTypeEnum.Hengstler_Indentification,         typeof(Device_Hengstler) },
            { DeviceTypeEnum.Elatec_Idecenter,                  typeof(Device_ElatecMifare) },
            { DeviceTypeEnum.WindowsPrinter,                    typeof(Device_WindowsPrinter) },
            { DeviceTypeEnum.Tiris,                             typeof(Device_Tiris) },
            { DeviceTypeEnum.Glancetron_MagneticIN,             typeof(Device_GlancetronMagnetic) },
            { DeviceTypeEnum.Metrologic_Scanner,                typeof(Device_MetrologicQuantumT) },
            { DeviceTypeEnum.Webcam_Local,                      typeof(Device_Webcam_Local) },
            { DeviceTypeEnum.Webcam_Axis,                       typeof(Device_Webcam_Axis) },
            { DeviceTypeEnum.Display_Module_Tiris,              typeof(Device_DisplayModuleTiris) },
            { DeviceTypeEnum.Display_Module_Swallow_Tiris,      typeof(Device_DisplayModuleSwallowTiris) },
            { DeviceTypeEnum.Display_Module_Mifare,             typeof(Device_DisplayModuleMifare) },
            { DeviceTypeEnum.Display_Module_Tiris_3antennas,    typeof(Device_DisplayModuleTiris3antennas) },
            { DeviceTypeEnum.InputOutput_Module,                typeof(Device_InputOutputModule) },
            { DeviceTypeEnum.Kyoto_Hybrid_Magnetic,             typeof(Device_MotorKyotoHybridMagnetic) },
            { DeviceTypeEnum.Kyoto_Hybrid_Mifare,               typeof(Device_MotorKyotoHybridMifare) },
            { DeviceTypeEnum.Chiplock_IOHolder,                 typeof(Device_ChiplockIOModule) },
            { DeviceTypeEnum.Chiplock_Holder_Tiris,             typeof(Device_ChiplockMifareTiris) },
            { DeviceTypeEnum.Manager_Panel,                     typeof(Device_ManagerPanel) },
            { DeviceTypeEnum.Zebra_wristbandprinter,            typeof(Device_ZebraWristbandPrinter) }
        };

        protected static Dictionary<DeviceFunctionTypeEnum, int> _dictionaryFunctionTypeCounts = new Dictionary<DeviceFunctionTypeEnum, int>();

        /// <summary>
        /// Starts as Unknown so the first read of Availability computes a real state.
        /// </summary>
        private AvailableEnum _availability = AvailableEnum.Unknown;
        public DeviceTypeEnum Type { get; set; }
        public int DeviceId { get; private set; }
        public string ConnectionString { get; private set; }
        public virtual DataPort DataPort { get; protected set; }
        /// <summary>
        /// Last identification given to PollTopTransponder, stamped with the time it was polled.
        /// </summary>
        public IdentificationReader.Identification _identificationProcessed;
        public byte BusId { get; set; }
        /// <summary>
        /// When null, Send transmits data unchanged and each received chunk is treated as one whole
        /// message.
        /// </summary>
        protected Devices.DeviceProtocols.DeviceProtocol DeviceProtocol { get; set; }
        public DeviceSettings Settings { get; set; }
        /// <summary>
        /// Cleared by Create and Init; set by _Init or by the first received message that
        /// CheckMessageForInit accepts.
        /// </summary>
        protected bool IsInitiated { get; set; }
        /// <summary>
        /// Set true by Init and set false when no presence reply arrives within three presence
        /// intervals.
        /// </summary>
        protected bool IsPresent { get; set; }

        private string Description
        {
            get
            {
                // Example: "type=Device_Tiris, id=3, connection=[...]" when the ConnectionString
                // is filled in.
                return String.Format("type={0}, id={1}, connection=[{2}]", this.GetType().Name, DeviceId, ConnectionString);
            }
        }

        public virtual AvailableEnum Availability
        {
            get
            {
                if (_availability == AvailableEnum.Unknown) // Auto call UpdateAvailavility when unkown
                {
                    UpdateAvailability();
                }

                return _availability;
            }
            // Double-checked update: an unchanged value returns without locking, and a second
            // check under the lock means only one of several concurrent writers sees the change
            // and raises the event.
            protected set
            {
                AvailableEnum availability = _availability;
                bool changed = false;
                if (value != availability)
                {
                    lock (_availabilityLock)
                    {
                        if (value != _availability)
                        {
                            DebugLog.LogDebug(String.Format("Set availability of Device {0} from {1} to {2}", GetType().Name, _availability, value));
                            availability = _availability = value;
                            changed = true;
                        }
                    }
                }

                // Raise the Availability Changed event
                if (changed)
                {
                    if (AvailabilityChanged != null)
                    {
                        AvailabilityChanged(this, availability);
                    }
                }
            }
        }
        /// <summary>
        /// Precedence is NotConnected, then NoInitResponse, then NotPresent, then Available. The
        /// timers follow the result, so either the retry loop or the presence poll runs, never
        /// both.
        /// </summary>
        protected virtual void UpdateAvailability()
        {
            // available when Data Port connected and init used
            if (DataPort != null && DataPort.IsConnected)
            {
                if (!IsInitiated)
                {
                    Availability = AvailableEnum.NoInitResponse;
                }
                else if (!IsPresent)
                {
                    Availability = AvailableEnum.NotPresent;
                }
                else
                {
                    Availability = AvailableEnum.Available;
                    // Reaching Available restarts the presence timeout window, so a device that
                    // just initialised isn't timed out at once.
                    _timestampLastPresence = DateTime.Now;
                }
            }
            else
            {
                Availability = AvailableEnum.NotConnected;
            }

            if (_reInit != null)
            {
                // Re-init retries run only while the port is connected but the device hasn't
                // answered init or has gone silent.
                _reInit.Enabled = (Availability == AvailableEnum.NoInitResponse) || (Availability == AvailableEnum.NotPresent);
            }

            if (_timerCheckPresence != null)
            {
                // Presence polling runs only while Available; once it marks the device NotPresent,
                // _reInit takes over.
                _timerCheckPresence.Enabled = (Availability == AvailableEnum.Available);
            }
        }


        /// <summary>
        /// Cache searched by InitDeviceFunction on type, bus id, index and POS function.
        /// </summary>
        protected List<DeviceFunction> _deviceFunctions = new List<DeviceFunction>();
        private object _availabilityLock = new object();
        private DateTime _timestampLastPresence = DateTime.Now;
        /// <summary>
        /// With 5000 ms, a device is declared absent after 3 × 5000 = 15000 ms without a matching
        /// presence reply.
        /// </summary>
        private ThreadTimer _timerCheckPresence = new ThreadTimer() { Interval = 5000 };

        /// <summary>
        /// Retries Init every 15 s while UpdateAvailability keeps it enabled.
        /// </summary>
        protected ThreadTimer _reInit = new ThreadTimer() { Interval = 15000 };
        /// <summary>
        /// One-shot: its tick disables it and re-evaluates availability 3 s after an Init that
        /// asked for a delayed finish.
        /// </summary>
        protected ThreadTimer _timerFinishInit = new ThreadTimer() { Interval = 3000 };

        /// <summary>
        /// Create calls this through Activator with one string argument, so each mapped subclass
        /// needs a constructor that accepts one.
        /// </summary>
        public Device(string connectionString)
        {
            ConnectionString = connectionString;
        }
        public Device() { }

        /// <summary>
        /// Called by CreateDeviceFunction for every real function, and for simulated types that
        /// have no built-in simulation class (simulation is then true).
        /// </summary>
        protected abstract DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation);

        internal event MessageReceivedDelegate MessageReceived;
        internal event AvailabilityChangedDelegate AvailabilityChanged;

        /// <summary>
        /// Example: Create(4, DeviceTypeEnum.Tiris, cs, flank) builds a Device_Tiris from cs, gives
        /// it Settings if its constructor made none, and returns it uninitialised; an unmapped type
        /// gives null.
        /// </summary>
        public static Device Create(int deviceId, DeviceTypeEnum type, string connectionString, DeviceFlankDetectionEnum FlankDetection)
        {
            // Find matching device
            if (!_dictionaryDeviceTypes.ContainsKey(type))
            {
                return null;
            }

            // Create and initialize device
            Device device = (Device)Activator.CreateInstance(_dictionaryDeviceTypes[type], connectionString);
            // A subclass constructor may already have filled in Settings; those are kept and only
            // FlankDetection is overwritten.
            if (device.Settings == null)
            {
                device.Settings = new DeviceSettings();
            }
            device.DeviceId = deviceId;
            // Set again here because a subclass constructor may not store the argument.
            device.ConnectionString = connectionString;
            device.IsInitiated = false;
            device.Settings.FlankDetection = FlankDetection;
            device.Type = type;

            return device;
        }

        /// <summary>
        /// Reads the DeviceFunctionAttribute on the mapped class whose DeviceFunction matches and
        /// returns its IndexCount, or 0 when the type or attribute is missing.
        /// </summary>
        public static Int32 GetDeviceFunctionIndexCount(DeviceTypeEnum deviceType, DeviceFunctionTypeEnum deviceFunction)
        {
            Int32 count = 0;
            if (!_dictionaryDeviceTypes.ContainsKey(deviceType))
            {
                return count;
            }

            DeviceFunctionAttribute deviceFunctionAttribute = Attribute.GetCustomAttributes(_dictionaryDeviceTypes[deviceType], typeof(DeviceFunctionAttribute)).Where(x => (x as DeviceFunctionAttribute).DeviceFunction == deviceFunction).FirstOrDefault() as DeviceFunctionAttribute;
            if (deviceFunctionAttribute != null)
            {
                count = deviceFunctionAttribute.IndexCount;
            }

            return count;
        }

        public static Int32 GetDeviceFunctionBusCount(DeviceTypeEnum deviceType)
        {
            Int32 count = 0;
            if (!_dictionaryDeviceTypes.ContainsKey(deviceType))
            {
                return count;
            }

            // Takes the first DeviceFunctionAttribute found on the class, whatever its function,
            // and returns its BusCount, or 0.
            DeviceFunctionAttribute deviceFunctionAttribute = Attribute.GetCustomAttributes(_dictionaryDeviceTypes[deviceType], typeof(DeviceFunctionAttribute)).FirstOrDefault() as DeviceFunctionAttribute;
            if (deviceFunctionAttribute != null)
            {
                count = deviceFunctionAttribute.BusCount;
            }

            return count;
        }

        /// <summary>
        /// Returns the cached function for the same type, bus, index and POS function. The
        /// simulation flag is not part of that key, so a repeated call returns the first instance
        /// whatever flag it passes.
        /// </summary>
        public virtual DeviceFunction InitDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation, byte busId = 0)
        {
            DeviceFunction deviceFunction = _deviceFunctions.Where(f => f.Type == type && f.BusId == busId && f.Index == index && f.PosFunction == posFunction).FirstOrDefault();
            if (deviceFunction == null)
            {
                deviceFunction = CreateDeviceFunction(posFunction, type, index, simulation, busId);
                _deviceFunctions.Add(deviceFunction);
            }

            return deviceFunction;
        }

        /// <summary>
        /// Drops data silently when there is no port and with only a debug log when it is
        /// disconnected. Otherwise it encodes through DeviceProtocol, if set, before sending.
        /// </summary>
        public void Send(byte[] data)
        {
            if (DataPort == null)
            {
                return;
            }

            if (!DataPort.IsConnected)
            {
                DebugLog.LogDebug(String.Format("Send: {0} IsConnected=false", DataPort.ConnectionString.ToString()));
                return;
            }

            if (DeviceProtocol != null)
            {
                data = DeviceProtocol.Encode(data);
            }
            DataPort.Send(data);
        }
        
        /// <summary>
        /// Stops all three timers so no further presence polls or re-inits are scheduled, then
        /// closes the port if open; the event subscriptions remain.
        /// </summary>
        public void Dispose()
        {
            _timerCheckPresence.Enabled = false;
            _reInit.Enabled = false;
            _timerFinishInit.Enabled = false;
            if (DataPort != null && DataPort.IsOpen)
            {
                DataPort.Close();
            }
        }
        #region Device Init
        /// <summary>
        /// Resets the presence flag and clears init. If _Init returns true, _timerFinishInit
        /// re-checks availability after 3 s. The immediate UpdateAvailability usually reports
        /// NoInitResponse until a reply arrives.
        /// </summary>
        public void Init()
        {
            IsPresent = true;
            IsInitiated = false;
            if (_Init())
            {
                // Process with a small delay because device would not make sure that the init answers a presence
                _timerFinishInit.Enabled = true;
            }
            UpdateAvailability();
        }
        public void HardReset()
        {
            if (Settings != null && Settings.HardResetCmd != null && Settings.HardResetCmd.Length > 0)
            {
                // Goes through Send, so nothing is sent when the port is absent or disconnected.
                Send(Settings.HardResetCmd);
                DebugLog.LogDebug(String.Format("Device: {0} send hardreset", ConnectionString));
            }
        }
        
        public void PollTopTransponder(IdentificationReader.Identification identification)
        {
            // Old identification will be skipped when times out (Processing on next identification)
            if (Settings != null && Settings.PollTopTransponderCmd != null && Settings.PollTopTransponderCmd.Length > 0)
            {
                // A null identification still sends the poll but leaves the earlier
                // _identificationProcessed and its timestamp unchanged.
                if (identification != null)
                {
                    _identificationProcessed = identification;
                    _identificationProcessed.TimeStamp = DateTime.Now;
                }
                Send(Settings.PollTopTransponderCmd);
            }
        }

        /// <summary>
        /// Default accepts any message, so the first message received after Init marks the device
        /// initiated.
        /// </summary>
        public virtual bool CheckMessageForInit(byte[] message)
        {
            return true; // Default is checked. Override when debvice does not betray his presence.
        }

        /// <summary>
        /// Force device to configure initialize
        /// </summary>
        protected virtual bool _Init()
        {
            // Default marks the device initiated at once and returns false, so Init does not start
            // the delayed finish timer.
            IsInitiated = true;
            return false;
        }
        
        /// <summary>
        /// Does nothing once a DataPort exists. Handlers are attached before Initialize and Open so
        /// no early data or connection change is missed.
        /// </summary>
        protected virtual void InitDataPort(DeviceProtocol protocol, DataPort.DataPortSettings settings)
        {
            if (DataPort == null)
            {
                DataPort = DataPort.Create(ConnectionString);
                if (DataPort != null)
                {
                    DataPort.DataReceived += OnMessageComplete;
                    DataPort.ConnectedChanged += DataPortConnectedChanged;
                    DataPort.Initialize(ConnectionString, settings);
                }

                // Stored before Open so data received right after opening is decoded. It is stored
                // even when DataPort.Create gave null, in which case availability becomes
                // NotConnected.
                DeviceProtocol = protocol;
                DataPort?.Open(true);
                UpdateAvailability();
            }
        }

        /// <summary>
        /// Handlers are subscribed here, but the presence timer is hooked only when a detect
        /// command exists; without one it never ticks.
        /// </summary>
        protected void InitDeviceCommands(DeviceSettings settings)
        {
            // Open DeviceCommands (after Data Port is opened)
            Settings = settings;

            // Check presence when device supports it
            if (Settings != null && Settings.DetectPresenceCmd != null && Settings.DetectPresenceCmd.Length > 0)
            {
                _timerCheckPresence.Tick += _timerCheckPresence_Tick;
                _timerCheckPresence.Enabled = true;
            }

            if (_timerFinishInit != null)
            {
                _timerFinishInit.Tick += _timerFinishInit_Tick;
            }
            if (_reInit != null)
            {
                _reInit.Tick += _reInit_Tick;
            }
        }

        /// <summary>
        /// Availability is refreshed first so a disconnect shows as NotConnected; a reconnect then
        /// restarts Init.
        /// </summary>
        protected void DataPortConnectedChanged(bool connected)
        {
            UpdateAvailability();
            if (connected)
            {
                Init();
            }
        }
        #endregion

        #region Device Update Status

        #region Event Handlers
        /// <summary>
        /// Example with a 5000 ms interval: last reply at t=0 s, tick at t=15 s finds 0 + 15000 ms
        /// ≤ now, so IsPresent is cleared and the device goes NotPresent.
        /// </summary>
        private void _timerCheckPresence_Tick(object sender, EventArgs e)
        {
            // Check reply when device supports presence
            if (Settings != null && Settings.DetectPresenceReply != null && Settings.DetectPresenceReply.Length > 0)
            {
                DateTime timeNow = DateTime.Now;
                // Restarts Init when presence was already lost.
                if (!IsPresent)
                {
                    Init();
                }
                else if (DataPort.IsConnected && DateTime.Compare(_timestampLastPresence.AddMilliseconds(_timerCheckPresence.Interval * 3), timeNow) <= 0)
                {
                    IsPresent = false;
                    UpdateAvailability();
                }
            }

            // Send detection only when connected
            if (DataPort == null || !DataPort.IsConnected)
            {
                return;
            }

            // Check detection command is available
            if (Settings == null)
            {
                return;
            }
            byte[] detectionCommand = Settings.DetectPresenceCmd;
            if (detectionCommand == null || detectionCommand.Length <= 0)
            {
                return;
            }

            // Send detection
            Send(detectionCommand);
        }

        /// <summary>
        /// Disables itself first so it acts as a one-shot.
        /// </summary>
        private void _timerFinishInit_Tick(object sender, EventArgs e)
        {
            _timerFinishInit.Enabled = false;
            UpdateAvailability();
        }
        private void _reInit_Tick(object sender, EventArgs e)
        {
            // Reading Availability may itself call UpdateAvailability when the state is still
            // Unknown.
            DebugLog.LogDebug("_reInit_Tick Availability" + Availability.ToString());
            if ((Availability == AvailableEnum.NoInitResponse) || (Availability == AvailableEnum.NotPresent))
            {
                Init();
            }
        }
        #endregion

        /// <summary>
        /// Runs on every decoded message before subscribers see it. Example: a 2-byte
        /// DetectPresenceReply matches any message of at least 2 bytes whose first 2 bytes are
        /// equal to it. Shorter messages are ignored.
        /// </summary>
        private void CheckSpecialMessage(byte[] message)
        {
            // Check for Initialization
            if (!IsInitiated)
            {
                if (CheckMessageForInit(message))
                {
                    // First accepted message after Init completes initialisation and re-evaluates
                    // availability, which can move straight to Available.
                    IsInitiated = true;
                    UpdateAvailability();
                }
            }

            // Check for Presence
            if (Settings != null && Settings.DetectPresenceReply != null && Settings.DetectPresenceReply.Length > 0)
            {
                if (message == null || message.Length < Settings.DetectPresenceReply.Length)
                {
                    return;
                }
                byte[] requiredPresence = new byte[Settings.DetectPresenceReply.Length];
                Buffer.BlockCopy(message, 0, requiredPresence, 0, Settings.DetectPresenceReply.Length);
                if (requiredPresence.SequenceEqual(Settings.DetectPresenceReply))
                {
                    _timestampLastPresence = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Splits received data through the protocol, which may return several messages per chunk.
        /// CheckSpecialMessage runs only when MessageReceived has a subscriber, so without one,
        /// init replies and presence replies are not detected.
        /// </summary>
        protected virtual void OnMessageComplete(byte[] receivedData)
        {
            if (DeviceProtocol != null)
            {
                // Interpret protocol message. It is possible to get multiple messages
                var messages = DeviceProtocol.InterpretMessage(receivedData);
                foreach (var message in messages)
                {
                    // Post message
                    if (MessageReceived != null)
                    {
                        CheckSpecialMessage(message);
                        MessageReceived(message);
                    }
                }
            }
            else if (MessageReceived != null)
            {
                // Post message
                CheckSpecialMessage(receivedData);
                MessageReceived(receivedData);
            }
        }
        #endregion

        #region Device Functions
        /// <summary>Create the correct device function object</summary>
        private DeviceFunction CreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation, byte busId = 0)
        {
            // Simulation types with a built-in class are returned without calling the subclass;
            // any other type falls through to OnCreateDeviceFunction with simulation true.
            if (simulation)
            {
                switch (type)
                {
                    case DeviceFunctionTypeEnum.Output:
                        return new SimulationOutput(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.Input:
                        return new SimulationInput(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.IdentificationReader:
                        return new SimulationIdentificationReader(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.ReceiptPrinter:
                        return new SimulationReceiptPrinter(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.LineDisplay:
                        return new SimulationLineDisplay(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.CashDrawer:
                        return new SimulationCashDrawer(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.TenderUnit:
                        return new SimulationPaymentUnit(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.WindowsPrinter:
                    // All printer-like function types share one simulated printer class.
                    case DeviceFunctionTypeEnum.GiftcardPrinter:
                    case DeviceFunctionTypeEnum.LabelPrinter:
                    case DeviceFunctionTypeEnum.WristbandPrinter:
                        return new SimulationWindowsPrinter(posFunction, type, this, index);
                    case DeviceFunctionTypeEnum.Webcam:
                        return new SimulationWebcam(posFunction, type, this, index);
                }
            }

            DeviceFunction deviceFunction = OnCreateDeviceFunction(posFunction, type, index, simulation);
            // Only functions of Chiplock devices take the requested bus id; others keep the bus id
            // OnCreateDeviceFunction gave them, so a lookup with a non-zero busId won't find them
            // in the cache.
            if (deviceFunction.Device is Device_ChiplockBase)
            {
                deviceFunction.BusId = busId;
            }
            return deviceFunction;
        }
        #endregion
    }
}
