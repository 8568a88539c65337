/*
 * Wraps an asynchronous TCP client socket that connects, keeps one receive outstanding, and
 * reports raw bytes and connection changes through events. StartClient begins a connect whose
 * callback posts the first receive and then reports the result. Each receive callback forwards the
 * bytes and posts the next receive, and a zero-byte read or a socket error on the current socket
 * stops the client. Connected changes only through UpdateConnected, which raises
 * TCPConnectedChanged only on a real change.
 */
using GaldaRex.Gpl.Logging;
using System;
using System.Net;
using System.Net.Sockets;
using GaldaRex.Gpl;

namespace GaldaRex.Hardware.DataPorts
{
  /// <summary>
  /// Per-receive state: the socket the read came from and its buffer of 256 * 40 = 10240 bytes.
  /// </summary>
  public class StateObject
  {
    // Client socket.
    public Socket workSocket;
    // Size of receive buffer.
    public const int BufferSize = 256 * 40;
    // Receive buffer.
    public byte[] buffer = new byte[BufferSize];
  }

  public class IpAsyncClient : IDisposable
  {
    private Socket _client;
    private IPAddress _IPaddress;

    private bool _disposed = false;
    private bool _connected = false;

    public event DataPort.DataReceivedDelegate DataReceived;

    internal event DataPort.ConnectedChangedDelegate TCPConnectedChanged;

    private String _LastError = String.Empty;
    public String LastError
    {
      get { return _LastError; }
      set { _LastError = value; }
    }



    private Int32 _Port = 1001;

    public IPAddress IPaddress
    {
      get { return _IPaddress; }
      set { _IPaddress = value; }
    }

    public String IPString
    {
      get { return IPaddress.ToString(); }
      set
      {
        // Resolves through DNS and keeps the first address; if none come back, the previous
        // address stays.
        IPAddress[] ipa = Dns.GetHostAddresses(value.Trim());
        if (ipa.Length > 0)
        {
          IPaddress = ipa[0];
        }
      }
    }

    public Int32 Port
    {
      get { return _Port; }
      set { _Port = value; }
    }

    public bool Connected
    {
      get { return _connected; }
    }

    public IpAsyncClient(IPAddress IPAddress)
    {
      IPaddress = IPAddress;
    }

    public IpAsyncClient(String IPAddressString)
    {
      IPString = IPAddressString;
    }

