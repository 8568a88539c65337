using System;
using System.Linq;
using System.Text;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class IdentificationReader_ElatecMifare : IdentificationReader
    {
        public IdentificationReader_ElatecMifare(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation, IdentificationReaderTypeEnum.MIFARE)
        {
            // The port is opened at construction.
            this.Device.DataPort.Open(true);
        }

        /// <summary>
        /// New MIFARE cards send decimal converted data into the IIC port. The code is no longer in byte-value.
        /// In case the data can be converted to a decimal value, first return the hexadecimal converted value of the data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        private bool IsDecimalStringFormat(byte[] data, out string stringValue)
        {
            // Decode the data into string
            stringValue = Encoding.ASCII.GetString(data);
            // Try to parse the sting to a long value
            long longValue = -1;
            // TryParse fails on empty text, non-digits and values above Int64.MaxValue. Zero and
            // negative values are also rejected, so they fall through to the byte format.
            if (Int64.TryParse(stringValue, out longValue))
            {
                if (longValue > 0)
                {
                    // For example, "255" becomes "FF", which is padded later to
                    // "0000000000000000FF".
                    stringValue = longValue.ToString("X");

                    // Data is in decimal string value
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Old MIFARE card sends the data in byte values. This method translates the bytes into string.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        private bool IsMifareByteArrayFormat(byte[] data, out string stringValue)
        {
            // Check if data is Mifare v4 card info (NTAG 4 ,5 ,21) else Data is not as expected
            if (Encoding.ASCII.GetString(data.Take(5).ToArray()).StartsWith("H"))
            {
                // Info string starts normally with a name and a version number after that.
                // Take the values after this (@ position 9 till 23)
                byte[] uidData = data.Skip(9).Take(14).ToArray();

                // Extract the UID string from the array
                stringValue = Encoding.ASCII.GetString(uidData);

                return true;
            }

            stringValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Convert the received byte array into string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string MifareDataToString(byte[] data)
        {
            string stringValue = string.Empty;

            if (IsDecimalStringFormat(data, out stringValue))
            {
                // PadLeft only widens. Values longer than 18 characters are kept whole.
                return stringValue.PadLeft(18, '0');
            }

            if (IsMifareByteArrayFormat(data, out stringValue))
            {
                return stringValue.PadLeft(18, '0');
            }

            // When neither format matches, the caller still reports an empty number.
            return string.Empty;
        }

        public override void HandleMessage(byte[] message)
        {
            NotifyIdentificationRead(this, MifareDataToString(message), IdentificationReaderTypeEnum.Undefined);
        }
    }
}
