/*
 * Switches one device output by sending a value and a mask in which only the bit numbered Index is
 * set.
 */
using System;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class Output_Login : Output
    {
        public Output_Login(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) : base(parent, posFunction, index, simulation)
        {

        }
        protected override void _SetOutput(bool newValue)
        {
            var outputValue = (byte)0x00;
            var outputMask = (byte)0x00;

            if (newValue)
            {
                outputValue = (byte)(1 << Index);
            }

            // Example: Index 3 sends mask 0x08 with value 0x08 to switch on or 0x00 to switch off;
            // from Index 8 up, the byte cast leaves the mask zero.
            outputMask = (byte)(1 << Index);
            Device.Send(new byte[] { 0xff, 0x07, outputValue, outputMask });
        }
    }
}
