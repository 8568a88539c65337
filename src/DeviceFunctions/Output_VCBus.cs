/*
 * Switches one output of an IP module on the chip-lock bus by queuing a set or reset message that
 * carries a bit mask.
 */
using System;
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public class Output_VCBus : Output
  {
		#region Class
		public Output_VCBus(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
				: base(parent, posFunction, index, simulation)
			{
			}
			#endregion
			#region Functions
			protected override void _SetOutput(bool newValue)
		{
			// Only bit Index is set, so Index 3 gives 0x0008, sent as two bytes in machine byte
			// order. Index must lie in 0 to 15, because 1 << 16 truncates to 0.
			ushort oVal = (ushort) (1 << Index);
			if (newValue)
				(Device as Device_ChiplockBase).AddBusMessageToQueue(BusId, BusCommand.CMD_IP_SET_OUTPUTS, BitConverter.GetBytes(oVal));
			else
				(Device as Device_ChiplockBase).AddBusMessageToQueue(BusId, BusCommand.CMD_IP_RESET_OUTPUTS, BitConverter.GetBytes(oVal));
		}
		#endregion
	}
}
