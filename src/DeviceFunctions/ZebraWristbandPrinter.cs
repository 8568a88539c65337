using System;
using System.Linq;
using GaldaRex.Gpl.Logging;
using GaldaRex.Gpl;
using GaldaRex.Model;
using GaldaRex.Model.Extensions;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public static class ZebraPrinterExtensions
    {
		/// <summary>
		/// Only the first matching state is reported, in this order: paper or ribbon out, head
		/// open, not ready. Paper out with the head open gives NoWristbands.
		/// </summary>
		public static WristbandPrinter.RequestPrintResultEnum CheckPrinterStatus(this Zebra.Sdk.Printer.ZebraPrinter printer)
		{
			var printerState = WristbandPrinter.RequestPrintResultEnum.Ok;
			var printerStatus = printer.GetCurrentStatus();

			// Check the printer state (e.g out of paper, open, not ready)
			if (printerStatus.isPaperOut || printerStatus.isRibbonOut)
			{
				printerState = WristbandPrinter.RequestPrintResultEnum.NoWristbands;
			}
			else if (printerStatus.isHeadOpen)
			{
				printerState = WristbandPrinter.RequestPrintResultEnum.Open;
			}
			else if (!printerStatus.isReadyToPrint)
			{
				printerState = WristbandPrinter.RequestPrintResultEnum.PrinterNotReady;
			}

			return printerState;
		}
	}

	public class ZebraWristbandPrinter : WristbandPrinter
	{
		#region Fields

		private Zebra.Sdk.Comm.Connection _connection;

		#endregion

		#region Methods

		/// <summary>
		/// This returns null when no connection exists, and the caller maps that to
		/// NoPrintersFound.
		/// </summary>
		private Zebra.Sdk.Printer.ZebraPrinter GetPrinter()
		{
			// Connect
			this.OpenConnection();

			// Check the connection
			if (this._connection is null)
			{
				return default;
			}

			// Get the printer instance
			return Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(this._connection);
		}
		/// <summary>
		/// An already open connection is reused. Otherwise the first discovered USB Zebra printer
		/// is used, even if there are several.
		/// </summary>
		private void OpenConnection()
		{
			// Check the connection
			if (this._connection != null && this._connection.Connected)
			{
				return;
			}

			// Store the found ZebraPrinter objects
			var zebraUsbPrinters = Zebra.Sdk.Printer.Discovery.UsbDiscoverer.GetZebraUsbPrinters();
			if (!zebraUsbPrinters.Any())
			{
				// _connection is left as it was. On the first call it stays null.
				return;
			}

			// Select the first printer address
			var zebraUsbPrinter = zebraUsbPrinters.First();
			this._connection = new Zebra.Sdk.Comm.UsbConnection(zebraUsbPrinter.Address);

			// Open the connection
			this._connection?.Open();
		}
		private void CloseConnection()
		{
			// Close the connection
			this._connection?.Close();
		}

		#endregion

		#region Constructor(s)

		public ZebraWristbandPrinter(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) : base(parent, posFunction, index, simulation)
		{
		}

		#endregion

		#region Overrides of Wristband printer

		/// <inheritdoc />
		public override WristbandPrinter.RequestPrintResultEnum RequestPrint(Wristband wristband)
		{
			// Predefine a success result until the process fails
			var result = WristbandPrinter.RequestPrintResultEnum.Ok;

			// All exceptions become result codes. Connection failures are reported apart from
			// other errors.
			try
			{
				// Get the printer
				var printer = this.GetPrinter();
				if (printer is null)
				{
					return WristbandPrinter.RequestPrintResultEnum.NoPrintersFound;
				}

				// Check the printer status
				result = printer.CheckPrinterStatus();
				if (result != WristbandPrinter.RequestPrintResultEnum.Ok)
				{
					// Skip the printing
					return result;
				}

				// Convert the wristband content
				var fromBase64 = StringHelper.FromBase64String(wristband.MergedContent);

				// Send a print job
				printer.SendCommand(fromBase64);
			}
			catch (Zebra.Sdk.Comm.ConnectionException ex)
			{
				DebugLog.LogError($"{nameof(ZebraWristbandPrinter)}.{nameof(RequestPrint)} - exception occurred {ex}");

				// Set the connection error
				result = WristbandPrinter.RequestPrintResultEnum.ConnectionError;
			}
			catch (Exception ex)
			{
				DebugLog.LogError($"{nameof(ZebraWristbandPrinter)}.{nameof(RequestPrint)} - exception occurred {ex}");

				// Set the general error
				result = WristbandPrinter.RequestPrintResultEnum.GeneralError;
			}
			finally
			{
				// This also runs on the early returns, so each request closes the connection and
				// the next one discovers and reopens it.
				this.CloseConnection();
			}

			return result;
		}

		#endregion
	}
}
