/*
 * Runs an ePOS receipt printer through the parent device and keeps Status current from the
 * printer's replies. A 5 s timer sends an empty request as a status check, and each print goes out
 * on its own thread; both pass through SendAndUpdateStatus, whose lock keeps a request and its
 * status update together. HandleResponse turns each reply into a ReceiptPrinterStatusEnum value,
 * and a print's outcome is read back from that status.
 */
using System;
using System.Linq;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class ReceiptPrinter_EpsonEPos : ReceiptPrinter
    {

        private object _sendLock = new object();

        public ReceiptPrinter_EpsonEPos(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation) : base(parent, posFunction, index, simulation)
        {
            // Continuous status check
            var timer = new ThreadTimer() { Interval = 5000 };
            timer.Tick += (sender, e) => {
                this.SendAndUpdateStatus(new eposprint());
            };

            timer.Enabled = true;
        }



        public override int ReceiptWidth
        {
            get
            {
                return DefaultWidth; //20: bij ingekort prokkelpapier
            }
        }

        private void SendAndUpdateStatus(eposprint request, bool spam = false)
        {
            lock (this._sendLock)
            {
                // The parent must be a Device_EpsonEPos; with any other device the as cast yields
                // null and the call throws.
                var result = (this.Device as Devices.Device_EpsonEPos).Send(request);
                HandleResponse(result);
            }

        }



        protected override void _BeginPrint(PrintRequest request)
        {
            // The caller returns at once; OnPrintComplete reports the result from the new thread.
            new System.Threading.Thread(delegate (Object param)
            {

                var newRequest = param as PrintRequest;

                // Each request line becomes an ePOS item, and the feed cut goes after all of them.
                var lines = newRequest.Lines.Select(l => EposReceiptLineHelper.ConvertToEposLine(l)).ToList();
                lines.Add(new cut() { type = cuttype.feed }); // no idea why but first cut ans second cut dont grab the last two lines. Even different Cuts.

                var printRequest = new eposprint()
                {
                    Items = lines.ToArray()
                };

                SendAndUpdateStatus(printRequest, true);

                // Available and PaperLow count as printed; every other status reports Failed.
                if (Status.In(ReceiptPrinterStatusEnum.Available, ReceiptPrinterStatusEnum.PaperLow))
                {
                    OnPrintComplete(newRequest, ReceiptPrintResultEnum.OK);
                }
                else
                {
                    OnPrintComplete(newRequest, ReceiptPrintResultEnum.Failed);
                }
            }).Start(request);
        }
        private void HandleResponse(response response)
        {
            // No reply means Unavailable. On failure the first matching flag wins, paper out
            // before cover open before paper low: a failed reply with both CoverIsOpen and
            // RollPaperAlmostOut gives LidOpen.
            if (response == null)
            {
                this.Status = ReceiptPrinterStatusEnum.Unavailable;
            }
            else if (response.success == false)
            {
                if (response.Status.HasFlag(response.StatusEnum.RollPaperOut))
                {
                    this.Status = ReceiptPrinterStatusEnum.PaperEmpty;
                }
                else if (response.Status.HasFlag(response.StatusEnum.CoverIsOpen))
                {
                    this.Status = ReceiptPrinterStatusEnum.LidOpen;
                }
                else if (response.Status.HasFlag(response.StatusEnum.RollPaperAlmostOut))
                {
                    this.Status = ReceiptPrinterStatusEnum.PaperLow;
                }
                else
                {
                    this.Status = ReceiptPrinterStatusEnum.Unavailable;
                }
            }
            else
            {

                // A successful reply can still warn of low paper, which _BeginPrint still treats
                // as OK.
                if (response.Status.HasFlag(response.StatusEnum.RollPaperAlmostOut))
                {
                    this.Status = ReceiptPrinterStatusEnum.PaperLow;
                }
                else
                {
                    this.Status = ReceiptPrinterStatusEnum.Available;
                }
            }
        }
    }
}
