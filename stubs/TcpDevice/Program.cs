// Stand-in for serial/TCP devices: a TCP server on 127.0.0.1:<port> that prints the bytes it receives in hex, sends the hex lines typed on standard input and answers a received byte sequence by the rules --answer <hex>=<hex>.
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
                var rule = args[i + 1].Split('=');
                Answers.Add(new KeyValuePair<byte[], byte[]>(FromHex(rule[0]), FromHex(rule[1])));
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
            int count;
            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var data = buffer.Take(count).ToArray();
                    Console.WriteLine("< {0}  |{1}|", ToHex(data), new string(data.Select(b => b >= 0x20 && b < 0x7F ? (char)b : '.').ToArray()));
                    for (int i = 0; i < count; i++)
                    {
                        var answer = Answers.FirstOrDefault(a => data.Skip(i).Take(a.Key.Length).SequenceEqual(a.Key));
                        if (answer.Key != null)
                        {
                            Write(stream, answer.Value);
                            i += answer.Key.Length - 1;
                        }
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
