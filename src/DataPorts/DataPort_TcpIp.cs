/*
 * Runs a TCP port as a DataPort through one background thread that owns connecting, reconnecting,
 * sending and stopping. Open, Close and Send only change the wanted state or the outgoing queue
 * and then wake the thread through ThreadWaiter. The connection's change events and the thread
 * itself signal connectedEvent and disconnectedEvent, which Open and Close wait on. When settings
 * are given, a UDP settings exchange with the same address comes before each connect attempt, and
 * outgoing bytes are throttled. Initialize must run first, since it sets the address and starts
 * the thread.
 */
using GaldaRex.Gpl.Logging;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System;
using System.Linq;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using GaldaRex.Gpl;

namespace GaldaRex.Hardware.DataPorts
{
  public class DataPort_TcpIp : DataPort
  {
    /// <summary>
    /// Open with validation waits up to 2000 ms for a connection; Close waits up to 5000 ms for the
    /// disconnect.
    /// </summary>
    private const int _maxOpenTimeout = 2000;     //2 seconden
    private const int _maxCloseTimeout = 5000;   //5 seconden

    private IpAsyncClient _connection;
    private bool _WantedOpenState;

    /// <summary>
    /// Outgoing byte queue shared by Send and the worker thread; every access locks the list
    /// itself.
    /// </summary>
    List<byte> _DataToSend = new System.Collections.Generic.List<byte>();
    private System.Threading.ManualResetEvent ThreadWaiter = new System.Threading.ManualResetEvent(false);

    private AutoResetEvent connectedEvent = new AutoResetEvent(false);
    private AutoResetEvent disconnectedEvent = new AutoResetEvent(false);

    protected override bool _IsOpen
    {
      get { return _WantedOpenState; }
    }

    public DataPort_TcpIp()
    {
      _connection = new IpAsyncClient(string.Empty);

      _connection.DataReceived += (data) =>
      {
        NotifyDataReceived(data);
      };
    }


    public override void Initialize(string portName, DataPortSettings settings = null)
    {
      Settings = settings;

      // Expects the first entry of portName to be an IPv4 address with an optional port, since
      // IpAddress is dereferenced directly.
      var connection = ConnectionStringParser.Parse(portName).Connections.First();
      _connection.TCPConnectedChanged += HandleTcpConnectedChanged;
      _connection.IPString = connection.IpAddress.Address;
      _connection.Port = connection.IpAddress.Port;

      var runTcpIpCommunicationThread = new Thread(RunTcpIpCommunicationThread);
      // Background, so it does not keep the process alive; the loop has no exit of its own.
      runTcpIpCommunicationThread.Priority = ThreadPriority.BelowNormal;
      runTcpIpCommunicationThread.IsBackground = true;
      runTcpIpCommunicationThread.Start();
    }

    void HandleTcpConnectedChanged(bool connected)
    {
      DebugLog.LogDebug(string.Format("DataPort_TcpIp.HandleTcpConnectedChanged - current value:{0}, new value:{1} - IP:{2}",
        _connection.Connected, connected, _connection.IPString));

      if (connected)
      {
        // Bytes queued before the link came up are discarded on every new connection.
        lock (_DataToSend)
        {
          _DataToSend.Clear();
        }

        DebugLog.LogDebug("DataPort_TcpIp.HandleTcpConnectedChanged - connectedEvent.Set() - IP:" + _connection.IPString);
        connectedEvent.Set();
      }
      else
      {
        DebugLog.LogDebug("DataPort_TcpIp.HandleTcpConnectedChanged - disconnectedEvent.Set() - IP:" + _connection.IPString);
        disconnectedEvent.Set();
      }

      DebugLog.LogDebug("DataPort_TcpIp.HandleTcpConnectedChanged - Kick Thread - IP:" + _connection.IPString);
      // Wakes the worker so it reacts to the change now instead of after its current wait, which
      // can be 15 s while connecting.
      ThreadWaiter.Set();

      NotifyConnectedChanged(connected);
    }


    protected override bool _Open(bool validateConnected)
    {
      var Result = true;

      // Reset before waking the worker, so only a signal raised after this call counts; if the
      // link is already up, the worker sets it again on its next pass.
      connectedEvent.Reset();
      _WantedOpenState = true;
      ThreadWaiter.Set();

      if (validateConnected)
      {
        Result = connectedEvent.WaitOne(_maxOpenTimeout);
      }

      return Result;
    }

    protected override void _Close()
    {
      // Reset first so an old signal cannot end the wait; the worker sets it when the link is
      // already down, or after it stops the client once the queue is empty.
      disconnectedEvent.Reset();
      _WantedOpenState = false;
      ThreadWaiter.Set();
      disconnectedEvent.WaitOne(_maxCloseTimeout);
    }


