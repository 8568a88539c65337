// Replacement for Zebra's SDK (Zebra.Sdk.Printer): a printer sends its commands over its connection and is ready while that is open. Not Zebra's code.
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    public class PrinterStatus
    {
        public bool isPaperOut;
        public bool isRibbonOut;
        public bool isHeadOpen;
        public bool isReadyToPrint;
    }

    public class ZebraPrinter
    {
        private readonly Connection _connection;

        public ZebraPrinter(Connection connection)
        {
            _connection = connection;
        }

        public PrinterStatus GetCurrentStatus()
        {
            return new PrinterStatus { isReadyToPrint = _connection.Connected };
        }

        public void SendCommand(string command)
        {
            _connection.Write(Encoding.UTF8.GetBytes(command));
        }
    }

    public static class ZebraPrinterFactory
    {
        public static ZebraPrinter GetInstance(Connection connection)
        {
            return new ZebraPrinter(connection);
        }
    }
}
