/*
 * Simulates a receipt printer with a dialog that shows the print request. _BeginPrint runs the
 * base step, then shows the dialog on a background thread and starts a two-minute timer, for a
 * request with lines and at least one print. The result chosen in the dialog, or Timeout when the
 * timer fires, goes through HandleSimulatedPrintResult. It closes the dialog and completes the
 * current request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using GaldaRex.Gpl;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationReceiptPrinter : ReceiptPrinter
    {
        ReceiptPrinterSimControl _simControl;

        /// <summary>
        /// Uses the base class default width, which is also passed to the dialog.
        /// </summary>
        public override int ReceiptWidth { get { return DefaultWidth; } }

        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms, two minutes.
        /// </summary>
        ThreadTimer _timer = new ThreadTimer { Interval = 2 * 60 * 1000 };

        object _lock = new object();

        public SimulationReceiptPrinter(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true)
        {
            _timer.Tick += (object sender, EventArgs e) =>
            {
                HandleSimulatedPrintResult(ReceiptPrintResultEnum.Timeout);
            };

            // The simulated printer reports Available from construction on.
            this.Status = ReceiptPrinterStatusEnum.Available;
        }

        protected override void _BeginPrint(PrintRequest request)
        {
            base._BeginPrint(request);

            lock (_lock)
            {
                // A null request, a request without lines, or zero prints gets no dialog and no
                // timer here.
                if (request != null && request.Lines.Count() > 0 && request.NumberOfPrints > 0)
                {
                    var shown = new ManualResetEvent(_simControl != null); // a dialog that is there already is shown by its own thread
                    var thread = new Thread(() =>
                    {
                        if (_simControl == null)
                        {
                            // The dialog is built from this request; while it stays open, later
                            // requests reuse it without it receiving their content.
                            _simControl = new ReceiptPrinterSimControl(request, this.ReceiptWidth);
                            _simControl.SimulatedPrintResult += _simControl_SimulatedPrintResult;
                            _simControl.HandleCreated += (sender, e) => shown.Set();
                        }

                        if (!_simControl.Visible)
                            _simControl.ShowDialog();
                    });
                    thread.Priority = ThreadPriority.BelowNormal;
                    thread.IsBackground = true; // Autoclose Simulator at the end of application;
                    thread.Start();
                    shown.WaitOne(); // the next print finds the dialog in _simControl, and shown
                    _timer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Only the first of dialog result and timeout completes the request; both paths stop the
        /// timer.
        /// </summary>
        private void HandleSimulatedPrintResult(ReceiptPrintResultEnum result)
        {
            lock (_lock)
            {
                if (_simControl != null)
                {
                    _simControl.SimulatedPrintResult -= _simControl_SimulatedPrintResult;
                    _simControl.DoClose();
                    _simControl = null;

                    // Completes _currentRequest from the base class, not a request captured when
                    // the dialog was made.
                    OnPrintComplete(_currentRequest, result, false);
                }
                _timer.Enabled = false;
            }
        }

        void _simControl_SimulatedPrintResult(ReceiptPrintResultEnum result)
        {
            HandleSimulatedPrintResult(result);
        }
    }
}
