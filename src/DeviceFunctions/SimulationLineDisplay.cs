/*
 * Shows line display text in a dialog. The first _Show or _Clear starts a background thread that
 * creates, fills and modally shows the dialog, and waits under _showLock until its handle exists.
 * Later calls pass the text straight to that dialog. When the dialog closes, _simControl is
 * cleared under the lock, so the next call starts a new one.
 */
using System.Threading;
using System.Windows.Forms;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationLineDisplay : LineDisplay
    {
        LineDisplaySimControl _simControl;
        object _showLock = new object();

        public SimulationLineDisplay(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true) { }


        void StartThread(string[] lines)
        {
            // Set when the dialog's handle is created; StartThread waits on it before returning.
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _simControl = new LineDisplaySimControl();
                _simControl.HandleCreated += (sender, e) => shown.Set();
                _simControl.Closing += () =>
                {
                    _simControl.Closing -= () => { };
                    lock (_showLock) _simControl = null;
                };

                // An empty array, as sent by _Clear, clears the dialog instead of showing lines.
                if (lines.Length == 0)
                    _simControl.Clear();
                else
                    _simControl.ShowLines(lines);


                if (!_simControl.Visible)
                    _simControl.ShowDialog();
            }); thread.Priority = ThreadPriority.BelowNormal;
            thread.IsBackground = true; // Autoclose Simulator at the end of application;
            thread.Start();
            shown.WaitOne(); // called under _showLock: the next call finds the dialog in _simControl, and its handle made, so ShowLines passes the lines to the dialog's thread
        }

        /// <summary>
        /// The lock keeps two first calls from each starting a dialog.
        /// </summary>
        protected override void _Show(string[] lines)
        {
            lock (_showLock)
            {
                if (_simControl == null)
                    StartThread(lines);
                else
                    _simControl.ShowLines(lines);
            }
        }

        protected override void _Clear()
        {
            lock (_showLock)
            {
                if (_simControl == null)
                    StartThread(new string[0]);
                else
                    _simControl.Clear();
            }
        }

        /// <summary>
        /// Same 20-by-2 size as the Epson display.
        /// </summary>
        public override int DisplayWidth { get { return 20; } }

        public override int NumberOfLines { get { return 2; } }
    }
}
