/*
 * Drives a serial receipt printer from a 300 ms timer: each tick decides whether a pending print
 * request or a periodic status poll is due, opens the data port if it was closed, and then either
 * prints the request's text lines the requested number of times or polls status. Printing and
 * polling both send the same three-byte status query and then block for up to one second on the
 * parent device's reset event. HandleMessage sets that event once exactly 18 reply bytes have
 * built up. ErrorCode reads two bytes of the stored reply, and the print result and the status
 * mapping test its bits under a shared lock. After each tick the port is closed again only if it
 * was closed at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRex.Model;
using System.IO.Ports;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class ReceiptPrinter_Hengstler : ReceiptPrinter
    {
        /// <summary>
        /// Holds the last complete 18-byte reply and stays null until one arrives; while it is
        /// null, ErrorCode's length check throws inside its catch and yields 0.
        /// </summary>
        byte[] _lastReceivedMessage;
        public delegate void RunDeviceTasksEvent();
        public event RunDeviceTasksEvent RunDeviceTasks;
        ThreadTimer _timer;
        bool _doPrintCheck;
        bool _doStatusCheck;
        /// <summary>
        /// Stops a tick from starting the device tasks while an earlier tick is still inside them;
        /// it is set and cleared only in _timer_Tick.
        /// </summary>
        bool _handling;
        /// <summary>
        /// MinValue makes the status check due on the very first tick.
        /// </summary>
        DateTime _lastStatusCheck = DateTime.MinValue;
        /// <summary>
        /// Shared by ErrorCode and the status mapping in CheckPrinterStatus, so reading the reply
        /// and setting Status happen under the same monitor.
        /// </summary>
        object _LockObject = new object();
        /// <summary>
        /// Collects incoming chunks until at least 18 bytes are buffered; HandleMessage clears it
        /// at that point.
        /// </summary>
        List<byte> lastReceivedMessagePart = new List<byte>();

        public ReceiptPrinter_Hengstler(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
        {
            _lastReceivedMessage = null;
            // The timer starts at the end of the constructor, so ticks can begin as soon as
            // construction finishes.
            this.RunDeviceTasks += new RunDeviceTasksEvent(Hengstler_RunDeviceTasks);
            _timer = new ThreadTimer();
            _timer.Interval = 300;
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Enabled = true;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // The finally block clears the flag even when a handler throws, so later ticks are not
            // blocked for good.
            if (!this._handling)
            {
                this._handling = true;
                try
                {
                    if (this.RunDeviceTasks != null)
                        this.RunDeviceTasks();
                }
                finally
                {
                    this._handling = false;
                }
            }
        }

        void Hengstler_RunDeviceTasks()
        {
            bool isDeviceInitiallyOpen = this.Device.DataPort.IsOpen;
            // Both flags are reset on every tick and then set again only by the checks below.
            this._doPrintCheck = false;
            this._doStatusCheck = false;
            try
            {
                #region check if we need to do any actions
                // CanStartPrint comes from the base class; its condition is not shown here.
                if (this._currentRequest != null && this._currentRequest.Lines.Count() > 0 && this._currentRequest.NumberOfPrints > 0    //is there a print requested?
                 && this.CanStartPrint)                                                                                                    
                    this._doPrintCheck = true;

                // The second test covers a clock set back by more than five seconds. Example: last
                // check at 10:00:00 and now 09:59:50 gives 09:59:55 > 09:59:50, so the check runs.
                if (this._lastStatusCheck.AddSeconds(5) < DateTime.Now ||       // is it time to check the status? 
                    this._lastStatusCheck.AddSeconds(-5) > DateTime.Now)
                    this._doStatusCheck = true;
                #endregion check if we need to do any actions

                if (this._doPrintCheck || this._doStatusCheck)
                {
                    #region make sure the port is open so we can talk to the printer
                    if (!isDeviceInitiallyOpen)
                        this.Device.DataPort.Open(true);
                    #endregion make sure the port is open so we can talk to the printer

                    #region check if the printer is still connected
                    if (!this.Device.DataPort.IsConnected)
                    {
                        this.SetStatusUnavailable();
                        return;
                    }
                    #endregion check if the printer is still connected

                    if (this.Device.DataPort.IsOpen)
                    {
                        // Printing takes priority. When both flags are set, the status poll is
                        // skipped and _lastStatusCheck is left unchanged, so the poll is still due
                        // on the next tick.
                        if (this._doPrintCheck)
                        {
                            #region do print
                            bool totalSuccess = true;
                            // The &= keeps printing after a failed copy, so every copy is
                            // attempted, and a single failure reports the whole request as Failed.
                            for (int p = 0; p < this._currentRequest.NumberOfPrints; p++)
                            {
                                totalSuccess &= this.DoPrint();
                            }
                            if (totalSuccess)
                                this.OnPrintComplete(this._currentRequest, ReceiptPrintResultEnum.OK, false);
                            else
                                this.OnPrintComplete(this._currentRequest, ReceiptPrintResultEnum.Failed, false);
                            #endregion do print
                        }
                        else
                        {
                            #region check status
                            this.CheckPrinterStatus();
                            this._lastStatusCheck = DateTime.Now;
                            #endregion check status
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.LogError(ex, "Exception while execution the function RunDeviceTasks() for Hengstler printer on " + this._parent.ConnectionString);
            }
            finally
            {
                // Closes the port only if this tick opened it. This also runs after the early
                // return on a lost connection.
                if (!isDeviceInitiallyOpen)
                    this.Device.DataPort.Close();
            }
        }

        /// <summary>
        /// Line width in characters; DoPrint splits longer text lines into pieces of this size.
        /// </summary>
        public override int ReceiptWidth
        {
            get
            {
                return 24;
            }
        }

        /// <summary>
        /// Only a buffer of exactly 18 bytes counts as a reply and wakes the waiting thread. Chunks
        /// of 10 and 8 bytes make a reply, while chunks of 10 and 10 give 20 bytes, which are
        /// dropped without a signal, so the waiter times out.
        /// </summary>
        public override void HandleMessage(byte[] message)
        {
            lastReceivedMessagePart.AddRange(message);
            if (lastReceivedMessagePart.Count() >= 18)
            {
                if (lastReceivedMessagePart.Count() == 18)
                {
                    _lastReceivedMessage = lastReceivedMessagePart.ToArray();
                    ((GaldaRex.Hardware.Devices.Device_Hengstler)this._parent)._ResetEvent.Set();
                }
                lastReceivedMessagePart.Clear();
            }
        }

        /// <summary>
        /// Retrieve printer messages. Raises PrintComplete event to indicate the output of this function.
        /// </summary>
        protected bool CheckPrintProcessStatus()
        {
            bool success = true;
            DebugLog.LogInfo("CheckPrintProcessStatus - begin");
            try
            {
                #region Check print process status
                // The query is sent first and the wait comes after it, so the reply is handled by
                // HandleMessage on another call path while this thread blocks.
                this.Device.Send(new byte[] { 0x1D, 0x61, 0x01 });
                success = ((GaldaRex.Hardware.Devices.Device_Hengstler)this._parent)._ResetEvent.WaitOne(1000);
                if (!success)
                {
                    DebugLog.LogError("CheckPrintProcessStatus - Timeout while retrieving the Hengstler print process status on " + this._parent.ConnectionString);
                    return success;
                }
                DebugLog.LogInfo("PrintProcessStatus: " + Gpl.StringHelper.GetHexStringFromBytes(this._lastReceivedMessage));
                // Example: an ErrorCode of 0x20 (paper low only) gives 0x20 & 0x58 = 0, so the
                // print counts as successful. An ErrorCode of 0x40 fails.
                success = (ErrorCode & 0x00000058) == 0; //Hengstler last printout lost, paper jammed or paper out
                #endregion Check print process status
            }
            catch (Exception ex)
            {
                DebugLog.LogError(ex, "CheckPrintProcessStatus - Exception while retrieving the Hengstler print process status on " + this._parent.ConnectionString);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// A newline is appended to every piece, so each call advances the paper by one line.
        /// </summary>
        private void PrintLine(string line)
        {
            this.Device.Send(GetBytes(line + "\n"));
        }

        protected bool DoPrint()
        {
            // Counts every line actually sent, including wrapped pieces; the count sets the wait
            // before the receipt is finalized.
            int numberOfExtraHeightLines = 0;
            bool result = false;
            if (this._currentRequest != null && this._currentRequest.Lines.Count() > 0 && this._currentRequest.NumberOfPrints > 0)    //is there a print requested
            {
                try
                {
                    this.InitPrinter();
                    foreach (var line in this._currentRequest.Lines)
                    {
                        if (line is TextLine)
                        {
                            string content = (line as TextLine).Content;
                            if (content.Length > this.ReceiptWidth)
                            {
                                // Splits the text into chunks of ReceiptWidth. A 50-character line
                                // gives ceiling(50/24) = 3 pieces of 24, 24 and 2 characters.
                                var lines = Enumerable.Range(0, (int)Math.Ceiling((double)content.Length / (double)this.ReceiptWidth)).Select(i => content.Substring(i * this.ReceiptWidth, content.Length - i * this.ReceiptWidth > this.ReceiptWidth ? this.ReceiptWidth : content.Length - i * this.ReceiptWidth));
                                foreach (string l in lines)
                                {
                                    this.PrintLine(l);
                                    numberOfExtraHeightLines++;
                                }
                            }
                            else
                            {
                                this.PrintLine(content);
                                numberOfExtraHeightLines++;
                            }
                        }
                        else
                        {
                            // Lines that are not TextLine send nothing and are not counted.
                            ; // image lines -> not supported by this printer 
                        }
                    }
                    // Waits 21 ms for each line sent, for example 210 ms for 10 lines, before the
                    // finalizing commands go out.
                    System.Threading.Thread.Sleep(numberOfExtraHeightLines * 21);
                    this.FinalizeReceipt();

                    // A fixed half-second pause follows the finalizing commands, and only then is
                    // the status query sent.
                    System.Threading.Thread.Sleep(500);
                    result = this.CheckPrintProcessStatus();
                }
                catch
                {
                    // Any exception while sending makes this copy count as failed; it is not
                    // logged here.
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The order of the tests sets the priority. Paper out wins over jam, jam over the
        /// 0x80008000 bits, and those over paper low. For example, 0x60 (out and low) gives
        /// PaperEmpty. When a 0x80008000 bit is set, Status is left as it was.
        /// </summary>
        protected void CheckPrinterStatus()
        {
            try
            {
                #region get Hengstler status
                this.Device.Send(new byte[] { 0x1D, 0x61, 0x01 });
                // A timeout, or a lost or malformed reply, makes the printer unavailable before
                // any bits are examined.
                if (!((GaldaRex.Hardware.Devices.Device_Hengstler)this._parent)._ResetEvent.WaitOne(1000))
                {
                    DebugLog.LogError("Timeout while trying to retrieve the Hengstler printer status on " + this._parent.ConnectionString);
                    this.SetStatusUnavailable();
                    return;
                }
                else
                {
                    lock (_LockObject)
                    {
                        try
                        {
                            if ((ErrorCode & 0x00000040) == 0x00000040)//Hengstler paper out detected
                                Status = ReceiptPrinterStatusEnum.PaperEmpty;
                            else if ((ErrorCode & 0x00000010) == 0x00000010)//Hengstler paper jammed
                                Status = ReceiptPrinterStatusEnum.Unavailable;
                            else if ((ErrorCode & 0x80008000) != 0) //Hengstler printer not available or printer chute open
                                ;//nothing to do
                            else if ((ErrorCode & 0x00000020) == 0x00000020)//Hengstler paper low detected
                                Status = ReceiptPrinterStatusEnum.PaperLow;
                            else if (this.Status != ReceiptPrinterStatusEnum.Available)
                            {
                                Status = ReceiptPrinterStatusEnum.Available;
                                this.firstNotAvailableStatus = DateTime.MaxValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.LogError(ex, "Exception while retrieving Hengstler printer status on " + this._parent.ConnectionString);
                            this.SetStatusUnavailable();
                        }
                    }
                }
                #endregion get Hengstler status
            }
            catch (Exception ex)
            {
                DebugLog.LogError("Exception while retrieving Hengstler printer status: " + ex.Message + ", InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                this.SetStatusUnavailable();
            }
            DebugLog.LogDebug(String.Format("Hengstler printer status on {0} is {1}", this._parent.ConnectionString, this.Status));
        }

        /// <summary>
        /// Bytes 4 and 5 of the reply are read little-endian, byte 4 as the low byte. Bytes 0x40,
        /// 0x00 give 0x0040, which the checks treat as paper out.
        /// </summary>
        UInt32 ErrorCode
        {
            get
            {
                #region 1d 61 01
                int length = 18;
                uint result = 0;
                lock (this._LockObject)
                {
                    try
                    {
                        if (_lastReceivedMessage.Length ==  length)
                        {
                            result = (uint)(_lastReceivedMessage[4] + (_lastReceivedMessage[5] << 8));
                        }
                        else
                            result = 0x80000000;
                        #endregion 1d 61 01
                    }
                    catch { }
                }
                return result;
            }
        }

        /// <summary>
        /// All initialization sequences are joined and sent in a single Send, once before each copy
        /// of the receipt.
        /// </summary>
        protected void InitPrinter()
        {
            List<byte> commandList = new List<byte>();
            commandList.AddRange(new byte[] { 0x1B, 0x21, 0x02});
            commandList.AddRange(new byte[] { 0x1D, 0x4C, 0x06, 0x00 });
            commandList.AddRange(new byte[] { 0x1B, 0x33, 0x20 });
            commandList.AddRange(new byte[] { 0x1B, 0x41, 0x00 });
            commandList.AddRange(new byte[] { 0x1B, 0x20, 0x02 });
            commandList.AddRange(new byte[] { 0x1B, 0x45, 0x01 });
            commandList.AddRange(new byte[] { 0x1B, 0x25, 0x01 });
            this.Device.Send(commandList.ToArray());
        }

        protected void SelectPeripheralDevice()
        {
            this.Device.Send(new byte[] { 0x1B, 0x3D, 0x01 });
        }

        /// <summary>
        /// One newline per requested line. A count of zero or less sends an empty byte array.
        /// </summary>
        protected void FeedNewLines(int numberOfLines)
        {
            string lines = string.Empty;
            for (int i = 0; i < numberOfLines; i++)
                lines += "\n";
            this.Device.Send(GetBytes(lines));
        }

        /// <summary>
        /// Runs after all lines of a copy have been sent: one extra line feed followed by two fixed
        /// command sequences.
        /// </summary>
        protected void FinalizeReceipt()
        {
            FeedNewLines(1);
            this.Device.Send(new byte[] { 0x1B, 0xF0, 0x06, 0x01, 0x02, 0x00 });
            this.Device.Send(new byte[] { 0x1B, 0x40 });
        }

        /// <summary>
        /// Builds newline-separated text with one entry for each set bit that has a known meaning;
        /// bit 0 adds nothing. Example: 0x50 (bits 4 and 6) gives "Paper jammed\nPaper out
        /// detected\n". If no known bit is set, the result is an empty string.
        /// </summary>
        protected string ErrorMessage(byte errorCode)
        {
            string result = string.Empty;
            for (Byte i = 0; i < 32; i++)
            {
                if ((errorCode & (1 << i)) != 0)
                    switch (i)
                    {
                        //0 printer ok
                        case 0:
                            continue;
                        case 1:
                            result += "Paper in chute\n";
                            continue;
                        case 2:
                            result += "Temperature alert\n";
                            continue;
                        case 3:
                            result += "Last printout lost\n";
                            continue;
                        case 4:
                            result += "Paper jammed\n";
                            continue;
                        case 5:
                            result += "Paper low detected\n";
                            continue;
                        case 6:
                            result += "Paper out detected\n";
                            continue;
                        case 31:
                            result += "Printer not available\n";
                            continue;
                        default:
                            continue;
                    }
            }
            return result;
        }
    }
}
