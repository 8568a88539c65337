/*
 * Form that stands in for a payment unit. It shows the amount and reference it was built with and
 * lets the user choose a result and a method. Finished then raises SimulatedPaymentResult with
 * those choices plus the stored amount and reference. NotifyAbort raises the same event as
 * Aborted, and DoClose closes the form from any thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    public partial class PaymentUnitSimControl : GaldaRex.Gpl.Frontdesk.GaldaRexForm
    {
        public decimal Amount { get; private set; }
        public string PaymentReference { get; private set; }

        public delegate void SimulatedPaymentResultDelegate(PaymentUnit.PaymentResultEnum result, PaymentMethodEnum type, decimal amount, string reference);
        public event SimulatedPaymentResultDelegate SimulatedPaymentResult;

        public delegate void SimulatedCustomerInstructionDelegate(string mainText, string subText);
        public event SimulatedCustomerInstructionDelegate SimulatedCustomerInstruction;

        public PaymentUnitSimControl(decimal amount, string paymentReference, List<PaymentMethodEnum> methods)
        {
            this.InitializeComponent();

            Amount = amount;
            PaymentReference = paymentReference;
            // Two decimals in the current culture are shown; for example, 12.5 becomes "12.50".
            labelAmount.Text = amount.ToString("0.00");
            labelPaymentReference.Text = paymentReference;

            // The combo holds the boxed enum values themselves, so the click handler casts
            // SelectedItem straight back; Success is preselected.
            comboBoxPaymentResult.Items.AddRange(Enum.GetValues(typeof(PaymentUnit.PaymentResultEnum)).Cast<object>().ToArray());
            comboBoxPaymentResult.SelectedItem = PaymentUnit.PaymentResultEnum.Success;
            comboBoxPaymentMethod.Items.AddRange(methods.Cast<object>().ToArray());
            // The first method is preselected. methods needs at least one entry, because index 0
            // of an empty list is out of range and setting it throws.
            comboBoxPaymentMethod.SelectedIndex = 0;
        }

        private void buttonPaymentFinished_Click(object sender, EventArgs e)
        {
            SimulatedPaymentResult?.Invoke((PaymentUnit.PaymentResultEnum)comboBoxPaymentResult.SelectedItem, (PaymentMethodEnum)comboBoxPaymentMethod.SelectedItem, Amount, PaymentReference);
        }

        public void NotifyAbort()
        {
            // An abort reports Undefined as the method, whatever the combo shows, together with
            // the original amount and reference.
            SimulatedPaymentResult?.Invoke(PaymentUnit.PaymentResultEnum.Aborted, PaymentMethodEnum.Undefined, Amount, PaymentReference);
        }

        private delegate void DoCloseDelegate();
        public void DoClose()
        {
            // Closing must happen on the UI thread, so a call from another thread is posted there
            // and re-enters DoClose.
            if (InvokeRequired)
            {
                BeginInvoke(new DoCloseDelegate(DoClose));
            }
            else
            {
                Close();
            }
        }
    }
}