    protected virtual void Dispose(bool disposing)
    {
      // Set first so that pending callbacks return without touching state once disposal starts.
      _disposed = true;
      if (disposing && _client != null)
      {
        StopClient();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~IpAsyncClient()
    {
      Dispose(false);
    }

    private void UpdateConnected(bool connected)
    {
      if (connected != _connected)
      {
        DebugLog.LogDebug(string.Format("IpAsyncClient.UpdateConnected - current value:{0}, new value:{1} - Ip:{2}",
          _connected, connected, this.IPaddress));
        _connected = connected;
        if (TCPConnectedChanged != null)
        {
          TCPConnectedChanged(connected);
        }
      }
    }

    /// <summary>
    /// Closes any current socket first, which reports disconnected if the link was up, then starts
    /// a new connect that returns at once; the result arrives in ConnectCallback.
    /// </summary>
    public void StartClient()
    {
      // Connect to the remote endpoint.
      StopClient();

      IPEndPoint remoteEP = null;
      try
      {
        if (_disposed)
          return;

        remoteEP = new IPEndPoint(IPaddress, Port);

        // Create a TCP/IP socket.
        _client = new Socket(IPaddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        _client.NoDelay = true;
        // Linger enabled with a zero timeout makes Close drop the connection at once instead of
        // waiting to flush.
        _client.LingerState = new LingerOption(true, 0);

        _client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), _client);
      }
      catch (Exception e)
      {
        this.LastError = e.ToString();
      }
      finally
      {
        remoteEP = null;
      }
    }

    public void StopClient()
    {
      DebugLog.LogDebug("IpAsyncClient.StartClient - Start");
      if (_client != null)
      {
        try
        {
          _client.Close();
          _client = null;
        }
        catch (Exception e)
        {
          this.LastError = e.ToString();
        }

      }
      DebugLog.LogDebug("UpdateConnected vanuit StopClient");
      // Reports disconnected whether or not a socket existed; UpdateConnected ignores it if the
      // state is already disconnected.
      UpdateConnected(false);

      DebugLog.LogDebug("IpAsyncClient.StartClient - End");
    }


    private void ConnectCallback(IAsyncResult ar)
    {
      bool HasConnected = false;

      // Retrieve the socket from the state object.
      System.Net.Sockets.Socket client = null;

      try
      {
        if (_disposed)
          return;

        client = (Socket)ar.AsyncState;
        DebugLog.LogDebug("client.Connected:" + client.Connected.ToString());

        // Complete the connection.
        client.EndConnect(ar);
        // EndConnect throws on a failed connect, so the catch blocks leave HasConnected false and
        // a disconnected state is reported.
        if (client.Connected)
        {
          // Posting the first receive before reporting means DataReceived can fire before
          // TCPConnectedChanged(true).
          this.Receive(client);

          DebugLog.LogDebug("client.Connected2:" + client.Connected.ToString());
          HasConnected = client.Connected;
        }
      }
      catch (System.Net.Sockets.SocketException e)
      {
        this.LastError = "IPAddress: " + IPString + " " + e.ToString();
      }
      catch (Exception e)
      {
        this.LastError = e.ToString();
      }
      finally
      {
        client = null;
      }

      DebugLog.LogDebug("UpdateConnected vanuit ConnectCallback:" + HasConnected);
      UpdateConnected(HasConnected);
    }

    private void Receive(Socket client)
    {
      try
      {
        if (_disposed)
          return;

        // Create the state object.
        StateObject state = new StateObject();
        state.workSocket = client;

        // Receive the response from the remote device.
        client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
      }
      catch (Exception e)
      {
        this.LastError = e.ToString();
      }
    }

    private void ReceiveCallback(IAsyncResult ar)
    {
      StateObject state = null;
      Socket client = null;
      try
      {
        if (_disposed)
          return;

        // Retrieve the state object and the client socket 
        // from the asynchronous state object.
        state = (StateObject)ar.AsyncState;
        client = state.workSocket;
        if (client.Connected)
        {
          // Read data from the remote device.
          int bytesRead = client.EndReceive(ar);

          if (bytesRead > 0)
          {
            // Copies only the bytesRead prefix, so handlers get an array sized to the data, e.g.
            // 37 bytes out of the 10240-byte buffer.
            byte[] data = new byte[bytesRead];
            for (int I = 0; I < bytesRead; I++)
            {
              data[I] = state.buffer[I];
            }

            try
            {
              DataReceived(data);
            }
            catch (Exception e)
            {
              this.LastError = e.ToString();
            }
            finally
            {
              data = null;
            }

            // Get the rest of the data.
            state.buffer = new byte[StateObject.BufferSize];
            // The next receive reuses the same state with a fresh buffer, keeping exactly one read
            // outstanding.
            if (client.Connected)
            {
              client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
            }
          }
          else if (client == _client)
          {
            // A zero-byte read means the peer closed; only the current socket stops the client, so
            // a late callback from a replaced socket leaves the newer connection alone.
            this.StopClient();
          }
        }
      }
      catch (System.Net.Sockets.SocketException e)
      {
        this.LastError = e.ToString();
        // Socket errors stop the client under the same current-socket check.
        if (client == _client)
          StopClient();
      }
      catch (Exception e)
      {
        this.LastError = e.ToString();
      }
      finally
      {
        client = null;
        state = null;
      }
    }

    /// <summary>
    /// Sends synchronously on the current socket; returns false when there is no connected socket
    /// or a SocketException occurs, which makes the worker requeue the bytes.
    /// </summary>
    public bool Send(byte[] byteData)
    {
      bool Result = false;

      if (_client != null)
      {
        if (_client.Connected)
        {
          try
          {
            _client.Send(byteData, SocketFlags.None);
            Result = true;
          }
          catch (SocketException ex)
          {
            System.Console.WriteLine(ex.Message);
          }
        }
      }

      return Result;
    }

  }
}
