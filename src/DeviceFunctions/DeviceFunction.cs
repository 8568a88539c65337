/*
 * Defines the common base for functions that belong to a device, and the abstract identification
 * reader built on it. Each function subscribes to its device's message and availability events
 * when it is constructed. It derives its own Availability from the device's: it follows the device
 * while the device is not Available, and is otherwise Available or a value a subclass passes in.
 * Changes are made under a lock and announced through AvailabilityChanged. The identification
 * reader opens and closes the device's data port through overridable start and stop hooks. It
 * resizes read numbers by type and raises IdentificationRead only for reads that repeat neither
 * the last raised card nor the device's last processed identification.
 */
using System;

using GaldaRex.Gpl.Logging;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Represents a device function.
    /// Device functions are managed by the device they belong to.
    /// </summary>
    public abstract class DeviceFunction
    {
        /// <summary>
        /// Handlers get the function and its new value; they run on the thread that changed the
        /// value, after the lock is released.
        /// </summary>
        public delegate void AvailabilityChangedDelegate(DeviceFunction deviceFunction, AvailableEnum availability);
        public event AvailabilityChangedDelegate AvailabilityChanged;
        /// <summary>
        /// Guards only the compare-and-set of _availability, not the raising of the event.
        /// </summary>
        private object _availabilityLock = new object();
        private AvailableEnum _availability;

        public PosFunctionConfig.PosFunctionEnum PosFunction { get; private set; }
        public PosFunctionConfig.DeviceFunctionTypeEnum Type { get; private set; }
        public Device Device { get; private set; }
        public int Index { get; private set; }
        public bool SimulationMode { get; set; }

        #region Availability
        /// <summary>
        /// Read-only from outside: the value is derived by updateAvailability, which subclasses
        /// call instead of this private setter.
        /// </summary>
        public virtual AvailableEnum Availability
        {
            get
            {
                // Computed on first read. While the value is Undefined, each read recomputes it
                // from the device, so if the device itself reports Undefined the value stays
                // Undefined and is recomputed on the next read.
                if (_availability == AvailableEnum.Undefined)
                {
                    this.updateAvailability(AvailableEnum.Undefined);
                }

                return _availability;
            }
            private set
            {
                // The unlocked pre-check skips the lock when nothing changes. The check is
                // repeated inside the lock so two threads storing the same new value raise the
                // event only once.
                var availability = _availability;
                bool availabilityChanged = false;
                if (value != availability)
                {
                    lock (_availabilityLock)
                    {
                        if (value != _availability)
                        {
                            DebugLog.LogDebug(string.Format("Update availability of DeviceFunction  {0} from {1} to {2}", GetType().Name, _availability, value));
                            availability = _availability = value;
                            availabilityChanged = true;
                        }
                    }
                }
                // The event is raised outside the lock with the value this call stored, so a
                // handler that reads or changes Availability does not run while the lock is held.
                if (availabilityChanged)
                {
                    if (AvailabilityChanged != null)
                    {
                        AvailabilityChanged(this, availability);
                    }
                }
            }
        }
        #endregion Availability

        #region Warning
        public virtual DeviceFunctionWarning Warning { get; set; }
        #endregion Warning

        /// <summary>
        /// BusId of the Device the Function is connected to
        /// </summary>
        internal byte BusId { get; set; }

        /// <summary>
        /// Subscriptions to the device are made here, before any derived constructor body runs, so
        /// HandleMessage overrides receive every message the device raises from then on.
        /// </summary>
        public DeviceFunction(DeviceFunctionTypeEnum type, Device device, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
        {
            Type = type;
            Index = index;
            Device = device;
            SimulationMode = simulation;
            PosFunction = posFunction;

            Device.MessageReceived += HandleMessage;
            Device.AvailabilityChanged += Device_AvailabilityChanged;
            DebugLog.LogDebug(string.Format("Bind eventhandler of {0} to AvailabilityChanged", this.GetType().Name));
        }

        /// <summary>
        /// The device's reported value is not used directly. updateAvailability reads
        /// Device.Availability again and drops any value a subclass set earlier, giving Available
        /// whenever the device is Available.
        /// </summary>
        private void Device_AvailabilityChanged(Device device, AvailableEnum availability)
        {
            DebugLog.LogDebug("Device_AvailabilityChanged: " + this.GetType().Name + " " + availability.ToString());
            this.updateAvailability(AvailableEnum.Undefined);
        }

        /// <summary>
        /// A device in any state but Available passes that state on to the function. With the
        /// device Available, Undefined (the default) gives Available and any other argument is
        /// taken as is. Example: device Available and argument X gives X; device in state Y gives Y
        /// whatever the argument.
        /// </summary>
        protected void updateAvailability(AvailableEnum availability = AvailableEnum.Undefined)
        {
            if (Device.Availability != AvailableEnum.Available)
            {
                this.Availability = Device.Availability;
            }
            else if (availability == AvailableEnum.Undefined)
            {
                this.Availability = AvailableEnum.Available;
            }
            else
            {
                this.Availability = availability;
            }
        }

        /// <summary>
        /// Turns text into bytes with the system's default encoding; virtual so a function whose
        /// device needs another encoding can override it. LineDisplay_Epson sends its display text
        /// through this.
        /// </summary>
        protected virtual byte[] GetBytes(string str)
        {
            return System.Text.Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// Processes the receives message bytes (default)
        /// Can be overrided if function has to process this
        /// </summary>
        /// <param name="message"></param>
        public virtual void HandleMessage(byte[] message)
        {
        }
    }

    /// <summary>
    /// Represents an identification reader.
    /// </summary>
    public abstract partial class IdentificationReader : DeviceFunction, Interfaces.IIdentificationReader
    {
        public delegate void IdentificationReadDelegate(IdentificationReader identificationReader, Identification identification);
        public delegate void StatusChangedEventDelegate(IdentificationReader identificationReader);

        public enum IdentificationReaderStatus
        {
            Undefined,
            Normal,
            CardRemoved,
            SwallowBusy,
            SwallowOk,
            SwallowFailed,
            Obstructed,
            Maintenance
        }

        /// <summary>
        /// Last identification passed to IdentificationRead. New reads are compared against it to
        /// drop repeats, and it changes only when the event is actually raised.
        /// </summary>
        private Identification _lastReadCard = null;

        public bool HasSwallow { get; protected set; }
        public bool HasEject { get; protected set; }
        public bool HasCapture { get; protected set; }
        public IdentificationReaderStatus Status { get; protected set; }
        public event IdentificationReadDelegate IdentificationRead;
        public event StatusChangedEventDelegate StatusChanged;

        public enum IdentificationReaderTypeEnum
        {
            Undefined,
            MIFARE,
            TIRIS,
            Barcode,
            MagneticCard
        }
        public IdentificationReaderTypeEnum IdentificationReaderType { get; protected set; }

        /// <summary>
        /// One read: reader type, number as text, and the local time at which
        /// NotifyIdentificationRead built it.
        /// </summary>
        public class Identification
        {
            public IdentificationReaderTypeEnum Type { get; set; }
            public String Number { get; set; }
            public DateTime TimeStamp { get; set; }

            /// <summary>
            /// Two reads are equal when type and number match and their timestamps are less than
            /// 500 ms apart either way. Example: the same card at 10:00:00.000 and 10:00:00.400 is
            /// equal; at 10:00:00.000 and 10:00:00.600 it is not.
            /// </summary>
            public override bool Equals(object obj)
            {
                Identification identification = obj as Identification;
                if (identification == null)
                    return false;
                if (this.Type == identification.Type && this.Number == identification.Number)
                {
                    if (this.TimeStamp.AddMilliseconds(-500) < identification.TimeStamp)
                        return this.TimeStamp.AddMilliseconds(500) > identification.TimeStamp;
                    else
                        return false;
                }
                else
                    return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                return String.Format("[type={0}, number={1}, timestamp={2}]"
                    , this.Type.ToString()
                    , this.Number
                    , this.TimeStamp.ToString("dd-MMM-yyyy hh:mm:ss.ffffff"));
            }
        }

        /// <summary>
        /// Passes IdentificationReader as the function type to the base. The reader type given here
        /// is used by NotifyIdentificationRead when a read arrives with type Undefined.
        /// </summary>
        protected IdentificationReader(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation, IdentificationReaderTypeEnum type)
            : base(DeviceFunctionTypeEnum.IdentificationReader, parent, posFunction, index, simulation)
        {
            this.IdentificationReaderType = type;
        }

        /// <summary>
        /// The default start opens the device's data port and waits 5 ms; the simulation reader
        /// overrides it and does not touch the port.
        /// </summary>
        protected virtual void _Start()
        {
            this.Device.DataPort.Open(true);
            System.Threading.Thread.Sleep(5);
        }

        protected virtual void _Stop()
        {
            this.Device.DataPort.Close();
            System.Threading.Thread.Sleep(5);
        }

        /// <summary>
        /// The public entry points only forward to the virtual hooks, so subclasses change
        /// behaviour by overriding _Start and _Stop.
        /// </summary>
        public void Start()
        {
            this._Start();
        }

        public void Stop()
        {
            this._Stop();
        }

        /// <summary>
        /// Swallow identification reader
        /// </summary>
        public virtual void Swallow()
        {
        }

        /// <summary>
        /// Forwards to _SwallowMaintenance, which does nothing unless a subclass overrides it.
        /// </summary>
        public void SwallowMaintenance(bool newValue)
        {
            this._SwallowMaintenance(newValue);
        }

        protected virtual void _SwallowMaintenance(bool newValue)
        {
        }

        /// <summary>
        /// Nothing is built or compared unless IdentificationRead has a subscriber, so reads made
        /// while nobody listens are not remembered for the repeat checks.
        /// </summary>
        protected void NotifyIdentificationRead(IdentificationReader identificationReader, string identification, IdentificationReaderTypeEnum type = IdentificationReaderTypeEnum.Undefined)
        {
            // This section has been added because the type Mifare is not correctly detected at the moment
            // so it should temporary be overwritten when it is undefined.
            if (this.IdentificationRead != null)
            {
                // An Undefined type argument falls back to the reader's own type for the stored
                // Identification.
                var newType = (type == IdentificationReaderTypeEnum.Undefined) ? this.IdentificationReaderType : type;

                int maxlen = 0;
                // The length is chosen from the type argument itself, not from newType. Only reads
                // passed explicitly as MIFARE (14) or TIRIS (16) are resized; any other type keeps
                // its number as given.
                switch (type)
                {
                    case IdentificationReaderTypeEnum.MIFARE:
                        maxlen = 14;
                        break;
                    case IdentificationReaderTypeEnum.TIRIS:
                        maxlen = 16;
                        break;
                }
                if (maxlen > 0)
                {
                    // Left-pads with zeros, then keeps the last maxlen characters. Example: MIFARE
                    // "12345" becomes "00000000012345", and an 18-character TIRIS number loses its
                    // first two characters.
                    identification = identification.PadLeft(maxlen, '0');
                    identification = identification.Substring(identification.Length - maxlen);
                }

                var identificationInfo = new Identification() { Type = newType, Number = identification, TimeStamp = DateTime.Now };
                // Example of the repeat filter: a card raised at t0 and read again at t0+400 ms is
                // dropped without updating _lastReadCard. A read at t0+800 ms is then compared
                // with t0, is 800 ms apart, and is raised again.
                var identical = (_lastReadCard != null && _lastReadCard.Equals(identificationInfo));
                DebugLog.LogInfo(string.Format("IdentificationReader.NotifyIdentificationRead - new card={0}, last card={1}, equals={2}"
                , identificationInfo.ToString()
                , (_lastReadCard != null ? _lastReadCard.ToString() : "<none>")
                , identical));
                //--------------------------------
                //   MIFARE DOUBLE READ WORKAROUND
                //--------------------------------
                if (!identical)
                {
                    if (Device.Settings != null)
                    {
                        // A second filter compares against the device's last processed
                        // identification with the same 500 ms rule; it runs only when the device
                        // has Settings.
                        identical = (Device._identificationProcessed != null && Device._identificationProcessed.Equals(identificationInfo));
                        if (identical)
                        {
                            DebugLog.LogInfo(
                                  string.Format("Mifare bug workaround: IdentificationReader.NotifyIdentificationRead - new card={0}, last processed={1}, equals={2}"
                                , identificationInfo.ToString()
                                , Device._identificationProcessed
                                , identical));
                        }
                    }
                }
                if (!identical)
                {
                    // Stored before raising, so a read that arrives while the handlers run is
                    // compared with this one.
                    _lastReadCard = identificationInfo;
                    if (this.IdentificationRead != null)
                    {
                        this.IdentificationRead(identificationReader, identificationInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses set Status through its protected setter first; this only raises StatusChanged
        /// with the reader passed in.
        /// </summary>
        protected void NotifyStatusChanged(IdentificationReader identificationReader)
        {
            if (this.StatusChanged != null)
                this.StatusChanged(identificationReader);
        }
    }
}
