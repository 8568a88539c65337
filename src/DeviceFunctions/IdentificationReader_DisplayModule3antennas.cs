/*
 * Turns a reader frame into a hex tag string, reports it through the base class and answers the
 * device with a two-byte reply. Frames that do not start with 0x01 0x15 are only logged.
 */
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class IdentificationReader_DisplayModule3antennas : IdentificationReader
  {
    public IdentificationReader_DisplayModule3antennas(Device parent, PosFunctionEnum posFunction, int index, bool simulation, IdentificationReaderTypeEnum type)
      : base(parent, posFunction, index, simulation, type)
    {
    }
    #region Public Functions

    public override void HandleMessage(byte[] e)
    {
      DebugLog.LogInfo("'tiris 3 antennas hanmessage:" + e.Length + " opcode:" + (e.Length > 1 ? e[1].ToString() : ""));
      if (e.Length >= 3 && e[0] == 0x01 && e[1] == 0x15)
      {
        var tag = string.Empty;
        var tagLen = e[2];
        // The frame must hold all tagLen bytes after the three header bytes. A zero length gives
        // no read and no reply.
        if (e.Length >= tagLen + 3 && tagLen > 0)
        {
          // Bytes are read last to first, so {01,15,02,AB,CD} gives "CDAB". Each byte is padded to
          // two hex digits.
          for (var i = tagLen; i >= 1; i--)
          {
            tag += e[i+2].ToString("X").PadLeft(2, '0');
          }
          NotifyIdentificationRead(this, tag, IdentificationReaderTypeEnum.Undefined);
          // The reply goes out only after a complete tag has been reported.
          Device.Send(new byte[] { 0xff, 0xf });
        }
      }
    }

    private void PollBottomTransponder()
    {
      Device.Send(new byte[] { 0x01, 0x14 });
    }
    #endregion
  }
}
