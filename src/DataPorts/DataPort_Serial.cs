/*
 * Wraps System.IO.Ports.SerialPort as a DataPort, with RTS and DTR raised and incoming bytes
 * forwarded from the port's receive event. It tracks the requested open state separately from the
 * real port state. IsOpen reports the request, Send throws only when closing was requested, and
 * bytes are dropped without notice while the port itself is not open.
 */
using GaldaRex.Gpl.Logging;
using System.IO.Ports;
using System.Text;
using System;
using System.Linq;

namespace GaldaRex.Hardware.DataPorts
{
  public class DataPort_Serial : DataPort
  {
    private SerialPort _serialPort;
    private bool _wantedOpenState;

    public DataPort_Serial()
    {
      _serialPort = new SerialPort();
      _serialPort.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
      _serialPort.Encoding = System.Text.Encoding.Default;
      _serialPort.RtsEnable = true;
      _serialPort.DtrEnable = true;
    }


    void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      if (_serialPort.BytesToRead != 0)
      {
        byte[] data = new byte[_serialPort.BytesToRead];
        // Reads at most what was reported as available and trims the array to the count actually
        // read, e.g. 12 reported but 9 read gives 9 bytes.
        Array.Resize(ref data, _serialPort.Read(data, 0, data.Length));
        NotifyDataReceived(data);
      }
    }


    protected override bool _Open(bool validateConnected)
    {
      // Set before the attempt, so a failed open still counts as wanted and Send will not throw.
      _wantedOpenState = true;
      if (!_serialPort.IsOpen)
      {
        try
        {
          _serialPort.Open();
        }
        catch (Exception ex)
        {
          DebugLog.LogError(string.Format("Cannot open port: {0}", ex.ToString()));
        }
      }

      NotifyConnectedChanged(_serialPort.IsOpen);

      // Without validation the call reports success even if the port failed to open; the failure
      // is only logged.
      return !validateConnected || _serialPort.IsOpen;
    }


    protected override void _Close()
    {
      _wantedOpenState = false;
      if (_serialPort.IsOpen)
      {
        _serialPort.Close();
      }

      NotifyConnectedChanged(false);
    }


    protected override bool _IsOpen
    {
      get { return _wantedOpenState; }
    }


    public override void Send(byte[] data)
    {
      if (!_wantedOpenState)
      {
        throw new ApplicationException("Port is not available for sending data");
      }

      if (_serialPort.IsOpen)
      {
        _serialPort.Write(data, 0, data.Count());
      }
    }


    public override void Initialize(string portName, DataPortSettings settings)
    {
      if (settings == null)
      {
        DebugLog.LogError("Error: Connection string specifies a serial port (" + portName + "), while no serial port setting are coded for the specified device");
        // Missing settings fall back to 9600 baud, 8 data bits, one stop bit, no parity and no
        // flow control.
        settings = new DataPortSettings
        {
          Baudrate = 9600,
          DataBits = 8,
          StopBits = StopBits.One,
          Parity = Parity.None
        };
      }
      _serialPort.PortName = portName;
      _serialPort.BaudRate = settings.Baudrate;
      _serialPort.DataBits = settings.DataBits;
      _serialPort.Parity = settings.Parity;
      _serialPort.StopBits = settings.StopBits;
      _serialPort.Handshake = settings.FlowControl ? Handshake.RequestToSend : Handshake.None;
    }
  }
}
