/*
 * Keeps the register and an attended payment terminal in step. StartTransaction sends a payment
 * only when no payment is pending and no unprinted ticket or unsaved journal is left over. A
 * background thread serves the terminal's display, instruction, print and journal requests by
 * raising events, and each answer on the POS side is handled on its own thread. One lock guards
 * the pending flag and the no-result timer, and that timer ends a payment the terminal never
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.DeviceFunctions.MidariaPos;

namespace GaldaRex.MidariaPos
{
    /// <summary>
    /// Values are parsed from answers by name with a case-sensitive Enum.Parse, so the names must
    /// match the terminal's attribute text exactly. Replies to terminal requests use only Success
    /// and InvalidRequest.
    /// </summary>
    public enum RequestResultType
    {
        Success,
        Aborted,
        Timeout,
        InvalidRequest
    }

    public class TicketLine
    {
        public string Text { get; set; }
    }

    // Drives an attended MidariaPos payment terminal over two TCP connections. Each message is one XML element framed by
    // MidariaPosFraming (4-byte little-endian length, then UTF-8); an answer is named after its request + "Result".
    // POS connection (posAddress:posPort), opened by the manager for each request and closed after the terminal's answer:
    //   <Payment Amount Reference Shift/> -> <PaymentResult Result(RequestResultType) Reference Amount(paid) Method(MethodOfPaymentType)/>
    //   <Abort/> -> <AbortResult/>
    //   <RepeatLastMessage/> (the terminal sends its last request again) -> <RepeatLastMessageResult Result(RepeatLastMessageResultEnum)/>
    //   <PrintLastTicket/> (the terminal sends its last Print again) -> <PrintLastTicketResult Result(RequestResultType)/>
    // SBM connection (sbmAddress:sbmPort), kept open by the manager; the terminal's requests, each with <Line> children:
    //   <Display>, <Instruction>, <Print> (the ticket), <Journal> -> <DisplayResult Result="Success|InvalidRequest"/> etc.
    public class MidariaPosManagerAttended
    {
        /// <summary>
        /// NoResultTimeout is 180000 ms, three minutes from a sent Payment until it is given up.
        /// PrintTimeout is 60000 ms, one minute of waiting for the receipt printer.
        /// </summary>
        private const int NoResultTimeout = 180000;
        private const int PrintTimeout = 60000;

        /// <summary>
        /// StartTransaction returns Success when the Payment went out, and one of the three
        /// blocking reasons otherwise; it never returns Undefined.
        /// </summary>
        public enum StartTransactionResultEnum
        {
            Undefined,
            Success,
            PaymentPending,
            UnsavedJournal,
            UnprintedTicket
        }

        /// <summary>
        /// Parsed from the Method attribute of PaymentResult; numeric text such as "2" also parses,
        /// here to EMV.
        /// </summary>
        public enum MethodOfPaymentType
        {
            MAGSTRIPE,
            MANUAL,
            EMV
        }

        public enum RepeatLastMessageResultEnum
        {
            Success,
            NoMessage
        }

        public class MidariaPosTransactionResult
        {
            public string MerchantReference;
            public RequestResultType Result;
            public decimal AmountPaid;
            public MethodOfPaymentType MethodOfPaymentType;
        }

        public class MidariaPosConfig
        {
            public string PosAddress;
            public int PosPort;
            public string SbmAddress;
            public int SbmPort;
        }

        /// <summary>
        /// Raised on the answer's own thread, after the pending flag has been cleared and the timer
        /// stopped.
        /// </summary>
        public event Func<object, MidariaPosTransactionResult, bool> TransactionFinished;
        public event Action OnNoResultTimeout;
        public event Action<List<string>> CashierDisplayLines;
        public event Action<List<string>> CashierInstruction;
        /// <summary>
        /// Asked for a printer on every Print request from the terminal; a null reply, or no
        /// subscriber, makes that print fail.
        /// </summary>
        public event Func<ReceiptPrinter> PrinterRequested;
        /// <summary>
        /// Only a true return counts as saved; false, or no subscriber at all, leaves the journal
        /// unsaved.
        /// </summary>
        public event Func<List<TicketLine>, bool> SaveJournalRequested;
        public event Action AbortResult;
        public event Action<RepeatLastMessageResultEnum> OnRepeatLastMessageResult;
        public event Action<RequestResultType> OnTicketReprinted;

        private readonly object _lock = new object();
        private readonly Timer _noResultTimer;
        /// <summary>
        /// _paymentPending is set when a Payment is sent and cleared by its PaymentResult or by the
        /// timeout. The other two flags follow the last Print or Journal request, and any one of
        /// the three blocks StartTransaction.
        /// </summary>
        private bool _paymentPending;
        private bool _unprintedTicket;
        private bool _unsavedJournal;

        public MidariaPosConfig Config { get; private set; }

        public MidariaPosManagerAttended(string posAddress, int posPort, string sbmAddress, int sbmPort)
        {
            Config = new MidariaPosConfig { PosAddress = posAddress, PosPort = posPort, SbmAddress = sbmAddress, SbmPort = sbmPort };
            // Created stopped; only StartTransaction arms it.
            _noResultTimer = new Timer(NoResult, null, Timeout.Infinite, Timeout.Infinite);
            // The background thread does not keep the process alive and begins connecting to the
            // terminal as soon as the manager exists.
            new Thread(ServeTerminalRequests) { IsBackground = true }.Start();
        }

        #region POS requests

        public StartTransactionResultEnum StartTransaction(decimal amount, string reference, int shift)
        {
            lock (_lock)
            {
                // The order of the checks sets which reason is reported: a pending payment comes
                // first, then an unprinted ticket, then an unsaved journal.
                if (_paymentPending)
                {
                    return StartTransactionResultEnum.PaymentPending;
                }
                if (_unprintedTicket)
                {
                    return StartTransactionResultEnum.UnprintedTicket;
                }
                if (_unsavedJournal)
                {
                    return StartTransactionResultEnum.UnsavedJournal;
                }
                // If the connection or the write fails, Send throws before the flag is set and the
                // timer armed, so the caller can simply retry.
                Send(new XElement("Payment", new XAttribute("Amount", amount), new XAttribute("Reference", reference), new XAttribute("Shift", shift)));
                _paymentPending = true;
                // Each successful start re-arms the one-shot timer for three minutes from now.
                _noResultTimer.Change(NoResultTimeout, Timeout.Infinite);
                return StartTransactionResultEnum.Success;
            }
        }

        public void Abort()
        {
            // Abort, RepeatLastMessage and PrintLastTicket neither check nor change the flags;
            // each opens its own connection through Send.
            Send(new XElement("Abort"));
        }

        public void RepeatLastMessage()
        {
            Send(new XElement("RepeatLastMessage"));
        }

        public void PrintLastTicket()
        {
            Send(new XElement("PrintLastTicket"));
        }

        /// <summary>
        /// Opens a new connection for every request. The frame is written on the caller's thread,
        /// so connection and write errors reach the caller, and the answer is read on a background
        /// thread that takes over the client.
        /// </summary>
        private void Send(XElement request)
        {
            var client = new TcpClient(Config.PosAddress, Config.PosPort);
            try
            {
                MidariaPosFraming.Write(client.GetStream(), request);
            }
            catch
            {
                // No reader thread will take over the client after a failed write, so it is closed
                // here before rethrowing.
                client.Close();
                throw;
            }
            new Thread(() =>
            {
                try
                {
                    using (client)
                    {
                        // Each connection carries exactly one answer, and the client is disposed
                        // once that answer has been handled.
                        HandleAnswer(MidariaPosFraming.Read(client.GetStream()));
                    }
                }
                catch (Exception ex)
                {
                    // Read errors, bad answers and exceptions from event handlers are only logged.
                    // A PaymentResult lost this way leaves the payment pending until NoResult
                    // fires.
                    DebugLog.LogError(ex, "MidariaPosManagerAttended - answer to " + request.Name + " not handled");
                }
            }) { IsBackground = true }.Start();
        }

        private void HandleAnswer(XElement answer)
        {
            // Answers with any other name are ignored.
            switch (answer.Name.LocalName)
            {
                case "PaymentResult":
                    // The flag and timer are cleared before TransactionFinished is raised, so a
                    // handler can start the next transaction at once.
                    lock (_lock)
                    {
                        _paymentPending = false;
                        _noResultTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    // A missing Amount attribute or an unknown enum name throws here, after the
                    // pending flag has already been cleared, and Send's thread only logs it.
                    TransactionFinished?.Invoke(this, new MidariaPosTransactionResult
                    {
                        MerchantReference = (string)answer.Attribute("Reference"),
                        Result = Parse<RequestResultType>(answer, "Result"),
                        AmountPaid = (decimal)answer.Attribute("Amount"),
                        MethodOfPaymentType = Parse<MethodOfPaymentType>(answer, "Method")
                    });
                    break;
                case "AbortResult":
                    AbortResult?.Invoke();
                    break;
                case "RepeatLastMessageResult":
                    OnRepeatLastMessageResult?.Invoke(Parse<RepeatLastMessageResultEnum>(answer, "Result"));
                    break;
                case "PrintLastTicketResult":
                    OnTicketReprinted?.Invoke(Parse<RequestResultType>(answer, "Result"));
                    break;
            }
        }

        private static T Parse<T>(XElement message, string attribute)
        {
            // A missing attribute yields null, and Enum.Parse throws on null; for example,
            // Result="Aborted" yields RequestResultType.Aborted.
            return (T)Enum.Parse(typeof(T), (string)message.Attribute(attribute));
        }

        /// <summary>
        /// Runs on a thread-pool thread three minutes after the last start if no PaymentResult
        /// came. It frees the pending flag so a new transaction may start, then raises
        /// OnNoResultTimeout outside the lock.
        /// </summary>
        private void NoResult(object state)
        {
            lock (_lock)
            {
                _paymentPending = false;
            }
            OnNoResultTimeout?.Invoke();
        }

        #endregion

        #region Terminal requests

        /// <summary>
        /// Runs for the life of the process. It connects to the SBM endpoint and answers requests
        /// one at a time, each with exactly one reply named after the request plus "Result". Any
        /// error, such as a refused connection, a closed stream or bad XML, is logged, and a new
        /// connection follows.
        /// </summary>
        private void ServeTerminalRequests()
        {
            while (true)
            {
                try
                {
                    using (var client = new TcpClient(Config.SbmAddress, Config.SbmPort))
                    {
                        var stream = client.GetStream();
                        while (true)
                        {
                            XElement request = MidariaPosFraming.Read(stream);
                            // Only the text of direct Line children is passed on, in document
                            // order; attributes and other children are ignored.
                            bool success = HandleTerminalRequest(request.Name.LocalName, request.Elements("Line").Select(l => l.Value).ToList());
                            // The reply is written only after the handler returns, so a Print
                            // holds its reply back for up to PrintTimeout.
                            MidariaPosFraming.Write(stream, new XElement(request.Name.LocalName + "Result",
                                new XAttribute("Result", success ? RequestResultType.Success : RequestResultType.InvalidRequest)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.LogDebug("MidariaPosManagerAttended - terminal connection " + Config.SbmAddress + ":" + Config.SbmPort + ": " + ex.Message);
                }
                // Waits one second before reconnecting after any failure.
                Thread.Sleep(1000);
            }
        }

        private bool HandleTerminalRequest(string name, List<string> lines)
        {
            // Display and Instruction always succeed. Any other unknown name returns false and is
            // answered with InvalidRequest.
            switch (name)
            {
                case "Display":
                    CashierDisplayLines?.Invoke(lines);
                    return true;
                case "Instruction":
                    CashierInstruction?.Invoke(lines);
                    return true;
                case "Print":
                    // The print outcome sets both the flag and the reply; a failure blocks
                    // StartTransaction with UnprintedTicket until a later Print succeeds.
                    _unprintedTicket = !Print(lines);
                    return !_unprintedTicket;
                case "Journal":
                    // Comparing with true treats a null result from no subscriber the same as
                    // false.
                    _unsavedJournal = SaveJournalRequested?.Invoke(lines.Select(l => new TicketLine { Text = l }).ToList()) != true;
                    return !_unsavedJournal;
            }
            return false;
        }

        private bool Print(List<string> lines)
        {
            // Blocks the terminal connection thread until the printer reports this request or the
            // timeout passes.
            ReceiptPrinter printer = PrinterRequested?.Invoke();
            if (printer == null)
            {
                return false;
            }
            PrintRequest request = null;
            var result = ReceiptPrinter.ReceiptPrintResultEnum.Undefined;
            var done = new ManualResetEvent(false);
            ReceiptPrinter.PrintCompleteEvent complete = (sender, r, printResult) =>
            {
                // Completions of other print jobs on the same printer are ignored by comparing the
                // request reference.
                if (r == request)
                {
                    result = printResult;
                    done.Set();
                }
            };
            // A failure is routed through the same handler as a Failed result.
            ReceiptPrinter.PrintFailedEvent failed = (sender, r, failure) => complete(sender, r, ReceiptPrinter.ReceiptPrintResultEnum.Failed);
            printer.PrintComplete += complete;
            printer.PrintFailed += failed;
            request = printer.RequestPrint(lines, 1);
            // On timeout the result stays Undefined.
            done.WaitOne(PrintTimeout);
            // The handlers are removed either way, so they do not build up on the printer across
            // prints.
            printer.PrintComplete -= complete;
            printer.PrintFailed -= failed;
            // The result is checked against OK and OK_PaperLow; Undefined from a timeout and
            // Failed are neither of these.
            return result.In(ReceiptPrinter.ReceiptPrintResultEnum.OK, ReceiptPrinter.ReceiptPrintResultEnum.OK_PaperLow);
        }

        #endregion
    }
}
