/*
 * Reads magnetic card data: each received message is decoded with the system default encoding,
 * stripped of line breaks, and reported through NotifyIdentificationRead with reader type
 * Undefined.
 */
using System.Text;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class IdentificationReader_GlancetronMagnetic : IdentificationReader
    {
        public IdentificationReader_GlancetronMagnetic(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation, IdentificationReaderTypeEnum.MagneticCard) { }

        private string GlancetronDataToString(byte[] data)
        {
            // Line breaks are removed anywhere in the data, not only at the end, e.g.
            // "12\r\n34\r\n" becomes "1234".
            return Encoding.Default.GetString(data).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        public override void HandleMessage(byte[] message)
        {
            NotifyIdentificationRead(this, GlancetronDataToString(message), IdentificationReaderTypeEnum.Undefined);
        }
    }
}
