/*
 * Sets up a serial input/output module. The constructor installs the login protocol at 38400 baud
 * without flow control and loads presence and hard-reset commands, but leaves the port closed.
 * Init sends a configuration request and reports success at once, and CheckMessageForInit
 * recognises the reply by its second byte. The factory builds only login-based outputs and inputs.
 */
using System.IO.Ports;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.Output, DeviceTypeEnum.InputOutputModule, 4, 0)]
    [DeviceFunction(DeviceFunctionTypeEnum.Input, DeviceTypeEnum.InputOutputModule, 4, 0)]
    public class Device_InputOutputModule : Device
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        public Device_InputOutputModule(string connectionString)
            : base(connectionString)
            {
            // Flow control is off here, unlike on the display modules.
            InitDataPort(new DeviceProtocol_Login(), 
                new DataPort.DataPortSettings
                {
                    Baudrate = 38400,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.None,
                    FlowControl = false
                });

            // No PollTopTransponderCmd is set; only presence detection and hard reset are
            // configured.
            DeviceSettings settings = new DeviceSettings();
            settings.DetectPresenceCmd = new byte[] { 0xFF, 0x03 };
            settings.DetectPresenceReply = new byte[] { 0xFF, 0x04 };
            settings.HardResetCmd = new byte[] { 0xFF, 0xFD };
            InitDeviceCommands(settings);

            }

        /// <summary>
        /// Builds login outputs and inputs; every other type throws NotImplementedException.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            DeviceFunction res = null;
            switch (type)
                {
                case DeviceFunctionTypeEnum.Output:
                    res = new Output_Login(this, posFunction, index, simulation);
                    break;
                case DeviceFunctionTypeEnum.Input:
                    res = new Input_Login(this, posFunction, index, simulation);
                    break;
                default:
                    throw new System.NotImplementedException(string.Format("Device function type {0} not (yet) supported by InputOutputmodule", type.ToString()));
                }
            return res;
            }

        /// <summary>
        /// Request module configuration
        /// </summary>
        /// <returns></returns>
        protected override bool _Init()
            {
            Send( new byte[] { 0xFF, 0x05 });   // KeypadModule request for channel address, number of channels & module revision
            // Returns true straight after sending, without waiting for an answer; the reply is
            // matched later by CheckMessageForInit.
            return true;
            }


        /// <summary>
        /// True for a message of at least three bytes whose second byte is 0x06. For example,
        /// {0xFF, 0x06, 0x10} matches, while {0xFF, 0x06} fails on length. The length test runs
        /// first, so a short message never reaches the index.
        /// </summary>
        public override bool CheckMessageForInit(byte[] e)
            {
            return (e.Length >= 3 && e[1] == 0x06);
            }


        }
    }
