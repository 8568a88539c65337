namespace GaldaRex.Hardware
{
    /// <summary>
    /// Electronic commands that can be send to a device to make it behave in some way
    /// </summary>
    public enum BusCommand : byte
    {
        /// <summary>
        /// Values go on the bus as one byte. Members without an explicit value follow the previous
        /// one, so DoReset is 0. Inserting a member shifts every later implicit value and changes
        /// what is sent.
        /// </summary>
        DoReset,
        JustReset,
        SetBusID,
        BusIDSet,
        GetBusID,
        BusID,
        GetModuleInfo,
        ModuleInfo,
        PollEvents,
        /// <summary>
        /// There are no events
        /// </summary>
        NoEvents,
        /// <summary>
        /// Acknowledge that the event has been received
        /// </summary>
        AckOnEvent,
        AckHandled,
        Invalid,
        GetDebugData,
        DebugData,

        /// <summary>
        /// Explicit values start new groups: GetPowerTemp is 20, so PowerTemp is 21, SetSettings 22
        /// and Settings 25.
        /// </summary>
        GetPowerTemp = 20,
        PowerTemp,

        /// <summary>
        /// Store size wise the amount of snippets
        /// </summary>
        SetSettings,
        SettingsSet,
        GetSettings,
        Settings,


        /// <summary>
        /// The beginning for a customerlocker
        /// The client must indicate the size of the customerlocker
        /// </summary>
        StartOpenCycle = 40,
        OpenCycleStarted,
        //De lade is niet waargenomen dicht gedaan
        LockerNotOpened,
        LockerNotClosed,
        OpenCycleFinished,

        OpenLocker,
        ServiceEntered,
        CloseLocker,
        ServiceLeft,

        GetIOstatus,
        IOstatus,

        SetDisplayText,
        DisplayTextSet,
        /// <summary>
        /// An RFID loket is detected
        /// </summary>
        Transponder,
        /// <summary>
        /// Active the lock
        /// </summary>
        ActivateLock,
        /// <summary>
        /// That the lock was activated
        /// </summary>
        LockActivated,
        SetLed,
        LedSet,
        CMD_IP_SET_OUTPUTS,
        CMD_IP_RESET_OUTPUTS,

        /// <summary>
        /// These aliases reuse existing byte values, so they are not distinct commands on the bus.
        /// </summary>
        CMD_IP_SET_SPEC_LED = SetLed,
        CMD_IP_SET_DISPLAY_TEXT = SetDisplayText
    }
}
