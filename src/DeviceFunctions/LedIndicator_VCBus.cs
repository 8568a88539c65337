/*
 * Drives the LED pair over the chip-lock bus. Each status change stores the new value and queues
 * one message carrying both colours. The pair is sent again when the device reports its connected
 * IP modules, so a module that comes online gets the current state.
 */
using GaldaRex.Gpl;
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class LedIndicator_VCBus : LedIndicator
  {
    #region Class
    public LedIndicator_VCBus(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
    {
      var device = Device as Device_ChiplockBase;
      device.IPModuleConnectedChanged += IPModuleConnectedChanged;
    }
    #endregion
    #region Functions

    private void IPModuleConnectedChanged(VC_ChipLock_Bus sender, int connectedBusses)
    {
      // connectedBusses acts as a count. With 2 connected, BusIds 0 and 1 are refreshed and BusId
      // 2 is not.
      if (BusId < connectedBusses)
      {
        setLeds();
      }
    }

    public override void SetGreenStatus(LedStatusEnum newStatus)
    {
      LedGreenStatus = newStatus;
      setLeds();
    }

    public override void SetRedStatus(LedStatusEnum newStatus)
    {
      LedRedStatus = newStatus;
      setLeds();
    }

    private void setLeds()
    {
      if (Device is Device_ChiplockBase)
      {
        // Red comes first and green second, each as its LedStatusEnum number, so red On with green
        // Off sends {1,0}.
        byte[] data = new byte[] { (byte)LedRedStatus, (byte) LedGreenStatus};
        (Device as Device_ChiplockBase).AddBusMessageToQueue(BusId, BusCommand.CMD_IP_SET_SPEC_LED, data);
      }
    }
    #endregion
  }
}
