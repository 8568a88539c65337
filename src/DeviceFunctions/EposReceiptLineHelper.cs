/*
 * Converts receipt lines into the line objects used by the Epson ePOS printer function: text lines
 * become text elements, and barcode lines become centered barcode elements whose type is mapped
 * and whose data gets a type-specific prefix.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Barcode;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public static class EposReceiptLineHelper
    {
        public static barcodetype GetEposBarCodeType(this Barcode.BarcodeType barcodeType)
        {
            // Only Code128, Interleaved and EAN13 map to an ePOS type; any other value throws
            // ArgumentException, which ConvertToEposLine passes on to its caller.
            switch (barcodeType)
            {
                case Barcode.BarcodeType.Code128:
                    return barcodetype.code128;
                case Barcode.BarcodeType.Interleaved:
                    return barcodetype.itf;
                case Barcode.BarcodeType.EAN13:
                    return barcodetype.ean13;
                default:
                    throw new ArgumentException(string.Format("Unable to specify barcode type for Epson EPOS printer. Barcode request type {0}", barcodeType));
            }
        }

        public static string GetEposBarCodePrefix(this Barcode.BarcodeType barcodeType)
        {
            // Code128 data gets the "{A" prefix and every other type gets none, so code 12345 is
            // sent as {A12345 for Code128 and as 12345 for EAN13.
            switch (barcodeType)
            {
                case Barcode.BarcodeType.Code128:
                    return "{A";
                default:
                    return string.Empty;
            }
        }

        public static object ConvertToEposLine(this ReceiptLine receiptLine)
        {
            if (receiptLine is TextLine)
            {
                var textLine = (TextLine)receiptLine;
                // The text comes from the line's ToString, with Environment.NewLine appended only
                // when missing, e.g. "Total" becomes "Total" plus one newline while a line already
                // ending in one is left as is; the Specified flags are set so the size values are
                // always included.
                return new text()
                {
                    Value = string.Format("{0}{1}", receiptLine, receiptLine.ToString().EndsWith(Environment.NewLine) ? string.Empty : Environment.NewLine), // Add a newline if not present
                    dh = textLine.DoubleHeight,
                    dhSpecified = true,
                    dw = textLine.DoubleWidth,
                    dwSpecified = true
                };
            }
            else if (receiptLine is BarcodeLine)
            {
                var linebar = (BarcodeLine)receiptLine;
                var barCodeType = linebar.Barcode.type;
                return new barcode()
                {
                    align = align.center,
                    alignSpecified = true,
                    hri = barcodehri.below,
                    hriSpecified = true,
                    type = GetEposBarCodeType(barCodeType),
                    Value = GetEposBarCodePrefix(barCodeType) + linebar.Barcode.code
                };
            }
            else
            {
                throw new ApplicationException("Invalid line type " + receiptLine.GetType().Name + " for device function type " + typeof(ReceiptPrinter_EpsonEPos).Name);
            }
        }
    }
}
