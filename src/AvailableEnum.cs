/*
 * Lists availability states a device can report, including receipt-printer faults.
 */
namespace GaldaRex.Hardware
{
    public enum AvailableEnum
    {
        Undefined,
        /// <summary>
        /// Unknown shares value 0 with Undefined, so the two compare equal.
        /// </summary>
        Unknown = Undefined,
        Available,
        NotConnected,
        NoInitResponse,
        NotPresent,
        ReceiptPrinter_PaperEmpty,
        ReceiptPrinter_LidOpen
    }
}
