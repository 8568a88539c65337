/*
 * Lines of a receipt: text with double-width and double-height flags, or a barcode. ToString gives
 * the text, or the barcode's code.
 */
namespace GaldaRex.Gpl
{
    public abstract class ReceiptLine
    {
    }

    public class TextLine : ReceiptLine
    {
        public string Content { get; set; }
        public bool DoubleWidth { get; set; }
        public bool DoubleHeight { get; set; }

        public override string ToString()
        {
            return Content;
        }
    }

    public class BarcodeLine : ReceiptLine
    {
        public Barcode.Barcode Barcode { get; set; }

        public override string ToString()
        {
            return Barcode.code;
        }
    }
}
