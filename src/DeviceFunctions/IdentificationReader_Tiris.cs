using System;
using System.Collections.Generic;
using System.IO.Ports;
using GaldaRex.Model;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model.Resources;

namespace GaldaRex.Hardware.DeviceFunctions
{
	/// <summary>
	/// Class that handles reading a ISO/IEC 15693 label card in Tiris Reader mode
	/// </summary>
	public class IdentificationReader_Tiris : IdentificationReader
	{
		private List<byte> _receiveBuf = new List<byte>();
		private DateTime _lastReceiveTimeStamp = DateTime.MinValue;

		public IdentificationReader_Tiris(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			:
			base(parent, posFunction, index, simulation, IdentificationReaderTypeEnum.TIRIS)
		{

		}

		/// <summary>
		/// Checks the buffer for a Tiris message with a valid XOR checksum and reports the tag id
		/// </summary>
		/// <returns>true if identification read and processed</returns>
		/// <param name="data">Received bytes</param>

		private bool CheckForNewTiris(List<byte> data)
		{
			var retVal = false;
			var resTxt = string.Empty;
			//Check message
			//01 00 08 10 4E 01 00 05 02 E0 04 01 1A DD 02 5B 81 03 00 03
			//start- length	addr LLLL event exp
			if (data.Count >= 12 && data[1] + 1 < data.Count - 1)
			{
				try
				{
					//check xor
					int xor = 0;
					// The XOR covers bytes 1 to 10 and skips the start byte at index 0. The result
					// must equal the checksum in byte 11.
					for (int i = 1; i <= 10; i++)
					{
						xor = xor ^ data[i];
					}

					if (data[11] == xor)
					{
						// Bytes 10 down to 3 are written in reverse order, giving 8 bytes and 16
						// hex characters. PadLeft keeps a byte such as 0x0A as "0A", so the id
						// length never varies.
						for (int i = 10; i >= 3; i--)
						{
							resTxt += data[i].ToString("X").PadLeft(2, '0');
						}
            NotifyIdentificationRead(this, resTxt, IdentificationReaderTypeEnum.Undefined);
            retVal = true;
					}
				}
				catch
				{
				}
			}
			return retVal;
		}

		public override void HandleMessage(byte[] message)
		{
            //Check how long since last time, clear buffer
            if ((_lastReceiveTimeStamp.AddSeconds(1) < DateTime.Now) || ((_lastReceiveTimeStamp.AddSeconds(-1) > DateTime.Now)) || (_receiveBuf.Count > 20))
            {
				// The buffer is discarded before appending if more than a second has passed since
				// the last chunk, if the clock went back by more than a second, or if it holds
				// over 20 bytes. This stops stale or partial data from joining a new frame.
				_receiveBuf.Clear();
			}
			_lastReceiveTimeStamp = DateTime.Now;

			//Add new message to buffer
			_receiveBuf.AddRange(message);

			//Check new message
			if (CheckForNewTiris(_receiveBuf))
			{
				// Clearing after a successful read prevents the same tag from being reported again
				// when the next chunk arrives.
				_receiveBuf.Clear();
			}
		}
	}
}
