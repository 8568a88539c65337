/*
 * Turns a barcode scan into an identifier by decoding it with the default encoding, dropping
 * leading zeros and an optional VC prefix from digit runs, and reporting the result with reader
 * type Undefined.
 */
using System.Text;
using System.Text.RegularExpressions;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class IdentificationReader_MetrologicQuantumT : IdentificationReader
    {
        public IdentificationReader_MetrologicQuantumT(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation, IdentificationReaderTypeEnum.Barcode) { }

        public override void HandleMessage(byte[] message)
        {
            var msg = Encoding.Default.GetString(message);
            // Applies to every match, e.g. "VC000123" becomes "123" and "A007B050" becomes
            // "A7B50"; a run of only zeros such as "0000" cannot match and stays unchanged.
            var result = Regex.Replace(msg, "(VC)?0*([1-9][0-9]*)", m => m.Groups[2].Value); 
            NotifyIdentificationRead(this, result, IdentificationReaderTypeEnum.Undefined);
        }
    }
}
