/*
 * Output of a simulated device: _SetOutput does nothing, so only the state kept by Output and its
 * blink timer change.
 */
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationOutput : Output
    {
        public SimulationOutput(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true) { }


        protected override void _SetOutput(bool newValue)
        {
        }
    }
}