    public override void Send(byte[] data)
    {
      // Only the wanted state is checked; bytes queued while disconnected are cleared by the
      // worker before they can be sent.
      if (!_WantedOpenState)
      {
        throw new ApplicationException("Port is not available for sending data");
      }

      lock (_DataToSend)
      {
        _DataToSend.AddRange(data);
      }
      ThreadWaiter.Set();
    }
    

    static class TibboHelper
    {
      #region Tibbo UDP values

      /// <summary>
      /// Lookups throw KeyNotFoundException for values outside these tables, which SendSettings
      /// catches and logs, ending the exchange.
      /// </summary>
      private static Dictionary<Parity, int> _parityDictionary = new[]
      {
        new { Key = Parity.None,  Value = 0 },
        new { Key = Parity.Even,  Value = 1 },
        new { Key = Parity.Odd,   Value = 2 },
        new { Key = Parity.Mark,  Value = 3 },
        new { Key = Parity.Space, Value = 4 },
      }.ToDictionary(x => x.Key, x => x.Value);
      private static int GetParity(Parity parity)
      {
        return _parityDictionary[parity];
      }

      private static Dictionary<int, int> _baudrateDictionary = new[]
      {
        new { Key = 1200,   Value = 0 },
        new { Key = 2400,   Value = 1 },
        new { Key = 4800,   Value = 2 },
        new { Key = 9600,   Value = 3 },
        new { Key = 19200,  Value = 4 },
        new { Key = 38400,  Value = 5 },
        new { Key = 57600,  Value = 6 },
        new { Key = 115200, Value = 7 },
        new { Key = 150,    Value = 8 },
        new { Key = 300,    Value = 9 },
        new { Key = 600,    Value = 10 },
        new { Key = 28800,  Value = 11 },
      }.ToDictionary(x => x.Key, x => x.Value);
      private static int GetBaudrate(int baudrate)
      {
        return _baudrateDictionary[baudrate];
      }

      private static Dictionary<int, int> _dataBitsDictionary = new[]
      {
        new { Key = 7, Value = 0 },
        new { Key = 8, Value = 1 },
      }.ToDictionary(x => x.Key, x => x.Value);
      private static int GetDataBits(int databits)
      {
        return _dataBitsDictionary[databits];
      }

      private static Dictionary<bool, int> _enableDictionary = new[]
      {
        new { Key = false, Value = 0 },
        new { Key = true, Value = 1 },
      }.ToDictionary(x => x.Key, x => x.Value);
      private static int GetEnableValue(bool enable)
      {
        return _enableDictionary[enable];
      }

      private const int UDPremotePort = 65535;
      #endregion


      public static void SendSettings(IPAddress ipAddress, DataPortSettings settings)
      {
        try
        {
          // Sends four commands over UDP, each a prefix plus a table code (e.g. 9600 baud gives
          // "PBR3"), and reads a reply of up to 32 bytes after each one with a 100 ms timeout. A
          // timeout throws and ends the exchange. The full round runs twice.
          using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
          {
            socket.Connect(ipAddress, UDPremotePort);
            socket.ReceiveTimeout = 100;

            var loop = 2; // standaard 1, ingesteld op 2 voor zekerheid

            for (int i = 0; i < loop; i++)
            {
              var data = string.Format("PBR{0}", GetBaudrate(settings.Baudrate));
              SendOnSocket(socket, data);
              var debugstring = data + ":" + ReceiveFromSocket(socket) + ", ";

              data = string.Format("PPR{0}", GetParity(settings.Parity));
              SendOnSocket(socket, data);
              debugstring += data + ":" + ReceiveFromSocket(socket) + ", ";

              data = string.Format("PBB{0}", GetDataBits(settings.DataBits));
              SendOnSocket(socket, data);
              debugstring += data + ":" + ReceiveFromSocket(socket) + ", ";

              data = string.Format("PFC{0}", GetEnableValue(settings.FlowControl));
              SendOnSocket(socket, data);
              debugstring += data + ":" + ReceiveFromSocket(socket);

              DebugLog.LogDebug("Settings for Tibbo '" + ipAddress + "', results: " + debugstring);

              System.Threading.Thread.Sleep(10);
            }
          }
          System.Threading.Thread.Sleep(75);
        }
        catch (Exception e)
        {
          DebugLog.LogError(string.Format("Exception while sending Tibbo settings to {0}: {1}", ipAddress, e.Message));
        }
      }


      private static void SendOnSocket(Socket socket, string message)
      {
        socket.Send(Encoding.Default.GetBytes(message));
        System.Threading.Thread.Sleep(5);
      }


