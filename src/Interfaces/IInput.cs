namespace GaldaRex.Hardware.Interfaces
{
    using DeviceFunctions;

    /// <summary>
    /// A sensor within a device or module
    /// </summary>
    internal interface IInput
    {
        /// <summary>
        /// Reads the sensor's current state; Set stores a new one.
        /// </summary>
        bool Get();
        void Set(bool newValue);

        event Input.InputChangedEventDelegate InputChanged;
    }
}
