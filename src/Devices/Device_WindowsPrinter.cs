/*
 * Device for the WindowsPrinter type, registered for four receipt printer kinds (comment, fiscal,
 * non-fiscal and kitchen) but with no data port setup. Every request yields a WindowsPrinter
 * function with index 0, with the posFunction passed through.
 */
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.DeviceFunctions;
using System.Net.Sockets;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter_Comment, DeviceTypeEnum.WindowsPrinter, 1, 0)]
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter_Fiscal, DeviceTypeEnum.WindowsPrinter, 1, 0)]
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter_NonFiscal, DeviceTypeEnum.WindowsPrinter, 1, 0)]
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter_Kitchen, DeviceTypeEnum.WindowsPrinter, 1, 0)]
    public class Device_WindowsPrinter : Device
    {
        public Device_WindowsPrinter(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// The type argument is not checked, so any requested type gets a printer function.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            return new WindowsPrinter(this, posFunction, 0, simulation);
        }
    }
}
