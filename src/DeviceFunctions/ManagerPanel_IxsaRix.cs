/*
 * Exchanges manager panel frames over the device: SendStatus builds a frame from zero-terminated
 * texts and LED flags, and HandleMessage parses incoming frames with the same 4-byte header into a
 * panel number and a click command.
 */
using System;
using System.Text;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public class ManagerPanel_IxsaRix : ManagerPanel
	{
		public ManagerPanel_IxsaRix(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(parent, posFunction, index, simulation)
		{
		}

		public override void SendStatus(string pos, string tu, string display, LedIndicator.LedStatusEnum ledRed, LedIndicator.LedStatusEnum ledGreen)
		{
			byte[] posBytes = GetBytes(pos);
			byte[] tuBytes = GetBytes(tu);
			byte[] displayBytes = GetBytes(display);
			int offset = 0;
			// Layout: 4 header bytes, pos and tu each zero-terminated, 4 fixed bytes, the red and
			// green LED bytes, then the zero-terminated display text; a one-byte pos and tu with a
			// two-byte display give 4+1+1+1+1+4+2+2+1 = 17 bytes.
			byte[] buffer = new byte[4 + posBytes.Length + 1 + tuBytes.Length + 1 + 4 + 2 + displayBytes.Length + 1];
			buffer[offset++] = byte.MaxValue;
			buffer[offset++] = (byte)Opcode.ManagerCommand;
			buffer[offset++] = 1;
			buffer[offset++] = 1;
			posBytes.CopyTo(buffer, offset);
			offset += posBytes.Length;
			buffer[offset++] = 0;
			tuBytes.CopyTo(buffer, offset);
			offset += tuBytes.Length;
			buffer[offset++] = 0;
			buffer[offset++] = 1;
			buffer[offset++] = 0;
			buffer[offset++] = 0;
			buffer[offset++] = 0;
			// Only LedStatusEnum.On sends 1; every other state sends 0.
			buffer[offset++] = (byte)((ledRed == LedIndicator.LedStatusEnum.On) ? 1 : 0);
			buffer[offset++] = (byte)((ledGreen == LedIndicator.LedStatusEnum.On) ? 1 : 0);
			displayBytes.CopyTo(buffer, offset);
			offset += displayBytes.Length;
			buffer[offset++] = 0;
			base.Device.Send(buffer);
		}

		public override void HandleMessage(byte[] message)
		{
			if (message.Length >= 5 && message[0] == byte.MaxValue && message[1] == (byte)Opcode.ManagerCommand && message[2] == 1 && message[3] == 1)
			{
				DebugLog.LogDebug($"Device: {base.Device.ConnectionString} received");
				int index = 4;
				string posText = getstring(message, ref index);
				string tuText = getstring(message, ref index);
				// The command is the 4 bytes right after tu's terminator, read in the machine's
				// byte order; BitConverter throws if fewer than 4 bytes remain, and
				// Convert.ToInt32 throws if posText isn't a number.
				int command = BitConverter.ToInt32(message, index);
				int panelNumber = Convert.ToInt32(posText);
				DebugLog.LogDebug($"ManPan: {posText} {tuText} cmd:{command}");
				if (panelNumber > 0 && command == (int)ManagerPanelCommandEnum.ShortClick)
				{
					NotifyManagerPanelCommand(this, panelNumber, ManagerPanelCommandEnum.ShortClick);
				}
				if (panelNumber > 0 && command == (int)ManagerPanelCommandEnum.LongClick)
				{
					NotifyManagerPanelCommand(this, panelNumber, ManagerPanelCommandEnum.LongClick);
				}
			}
		}

		/// <summary>
		/// Reads up to a zero byte or the end of data and leaves index one past the terminator,
		/// e.g. '1','2',0 at positions 4 to 6 yields "12" and index 7.
		/// </summary>
		private string getstring(byte[] data, ref int index)
		{
			int start = index;
			while (index < data.Length && data[index] != 0)
			{
				index++;
			}
			return Encoding.Default.GetString(data, start, index++ - start);
		}
	}
}
