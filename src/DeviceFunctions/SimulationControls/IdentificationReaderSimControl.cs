/*
 * Small always-on-top form that simulates an identification reader. The user types an
 * identification and picks a reader type, and Send raises IdentificationSimulated with both
 * values. DoClose lets any thread close the form.
 */
using System;
using System.Windows.Forms;

namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    public partial class IdentificationReaderSimControl : GaldaRex.Gpl.Frontdesk.GaldaRexForm
    {
        public delegate void IdentificationSimulatedDelegate(string identification, IdentificationReader.IdentificationReaderTypeEnum type);
        public event IdentificationSimulatedDelegate IdentificationSimulated;

        public IdentificationReaderSimControl()
        {
            this.InitializeComponent();

            // The combo holds the enum's names, so the selected text can be parsed back to the
            // enum on Send; Undefined is preselected.
            comboBoxType.Items.AddRange(Enum.GetNames(typeof(IdentificationReader.IdentificationReaderTypeEnum)));
            comboBoxType.Text = IdentificationReader.IdentificationReaderTypeEnum.Undefined.ToString();
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // An empty identification raises nothing, and the form stays open either way.
            if (textBoxIdentification.Text.Length > 0)
                IdentificationSimulated?.Invoke(textBoxIdentification.Text, (IdentificationReader.IdentificationReaderTypeEnum)Enum.Parse(typeof(IdentificationReader.IdentificationReaderTypeEnum), comboBoxType.Text));
        }

        private delegate void DoCloseDelegate();
        public void DoClose()
        {
            // A form must be closed on its UI thread, so a call from another thread is posted with
            // BeginInvoke and re-enters DoClose there.
            if (InvokeRequired)
            {
                BeginInvoke(new DoCloseDelegate(DoClose));
            }
            else
            {
                Close();
            }
        }
    }
}
