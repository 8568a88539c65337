/*
 * Device for the MetrologicQuantumT identification reader type on a 9600 baud, 8N1 port without
 * flow control, whose incoming data is framed by 0x02 and 0x03 through the start/stop protocol,
 * which returns only the bytes between them. The constructor also sets the presence command before
 * any function exists.
 */
using System;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using System.IO.Ports;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.IdentificationReader, DeviceTypeEnum.MetrologicQuantumT, 1, 0)]
    public class Device_MetrologicQuantumT : Device
    {
        public Device_MetrologicQuantumT(string connectionString)
            : base(connectionString)
        {
            this.InitDataPort(new DeviceProtocol_StartStop()
            {
                IncomingStartByte = 0x02,
                IncomingStopByte = 0x03
            },
            new DataPort.DataPortSettings()
            {
                Baudrate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                FlowControl = false
            });

            DeviceSettings deviceSettings = new DeviceSettings();

            deviceSettings.DetectPresenceCmd = new byte[] { 0x20 };

            this.InitDeviceCommands(deviceSettings);
        }

        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            // Any type other than IdentificationReader is rejected, and the reader always gets
            // index 0, whatever index is passed.
            if (type != DeviceFunctionTypeEnum.IdentificationReader)
            {
                throw new ArgumentException(string.Format("Invalid value of argument 'type': {0}", type));
            }
            return new IdentificationReader_MetrologicQuantumT(this, posFunction, 0, simulation);
        }
    }
}
