/*
 * Drives a card-swallowing unit that has a top and a bottom transponder reader and two motorised
 * lids, as a state machine fed by device messages and one wait timer. HandleMessage decodes
 * replies into the shared lid and read fields and turns them into events. HandleEvent picks the
 * next step from _waitState under a lock, and ChangeState sends each state's entry command and
 * arms the timer, whose expiry returns as a StateTimeout event. A swallow opens the top lid, waits
 * for a bottom read, closes the top lid, confirms the card on the bottom reader, then opens and
 * closes the bottom lid; an obstructed lid starts a timed reset loop that can end in Offline.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class IdentificationReader_DisplayModuleSwallow : IdentificationReader
    {
        /// <summary>
        /// Inputs to HandleEvent: the first four come from decoded device messages, StateTimeout
        /// from the wait timer.
        /// </summary>
        enum EventEnum
        {
            BottomTransponderRead,
            BottomTransponderNotRead,
            LidStatus,
            ExtensionPresence,
            StateTimeout,

        }

        private enum IdentificationReaderLocationEnum
        {
            Undefined,
            Top,
            Bottom,
        }

        /// <summary>
        /// Values 0 to 5 match the status bytes of a lid status message; Undefined lies outside the
        /// accepted range, so it is only the starting value and never comes from a message.
        /// </summary>
        enum LidStatusEnum
        {
            Closing,
            Closed,
            Opening,
            Opened,
            ObstructedOnClose,
            ObstructedOnOpen,
            Undefined = 99,
        }

        /// <summary>
        /// ChangeState sends the command that belongs to each of these states when it is entered.
        /// </summary>
        enum WaitStateEnum
        {
            Undefined,
            Init1_CheckExtension,
            Init2_CheckBottomTransponder,
            Idle,
            MaintenanceBusyWithLids,
            MaintenanceWait,
            WaitForTopLidOpen,
            WaitForBottomTransponder,
            WaitForTopLidClosed,
            CheckBottomTransponder,
            WaitForBottomLidOpen,
            WaitForBottomLidClosed,
            Obstructed,
            StartReset,
            Reset,
            Offline,
        }

        WaitStateEnum _waitState = WaitStateEnum.Undefined;
        /// <summary>
        /// Lid the current lid operation works on; it decides which lid's status is copied into
        /// _busyWithLidState.
        /// </summary>
        IdentificationReaderLocationEnum _busyWithLid = IdentificationReaderLocationEnum.Undefined;
        LidStatusEnum _topLidStatus = LidStatusEnum.Undefined;
        LidStatusEnum _bottomLidStatus = LidStatusEnum.Undefined;
        /// <summary>
        /// _busyWithLidState is the busy lid's status as of the last lid status message, and
        /// _requiredLidState is the state it is driven to; _requiredLidState is never set back to
        /// Undefined, so once set, every later lid status that differs from it takes the retry
        /// branch in HandleEvent.
        /// </summary>
        LidStatusEnum _busyWithLidState = LidStatusEnum.Undefined;
        LidStatusEnum _requiredLidState = LidStatusEnum.Undefined;
        /// <summary>
        /// MaxValue means no obstruction is running; Reset measures its 10 second limit from this
        /// time.
        /// </summary>
        DateTime _startOfObstruction = DateTime.MaxValue;

        /// <summary>
        /// Wait in milliseconds (9 s) for lid moves and bottom reads; _bottomReadOk counts
        /// confirming bottom reads in CheckBottomTransponder.
        /// </summary>
        int _noCardTimeout = 9 * 1000;
        int _bottomReadOk = 0;
        ThreadTimer _waitStateTimer = new ThreadTimer();



        public IdentificationReader_DisplayModuleSwallow(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation, IdentificationReader.IdentificationReaderTypeEnum type) : base(parent, posFunction, index, simulation, type)
        {
            // HasSwallow starts true and is replaced by the reply to ExtTestPresence; the timer
            // starts off, and ChangeState arms it only when it is given a timeout.
            HasSwallow = true;
            _waitStateTimer.Tick += _waitStateTimer_Tick;
            _waitStateTimer.Enabled = false;
        }

        public override void HandleMessage(byte[] e)
        {
            // Top reader reply: address 255, command 21, length, number bytes read last first as
            // hex, so length 3 with bytes 01 02 0A gives "0A0201"; it is acknowledged with 255,
            // 0x0f.
            if (e.Length >= 3 && e[0] == 255 && e[1] == 21)
            {
                var number = string.Empty;
                var length = e[2];
                if (e.Length >= length + 3 && length > 0)
                {
                    for (var i = length; i >= 1; i--)
                    {
                        number += e[i + 2].ToString("X").PadLeft(2, '0');
                    }
                    this.NotifyIdentificationRead(this, number, IdentificationReaderTypeEnum.Undefined);
                    Device.Send(new Byte[] { 255, 0x0f });
                }
            }
            else if (e.Length >= 3 && e[0] == 1 && e[1] == 21 && e[2] == 0)
            {

                // A bottom reply with length 0 means no card; this branch must come before the
                // general bottom branch, which would otherwise raise a read with an empty number.
                GaldaRex.Gpl.Logging.DebugLog.LogInfo("BottomNotRead");
                HandleEvent(EventEnum.BottomTransponderNotRead);
            }
            else if (e.Length >= 3 && e[0] == 1 && e[1] == 21)
            {

                var number = string.Empty;
                var length = e[2];
                // A bottom read only updates LastReadOnBottomReader and raises an event; unlike
                // the top reader, it sends no read notification and no acknowledgement.
                if (e.Length >= length + 3)
                {
                    for (var i = length; i >= 1; i--)
                    {
                        number += e[i + 2].ToString("X").PadLeft(2, '0');
                    }
                    GaldaRex.Gpl.Logging.DebugLog.LogInfo("BottomRead:" + number);
                    this.LastReadOnBottomReader = new IdentificationReader.Identification
                    {
                        Number = number,
                        Type = IdentificationReaderTypeEnum.TIRIS
                    };

                    HandleEvent(EventEnum.BottomTransponderRead);
                }
            }
            else if (e.Length >= 3 && e[1] == 24)
            {
                // Lid status message, matched on command byte 24 alone: e[2] is the top lid and
                // the optional e[3] the bottom lid; a byte above 5 leaves the previous status in
                // place.
                if (e[2] >= 0 && e[2] <= 5)
                {
                    _topLidStatus = (LidStatusEnum)e[2];
                }
                if (e.Length >= 4 && e[3] >= 0 && e[3] <= 5)
                {
                    _bottomLidStatus = (LidStatusEnum)e[3];
                }
                // Any location other than Bottom, Undefined included, follows the top lid.
                _busyWithLidState = _busyWithLid == IdentificationReaderLocationEnum.Bottom ? _bottomLidStatus : _topLidStatus;

                GaldaRex.Gpl.Logging.DebugLog.LogInfo("Lidstatus top:" + _topLidStatus.ToString() + " bottom:" + _bottomLidStatus.ToString());
                HandleEvent(EventEnum.LidStatus);
            }
            else if (e.Length >= 3 && e[1] == 0x10)
            {
                // Reply to ExtTestPresence: a nonzero byte means the swallow extension is present.
                HasSwallow = (e[2] != 0);
                HandleEvent(EventEnum.ExtensionPresence);
            }
        }

        public Identification LastReadOnBottomReader { get; private set; }

        /// <summary>
        /// Entering WaitForTopLidOpen opens the top lid; the outcome arrives later as SwallowOk or
        /// SwallowFailed through NotifyStatusChanged.
        /// </summary>
        override public void Swallow()
        {
            this.Status = IdentificationReaderStatus.SwallowBusy;

            ChangeState(WaitStateEnum.WaitForTopLidOpen, _noCardTimeout);
        }


        /// <summary>
        /// True opens both lids, top first, and false closes both, bottom first;
        /// MaintenanceBusyWithLids moves to the other lid once the first one reaches the target.
        /// ChangeState runs before the lid command, and it is the only transition ChangeState
        /// accepts while Offline.
        /// </summary>
        protected override void _SwallowMaintenance(bool newValue)
        {
            Status = IdentificationReaderStatus.Maintenance;
            ChangeState(WaitStateEnum.MaintenanceBusyWithLids, _noCardTimeout);
            if (newValue == true)
            {
                BeginLidOperation(IdentificationReaderLocationEnum.Top, LidStatusEnum.Opened);
            }
            else
            {
                BeginLidOperation(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Closed);
            }
        }

        /// <summary>
        /// SetLid is sent only when the busy lid last reported Opened or Closed; otherwise the lid
        /// status is polled, and the retry branch of HandleEvent calls this again when a status
        /// arrives. _busyWithLidState is recomputed only by the next status message, so after a
        /// change of lid it still holds the previous lid's status.
        /// </summary>
        private void BeginLidOperation(IdentificationReaderLocationEnum location, LidStatusEnum lidState)
        {
            _busyWithLid = location;
            _requiredLidState = lidState;
            if (_busyWithLidState != LidStatusEnum.Opened && _busyWithLidState != LidStatusEnum.Closed)
            {
                this.PollLidStatus();
            }
            else
            {
                this.SetLid(_busyWithLid, lidState);
            }
        }

        private void HandleEvent(EventEnum swallowEvent)
        {
            GaldaRex.Gpl.Logging.DebugLog.LogInfo("HandleEvent:" + swallowEvent.ToString() + " wait:" + _waitState.ToString());
            // HandleMessage and the timer both call in here; the lock keeps each event's
            // transition in one piece.
            lock (this)
            {

                if (swallowEvent == EventEnum.LidStatus && (_waitState == WaitStateEnum.StartReset || _waitState == WaitStateEnum.Reset))
                {
                    return; // the reset looks at the lid status when its wait is over
                }
                // While the busy lid is still moving, the status is ignored and a later status
                // message decides.
                if (swallowEvent == EventEnum.LidStatus && (_busyWithLidState == LidStatusEnum.Opening || _busyWithLidState == LidStatusEnum.Closing))
                {
                    return;
                }
                // An obstructed busy lid overrides every state and starts the reset sequence
                // through Obstructed.
                if (swallowEvent == EventEnum.LidStatus && (_busyWithLidState == LidStatusEnum.ObstructedOnClose || _busyWithLidState == LidStatusEnum.ObstructedOnOpen))
                {
                    Status = IdentificationReaderStatus.Obstructed;
                    ChangeState(WaitStateEnum.Obstructed);
                    return;
                }
                else if (swallowEvent == EventEnum.LidStatus && _requiredLidState != LidStatusEnum.Undefined && _busyWithLidState != _requiredLidState)// retry
                {
                    // The busy lid settled in the wrong state, so the command is resent and the
                    // current state re-entered, which reruns its entry action and restarts the
                    // wait at 9 s.
                    BeginLidOperation(_busyWithLid, _requiredLidState);
                    ChangeState(_waitState, _noCardTimeout);
                    return;
                }

                switch (_waitState)
                {
                    // Init1 waits for the extension reply, then gives the bottom reader 1 s to
                    // report a card still inside.
                    case WaitStateEnum.Init1_CheckExtension:
                        if (swallowEvent == EventEnum.ExtensionPresence)
                        {
                            this.ChangeState(WaitStateEnum.Init2_CheckBottomTransponder, 1 * 1000);

                        }
                        break;
                    // A card found at start-up goes through the same double check as a swallow;
                    // any other event, the 1 s timeout included, closes both lids through
                    // maintenance.
                    case WaitStateEnum.Init2_CheckBottomTransponder:
                        if (swallowEvent == EventEnum.BottomTransponderRead)
                        {
                            this.ChangeState(WaitStateEnum.CheckBottomTransponder, 2000); // double check
                        }
                        else
                        {
                            this.PollTransponder(IdentificationReaderLocationEnum.Top);
                            _SwallowMaintenance(false);
                        }
                        break;

                    case WaitStateEnum.MaintenanceBusyWithLids:
                        if (swallowEvent == EventEnum.LidStatus)
                        {
                            // Both lids at the target ends maintenance: Idle after closing,
                            // MaintenanceWait after opening. Example: when opening, top reports
                            // Opened while bottom is still Closed, so the branch below switches to
                            // the bottom lid.
                            if (_busyWithLidState == _requiredLidState && _bottomLidStatus == _topLidStatus)
                            {//ready 

                                if (_requiredLidState == LidStatusEnum.Closed)
                                {
                                    ChangeState(WaitStateEnum.Idle);
                                }
                                else
                                {
                                    ChangeState(WaitStateEnum.MaintenanceWait);
                                }

                            }
                            else if (_busyWithLidState == _requiredLidState)
                            {
                                var nextLocation = _busyWithLid == IdentificationReaderLocationEnum.Top ? IdentificationReaderLocationEnum.Bottom : IdentificationReaderLocationEnum.Top;
                                BeginLidOperation(nextLocation, _requiredLidState);
                                ChangeState(WaitStateEnum.MaintenanceBusyWithLids, _noCardTimeout);
                            }
                        }
                        else if (swallowEvent == EventEnum.StateTimeout)
                        {
                            // On timeout the status is only polled; its LidStatus event continues
                            // the sequence.
                            PollLidStatus();
                        }
                        break;
                    case WaitStateEnum.WaitForTopLidOpen:
                        if (swallowEvent == EventEnum.LidStatus && _topLidStatus == LidStatusEnum.Opened)
                        {
                            this.ChangeState(WaitStateEnum.WaitForBottomTransponder, _noCardTimeout);
                        }
                        break;
                    // A timeout counts the same as a read, so the top lid closes even when no card
                    // was seen; the card is checked again after closing.
                    case WaitStateEnum.WaitForBottomTransponder:
                        if (swallowEvent == EventEnum.BottomTransponderRead || swallowEvent == EventEnum.StateTimeout)
                        {
                            this.ChangeState(WaitStateEnum.WaitForTopLidClosed);
                        }
                        break;
                    case WaitStateEnum.WaitForTopLidClosed:
                        if (swallowEvent == EventEnum.LidStatus && _topLidStatus == LidStatusEnum.Closed)
                        {
                            this.ChangeState(WaitStateEnum.CheckBottomTransponder, 2000); // double check
                        }
                        break;
                    // Confirmation needs four bottom reads within the 2 s set on entry: reads one
                    // to three raise _bottomReadOk to 3 and poll again, and the fourth reports
                    // SwallowOk. Neither reads nor not-read replies restart the timer, so the 2 s
                    // cover the whole check.
                    case WaitStateEnum.CheckBottomTransponder:
                        if (swallowEvent == EventEnum.BottomTransponderRead && _bottomReadOk < 3)
                        {
                            _bottomReadOk += 1;
                            GaldaRex.Gpl.Logging.DebugLog.LogInfo("BottomReadOk:" + _bottomReadOk);
                            this.PollTransponder(IdentificationReaderLocationEnum.Bottom); 

                        }
                        else if (swallowEvent == EventEnum.BottomTransponderRead)
                        {

                            Status = IdentificationReaderStatus.SwallowOk;
                            this.NotifyStatusChanged(this);
                            GaldaRex.Gpl.Logging.DebugLog.LogInfo("Notify:" + Status.ToString());
                            this.ChangeState(WaitStateEnum.WaitForBottomLidOpen);
                        }
                        else if (swallowEvent == EventEnum.BottomTransponderNotRead)
                        {
                            GaldaRex.Gpl.Logging.DebugLog.LogInfo("No Bottomtransponder");
                            this.PollTransponder(IdentificationReaderLocationEnum.Bottom);
                        }
                        else if (swallowEvent == EventEnum.StateTimeout)
                        {
                            // Without four reads in time the swallow fails and Idle is entered
                            // without any lid command.
                            Status = IdentificationReaderStatus.SwallowFailed;
                            GaldaRex.Gpl.Logging.DebugLog.LogInfo("Notify:" + Status.ToString());
                            this.NotifyStatusChanged(this);
                            this.ChangeState(WaitStateEnum.Idle);
                        }
                        break;
                    // After SwallowOk the bottom lid is opened and then closed; Closed returns the
                    // machine to Idle.
                    case WaitStateEnum.WaitForBottomLidOpen:
                        if (swallowEvent == EventEnum.LidStatus && _bottomLidStatus == LidStatusEnum.Opened)
                        {
                            this.ChangeState(WaitStateEnum.WaitForBottomLidClosed, _noCardTimeout);
                        }
                        break;
                    case WaitStateEnum.WaitForBottomLidClosed:
                        if (swallowEvent == EventEnum.LidStatus && _bottomLidStatus == LidStatusEnum.Closed)
                        {
                            this.ChangeState(WaitStateEnum.Idle);
                        }
                        break;
                    // StartReset and Reset alternate on their timers; the lid check itself happens
                    // in ChangeState on entry to Reset.
                    case WaitStateEnum.StartReset:
                        if (swallowEvent == EventEnum.StateTimeout)
                        {
                            ChangeState(WaitStateEnum.Reset);
                        }
                        break;
                    case WaitStateEnum.Reset:
                        if (swallowEvent == EventEnum.StateTimeout)
                        {
                            ChangeState(WaitStateEnum.StartReset, 2000);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void ChangeState(WaitStateEnum newState, int msTimeOut = 0)
        {
            // While Offline, Swallow, retries and resets are dropped here; Swallow has still set
            // SwallowBusy before calling.
            if (_waitState == WaitStateEnum.Offline && newState != WaitStateEnum.MaintenanceBusyWithLids) // ignore request, continue retry
            {
                return;
            }

            // Stopping the timer first cancels the previous state's wait before the new state arms
            // its own.
            this._waitStateTimer.Enabled = false;
            var oldWaitState = _waitState;
            this._waitState = newState;
            switch (newState)
            {
                case WaitStateEnum.Init1_CheckExtension:
                    this.ExtTestPresence();
                    break;
                case WaitStateEnum.Init2_CheckBottomTransponder:
                    PollTransponder(IdentificationReaderLocationEnum.Bottom);
                    break;
                case WaitStateEnum.WaitForTopLidOpen:
                    this.BeginLidOperation(IdentificationReaderLocationEnum.Top, LidStatusEnum.Opened);

                    break;
                case WaitStateEnum.WaitForBottomTransponder:
                    this.PollTransponder(IdentificationReaderLocationEnum.Bottom);
                    break;
                case WaitStateEnum.WaitForTopLidClosed:
                    this.BeginLidOperation(IdentificationReaderLocationEnum.Top, LidStatusEnum.Closed);
                    break;
                case WaitStateEnum.CheckBottomTransponder:
                    _bottomReadOk = 0;
                    this.PollTransponder(IdentificationReaderLocationEnum.Bottom);
                    break;
                case WaitStateEnum.WaitForBottomLidOpen:
                    this.BeginLidOperation(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Opened);

                    break;
                case WaitStateEnum.WaitForBottomLidClosed:
                    this.BeginLidOperation(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Closed);
                    break;
                case WaitStateEnum.Idle:
                    PollTransponder(IdentificationReaderLocationEnum.Top);
                    NotifyStatusChanged(this);
                    break;
                case WaitStateEnum.MaintenanceBusyWithLids:
                    NotifyStatusChanged(this);
                    break;
                case WaitStateEnum.MaintenanceWait:
                    NotifyStatusChanged(this);
                    break;
                // Obstructed passes straight into StartReset with a 2 s wait; this outer call has
                // no timeout, so it leaves the timer the inner call set.
                case WaitStateEnum.Obstructed:
                    NotifyStatusChanged(this);
                    _startOfObstruction = System.DateTime.Now;
                    ChangeState(WaitStateEnum.StartReset, 2000);

                    break;
                case WaitStateEnum.StartReset: // the lid status asked for here is looked at in Reset, when the wait is over
                    PollLidStatus();
                    break;
                // Timing with both lids staying obstructed from t = 0: Reset at 2 s runs ResetLids
                // and waits 5 s, StartReset at 7 s, Reset at 9 s (still within 10 s) runs
                // ResetLids again, StartReset at 14 s, then Reset at 16 s goes Offline.
                case WaitStateEnum.Reset:
                    if (_topLidStatus == LidStatusEnum.Closed && _bottomLidStatus == LidStatusEnum.Closed)
                    {
                        // Both lids closed: back to Idle and the obstruction time cleared.
                        ChangeState(WaitStateEnum.Idle);
                        NotifyStatusChanged(this);
                        _startOfObstruction = System.DateTime.MaxValue;
                    }
                    else if ((System.DateTime.Now - _startOfObstruction).TotalSeconds > 10)
                    {
                        ChangeState(WaitStateEnum.Offline);
                    }
                    else
                    {
                        ResetLids();
                        msTimeOut = 5000; // then StartReset asks for the lid status again
                    }
                    break;

                case WaitStateEnum.Offline:
                    if ( oldWaitState != WaitStateEnum.Offline)
                    {
                        NotifyStatusChanged(this);
                    }
                    break;
                default: 
                    NotifyStatusChanged(this);
                    break;
            }
            // A zero timeout leaves the timer off, so the state waits only for a message.
            if (msTimeOut > 0)
            {
                _waitStateTimer.Interval = msTimeOut;
                _waitStateTimer.Enabled = true;
            }
        }


        void _waitStateTimer_Tick(object sender, EventArgs e)
        { // no response within timerout
            _waitStateTimer.Enabled = false; // in handlEvent all sub operations will set _waitStateTimer.Enabled=false without issuing new command like 'change state'
            HandleEvent(EventEnum.StateTimeout);
        }

        /// <summary>
        /// Address 0xff is the top reader and 0x01 the bottom one; HandleMessage decodes replies
        /// carrying the same address with command 21.
        /// </summary>
        private void PollTransponder(IdentificationReaderLocationEnum location)
        {
            byte readerType = 0xff;
            if (location == IdentificationReaderLocationEnum.Bottom)
            {
                readerType = 0x01;
            }
            if (!this.Device.DataPort.IsOpen)
            {
                this.Device.DataPort.Open(true);
            }
            Device.Send(new Byte[] { readerType, 0x14 });
        }

        /// <summary>
        /// Frame 0x01, 0x16, lid, direction: lid 1 is the bottom, direction 1 opens, and any target
        /// other than Opened closes. Example: bottom to Opened sends 01 16 01 01.
        /// </summary>
        private void SetLid(IdentificationReaderLocationEnum location, LidStatusEnum requiredlidState)
        {
            byte open = (byte)(requiredlidState == LidStatusEnum.Opened ? 1 : 0);
            byte bottom = (byte)(location == IdentificationReaderLocationEnum.Bottom ? 1 : 0);
            Device.Send(new Byte[] { 0x01, 0x16, bottom, open });
            GaldaRex.Gpl.Logging.DebugLog.LogInfo("SetLid:" + location.ToString() + " " + requiredlidState.ToString());
        }


        private void ExtTestPresence()
        {
            Device.Send(new Byte[] { 0xff, 0x0f });
        }

        /// <summary>
        /// Lid status is decoded from command 24 messages in HandleMessage.
        /// </summary>
        private void PollLidStatus()
        {
            Device.Send(new Byte[] { 0x01, 0x17 });
        }
        /// <summary>
        /// Sends a fixed series of lid moves chosen from the cached lid statuses, not from the
        /// reply to the poll it begins with. Example: top ObstructedOnOpen and bottom Closed send
        /// top close, open, close, then bottom open, close.
        /// </summary>
        public void ResetLids()
        {
            PollLidStatus();

            if (_topLidStatus == LidStatusEnum.ObstructedOnClose)
            {
                SetLid(IdentificationReaderLocationEnum.Top, LidStatusEnum.Opened);
            }
            else if (_topLidStatus == LidStatusEnum.ObstructedOnOpen)
            {
                SetLid(IdentificationReaderLocationEnum.Top, LidStatusEnum.Closed);
                SetLid(IdentificationReaderLocationEnum.Top, LidStatusEnum.Opened);
            }
            SetLid(IdentificationReaderLocationEnum.Top, LidStatusEnum.Closed);

            if (_bottomLidStatus == LidStatusEnum.ObstructedOnOpen)
            {
                SetLid(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Closed);
            }
            SetLid(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Opened);
            SetLid(IdentificationReaderLocationEnum.Bottom, LidStatusEnum.Closed);

        }

    }
}
