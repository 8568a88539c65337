/*
 * Shows two lines of text on a display reached through the chip-lock bus. _Show packs the lines
 * into one buffer of 20 characters per line, keeps it in _sendText and queues it. When the device
 * reports connected IP modules, the kept text is sent again, so the display is restored.
 */
using GaldaRex.Hardware.Devices;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class LineDisplay_VCBus : LineDisplay
    {
    /// <summary>
    /// Holds the last text queued. It is null until the first _Show or _Clear, and SetText sends
    /// nothing while it is null or empty.
    /// </summary>
    private string _sendText;
    #region Class
    public LineDisplay_VCBus(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
    {
      var device = Device as Device_ChiplockBase;
      device.IPModuleConnectedChanged += IPModuleConnectedChanged;
    }
    #endregion
    #region Functions

    private void IPModuleConnectedChanged(VC_ChipLock_Bus sender, int connectedBusses)
    {
      if (BusId < connectedBusses)
      {
        SetText();
      }
    }
    protected override void _Show(string[] lines)
    {
      if (lines.Length == 0)
      {
        Clear();
        return;
      }

      // A single string is split at newlines after carriage returns are dropped, so "A\r\nB"
      // becomes two lines.
      if (lines.Length == 1)
        lines = lines[0].Replace("\r", "").Split('\n');
      // PadRight pads but never truncates, so a line longer than 20 characters is sent whole and
      // pushes the second line along. Lines after the second are ignored.
      _sendText = lines[0].PadRight(20, ' ');

      if (lines.Length > 1)
        _sendText += lines[1].PadRight(20, ' ');
      else
       _sendText += string.Empty.PadRight(20, ' ');
      SetText();
    }

    public override int DisplayWidth
    {
      get { return 16; }
    }

    public override int NumberOfLines
    {
      get { return 2; }
    }

    protected override void _Clear()
    {
      // A blank 40-character buffer overwrites both lines and is kept, so a later reconnect sends
      // blanks again.
      _sendText = string.Empty.PadRight(40, ' ');
      if (Device is Device_ChiplockBase)
      {
        (Device as Device_ChiplockBase).AddBusMessageToQueue(BusId, BusCommand.CMD_IP_SET_DISPLAY_TEXT, System.Text.Encoding.Default.GetBytes(_sendText));
      }
    }

    private void SetText()
    {
      if (!string.IsNullOrEmpty(_sendText) && Device is Device_ChiplockBase)
      {
        (Device as Device_ChiplockBase).AddBusMessageToQueue(BusId, BusCommand.CMD_IP_SET_DISPLAY_TEXT, System.Text.Encoding.Default.GetBytes(_sendText));
      }
    }
    #endregion
  }
}
