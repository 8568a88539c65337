using System.Threading;
using System.Windows.Forms;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class SimulationLineDisplay : LineDisplay
    {
        LineDisplaySimControl _simControl;
        object _showLock = new object();

        public SimulationLineDisplay(PosFunctionConfig.PosFunctionEnum posFunction, PosFunctionConfig.DeviceFunctionTypeEnum type, Device device, int index)
            : base(device, posFunction, index, true) { }


        void StartThread(string[] lines)
        {
            var thread = new Thread(() =>
            {
                _simControl = new LineDisplaySimControl();
                _simControl.Closing += () =>
                {
                    _simControl.Closing -= () => { };
                    _simControl = null;
                };

                if (lines.Length == 0)
                    _simControl.Clear();
                else
                    _simControl.ShowLines(lines);


                if (!_simControl.Visible)
                    _simControl.ShowDialog();
            }); thread.Priority = ThreadPriority.BelowNormal;
            thread.IsBackground = true; // Autoclose Simulator at the end of application;
            thread.Start();
        }

        protected override void _Show(string[] lines)
        {
            lock (_showLock)
            {
                if (_simControl == null)
                    StartThread(lines);
                else
                    _simControl.ShowLines(lines);
            }
        }

        protected override void _Clear()
        {
            lock (_showLock)
            {
                if (_simControl == null)
                    StartThread(new string[0]);
                else
                    _simControl.Clear();
            }
        }

        public override int DisplayWidth { get { return 20; } }

        public override int NumberOfLines { get { return 2; } }
    }
}
