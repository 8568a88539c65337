/*
 * Device for the Webcam_Local video capture type with no data port setup; OnCreateDeviceFunction
 * returns a Webcam_Local function for any requested type, always with index 0, whatever index is
 * passed.
 */
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.VideoCapture, DeviceTypeEnum.Webcam_Local, 1, 0)]
    public class Device_Webcam_Local : Device
    {
        public Device_Webcam_Local(string connectionString)
            : base(connectionString)
        {
        }

        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            return new Webcam_Local(this, posFunction, 0, simulation);
        }
    }
}
