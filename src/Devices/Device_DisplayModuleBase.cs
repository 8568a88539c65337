/*
 * Base class for display modules: initialisation sends a fixed three-byte sequence, and a received
 * message counts as the init reply when its second byte matches.
 */
using System.Xml.Serialization;
using System.Timers;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using System.Net.NetworkInformation;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using System.Security.Cryptography;

namespace GaldaRex.Hardware.Devices
{
    public abstract class Device_DisplayModuleBase : Device
    {
        public Device_DisplayModuleBase(string connectionString) :
            base(connectionString)
        {
        }

        protected override bool _Init()
        {
            Send(new byte[] { 0xFF, 0x11, 0x32 });
            return true;
        }

        public override bool CheckMessageForInit(byte[] e)
        {
            // Messages shorter than three bytes are rejected before e[1] is read, so short input
            // never throws here; any longer message with 0x13 in that position is accepted.
            return (e.Length >= 3 && e[1] == 0x13);
        }
    }

}
