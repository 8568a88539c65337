/*
 * Webcam of a simulated device: the local webcam function built with the simulation flag set and
 * otherwise unchanged.
 */
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationWebcam : Webcam_Local
    {
        public SimulationWebcam(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true) { }
    }
}
