namespace GaldaRex.Hardware.Interfaces
{
    using DeviceFunctions;
    using DeviceResults;

    internal interface ILineDisplay
    {
        void Show(LineDisplay.Content content);
    }
}
