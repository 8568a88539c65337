/*
 * Sets up a Mifare display module on a serial port. The constructor installs the login protocol
 * and port settings, loads the command bytes for presence detection, top transponder polling and
 * hard reset, and then opens the port. Function requests go to the factory, which pairs the login
 * line display, output and input with a display-module identification reader of type MIFARE.
 */
using System.IO.Ports;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.LineDisplay, DeviceTypeEnum.DisplayModuleMifare, 1, 0)]
    [DeviceFunction(DeviceFunctionTypeEnum.IdentificationReader, DeviceTypeEnum.DisplayModuleMifare, 1, 0)]
    [DeviceFunction(DeviceFunctionTypeEnum.Output, DeviceTypeEnum.DisplayModuleMifare, 1, 0 )]
    [DeviceFunction(DeviceFunctionTypeEnum.Input, DeviceTypeEnum.DisplayModuleMifare, 1, 0 )]
    public class Device_DisplayModuleMifare : Device_DisplayModuleBase
        {
        #region Constructor
        public Device_DisplayModuleMifare(string connectionString)
            : base(connectionString)
            {
            // 38400 baud, 8 data bits and no parity, with flow control on.
            InitDataPort(new DeviceProtocol_Login(), 
                new DataPort.DataPortSettings
                {
                    Baudrate = 38400,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.None,
                    FlowControl = true,
                });

            // Of the display modules here, only this one sets DiscardIdentificationTimeout; the
            // others keep the DeviceSettings default.
            DeviceSettings settings = new DeviceSettings();
            settings.DetectPresenceCmd = new byte[] { 0xFF, 0x03 };
            settings.DetectPresenceReply = new byte[] { 0xFF, 0x04 };
            settings.PollTopTransponderCmd = new byte[] { 0xFF, 0x14 };
            settings.HardResetCmd = new byte[] { 0xFF, 0xFD };
            settings.DiscardIdentificationTimeout = 500;
            InitDeviceCommands(settings);

            // Opening comes last, after protocol, port settings and commands are all in place. The
            // null check skips opening when InitDataPort left no port.
            DataPort?.Open(true);
            }

        #endregion

        #region Create the device functions for this DisplayModule


        /// <summary>
        /// Builds only the four types named in the attributes; any other type throws
        /// NotImplementedException.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            DeviceFunction res = null;
            switch (type)
                {
                case DeviceFunctionTypeEnum.IdentificationReader:
                    res = new IdentificationReader_DisplayModule(this, posFunction, index, simulation, IdentificationReader.IdentificationReaderTypeEnum.MIFARE);
                    break;
                case DeviceFunctionTypeEnum.LineDisplay:
                    res = new LineDisplay_Login(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.Output:
                    res = new Output_Login(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.Input:
                    res = new Input_Login(this, posFunction, index, simulation);
                    break;
                default:
                    throw new System.NotImplementedException(string.Format("Device function type {0} not (yet) supported by Displaymodule Tiris 3 antennas", type.ToString()));
                }
            return res;
            }
        #endregion
        }
    }
