/*
 * Drives an Epson receipt printer over the network through the ePOS-Print SOAP service. The
 * connection string must be a single IP address, and the lazily built client places it into an
 * HTTP endpoint URL. Send wraps each call so that a missing client or any exception comes back as
 * null, and an exception is also logged. Availability is set to Available rather than derived from
 * a port. The function factory picks the printer class by POS function, not by function type.
 */
using System;

using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.DataPorts;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;
using System.ServiceModel;
using GaldaRex.Hardware.Devices.DeviceProtocols;

namespace GaldaRex.Hardware.Devices
    {
    [DeviceFunction(DeviceFunctionTypeEnum.ReceiptPrinter, DeviceTypeEnum.Epson_EPos, 1, 0)]
    public class Device_EpsonEPos : Device
        {
        /// <summary>
        /// Sent to the printer as the string "60000" inside the default parameter.
        /// </summary>
        private const int DefaultPrintTimeout = 60000;

        private ePOSPrintPortTypeClient _client;

        /// <summary>
        /// Builds a new plain-HTTP binding, with security mode None, on every read.
        /// </summary>
        private System.ServiceModel.Channels.Binding DefaultBinding
            {
            get
                {
                return new BasicHttpBinding()
                    {
                    Name = "ePOSPrintBinding",
                    Security = new BasicHttpSecurity()
                        {
                        Mode = BasicHttpSecurityMode.None
                        }
                    };
                }
            }

        /// <summary>
        /// Built on first read and then cached. With a null or empty connection string it yields
        /// null, and because null is not cached, the check repeats on every read.
        /// </summary>
        private ePOSPrintPortTypeClient Client
            {
            get
                {
                return _client ?? (_client = string.IsNullOrEmpty(ConnectionString) ? null : new ePOSPrintPortTypeClient(DefaultBinding, new EndpointAddress("http://" + ConnectionString + "/cgi-bin/epos/service.cgi")));                
                }
            }

        /// <summary>
        /// One instance is shared by every Send call and targets the device id "local_printer".
        /// </summary>
        private parameter DefaultParameter = new parameter() { devid = "local_printer", timeout = DefaultPrintTimeout.ToString() };

        public Device_EpsonEPos(string connectionString)
            : base(connectionString)
            {
            // Accepts only what ConnectionStringParser recognises as one IP address, so an invalid
            // string fails construction before any client exists.
            if (!ConnectionStringParser.IsSingleIpAddress(connectionString))
                throw new ApplicationException(string.Format("Connection string {0} not valid for device type {1}", connectionString, DeviceTypeEnum.Epson_EPos));
            }


        /// <summary>
        /// Receipt, product dispenser, fueling and label printing all map to the same receipt
        /// printer class. The type argument appears only in the error text.
        /// </summary>
        protected override DeviceFunction OnCreateDeviceFunction(PosFunctionEnum posFunction, DeviceFunctionTypeEnum type, int index, bool simulation)
            {
            DeviceFunction res = null;
            switch (posFunction)
                {
                case PosFunctionEnum.Receiptprinter:
                case PosFunctionEnum.ProductDispenser:
                case PosFunctionEnum.PowerDispenserFueling:
                case PosFunctionEnum.LabelPrinter:
                    res = new ReceiptPrinter_EpsonEPos(this, posFunction, index, simulation);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device function type {0} not (yet) supported by Epson POS", type.ToString()));
                }
            return res;
            }

        /// <summary>
        /// Ignores connection state and sets Available every time.
        /// </summary>
        protected override void UpdateAvailability()
            {
            Availability = AvailableEnum.Available;
            }

        /// <summary>
        /// Returns null when no client exists or when the call throws, so callers must treat null
        /// as a failed print.
        /// </summary>
        public response Send(eposprint print)
            {
            try
                {
                if (Client == null) return null;

                // The field is copied into a local because send takes it by ref. Any replacement
                // the call makes lands in the local, and the field stays as it was.
                parameter parameter = DefaultParameter;
                return Client.send(ref parameter, print);
                }
            catch (Exception ex)
                {
                DebugLog.LogError(string.Format("Device_EpsonPos.Send - exception occurred: {0}", ex));
                return null;
                }
            }
        }
    }
