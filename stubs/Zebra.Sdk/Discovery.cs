// Replacement for Zebra's SDK (Zebra.Sdk.Printer.Discovery): the USB printers are the device paths listed in ZEBRA_USB_PRINTERS (separated by the path separator), none without it. Not Zebra's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveredUsbPrinter
    {
        public DiscoveredUsbPrinter(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public static class UsbDiscoverer
    {
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters()
        {
            return (Environment.GetEnvironmentVariable("ZEBRA_USB_PRINTERS") ?? "")
                .Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new DiscoveredUsbPrinter(x))
                .ToList();
        }
    }
}
