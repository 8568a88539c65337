/*
 * Form that imitates a display of two lines of twenty characters, drawn in a green-on-black label.
 * ShowLines and Clear may be called from any thread, and Closing is raised after the window has
 * closed.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    public partial class LineDisplaySimControl : GaldaRex.Gpl.Frontdesk.GaldaRexForm
    {
        private const int NumberOfLines = 2;
        private const int DisplayWidth = 20;

        public delegate void ClosingDelegate();
        /// <summary>
        /// The new keyword hides Form.Closing. This event is raised from OnFormClosed after the
        /// base handling, so subscribers hear of it only once the window is gone.
        /// </summary>
        public new event ClosingDelegate Closing;

        public LineDisplaySimControl()
        {
            this.InitializeComponent();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Closing?.Invoke();
        }

        private delegate void ShowLinesDelegate(string[] lines);
        public void ShowLines(string[] lines)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ShowLinesDelegate(ShowLines), new object[] { lines });
            }
            else
            {
                // Only the first two lines are kept, and each is cut to 20 characters; for
                // example, a 25-character line keeps its first 20.
                labelDisplay.Text = string.Join(Environment.NewLine, lines.Take(NumberOfLines).Select(l => l.Length > DisplayWidth ? l.Substring(0, DisplayWidth) : l));
            }
        }

        public void Clear()
        {
            // An empty array joins to an empty string, which blanks the label.
            ShowLines(new string[0]);
        }
    }
}
