/*
 * Drives an Epson receipt printer with ESC/POS byte commands sent through the parent
 * Device_EpsonPos. The parent's periodic task event either prints the pending request or, at most
 * about every five seconds, polls the paper status. Status queries share a handshake: under the
 * parent's send-and-receive lock, _sending is set, the parent's reset event is cleared and a query
 * is sent. HandleMessage then copies the reply and signals the event, and the waiting code reads
 * _lastReceivedMessage. DoPrint writes the text and barcode lines, cuts the paper and then checks
 * the print process status to decide whether the print succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaldaRex.Model;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Barcode;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class ReceiptPrinter_Epson : ReceiptPrinter
  {
    /// <summary>
    /// Gets the receipt width, by default 40
    /// </summary>
    public override int ReceiptWidth
    {
      get
      {
        return DefaultWidth;
      }
    }

    /// <summary>
    /// Barcode symbology codes sent after the barcode command. PrintBarcode handles only these
    /// three types, and any other type sends an empty command.
    /// </summary>
    private Dictionary<Barcode.BarcodeType, byte> _barcodeTypes = new Dictionary<Barcode.BarcodeType, byte>
    {
      { Gpl.Barcode.Barcode.BarcodeType.EAN8, 0x03 },
      { Gpl.Barcode.Barcode.BarcodeType.CODE128, 0x49 },
      { Gpl.Barcode.Barcode.BarcodeType.EAN13, 2 }
    };

    /// <summary>
    /// True only while a status query waits for its reply. HandleMessage ignores every incoming
    /// message outside that window.
    /// </summary>
    private bool _sending;
    private byte[] _lastReceivedMessage;
    /// <summary>
    /// Time of the last paper status poll. It starts at MinValue so the first idle run polls at
    /// once.
    /// </summary>
    private DateTime _lastStatusCheck = DateTime.MinValue;

    public ReceiptPrinter_Epson(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) :
      base(parent, posFunction, index, simulation)
    {
      // The parent must be a Device_EpsonPos, because its task event, lock and reset event are
      // used throughout this class.
      _lastReceivedMessage = null;
      (parent as Device_EpsonPos).RunEpsonPosDeviceTasks += ReceiptPrinter_Epson_RunEpsonPosDeviceTasks;
    }

    /// <summary>
    /// Called on each task tick raised by the parent device. A pending request with lines, a
    /// positive print count and CanStartPrint is printed. Otherwise the status is polled when more
    /// than 5 seconds have passed, or when the clock has moved back more than 5 seconds.
    /// </summary>
    void ReceiptPrinter_Epson_RunEpsonPosDeviceTasks()
    {
      var dataPortOpen = Device.DataPort.IsOpen;
      try
      {
      PrintRequest currentRequest;
      lock (_requestLock)
      {
        // Takes a snapshot of the current request under the request lock, so the rest of the tick
        // works on one request object.
        currentRequest = _currentRequest;
      }
      if ((currentRequest != null) && (currentRequest.Lines.Count() > 0) && (currentRequest.NumberOfPrints > 0) && (this.CanStartPrint))
      {
        if (!dataPortOpen)
        {
          Device.DataPort.Open(true);
        }
        if (!Device.DataPort.IsConnected)
        {
          SetStatusUnavailable();
          return;
        }

        PrintFailureEnum result = PrintFailureEnum.None;
        // Prints NumberOfPrints copies but stops at the first copy that reports a failure. A
        // request with 3 copies whose second copy hits paper end prints twice and then reports
        // PaperEnd.
        for (int i = 0; (result == PrintFailureEnum.None) && (i < currentRequest.NumberOfPrints); i++)
        {
          result = DoPrint();
        }

        if (result == PrintFailureEnum.None)
        {
          OnPrintComplete(currentRequest, ReceiptPrintResultEnum.OK, false);
        }
        else
        {
          OnPrintFailed(currentRequest, result);
        }
      }
      else if ((_lastStatusCheck.AddSeconds(5) < DateTime.Now) || ((_lastStatusCheck.AddSeconds(-5) > DateTime.Now)))
      {
        if (!dataPortOpen)
        {
          Device.DataPort.Open(true);
        }
        if (!Device.DataPort.IsConnected)
        {
          SetStatusUnavailable();
          return;
        }

        CheckPrinterStatus();
        _lastStatusCheck = DateTime.Now;
      }
      }
      catch (Exception err)
      {
        DebugLog.LogError("RunEpsonPosDeviceTasks - Exception while execution the function ReceiptPrinter_Epson_RunEpsonPosDeviceTasks: " + err.ToString());
      }
      finally
      {
        // Closes the port only if it was closed when this tick began, so a port that was open
        // before stays open. This also runs after the early returns.
        if (!dataPortOpen)
        {
          Device.DataPort.Close();
        }
      }
    }

    public override void HandleMessage(byte[] message)
    {
      if (_sending)
      {
        // Copies the reply so that later reuse of the incoming buffer cannot change it. Setting
        // the event then releases the WaitOne in the query method.
        _lastReceivedMessage = new byte[message.Length];
        message.CopyTo(_lastReceivedMessage, 0);

        (_parent as Device_EpsonPos)._ResetEvent.Set();
      }
    }

    /// <summary>
    /// Sends two status queries in turn and waits up to 1000 ms for each. A timeout returns Timeout
    /// at once. Failure bits found in the first reply return right away, so the second query is
    /// sent only when the first reply shows no failure. Exceptions become ExceptionOccurred.
    /// </summary>
    protected PrintFailureEnum CheckPrintProcessStatus()
    {
      PrintFailureEnum result = PrintFailureEnum.None;
      try
      {
        bool received = false;
        lock ((_parent as Device_EpsonPos)._sendAndReceiveLock)
        {
          _sending = true;
          _lastReceivedMessage = new byte[0];
          (_parent as Device_EpsonPos)._ResetEvent.Reset();
          Device.Send(new byte[] { 0x10, 0x04, 0x02 });
          received = (_parent as Device_EpsonPos)._ResetEvent.WaitOne(1000);
          _sending = false;
        }

        if (!received)
        {
          DebugLog.LogError("CheckPrintProcessStatus - Timeout while retrieving the Epson print process status on " + _parent.ConnectionString);
          return PrintFailureEnum.Timeout;
        }
        
        if (_lastReceivedMessage.Length > 0)
        {
          // Zero bytes are skipped. Within a byte, the first matching bit in the order cover,
          // feed, paper end, error wins. A later non-zero byte overwrites the result of an earlier
          // one.
          foreach (var data in _lastReceivedMessage.Where(x => x != 0))
          {
            if ((data & 0x04) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - The cover of the Epson printer is open" + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.CoverOpened;
            }
            else if ((data & 0x08) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Paper is being fed with the paper FEED button." + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.FeedButtonActive;
            }
            else if ((data & 0x20) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Epson printing stopped due to paper end. " + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.PaperEnd;
            }
            else if ((data & 0x40) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Error occurred. " + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.GeneralError;
            }
          }

          if (result != PrintFailureEnum.None)
          {
            return result;
          }
        }
        else
        {
          Gpl.Logging.DebugLog.LogDebug("----- !!!!NOT!!!!! handling PRINTER status (1)");
        }

        lock ((_parent as Device_EpsonPos)._sendAndReceiveLock)
        {
          _sending = true;
          _lastReceivedMessage = new byte[0];
          (_parent as Device_EpsonPos)._ResetEvent.Reset();
          Device.Send(new byte[] { 0x10, 0x04, 0x03 });
          received = (_parent as Device_EpsonPos)._ResetEvent.WaitOne(1000);
          _sending = false;
        }

        if (!received)
        {
          DebugLog.LogError("CheckPrintProcessStatus - Timeout while retrieving the Epson print process status on " + _parent.ConnectionString);
          return PrintFailureEnum.Timeout;
        }

        if (_lastReceivedMessage.Length > 0)
        {
          foreach (var data in _lastReceivedMessage.Where(x => x != 0))
          {
            // Within a byte the checks run in the order autocutter, unrecoverable, recoverable. If
            // no bit is set, the result stays None and counts as a successful print.
            if ((data & 0x08) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Autocutter error. " + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.AutoCutterError;
            }
            else if ((data & 0x20) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Unrecoverable error. " + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.UnrecoverableError;
            }
            else if ((data & 0x40) > 0)
            {
              DebugLog.LogError("CheckPrintProcessStatus - Recoverable error. " + Gpl.StringHelper.GetHexStringFromBytes(_lastReceivedMessage));
              result = PrintFailureEnum.AutomaticallyRecoverable;
            }
          }
        }
        else
        {
          Gpl.Logging.DebugLog.LogDebug("----- !!!!NOT!!!!! handling PRINTER status (2)");
        }
      }
      catch (Exception ex)
      {
        DebugLog.LogError(ex, "CheckPrintProcessStatus - Exception while retrieving the Epson print process status on " + _parent.ConnectionString);
        result = PrintFailureEnum.ExceptionOccurred;
      }
      return result;
    }

    private void PrintLine(String line)
    {
      Device.Send(GetBytes(line));
      // Each text line is followed by a one-line feed, which ends the line on paper.
      FeedNewLines(1);
    }

    private void PrintBarcode(String code, Barcode.BarcodeType type)
    {
      //Voer een horizontale uitlijning uit (0=links gelijkgetrokken, 1=centreren, 2=rechts gelijkgetrokken)
      Device.Send(new byte[] { 0x1b, 0x61, 0x31 });

      //8. Bedrukt alleen de onderzijde van een barcode in de HRI (HRI = Human Readable Interpretation)
      Device.Send(new byte[] { 0x1d, 0x48, 0x32 });

      //Dit programma stelt de n-manipulatie in het barcode-afdrukgebied in 
      Device.Send(new byte[] { 0x1d, 0x68, 0x8c }); //140

      //142. Wijzigt de breedte van de smalste barcode-elementen (één punt = 0,125 mm)
      Device.Send(new byte[] { 0x1d, 0x77, 2 });


      // The command layout depends on the type. EAN8 and EAN13 send the digits followed by a 0
      // terminator. CODE128 sends a length byte followed by the data.
      List<byte> command = new List<byte>();
      byte[] stringData = null;

      if (type == Barcode.BarcodeType.EAN8) // Barcode Index 2
      {
        stringData = GetBytes(code);
        //Barcodes. Barcode.
        //types geschikt. JAN. EAN. en. UPC. codes.
        //Page 25 - 55
        command.AddRange(new byte[] {0x1d, 0x6B, _barcodeTypes[type] });
        command.AddRange(stringData);
        command.AddRange(new byte[] { 0x00});
      }
      else if (type == Barcode.BarcodeType.CODE128)
      {
        stringData = GetBytes(code);

        //Barcodes. Barcode types
        //ondersteund. CODE39 en. ITF codes.
        //Barcode index 1
        //page 63
        command.AddRange(new byte[] { 0x1d, 0x6B, _barcodeTypes[type], (byte)(stringData.Count() + 2), 0x7b, 0x41 });
        command.AddRange(stringData);
      }
      else if (type == Barcode.BarcodeType.EAN13) // Barcode Index 3
      {
        //Maak barcode 13 cijferig (ean13)
        stringData = GetBytes(code.PadLeft(13, '0'));
      
        command.AddRange(new byte[] { 0x1d, 0x6B, _barcodeTypes[type]});
        command.AddRange(stringData);
        command.AddRange(new byte[] { 0x00 });
      }

      Device.Send(command.ToArray());
      FeedNewLines(1);
      // Sets alignment back to left after the barcode, so the following text is not centered.
      Device.Send(new byte[] { 0x1b, 0x61, 0x30 });
    }

    private void SetFont(Boolean doubleWidth, Boolean doubleHeight)
    {
      // Bit 0x10 doubles the width and bit 0x01 doubles the height. Both together send 0x11, and
      // neither sends 0x00, which is normal size.
      byte font = 0x00;
      if (doubleWidth)
      {
        font = (byte)(font | 0x10);
      }
      if (doubleHeight)
      {
        font = (byte)(font | 0x01);
      }
      Device.Send(new byte[] { 0x1d, 0x21, font });
    }

    /// <summary>
    /// Prints the lines of the current request.
    /// </summary>
    private PrintFailureEnum DoPrint()
    {
      Int32 linesPrinted = 0;
      var printStatus = PrintFailureEnum.Undefined;
      if (_currentRequest.Lines.Count() > 0)
      {
        try
        {
          SelectPeripheralDevice();
          InitPrinter();
          foreach (var line in _currentRequest.Lines)
          {
            if (line is TextLine)
            {
              var textLine = line as TextLine;
              string lineString = textLine.Content;
              SetFont(textLine.DoubleWidth, textLine.DoubleHeight);
              if (lineString.Length <= ReceiptWidth)
              {
                PrintLine(textLine.Content);
                linesPrinted++;
              }
              else
              {
                // split lines if longer than receipt width
                var numChunks = (Int32)Math.Ceiling((Double)lineString.Length / (Double)ReceiptWidth);
                var chunks = Enumerable.Range(0, numChunks).Select(i => lineString.Substring(i * ReceiptWidth, (lineString.Length - i * ReceiptWidth) > ReceiptWidth ? ReceiptWidth : (lineString.Length - i * ReceiptWidth))).ToList();

                foreach (var chunk in chunks)
                {
                  PrintLine(chunk);
                  linesPrinted++;
                }
              }

              // Resets the font after every text line, so double size applies only to that line.
              SetFont(false, false);
            }
            else if (line is BarcodeLine)
            {
              var barLine = line as BarcodeLine;
              PrintBarcode(barLine.Barcode.code, barLine.Barcode.type);
            }
          }
          // Waits 21 ms per printed text line before the cut and the status check. For example, 10
          // lines wait 210 ms. Barcode lines are not counted.
          Thread.Sleep(linesPrinted * 21);

          FinalizeReceipt();
          printStatus = CheckPrintProcessStatus();
        }
        catch
        {
          printStatus = PrintFailureEnum.ExceptionOccurred;
        }
      }

      return printStatus;
    }

    /// <summary>
    /// Polls the paper status and inspects only the first reply byte. Bits 0x20 or 0x40 mean
    /// PaperEmpty and take priority over bits 0x04 or 0x08, which mean PaperLow. No set bit means
    /// Available. A timeout or an exception sets the status to unavailable. An empty reply leaves
    /// the status unchanged.
    /// </summary>
    protected void CheckPrinterStatus()
    {
      try
      {
        bool received;
        lock ((_parent as Device_EpsonPos)._sendAndReceiveLock)
        {
          _sending = true;
          _lastReceivedMessage = new byte[0];
          (_parent as Device_EpsonPos)._ResetEvent.Reset();
          Device.Send(new byte[] { 0x10, 0x04, 0x04 });
          received = (_parent as Device_EpsonPos)._ResetEvent.WaitOne(1000);
          _sending = false;
        }

        if (!received)
        {
            DebugLog.LogError("Timeout while trying to retrieve the Epson printer status on " + _parent.ConnectionString);
            SetStatusUnavailable();
        }
        else if (_lastReceivedMessage.Length > 0)
        {
          if ((_lastReceivedMessage[0] & (0x20 | 0x40)) > 0)
                {
                    Status = ReceiptPrinterStatusEnum.PaperEmpty;
                }
          else if ((_lastReceivedMessage[0] & (0x04 | 0x08)) > 0)
                {
                    Status = ReceiptPrinterStatusEnum.PaperLow;
                }
                else
                {
                    Status = ReceiptPrinterStatusEnum.Available;
              // Resets the first-unavailable time to MaxValue once the printer reports available
              // again.
              firstNotAvailableStatus = DateTime.MaxValue;
                }
            }
            else
            {
                Gpl.Logging.DebugLog.LogDebug("----- !!!!NOT!!!!! handling PAPER status");
            }
        }
        catch (Exception ex)
        {
        DebugLog.LogError("Exception while retrieving Epson printer status: " + ex.Message + ", InnerException: " + ex.InnerException?.Message);
            SetStatusUnavailable();
      }
    }

    /// <summary>
    /// Initializes the printer.
    /// </summary>
    protected void InitPrinter()
    {
      // Resets the printer with ESC @, which also clears font and alignment settings left over
      // from earlier jobs.
      Device.Send(new byte[] { 0x1B, 0x40 });

      //1c. Selecteert een gedefinieerde code-pagina [WPC1252]
      Device.Send(new byte[] { 0x1b, 0x74, 16 });
    }

    /// <summary>
    /// Selects the peripheral device.
    /// </summary>
    protected void SelectPeripheralDevice()
    {
      Device.Send(new byte[] { 0x1b, 0x3d, 1 });
    }

    protected void FeedNewLines(Int32 numberOfLines)
    {
      // Convert.ToByte throws OverflowException for counts above 255 or below 0, so only 0 to 255
      // lines can be fed in one call.
      Device.Send(new byte[] { 0x1B, 0x64, System.Convert.ToByte(numberOfLines) });
    }

    protected void FinalizeReceipt()
    {
      // Feeds 5 lines before the cut so that the last printed line clears the cutter.
      this.FeedNewLines(5);
      // full cut
      Device.Send(new byte[] { 0x1D, 0x56, 1 });
    }
  }
}
