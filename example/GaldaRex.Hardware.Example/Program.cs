/*
 * Drives one device function from the console. The arguments give the device type, the POS
 * function and the connection string, plus the optional --function, --index, --bus and
 * --simulation. HardwareManager builds the function, Hook prints its events, and Run carries out
 * each line read from standard input as a command. Commands cast the function to the class they
 * need, so a command meant for another kind of device throws InvalidCastException, which the read
 * loop prints as a message before it goes on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using GaldaRex.Model.Extensions;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The three positional arguments must come first, in order: device type, POS function,
            // connection string. Fewer than three throws IndexOutOfRangeException before anything
            // is built.
            var posFunction = Parse<PosFunctionEnum>(args[1]);
            string functionType = Option(args, "--function");
            if (functionType != null)
            {
                // The map entry is written before InitDeviceFunction is called, so anything that
                // reads the map during that call sees the override.
                HardwareManager.PosFunctionMap[posFunction] = Parse<DeviceFunctionTypeEnum>(functionType);
            }
            // The device id is fixed at 1 and flank detection at FallingAndRising. --simulation is
            // a bare flag found anywhere in args, while --index and --bus take the next argument
            // and default to 0.
            var function = HardwareManager.InitDeviceFunction<DeviceFunction>(1, Parse<DeviceTypeEnum>(args[0]), posFunction, args[2],
                int.Parse(Option(args, "--index") ?? "0"), args.Contains("--simulation"), DeviceFlankDetectionEnum.FallingAndRising,
                byte.Parse(Option(args, "--bus") ?? "0"));
            // Events raised during InitDeviceFunction come before these handlers exist, so they
            // are not printed.
            Hook(function);
            Console.WriteLine("{0} ready", function.GetType().Name);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    // The command is the first space-separated word, and rest is everything after
                    // it, trimmed: "print Total|12.50" gives the command "print" and rest
                    // "Total|12.50".
                    string[] words = line.Split(' ');
                    Run(function, words, line.Substring(words[0].Length).Trim());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // Reached at end of input. Environment.Exit ends the process even if device code still
            // runs foreground threads.
            Environment.Exit(0);
        }

        /// <summary>
        /// The switch runs only the first case whose type matches, so a function matching several
        /// cases gets that case's handlers alone. The PaymentUnit handler sits outside the switch,
        /// so it is attached in addition to whichever case matched.
        /// </summary>
        private static void Hook(DeviceFunction function)
        {
            function.AvailabilityChanged += (f, availability) => Console.WriteLine("availability: {0}", availability);
            switch (function)
            {
                case IdentificationReader reader:
                    reader.IdentificationRead += (r, identification) => Console.WriteLine("identification: {0}", identification);
                    reader.StatusChanged += r => Console.WriteLine("reader status: {0}", r.Status);
                    break;
                case Input input:
                    input.InputChanged += i => Console.WriteLine("input: {0}", i.Get());
                    break;
                case ReceiptPrinter printer:
                    // request is null-checked here because PrintComplete may pass no request.
                    printer.PrintComplete += (p, request, result) => Console.WriteLine("print complete: {0} {1}", request?.RequestID, result);
                    printer.PrintFailed += (p, request, failure) => Console.WriteLine("print failed: {0} {1}", request.RequestID, failure);
                    printer.StatusChanged += p => Console.WriteLine("printer status: {0}", p.Status);
                    break;
                case CashDrawer drawer:
                    drawer.StatusPropertyChanged += () => Console.WriteLine("drawer status: {0}", drawer.Status);
                    break;
                case PaymentUnit_MidariaPos pos:
                    pos.CashierDisplay += lines => Console.WriteLine("display: {0}", string.Join(" | ", lines));
                    pos.CashierInstruction += lines => Console.WriteLine("instruction: {0}", string.Join(" | ", lines));
                    // These handlers return values to the raiser: true after the journal is shown,
                    // and null for the ticket request.
                    pos.SaveJournalRequested += xml => { Console.WriteLine("journal: {0}", xml); return true; };
                    pos.PrintReceiptRequested += () => { Console.WriteLine("ticket requested"); return null; };
                    pos.AbortResult += () => Console.WriteLine("aborted");
                    pos.OnRepeatLastMessageResult += message => Console.WriteLine("repeat: {0}", message);
                    pos.OnTicketReprintResult += message => Console.WriteLine("reprint: {0}", message);
                    pos.NoResultTimeOut += () => Console.WriteLine("no result timeout");
                    break;
                case ManagerPanel panel:
                    panel.ManagerPanelCommand += (p, posId, command) => Console.WriteLine("manager panel: pos {0} {1}", posId, command);
                    break;
                case Webcam webcam:
                    webcam.StatusChanged += status => Console.WriteLine("webcam status: {0}", status);
                    webcam.ImageCaptured += image => Console.WriteLine("image captured: {0}x{1}", image.Width, image.Height);
                    break;
            }
            if (function is PaymentUnit payment)
            {
                payment.OnPaymentResult += result =>
                {
                    // The failure reason is printed only when the result is not Success; a
                    // successful payment prints an empty field.
                    Console.WriteLine("payment: {0} {1} {2} {3}", result.PaymentResult, result.Amount, result.Reference,
                        result.PaymentResult == PaymentUnit.PaymentResultEnum.Success ? "" : result.FailureReason);
                    return true;
                };
            }
        }

        /// <summary>
        /// Each command casts function to the class it needs. Missing words, such as "led" with no
        /// colour, throw IndexOutOfRangeException, which Main prints.
        /// </summary>
        private static void Run(DeviceFunction function, string[] words, string rest)
        {
            switch (words[0])
            {
                case "list":
                    foreach (var entry in HardwareManager.DeviceFunctionsWithDevices)
                    {
                        Console.WriteLine("{0}: {1}", entry.Key, string.Join(", ", entry.Value));
                    }
                    break;
                case "start":
                    ((IdentificationReader)function).Start();
                    break;
                case "stop":
                    ((IdentificationReader)function).Stop();
                    break;
                case "swallow":
                    ((IdentificationReader)function).Swallow();
                    break;
                case "maintenance":
                    ((IdentificationReader)function).SwallowMaintenance(words[1] == "on");
                    break;
                case "print":
                    // rest split at '|' gives the receipt lines, so "Total|12.50" prints two
                    // lines. The new request's RequestID is printed so later completion or failure
                    // lines can be matched to it.
                    Console.WriteLine("print request: {0}", ((ReceiptPrinter)function).RequestPrint(rest.Split('|'), 1).RequestID);
                    break;
                case "show":
                    ((LineDisplay)function).Show(new LineDisplay.Content { Lines = rest.Split('|') });
                    break;
                case "clear":
                    ((LineDisplay)function).Clear();
                    break;
                case "open":
                    ((CashDrawer)function).Open();
                    break;
                case "pay":
                    // "pay 12.50 REF1" parses the amount with the invariant culture, so '.' is the
                    // decimal separator whatever the machine's locale. The third word is passed as
                    // it stands.
                    Console.WriteLine(((PaymentUnit)function).StartPayment(decimal.Parse(words[1], CultureInfo.InvariantCulture), words[2]));
                    break;
                case "abort":
                    ((PaymentUnit)function).AbortPayment();
                    break;
                case "repeat":
                    ((PaymentUnit_MidariaPos)function).RepeatLastMessage();
                    break;
                case "reprint":
                    ((PaymentUnit_MidariaPos)function).PrintLastTicket();
                    break;
                case "output":
                    ((Output)function).Set(Parse<Output.OutputStateEnum>(words[1]));
                    break;
                case "led":
                    // Any colour word other than "red" sets the green LED.
                    if (words[1] == "red")
                    {
                        ((LedIndicator)function).SetRedStatus(Parse<LedIndicator.LedStatusEnum>(words[2]));
                    }
                    else
                    {
                        ((LedIndicator)function).SetGreenStatus(Parse<LedIndicator.LedStatusEnum>(words[2]));
                    }
                    break;
                // Five words follow the command; the last two are LED statuses, parsed
                // case-insensitively like every enum here.
                case "status":
                    ((ManagerPanel)function).SendStatus(words[1], words[2], words[3],
                        Parse<LedIndicator.LedStatusEnum>(words[4]), Parse<LedIndicator.LedStatusEnum>(words[5]));
                    break;
                case "webcam":
                    ((Webcam)function).Start();
                    break;
                case "printfile":
                    ((WindowsPrinter)function).Print_FileName(rest);
                    break;
                case "wristband":
                    // Encoding.ASCII turns each non-ASCII character of rest into '?' before the
                    // bytes are Base64-encoded into MergedContent.
                    Console.WriteLine(((WristbandPrinter)function).RequestPrint(
                        new Wristband { MergedContent = Convert.ToBase64String(Encoding.ASCII.GetBytes(rest)) }));
                    break;
                default:
                    Console.WriteLine("unknown command");
                    break;
            }
        }

        /// <summary>
        /// Names match case-insensitively, and a numeric string such as "7" is accepted even when
        /// no member has that value. An unknown name throws ArgumentException.
        /// </summary>
        private static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Returns the argument after the first occurrence of name, or null when name is absent. A
        /// name given as the last argument throws IndexOutOfRangeException.
        /// </summary>
        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 ? args[i + 1] : null;
        }
    }
}
