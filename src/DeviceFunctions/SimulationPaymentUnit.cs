/*
 * Simulates a payment terminal with a dialog. StartPayment shows the dialog on a background
 * thread, waits until it is shown, and starts a three-minute timer. The result chosen in the
 * dialog, or Failed if the timer fires first, goes through HandlePaymentResult. It closes the
 * dialog, reports the result once and stops the timer, and _lock keeps the start and the finish
 * from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaRex.Gpl;
using GaldaRex.Hardware.Devices;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationPaymentUnit : PaymentUnit
    {
        private PaymentUnitSimControl _simControl;
        private DeviceFunctionTypeEnum _type;
        /// <summary>
        /// Methods offered in the dialog: only Pinpas on Midaria devices, otherwise every
        /// PaymentMethodEnum value, Undefined included.
        /// </summary>
        private List<PaymentMethodEnum> _paymentMethods;
        private object _lock = new object();

        /// <summary>
        /// 3 * 60 * 1000 = 180000 ms, three minutes.
        /// </summary>
        private ThreadTimer _timer = new ThreadTimer { Interval = 3 * 60 * 1000 };

        public SimulationPaymentUnit(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true)
        {
            _type = type;

            if (device is Device_MidariaPos || device is Device_Midaria)
                _paymentMethods = new List<PaymentMethodEnum> { PaymentMethodEnum.Pinpas };
            else
                _paymentMethods = new List<PaymentMethodEnum>((PaymentMethodEnum[])Enum.GetValues(typeof(PaymentMethodEnum)));
             
            // On timeout, reports Failed with method Undefined and the dialog's amount and
            // reference, or 0 and null when no dialog is there.
            _timer.Tick += (object sender, EventArgs e) => {
                HandlePaymentResult(PaymentResultEnum.Failed, PaymentMethodEnum.Undefined, _simControl?.Amount ?? 0, _simControl?.PaymentReference);
            };
        }

        /// <summary>
        /// Always returns Started. A dialog still open from an earlier call is reused and keeps the
        /// amount and reference it was created with.
        /// </summary>
        public override StartPaymentResultEnum StartPayment(decimal amount, string paymentReference, int shift)
        {            
            lock (_lock)
            {
                var shown = new System.Threading.ManualResetEvent(_simControl != null); // a dialog that is there already is shown by its own thread
                var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    if (_simControl == null)
                    {
                        _simControl = new PaymentUnitSimControl(amount, paymentReference, _paymentMethods);
                        _simControl.SimulatedPaymentResult += _simControl_SimulatedPaymentResult;
                        _simControl.SimulatedCustomerInstruction += _simControl_SimulatedCustomerInstruction;
                        _simControl.HandleCreated += (sender, e) => shown.Set();
                    }
                    
                    if (!_simControl.Visible)
                        _simControl.ShowDialog();
                }));
                thread.Priority = System.Threading.ThreadPriority.BelowNormal;
                thread.IsBackground = true; // Autoclose Simulator at the end of application;
                thread.Start();
                shown.WaitOne(); // the next call finds the dialog in _simControl, and shown
                // Enabled only once the dialog is up, so the timeout counts from when it is shown.
                _timer.Enabled = true;
            }

            return StartPaymentResultEnum.Started;
        }

        /// <summary>
        /// Asks the dialog to abort and returns; it reports nothing itself and takes no lock.
        /// </summary>
        public override void AbortPayment()
        {            
            if (_simControl != null)
            {                                
                _simControl.NotifyAbort();
            }
        }

        /// <summary>
        /// Only the first of dialog result and timeout finds _simControl set and reports; a later
        /// one just stops the timer.
        /// </summary>
        private void HandlePaymentResult(PaymentResultEnum result, PaymentMethodEnum type, decimal amount, string reference)
        {
            lock (_lock)
            {
                if (_simControl != null)
                {
                    _simControl.SimulatedPaymentResult -= _simControl_SimulatedPaymentResult;
                    _simControl.DoClose();
                    _simControl = null;

                    NotifyPaymentResult(new PaymentResultType { PaymentResult = result, PaymentMethod = type, Amount = amount, Reference = reference });
                }
                
                _timer.Enabled = false;
            }
        }

        void _simControl_SimulatedPaymentResult(PaymentResultEnum result, PaymentMethodEnum type, decimal amount, string reference)
        {
            HandlePaymentResult(result, type, amount, reference);
        }
               
        private void _simControl_SimulatedCustomerInstruction(string mainText, string subtext)
        {
        }
    }
}
