/*
 * Tracks one input bit from a chip-lock bus device: each input broadcast for this bus is decoded
 * at this function's index, and listeners are notified on the first reading and afterwards only
 * when the value changes.
 */
using System;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public class Input_VCBus : Input
	{
		private bool? _lastValue;

		public Input_VCBus(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(parent, posFunction, index, simulation)
		{
			((Device_ChiplockBase)base.Device).BroadcastData += BroadcastData;
		}

		private void BroadcastData(VC_ChipLock_Bus sender, VC_ChipLock_Bus.DataEventArgs e)
		{
			if (e.BusId == BusId && e.Opcode == Opcode.Inputs)
			{
				bool value = ((Device_ChiplockBase)base.Device).GetValueFromLockerBits(e.Data, Index);
				if (_lastValue.HasValue && _lastValue.Value == value)
				{
					return;
				}
				Set(value);
				_lastValue = value;
				NotifyInputChanged(this);
			}
		}
	}
}
