/*
 * Marks a device function class with the function type, device type, index count and bus count it
 * supports. AllowMultiple lets one class carry several of these declarations, and the values can
 * only be set by the constructor.
 */
using System;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Attribute class for symbolizing a device function attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DeviceFunctionAttribute : Attribute
    {
        /// <summary>
        /// busCount defaults to 0 when it is left out.
        /// </summary>
        public DeviceFunctionAttribute(DeviceFunctionTypeEnum deviceFunction, DeviceTypeEnum deviceType, int indexCount, int busCount = 0)
        {
            DeviceFunction = deviceFunction;
            DeviceType = deviceType;
            IndexCount = indexCount;
            BusCount = busCount;
        }
        public DeviceFunctionTypeEnum DeviceFunction { get; private set; }

        public DeviceTypeEnum DeviceType { get; private set; }

        public int IndexCount { get; private set; }

        public int BusCount { get; private set; }
    }
}
