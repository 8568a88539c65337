/*
 * Follows one bit of the device's input broadcast (255, 6, bit mask) and raises an input change
 * only when that bit flips.
 */
using System;
using System.Linq;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class Input_Login : Input
    {
        public Input_Login(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) : base(parent, posFunction, index, simulation)
        {
        }

        public override void HandleMessage(Byte[] e)
        {

            if (e.Length >= 3 && e[0] == 0xff && e[1] == 6)
            {
                // Index picks the bit: with Index 2 and e[2] = 0x05, bit 2 is set, so the value is
                // true.
                var value = (e[2] & (1 << this.Index)) > 0;

                if (value != Get())
                {
                    Set(value);
                    NotifyInputChanged(this);
                }
            }
        }
    }
}
