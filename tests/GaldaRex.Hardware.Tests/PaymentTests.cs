/*
 * Drives the two Midaria payment units end to end over local sockets. The Midaria_Pci tests play
 * the terminal byte by byte through a TcpPeer. They build request and response frames with Frame,
 * wait for the unit's request, answer with ACK or NAK and then a response frame, and read results
 * from the OnPaymentResult handler that Midaria installs. The Midaria_Pos tests instead start a
 * separate terminal process through Terminal and connect the unit to it with MidariaPos. They
 * check the cashier events, the journal, the printed receipt and the cases where StartPayment
 * refuses. Each step waits for the unit's reported state before the next byte is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using Xunit;
using static GaldaRex.Hardware.DeviceFunctions.PaymentUnit;
using static GaldaRex.Model.PosFunctionConfig;

#pragma warning disable 612 // PaymentUnit_Midaria is marked obsolete
namespace GaldaRex.Hardware.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Single-byte handshake replies the tests send after the unit's request: ACK moves the
        /// unit on to waiting for a response, and NAK makes it send the same request again.
        /// </summary>
        private const byte Ack = 0x06, Nak = 0x15;

        // Midaria request for 12.50: type 00C1, terminal 0, version 1, cents in 11 digits, 20 spaces of product info,
        // receipt 1, debit 00, additional info length 005, indicator 01, EUR
        private static readonly byte[] Request1250 = Frame("00C1" + "00000000" + "1" + "00000001250" + new string(' ', 20) + "000001" + "00" + "005" + "01" + "EUR");

        /// <summary>
        /// Builds a frame in the layout the unit sends and reads: STX 0x02, the ASCII text, ETX
        /// 0x03, then a one-byte checksum.
        /// </summary>
        private static byte[] Frame(string text)
        {
            var frame = new List<byte> { 0x02 };
            frame.AddRange(Encoding.ASCII.GetBytes(text));
            frame.Add(0x03);
            // The checksum XORs every byte after STX, ETX included. For text "AB" it is 0x41 ^
            // 0x42 ^ 0x03 = 0x00, so the frame is 02 41 42 03 00; an empty text gives a checksum
            // of 0x03.
            frame.Add(frame.Skip(1).Aggregate((byte)0, (lrc, b) => (byte)(lrc ^ b)));
            return frame.ToArray();
        }

        // a Midaria response: type, terminal, amount in 12 digits, issuer, then the result code in hex as its last character
        private static byte[] Response(string issuer, char code)
        {
            // Only the issuer and the code vary; the amount field is fixed at 1250, matching the
            // 12.50 request. In these tests code '0' leads to Success and 'A' to Failed.
            return Frame("00C2" + "00000000" + "000000001250" + issuer + code);
        }

        /// <summary>
        /// Counts how often the whole request frame appears in all bytes received so far, so a
        /// resend after NAK raises the count from 1 to 2. Each search restarts one byte after the
        /// previous match.
        /// </summary>
        private static int Requests(TcpPeer peer)
        {
            int count = 0;
            for (int at = TcpPeer.IndexOf(peer.Received, Request1250, 0); at >= 0; at = TcpPeer.IndexOf(peer.Received, Request1250, at + 1))
                count++;
            return count;
        }

        /// <summary>
        /// Creates the unit for the Midaria_Pci device type and collects every payment result. The
        /// list is locked because the tests poll it under the same lock while the handler may add
        /// to it. Assert.IsType fails the test if Devices.Init returns another class.
        /// </summary>
        private static PaymentUnit_Midaria Midaria(TcpPeer peer, List<PaymentResultType> results)
        {
            var unit = Devices.Init<PaymentUnit>(DeviceTypeEnum.Midaria_Pci, PosFunctionEnum.PaymentTerminal, peer.ConnectionString);
            unit.OnPaymentResult += r => { lock (results) results.Add(r); return true; };
            return Assert.IsType<PaymentUnit_Midaria>(unit);
        }

        /// <summary>
        /// Acknowledges the request, then waits until the unit reports WaitingForResponse. The
        /// tests send the response frame only after this, so the unit is already in the state that
        /// reads it.
        /// </summary>
        private static void AckAndAwaitResponse(TcpPeer peer, PaymentUnit_Midaria unit)
        {
            peer.Send(Ack);
            Assert.True(Wait.Until(() => unit.Status == PaymentUnit_Midaria.StatusEnum.WaitingForResponse));
        }

        [Fact]
        public void MidariaTakesAPayment()
        {
            using (var peer = new TcpPeer())
            {
                var results = new List<PaymentResultType>();
                var unit = Midaria(peer, results);

                Assert.Equal(StartPaymentResultEnum.Started, unit.StartPayment(12.50M, "R1"));
                Assert.True(peer.WaitReceived(Request1250));
                AckAndAwaitResponse(peer, unit);
                // Records how many bytes had arrived before the response, so the last check sees
                // only what the unit sends after it: exactly one ACK.
                int sent = peer.Received.Length;
                peer.Send(Response("VI", '0'));

                Assert.True(Wait.Until(() => { lock (results) return results.Count == 1; }));
                // Issuer VI with code '0' must give Success, the requested 12.50 and the Card
                // method.
                Assert.Equal(PaymentResultEnum.Success, results[0].PaymentResult);
                Assert.Equal(12.50M, results[0].Amount);
                Assert.Equal(PaymentMethodEnum.Card, results[0].PaymentMethod);
                Assert.True(Wait.Until(() => peer.Received.Skip(sent).SequenceEqual(new[] { Ack })), "the response was not acknowledged");
            }
        }

        [Fact]
        public void MidariaResendsOnNakRefusesASecondPaymentAndParsesTheResultCode()
        {
            using (var peer = new TcpPeer())
            {
                var results = new List<PaymentResultType>();
                var unit = Midaria(peer, results);

                Assert.Equal(StartPaymentResultEnum.Started, unit.StartPayment(12.50M, "R1"));
                Assert.True(peer.WaitReceived(Request1250));
                // NAK rejects the first request; the unit must send the identical frame again,
                // leaving two copies in the stream.
                peer.Send(Nak);
                Assert.True(Wait.Until(() => Requests(peer) == 2));
                AckAndAwaitResponse(peer, unit);
                // While a response is awaited, a second payment is refused. It also sends nothing,
                // which the count of 2 below confirms.
                Assert.Equal(StartPaymentResultEnum.PaymentPending, unit.StartPayment(12.50M, "R2"));
                // code A (hex): the terminal is still busy with a transaction
                peer.Send(Response("VI", 'A'));
                Assert.True(Wait.Until(() => { lock (results) return results.Count == 1; }));
                // A failed result carries amount 0, not the requested 12.50.
                Assert.Equal(PaymentResultEnum.Failed, results[0].PaymentResult);
                Assert.Equal(0M, results[0].Amount);
                Assert.Equal(2, Requests(peer));

                // the next payment opens the port again; issuer CK is no card
                Assert.Equal(StartPaymentResultEnum.Started, unit.StartPayment(12.50M, "R3"));
                // refused while the port is being opened, before the request is sent
                Assert.Equal(StartPaymentResultEnum.PaymentPending, unit.StartPayment(12.50M, "R4"));
                Assert.True(Wait.Until(() => Requests(peer) == 3));
                AckAndAwaitResponse(peer, unit);
                // Issuer CK with code '0' succeeds but yields PaymentMethodEnum.Undefined, unlike
                // VI, which gave Card.
                peer.Send(Response("CK", '0'));
                Assert.True(Wait.Until(() => { lock (results) return results.Count == 2; }));
                Assert.Equal(PaymentResultEnum.Success, results[1].PaymentResult);
                Assert.Equal(PaymentMethodEnum.Undefined, results[1].PaymentMethod);
            }
        }

        /// <summary>The stand-in terminal stubs/MidariaPosTerminal in its own mono process (its state is static, one terminal a process):
        /// approves payments up to maxAmount, each taking 200 ms.</summary>
        private sealed class Terminal : IDisposable
        {
            /// <summary>
            /// Handle on the terminal process; its console output tells the tests when the terminal
            /// is listening and when the unit has connected.
            /// </summary>
            private readonly StandIn _standIn;

            public Terminal(decimal maxAmount)
            {
                var ports = new[] { TcpPeer.FreePort(), TcpPeer.FreePort() };
                ConnectionString = string.Join(";", ports.Select(p => "127.0.0.1:" + p));
                // The arguments are both ports, the approval limit, and the 200 ms each payment
                // takes.
                _standIn = new StandIn("MidariaPosTerminal.exe", $"{ports[0]} {ports[1]} {maxAmount} 200");
                if (!WaitOutput("Listening"))
                {
                    // The constructor is about to throw, so no using block would dispose the
                    // process; it is disposed here first.
                    Dispose();
                    Assert.Fail("the stand-in terminal did not start");
                }
            }

            public string ConnectionString { get; }

            public bool WaitOutput(string text)
            {
                return _standIn.WaitOutput(text);
            }

            public void Dispose()
            {
                _standIn.Dispose();
            }
        }

        /// <summary>
        /// Creates the Midaria_Pos unit on both ports and waits for the terminal to print "POS
        /// connected", so StartPayment is only called once the link is up.
        /// </summary>
        private static PaymentUnit_MidariaPos MidariaPos(Terminal terminal, List<PaymentResultType> results)
        {
            var unit = Devices.Init<PaymentUnit_MidariaPos>(DeviceTypeEnum.Midaria_Pos, PosFunctionEnum.PaymentTerminal, terminal.ConnectionString);
            unit.OnPaymentResult += r => { lock (results) results.Add(r); return true; };
            Assert.True(terminal.WaitOutput("POS connected"));
            return unit;
        }

        [Fact]
        public void MidariaPosTakesAPaymentWithTheStandInTerminal()
        {
            using (var terminal = new Terminal(20))
            using (var epson = new TcpPeer())
            {
                foreach (byte n in new byte[] { 2, 3, 4 })
                    epson.Answer(new byte[] { 0x10, 0x04, n }, new byte[] { 0x12 }); // DLE EOT n: no error, paper present
                var printer = Devices.Init<ReceiptPrinter>(DeviceTypeEnum.Epson_Pos, PosFunctionEnum.ReceiptPrinter_NonFiscal, epson.ConnectionString);
                var results = new List<PaymentResultType>();
                var unit = MidariaPos(terminal, results);
                List<string> display = null, instruction = null;
                string journal = null;
                unit.CashierDisplay += lines => display = lines;
                unit.CashierInstruction += lines => instruction = lines;
                unit.PrintReceiptRequested += () => printer;
                unit.SaveJournalRequested += xml => { journal = xml; return true; };
                // The unit prints its receipt on this printer, so the test waits until status
                // polls report it Available before starting the payment.
                Assert.True(Wait.Until(() => printer.Status == ReceiptPrinter.ReceiptPrinterStatusEnum.Available, Wait.ReInit));

                // The third argument, 7, reappears in the journal as "Shift 7".
                Assert.Equal(StartPaymentResultEnum.Started, unit.StartPayment(12.50M, "R1", 7));

                // The 10 s limit, longer than elsewhere, covers the whole exchange with the
                // terminal process.
                Assert.True(Wait.Until(() => { lock (results) return results.Count == 1; }, 10000));
                Assert.Equal(new[] { "EUR 12.50", "Insert card" }, display);
                Assert.Equal(new[] { "Customer pays EUR 12.50 on the terminal" }, instruction);
                // The receipt must reach the printer's socket with the payment reference in it;
                // the journal text arrives through SaveJournalRequested.
                Assert.True(epson.WaitReceived(Encoding.ASCII.GetBytes("Reference R1")));
                Assert.Contains("APPROVED", journal);
                Assert.Contains("Shift 7", journal);
                Assert.Equal(PaymentResultEnum.Success, results[0].PaymentResult);
                Assert.Equal(12.50M, results[0].Amount);
                Assert.Equal("R1", results[0].Reference);
            }
        }

        [Fact]
        public void MidariaPosBoundsPendingDeclinedUnprintedAndOneAddress()
        {
            using (var terminal = new Terminal(20))
            {
                // One address instead of the two this unit needs throws FormatException from
                // Devices.Init.
                Assert.Throws<FormatException>(() => Devices.Init<PaymentUnit>(DeviceTypeEnum.Midaria_Pos, PosFunctionEnum.PaymentTerminal,
                    terminal.ConnectionString.Split(';')[0]));

                var results = new List<PaymentResultType>();
                var unit = MidariaPos(terminal, results);
                // Zero and negative amounts are refused as too low, and 100000 as too high.
                Assert.Equal(StartPaymentResultEnum.AmountTooLow, unit.StartPayment(0M, "R1", 0));
                Assert.Equal(StartPaymentResultEnum.AmountTooLow, unit.StartPayment(-1M, "R1", 0));
                Assert.Equal(StartPaymentResultEnum.AmountTooHigh, unit.StartPayment(100000M, "R1", 0));

                // above the stand-in's limit: declined
                Assert.Equal(StartPaymentResultEnum.Started, unit.StartPayment(50M, "R2", 0));
                // A second payment while R2 is still running is refused.
                Assert.Equal(StartPaymentResultEnum.PaymentPending, unit.StartPayment(1M, "R3", 0));
                Assert.True(Wait.Until(() => { lock (results) return results.Count == 1; }, 10000));
                Assert.Equal(PaymentResultEnum.Failed, results[0].PaymentResult);
                // The terminal declines 50 because its limit is 20, and the failed result carries
                // amount 0.
                Assert.Equal(0M, results[0].Amount);

                // no printer was handed in: the ticket is unprinted and the next payment refused
                Assert.Equal(StartPaymentResultEnum.UnprintedTicket, unit.StartPayment(1M, "R4", 0));
            }
        }
    }
}
