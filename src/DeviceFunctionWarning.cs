namespace GaldaRex.Hardware
{
    /// <summary>
    /// Devices might return non breaking conditions which would need attention of an operator
    /// </summary>
    public enum DeviceFunctionWarning
    {
        /// <summary>
        /// Undefined is 0, so an unset value reads Undefined, not NoWarning.
        /// </summary>
        Undefined,
        NoWarning,
        ReceiptPrinter_PaperLow
    }
}
