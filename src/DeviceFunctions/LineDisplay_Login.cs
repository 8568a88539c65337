/*
 * Drives a two-line, 20-character display over the device data port and limits writes to one per
 * 200 ms. _Show and DisplayText only record the newest text; SetTextOnDisplay clears the display,
 * sends the text and starts the timer. Each tick resends the newest text if it differs from what
 * was sent and stops the timer once they match, so a burst of updates collapses to its last text.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class LineDisplay_Login : LineDisplay
    {
        /// <summary>
        /// Newest requested text; the timer compares it with _TextOnDisplay, the text last sent.
        /// </summary>
        private String _lastShownText = "Tijdelijk buiten    gebruik";

        private Boolean _setTextOnDisplayBusy;

        private ThreadTimer _timerTick;

        private string _TextOnDisplay = string.Empty;


        public LineDisplay_Login(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) : base(parent, posFunction, index, simulation)
        {
            _timerTick = new ThreadTimer();
            _timerTick.Interval = 200;
            _timerTick.Tick += _timerTick_Tick;
            _timerTick.Enabled = false;
        }

        protected override void _Clear()
        {
            if (!this.Device.DataPort.IsOpen)
            {
                this.Device.DataPort.Open(true);
                // A freshly opened port gets 50 ms before use, and the clear is sent only when the
                // port reports a connection.
                System.Threading.Thread.Sleep(50);
            }
            if (this.Device.DataPort.IsConnected)
            {
                Device.Send(new byte[] { 0xff, 0x0b });
            }

        }

        protected override void _Show(string[] lines)
        {
            if (lines.Length == 1)
            {
                DisplayText(lines[0]);
            }
            else
            {
                // PadRight never cuts, so a first line over 20 characters shifts into the second
                // row.
                DisplayText(lines[0].PadRight(20) + lines[1].PadRight(20));
            }
        }

        private void DisplayText(string text)
        {
            this._lastShownText = text;

            if (!this._timerTick.Enabled)
            {
                SetTextOnDisplay(text);
            }
        }

        public void SetTextOnDisplay(string text)
        {
            lock (_timerTick)
            {
                // The lock guards only the busy flag: a call made while another write is under way
                // returns without sending.
                if (_setTextOnDisplayBusy) { return; }
                _setTextOnDisplayBusy = true;
            }

            _Clear();

            var RealText = text.PadRight(40);
            // Each 20-character row is sent twice, 80 characters in all: "AB" becomes AB plus 18
            // spaces twice, then 40 spaces; text past 40 characters is dropped.
            RealText = RealText.Substring(0, 20) + RealText.Substring(0, 20) + RealText.Substring(20, 20) + RealText.Substring(20, 20);

            var textBytes = GetBytes(RealText);

            var textdata = new byte[textBytes.Length + 3];
            textdata[0] = 0xff;
            textdata[1] = 0x0d;
            // Frame: 0xff, 0x0d, byte count, then the encoded text.
            textdata[2] = (byte)textBytes.Length;
            textBytes.CopyTo(textdata, 3);


            Device.Send(textdata);
            _TextOnDisplay = text;

            // Every write starts the 200 ms timer, so DisplayText leaves the next write to the
            // tick.
            _timerTick.Enabled = true;

            _setTextOnDisplayBusy = false;
        }

        private void _timerTick_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this._TextOnDisplay != this._lastShownText)
                {
                    this.SetTextOnDisplay(this._lastShownText);
                }
                else
                {
                    _timerTick.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                DebugLog.LogInfo("Display Timer exeption: " + ex.Message);
            }
        }

        public override int DisplayWidth
        {
            get { return 20; }

        }

        public override int NumberOfLines
        {
            get { return 2; }

        }

    }
}
