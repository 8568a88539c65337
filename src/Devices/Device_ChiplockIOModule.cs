/*
 * Declares a Chiplock bus module whose attributes register Output and Input functions, with all
 * behaviour inherited from Device_ChiplockBase.
 */
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.Output, DeviceTypeEnum.Chiplock_IOModule, 12, 0xFF)]
    [DeviceFunction(DeviceFunctionTypeEnum.Input, DeviceTypeEnum.Chiplock_IOModule, 12, 0xFF)]

    public class Device_ChiplockIOModule : Device_ChiplockBase
        {
        /// <summary>
        /// Passes the connection string to the base only; the module reaches hardware once AddToBus
        /// links it to a bus.
        /// </summary>
        public Device_ChiplockIOModule(string connectionString) : base(connectionString)
            {

            }
        }
    }
