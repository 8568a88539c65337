/*
 * Shows a print request as text lines and lets the user pick the result the simulated printer
 * reports. The constructor fills the list, repeating all request lines once per print and ending
 * each copy with a cut-marker line. The Finished button parses the chosen name back into the
 * result enum and raises SimulatedPrintResult. DoClose closes the window from any thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaRex.Gpl;
using GaldaRex.Model.Resources;

namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    public partial class ReceiptPrinterSimControl : GaldaRex.Gpl.Frontdesk.GaldaRexForm
    {
        public int NumberOfColumns { get; private set; }
        public string[] Lines { get; set; }

        public delegate void SimulatedPrintResultEvent(ReceiptPrinter.ReceiptPrintResultEnum result);
        public event SimulatedPrintResultEvent SimulatedPrintResult;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Rebuilds the list font as Consolas with the same size and style, so every character
            // has equal width and receipt columns line up.
            this.listBoxReceiptLines.Font = new Font("Consolas", listBoxReceiptLines.Font.SizeInPoints, listBoxReceiptLines.Font.Style);
        }

        public ReceiptPrinterSimControl(PrintRequest request, int numberOfColumns)
        {
            this.InitializeComponent();

            NumberOfColumns = numberOfColumns;

            comboBoxPrintResult.Items.AddRange(Enum.GetNames(typeof(ReceiptPrinter.ReceiptPrintResultEnum)));

            for (int j = 0; j < request.NumberOfPrints; j++)
            {
                listBoxReceiptLines.Items.AddRange(request.Lines.Select(l => l.ToString()).ToArray());
                // Marker is dashes, the localized text, then a single space padded with dashes to
                // numberOfColumns characters; with 4 columns the tail is " ---".
                listBoxReceiptLines.Items.Add("---- " + GaldaRexResource.Resource("CutReceiptHere") + " ".PadRight(numberOfColumns, '-'));
            }

            comboBoxPrintResult.Text = ReceiptPrinter.ReceiptPrintResultEnum.OK.ToString();
        }

        public delegate void DoCloseDelegate();
        public void DoClose()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DoCloseDelegate(DoClose));
            }
            else
            {
                Close();
            }
        }

        private void buttonReceiptPrinterFinished_Click(object sender, EventArgs e)
        {
            // Enum.Parse throws if the text is not an enum name; the combo holds only enum names
            // and starts on OK.
            SimulatedPrintResult?.Invoke((ReceiptPrinter.ReceiptPrintResultEnum)Enum.Parse(typeof(ReceiptPrinter.ReceiptPrintResultEnum), comboBoxPrintResult.Text));
        }
    }
}
