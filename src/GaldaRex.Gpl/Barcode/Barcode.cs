/*
 * A barcode's symbology and content; CODE128 shares Code128's value, so either name gives the same
 * member.
 */
namespace GaldaRex.Gpl.Barcode
{
    public class Barcode
    {
        public enum BarcodeType
        {
            Code128,
            EAN13,
            EAN8,
            Interleaved,
            CODE128 = Code128
        }

        public BarcodeType type;
        public string code;
    }
}
