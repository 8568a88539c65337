/*
 * Exposes a Zebra wristband printer as a device: the attribute registers it for the wristband
 * printer function, and creating that function yields a ZebraWristbandPrinter bound to this
 * device.
 */
using System;
using System.Xml.Serialization;
using System.Timers;
using System.ServiceModel;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunction(DeviceFunctionTypeEnum.Wristband_Printer, DeviceTypeEnum.WRISTBAND_PRINTER_ZEBRA, 1, 0)]
    public class Device_ZebraWristbandPrinter : Device
    {
        public Device_ZebraWristbandPrinter(string connectionString) :
            base(connectionString)
        {

        }

        /// <summary>
        /// The device, POS function, index and simulation flag are passed straight to the new
        /// function object, so each created function keeps a reference back to this device.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            if (type == DeviceFunctionTypeEnum.Wristband_Printer)
            {
                return new ZebraWristbandPrinter(this, posFunction, index, simulation);
            }

            // Any other function type throws instead of returning null, so a configuration that
            // asks this device for a different function fails when the function is created.
            throw new NotImplementedException(String.Format("Device function type {0} not (yet) supported by wristband printer device", type));
        }
    }
}
