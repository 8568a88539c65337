/*
 * Base for outputs that keep a logical state and drive a physical line through _SetOutput. Set
 * stores the state and switches the line, and a 500 ms timer toggles the line while the state is
 * Blink.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Represents an output
    /// </summary>
    public abstract partial class Output : DeviceFunction, Interfaces.IOutput
    {
        public enum OutputStateEnum
        {
            Undefined,
            Off,
            On,
            Blink
        }

        /// <summary>
        /// Starts as Off; Get returns this value without asking the hardware.
        /// </summary>
        private OutputStateEnum currentState = OutputStateEnum.Off;
        private ThreadTimer _timerBlink = new ThreadTimer { Interval = 500 };
        private bool _blinkOn = true;

        protected Output(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.Output, parent, posFunction, index, simulation)
        {
            _timerBlink.Tick += _timerBlink_Tick;
        }

        # region Interface implementation

        /// <summary>
        /// Every state but Off switches the output on at once. Blink also starts the timer, which
        /// inverts the line every 500 ms for a one-second on-off cycle. Any other state stops the
        /// timer.
        /// </summary>
        public void Set(OutputStateEnum newState)
        {
            currentState = newState;

            _timerBlink.Enabled = (newState == OutputStateEnum.Blink);
            _blinkOn = true;
            _SetOutput(newState != OutputStateEnum.Off);
        }

        public OutputStateEnum Get()
        {
            return currentState;
        }

        private void _timerBlink_Tick(object sender, EventArgs e)
        {
            _blinkOn = !_blinkOn;
            _SetOutput(_blinkOn);
        }

        #endregion

        protected abstract void _SetOutput(bool newValue);
    }
}
