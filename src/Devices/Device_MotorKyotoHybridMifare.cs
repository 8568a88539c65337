/*
 * Sets up the Mifare variant of the Kyoto hybrid motor reader, with the same Kyoto protocol and
 * 9600 baud 8N1 port settings as the magnetic variant. The byte 122 again serves as the firmware
 * and presence command. This variant differs in giving an empty presence reply and in building its
 * reader with type MIFARE.
 */
using System;

using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.IdentificationReader, DeviceTypeEnum.Motor_Kyoto_HybridMifare, 1, 0)]
    public class Device_MotorKyotoHybridMifare : Device
        {
        public Device_MotorKyotoHybridMifare(string connectionString)
            : base(connectionString)
            {
            InitDataPort(new DeviceProtocol_Kyoto(), new DataPort.DataPortSettings
                {
                    Baudrate = 9600,
                    DataBits = 8,
                    Parity = System.IO.Ports.Parity.None,
                    StopBits = System.IO.Ports.StopBits.One,
                    FlowControl = false
                });


            // DetectPresenceReply is an empty array here, whereas the magnetic variant sets it to
            // 122.
            var defaults = new DeviceSettings
            {
                FirmwareCmd = new byte[] { 122 },
                DetectPresenceCmd = new byte[] { 122 },
                DetectPresenceReply = new byte[] {  }
            };
            InitDeviceCommands(defaults);
            }

        /// <summary>
        /// Accepts only IdentificationReader, throwing ArgumentException for other types. It always
        /// passes index 0, whatever index was requested.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            if (type != DeviceFunctionTypeEnum.IdentificationReader)
                {
                throw new ArgumentException(string.Format("Invalid value of argument 'type': {0}", type));
                }
            return new IdentificationReader_MotorKyotoHybrid(this, posFunction, 0, simulation, IdentificationReader.IdentificationReaderTypeEnum.MIFARE);
            }
        }
    }
