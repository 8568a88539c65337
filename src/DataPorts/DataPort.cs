/*
 * Abstract base for byte-stream ports that picks a serial or TCP implementation from a connection
 * string and gives callers one surface for opening, closing, sending and receiving. Create only
 * constructs the subclass; callers then pass the port name and settings to Initialize before
 * calling Open. Open and Close run the subclass steps under one lock. Subclasses report link
 * changes and incoming bytes through the protected Notify methods, which keep handler exceptions
 * from reaching them.
 */
using System;
using GaldaRex.Gpl.Logging;
using System.IO.Ports;
using System.Linq;

namespace GaldaRex.Hardware.DataPorts
{
  public abstract class DataPort
  {
    public class DataPortSettings
    {
      public int Baudrate { get; set; }
      public int DataBits { get; set; }
      public Parity Parity { get; set; }
      public StopBits StopBits { get; set; }
      public bool FlowControl { get; set; }
    }


    public DataPortSettings Settings { get; set; }
    /// <summary>
    /// Serializes Open and Close so that one cannot interleave with the other on the same port.
    /// </summary>
    protected object _lock = new object();

    public abstract void Initialize(string portName, DataPortSettings settings);
    public abstract void Send(byte[] data);

    public event DataReceivedDelegate DataReceived;

    public delegate void DataReceivedDelegate(byte[] data);

    protected abstract bool _IsOpen { get; }

    public bool IsOpen { get { return _IsOpen; } }
    public string ConnectionString { get; private set; }

    #region - StaticMembers -

    public static DataPort Create(string connectionString)
    {
      DataPort Result = null;

      var connection = ConnectionStringParser.Parse(connectionString).Connections.FirstOrDefault();
      if (connection == null)
      {
        return null;
      }
      // The COM test runs first; an entry that is neither COM nor IPv4, or an empty string, yields
      // null.
      if (connection.IsComPort)
      {
        Result = new DataPort_Serial();
      }
      else if (connection.IsIpAddress)
      {
        Result = new DataPort_TcpIp();
      }

      if (Result != null)
      {
        // Stores the whole input string, not just the first entry, for use in log messages.
        Result.ConnectionString = connectionString;
      }

      return Result;
    }
    #endregion - StaticMembers -


    protected abstract bool _Open(bool validateConnected);

    public bool Open(bool validateConnected = true)
    {
      bool Result = false;

      lock (_lock)
      {
        Result = _Open(validateConnected);
      }

      if (!Result)
      {
        DebugLog.LogError(string.Format("DataPort.Open - failed to open data port for {0}", ConnectionString));
      }

      return Result;
    }


    protected abstract void _Close();

    public void Close()
    {
      lock (_lock)
      {
        _Close();
      }
    }


    internal delegate void ConnectedChangedDelegate(bool connected);
    internal event ConnectedChangedDelegate ConnectedChanged;

    protected void NotifyConnectedChanged(bool connected)
    {
      // Raises only on a real change, and IsConnected is updated before handlers run so they read
      // the new value.
      if (IsConnected != connected)
      {
        try
        {
          IsConnected = connected;
          ConnectedChanged?.Invoke(connected);
        }
        catch (Exception ex)
        {
          DebugLog.LogError("Error in ConnectedChanged from DataPort \"" + ConnectionString + "\": " + ex.Message);
        }
      }
    }


    protected void NotifyDataReceived(byte[] data)
    {
      // Null buffers and absent subscribers are skipped; handler exceptions are logged instead of
      // reaching the subclass's receive path.
      if (DataReceived != null && data != null)
      {
        try
        {
          DataReceived(data);
        }
        catch (Exception ex)
        {
          DebugLog.LogInfo("Error in NotifyDataReceived from DataPort \"" + ConnectionString + "\": " + ex.Message);
        }
      }
    }

    public bool IsConnected { get; private set; }
  }
}
