/*
 * Simulates a cash drawer with a dialog. Open marks the drawer open and shows the dialog on a
 * background thread; the dialog's close request closes it and marks the drawer closed. A thread
 * started by the constructor reports the drawer closed after 1.5 seconds.
 */
using System.Threading;
using System.Windows.Forms;

using GaldaRex.Hardware.DeviceFunctions.Simulation.Controls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationCashDrawer : CashDrawer
    {
        CashDrawerSimControl _simControl;
        object _openLock = new object();

        public SimulationCashDrawer(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true)

        {
            // Sets the initial state off the caller's thread, so construction returns at once.
            var thread = new Thread(() =>
            {
                // Simulate closing cash drawer
                Thread.Sleep(1500);
                Status = CashDrawerStatusEnum.Closed;
            });
            thread.Start();
        }

        public override void Open()
        {
            // The lock covers only starting the thread; creating the dialog and setting Status
            // happen on the new thread after the lock is released.
            lock (_openLock)
            {
                var thread = new Thread(() =>
                {
                    if (_simControl == null)
                    {
                        _simControl = new CashDrawerSimControl();
                        _simControl.CloseCashDrawerSimulated += _simControl_CloseCashDrawerSimulated;
                    }

                    Status = CashDrawerStatusEnum.Open;

                    // ShowDialog blocks this thread until the dialog closes; a second Open while
                    // it is visible only sets Status again and returns.
                    if (!_simControl.Visible)
                        _simControl.ShowDialog();
                });
                thread.Priority = ThreadPriority.BelowNormal;
                thread.IsBackground = true; // Autoclose Simulator at the end of application;
                thread.Start();
            }
        }

        /// <summary>
        /// Unsubscribes and clears _simControl before setting Closed, so the next Open creates a
        /// new dialog.
        /// </summary>
        void _simControl_CloseCashDrawerSimulated()
        {
            if (_simControl != null)
            {
                _simControl.CloseCashDrawerSimulated -= _simControl_CloseCashDrawerSimulated;
                _simControl.DoClose();
                _simControl = null;
                Status = CashDrawerStatusEnum.Closed;
            }
        }
    }
}
