/*
 * A fixed-size window with one Close button that raises CloseCashDrawerSimulated when clicked.
 * DoClose shuts the window and may be called from any thread.
 */
using System;
using System.Windows.Forms;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Frontdesk;

namespace GaldaRex.Hardware.DeviceFunctions.Simulation.Controls
{
    public partial class CashDrawerSimControl : GaldaRexForm
    {
        public delegate void CloseCashDrawerSimulatedDelegate();
        public event CloseCashDrawerSimulatedDelegate CloseCashDrawerSimulated;

        public CashDrawerSimControl()
        {
            this.InitializeComponent();
        }

        private void buttonCashDrawerClose_Click(object sender, EventArgs e)
        {
            CloseCashDrawerSimulated?.Invoke();
        }

        private delegate void DoCloseDelegate();
        internal void DoClose()
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues this same method on the window's own thread, where
                // InvokeRequired is false and Close runs.
                BeginInvoke(new DoCloseDelegate(DoClose));
            }
            else
            {
                Close();
            }
        }
    }
}
