namespace Quabera
{
    /// <summary>
    /// possible reader types
    /// </summary>
    public enum ReaderType : ushort
    {
        /// <summary>
        /// Bootloader
        /// </summary>
        FENVELIX_Bootloader = 0,  //common bootloader
        /// <summary>
        /// SEC1500
        /// </summary>
        SEC1500  = 1,
        /// <summary>
        /// SIH2100
        /// </summary>
        SIH2100 = 3,
        /// <summary>
        /// SHT2002
        /// </summary>
        SHT2002 = 4 ,
        /// <summary>
        /// SIR5000
        /// </summary>
        SIR5000 = 5,
        /// <summary>
        /// SIH900
        /// </summary>
        SIH900 = 7,
        /// <summary>
        /// SEC1400
        /// </summary>
        SEC1400 = 9,
        /// <summary>
        /// STK2720
        /// </summary>
        STK2720 = 12,
        /// <summary>
        /// STK2002
        /// </summary>
        STK2002 = 13,
        /// <summary>
        /// SIL9000
        /// </summary>
        SIL9000 = 14,
        /// <summary>
        /// SIR900
        /// </summary>
        SIR900 = 15,
        /// <summary>
        /// STK2125
        /// </summary>
        STK2125 = 16,
        /// <summary>
        /// STK5200
        /// </summary>
        STK5200 = 17,
        /// <summary>
        /// SHL2100
        /// </summary>
        SHL2100 = 18,
        /// <summary>
        /// SIL9200
        /// </summary>
        SIL9200 = 19,
        /// <summary>
        /// STK2620
        /// </summary>
        STK2620 = 20,
        /// <summary>
        /// SIL2300
        /// </summary>
        SIL2300 = 23,
        /// <summary>
        /// SEC2000
        /// </summary>
        SEC2000 = 32,
        /// <summary>
        /// SIL9300
        /// </summary>
        SIL9300 = 33,
        /// <summary>
        /// SIL1510
        /// </summary>
        SIL1510 = 34,
        /// <summary>
        /// SIL9100
        /// </summary>
        SIL9100 = 35,
        /// <summary>
        /// SIL2225
        /// </summary>
        SIL2225 = 36,
        /// <summary>
        /// SBS2000
        /// </summary>
        SBS2000 = 37,
        /// <summary>
        /// SIR9150IF
        /// </summary>
        SIR9150IF = 38,
        /// <summary>
        /// SIR9150
        /// </summary>
        SIR9150 = 41,
        /// <summary>
        /// STK2500
        /// </summary>
        STK2500 = 42,
        /// <summary>
        /// SBS1000
        /// </summary>
        SBS1000 = 49,
        /// <summary>
        /// SIM2500
        /// </summary>
        SIM2500 = 51,
        /// <summary>
        /// SHT9000
        /// </summary>
        SHT9000 = 50,
        /// <summary>
        /// STK1300
        /// </summary>
        STK1300 = 64,
        /// <summary>
        /// QuaberaGenericBootloader
        /// </summary>
        QuaberaGenericBootloader = 0x8000
    };
    /// <summary>
    /// Reader Get Mode
    /// </summary>
    public enum InventoryGetMode : int
    {
        /// <summary>
        /// All
        /// </summary>
        All = 0x61 , 
        /// <summary>
        /// Counter
        /// </summary>
        Counter = 0x63,
        /// <summary>
        /// SpecialFunction
        /// </summary>
        SpecialFunction = 0x64,
        /// <summary>
        /// Uid
        /// </summary>
        Uid = 0x69,
        /// <summary>
        /// localization
        /// </summary>
        Localization = 0x6C,
        /// <summary>
        /// AntennaPorts
        /// </summary>
        AntennaPorts = 0x70,
        /// <summary>
        /// ResponseSignal
        /// </summary>
        ResponseSignal = 0x72
    };

