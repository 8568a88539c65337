// Stand-in for serial/TCP devices: a TCP server on 127.0.0.1:<port> that prints the bytes it receives in hex, sends the hex lines typed on standard input and answers a received byte sequence by the rules --answer <hex>=<hex> or the lines <hex>=<hex> typed on standard input (the latest rule goes first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TcpDevice
{
    internal static class Program
    {
        private static readonly List<KeyValuePair<byte[], byte[]>> Answers = new List<KeyValuePair<byte[], byte[]>>();
        private static readonly List<NetworkStream> Clients = new List<NetworkStream>();

        private static void Main(string[] args)
        {
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                AddAnswer(args[i + 1]);
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Contains("="))
                {
                    AddAnswer(line);
                    continue;
                }
                lock (Clients)
                {
                    Clients.ForEach(c => Write(c, FromHex(line)));
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            lock (Clients)
            {
                Clients.Add(stream);
            }
            Console.WriteLine("connected");
            var buffer = new byte[4096];
            var received = new List<byte>();
            int count;
            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var data = buffer.Take(count).ToArray();
                    Console.WriteLine("< {0}  |{1}|", ToHex(data), new string(data.Select(b => b >= 0x20 && b < 0x7F ? (char)b : '.').ToArray()));
                    received.AddRange(data);
                    lock (Answers)
                    {
                        int answered = 0;
                        for (int i = 0; i < received.Count; i++)
                        {
                            var answer = Answers.FirstOrDefault(a => received.Skip(i).Take(a.Key.Length).SequenceEqual(a.Key));
                            if (answer.Key != null)
                            {
                                Write(stream, answer.Value);
                                i += answer.Key.Length - 1;
                                answered = i + 1;
                            }
                        }
                        received.RemoveRange(0, Math.Max(answered, received.Count - Answers.Select(a => a.Key.Length).DefaultIfEmpty(1).Max() + 1));
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (Clients)
            {
                Clients.Remove(stream);
            }
            Console.WriteLine("disconnected");
        }

        private static void AddAnswer(string rule)
        {
            lock (Answers)
            {
                Answers.Insert(0, new KeyValuePair<byte[], byte[]>(FromHex(rule.Split('=')[0]), FromHex(rule.Split('=')[1])));
            }
        }

        private static void Write(NetworkStream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            Console.WriteLine("> " + ToHex(data));
        }

        private static byte[] FromHex(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static string ToHex(byte[] data)
        {
            return BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
