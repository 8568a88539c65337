/*
 * Drives a payment terminal over the device's data port with a request and acknowledge protocol.
 * StartPayment, under a lock, moves the status out of Idle and runs _DoPayment on a new thread.
 * That thread sends the fixed-width request, resends until an ACK arrives, and then waits up to
 * three minutes from the last send for the response. HandleMessage runs as data arrives: single
 * bytes are ACK or NAK signals, and anything longer is parsed into the shared response, each case
 * waking the worker through one AutoResetEvent. The worker then closes the port, returns the
 * status to Idle and reports the outcome through NotifyPaymentResult.
 */
using System;
using System.Text;
using System.Threading;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;
using Common = GaldaRex.Model.Common;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    [Obsolete]
    public class PaymentUnit_Midaria : PaymentUnit
    {
        /// <summary>
        /// Counts retries after the first send; because the loop test is "&lt;= 3", a request is
        /// sent at most four times.
        /// </summary>
        private const int MaximumNumberOfRetries = 3;

        /// <summary>
        /// StartPayment accepts a new payment only while the status compares &lt;= Idle, so
        /// Undefined and Idle both allow a start.
        /// </summary>
        public enum StatusEnum
        {
            // Note: If adding new entries the order is important
            Undefined = 0,
            Idle = 1,
            Requesting = 2,
            WaitingForResponse = 3,
        }

        public PaymentUnit_Midaria(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
        {
        }

        /// <summary>
        /// Written by StartPayment, _DoPayment and SendPaymentRequest; HandleMessage accepts an ACK
        /// only while this is Requesting.
        /// </summary>
        public StatusEnum Status { get; private set; }

        /// <summary>
        /// Builds the 60-character request message; only Amount varies, and every other field is a
        /// constant.
        /// </summary>
        private class PaymentRequest
        {
            //MessageType fixed to 00C1
            private const string MessageType = "00C1";
            //DeviceId: always zero
            private const int TerminalNumber = 0;
            //VersionNumber: always one
            private const int VersionNumber = 1;
            //Amount(zero indien 0euro)
            public Decimal Amount = 0.0M;
            //ProductInfo: Empty
            private const string ProductInfo = "";
            //ReceiptNumber: fixed to 1
            private const int ReceiptNumber = 1;
            //TransactionType: Debit 
            private const int TransactionType = 0;
            //IndicatorAdditionalInfo: constant value 1, other values are not valid
            private const int IndicatorAdditionalInfo = 1;
            //additionalInfo: always contains currency code "EUR"
            private const string AdditionalInfo = "EUR";
            /// <summary>
            /// Three characters of "EUR" plus two for the indicator field give 5, which is sent as
            /// "005".
            /// </summary>
            private int LengthAdditionalInfo => AdditionalInfo.Length + 2;

            /// <summary>
            /// NumberOfRetries is increased by _DoPayment after each send that gets no ACK;
            /// Acknowledged is set by HandleMessage on the receiving side.
            /// </summary>
            public int NumberOfRetries;
            public bool Acknowledged;

            //convert to string according to MIDARIA protocol
            public override string ToString()
            {
                // Field widths in order: 4 type, 8 terminal, 1 version, 11 amount in cents, 20
                // blank product info, 6 receipt, 2 transaction type, 3 length, 2 indicator and 3
                // currency. For example, 12.34 becomes "00000001234". Math.Round uses banker's
                // rounding, so 0.125 gives 12 cents.
                return $"{MessageType}{TerminalNumber.ToString().PadLeft(8, '0')}{VersionNumber}" +
                        $"{(Math.Round(Amount * 100, 0)).ToString().PadLeft(11, '0')}" +
                        $"{ProductInfo.PadRight(20)}" +
                        $"{ReceiptNumber.ToString().PadLeft(6, '0')}" +
                        $"{TransactionType.ToString().PadLeft(2, '0')}" +
                        $"{LengthAdditionalInfo.ToString().PadLeft(3, '0')}" +
                        $"{IndicatorAdditionalInfo.ToString().PadLeft(2, '0')}" +
                        $"{AdditionalInfo}";
            }
        }

        /// <summary>
        /// Holds the terminal's reply as parsed by SetData; TransactionResult starts as NotOK, so a
        /// wait that ends without a parsed reply counts as not OK.
        /// </summary>
        private class PaymentResponse
        {

            /// <summary>
            /// Result of a payment for MIDARIA solutions
            /// </summary>
            public enum TransactionResultEnum
            {
                /// <summary>
                /// Values 0 to 10 match the single hex digit at the end of a response, e.g. 'A'
                /// maps to TrxStillBusyWithTransaction.
                /// </summary>
                OK = 0,
                NotOK,
                ValutaWrong,
                ProductInfoWrong,
                PriceLitreRateCheckFailed,
                TotalAmountNotEqualToSumSubtotal,
                SyntaxErrorTransactionFailed,
                AmountNotAllowed,
                AmountTooHigh,
                InvalidMessageVersionNumber,
                TrxStillBusyWithTransaction
            }

            public string MessageType;
            public int TerminalNumber;
            /// <summary>
            /// Parsed as the raw 12 digits with no scaling; _DoPayment reports the requested amount
            /// instead of this value.
            /// </summary>
            public decimal Amount;
            public string issuerInfo;
            public TransactionResultEnum TransactionResult = TransactionResultEnum.NotOK;

            /// <summary>
            /// Type of payment (cash / card)
            /// </summary>
            public PaymentMethodEnum PaymentType
            {
                get
                {
                    // A missing or empty issuer code gives Undefined, and so do "CH" or "CK" in
                    // any letter case; any other code gives Card.
                    PaymentMethodEnum paymentType = PaymentMethodEnum.Undefined;
                    if (!String.IsNullOrEmpty(this.issuerInfo))
                    {
                        if (string.Equals("CH", this.issuerInfo, StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals("CK", this.issuerInfo, StringComparison.InvariantCultureIgnoreCase))
                            paymentType = PaymentMethodEnum.Undefined;
                        else
                            paymentType = PaymentMethodEnum.Card;
                    }
                    return paymentType;
                }
            }

            //parse received string
            public void SetData(string data)
            {
                // Fields are read at fixed positions: 0-3 type, 4-11 terminal and 12-23 amount.
                // Shorter or non-numeric data makes Substring or Parse throw.
                MessageType = data.Substring(0, 4);
                TerminalNumber = int.Parse(data.Substring(4, 8));
                Amount = decimal.Parse(data.Substring(12, 12));

                // The issuer code at positions 24-25 is read only when the data has more than 25
                // characters; otherwise it stays null and PaymentType is Undefined.
                if (data.Length > 25)
                    issuerInfo = data.Substring(24, 2);

                // The last character is read as one hex digit, e.g. "0" gives OK and "8" gives
                // AmountTooHigh; a non-hex character makes Convert throw.
                TransactionResult = (TransactionResultEnum) Enum.ToObject(typeof (TransactionResultEnum),
                    Convert.ToInt32(data.Substring(data.Length - 1), 16));
            }
        }

        /// <summary>
        /// Shared between the worker thread and HandleMessage, which sets the request's
        /// Acknowledged flag and fills the response's fields.
        /// </summary>
        private PaymentRequest _paymentRequest;
        private PaymentResponse _paymentResponse;

        /// <summary>
        /// HandleMessage sets this on a NAK, an accepted ACK or a response. Each Set releases one
        /// WaitOne in _DoPayment, and the event then resets itself.
        /// </summary>
        private AutoResetEvent _messageReceivedEvent = new AutoResetEvent(false);

        private void _DoPayment(object o)
        {
            _paymentRequest = o as PaymentRequest;
            DebugLog.LogInfo($"MIDARIA started transaction");

            bool eventResult = false;

            if (Status == StatusEnum.Undefined)
                Status = StatusEnum.Idle;

            // Create result for OnPaymentResult
            PaymentResultType paymentResult = new PaymentResultType();

            try
            {
                // Opens the port if it is closed; if it still isn't open afterwards, the else
                // branch reports Failed.
                if (!this.Device.DataPort.IsOpen)
                    this.Device.DataPort.Open(true);

                if (this.Device.DataPort.IsOpen)
                {
                    _paymentResponse = new PaymentResponse();

                    DateTime sentTime = DateTime.MinValue;

                    //send the message maximum three times (retry)
                    while (_paymentRequest.NumberOfRetries <= MaximumNumberOfRetries &&
                        !_paymentRequest.Acknowledged)
                    {
                        if (_paymentRequest.NumberOfRetries > 0)
                        {
                            DebugLog.LogInfo($"MIDARIA No ACK received, resend request, number of retries: {_paymentRequest.NumberOfRetries}");
                        }
                        // SendPaymentRequest sets the status to Requesting, so an ACK is only
                        // accepted after the request has gone out.
                        SendPaymentRequest();
                        sentTime = DateTime.Now;

                        //wait for response, timeout is in ms
                        eventResult = _messageReceivedEvent.WaitOne(3000);

                        // A NAK or a 3-second timeout both leave Acknowledged false and count as a
                        // retry, e.g. NAK, NAK, ACK ends the loop after three sends.
                        if (!_paymentRequest.Acknowledged)
                        {
                            _paymentRequest.NumberOfRetries++;
                        }
                    }

                    // Without an ACK the status stays Requesting, so the response wait below is
                    // skipped and the result is Failed.
                    if (_paymentRequest.Acknowledged)
                    {
                        Status = StatusEnum.WaitingForResponse;
                    }
                    else
                    {
                        DebugLog.LogInfo($"MIDARIA No ACK received, payment has been failed");

                        paymentResult.Amount = 0;
                        paymentResult.PaymentResult = PaymentResultEnum.Failed;
                    }

                    if (Status == StatusEnum.WaitingForResponse)
                    {
                        // The three-minute limit counts from the last send, not from the ACK, so
                        // time already spent waiting for the ACK is subtracted.
                        DateTime whenTimeoutTime = sentTime.AddMinutes(3);
                        int wait = (int)(whenTimeoutTime - DateTime.Now).TotalMilliseconds;
                        eventResult = _messageReceivedEvent.WaitOne(wait);      // Wait until timeout time

                        // Forcing NotOK sends a timeout to the default branch, where eventResult
                        // being false selects Undefined rather than Failed.
                        if (!eventResult)
                        {
                            DebugLog.LogInfo("MIDARIA Maximum time of payment exceeded, payment failed;");
                            _paymentResponse.TransactionResult = PaymentResponse.TransactionResultEnum.NotOK;
                        }

                        switch (_paymentResponse.TransactionResult)
                        {
                            case PaymentResponse.TransactionResultEnum.OK:
                                // The reported amount is the requested amount, not the one parsed
                                // from the response.
                                paymentResult.Amount = _paymentRequest.Amount;
                                paymentResult.PaymentResult = PaymentResultEnum.Success;
                                paymentResult.PaymentMethod = _paymentResponse.PaymentType;

                                DebugLog.LogInfo($"MIDARIA Transaction successful (type:{paymentResult.PaymentMethod.ToString()})");
                                break;

                            default:

                                // eventResult being true means a reply or a NAK woke the wait; a
                                // NAK leaves TransactionResult at its initial NotOK, so it is
                                // reported as Failed.
                                if (eventResult)
                                {
                                    //fire failed transaction result
                                    DebugLog.LogInfo($"MIDARIA Transaction failed: {_paymentResponse.TransactionResult}");

                                    paymentResult.Amount = 0;
                                    paymentResult.PaymentResult = PaymentResultEnum.Failed;
                                }
                                else
                                {
                                    //fire transaction timeout result
                                    DebugLog.LogInfo($"MIDARIA Transaction timeout, result undefined");

                                    paymentResult.Amount = 0;
                                    paymentResult.PaymentResult = PaymentResultEnum.Undefined;
                                }
                                break;
                        }
                    }

                    // Reset status to idle
                    Status = StatusEnum.Idle;
                }
                else
                {
                    paymentResult.Amount = 0;
                    paymentResult.PaymentResult = PaymentResultEnum.Failed;
                    Status = StatusEnum.Idle;
                    DebugLog.LogInfo("MIDARIA transaction is in a invalid state or the connection has not been established");
                }
            }
            finally
            {
                // This runs even when an exception leaves the try block, but in that case the
                // NotifyPaymentResult call below is not reached.
                this.Device.DataPort.Close();
            }

            //finish
            NotifyPaymentResult(paymentResult);
        }

        public override void HandleMessage(Byte[] message)
        {
            DebugLog.LogDebug($"MIDARIA Handle message data={Encoding.ASCII.GetString(message)}");

            // Single-byte messages are protocol signals; a message of any other length is treated
            // as a full response.
            if (message.Length == 1)
            {
                if (message[0] == (byte)Common.Signals.Nak)
                {
                    DebugLog.LogDebug($"MIDARIA NAK received");
                    _messageReceivedEvent.Set();
                }

                // An ACK is accepted only while Requesting; in any other status it is ignored and
                // does not wake the worker.
                if (message[0] == (byte)Common.Signals.Ack &&
                    Status == StatusEnum.Requesting)
                {
                    DebugLog.LogDebug($"MIDARIA ACK received");
                    _paymentRequest.Acknowledged = true;
                    _messageReceivedEvent.Set();
                }
            }
            else
            {
                string s = Encoding.ASCII.GetString(message);
                DebugLog.LogDebug($"MIDARIA Response received, data={s}");
                // Writes into the response object that _DoPayment created for the current payment,
                // then signals the worker.
                _paymentResponse.SetData(s);
                _messageReceivedEvent.Set();
            }
        }

        public override StartPaymentResultEnum StartPayment(decimal amount, string paymentReference, int shift = 0 )
        {
            StartPaymentResultEnum returnValue = StartPaymentResultEnum.Undefined;

            // The lock makes the status check and the switch to Requesting a single step, so two
            // concurrent calls cannot both start a thread.
            lock (this)
            {
                if (Status <= StatusEnum.Idle)
                {
                    Status = StatusEnum.Requesting; // a second call before the thread sends the request is refused
                    PaymentRequest request = new PaymentRequest() {Amount = amount};
                    Thread thread = new Thread(_DoPayment);
                    // The request travels to _DoPayment as the thread argument; this method
                    // returns Started without waiting for the payment result.
                    thread.Start(request);

                    returnValue = StartPaymentResultEnum.Started;
                }
                else
                {
                    // Any status above Idle means a payment is already in progress.
                    returnValue = StartPaymentResultEnum.PaymentPending;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Send an ACK/NAK signal
        /// </summary>
        /// <param name="signalByte">value of the byte to sent (ACK or NAK)</param>
        internal void SendSignal(byte signalByte)
        {
            string signalText = string.Empty;

            // Only ACK and NAK are logged, NAK at info level; any other byte is sent without a log
            // entry.
            switch (signalByte)
            {
                case (byte)Common.Signals.Ack:
                    signalText = "ACK";
                    DebugLog.LogDebug($"Send {signalByte} ({signalText})");
                    break;
                case (byte)Common.Signals.Nak:
                    signalText = "NAK";
                    DebugLog.LogInfo($"Send {signalByte} ({signalText})");
                    break;
            }

            Device.Send(new Byte[] { signalByte });
        }

        private void SendPaymentRequest()
        {
            string message = _paymentRequest.ToString();
            DebugLog.LogDebug($"MIDARIA Send request data={message}");
            Device.Send(GetBytes(message));
            // Set again on every send, retries included.
            Status = StatusEnum.Requesting;
        }

        public override void AbortPayment()
        {
        }
    }
}