    /// <summary>
    /// frequency ranges
    /// </summary>
    public enum FrequencyRange : int
    {
            /// <summary>
            /// ReaderDefault
            /// </summary>
        ReaderDefault =0,
            /// <summary>
            /// LF
            /// </summary>
        LF =1,
            /// <summary>
            /// HF
            /// </summary>
        HF =2,
            /// <summary>
            /// UHF
            /// </summary>
        UHF =3
    };

    /// <summary>
    /// Execution return States
    /// </summary>
    public enum ReturnStatus : byte
    {
        /// <summary>
        /// Zero means success. Any non-zero value is a failure.
        /// </summary>
        OK = 0,
        NoLabel = 0x01,
        CrcError = 0x02,
        WeakCollision = 0x03,
        NoActOk = 0x04,
        WrongSnr = 0x05,
        Protected = 0x06,
        Failes = 0x07,
        NoBlock = 0x08,
        CmdError = 0x09,
        GenError = 0x0A,
        VerError = 0x0B
    };

    /// <summary>
    /// Numbered like System.Windows.Forms.MessageBoxButtons, so a value can be cast to that type.
    /// None (-1) has no counterpart there and must be handled before such a cast.
    /// </summary>
    public enum STTMessageBoxButtons
    {
        None = -1,

        AbortRetryIgnore = 2,
        OK = 0,
        OKCancel = 1,
        RetryCancel = 5,
        YesNo = 4,
        YesNoCancel = 3
    }

    /// <summary>
    /// Error bytes from the STX/ETX protocol. The values are not contiguous: 0x07 and 0x0A–0x0F are
    /// not defined.
    /// </summary>
    public enum StxEtxError : byte
    {
        /// <summary>
        /// unspecified error
        /// </summary>
        UnspecifiedError = 0x00,
        /// <summary>
        /// error in station layer communication
        /// </summary>
        CommonSystemError = 0x01,
        /// <summary>
        /// invalid function number
        /// </summary>
        InvalidFunctionNumber = 0x02,
        /// <summary>
        /// function not supported
        /// </summary>
        FunctionNotSupported = 0x03,
        /// <summary>
        /// syntax error in parameter of command protocol
        /// </summary>
        SyntaxErrorInParameter = 0x04,
        /// <summary>
        /// invalid parameter value
        /// </summary>
        InvalidParameterValue = 0x05,
        /// <summary>
        /// no log data available
        /// </summary>
        NoLogDataAvailable = 0x06,
        /// <summary>
        /// reader not ready (rf-module not initialized)
        /// </summary>
        DeviceNotReady = 0x08,
        /// <summary>
        /// e.g. too many antennas or labels
        /// </summary>
        BufferOverflow = 0x09,
        /// <summary>
        /// failure during transponder calculation or during config write
        /// </summary>
        TagWriteReadError = 0x10,
        /// <summary>
        /// label is password protected or label has password which is not known to this reader
        /// </summary>
        PasswordError = 0x11,
        /// <summary>
        /// if special functions are executed, this message can be sent to terminal
        /// </summary>
        ErrorExecutingFunction = 0x12,
        /// <summary>
        /// no or wrong distance antenna &lt;-&gt; label
        /// </summary>
        AntennaError = 0x13,
        /// <summary>
        /// The reader have detected a temperature value about 70°c
        /// </summary>
        SystemOverheat = 0x14,
        /// <summary>
        /// Station isn't online
        /// </summary>
        StationNotConnectedToDevice = 0x15,

        /// <summary>
        /// 0xFF marks "no error" and lies outside the range of real error codes.
        /// </summary>
        None = 0xFF
    };

    /// <summary>
    /// Passed to LoadGlobalSettings to pick how the connection is set up when settings are loaded.
    /// </summary>
    public enum InitStrategy : byte
    {
        Default = 0,
        AssumeSelected = 1,
        DetectCurrent = 2,
        FindFastest = 3,
        NoInit = Default,
        Auto = FindFastest,
        DeviceDefaultImplClassBased = FindFastest
    }

}
