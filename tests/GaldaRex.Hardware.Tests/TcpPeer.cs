using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GaldaRex.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaRex.Hardware.Tests
{
    /// <summary>A device played on a loopback TCP port: takes the library's connection, keeps what it receives,
    /// answers byte sequences by rules and sends on demand.</summary>
    public sealed class TcpPeer : IDisposable
    {
        private static int _nextDeviceId = 1000;
        private static readonly HashSet<int> _usedPorts = new HashSet<int>();
        private readonly TcpListener _listener = NewListener();
        private readonly List<byte> _received = new List<byte>();
        private readonly List<KeyValuePair<byte[], byte[]>> _answers = new List<KeyValuePair<byte[], byte[]>>();
        private readonly ManualResetEventSlim _connected = new ManualResetEventSlim();
        private int _answeredUpTo;
        private TcpClient _client;

        static TcpPeer()
        {
            // the devices wait for their answers, and a print for its paper, in timer ticks on pool threads, and this process keeps
            // every device of the run: with the pool's two threads to start with, an answer waited for 1 s can stay unread for seconds
            ThreadPool.SetMinThreads(64, 64);
        }

        public TcpPeer()
        {
            _listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>A started loopback listener on a port that no earlier device of this run had: HardwareManager keeps
        /// every device and refuses a connection string that one of them already uses.</summary>
        public static TcpListener NewListener()
        {
            // Listeners on ports already handed out stay started until a new port turns up, so the
            // system cannot give the same port back on the next try. They are stopped once one is
            // returned.
            var refused = new List<TcpListener>();
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                lock (_usedPorts)
                {
                    if (_usedPorts.Add(((IPEndPoint)listener.LocalEndpoint).Port))
                    {
                        refused.ForEach(l => l.Stop());
                        return listener;
                    }
                }
                refused.Add(listener);
            }
        }

        public static int FreePort()
        {
            var listener = NewListener();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port stays recorded as used, so no later listener takes it, while nothing
            // listens on it.
            listener.Stop();
            return port;
        }

        public static int NewDeviceId()
        {
            // The ids are unique across threads; the first is 1001.
            return Interlocked.Increment(ref _nextDeviceId);
        }

        public int Connections { get; private set; }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public string ConnectionString { get { return "127.0.0.1:" + Port; } }

        public byte[] Received
        {
            get { lock (_received) return _received.ToArray(); }
        }

        /// <summary>Each time request arrives, answer is sent back.</summary>
        public void Answer(byte[] request, byte[] answer)
        {
            // The lock is taken on _received because Read walks _answers under that lock, and
            // adding a rule during that walk would throw.
            lock (_received) _answers.Add(new KeyValuePair<byte[], byte[]>(request, answer));
        }

        public void Send(params byte[] data)
        {
            // Sending needs a connected client; until the library connects, _client is null or
            // stale.
            Assert.True(_connected.Wait(Wait.ReInit), "the library did not connect");
            _client.GetStream().Write(data, 0, data.Length);
        }

        public void Drop()
        {
            var client = _client;
            // The event is reset before closing, so Send and WaitConnected wait for the library's
            // reconnection rather than using the dropped client.
            _connected.Reset();
            client.Client.Shutdown(SocketShutdown.Both);
            client.Close();
        }

        public bool WaitConnected()
        {
            return _connected.Wait(Wait.ReInit);
        }

        public bool WaitReceived(byte[] sequence, int timeout = 5000)
        {
            return Wait.Until(() => IndexOf(Received, sequence, 0) >= 0, timeout);
        }

        /// <summary>Sends again every 200 ms until the sequence arrives: what the library sends while it announces its connection may be dropped.</summary>
        public bool WaitReceived(Action send, byte[] sequence, int timeout = 5000)
        {
            // Each try sends again and then waits up to 200 ms, so a 5000 ms timeout gives about
            // 25 sends.
            return Wait.Until(() => { send(); return WaitReceived(sequence, 200); }, timeout);
        }

        public static int IndexOf(byte[] data, byte[] sequence, int start)
        {
            // A sequence longer than the data never matches, and an empty sequence matches at
            // start.
            for (int i = start; i <= data.Length - sequence.Length; i++)
            {
                if (data.Skip(i).Take(sequence.Length).SequenceEqual(sequence))
                    return i;
            }
            return -1;
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    // After a drop or a closed stream the loop accepts again, and Connections
                    // counts every connection. When the listener is stopped, the accept throws and
                    // the outer catch ends the thread.
                    _client = _listener.AcceptTcpClient();
                    Connections++;
                    _connected.Set();
                    try
                    {
                        Read(_client.GetStream());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void Read(NetworkStream stream)
        {
            var buffer = new byte[4096];
            int count;
            // A return of 0 means the library closed its side; control goes back to accepting a
            // connection.
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (_received)
                {
                    _received.AddRange(buffer.Take(count));
                    // The search runs over everything kept, not just this read, so a request split
                    // across two reads is still matched once its last byte arrives.
                    var data = _received.ToArray();
                    foreach (var rule in _answers)
                    {
                        int at;
                        while ((at = IndexOf(data, rule.Key, _answeredUpTo)) >= 0)
                        {
                            stream.Write(rule.Value, 0, rule.Value.Length);
                            // The next search starts after the request just answered, so each
                            // arrival of a request is answered once, even though every read
                            // searches all bytes kept so far.
                            _answeredUpTo = at + rule.Key.Length;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            if (_client != null)
                _client.Close();
        }
    }

    /// <summary>A stand-in program of stubs/, built next to the tests, in its own mono process; keeps what it prints.</summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public StandIn(string exe, string arguments)
        {
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
                { UseShellExecute = false, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public bool WaitOutput(string text)
        {
            return Wait.Until(() => Output.Contains(text), Wait.ReInit);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    public static class Devices
    {
        /// <summary>Builds a device function through HardwareManager as a host program does, on a new device id.</summary>
        public static T Init<T>(PosFunctionConfig.DeviceTypeEnum deviceType, PosFunctionConfig.PosFunctionEnum posFunction, string connectionString,
            bool simulation = false, int index = 0, byte busId = 0) where T : DeviceFunctions.DeviceFunction
        {
            return HardwareManager.InitDeviceFunction<T>(new PosFunctionConfig
            {
                DeviceId = TcpPeer.NewDeviceId(),
                DeviceType = deviceType,
                PosFunction = posFunction,
                ConnectionString = connectionString,
                Index = index,
                SimulationMode = simulation,
                BusId = busId
            });
        }

        /// <summary>Functions that no PosFunction names are reached through the Extension entry, as a host program does.</summary>
        public static T Extension<T>(PosFunctionConfig config, PosFunctionConfig.DeviceFunctionTypeEnum type) where T : DeviceFunctions.DeviceFunction
        {
            config.PosFunction = PosFunctionConfig.PosFunctionEnum.Extension;
            // PosFunctionMap is static and shared; this relies on the tests not running in
            // parallel, as the assembly attribute sets.
            HardwareManager.PosFunctionMap[PosFunctionConfig.PosFunctionEnum.Extension] = type;
            try
            {
                return HardwareManager.InitDeviceFunction<T>(config);
            }
            finally
            {
                // Restored in finally, so later inits map Extension as before even when this one
                // throws.
                HardwareManager.PosFunctionMap[PosFunctionConfig.PosFunctionEnum.Extension] = PosFunctionConfig.DeviceFunctionTypeEnum.Extension;
            }
        }
    }

    public static class Wait
    {
        /// <summary>A little over the library's 15 s TCP retry and re-init (Device._reInit), for waits on a connection, on a device
        /// becoming Available and on what its init or first poll sends: when the availability that a device's constructor computed
        /// lands after the one its connect callback set, the device reports NoInitResponse until the re-init (or, for a device with an
        /// init step, the update 3 s after the init) makes it Available.</summary>
        public const int ReInit = 20000;

        public static bool Until(Func<bool> condition, int timeout = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition())
            {
                // The condition is always checked once before the deadline, so a zero timeout
                // still tests it.
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
