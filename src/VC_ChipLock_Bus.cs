/*
 * Drives a serial bus of addressed lock-controller modules. Outgoing commands are queued per bus
 * ID, merged, framed with an XOR checksum and DLE escaping, and sent as one packet per target.
 * Received bytes are unframed, checksum-checked and split into command records. A 100 ms timer
 * runs a state machine that first enumerates modules (WaitToInit, Init1, Init2) and then
 * alternates between ReadyForSending and WaitingForAnswer, re-initialising the bus on timeouts or
 * unexpected IDs. Module alarms, inputs, locker events and transponder reads become
 * BroadcastBusPacket events, event replies are acknowledged through queued AckOnEvent messages,
 * and the pending and sent-but-unconfirmed lists share one lock and expire after a minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Text;
using System.Xml.Serialization;
using System.Threading;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;
using GaldaRex.Hardware.DataPorts;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Reflection;
using System.IO;
using GaldaRex.Hardware.Devices;
using GaldaRex.Hardware.DeviceFunctions;
using System.Media;
using System.Net.Sockets;
using Timer = System.Windows.Forms.Timer;
using GaldaRex.Hardware;

namespace GaldaRex.Hardware
{
    public class VC_ChipLock_Bus
    {
        #region Vars

        /// <summary>
        /// Modules found during enumeration; a module is only added when its bus ID equals the
        /// current count, so the list index equals the bus ID, which the alarm loop and IOstatus
        /// handling rely on.
        /// </summary>
        List<BusModule> _BusModules = new List<BusModule>();
        public event BusMessageReceivedHandle BusMessageReceived;
        public event BusPacketReceivedHandle BroadcastBusPacket;
        public event BusModulesHandle BusModulesFound;
        public List<BusModule> BusModules => _BusModules;
        /// <summary>
        /// Highest bus ID seen in Init2; it also marks when a broadcast is complete, because the
        /// reply from this ID is treated as the last answer to a broadcast packet.
        /// </summary>
        private byte _MaxBusID = 0;
        /// <summary>
        /// Milliseconds until the state machine acts; each tick subtracts the timer interval and
        /// only acts when the value drops from positive to zero or below, so 0 means nothing is
        /// pending and 1 means act on the next tick.
        /// </summary>
        int _TimeOutCounter = 0;
        /// <summary>
        /// Accumulates tick time so alarms are re-broadcast every 1000 ms, that is every tenth 100
        /// ms tick.
        /// </summary>
        int _BroadCastAlarmsCounter = 0;
        /// <summary>
        /// Set when the current packet contains GetBusID or SetBusID, so a reply from any ID
        /// completes the packet.
        /// </summary>
        bool _OneModuleOnly = false;
        bool _DetailedDebug = false;
        /// <summary>
        /// Address for all modules; a broadcast packet is complete once the module with _MaxBusID
        /// has answered.
        /// </summary>
        public const byte BROADCASTID = 255;


        public GaldaRex.Hardware.DataPorts.DataPort DataPort
        {
            get;
            private set;
        }

        GaldaRex.Gpl.ThreadTimer _BusIntelligenceTimer = new ThreadTimer();
        /// <summary>
        /// When set with bus intelligence active, DoNextCommand sends a broadcast poll whenever
        /// nothing else is queued.
        /// </summary>
        private bool _PollWhenIdle = false;
        object _BusLockObject = new object();
        /// <summary>
        /// Pending commands; AddBusMessageToQueue merges duplicates, so there is at most one entry
        /// per bus ID and command, and AckOnEvent entries are further keyed by their first data
        /// byte.
        /// </summary>
        List<BusMessage> _BusMessages = new List<BusMessage>();
        /// <summary>
        /// Commands already sent that still need a confirming reply; DoNextCommand requeues them
        /// before each send until HandleMessage removes them or they are a minute old.
        /// </summary>
        List<BusMessage> _BusMessagesSend = new List<BusMessage>();

        #region IEC80659
        /// <summary>
        /// Frame bytes; inside a frame any STX, ETX or DLE value is sent as DLE followed by the
        /// value plus OFFSET, e.g. 0x03 becomes 0x10 0x43.
        /// </summary>
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte DLE = 0x10;
        private const byte OFFSET = 0x40;

        #endregion
        /// <summary>
        /// Receive parser state, kept between DataReceived calls so a frame may arrive split over
        /// several chunks.
        /// </summary>
        ReceptionState _State = ReceptionState.Idle;
        /// <summary>
        /// Unescaped bytes of the frame being received: bus ID, length-prefixed records, then the
        /// checksum.
        /// </summary>
        List<byte> mBuffer = new List<byte>();
        int _PollInterval = 200;
        /// <summary>
        /// Starts at the interval so the first tick already queues the polls: 200 + 100 = 300
        /// reaches 200.
        /// </summary>
        int _PollIntervalCounter = 200;
        private bool _BusIntelligenceActive = false;

        /// <summary>
        /// Startup moves this to WaitToInit through ReInitBus, so the initial value only holds
        /// until the constructor finishes.
        /// </summary>
        BusState _BusState = BusState.ReadyForSending;





        /// <summary>
        /// Address of the last packet sent; HandleMessages compares each reply's bus ID with it to
        /// decide whether the packet has been answered.
        /// </summary>
        private byte _ActiveBusID = BROADCASTID;

        private string _connectionString { get; set; }

        /// <summary>
        /// Guard so a tick that arrives while the previous one is still running returns at once.
        /// </summary>
        private bool _TimerBusy = false;

        /// <summary>
        /// DoNextCommand calls AddBusMessageToQueue, which can call DoNextCommand again when bus
        /// intelligence is off; this flag makes that nested call return immediately.
        /// </summary>
        private bool _DoNextCommandBusy = false;


        #endregion
        #region Cons
        public VC_ChipLock_Bus(string connectionString)
        {
            try
            {
                _connectionString = connectionString;
                // The interval and handler are set before InitDataPort because InitDataPort ends
                // in Startup, which enables the timer.
                _BusIntelligenceTimer.Interval = 100;
                _BusIntelligenceTimer.Tick += _TimeOut_Tick;
                InitDataPort(new GaldaRex.Hardware.DataPorts.DataPort.DataPortSettings()
                {
                    Baudrate = 57600,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.None,
                    FlowControl = false
                });
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the object can exist without an initialised data
                // port.
                GaldaRex.Gpl.Logging.DebugLog.LogError("VC_ChipLock_Bus: Constructor Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Raised from the data port's own ConnectedChanged event through the lambda subscribed in
        /// InitDataPort.
        /// </summary>
        internal GaldaRex.Hardware.DataPorts.DataPort.ConnectedChangedDelegate DataPortConnectedChanged;

        /// <summary>
        /// Only acts while no data port exists, so later calls with other settings are ignored. It
        /// creates the port from the connection string, subscribes to received data, initialises
        /// it, opens it if needed and then starts bus intelligence.
        /// </summary>
        internal void InitDataPort(GaldaRex.Hardware.DataPorts.DataPort.DataPortSettings settings)
        {
            if (DataPort == null)
            {
                DataPort = GaldaRex.Hardware.DataPorts.DataPort.Create(_connectionString);
                if (DataPort != null)
                {
                    DataPort.DataReceived += DataReceived;
                    DataPort.Initialize(_connectionString, settings);
                    DataPort.ConnectedChanged += connected => DataPortConnectedChanged?.Invoke(connected);
                }
                if (!DataPort.IsConnected)
                {
                    DataPort.Open(false);
                }
                Startup();
            }
        }
        #endregion

        /// <summary>
        /// PollInterval is in milliseconds and is checked once per 100 ms tick, so e.g. 250 queues
        /// polls every 300 ms and any value up to 100 queues them every tick.
        /// </summary>
        public void SetDebugSettings(bool DetailedDebug,int PollInterval,bool PollWhenIdle)
        {
            _DetailedDebug = DetailedDebug;
            _PollInterval = PollInterval;
            _PollWhenIdle = PollWhenIdle;
        }

        /// <summary>
        /// Each byte goes through the frame parser, and complete frames are handled synchronously
        /// on the receiving thread.
        /// </summary>
        void DataReceived(byte[] data)
        {
           foreach (var item in data)
            {
                ReceiveBusByte(item);
            } 
        }

        void _TimeOut_Tick(object sender, EventArgs e)
        {
            if (_TimerBusy) return;
            if (!DataPort.IsOpen) return;
            _TimerBusy = true;
            // Alarm broadcast: modules whose Alarm is ushort.MaxValue are skipped; otherwise a
            // module is broadcast when its alarm is set or was set last round, so clearing is
            // reported once. E.g. 0x0004 is broadcast, then 0 is broadcast once with
            // AlarmWasActive cleared, then further zeros are silent.
            _BroadCastAlarmsCounter+=_BusIntelligenceTimer.Interval;
            if (_BroadCastAlarmsCounter >= 1000)
            {
                _BroadCastAlarmsCounter = 0;
                // The loop index is used as the bus ID, which holds because list index and bus ID
                // match.
                for (byte i=0;i<_BusModules.Count;i++)
                {
                   var b = _BusModules[i];
                    if (b.Alarm!=ushort.MaxValue)
                        if (b.Alarm != 0||b.AlarmWasActive)
                        {
                        b.AlarmWasActive = b.Alarm != 0;
                        DoBroadcastBusPacket(i, Opcode.Alarms, BitConverter.GetBytes(b.Alarm));
                        } 
                }
            }
            // Polls are queued as broadcasts; because duplicates merge, repeated ticks before the
            // next send do not pile up copies.
            _PollIntervalCounter+= _BusIntelligenceTimer.Interval;
            if (_PollIntervalCounter >= _PollInterval)
            {
                AddBusMessageToQueue(BROADCASTID, BusCommand.PollEvents);
                AddBusMessageToQueue(BROADCASTID, BusCommand.GetIOstatus);
                AddBusMessageToQueue(BROADCASTID, BusCommand.GetDebugData);
                _PollIntervalCounter = 0;
            }
            if (_TimeOutCounter > 0)
            {

                _TimeOutCounter -= _BusIntelligenceTimer.Interval;
                if (_TimeOutCounter <= 0)
                {
                    switch (_BusState)
                    {
                        // Enumeration starts with a broadcast GetModuleInfo and a 1000 ms window;
                        // each ModuleInfo reply in Init1 shortens the remaining time to 500 ms, so
                        // the phase ends 500 ms after the last reply.
                        case BusState.WaitToInit:
                            _BusState = BusState.Init1;
                            _TimeOutCounter = 1000;
                            StartNewSendBuf(BROADCASTID);
                            AppendCommandToBusMessage(BusCommand.GetModuleInfo);
                            SendBusPacket(SendBuf);
                            break;
                        // No replies in Init1 means ReInitBus, which schedules another attempt
                        // 1000 ms later; otherwise the query is repeated to learn the highest ID.
                        case BusState.Init1:
                            DebugLog.LogInfo("VC_ChipLock_Bus: Module Count: " + _BusModules.Count.ToString());
                            if (_BusModules.Count > 0)
                            {
                                _BusState = BusState.Init2;
                                _TimeOutCounter = 1000;
                                StartNewSendBuf(BROADCASTID);
                                AppendCommandToBusMessage(BusCommand.GetModuleInfo);
                                SendBusPacket(SendBuf);
                            }
                            else
                            {
                         
                                ReInitBus();
                            }
                            break;
                        case BusState.Init2:
                            DebugLog.LogInfo("VC_ChipLock_Bus: Max Module ID: " + _MaxBusID.ToString());
                            // The bus is only accepted when IDs run without gaps from 0, e.g.
                            // modules 0, 1, 2 give _MaxBusID 2 and count 3; any mismatch restarts
                            // enumeration.
                            if (_MaxBusID + 1 == _BusModules.Count)
                            {
                                _BusState = BusState.ReadyForSending;
                                BusModulesFound?.Invoke();
                                DoNextCommand();
                            }
                            else
                            {
                               
                                ReInitBus();
                            }
                            break;

                        // When the previous DoNextCommand found nothing to send it set the counter
                        // to 1, so this case retries on every tick.
                        case BusState.ReadyForSending:
                            DoNextCommand();
                            break;
                        // No reply within the 2000 ms set by DoNextCommand leads to a full
                        // re-enumeration.
                        case BusState.WaitingForAnswer:
                            DebugLog.LogDebug("VC_ChipLock_Bus: Timeout in bus communication");
                         
                            ReInitBus();
                            break;
                    }
                }
            }
            _TimerBusy = false;
        }

        /// <summary>
        /// Reopens the port if needed, forgets all modules and raises BusModulesFound with the
        /// empty list. The queues are not cleared. With intelligence active, enumeration restarts
        /// after 1000 ms; otherwise the counter is 0, so the timer never acts and sending is driven
        /// by AddBusMessageToQueue.
        /// </summary>
        private void ReInitBus()
        {
            if (!DataPort.IsOpen||!DataPort.IsConnected)
            {
                DataPort.Open(false);
            }
            _BusModules.Clear();
            _MaxBusID = 0;
            BusModulesFound?.Invoke();
            if (_BusIntelligenceActive)
            {
                _BusState = BusState.WaitToInit;
                _TimeOutCounter = 1000;
            }
            else
            {
                _TimeOutCounter = 0;
                _BusState = BusState.ReadyForSending;
            }
        }

        public void Startup()
        {
            BusIntelligenceActive = true;
        }
        /// <summary>
        /// The setter only acts on a change; ReInitBus runs before the timer is enabled, so the
        /// first tick already sees the WaitToInit state.
        /// </summary>
        public bool BusIntelligenceActive
        {
            get { return _BusIntelligenceActive; }
            set
            {
                if (_BusIntelligenceActive != value)
                {

                    _BusIntelligenceActive = value;
                    ReInitBus();

                    _BusIntelligenceTimer.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Sends at most one packet, and only in ReadyForSending. It is called from the timer, from
        /// the receive path after a packet is answered, and from AddBusMessageToQueue when
        /// intelligence is off.
        /// </summary>
        private void DoNextCommand()
        {

            if (_DoNextCommandBusy) return;
            _DoNextCommandBusy = true;
            lock (_BusLockObject)
            {
                if (_BusState == BusState.ReadyForSending)
                {
                    // Unconfirmed commands are merged back into the queue, so an OpenLocker mask
                    // that was never confirmed is sent again together with any newer bits for the
                    // same module.
                    foreach (var m in _BusMessagesSend.ToList())
                    {
                        AddBusMessageToQueue(m.ID, m.Command, m.Data);
                    }
                    _BusMessagesSend.Clear();
                    _OneModuleOnly = false;
                    CleanupOldBusMessages();
                    // Picks the first message addressed to a known module or broadcast, or any
                    // message when intelligence is off; messages for unknown IDs stay queued until
                    // they expire. New acks are inserted at the head, so they are chosen first.
                    int BMIndex = _BusMessages.FindIndex(B => B.ID < _BusModules.Count || B.ID == BROADCASTID || !_BusIntelligenceActive);
                    if (BMIndex >= 0 || (_PollWhenIdle && _BusIntelligenceActive))
                    {
                        if (BMIndex >= 0)
                        {
                            var SendID = _BusMessages[BMIndex].ID;
                            StartNewSendBuf(SendID);
                            // Every queued command for the chosen ID goes into one packet in queue
                            // order, and all of them are removed from the queue afterwards.
                            foreach (var SendCommand in _BusMessages.FindAll(BM => BM.ID == SendID))
                            {
                                if (SendCommand.Command == BusCommand.GetBusID || SendCommand.Command == BusCommand.SetBusID)
                                {
                                    _OneModuleOnly = true;
                                }
                                // These commands are remembered until the module's matching
                                // confirmation arrives; HandleMessage maps each confirmation back
                                // to its command.
                                if (SendCommand.Command == BusCommand.StartOpenCycle || SendCommand.Command == BusCommand.OpenLocker || SendCommand.Command == BusCommand.ActivateLock || SendCommand.Command == BusCommand.CloseLocker || SendCommand.Command == BusCommand.SetDisplayText)
                                {
                                    _BusMessagesSend.Add(SendCommand);
                                }
                                AppendCommandToBusMessage(SendCommand.Command, SendCommand.Data);
                            }
                            _BusMessages.RemoveAll(BM => BM.ID == SendID);
                        }
                        else
                        {
                            // Idle poll sent when the queue is empty and polling when idle is
                            // enabled.
                            StartNewSendBuf(BROADCASTID);
                            AppendCommandToBusMessage(BusCommand.PollEvents);
                            AppendCommandToBusMessage(BusCommand.GetIOstatus);
                            AppendCommandToBusMessage(BusCommand.GetDebugData);

                        }
                        // With intelligence on, the bus waits up to 2000 ms for the answer;
                        // without it there is no answer tracking and the counter is only primed
                        // for the next tick.
                        if (_BusIntelligenceActive)
                        {
                            _TimeOutCounter = 2000;
                            _BusState = BusState.WaitingForAnswer;
                        }
                        else
                        {
                            _TimeOutCounter = 1;
                        }
                        SendBusPacket(SendBuf);
                    }
                    else
                    {
                        // Nothing sendable: set up a retry on the next tick.
                        _TimeOutCounter = 1;
                    }
                }
            }
            _DoNextCommandBusy = false;
        }
        #region SendProtocol
        /// <summary>
        /// Start a new Buffer for sending Data
        /// </summary>
        /// <param name="ID">Address ID for sending</param>
        private void StartNewSendBuf(byte ID)
        {
            // Each packet begins with the target address, and the address is recorded for matching
            // replies.
            _ActiveBusID = ID;
            SendBuf.Clear();
            SendBuf.Add(ID);
        }

        /// <summary>
        /// Append a Command + its Data to the Buffer.
        /// </summary>
        /// <param name="Command">BusCommand to append</param>
        /// <param name="data">Data for the Command to append.</param>
        private void AppendCommandToBusMessage(BusCommand Command)
        {
            AppendCommandToBusMessage(Command, null);
        }
        /// <summary>
        /// Record format: a length byte counting the command plus its data, the command, then the
        /// data, e.g. a command with two data bytes gives 3, cmd, d0, d1. Null and empty data both
        /// give length 1. Data of 255 bytes or more would not fit the length byte, so the record is
        /// dropped and an error is logged.
        /// </summary>
        private void AppendCommandToBusMessage(BusCommand Command, byte[] data)
        {
            if (data == null)
            {
                SendBuf.Add(1);
                SendBuf.Add((byte)Command);
            }
            else
            if (data.Length < 255)
            {
                SendBuf.Add((byte)(data.Length + 1));
                SendBuf.Add((byte)Command);
                SendBuf.AddRange(data);
            }
            else
            {
                GaldaRex.Gpl.Logging.DebugLog.LogError("VC_ChipLock_Bus: Data Length Exceeds 255");
            }
        }

        /// <summary>
        /// Calculates the Checksum of the Buffer and adds it to the end. Also applies Protokoll related Binary Escaping
        /// /send it by using the active DataPort Communication (DP)
        /// </summary>
        /// <param name="b">Buffer to send</param>
        /// <returns>True</returns>
        private bool SendBusPacket(List<byte> b)
        {
            // The checksum is the XOR of every buffer byte including the address and is appended
            // to the caller's list, e.g. 0xFF 0x01 0x05 gives 0xFB. SendBuf therefore has to be
            // restarted before the next packet.
            List<byte> BytesToSend = new List<byte>();

            //Calculate Checksum for buffer
            Byte Checksum = 0x00;
            for (int i = 0; i < b.Count; i++)
                Checksum = (Byte)(Checksum ^ b[i]);
            b.Add(Checksum);


            BytesToSend.Add(0x00);  //junk byte
            BytesToSend.Add(STX);    //Begin of Frame
            // Escaping covers the address and checksum as well as the records, so only the framing
            // STX and ETX appear unescaped.
            for (int i = 0; i < b.Count; i++)
            {
                switch (b[i])
                {
                    case STX:
                        BytesToSend.Add(DLE);
                        BytesToSend.Add((byte)(STX + OFFSET));
                        break;
                    case ETX:
                        BytesToSend.Add(DLE);
                        BytesToSend.Add((byte)(ETX + OFFSET));
                        break;
                    case DLE:
                        BytesToSend.Add(DLE);
                        BytesToSend.Add((byte)(DLE + OFFSET));
                        break;
                    default:
                        BytesToSend.Add(b[i]);
                        break;
                }
            }
            BytesToSend.Add(ETX);    //End of Frame

            DataPort.Send(BytesToSend.ToArray());
            return true;
        }
        #endregion
        #region ReceiveProtocol
        private enum ReceptionState { Idle = 1, Normal, Escaped };
        /// <summary>
        /// Determines and handles current Messages which are successfully validated in the HandleMessages Methode.
        /// </summary>
        /// <param name="b">Byte to Receive and parse</param>
        private void ReceiveBusByte(byte b)
        {
            switch (_State)
            {
                case ReceptionState.Idle:
                    {
                        if (b == STX)
                        {
                            _State = ReceptionState.Normal;
                            mBuffer.Clear();
                        }
                        break;
                    }
                case ReceptionState.Normal:
                    switch (b)
                    {
                        case STX:
                            _State = ReceptionState.Idle;
                            break;
                        case ETX:
                            // The buffer is passed as is; HandleMessages strips the checksum from
                            // it, and it is cleared when the next STX arrives.
                            HandleMessages(mBuffer);
                            _State = ReceptionState.Idle;
                            break;
                        case DLE:
                            _State = ReceptionState.Escaped;
                            break;
                        default:
                            mBuffer.Add(b);
                            break;
                    }
                    break;
                case ReceptionState.Escaped:
                    switch (b)
                    {
                        case OFFSET + STX:
                            mBuffer.Add(STX);
                            _State = ReceptionState.Normal;
                            break;
                        case OFFSET + ETX:
                            mBuffer.Add(ETX);
                            _State = ReceptionState.Normal;
                            break;
                        case OFFSET + DLE:
                            mBuffer.Add(DLE);
                            _State = ReceptionState.Normal;
                            break;
                        default:
                            _State = ReceptionState.Idle;
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Handles for every Message determind by the ReceiveBusByte methode its content and its BusID.<br />
        /// Upon Receiving the last touched Module for its last send Command, it is regarded as answered.<br />
        /// If any Modules information gets changed, the changes will be forwarded as broadcast event.
        /// </summary>
        /// <param name="Messages">Message to check and parse.</param>
        private void HandleMessages(List<byte> Messages)
        {
            try
            {


                byte BusID = Messages[0];
                //Checksum Check
                Byte Checksum = 0x00;
                for (int i = 0; i < Messages.Count - 1; i++)
                    Checksum = (Byte)(Checksum ^ Messages[i]);

                if (Checksum == Messages[Messages.Count - 1])
                {
                    Messages.RemoveAt(Messages.Count - 1);
                    // Walks the records: at index i, length L gives the command at i+1 and L-1
                    // data bytes at i+2, and the next record starts at i+L+1. E.g. [id, 2, c1, d0,
                    // 1, c2] yields c1 with [d0] and then c2 with no data. The walk stops before a
                    // record whose length would run past the end, and zero-length records are
                    // skipped.
                    for (int i = 1; i < Messages.Count && i + Messages[i] <= Messages.Count; i += Messages[i] + 1)
                        if (Messages[i] > 0)
                            HandleMessage(BusID, (BusCommand)Messages[i + 1], Messages.GetRange(i + 2, Messages[i] - 1).ToArray());
                    // A broadcast is answered by the reply from the highest bus ID, an addressed
                    // packet by the reply from that ID, and a GetBusID or SetBusID packet by any
                    // reply. The next packet is then sent at once instead of waiting for the
                    // timer.
                    if ((((_ActiveBusID == BROADCASTID) && (BusID == _MaxBusID))) ||
                            ((_ActiveBusID == BusID || _OneModuleOnly)))
                    {
                        if (_OneModuleOnly)
                        {
                            _OneModuleOnly = false;
                        }
                        if (_BusState == BusState.WaitingForAnswer)
                        {
                            _BusState = BusState.ReadyForSending;
                            DoNextCommand();
                        }
                    }
                }
                else
                    GaldaRex.Gpl.Logging.DebugLog.LogError("VC_ChipLock_Bus: CheckSum Error: Received " + Messages[Messages.Count - 1].ToString() + ",Calculated " + Checksum.ToString());


            }
            catch (Exception ex)
            {
                GaldaRex.Gpl.Logging.DebugLog.LogError("VC_ChipLock_Bus: HandleMessages Error: " + ex.Message);

            }

        }
        /// <summary>
        /// Reinitializes the bus when a BusID is higher than the known MaxBusID.<br />
        /// Updates Modules MaxBusID, when its initializing.<br />
        /// Updates its internal Values for its BusModules with corresponding opcodes.<br />
        /// When any Module is updated according to its opcodes, a broadcast event will be fired.<br />
        /// Forwards any message as BusMessageReceived event.
        /// </summary>
        /// <param name="Data">Messagedata to parse.</param>
        private void HandleMessage(byte BusID, BusCommand Command, byte[] Data)
        {
            // Every record is first forwarded to BusMessageReceived. A reply from an ID above
            // _MaxBusID during normal operation means an unknown module, so the bus is
            // re-enumerated.
            BusCommand AnsweredCommand = BusCommand.Invalid;
            bool DataModified = false;

            BusMessageReceived?.Invoke(BusID, Command, Data);
            if (BusID > _MaxBusID && _BusIntelligenceActive)
            {
                if (_BusState == BusState.WaitingForAnswer || _BusState == BusState.ReadyForSending)
                {
                    ReInitBus();
                }
            }
            switch (Command)
            {
                // JustReset carries no data to process but is acknowledged like the other event
                // records.
                case BusCommand.JustReset:
                    DataModified = true;
                    break;
                case BusCommand.ModuleInfo:
                    if (_BusState == BusState.Init1)
                    {
                        // Modules must answer in ascending order without gaps, because a reply is
                        // only added when its ID equals the count; e.g. replies 0, 1, 3 leave 3
                        // out, and Init2 then finds max 3 against count 2 and re-initialises. The
                        // first data byte gives the controller type.
                        if (_BusModules.Count == BusID)
                        {
                            var m = new BusModule(BusID, (CAControllerTYPE)Data[0]);
                            DebugLog.LogInfo("VC_ChipLock_Bus: BusID: " + m.ID.ToString("000") + " - " + m.Type.ToString() + " - V");
                            _BusModules.Add(m);
                            _TimeOutCounter = 500;
                        }
                    }
                    else if (_BusState == BusState.Init2)
                    {
                        if (BusID > _MaxBusID)
                        {
                            _MaxBusID = BusID;
                        }
                        _TimeOutCounter = 500;
                    }

                    break;
                // The data is logged as the rejected command followed by a count.
                case BusCommand.Invalid:
                    DebugLog.LogDebug("VC_ChipLock_Bus: Invalid Command. Busid: " + BusID.ToString() +
                                          " - Command: " + ((BusCommand)Data[0]).ToString() +
                                          " - DataCount: " + Data[1].ToString());
                    break;
                // Reported per locker and treated as the confirmation of StartOpenCycle; no ack is
                // queued for it.
                case BusCommand.OpenCycleStarted:
                    ConvertLockerBits(BusID, Opcode.OpenCycleStarted, Data);
                    AnsweredCommand = BusCommand.StartOpenCycle;
                    break;
                // Failure and finish events set DataModified, so an AckOnEvent is queued for them
                // below.
                case BusCommand.LockerNotOpened:
                    ConvertLockerBits(BusID, Opcode.LockerNotOpened, Data);
                    DataModified = true;
                    break;
                case BusCommand.LockerNotClosed:
                    ConvertLockerBits(BusID, Opcode.LockerNotClosed, Data);
                    DataModified = true;
                    break;
                case BusCommand.OpenCycleFinished:
                    DataModified = true;
                    ConvertLockerBits(BusID, Opcode.OpenCycleFinished, Data);
                    break;
                case BusCommand.ServiceEntered:
                    ConvertLockerBits(BusID, Opcode.ServiceEntered, Data);
                    AnsweredCommand = BusCommand.OpenLocker;
                    break;
                case BusCommand.LockActivated:
                    AnsweredCommand = BusCommand.ActivateLock;
                    break;
                case BusCommand.ServiceLeft:
                    ConvertLockerBits(BusID, Opcode.ServiceLeft, Data);
                    AnsweredCommand = BusCommand.CloseLocker;
                    break;
                // One data byte per locker: a low seven-bit value of 5 sets that locker's alarm
                // bit, and the top bit sets its input bit. E.g. {0x05, 0x80, 0x85} gives Alarm 5
                // (lockers 0 and 2) and Inputs 6 (lockers 1 and 2). Inputs are broadcast only when
                // they change, while alarms are broadcast by the timer.
                case BusCommand.IOstatus:
                    if (BusID < _BusModules.Count)
                    {
                        var m = _BusModules[BusID];
                        m.LockerState = Data;
                        m.Alarm = 0;
                        ushort Inputs = 0;

                        for (byte i = 0; i < Data.Length; i++)
                        {
                            if ((Data[i] & 0x7F) == 0x05)
                                m.Alarm |= (ushort)((1 << i));
                            if ((Data[i] & 0x80) == 0x80)
                                Inputs |= (ushort)((1 << i));

                        }
                        if (m.Inputs != Inputs)
                        {
                            m.Inputs = Inputs;
                            _BusModules[BusID] = m;
                            DoBroadcastBusPacket(BusID, Opcode.Inputs, BitConverter.GetBytes(Inputs));
                        }
                        _BusModules[BusID] = m;
                    }
                    break;
                case BusCommand.DisplayTextSet:
                    AnsweredCommand = BusCommand.SetDisplayText;
                    break;
                // The payload is prefixed with a reader-type byte taken from the module's
                // controller type: Tiris copies all data into eight bytes after the prefix, Mifare
                // keeps the first seven bytes, and other types keep everything.
                case BusCommand.Transponder:
                    byte[] TransponderData;
                    var ModuleType = BusModules.Where(bm => bm.ID == BusID).FirstOrDefault().Type;
                    switch (ModuleType)
                    {
                        case CAControllerTYPE.ChiplockAccessTiris:
                            TransponderData = new byte[9];
                            TransponderData[0] = (byte)IdentificationReader.IdentificationReaderTypeEnum.TIRIS;
                            Data.CopyTo(TransponderData, 1);
                            break;
                        case CAControllerTYPE.ChiplockAccessMifare:
                            TransponderData = new byte[8];
                            TransponderData[0] = (byte)IdentificationReader.IdentificationReaderTypeEnum.MIFARE;
                            Data.Take(7).ToArray().CopyTo(TransponderData, 1);
                            break;
                        default:
                            TransponderData = new byte[Data.Length + 1];
                            TransponderData[0] = (byte)IdentificationReader.IdentificationReaderTypeEnum.Undefined;
                            Data.CopyTo(TransponderData,1);
                            break;
                    }
                    DoBroadcastBusPacket(BusID, Opcode.Transponder, TransponderData);
                    break;
                // These commands need no local handling here; they have already reached
                // BusMessageReceived.
                case BusCommand.SetBusID:
                case BusCommand.BusIDSet:
                case BusCommand.GetBusID:
                case BusCommand.BusID:
                case BusCommand.GetModuleInfo:
                case BusCommand.PollEvents:
                case BusCommand.NoEvents:
                case BusCommand.AckOnEvent:
                case BusCommand.AckHandled:
                case BusCommand.GetDebugData:
                case BusCommand.DebugData:
                case BusCommand.PowerTemp:
                case BusCommand.SetSettings:
                case BusCommand.SettingsSet:
                case BusCommand.GetSettings:
                case BusCommand.Settings:
                case BusCommand.OpenLocker:
                case BusCommand.CloseLocker:
                case BusCommand.GetIOstatus:
                case BusCommand.SetDisplayText:
                case BusCommand.ActivateLock:
                default:
                    break;

            }
            // Acks are only queued while bus intelligence runs, since only then are queued
            // messages picked up by the timer.
            if (DataModified && _BusIntelligenceActive)
            {
                AddAckOnBusMessageToQueue(BusID, Command, Data);
            }
            lock (_BusLockObject)
            {

                // A confirmation clears the matching sent command addressed to this module, or a
                // broadcast one when the reply comes from the highest ID. E.g. OpenLocker sent to
                // module 3 stays in _BusMessagesSend and is resent until ServiceEntered arrives
                // from 3.
                if (AnsweredCommand != BusCommand.Invalid)
                {
                    _BusMessagesSend.RemoveAll(BM => (BM.ID == BusID || (BM.ID == BROADCASTID && BusID == _MaxBusID)) && BM.Command == AnsweredCommand);
                }
            }
        }


        /// <summary>
        /// Keeps one pending ack per module and event command, with the event command stored in the
        /// first data byte. For locker-failure and cycle-finished events later bitmasks are ORed
        /// in, e.g. 0x02 then 0x10 give one ack with 0x12. For other events newer data overwrites
        /// the old only when it is shorter than the stored message. A merged ack keeps its original
        /// timestamp, and new acks go to the head of the queue.
        /// </summary>
        public void AddAckOnBusMessageToQueue(byte BusID, BusCommand Command, byte[] Data)
        {
            lock (_BusLockObject)
            {
                CleanupOldBusMessages();
                int BMIndex = _BusMessages.FindIndex(BM => BM.Command == BusCommand.AckOnEvent && BM.ID == BusID && BM.Data.Length != 0 && BM.Data[0] == (byte)Command);
                BusMessage Message;
                if (BMIndex > -1)
                {
                    Message = _BusMessages[BMIndex];
                    switch (Command)
                    {
                        case BusCommand.LockerNotOpened:
                        case BusCommand.LockerNotClosed:
                        case BusCommand.OpenCycleFinished:
                            for (byte i = 0; i < Data.Length && i + 1 < Message.Data.Length; i++)
                            {
                                Message.Data[i + 1] |= Data[i];
                            }
                            break;
                        default:
                            if (Data.Length < Message.Data.Length)
                            {
                                Data.CopyTo(Message.Data, 1);
                            }
                            break;
                    }
                    _BusMessages[BMIndex] = Message;
                }
                else
                {
                    Message.ID = BusID;
                    Message.Command = BusCommand.AckOnEvent;
                    Message.Data = new byte[Data.Length + 1];
                    Message.Data[0] = (byte)Command;
                    Message.TimeStamp = DateTime.UtcNow;
                    Data.CopyTo(Message.Data, 1);
                    _BusMessages.Insert(0, Message);
                }
            }
        }

        /// <summary>
        /// Reads the first two data bytes as a 16-bit mask, so Data needs at least two bytes, and
        /// raises one broadcast per set bit among the low 12, carrying the locker index; e.g.
        /// 0x0005 gives packets for lockers 0 and 2.
        /// </summary>
        private void ConvertLockerBits(byte BusID, Opcode Opcode, byte[] Data)
        {
            UInt16 NewLockerBits = BitConverter.ToUInt16(Data, 0);

            for (byte i = 0; i < 12; i++)
            {
                if ((NewLockerBits & 1) != 0)
                {

                    DoBroadcastBusPacket(BusID, Opcode, new byte[] { i });
                }
                NewLockerBits >>= 1;
            }

        }

        private void DoBroadcastBusPacket(byte BusID, Opcode Opcode, byte[] Data)
        {
            BroadcastBusPacket?.Invoke(BusID, Opcode, Data);
        }

        public delegate void BusMessageReceivedHandle(byte BusID, BusCommand Command, byte[] data);
        public delegate void BusModulesHandle();
        public delegate void BusPacketReceivedHandle(byte BusID, Opcode Opcode, byte[] data);

        /// <summary>
        /// True only once enumeration has completed, not while in WaitToInit, Init1 or Init2.
        /// </summary>
        public bool BusIsUp => _BusState == BusState.ReadyForSending || _BusState == BusState.WaitingForAnswer;

        enum BusState
        {
            WaitToInit,
            Init1,
            Init2,
            ReadyForSending,
            WaitingForAnswer
        }
        /// <summary>
        /// A value type, so queue entries are copied out, changed and written back by index; the
        /// Data array is still shared by reference, which is why the OR merges change it in place.
        /// </summary>
        struct BusMessage
        {
            public byte ID;
            public BusCommand Command;
            public byte[] Data;
            //For Expiration
            public DateTime TimeStamp;
        }
        #endregion

        /// <summary>
        /// Reused packet buffer holding the address, records and, after SendBusPacket, the
        /// checksum.
        /// </summary>
        List<byte> SendBuf = new List<byte>();

        public void AddBusMessageToQueue(byte BusID, BusCommand Command)
        {
            AddBusMessageToQueue(BusID, Command, new byte[0]);
        }
        /// <summary>
        /// Merges a command with a pending one for the same ID. For lock commands the bitmasks are
        /// ORed over their common length, e.g. OpenLocker 0x01 then 0x04 gives 0x05; other commands
        /// take the newest data. A merged entry keeps its first timestamp. Without bus intelligence
        /// the command is sent immediately.
        /// </summary>
        public void AddBusMessageToQueue(byte BusID, BusCommand Command, byte[] Data)
        {
            lock (_BusLockObject)
            {
                CleanupOldBusMessages();
                int BMIndex = _BusMessages.FindIndex(BM => BM.Command == Command && BM.ID == BusID);
                BusMessage Message;
                if (BMIndex > -1)
                {
                    Message = _BusMessages[BMIndex];
                    switch (Command)
                    {
                        case BusCommand.StartOpenCycle:
                        case BusCommand.OpenLocker:
                        case BusCommand.CloseLocker:
                        case BusCommand.ActivateLock:
                            for (byte i = 0; i < Data.Length && i < Message.Data.Length; i++)
                            {
                                Message.Data[i] |= Data[i];
                            }
                            break;

                        default:
                            Message.Data = Data;
                            break;
                    }
                    _BusMessages[BMIndex] = Message;
                }
                else
                {
                    Message.ID = BusID;
                    Message.Command = Command;
                    Message.Data = Data;
                    Message.TimeStamp = DateTime.UtcNow;
                    _BusMessages.Add(Message);
                }
                if (!_BusIntelligenceActive)
                {
                    DoNextCommand();
                }
            }
        }

        /// <summary>
        /// Runs before every queue lookup, dropping entries whose timestamp is more than a minute
        /// old from both lists.
        /// </summary>
        private void CleanupOldBusMessages()
        {
            _BusMessages.RemoveAll(BM => BM.TimeStamp.AddMinutes(1) < DateTime.UtcNow);
            _BusMessagesSend.RemoveAll(BM => BM.TimeStamp.AddMinutes(1) < DateTime.UtcNow);
        }

        #region IDisposable Members
        /// <summary>
        /// Closes the data port before stopping and disposing the timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataPort.Close();
                _BusIntelligenceTimer.Enabled = false;
                _BusIntelligenceTimer.Dispose();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public delegate void DataArrivedEventHandler(VC_ChipLock_Bus sender, DataEventArgs e);

        /// <summary>
        /// Carries the same bus ID, opcode and data triple that BroadcastBusPacket passes to its
        /// handlers.
        /// </summary>
        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(byte busId, Opcode opcode, byte[] data)
            {
                BusId = busId;
                Opcode = opcode;
                Data = data;
            }
            public byte BusId { get; set; }
            public Opcode Opcode { get; set; }
            public byte[] Data { get; set; }
        }
        public delegate void IPModuleConnectedChanged(VC_ChipLock_Bus sender, int ConnectedBusses);
    }
}
