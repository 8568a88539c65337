using System;
using System.Threading;

namespace GaldaRex.Gpl
{
    /// <summary>A request to print receipt lines; the print queue executes the oldest pending request first.</summary>
    public class PrintRequest
    {
        public enum StatusEnum
        {
            Pending,
            Executing,
            Completed
        }

        public ReceiptLine[] Lines { get; set; }
        public int NumberOfPrints { get; set; }
        public int RequestID { get; set; }
        public DateTime TimeStamp { get; private set; } = DateTime.Now;
        public StatusEnum Status { get; set; } = StatusEnum.Pending;
        public EventWaitHandle RequestComplete { get; } = new AutoResetEvent(false);
    }
}
