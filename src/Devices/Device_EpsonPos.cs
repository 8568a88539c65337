/*
 * Device for the EpsonPOS type that provides a line display, receipt printers and a cash drawer
 * over one port at 9600 baud, 8N1, with no framing protocol passed. A ThreadTimer set to an
 * interval of 300 raises RunEpsonPosDeviceTasks on each tick for whatever handlers are subscribed,
 * and a flag skips a tick while the previous one is still running. The reset event and lock are
 * internal, so other code in the same assembly can share them.
 */
using System;
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices.DeviceProtocols;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using System.IO.Ports;
using GaldaRex.Gpl;
using System.Threading;

namespace GaldaRex.Hardware.Devices
{
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.LineDisplay, DeviceTypeEnum.EpsonPOS, 1, 0)]
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.ReceiptPrinter, DeviceTypeEnum.EpsonPOS, 1, 0)]
    [DeviceFunctionAttribute(DeviceFunctionTypeEnum.CashDrawer, DeviceTypeEnum.EpsonPOS, 1, 0)]
    public class Device_EpsonPos : Device
    {
        public delegate void RunEpsonPosDeviceTasksEvent();
        public event RunEpsonPosDeviceTasksEvent RunEpsonPosDeviceTasks;

        private ThreadTimer _timer;
        /// <summary>
        /// Set while the subscribers run; ticks arriving meanwhile return at once instead of piling
        /// up.
        /// </summary>
        private bool _handling;

        internal AutoResetEvent _ResetEvent = new AutoResetEvent(false);
        internal object _sendAndReceiveLock = new object();

        public Device_EpsonPos(string connectionString)
            : base(connectionString)
        {
            InitDataPort(null, new DataPort.DataPortSettings()
            {
                Baudrate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                FlowControl = false
            });

            _timer = new ThreadTimer
            {
                Interval = 300,
            };
            _timer.Tick += _timer_Tick;
            _timer.Enabled = true;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (!_handling)
            {
                _handling = true;
                try
                {
                    if (RunEpsonPosDeviceTasks != null)
                    {
                        RunEpsonPosDeviceTasks();
                    }
                }
                finally
                {
                    // Reset in finally so an exception from a subscriber cannot leave the flag set
                    // and block all later ticks.
                    _handling = false;
                }
             
            }
        }

        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
        {
            DeviceFunction deviceFunction = null;
            // Chosen by posFunction rather than by type. All four receipt printer functions share
            // one printer class, and the error for an unsupported function reports the type
            // argument.
            switch (posFunction)
            {
                case PosFunctionEnum.LineDisplay:
                    deviceFunction = new LineDisplay_Epson(this, posFunction, index, simulation);
                    break;
                case PosFunctionEnum.ReceiptPrinter_Comment:
                case PosFunctionEnum.ReceiptPrinter_Fiscal:
                case PosFunctionEnum.ReceiptPrinter_NonFiscal:
                case PosFunctionEnum.ReceiptPrinter_Kitchen:
                    deviceFunction = new ReceiptPrinter_Epson(this, posFunction, index, simulation);
                    break;
                case PosFunctionEnum.CashDrawer:
                    deviceFunction = new CashDrawer_CashBases(this, posFunction, index, simulation);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device function type {0} not (yet) supported by Epson POS", type.ToString()));
            }
            return deviceFunction;
        }
    }
}
