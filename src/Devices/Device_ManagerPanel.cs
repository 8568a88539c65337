/*
 * Sets up a manager panel on a serial port, using the login protocol at 38400 baud without flow
 * control, and opens the port in the constructor. Its only device function is a
 * ManagerPanel_IxsaRix, and no DeviceSettings commands are loaded for it.
 */
using System;

using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.ManagerPanel, DeviceTypeEnum.ManagerPanel, 1, 0)]

    public class Device_ManagerPanel : Device
        {
        public Device_ManagerPanel(string connectionString)
            : base(connectionString)
            {

            // No InitDeviceCommands call follows, so this device has no presence or reset
            // commands.
            InitDataPort(new DeviceProtocol_Login(), 
                new DataPort.DataPortSettings
                {
                    Baudrate = 38400,
                    DataBits = 8,
                    Parity = System.IO.Ports.Parity.None,
                    StopBits = System.IO.Ports.StopBits.None,
                    FlowControl = false,
                });
            // Opened right after the port is set up. The null check skips the call if no port was
            // created.
            DataPort?.Open(true);
            }


        /// <summary>
        /// Any type other than ManagerPanel throws NotImplementedException.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            DeviceFunction res = null;
            switch (type)
                {
                case DeviceFunctionTypeEnum.ManagerPanel:
                    res = new ManagerPanel_IxsaRix(this, posFunction, index, simulation);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device function type {0} not (yet) supported by ManagerPanel", type.ToString()));
                }
            return res;
            }

        }
    }
