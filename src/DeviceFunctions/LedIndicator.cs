/*
 * Base class for a function that drives a red and a green LED. It keeps the last status requested
 * for each colour, and subclasses store a new status and push it to the hardware.
 */
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public abstract class LedIndicator : DeviceFunction
  {
    #region Class
    protected LedIndicator(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.LedIndicator, parent, posFunction, index, simulation)
    {
    }
    #endregion
    #region Public Enums
    /// <summary>
    /// LedIndicator_VCBus writes these numeric values to the bus as raw bytes, so renumbering them
    /// changes what the device receives.
    /// </summary>
    public enum LedStatusEnum
    {
      Off = 0,
      On = 1,
      SlowBlink = 2,
      SlowBlinkInverted = 3,
      FastBlink = 4,
      FastBlinkInverted = 5
    }
    #endregion
    #region Properties
    protected LedStatusEnum LedGreenStatus { get; set; }

    protected LedStatusEnum LedRedStatus { get; set; }
    #endregion
    #region Public Functions
    public abstract void SetGreenStatus(LedStatusEnum newStatus);

    public abstract void SetRedStatus(LedStatusEnum newStatus);
    #endregion
  }
}
