/*
 * Base class for a manager panel function. Subclasses raise ManagerPanelCommand through
 * NotifyManagerPanelCommand when a click is reported, and they implement SendStatus to push
 * position, text and LED state to the panel.
 */
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public abstract class ManagerPanel : DeviceFunction
  {
    #region Class
    protected ManagerPanel(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.ManagerPanel, parent, posFunction, index, simulation)
    {
    }
    #endregion
    #region Public Enums
    /// <summary>
    /// ShortClick and LongClick carry fixed codes; Undefined is zero, the default value of an unset
    /// field.
    /// </summary>
    public enum ManagerPanelCommandEnum
    {
      Undefined = 0,
      ShortClick = 0x0C,
      LongClick = 0x0D
    }
		#endregion
		#region Public Events
		public delegate void ManagerPanelCommandEventDelegate(ManagerPanel managerPanel, int posId, ManagerPanelCommandEnum command);
    public event ManagerPanelCommandEventDelegate ManagerPanelCommand;
    #endregion
    #region Public Functions
    protected void NotifyManagerPanelCommand(ManagerPanel managerPanel, int posId, ManagerPanelCommandEnum command)
    {
      // The null-conditional call makes raising the event do nothing when no handler is
      // subscribed.
      ManagerPanelCommand?.Invoke(managerPanel, posId, command);
    }

    /// <summary>
    /// The LED arguments reuse LedIndicator.LedStatusEnum, so the panel accepts the same six states
    /// as an LED indicator.
    /// </summary>
    public abstract void SendStatus(string pos, string tu, string display, LedIndicator.LedStatusEnum ledRed, LedIndicator.LedStatusEnum ledGreen);
    #endregion
  }
}
