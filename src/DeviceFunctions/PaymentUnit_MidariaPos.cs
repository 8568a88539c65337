/*
 * Wraps a MidariaPosManagerAttended card terminal as a PaymentUnit. The constructor reads two IP
 * connections from the device connection string, builds the manager and subscribes to all of its
 * events. StartPayment checks the amount and starts a transaction. Results come back later through
 * the TransactionFinished handler, which maps them to PaymentResultType and passes them to
 * NotifyPaymentResult. Cashier display, journal saving, receipt printer requests, abort, reprint
 * and repeat-message callbacks are passed on to this class's own events, so whoever owns this unit
 * answers the terminal's requests.
 */
using System;
using System.Collections.Generic;
using GaldaRex.Model;
using GaldaRex.Gpl;
using GaldaRex.Model.Resources;
using GaldaRex.MidariaPos;

using GaldaRex.Hardware.DataPorts;

using GaldaRex.Hardware.DeviceFunctions.MidariaPos;
using System.ServiceModel;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class PaymentUnit_MidariaPos : PaymentUnit
  {
        public MidariaPosManagerAttended.MidariaPosConfig Config
        {
            get { return _midariaPosManager.Config; }
        }

        public ReceiptPrinter ReceiptPrinter
        {
            get;
            private set;
        }


      private MidariaPosManagerAttended _midariaPosManager;
      /// <summary>
      /// Maps the manager's start result to the generic start result. StartPayment indexes it
      /// directly, so a start result missing here throws inside its try block and ends as
      /// StartPaymentResultEnum.Undefined.
      /// </summary>
      private Dictionary<MidariaPosManagerAttended.StartTransactionResultEnum, StartPaymentResultEnum> _startResultDictionary = new Dictionary<MidariaPosManagerAttended.StartTransactionResultEnum, StartPaymentResultEnum>
     {
       { MidariaPosManagerAttended.StartTransactionResultEnum.Success, StartPaymentResultEnum.Started },
       { MidariaPosManagerAttended.StartTransactionResultEnum.PaymentPending, StartPaymentResultEnum.PaymentPending },
       { MidariaPosManagerAttended.StartTransactionResultEnum.UnsavedJournal, StartPaymentResultEnum.UnsavedJournal},
       { MidariaPosManagerAttended.StartTransactionResultEnum.UnprintedTicket, StartPaymentResultEnum.UnprintedTicket},
       { MidariaPosManagerAttended.StartTransactionResultEnum.Undefined, StartPaymentResultEnum.Undefined }
     };

      /// <summary>
      /// Magnetic stripe and manual entry both count as credit card, and EMV counts as Device. The
      /// transaction handler indexes this map directly, so any other method of payment throws
      /// KeyNotFoundException there.
      /// </summary>
      private Dictionary<MidariaPosManagerAttended.MethodOfPaymentType, PaymentMethodEnum> _paymentMethodDictionary = new Dictionary<MidariaPosManagerAttended.MethodOfPaymentType, PaymentMethodEnum>
     {
         {MidariaPosManagerAttended.MethodOfPaymentType.MAGSTRIPE, PaymentMethodEnum.CreditCard},
         {MidariaPosManagerAttended.MethodOfPaymentType.MANUAL,    PaymentMethodEnum.CreditCard},
         {MidariaPosManagerAttended.MethodOfPaymentType.EMV,       PaymentMethodEnum.Device}
     };

      /// <summary>
      /// Request results not listed here are reported as PaymentResultEnum.Failed by the
      /// transaction handler.
      /// </summary>
      private Dictionary<RequestResultType, PaymentResultEnum> _paymentResultDictionary = new Dictionary<RequestResultType, PaymentResultEnum>
     {
       { RequestResultType.Success, PaymentResultEnum.Success },
       { RequestResultType.Aborted, PaymentResultEnum.Aborted },
       { RequestResultType.Timeout, PaymentResultEnum.Timeout },
       { RequestResultType.InvalidRequest, PaymentResultEnum.Failed }
     };

      public delegate void AbortResultDelegate();
      public event AbortResultDelegate AbortResult;
      public delegate void CashierInstructionEvent(List<string> lines);
      public delegate void CashierDisplayEvent(List<string> lines);
      public event CashierDisplayEvent CashierDisplay;
      public event CashierInstructionEvent CashierInstruction;
      public delegate bool SaveJournalRequestedEvent(string xml);
      public event SaveJournalRequestedEvent SaveJournalRequested;
      public delegate ReceiptPrinter PrintReceiptRequestedEvent();
      public event PrintReceiptRequestedEvent PrintReceiptRequested;
      public delegate void RepeatLastMessageResultEvent(string message);
      public event RepeatLastMessageResultEvent OnRepeatLastMessageResult;
      public delegate void TicketReprintResultEvent(string message);
      public event TicketReprintResultEvent OnTicketReprintResult;
      public delegate void NoResultTimeOutEvent();
      public event NoResultTimeOutEvent NoResultTimeOut;

      public PaymentUnit_MidariaPos(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
          :
          base(parent, posFunction, index, simulation)
      {

            string connectionString = parent.ConnectionString;
            string invalidConnectionStringFormatError = string.Format("Connection string for MIDARIA POS ({0}) does not match the excepted format \"<IP address>:<port>;<IP address>:<port>\"", connectionString);
            // The parser splits the string into connections. Each part must carry an IP address
            // and port, otherwise IpAddress is null and a FormatException with the expected format
            // is thrown.
            var parser = ConnectionStringParser.Parse(parent.ConnectionString);
            var cons = parser.Connections;

            // MIDARIA POS needs exactly two connections
            if (cons.Count != 2) throw new System.FormatException(invalidConnectionStringFormatError);

            // The first connection is passed to the manager as the POS endpoint and the second as
            // the sbm endpoint, so their order in the string matters.
            var posInfo = cons[0].IpAddress;
            if (posInfo == null) throw new System.FormatException(invalidConnectionStringFormatError);

            var sbmInfo = cons[1].IpAddress;
            if (sbmInfo == null) throw new System.FormatException(invalidConnectionStringFormatError);

            _midariaPosManager = new MidariaPosManagerAttended(posInfo.Address, posInfo.Port, sbmInfo.Address, sbmInfo.Port);
          _midariaPosManager.TransactionFinished += _midariaPosManager_TransactionFinished;
          _midariaPosManager.OnNoResultTimeout += _midariaPosManager_OnNoResultTimeout;
          _midariaPosManager.CashierDisplayLines += _midariaPosManager_CashierDisplayLines;
          _midariaPosManager.PrinterRequested += _midariaPosManager_PrinterRequested;
          _midariaPosManager.SaveJournalRequested += _midariaPosManager_SaveJournalRequested;
          _midariaPosManager.CashierInstruction += _midariaPosManager_CashierInstruction;
          _midariaPosManager.AbortResult += _midariaPosManager_AbortResult;
          _midariaPosManager.OnRepeatLastMessageResult += _midariaPosManager_OnRepeatLastMessageResult;
          _midariaPosManager.OnTicketReprinted += _midariaPosManager_OnTicketReprinted;
      }

      /// <summary>
      /// The bool returned by NotifyPaymentResult is passed back to the manager as this handler's
      /// answer. The amount is the paid amount only on Success and 0 for every other result, so an
      /// aborted or timed-out payment never reports money received.
      /// </summary>
      private bool _midariaPosManager_TransactionFinished(object sender, MidariaPosManagerAttended.MidariaPosTransactionResult transactionResult)
      {
          PaymentResultType paymentResult = new PaymentResultType();
          paymentResult.Reference = transactionResult.MerchantReference;
          var midariaPOSRequestResultType = transactionResult.Result;
          paymentResult.Amount = midariaPOSRequestResultType == RequestResultType.Success ? transactionResult.AmountPaid : 0M;
          if (_paymentResultDictionary.ContainsKey(midariaPOSRequestResultType))
          {
              paymentResult.PaymentResult = _paymentResultDictionary[midariaPOSRequestResultType];
            }
          else
          {
              paymentResult.PaymentResult = PaymentResultEnum.Failed;
            }
          // The failure text is the MidariaPosReportsError resource with "{0}" replaced by the
          // localized name of the request result. It is filled in for every result, including
          // Success.
          paymentResult.FailureReason = GaldaRexResource.Resource("MidariaPosReportsError").Replace("{0}", GaldaRexResource.Resource(midariaPOSRequestResultType));
          paymentResult.PaymentMethod = _paymentMethodDictionary[transactionResult.MethodOfPaymentType];

          return NotifyPaymentResult(paymentResult);
      }

      /// <summary>
      /// This handler and the relaying handlers below forward the manager's callbacks only when
      /// someone has subscribed. With no subscriber the callback is dropped.
      /// </summary>
      private void _midariaPosManager_OnNoResultTimeout()
      {
          if (NoResultTimeOut != null)
          {
            NoResultTimeOut();
          }

      }

      private void _midariaPosManager_CashierDisplayLines(List<string> lines)
      {
          if (CashierDisplay != null)
          {
              CashierDisplay(lines);
          }
      }

      private void _midariaPosManager_CashierInstruction(List<string> lines)
      {
          if (CashierInstruction != null)
          {
              CashierInstruction(lines);
          }
      }

      private bool _midariaPosManager_SaveJournalRequested(List<TicketLine> lines)
      {
          // The ticket lines are serialized to an XML string for the subscriber. The manager gets
          // false when nobody is subscribed, so without a handler no journal counts as saved.
          return SaveJournalRequested != null && SaveJournalRequested(SerializationHelper.Serialize(lines));
      }

      private void _midariaPosManager_AbortResult()
      {
          if (AbortResult != null)
            {
                AbortResult();
            }
      }

      private void _midariaPosManager_OnRepeatLastMessageResult(MidariaPosManagerAttended.RepeatLastMessageResultEnum result)
      {
          if (OnRepeatLastMessageResult !=null)
          {
              OnRepeatLastMessageResult(GaldaRexResource.Resource(result));
          }
      }

      private void _midariaPosManager_OnTicketReprinted(GaldaRex.MidariaPos.RequestResultType result)
      {
          if (OnTicketReprintResult != null)
          {
              // A successful reprint is reported as an empty string and any other result as
              // "failed". Subscribers can therefore treat an empty message as success.
              OnTicketReprintResult(result == RequestResultType.Success ? String.Empty : "failed");
              }
      }


        /// <summary>
        /// Returns the printer supplied by the subscriber, or null when nobody handles
        /// PrintReceiptRequested, so the manager has to cope with having no printer.
        /// </summary>
        private ReceiptPrinter _midariaPosManager_PrinterRequested() 
      {
          if (PrintReceiptRequested!=null)
          {
              return PrintReceiptRequested();
          }
          return null;
      }

      public override StartPaymentResultEnum StartPayment(decimal amount, string paymentReference, int shift)
      {
        DebugLog.LogInfo(
            $"PaymentUnit_MidariaPos.StartPayment: starting payment on POS terminal for invoice with amount {amount} and payment method {MidariaPosManagerAttended.MethodOfPaymentType.EMV}");
        // Valid amounts lie in the range above 0 up to 99999.99 inclusive. For example, 0 returns
        // AmountTooLow, 99999.99 is started and 100000 returns AmountTooHigh, all without
        // contacting the terminal.
        if (amount <= 0)
        {
          return StartPaymentResultEnum.AmountTooLow;
        }
        else if (amount > 99999.99M)
        {
          return StartPaymentResultEnum.AmountTooHigh;
        }
        else
        {
          var startTransactionResult = MidariaPosManagerAttended.StartTransactionResultEnum.Undefined;
          try
          {
            // Exceptions from the manager, including a failed map lookup, are logged and end as
            // Undefined below, so callers never see them thrown.
            startTransactionResult = _midariaPosManager.StartTransaction(amount, paymentReference, shift);
            return _startResultDictionary[startTransactionResult];
          }
          catch(Exception ex)
          {
            DebugLog.LogError("An exception occurred while attempting to start a transaction on the MIDARIA POS: " + ex.ToString());
          }
        }

        return StartPaymentResultEnum.Undefined;
      }

      public override void AbortPayment()
      {
          // Only asks the manager to abort. The outcome comes back asynchronously through the
          // AbortResult event and the transaction result.
          _midariaPosManager.Abort();
      }

        public void PrintLastTicket()
        {
            _midariaPosManager.PrintLastTicket();
        }

        public void RepeatLastMessage()
        {
            _midariaPosManager.RepeatLastMessage();
        }
    }
}
