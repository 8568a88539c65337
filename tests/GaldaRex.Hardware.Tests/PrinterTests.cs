/*
 * Checks receipt printers and a cash drawer against local sockets that answer their status
 * queries. TcpPeer instances play the Epson_Pos and Hengstler_Indentification devices: each Answer
 * pairs a request with reply bytes, and the tests then search what the peer received for the
 * expected command bytes. Two Epson_EPos printers run as separate processes in the EposPrinters
 * fixture, which all tests of the class share, and what they print is read back as text. Print and
 * HasStatus wait for the status polls before acting. Print results are collected from the
 * PrintComplete and PrintFailed events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Barcode;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;
using PrinterStatus = GaldaRex.Hardware.DeviceFunctions.ReceiptPrinter.ReceiptPrinterStatusEnum;
using DrawerStatus = GaldaRex.Hardware.DeviceFunctions.CashDrawer.CashDrawerStatusEnum;

namespace GaldaRex.Hardware.Tests
{
    /// <summary>
    /// xUnit builds one EposPrinters for all tests of this class and passes it to the constructor.
    /// The two printer processes therefore start once and are disposed after the last test.
    /// </summary>
    public class PrinterTests : IClassFixture<PrinterTests.EposPrinters>
    {
        /// <summary>Two stand-in ePOS-Print printers of stubs/EposPrinter (ready, cover open), run with mono on ports from the OS, and their
        /// receipt printers, made once for the class as the library asks an ePOS printer for its status only every 5 s. Keeps what they print.</summary>
        public sealed class EposPrinters : IDisposable
        {
            /// <summary>
            /// Every started printer process, kept so that Output and Dispose reach them all.
            /// </summary>
            private readonly List<StandIn> _standIns = new List<StandIn>();

            public EposPrinters()
            {
                // The empty argument starts a ready printer. "coveropen" starts one whose status
                // StatusBitsSetPrinterStatusAndAvailability expects to read as LidOpen.
                Ready = Start("");
                CoverOpen = Start("coveropen");
            }

            public ReceiptPrinter Ready { get; }

            public ReceiptPrinter CoverOpen { get; }

            /// <summary>
            /// Joins the output of both processes, so a check for printed text passes whichever
            /// printer printed it.
            /// </summary>
            public string Output { get { return string.Concat(_standIns.Select(s => s.Output)); } }

            private ReceiptPrinter Start(string status)
            {
                // The process listens on this free port, and the printer created below connects to
                // the same address.
                int port = TcpPeer.FreePort();
                _standIns.Add(new StandIn("EposPrinter.exe", port + " " + status));
                return Printer(DeviceTypeEnum.Epson_EPos, "127.0.0.1:" + port);
            }

            public void Dispose()
            {
                _standIns.ForEach(s => s.Dispose());
            }
        }

        private readonly EposPrinters _epos;

        public PrinterTests(EposPrinters epos)
        {
            _epos = epos;
        }

        /// <summary>
        /// The status requests the Epson helper answers. The first two are the paper sensor and
        /// offline cause queries named in its summary; the third always gets 0x12.
        /// </summary>
        private static readonly byte[] EpsonPaper = { 0x10, 0x04, 0x04 }, EpsonOffline = { 0x10, 0x04, 0x02 }, EpsonError = { 0x10, 0x04, 0x03 };

        /// <summary>An Epson TM printer that answers the paper sensor and the print process (offline cause) status with the given bytes.</summary>
        private static TcpPeer Epson(byte paper, byte[] offline = null)
        {
            var peer = new TcpPeer();
            peer.Answer(EpsonPaper, new[] { paper });
            // Without an offline array the reply is 0x12, the value
            // QueuePrintsOldestFirstRetriesCancelsAndTimesOut writes back to clear its cover-open
            // state. Passing an array lets a test change the reply later.
            peer.Answer(EpsonOffline, offline ?? new byte[] { 0x12 });
            peer.Answer(EpsonError, new byte[] { 0x12 });
            return peer;
        }

        /// <summary>A Hengstler printer that answers its 18-byte status with the given low error byte.</summary>
        private static TcpPeer Hengstler(byte error)
        {
            var peer = new TcpPeer();
            // All 18 bytes are zero except index 4, the error byte. In the tests below, 0 lets a
            // print succeed, 0x08 makes it fail, 0x20 gives PaperLow and 0x40 gives PaperEmpty.
            var status = new byte[18];
            status[4] = error;
            peer.Answer(new byte[] { 0x1D, 0x61, 0x01 }, status);
            return peer;
        }

        private static ReceiptPrinter Printer(DeviceTypeEnum type, string connectionString)
        {
            // Epson_EPos printers are set up under PosFunctionEnum.Receiptprinter and all others
            // under ReceiptPrinter_NonFiscal.
            return Devices.Init<ReceiptPrinter>(type, type == DeviceTypeEnum.Epson_EPos ? PosFunctionEnum.Receiptprinter : PosFunctionEnum.ReceiptPrinter_NonFiscal, connectionString);
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static void PrintsOk(ReceiptPrinter printer, string text)
        {
            Assert.Equal(ReceiptPrinter.ReceiptPrintResultEnum.OK, Print(printer, new TextLine { Content = text }));
        }

        private static ReceiptPrinter.ReceiptPrintResultEnum Print(ReceiptPrinter printer, params ReceiptLine[] lines)
        {
            // Waits until status polls report Available, so the request goes to a printer whose
            // status has been read; on failure, the message shows the last status.
            Assert.True(Wait.Until(() => printer.Status == PrinterStatus.Available, Wait.ReInit), printer.Status.ToString());
            // The BlockingCollection hands the result from the event handler to this thread, and
            // TryTake fails the test after 8000 ms without one.
            var results = new BlockingCollection<ReceiptPrinter.ReceiptPrintResultEnum>();
            printer.PrintComplete += (s, r, result) => results.Add(result);
            printer.RequestPrint(lines, 1);
            Assert.True(results.TryTake(out var first, 8000));
            return first;
        }

        private static void HasStatus(ReceiptPrinter printer, PrinterStatus status, AvailableEnum availability)
        {
            // the availability follows the status a moment later
            Assert.True(Wait.Until(() => printer.Status == status && printer.Availability == availability, Wait.ReInit), printer.Status + " " + printer.Availability);
        }

        [Fact]
        public void EpsonPrintsReceiptAndCuts()
        {
            using (var peer = Epson(0x12))
            {
                // Three lines go out in one request. The waits below look for the text, both
                // barcodes, and the closing bytes 1D 56 01 in what the peer received.
                Assert.Equal(ReceiptPrinter.ReceiptPrintResultEnum.OK, Print(Printer(DeviceTypeEnum.Epson_Pos, peer.ConnectionString), new TextLine { Content = "Epson receipt" },
                    new BarcodeLine { Barcode = new Barcode { type = Barcode.BarcodeType.CODE128, code = "AB-128" } },
                    new BarcodeLine { Barcode = new Barcode { type = Barcode.BarcodeType.EAN8, code = "9638507" } }));
                Assert.True(peer.WaitReceived(Ascii("Epson receipt")));
                // CODE128 (73) with its length and code set A, EAN8 (3) ended by NUL
                Assert.True(peer.WaitReceived(new byte[] { 0x1D, 0x6B, 0x49, 8, 0x7B, 0x41 }.Concat(Ascii("AB-128")).ToArray()));
                Assert.True(peer.WaitReceived(new byte[] { 0x1D, 0x6B, 0x03 }.Concat(Ascii("9638507")).Concat(new byte[] { 0 }).ToArray()));
                Assert.True(peer.WaitReceived(new byte[] { 0x1D, 0x56, 0x01 }));
            }
        }

        [Fact]
        public void HengstlerPrintsReceipt()
        {
            // Two peers: one reports error byte 0 and the other 0x08.
            using (var peer = Hengstler(0))
            using (var lost = Hengstler(0x08))
            {
                PrintsOk(Printer(DeviceTypeEnum.Hengstler_Indentification, peer.ConnectionString), "Hengstler receipt");
                // Each text line reaches the printer followed by a newline.
                Assert.True(peer.WaitReceived(Ascii("Hengstler receipt\n")));
                // the status read after printing reports the printout lost
                Assert.Equal(ReceiptPrinter.ReceiptPrintResultEnum.Failed, Print(Printer(DeviceTypeEnum.Hengstler_Indentification, lost.ConnectionString), new TextLine { Content = "lost" }));
            }
        }

        [Fact]
        public void EposPrintsReceiptOnStandInPrinter()
        {
            // Uses the fixture's ready printer. The process writes what it prints, and that output
            // must show both the text and a cut.
            PrintsOk(_epos.Ready, "ePOS receipt");
            Assert.True(Wait.Until(() => _epos.Output.Contains("ePOS receipt") && _epos.Output.Contains("cut")), _epos.Output);
        }

        [Fact]
        public void CashBasesDrawerOpensAndFollowsItsStatus()
        {
            var drawerStatus = new byte[] { 0x00 }; // the peer answers from this array: 0x12 is read as open, anything else as closed
            using (var peer = new TcpPeer())
            {
                // The peer answers the drawer status query from drawerStatus, so writing
                // drawerStatus[0] changes later answers without new setup.
                peer.Answer(new byte[] { 0x10, 0x04, 0x01 }, drawerStatus);
                var drawer = Devices.Init<CashDrawer>(DeviceTypeEnum.Epson_Pos, PosFunctionEnum.CashDrawer, peer.ConnectionString);
                Assert.True(Wait.Until(() => drawer.Status == DrawerStatus.Closed, Wait.ReInit));

                // Set to open before Open(), so the polls after the open command read the drawer
                // as open. Writing 0x00 afterwards must bring Closed back.
                drawerStatus[0] = 0x12;
                drawer.Open();
                // Open() must send exactly these bytes.
                Assert.True(peer.WaitReceived(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0x64 }));
                Assert.True(Wait.Until(() => drawer.Status == DrawerStatus.Open));
                drawerStatus[0] = 0x00;
                Assert.True(Wait.Until(() => drawer.Status == DrawerStatus.Closed));
            }
        }

        [Fact]
        public void QueuePrintsOldestFirstRetriesCancelsAndTimesOut()
        {
            var offline = new byte[] { 0x16 }; // the peer answers from this array: print process status with the cover open
            // Not in a using block, because it is disposed by hand below to cut the connection
            // partway through the test.
            var lost = Epson(0x12);
            using (var peer = Epson(0x12, offline))
            {
                var printer = Printer(DeviceTypeEnum.Epson_Pos, peer.ConnectionString);
                var unanswered = Printer(DeviceTypeEnum.Epson_Pos, lost.ConnectionString);
                // Both printers must have read a good status once before their replies or
                // connections change.
                Assert.True(Wait.Until(() => printer.Status == PrinterStatus.Available && unanswered.Status == PrinterStatus.Available, Wait.ReInit));
                var events = new ConcurrentQueue<string>();
                // Every event becomes "<first line> <result or failure>", the form the assertions
                // compare. A ConcurrentQueue lets the handlers add entries while Wait.Until reads
                // it.
                ReceiptPrinter.PrintCompleteEvent complete = (s, r, result) => events.Enqueue(((TextLine)r.Lines[0]).Content + " " + result);
                printer.PrintComplete += complete;
                unanswered.PrintComplete += complete;
                printer.PrintFailed += (s, r, failure) => events.Enqueue(((TextLine)r.Lines[0]).Content + " " + failure);

                // the connection is lost after the status check: the queue gives up on the request
                lost.Dispose();
                // Waits until the printer sees its connection closed, so the request below meets a
                // dead link.
                Assert.True(Wait.Until(() => !unanswered.Device.DataPort.IsConnected));
                unanswered.RequestPrint(new[] { "lost" }, 1);

                // With the offline reply at 0x16, the first request fails as CoverOpened through
                // PrintFailed, and second waits behind it.
                var first = printer.RequestPrint(new[] { "first" }, 1);
                var second = printer.RequestPrint(new[] { "second" }, 1);
                Assert.True(Wait.Until(() => events.Contains("first CoverOpened")));
                // Restores the good reply before RetryRequest, so the retried first request prints
                // OK.
                offline[0] = 0x12;
                printer.RetryRequest(first.RequestID);
                printer.CancelRequest(second.RequestID);

                Assert.True(Wait.Until(() => events.Count == 4, Wait.ReInit), string.Join(", ", events));
                // Sorted because events from the two printers arrive in no fixed order. The four
                // entries give one outcome per request.
                Assert.Equal(new[] { "first CoverOpened", "first OK", "lost Timeout", "second Canceled" }, events.OrderBy(e => e));
                // The canceled request never reached the printer.
                Assert.Equal(-1, TcpPeer.IndexOf(peer.Received, Ascii("second"), 0));

                // a waiting request is canceled at once while another prints (150 lines take the printer 3 s), and that print goes on
                var printing = printer.RequestPrint(Enumerable.Repeat("printing", 150), 1);
                var waiting = printer.RequestPrint(new[] { "waiting" }, 1);
                // Cancels only after printing has started, so the cancel hits a request still
                // waiting in the queue.
                Assert.True(Wait.Until(() => printing.Status == PrintRequest.StatusEnum.Executing));
                printer.CancelRequest(waiting.RequestID);
                Assert.True(Wait.Until(() => events.Count == 6, Wait.ReInit), string.Join(", ", events));
                // The waiting request's cancel takes effect before the 150-line print completes,
                // so its event comes first.
                Assert.Equal(new[] { "waiting Canceled", "printing OK" }, events.Skip(4));
            }
        }

        [Fact]
        public void StatusBitsSetPrinterStatusAndAvailability()
        {
            // The base paper reply 0x12 plus 0x0C leads to PaperLow, and plus 0x60 to PaperEmpty.
            // The Hengstler error bytes 0x20 and 0x40 map to the same two states.
            using (var epsonLow = Epson(0x12 | 0x0C))
            using (var epsonEmpty = Epson(0x12 | 0x60))
            using (var hengstlerLow = Hengstler(0x20))
            using (var hengstlerEmpty = Hengstler(0x40))
            {
                var low = Printer(DeviceTypeEnum.Epson_Pos, epsonLow.ConnectionString);
                var empty = Printer(DeviceTypeEnum.Epson_Pos, epsonEmpty.ConnectionString);
                var hengstler = Printer(DeviceTypeEnum.Hengstler_Indentification, hengstlerLow.ConnectionString);
                var hengstlerNoPaper = Printer(DeviceTypeEnum.Hengstler_Indentification, hengstlerEmpty.ConnectionString);
                // Low paper leaves the printer Available; only empty paper and an open cover
                // change its availability.
                HasStatus(low, PrinterStatus.PaperLow, AvailableEnum.Available);
                HasStatus(empty, PrinterStatus.PaperEmpty, AvailableEnum.ReceiptPrinter_PaperEmpty);
                HasStatus(hengstler, PrinterStatus.PaperLow, AvailableEnum.Available);
                HasStatus(hengstlerNoPaper, PrinterStatus.PaperEmpty, AvailableEnum.ReceiptPrinter_PaperEmpty);
                // The fixture's cover-open printer reports LidOpen.
                HasStatus(_epos.CoverOpen, PrinterStatus.LidOpen, AvailableEnum.ReceiptPrinter_LidOpen);

                // without paper the queue refuses a request and sends nothing
                var failed = new BlockingCollection<ReceiptPrinter.PrintFailureEnum>();
                empty.PrintFailed += (s, r, failure) => failed.Add(failure);
                empty.RequestPrint(new[] { "no paper" }, 1);
                // The failure arrives within 5 s, and the text is never sent to the peer.
                Assert.True(failed.TryTake(out _, 5000));
                Assert.Equal(-1, TcpPeer.IndexOf(epsonEmpty.Received, Ascii("no paper"), 0));
            }
        }
    }
}
