/*
 * Contract for a reader that can be started and stopped and reports each identification through an
 * event.
 */
using GaldaRex.Hardware.DeviceFunctions;

namespace GaldaRex.Hardware.Interfaces
{
    internal interface IIdentificationReader
    {
        void Start();
        void Stop();
        event IdentificationReader.IdentificationReadDelegate IdentificationRead;
    }
}
