/*
 * Contract for a display that shows a LineDisplay.Content value.
 */
namespace GaldaRex.Hardware.Interfaces
{
    using DeviceFunctions;

    internal interface ILineDisplay
    {
        void Show(LineDisplay.Content content);
    }
}
