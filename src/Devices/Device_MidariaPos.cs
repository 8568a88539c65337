/*
 * Device for the MidariaPOS payment unit type. Its constructor sets up no data port or protocol,
 * and OnCreateDeviceFunction only checks the type and returns a PaymentUnit_MidariaPos with the
 * index passed in.
 */
using System;

using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using System.IO.Ports;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.PaymentUnit, DeviceTypeEnum.MidariaPOS, 1, 0)]
    public class Device_MidariaPos : Device
    {
        #region Constructors

        public Device_MidariaPos(string connectionString)
            : base(connectionString)
        {
        }

        #endregion

        #region Device

        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            // Any type other than PaymentUnit throws an ArgumentException before a function is
            // built.
            if (type != DeviceFunctionTypeEnum.PaymentUnit)
            {
                throw new ArgumentException(string.Format("Invalid value of argument 'type': {0}", type));
            }
            return new PaymentUnit_MidariaPos(this, posFunction, index, simulation);
        }


        #endregion
    }
}
