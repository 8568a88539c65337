/*
 * Declares a Chiplock bus module whose attributes register identification reader, input, output,
 * LED indicator and line display functions. All of them are built by the base class's VCBus
 * factory.
 */
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.IdentificationReader, DeviceTypeEnum.Chiplock_MifareTiris, 1, 0xFF)]
    [DeviceFunction(DeviceFunctionTypeEnum.Input, DeviceTypeEnum.Chiplock_MifareTiris, 1, 0xFF)]
    [DeviceFunction(DeviceFunctionTypeEnum.Output, DeviceTypeEnum.Chiplock_MifareTiris, 1, 0xFF)]
    [DeviceFunction(DeviceFunctionTypeEnum.LedIndicator, DeviceTypeEnum.Chiplock_MifareTiris, 1, 0xFF)]
    [DeviceFunction(DeviceFunctionTypeEnum.LineDisplay, DeviceTypeEnum.Chiplock_MifareTiris, 1, 0xFF)]

    public class Device_ChiplockMifareTiris : Device_ChiplockBase
        {
        /// <summary>
        /// Does no setup itself. Port access and messaging depend on a later AddToBus call.
        /// </summary>
        public Device_ChiplockMifareTiris(string connectionString) : base(connectionString)
            {

            }
        }
    }