      private static string ReceiveFromSocket(Socket socket)
      {
        var buffer = new byte[32];
        socket.Receive(buffer);

        // Unused buffer bytes stay zero, so trailing NULs are trimmed from the reply text.
        return Encoding.Default.GetString(buffer).TrimEnd('\0');
      }
    }


    private void RunTcpIpCommunicationThread()
    {
      byte[] dataOut = null;
      int stillQueued = 0;
      int waitTime = 0;

      DataLimiter limiter = new DataLimiter();

      ThreadWaiter.Reset();

      while (true)
      {
        try
        {
          // Default wait when idle; any Open, Close, Send or link change sets ThreadWaiter and
          // cuts it short.
          waitTime = 200000;

          if (_connection.Connected)
          {
            // Raised on every connected pass, so an Open that reset the event after the link came
            // up still sees it.
            connectedEvent.Set();

            dataOut = null;
            stillQueued = 0;
            lock (_DataToSend)
            {
              if (_DataToSend.Count > 0)
              {
                // Throttling applies only when settings were given; e.g. with 150 bytes sent in
                // the last 100 ms and 500 queued, 50 go out and 450 stay.
                if (Settings != null)
                {
                  var allowed = limiter.CalculateAllowedCount(_DataToSend.Count);
                  dataOut = _DataToSend.Take(allowed).ToArray();
                  stillQueued = _DataToSend.Count - allowed;
                  _DataToSend.RemoveRange(0, allowed);
                }
                else
                {
                  dataOut = _DataToSend.ToArray();
                  _DataToSend.Clear();
                  stillQueued = 0;
                }
              }
            }

            if (dataOut != null)
            {
              if (!_connection.Send(dataOut))
              {
                lock (_DataToSend)
                {
                  // A failed send puts the chunk back at the front to keep byte order, to be
                  // retried on the next pass.
                  _DataToSend.InsertRange(0, dataOut);
                  stillQueued = _DataToSend.Count;
                }
              }
              // Short wait, so a queue left by the limiter or by a failed send drains in 20 ms
              // steps; a zero allowance gives an empty chunk and just waits again.
              waitTime = 20;
            }
            else if ((stillQueued == 0) && (!_WantedOpenState))
            {
              // Stopping waits until the queue is empty, so bytes sent before Close go out first;
              // StopClient then reports disconnected, which sets disconnectedEvent.
              _connection.StopClient();
            }
          }
          else
          {
            disconnectedEvent.Set();

            lock (_DataToSend)
            {
              _DataToSend.Clear();
            }

            if (_WantedOpenState)
            {
              if (Settings != null)
              {
                TibboHelper.SendSettings(_connection.IPaddress, this.Settings);
              }
              if (!_connection.Connected)
              {
                _connection.StartClient();
              }
              // Time allowed for the attempt; the connect callback's change event wakes the thread
              // sooner.
              waitTime = 15000;
            }
            else
            {
              _connection.StopClient();
            }
          }

          ThreadWaiter.WaitOne(waitTime);
          ThreadWaiter.Reset();

        }
        catch (Exception e)
        {
          DebugLog.LogError(e, "Error in DataPort_TcpId.RunTcpIpCommunicationThread() - IP:" + _connection.IPString);
        }
      }
    }

    private class DataLimiter
    {
      /// <summary>
      /// Allows at most 200 bytes per sliding 100 ms window.
      /// </summary>
      private const int LimitCount = 200;   // Bytes
      private const int LimitInterval = 100;  // Milli seconds

      private struct DataInfo
      {
        public System.DateTime timestamp;
        public int Count;
      }

      private List<DataInfo> _DataInfo = new List<DataInfo>();

      public int CalculateAllowedCount(int PreferredCount)
      {
        int Result = 0;
        int LimitedCount = 0;
        DateTime Now = System.DateTime.Now;
        DateTime Old = Now.AddMilliseconds(-LimitInterval);

        // Entries older than the window are dropped, and so are any dated after now, as happens
        // when the clock is set back.
        _DataInfo.RemoveAll(DI => (DI.timestamp < Old) || (DI.timestamp > Now));

        foreach (var info in _DataInfo)
        {
          LimitedCount += info.Count;
        }

        // When the window is full the result is 0 and nothing is recorded; otherwise the grant,
        // capped at the preferred count, is recorded with the current time.
        if (LimitedCount < LimitCount)
        {
          Result = LimitCount - LimitedCount;
          if (Result > PreferredCount)
            Result = PreferredCount;

          _DataInfo.Add(new DataInfo { timestamp = Now, Count = Result });
        }

        return Result;
      }
    }
  }
}
