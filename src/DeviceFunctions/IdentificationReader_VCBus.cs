/*
 * Gets transponder reads from the parent chip-lock device rather than from HandleMessage. The
 * constructor subscribes to the device's BroadcastData event, and each broadcast for this
 * function's BusId with the transponder opcode becomes a hex tag reported through the base class.
 */
using GaldaRex.Gpl;
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;
using static GaldaRex.Hardware.DeviceFunctions.IdentificationReader;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class IdentificationReader_VCBus : IdentificationReader
  {
    #region Class
    public IdentificationReader_VCBus(Device parent, PosFunctionEnum posFunction, int index, bool simulation, IdentificationReaderTypeEnum type)
      : base(parent, posFunction, index, simulation, type)
    {
      // The parent must be a Device_ChiplockBase; for any other device the as-cast yields null and
      // the subscription throws.
      var device = Device as Device_ChiplockBase;
      device.BroadcastData += BroadcastData;
    }
    #endregion
    #region Function
    private void BroadcastData(VC_ChipLock_Bus sender, VC_ChipLock_Bus.DataEventArgs e)
    {
      if (e.BusId == BusId && e.Opcode == Opcode.Transponder)
      {
        // The first data byte selects the reader type. The remaining bytes, read last to first,
        // form the tag, so {t,AB,CD} gives "CDAB".
        IdentificationReaderType = EnumHelper.ByteToEnum<IdentificationReaderTypeEnum>(e.Data[0]);
        var tag = string.Empty;
        for (var i = e.Data.Length - 1; i >= 1; i--)
          tag += e.Data[i].ToString("X").PadLeft(2, '0');
        NotifyIdentificationRead(this, tag, IdentificationReaderTypeEnum.Undefined);
      }
    }

    public override void HandleMessage(byte[] message)
    {
      // Adds nothing to the base behaviour, because tags arrive through BroadcastData.
      base.HandleMessage(message);
    }
    #endregion
  }
}
