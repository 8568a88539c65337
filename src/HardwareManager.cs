/*
 * Keeps a process-wide registry of hardware devices and hands out their device functions, creating
 * a device the first time its id is requested. InitDeviceFunction first looks the device up by id
 * in _devices. Otherwise it checks that the connection string and bus id are unused, builds the
 * device through Device.Create and registers it; chip-locker devices are also attached to a bus
 * object shared per address and port. The POS function is then translated to a device function
 * type through PosFunctionMap and passed to the device. Reflection over the executing assembly
 * lists concrete Device subclasses and the function attributes they carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using GaldaRex.Model.Resources;

namespace GaldaRex.Hardware
{
    public static class HardwareManager
    {
        #region .: Private & therefore static parameters :.

        /// <summary>
        /// Devices created so far, searched by DeviceId; nothing in this class removes a device
        /// once it is added.
        /// </summary>
        private static List<Device> _devices = new List<Device>();
        /// <summary>
        /// Chip-lock buses keyed by "address:port", built from the trimmed address, so chip lockers
        /// on the same endpoint share one bus whatever their bus id.
        /// </summary>
        private static Dictionary<string, VC_ChipLock_Bus> VC_ChipLock_Busses = new Dictionary<string, VC_ChipLock_Bus>();

        /// <summary>
        /// Translates each POS function to the device function type requested from the device;
        /// several POS functions share one type, and Mask maps to None. A POS function missing here
        /// makes InitDeviceFunction fail with KeyNotFoundException at the indexer lookup.
        /// </summary>
        public static Dictionary<PosFunctionConfig.PosFunctionEnum, PosFunctionConfig.DeviceFunctionTypeEnum> PosFunctionMap =
            new Dictionary<PosFunctionConfig.PosFunctionEnum, PosFunctionConfig.DeviceFunctionTypeEnum>()
            {
                {PosFunctionConfig.PosFunctionEnum.Mask, PosFunctionConfig.DeviceFunctionTypeEnum.None},
                {PosFunctionConfig.PosFunctionEnum.Barcode, PosFunctionConfig.DeviceFunctionTypeEnum.Barcode},
                {PosFunctionConfig.PosFunctionEnum.Camera, PosFunctionConfig.DeviceFunctionTypeEnum.Camera},
                {PosFunctionConfig.PosFunctionEnum.CardReader, PosFunctionConfig.DeviceFunctionTypeEnum.RFIDCard},
                {PosFunctionConfig.PosFunctionEnum.Printer, PosFunctionConfig.DeviceFunctionTypeEnum.RFIDCard},
                {PosFunctionConfig.PosFunctionEnum.Pinpad, PosFunctionConfig.DeviceFunctionTypeEnum.RFIDCard},
                {PosFunctionConfig.PosFunctionEnum.Locker, PosFunctionConfig.DeviceFunctionTypeEnum.Locker},
                {PosFunctionConfig.PosFunctionEnum.WeightLocker, PosFunctionConfig.DeviceFunctionTypeEnum.WeightLocker},
                {PosFunctionConfig.PosFunctionEnum.ChipLocker, PosFunctionConfig.DeviceFunctionTypeEnum.ChipLocker},
                {PosFunctionConfig.PosFunctionEnum.Barcode2, PosFunctionConfig.DeviceFunctionTypeEnum.Barcode2},
                {PosFunctionConfig.PosFunctionEnum.MotorTopDispenser, PosFunctionConfig.DeviceFunctionTypeEnum.Dispenser},
                {PosFunctionConfig.PosFunctionEnum.Dispense, PosFunctionConfig.DeviceFunctionTypeEnum.Dispense},
                {PosFunctionConfig.PosFunctionEnum.CameraFinger, PosFunctionConfig.DeviceFunctionTypeEnum.CameraFinger},
                {PosFunctionConfig.PosFunctionEnum.LEDSpin, PosFunctionConfig.DeviceFunctionTypeEnum.Communicator},
                {PosFunctionConfig.PosFunctionEnum.CameraFace, PosFunctionConfig.DeviceFunctionTypeEnum.Communicator},
                {PosFunctionConfig.PosFunctionEnum.Battery, PosFunctionConfig.DeviceFunctionTypeEnum.Communicator},
                {PosFunctionConfig.PosFunctionEnum.Printer_2, PosFunctionConfig.DeviceFunctionTypeEnum.InputKeypad},
                {PosFunctionConfig.PosFunctionEnum.CardReader_2, PosFunctionConfig.DeviceFunctionTypeEnum.InputKeypad},
                {PosFunctionConfig.PosFunctionEnum.Pinpad_2, PosFunctionConfig.DeviceFunctionTypeEnum.InputKeypad},
                {PosFunctionConfig.PosFunctionEnum.InputKeypad, PosFunctionConfig.DeviceFunctionTypeEnum.InputKeypad},
                {PosFunctionConfig.PosFunctionEnum.CarrierBoard, PosFunctionConfig.DeviceFunctionTypeEnum.Communicator},
                {PosFunctionConfig.PosFunctionEnum.DispenseBezel, PosFunctionConfig.DeviceFunctionTypeEnum.DispenseBezel},
                {PosFunctionConfig.PosFunctionEnum.MoneyChanger, PosFunctionConfig.DeviceFunctionTypeEnum.MoneyChanger},
                {PosFunctionConfig.PosFunctionEnum.PaymentTerminal, PosFunctionConfig.DeviceFunctionTypeEnum.PaymentUnit},
                {PosFunctionConfig.PosFunctionEnum.Extension, PosFunctionConfig.DeviceFunctionTypeEnum.Extension},
                {PosFunctionConfig.PosFunctionEnum.LineDisplay, PosFunctionConfig.DeviceFunctionTypeEnum.LineDisplay},
                {PosFunctionConfig.PosFunctionEnum.CashDrawer, PosFunctionConfig.DeviceFunctionTypeEnum.CashDrawer},
                {PosFunctionConfig.PosFunctionEnum.ReceiptPrinter_Comment, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.ReceiptPrinter_Fiscal, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.ReceiptPrinter_NonFiscal, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.ReceiptPrinter_Kitchen, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.Receiptprinter, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.ProductDispenser, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.PowerDispenserFueling, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter},
                {PosFunctionConfig.PosFunctionEnum.LabelPrinter, PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter}
            };

        /// <summary>
        /// Gets a dictionary of DeviceFunctions and all Devices that are capable of performing the specific functions.
        /// </summary>
        public static IDictionary<PosFunctionConfig.DeviceFunctionTypeEnum, List<PosFunctionConfig.DeviceTypeEnum>> DeviceFunctionsWithDevices
        {
            // Rebuilt by reflection on every read, so each caller gets a new dictionary; keys are
            // ordered by the enum's underlying value.
            get
            {
                // Use a sorted dictionary to keep the device functions ordered
                var deviceFunctionWithDeviceType = new SortedDictionary<PosFunctionConfig.DeviceFunctionTypeEnum, List<PosFunctionConfig.DeviceTypeEnum>>();
                foreach (var type in GetDeviceTypes())
                {
                    // A Device class may carry several DeviceFunction attributes and so appear
                    // under several function types; a class with none adds nothing.
                    var deviceFunctions = Attribute.GetCustomAttributes(type, typeof(DeviceFunctions.DeviceFunctionAttribute));
                    foreach (DeviceFunctions.DeviceFunctionAttribute attr in deviceFunctions)
                    {
                        if (!deviceFunctionWithDeviceType.ContainsKey(attr.DeviceFunction))
                        {
                            deviceFunctionWithDeviceType.Add(attr.DeviceFunction, new List<PosFunctionConfig.DeviceTypeEnum>());
                        }
                        // Device types are appended without a duplicate check, so two classes
                        // declaring the same function and type pair list that type twice.
                        deviceFunctionWithDeviceType[attr.DeviceFunction].Add(attr.DeviceType);
                    }
                }
                return deviceFunctionWithDeviceType;
            }
        }
        #endregion

        #region .: Methods :.

        /// <summary>
        /// Returns, as an array, the non-abstract classes of this assembly that derive from Device
        /// directly or indirectly.
        /// </summary>
        public static IEnumerable<Type> GetDeviceTypes()
        {
            try
            {
                return (from t in Assembly.GetExecutingAssembly().GetTypes()
                        where t.IsSubclassOf(typeof(Device)) && !t.IsAbstract
                        select t).ToArray();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // A type that fails to load makes GetTypes throw; the loader exceptions are folded
                // into the message so every failing dependency shows up in the single exception
                // raised.
                throw new ApplicationException(string.Format("{0}, LoaderExceptions: {1}", ex.Message,
                    string.Join(", ", ex.LoaderExceptions.Select(e => e.ToString()))));
            }
        }

        #region InitDeviceFunction

        /// <summary>
        /// Returns the function of type T for the given POS function, creating and registering the
        /// device on first use. Returns null when the device type is None. Any failure inside the
        /// try is logged as fatal and rethrown.
        /// </summary>
        public static T InitDeviceFunction<T>(int deviceId, PosFunctionConfig.DeviceTypeEnum deviceType, PosFunctionConfig.PosFunctionEnum posfunction,
            string connectionString, int index, bool simulationMode, DeviceFlankDetectionEnum FlankDetection, byte busId = 0) where T : DeviceFunction
        {
            if (deviceType == PosFunctionConfig.DeviceTypeEnum.None)
                return null;


            // An existing device with this id is reused as is; its type and connection string are
            // not compared with the arguments.
            Device device = _devices.Find(d => d.DeviceId == deviceId);
            DeviceFunction function = null;
            try
            {
                if (device == null)
                {
                    // A new device may not take a connection string that a registered device
                    // already uses on the same bus id. For example, two devices on one string with
                    // bus ids 2 and 3 are both accepted, but with 2 and 2 the second throws.
                    // Strings of a single character skip this check.
                    Device check = !String.IsNullOrEmpty(connectionString) ? _devices.Find(d =>
                    connectionString != null && connectionString.Length > 1 && d.ConnectionString == connectionString && d.BusId == busId) : null;
                    // The message is filled with the connection string and the localized type name
                    // of the device already using it.
                    if (check != null)
                        throw new ApplicationException(GaldaRexResource.Resource("ConnectionStringAlreadyUsed").Replace("{0}", connectionString)
                            .Replace("{1}", GaldaRexResource.Resource(check.Type)));

                    device = Device.Create(deviceId, deviceType, connectionString, FlankDetection);
                    if (deviceType == PosFunctionConfig.DeviceTypeEnum.ChipLocker || deviceType == PosFunctionConfig.DeviceTypeEnum.ChipLocker2)
                    {
                        // For chip lockers the connection string must parse as an address and
                        // port, and that pair becomes the bus key.
                        var ip = DataPorts.ConnectionStringParser.Connection.StringToIpAddressAndPort.Create(connectionString);
                        string busConnectionString = string.Format("{0}:{1}", ip.Address.Trim(), ip.Port);
                        // Only chip lockers get BusId assigned in this method, which is the value
                        // the duplicate check above compares.
                        device.BusId = busId;

                        VC_ChipLock_Bus bus = null;
                        if (VC_ChipLock_Busses.ContainsKey(busConnectionString))
                            bus = VC_ChipLock_Busses[busConnectionString];
                        else
                        {
                            // The first device on an endpoint creates the bus with bus
                            // intelligence on and fixed debug settings; later devices reuse it, so
                            // those settings come from that first creation only.
                            bus = new VC_ChipLock_Bus(busConnectionString);

                            bus.BusIntelligenceActive = true;
                            bus.SetDebugSettings(false, 200, true);
                            VC_ChipLock_Busses.Add(busConnectionString, bus);
                        }
                        ((Device_ChiplockBase)device).AddToBus(bus);


                        // Opens the device's data port only when it is not already open.
                        if (!((Device_ChiplockBase)device).DataPort.IsOpen)
                            ((Device_ChiplockBase)device).DataPort.Open(true);
                    }
                    if (device == null)
                        throw new ApplicationException(string.Format("Unable to create device of type {0}", deviceType));

                    // The device is registered before its function is initialised, so if that step
                    // fails it stays in _devices, is not disposed, and is reused by the next call
                    // with this id.
                    _devices.Add(device);
                }

                var DFTypeEnum = PosFunctionMap[posfunction];
                function = device.InitDeviceFunction(posfunction, DFTypeEnum, index, simulationMode, busId);
            }
            catch (Exception ex)
            {
                DebugLog.LogFatal("HardwareManager.InitDeviceFunction - exception occurred: " + ex.ToString());
                // Only a device built in this call and not yet registered is disposed; devices
                // found in or already added to _devices stay alive.
                if (device != null && !_devices.Contains(device))
                    device.Dispose();
                throw ex;
            }

            // The cast runs outside the try, so a function of another type throws
            // InvalidCastException without the fatal log or any disposal; a null function casts to
            // null.
            return (T)function;
        }

        /// <summary>
        /// Unpacks a PosFunctionConfig into the full overload, passing its bus id as well.
        /// </summary>
        public static T InitDeviceFunction<T>(PosFunctionConfig conf) where T : DeviceFunction
        {
            return InitDeviceFunction<T>(conf.DeviceId, conf.DeviceType, conf.PosFunction, conf.ConnectionString, conf.Index, conf.SimulationMode, conf.FlankDetection, conf.BusId);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds the state of one module on a bus: its id, controller type, locker state bytes, and
    /// 16-bit input and alarm words.
    /// </summary>
    public struct BusModule
    {
        public byte ID;
        public CAControllerTYPE Type;
        public byte[] LockerState;
        public UInt16 Inputs;
        public UInt16 Alarm;
        public bool AlarmWasActive;

        /// <summary>
        /// Starts with no locker state, every bit of Inputs and Alarm set and AlarmWasActive true,
        /// rather than zeroed values.
        /// </summary>
        public BusModule(byte id, CAControllerTYPE type)
        {
            ID = id;
            Type = type;
            LockerState = null;
            Inputs = UInt16.MaxValue;
            Alarm = UInt16.MaxValue;
            AlarmWasActive = true;
        }
    }
}
