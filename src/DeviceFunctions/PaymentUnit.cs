using System;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Base for payment terminals. StartPayment only reports whether a payment began; the outcome
    /// arrives later through OnPaymentResult.
    /// </summary>
    public abstract class PaymentUnit : DeviceFunction
    {
        /// <summary>
        /// Delegate which can be used to get payment results
        /// </summary>
        /// <param name="paymentResult">Genric PaymentResultType</param>
        /// <returns>Returns true if the payment result is correctly handled</returns>
        public delegate bool OnPaymentResultDelegate(PaymentResultType paymentResult);
        /// <summary>
        /// OnPaymentResult can be used to subscribe to the payment result event. 
        /// DO NOT make this event invokable outside the class. 
        /// Events are delegates and the delegates must be controlled from within the class. 
        /// By setting it to null is stops all subscribers listening to the event.
        /// </summary>
        public event OnPaymentResultDelegate OnPaymentResult;
        /// <summary>
        /// The NotifyPaymentResult can be used to invoke the OnPaymentResult invokable
        /// </summary>
        /// <param name="paymentResult">Generic payment result</param>
        /// <returns>Returns true if the OnPaymentResult was not null</returns>
        protected bool NotifyPaymentResult(PaymentResultType paymentResult)
        {
            // Returns false when nobody subscribes. With several subscribers only the last one's
            // return value counts.
            return OnPaymentResult != null && OnPaymentResult(paymentResult);
        }
        /// <summary>
        /// Generic Payment result structure to use for a payment
        /// </summary>
        public struct PaymentResultType
        {
            /// <summary>
            /// PaymentResult Type
            /// </summary>
            public PaymentResultEnum PaymentResult;
            /// <summary>
            /// A default PaymentResultType has PaymentResult Undefined, PaymentMethod at its zero
            /// value, Amount 0 and null strings, so unset fields read as these.
            /// </summary>
            private decimal _amount;
            /// <summary>
            /// The amount for the payment result
            /// </summary>
            public decimal Amount { get => _amount; set => _amount = value; }

            /// <summary>
            /// Payment method. Is undefined for now
            /// </summary>
            public PaymentMethodEnum PaymentMethod;
            public string Reference;
            private string _failureReason;
            /// <summary>
            /// Failure reason for the payment
            /// </summary>
            public string FailureReason { get => _failureReason; set => _failureReason = value; }
        }

        /// <summary>
        /// Result of starting a payment
        /// </summary>
        public enum StartPaymentResultEnum
        {
            /// <summary>
            /// No value set
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// The payment has been started
            /// </summary>
            Started = 1,
            /// <summary>
            /// There is already a payment pending
            /// </summary>
            PaymentPending = 2,
            /// <summary>
            /// There is an unprinted ticket from a payment
            /// </summary>
            UnprintedTicket = 3,
            /// <summary>
            /// There is an unsaved journal from a payment
            /// </summary>
            UnsavedJournal = 4,
            /// <summary>
            /// The amount for the payment is too low
            /// </summary>
            AmountTooLow = 5,
            /// <summary>
            /// The amount for the payment is too high
            /// </summary>
            AmountTooHigh = 6,
        }
        /// <summary>
        /// Payment result enumerator.
        /// </summary>
        public enum PaymentResultEnum
        {
            /// <summary>
            /// No value set
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// Payment was a success
            /// </summary>
            Success = 1,
            /// <summary>
            /// Payment has failed
            /// </summary>
            Failed = 2,
            /// <summary>
            /// A timeout has happened
            /// </summary>
            Timeout = 3,
            /// <summary>
            /// The payment has been aborted
            /// </summary>
            Aborted = 4,
        }
        /// <summary>
        /// Start a payment for a specified amount and payment reference
        /// </summary>
        /// <param name="amount">Amount for payment</param>
        /// <param name="paymentReference">Payment reference used</param>
        /// <param name="shift_id">Current shift id open</param>
        /// <returns>Result of starting the payment</returns>
        public abstract StartPaymentResultEnum StartPayment(decimal amount, string paymentReference, int shift_id = 0);
        /// <summary>
        /// Abort payment
        /// </summary>
        public abstract void AbortPayment();
        /// <summary>
        /// Base class for a payment unit
        /// </summary>
        /// <param name="parent">Parent Device</param>
        /// <param name="posFunction">PosFunctionEnum indicating the type of device</param>
        /// <param name="index">Index of the payment unit</param>
        /// <param name="simulation">Selector for simulation of the device</param>
        protected PaymentUnit(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.PaymentUnit, parent, posFunction, index, simulation)
        {
        }
    }
}
