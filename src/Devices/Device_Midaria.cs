/*
 * Device for the Midaria payment unit type on a port at 9600 baud with 7 data bits and even
 * parity, using the Midaria protocol with 0x02/0x03 framing and EOT, ENQ, ACK and NAK control
 * bytes. Each created payment function is subscribed to the protocol's SendSignal event, so the
 * ACK and NAK answers the protocol decides on are handed to that function.
 */
using System;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;

using GaldaRex.Gpl;
using System.IO.Ports;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.PaymentUnit, DeviceTypeEnum.Midaria, 1, 0)]
    public class Device_Midaria : Device
    {
        public Device_Midaria(string connectionString)
            : base(connectionString)
        {
            InitDataPort(new DeviceProtocol_Midaria()
                {
                    OutgoingStartByte = 0x02,
                    OutgoingStopByte = 0x03,
                    IncomingStartByte = 0x02,
                    IncomingStopByte = 0x03,
                    EndOfTransmission = 0x04,
                    Enquiry = 0x05,
                    Acknowledge = 0x06,
                    NegativeAcknowledge = 0x15,
                }, new DataPort.DataPortSettings()
            {
                Baudrate = 9600,
                DataBits = 7,
                Parity = Parity.Even,
                StopBits = StopBits.One,
                FlowControl = false
            });
        }

        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            if (type != DeviceFunctionTypeEnum.PaymentUnit)
            {
                throw new ArgumentException(string.Format("Invalid value of argument 'type': {0}", type));
            }

            PaymentUnit_Midaria function = new PaymentUnit_Midaria(this, posFunction, index, simulation);
            // The as-cast gives null when DeviceProtocol is not a DeviceProtocol_Midaria, and then
            // no subscription is made. Each call adds one more handler, so with several functions
            // every one receives each signal.
            DeviceProtocol_Midaria deviceProtocol = this.DeviceProtocol as DeviceProtocol_Midaria;
            if (deviceProtocol != null)
            {
                deviceProtocol.SendSignal += new DeviceProtocol_Midaria.SendSignalDelegate(function.SendSignal);
            }
            return function;
        }
    }
}
