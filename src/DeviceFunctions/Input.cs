/*
 * Base for device inputs: Set stores the current level and Get reads it back. InputChanged is
 * raised only for the edges that the device's flank detection setting selects.
 */
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public abstract class Input : DeviceFunction, Interfaces.IInput
    {

        /// <summary>
        /// Last level given to Set; NotifyInputChanged reads it, so callers store the new level
        /// before notifying.
        /// </summary>
        bool _currentValue = false;

        public delegate void InputChangedEventDelegate(Input input);

        protected Input(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
            : base(PosFunctionConfig.DeviceFunctionTypeEnum.Input, parent, posFunction, index, simulation)
        {

        }

        public bool Get()
        {
            return _currentValue;
        }

        public void Set(bool newValue)
        {
            this._currentValue = newValue;
        }

        public event InputChangedEventDelegate InputChanged;

        /// <summary>
        /// FallingAndRising raises on every call. Falling raises only when the stored level is
        /// false, Rising only when it is true, and any other setting raises nothing. Example: with
        /// Rising, Set(true) then notify raises, while Set(false) then notify does not.
        /// </summary>
        protected void NotifyInputChanged(Input input)
        {
            if (InputChanged == null)
                return;

            switch (input.Device.Settings.FlankDetection)
            {
                case DeviceFlankDetectionEnum.FallingAndRising:
                    InputChanged(input);
                    break;
                default:
                    if ((input.Device.Settings.FlankDetection == DeviceFlankDetectionEnum.Falling && !input._currentValue)
                        || (input.Device.Settings.FlankDetection == DeviceFlankDetectionEnum.Rising && input._currentValue))
                        InputChanged(input);
                    break;
            }
        }
    }
}
