/*
 * Replaces the card reader with a dialog. _Start shows it on a background thread instead of
 * opening the data port. Each identification entered there is passed to NotifyIdentificationRead
 * with the dialog's type, and _Stop unsubscribes and closes the dialog.
 */
using System.Threading;
using System.Windows.Forms;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationIdentificationReader : IdentificationReader
    {
        IdentificationReaderSimControl _simControl;
        object _startLock = new object();

        /// <summary>
        /// The reader type is Undefined, so a read entered with type Undefined stays Undefined and
        /// is not padded.
        /// </summary>
        public SimulationIdentificationReader(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true, IdentificationReaderTypeEnum.Undefined) { }

        protected override void _Start()
        {
            // The lock covers only starting the thread; the dialog is created on that thread,
            // which then blocks in ShowDialog until the dialog closes.
            lock (_startLock)
            {
                var thread = new Thread(() =>
                {
                    if (_simControl == null)
                    {
                        _simControl = new IdentificationReaderSimControl();
                        _simControl.IdentificationSimulated += _simControl_IdentificationSimulated;
                    }

                    if (!_simControl.Visible)
                        _simControl.ShowDialog();
                });
                thread.Priority = ThreadPriority.BelowNormal;
                thread.IsBackground = true; // Autoclose Simulator at the end of application;
                thread.Start();
            }
        }

        void _simControl_IdentificationSimulated(string identification, IdentificationReaderTypeEnum type = IdentificationReaderTypeEnum.Undefined)
        {
            this.NotifyIdentificationRead(this, identification, type);
        }

        /// <summary>
        /// Runs without the lock; clearing _simControl lets the next _Start create a new dialog.
        /// </summary>
        protected override void _Stop()
        {
            if (_simControl != null)
            {
                _simControl.IdentificationSimulated -= _simControl_IdentificationSimulated;
                _simControl.DoClose();
                _simControl = null;
            }
        }
    }
}
