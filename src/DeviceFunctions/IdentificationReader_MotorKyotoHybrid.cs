/*
 * Builds a tag string by taking fixed message bytes as characters and reports it to listeners
 * through the base class.
 */
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  /// <summary>
  /// Klasa za IdentificationReader za KyotoHybrid
  /// </summary>
  public class IdentificationReader_MotorKyotoHybrid : IdentificationReader
  {
    public IdentificationReader_MotorKyotoHybrid(Device parent, PosFunctionEnum posFunction, int index, bool simulation, IdentificationReaderTypeEnum type)
      : base(parent, posFunction, index, simulation, type)
    {
    }
    #region Public Functions
    public override void HandleMessage(byte[] e)
    {
      DebugLog.LogInfo("MotorKyotoMagnetic hanmessage:" + e.Length);
      var tag = string.Empty;
      const byte tagLen = 8;
      // The loop reads bytes 1 through 16 (8 + tagLen), so e needs at least 17 bytes. Each byte
      // maps straight to a char, with no hex conversion.
      for (var i = 1; i <= 8 + tagLen; i++)
        tag += ((char)e[i]).ToString();
      NotifyIdentificationRead(this, tag);
    }
    #endregion
  }
}
