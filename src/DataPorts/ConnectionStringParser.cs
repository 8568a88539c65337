/*
 * Splits a semicolon-separated connection string into entries and classifies each entry as a COM
 * port name or as an IPv4 address with an optional port. DataPort.Create uses the first entry to
 * choose a serial or TCP port, and DataPort_TcpIp.Initialize reads the address and port from it.
 * Entries are kept as raw text, and their classification is worked out again on each property
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Hardware.DataPorts
{
  public class ConnectionStringParser
  {
    public string ConnectionString { get; private set; }
    public List<Connection> Connections = new List<Connection>();

    public static ConnectionStringParser Parse(string connectionString)
    {
      return new ConnectionStringParser(connectionString);
    }

    public static bool IsSingleIpAddress(string connectionString)
    {
      var parser = ConnectionStringParser.Parse(connectionString);

      return parser.Connections.Count() == 1 && parser.Connections.First().IsIpAddress;
    }

    private ConnectionStringParser(string connectionString)
    {
      // Null becomes empty, which yields no connections rather than an exception; empty segments,
      // as in "a;;b", are dropped.
      ConnectionString = connectionString ?? String.Empty;

      Connections.AddRange(ConnectionString.Split(
        new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
          new Connection(s)).ToArray());
    }

    public class Connection
    {
      private string _connectionString;

      public string ConnectionString { get { return _connectionString; } }

      public Connection(string connectionString)
      {
        _connectionString = connectionString;
      }

      public bool IsIpAddress
      {
        get { return IpAddress != null; }
      }


      /// <summary>
      /// Parsed anew on every read, and null when the entry is not an IPv4 address with a numeric
      /// port.
      /// </summary>
      public StringToIpAddressAndPort IpAddress
      {
        get { return StringToIpAddressAndPort.Create(_connectionString); }
      }


      public bool IsComPort
      {
        // Case-insensitive prefix test, so "com3" counts; the rest of the name is not checked.
        get { return _connectionString.ToUpper().StartsWith("COM"); }
      }


      public class StringToIpAddressAndPort
      {
        public static StringToIpAddressAndPort Create(string address)
        {
          var parts = address.Split(':');

          var ipAddress = String.Empty;
          var port = "1001";

          if (parts.Count() > 0)
          {
            ipAddress = parts[0];
          }
          if (parts.Count() > 1)
          {
            port = parts[1];
          }

          if (StringHelper.Matches(ipAddress, @"^((?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?))$", true)
            && StringHelper.Matches(port, @"^\d+$", true))
          {
            return new StringToIpAddressAndPort()
            {
              Address = ipAddress,
              Port = int.Parse(port),
            };
          }

          return null;
        }


        public string Address { get; private set; }
        public int Port { get; private set; }
      }
    }
  }
}
