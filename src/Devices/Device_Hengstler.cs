/*
 * Device registered as a receipt printer for the DigiPrintTransaction type, on a port at 115200
 * baud, 8N1, without flow control and with no framing protocol passed. OnCreateDeviceFunction
 * returns a Hengstler receipt printer for any requested type or function, always at index 0.
 */
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using System.IO.Ports;
using GaldaRex.Gpl;
using System.Threading;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter, DeviceTypeEnum.DigiPrintTransaction, 1, 0)]

    public class Device_Hengstler : Device
    {
        /// <summary>
        /// Internal, so code elsewhere in the assembly can wait on or signal it; it starts
        /// unsignaled.
        /// </summary>
        internal AutoResetEvent _ResetEvent = new AutoResetEvent(false);

        public Device_Hengstler(string connectionString)
            : base(connectionString)
        {
            InitDataPort(null, new DataPort.DataPortSettings()
            {
                Baudrate = 115200,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                FlowControl = false
            });
        }
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            return new ReceiptPrinter_Hengstler(this, posFunction, 0, simulation);
        }
    }
}
