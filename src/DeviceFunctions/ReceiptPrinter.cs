/*
 * Base for receipt printers: RequestPrint puts requests in a queue whose background thread hands
 * the oldest unfinished request to the printer, one at a time, and waits for it. A derived class
 * starts printing in _BeginPrint and reports the outcome through OnPrintComplete or OnPrintFailed,
 * which either remove the request on success or mark it Completed so it stays queued until retried
 * or canceled. Status changes are mapped onto the function's availability and raised as
 * StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Barcode;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public abstract class ReceiptPrinter : DeviceFunction
	{
		/// <summary>
		/// Holds print requests shared between callers and one background thread; _lock guards the
		/// list and the ID counter.
		/// </summary>
		public class Queue
		{
			public delegate void PrintRequestedEvent(PrintRequest request);

			private List<PrintRequest> _requests = new List<PrintRequest>();

			private readonly object _lock = new object();

			private int _requestID;

			private Thread _thread;

			private ReceiptPrinter _printer;

			public event PrintRequestedEvent ExecutePrintRequested;

			public Queue(ReceiptPrinter printer)
			{
				_printer = printer;
				DebugLog.LogDebug($"ReceiptPrinter.Queue.ctor - {_printer.PosFunction} ({_printer.Device.ConnectionString})");
				_thread = new Thread(ThreadProc)
				{
					IsBackground = true
				};
				_thread.Start(this);
			}

			public void Add(PrintRequest request)
			{
				lock (_lock)
				{
					// IDs rise from 0 within each queue, and Remove and FindRequest match by ID
					// rather than by reference.
					request.RequestID = _requestID++;
					_requests.Add(request);
					DebugLog.LogDebug($"ReceiptPrinter.Queue.Add - pushed request with ID {request.RequestID} for {_printer.PosFunction} ({_printer.Device.ConnectionString})");
				}
			}

			public void Remove(PrintRequest request)
			{
				lock (_lock)
				{
					if (request == null)
					{
						return;
					}
					PrintRequest printRequest = _requests.Where((PrintRequest r) => r.RequestID == request.RequestID).FirstOrDefault();
					if (printRequest != null)
					{
						_requests.Remove(printRequest);
						DebugLog.LogDebug($"ReceiptPrinter.Queue.Add - popped request with ID {request.RequestID} for {_printer.PosFunction} ({_printer.Device.ConnectionString})");
					}
				}
			}

			public void RequestPrintExecute(PrintRequest request)
			{
				if (this.ExecutePrintRequested != null)
				{
					this.ExecutePrintRequested(request);
				}
			}

			public PrintRequest FindRequest(int requestID)
			{
				lock (_lock)
				{
					return _requests.Where((PrintRequest r) => r.RequestID == requestID).FirstOrDefault();
				}
			}

			public void UpdateRequestStatus(PrintRequest request)
			{
				PrintRequest printRequest = FindRequest(request.RequestID);
				if (printRequest != null)
				{
					printRequest.Status = request.Status;
				}
			}

			public void RetryRequest(int requestID)
			{
				PrintRequest request = FindRequest(requestID);
				if (request != null)
				{
					request.Status = PrintRequest.StatusEnum.Pending;
				}
			}

			public void CancelRequest(int requestID)
			{
				PrintRequest request = FindRequest(requestID);
				Remove(request);
			}

			/// <summary>
			/// Every 500 ms picks the oldest request that isn't Completed and starts it only if
			/// Pending, so an Executing request holds back all later ones until it completes or is
			/// removed; the event handler runs on this thread and blocks it while the print is
			/// awaited.
			/// </summary>
			public static void ThreadProc(object param)
			{
				Queue me = param as Queue;
				while (true)
				{
					PrintRequest executeRequest = null;
					lock (me._lock)
					{
						if (me._requests.Count() > 0)
						{
							DebugLog.LogDebug($"ReceiptPrinter.Queue.ThreadProc - {me._printer.PosFunction} queue= [ {string.Join(", ", me._requests.Select((PrintRequest r) => $"[{r.RequestID}-{r.Status} ({r.Lines.Count()} lines)]"))} ]");
							PrintRequest printRequest = me._requests.OrderBy((PrintRequest r) => r.TimeStamp).Where((PrintRequest r) => r.Status != PrintRequest.StatusEnum.Completed).FirstOrDefault();
							if (printRequest != null && printRequest.Status == PrintRequest.StatusEnum.Pending)
							{
								printRequest.Status = PrintRequest.StatusEnum.Executing;
								executeRequest = printRequest;
							}
						}
					}
					// the print is waited for outside the lock, so that Add and Remove don't wait for it
					if (executeRequest != null)
					{
						me.RequestPrintExecute(executeRequest);
					}
					Thread.Sleep(500);
				}
			}

			public void Clear()
			{
				lock (_lock)
				{
					_requests.Clear();
				}
			}
		}

		public enum PrintFailureEnum
		{
			Undefined,
			None,
			CoverOpened,
			FeedButtonActive,
			PaperEnd,
			AutomaticallyRecoverable,
			Timeout,
			ExceptionOccurred,
			UnrecoverableError,
			GeneralError,
			AutoCutterError
		}

		public enum ReceiptPrintResultEnum
		{
			Undefined = 0,
			OK = 1,
			OK_PaperLow = 2,
			Failed = 3,
			Timeout = 4,
			Busy = 5,
			Canceled = 6
		}

		public enum ReceiptPrinterStatusEnum
		{
			Available,
			PaperLow,
			PaperEmpty,
			LidOpen,
			Unavailable
		}

		public delegate void PrintCompleteEvent(ReceiptPrinter sender, PrintRequest request, ReceiptPrintResultEnum result);

		public delegate void PrintFailedEvent(ReceiptPrinter sender, PrintRequest request, PrintFailureEnum failure);

		public delegate void PrinterStatusPropertyChangedEvent(ReceiptPrinter sender);

		public const int DefaultWidth = 40;

		private ReceiptPrinterStatusEnum _status = ReceiptPrinterStatusEnum.Unavailable;

		protected Device _parent;

		protected object _statusLock = new object();

		protected DateTime firstNotAvailableStatus = DateTime.MaxValue;

		private Queue _printQueue;

		protected PrintRequest _currentRequest;

		protected object _requestLock = new object();

		public abstract int ReceiptWidth { get; }

		public ReceiptPrinterStatusEnum Status
		{
			get
			{
				return _status;
			}
			protected set
			{
				// The change event is raised after the lock is released, so handlers don't run
				// while _statusLock is held.
				bool changed = false;
				lock (_statusLock)
				{
					if (_status != value)
					{
						_status = value;
						changed = true;
					}
				}
				if (changed)
				{
					OnStatusPropertyChanged();
				}
			}
		}

		public bool CanStartPrint
		{
			get
			{
				// Available and PaperLow allow a print to start, and so does LidOpen; PaperEmpty
				// and Unavailable don't.
				if (Status != ReceiptPrinterStatusEnum.Available && Status != ReceiptPrinterStatusEnum.PaperLow)
				{
					return Status == ReceiptPrinterStatusEnum.LidOpen;
				}
				return true;
			}
		}

		public event PrintFailedEvent PrintFailed;

		public event PrinterStatusPropertyChangedEvent StatusChanged;

		public event PrintCompleteEvent PrintComplete;

		public ReceiptPrinter(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(PosFunctionConfig.DeviceFunctionTypeEnum.ReceiptPrinter, parent, posFunction, index, simulation)
		{
			_parent = parent;
			// The queue's thread starts here, before any derived constructor body runs.
			_printQueue = new Queue(this);
			_printQueue.ExecutePrintRequested += _printQueue_ExecutePrintRequested;
		}

		/// <summary>
		/// Runs on the queue thread. The wait limit is 30 s in simulation, else 5 s plus 125 ms per
		/// line, e.g. 20 lines give 7500 ms; on timeout the request is completed as Timeout only if
		/// it is still Executing. If the printer can't start, the request is failed and marked
		/// Completed instead.
		/// </summary>
		private void _printQueue_ExecutePrintRequested(PrintRequest request)
		{
			if (CanStartPrint)
			{
				DebugLog.LogDebug(string.Format("ReceiptPrinter_printQueue_ExecutePrintRequested - {0}", PosFunction));
				_BeginPrint(request);
				WaitHandle requestComplete = request.RequestComplete;
				int numberOfMillisecondsTimeout = (base.SimulationMode ? 30000 : (5000 + request.Lines.Count() * 125));
				if (!requestComplete.WaitOne(numberOfMillisecondsTimeout) && request.Status == PrintRequest.StatusEnum.Executing)
				{
					OnPrintComplete(request, ReceiptPrintResultEnum.Timeout);
				}
			}
			else
			{
				OnPrintFailed(request);
			}
		}

		public PrintRequest RequestPrint(IEnumerable<string> lines, int numberOfPrints)
		{
			return RequestPrint((from l in lines
                                 select new TextLine
                                 {
                                     Content = l
                                 }).ToArray(), numberOfPrints);
		}

		/// <summary>
		/// The lines are copied, so later changes to the caller's array don't reach the queued
		/// request.
		/// </summary>
		public PrintRequest RequestPrint(ReceiptLine[] lines, int numberOfPrints)
		{
			PrintRequest printRequest = new PrintRequest
			{
				Lines = lines.ToArray(),
				NumberOfPrints = numberOfPrints
			};
			_printQueue.Add(printRequest);
			return printRequest;
		}

		/// <summary>
		/// OnPrintComplete and OnPrintFailed clear _currentRequest only when it is the request that
		/// finished.
		/// </summary>
		protected virtual void _BeginPrint(PrintRequest request)
		{
			_currentRequest = request;
		}

		/// <summary>
		/// Acts only while Status is Available: the first call records the time and returns, and a
		/// call more than 30 s after that time sets Unavailable.
		/// </summary>
		protected void SetStatusUnavailable()
		{
			if(this.Status == ReceiptPrinterStatusEnum.Available)
            {
				if(firstNotAvailableStatus == DateTime.MaxValue)
                {
					firstNotAvailableStatus = DateTime.Now;
					return;
                }

				if((DateTime.Now - firstNotAvailableStatus).TotalSeconds > 30)
                {
					this.Status = ReceiptPrinterStatusEnum.Unavailable;
                }
            }
		}

		protected void OnStatusPropertyChanged()
		{
			// PaperLow still counts as available, and Unavailable falls to the default and reports
			// NotPresent.
			switch (this.Status)
			{
				case ReceiptPrinterStatusEnum.Available:
					base.updateAvailability(AvailableEnum.Available);
					break;
				case ReceiptPrinterStatusEnum.PaperLow:
					base.updateAvailability(AvailableEnum.Available);
					break;
				case ReceiptPrinterStatusEnum.PaperEmpty:
					base.updateAvailability(AvailableEnum.ReceiptPrinter_PaperEmpty);
					break;
				case ReceiptPrinterStatusEnum.LidOpen:
					base.updateAvailability(AvailableEnum.ReceiptPrinter_LidOpen);
					break;
				default:
					base.updateAvailability(AvailableEnum.NotPresent);
					break;
			}
			if (this.StatusChanged != null)
			{
				this.StatusChanged(this);
			}
		}

		/// <summary>
		/// Signals RequestComplete unless skipEvent is set, which releases the queue thread, then
		/// raises PrintComplete while holding _requestLock; OK and OK_PaperLow remove the request,
		/// and any other result marks it Completed so the queue skips it but keeps it for
		/// RetryRequest. With a null request only the event is raised.
		/// </summary>
		protected void OnPrintComplete(PrintRequest request, ReceiptPrintResultEnum result, bool skipEvent = false)
		{
			DebugLog.LogDebug(string.Format("ReceiptPrinter.OnPrintComplete - request ID={0}, result={1}", request?.RequestID ?? 0, result));
			lock (_requestLock)
			{
				if (!skipEvent && request != null)
				{
					request.RequestComplete.Set();
				}
				if (_currentRequest == request)
				{
					_currentRequest = null;
				}
				if (this.PrintComplete != null)
				{
					this.PrintComplete(this, request, result);
				}
				if (result == ReceiptPrintResultEnum.OK || result == ReceiptPrintResultEnum.OK_PaperLow)
				{
					_printQueue.Remove(request);
				}
				else if (request != null)
				{
					request.Status = PrintRequest.StatusEnum.Completed;
					_printQueue.UpdateRequestStatus(request);
				}
				if (_currentRequest == request)
				{
					_currentRequest = null;
				}
			}
		}

		/// <summary>
		/// Marks the request Completed without signalling RequestComplete, then raises PrintFailed.
		/// </summary>
		protected void OnPrintFailed(PrintRequest request, PrintFailureEnum failure = PrintFailureEnum.Undefined)
		{
			request.Status = PrintRequest.StatusEnum.Completed;
			_printQueue.UpdateRequestStatus(request);
			if (_currentRequest == request)
			{
				_currentRequest = null;
			}
			if (this.PrintFailed != null)
			{
				this.PrintFailed(this, request, failure);
			}
		}

		/// <summary>
		/// Setting a request back to Pending lets the queue thread pick it again once it is the
		/// oldest unfinished request.
		/// </summary>
		public void RetryRequest(int requestID)
		{
			_printQueue.RetryRequest(requestID);
		}

		/// <summary>
		/// The request is removed before OnPrintComplete runs, so the Canceled result only signals
		/// and raises events; an unknown ID does nothing.
		/// </summary>
		public void CancelRequest(int requestID)
		{
			PrintRequest printRequest = _printQueue.FindRequest(requestID);
			if (printRequest != null)
			{
				_printQueue.CancelRequest(requestID);
				OnPrintComplete(printRequest, ReceiptPrintResultEnum.Canceled);
			}
		}

		public void ClearQueue()
		{
			_printQueue.Clear();
		}
	}
}
