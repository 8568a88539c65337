// Stand-in for a MidariaPos attended payment terminal: serves the POS's requests (payment, abort, repeat last message, ticket reprint) on 127.0.0.1:<posPort> and, over the POS's connection to 127.0.0.1:<sbmPort>, sends its own requests (display lines, cashier instruction, ticket to print, journal), in the messages described in MidariaPosManagerAttended. A payment takes <payMilliseconds> (default 1000) unless aborted, and is approved up to <maxAmount>, declined above it. Not the maker's code.
// Usage: mono MidariaPosTerminal.exe <posPort> <sbmPort> <maxAmount> [<payMilliseconds>]
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using GaldaRex.Hardware.DeviceFunctions.MidariaPos;

namespace MidariaPosTerminal
{
    internal static class Program
    {
        private static readonly object SbmLock = new object();
        private static readonly ManualResetEvent AbortEvent = new ManualResetEvent(false);
        private static NetworkStream _sbm;
        private static XElement _lastMessage;
        private static XElement _lastTicket;
        private static decimal _maxAmount;
        private static int _payMilliseconds;

        private static void Main(string[] args)
        {
            _maxAmount = decimal.Parse(args[2], CultureInfo.InvariantCulture);
            _payMilliseconds = args.Length > 3 ? int.Parse(args[3]) : 1000;
            var sbmListener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            sbmListener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    NetworkStream sbm = sbmListener.AcceptTcpClient().GetStream();
                    lock (SbmLock)
                    {
                        _sbm = sbm;
                    }
                    Console.WriteLine("POS connected for terminal requests");
                }
            }) { IsBackground = true }.Start();
            var posListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            posListener.Start();
            Console.WriteLine("Listening for POS requests on 127.0.0.1:{0}, terminal requests on 127.0.0.1:{1}", args[0], args[1]);
            while (true)
            {
                TcpClient client = posListener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    XElement request = MidariaPosFraming.Read(client.GetStream());
                    Console.WriteLine("POS -> terminal: " + request);
                    XElement answer = Answer(request);
                    Console.WriteLine("terminal -> POS: " + answer);
                    MidariaPosFraming.Write(client.GetStream(), answer);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("POS request failed: " + ex.Message);
                }
            }
        }

        private static XElement Answer(XElement request)
        {
            var answer = new XElement(request.Name.LocalName + "Result");
            switch (request.Name.LocalName)
            {
                case "Payment":
                    Pay(request, answer);
                    break;
                case "Abort":
                    AbortEvent.Set();
                    break;
                case "RepeatLastMessage":
                    answer.Add(new XAttribute("Result", _lastMessage == null ? "NoMessage" : "Success"));
                    if (_lastMessage != null)
                    {
                        SendRequest(_lastMessage);
                    }
                    break;
                case "PrintLastTicket":
                    answer.Add(new XAttribute("Result", _lastTicket == null ? "InvalidRequest" : SendRequest(_lastTicket)));
                    break;
            }
            return answer;
        }

        private static void Pay(XElement request, XElement answer)
        {
            var amount = (decimal)request.Attribute("Amount");
            string amountText = "EUR " + amount.ToString("0.00", CultureInfo.InvariantCulture);
            AbortEvent.Reset();
            SendRequest(Lines("Display", amountText, "Insert card"));
            SendRequest(Lines("Instruction", "Customer pays " + amountText + " on the terminal"));
            string result = AbortEvent.WaitOne(_payMilliseconds) ? "Aborted" : amount <= _maxAmount ? "Success" : "InvalidRequest";
            _lastTicket = Lines("Print", "MIDARIA POS", "Reference " + (string)request.Attribute("Reference"), amountText,
                result == "Success" ? "APPROVED" : result == "Aborted" ? "ABORTED" : "DECLINED");
            SendRequest(_lastTicket);
            SendRequest(new XElement("Journal", _lastTicket.Elements(), new XElement("Line", "Shift " + (string)request.Attribute("Shift"))));
            answer.Add(new XAttribute("Result", result), request.Attribute("Reference"), new XAttribute("Amount", result == "Success" ? amount : 0M), new XAttribute("Method", "EMV"));
        }

        private static XElement Lines(string name, params string[] lines)
        {
            return new XElement(name, lines.Select(l => new XElement("Line", l)));
        }

        private static string SendRequest(XElement request)
        {
            lock (SbmLock)
            {
                _lastMessage = request;
                Console.WriteLine("terminal -> POS: " + request);
                if (_sbm == null)
                {
                    return "InvalidRequest";
                }
                MidariaPosFraming.Write(_sbm, request);
                XElement answer = MidariaPosFraming.Read(_sbm);
                Console.WriteLine("POS -> terminal: " + answer);
                return (string)answer.Attribute("Result");
            }
        }
    }
}
