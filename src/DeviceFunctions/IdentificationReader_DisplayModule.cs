/*
 * Turns a card number reported by the display module's reader into an identification event and
 * acknowledges it to the device.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class IdentificationReader_DisplayModule : IdentificationReader
    {
        public IdentificationReader_DisplayModule(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation, IdentificationReaderTypeEnum type) : base(parent, posFunction, index, simulation, type)
        {
        }

        public override void HandleMessage(byte[] e)
        {
            // The frame is 255, 0x15, a length byte, then that many number bytes; a shorter frame
            // or a zero length is ignored and gets no acknowledgement.
            if (e.Length >= 3 && e[0] == 255 && e[1] == 0x15)
            {
                var number = string.Empty;
                var length = e[2];
                if (e.Length >= length + 3 && length > 0)
                {
                    // Bytes are taken last first, two uppercase hex digits each: length 2 with
                    // bytes 0x12 0xAB gives "AB12".
                    for (var i = length; i >= 1; i--)
                    {
                        number += e[i + 2].ToString("X").PadLeft(2, '0');
                    }
                    this.NotifyIdentificationRead(this, number, IdentificationReaderTypeEnum.Undefined);
                    Device.Send(new Byte[] { 255, 0x03 });
                }


            }
        }
    }
}
