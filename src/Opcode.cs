namespace GaldaRex.Hardware
{
    /// <summary>
    /// Byte-based, so every opcode is a single value from 0 to 255. A member without an explicit
    /// number takes the previous value plus one.
    /// </summary>
    public enum Opcode : byte
    {
        /// <summary>
        /// Reserved is 0, the default of an unset Opcode field. Inserting a member anywhere in an
        /// implicit run shifts every later value in that run.
        /// </summary>
        Reserved,
        JustReset,			// Connection with module got reset, need to execute the module startup commands.
        UnknownOpCodeSeen,

        TestPresence,		// The multilock module will reply with OK/NOK to indicate multilock presence	
        Presence,		    // The Reply for test presence

        PollInputs,		    // Poll for new set of input (digital input) values	
        Inputs,			    // Array of 8 inputs		

        SetOutputs,		    // Set the values of all 8 outputs in one command
        PollOutputs,        // ask current output states
        Outputs,        // Answer to show outputs states, first byte is the change mask, then the state bytes
        PulseOutput, // part01: Output nr (0..7), part2: Number of miliseconds (0..65535) to pulse the output

        /// <summary>
        /// Explicit 80, so SetDebounceTime, GetDebounceTime and DebounceTime are 80, 81 and 82.
        /// </summary>
        SetDebounceTime = 80,    // Set a debouncer time to digital input (Modulair Dynamik) and kortsluitcontact (Centralair), Time in ms
        GetDebounceTime,
        DebounceTime,

        /// <summary>
        /// Explicit 11 resumes the count after PulseOutput (10); without it LCDClear would follow
        /// DebounceTime as 83.
        /// </summary>
        LCDClear = 11,			// Clear's the LCD, and resets the cursor to 0,0
        LCDGotoXY,		    // Move text cursor to a certain position: 'XY'
        LCDTypeString,		// Type a string of text zero terminated.	
        LCDSetCursorMode,   // Instruct LCD to show cursor or not or blinking

        ExtTestPresence,
        ExtPresence,

        SetTirisBurstTime,  // Length of RF transmission to Tiris card
        GetTirisBurstTime,
        TirisBurstTime,

        PollTransponder,    // demand the transponder id of a card that passes the module
        Transponder,     // answer with a 32-bit card number

        SetLid,             // Set lid state (on or off)
        PollLidStatus,      // Ask lid behaviour settings
        LidStatus,         // Answer with lid behaviour settings

        SetObstructDetectTime,  // Time in ms that the lid will stand still when an obstruction is detected
        GetObstructDetectTime,
        ObstructDetectTime,

        SetAntennaDebug,    // Set on or off for printing antenna debug info when a new card is obtained
        AntennaDebugInfo,


        /// <summary>
        /// The run from 40 ends at SetLed (70). Adding ten more members would reach 80 and silently
        /// duplicate SetDebounceTime.
        /// </summary>
        StartOpenCycle = 40, // indicates beginning of an admin openlocker open-attempt from CA to ML
        OpenCycleStarted,	// is a feedback from ML to CA that CA may continue to open a locker
        LockerNotOpened,	// Refuses to open specific locker
        LockerNotClosed,	// Can not close a locker
        OpenCycleFinished,	// is a feedback from CA to ML that CA my finish the openlocker open- attempt


        OpenLocker,			// order CA to open a locker without a customer request
        CloseLocker,		// order CA to close a locker without a customer request
        ServiceEntered,		// indicates that the user entered service mode
        ServiceLeft,	    // indicates that the user left servicemode

        LockerNotPresent,	// Locker is not really present, no function, reset
        LockerPresent,		// Locker is present, and works

        Alarms,


        CouldNotExecute,	// Generic answer for any invalid operations

        GetLockerState,     // solicit lock state of a specific locker (open or closed)
        LockerState,		// count of all lockers answer

        SetOntgrendelVertraging,  // Delaybetween after sending opencommand
        GetOntgrendelVertraging,
        OntgrendelVertraging,

        SetOntgrendelTijd,  // Lock pulse time (E-lock Tiris Multilock)
        GetOntgrendelTijd,
        OntgrendelTijd,

        SetOpeningsTijd,    // Openingstime for an E-lock
        GetOpeningsTijd,
        OpeningsTijd,

        SetVergrendelVertraging,   // Lockerclose delay 
        GetVergrendelVertraging,
        VergrendelVertraging,

        SetServiceTijd,            // Maximum time  for an E-lock Tiris in service mode, in seconds
        GetServiceTijd,
        ServiceTijd,

        SetLed,             // multifunctional, set led on or off, blinking etc

        ConnectAck = 90,

        NewLockerReq,		// ???Desired New grill have been identified, awaiting a transponder??? not in the CA tcp binary stuff !!!
        NewLocker,			// Reply give a resulting new grill
        GetLockerNr,	    // Solicit which grill has been identified with this transponder number
        LockerNr,		    // Delivers transponder with Locker Number
        LockerOpenReq,		// Request for individual grill to be opened
        LockerOpen,		// Reply for individual grill open

        SetPassword,		// Set Password ifo a grill
        SetPasswordValidate,
        LockerPwChk,		// Get Password ifo a grill
        LockerPwValidate,
        LockerNrCheck,		// Get the grill of a given transponder nr
        LockerNrValidate,
        Service_RFid2Locker,	// Replace Transponder nr of a given grill
        Service_RFid2LockerValidate,
        GetLockerUser,		// Get the grill of a given transponder nr
        LockerUser,

        /// <summary>
        /// Explicit 113 leaves 107 to 112 unused after LockerUser (106); this run ends at 116.
        /// </summary>
        GetML3Func = 113,         // Get ML3function functions data
        GetML3FuncValidate,
        ClearAllLockers,    // Get ML3function api clear lockers
        ClearAllLockersValidate,    // Get ML3function api clear lockers

        /// <summary>
        /// Source order is not numeric order here: 119 and 120 come first, then 117 and 118 below.
        /// </summary>
        LockerPwReq = 119,		// Request for grill Pin Code (Dynamik)
        LockerPw,		    // Reply with a Pin code

        Service_CleaningModule = 117, 
        Service_CleaningModuleValidate,

        GetFileList = 121,
        FileList,

        GetFileContent,
        FileContent,

        /// <summary>
        /// These are 125 and 126. One more member here would take 127, and a second would collide
        /// with GetApplicationInfo (128).
        /// </summary>
        GetLockersWithPW, 
        LockersWithPW, 

        /// <summary>
        /// Explicit 139; this run ends with SetCardAuthorizationValidate at 172.
        /// </summary>
        ClearPaymentPeriod = 139,
        ClearPaymentPeriodValidate,

        CashFlowSettings,
        CashFlowSettingsValidate,

        Payment,
        PaymentValidate,

        GetPaymentOverView,
        PaymentOverview,

        ConfirmNewLocker,
        ConfirmNewLockerValidate,

        GetCardAuthorization,
        CardAuthorization,

        GetLockerInfo,
        GetLockerInfoValidate,

        GetDateTime,
        GetDateTimeValidate,

        GetCLsettings,
        GetCLsettingsValidate,

        SetLockerStatus,
        SetLockerStatusValidate,

        LogIt,
        LogItValidate,

        CycleLockPayment,
        CycleLockPaymentValidate,

        DBcardRead,
        DBcardReadValidate,

        SetLockerFailure,
        SetLockerFailureValidate,

        GetLockerFromIdentifier ,
        GetLockerFromIdentifierValidate ,


        SetLockerIdentifier ,
        SetLockerIdentifierValidate,

        SetCardAuthorization,
        SetCardAuthorizationValidate,

        /// <summary>
        /// 201, one above MifareCardRead (200), which is declared further down.
        /// </summary>
        ManagerCommand = 201,

        GetApplicationInfo = 128,
        ApplicationInfo,

        GetRomInfo = 130,
        RomInfo,

        GetStorageInfo = 132,
        StorageInfo,

        MifareCardRead = 200,

        /// <summary>
        /// Reset is 255, the byte maximum, so no member can follow it without an explicit lower
        /// value.
        /// </summary>
        HardReset = 253,
        EndReset = 254,
        Reset = 255

    }
}
