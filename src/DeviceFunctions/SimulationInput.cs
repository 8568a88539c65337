/*
 * Input of a simulated device: built with the simulation flag set, with Get, Set and InputChanged
 * unchanged from Input.
 */
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationInput : Input
    {
        public SimulationInput(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true) { }
    }
}
