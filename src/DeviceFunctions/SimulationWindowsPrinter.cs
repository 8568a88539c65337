/*
 * Windows printer of a simulated device that changes only how the print process is set up.
 */
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using System.Diagnostics;

namespace GaldaRex.Hardware.DeviceFunctions
{
    class SimulationWindowsPrinter : WindowsPrinter
    {
        public SimulationWindowsPrinter(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true)
        { }

        /// <summary>
        /// Sets the shell verb to Print, so a process started through the shell hands the file to
        /// its associated program's print command; the other start settings stay as the caller set
        /// them.
        /// </summary>
        protected override void Initialize(ref Process process)
        {
            process.StartInfo.Verb = "Print";
        }
    }
}
