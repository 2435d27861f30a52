using System;


namespace Serial
{
    #region Enumerations

    /// <summary>
    /// Serial port baud rate settings
    /// </summary>
    public enum BaudRates : uint
    {
        /// <summary>
        /// Each value is the literal bit rate and matches the Win32 CBR_ constant, so a cast gives
        /// the DCB BaudRate directly.
        /// </summary>
        CBR_110 = 110,
        CBR_300 = 300,
        CBR_600 = 600,
        CBR_1200 = 1200,
        CBR_2400 = 2400,
        CBR_4800 = 4800,
        CBR_9600 = 9600,
        CBR_14400 = 14400,
        CBR_19200 = 19200,
        CBR_38400 = 38400,
        CBR_56000 = 56000,
        CBR_57600 = 57600,
        CBR_115200 = 115200,
        CBR_128000 = 128000,
        CBR_256000 = 256000
    }

    /// <summary>
    /// These are the action codes for the Windows CE EventModify call.
    /// </summary>
    internal enum EventFlags : int
    {
        EVENT_PULSE = 1,
        EVENT_RESET = 2,
        EVENT_SET = 3
    }

    /// <summary>
    /// Serial port parity settings
    /// </summary>
    public enum Parity : int
    {
        /// <summary>
        /// Matches the DCB Parity byte, from NOPARITY (0) to SPACEPARITY (4).
        /// </summary>
        none = 0,
        odd = 1,
        even = 2,
        mark = 3,
        space = 4
    }

    /// <summary>
    /// Options for using DTR control flow types
    /// </summary>
    public enum DTRControlFlows : int
    {
        /// <summary>
        /// Matches DTR_CONTROL_DISABLE, DTR_CONTROL_ENABLE and DTR_CONTROL_HANDSHAKE for the DCB
        /// fDtrControl field.
        /// </summary>
        disable = 0,
        enable = 1,
        handshake = 2
    }

    /// <summary>
    /// Options for using a RTS control flow types
    /// </summary>
    public enum RTSControlFlows : int
    {
        /// <summary>
        /// Matches the RTS_CONTROL_ values for the DCB fRtsControl field, and only RTS accepts
        /// toggle (3).
        /// </summary>
        disable = 0,
        enable = 1,
        handshake = 2,
        toggle = 3
    }

    /// <summary>
    /// Serial port handshaking protocol options
    /// </summary>
    public enum Handshake : int
    {
        none = 0,
        XonXoff = 1,
        CtsRts = 2,
        DsrDtr = 3
    }

    /// <summary>
    /// Serial port stop bit options
    /// </summary>
    public enum StopBits : int
    {
        /// <summary>
        /// Follows the DCB StopBits encoding, so a value is not a bit count: one is 0 and
        /// onePointFive is 1.
        /// </summary>
        one = 0,
        onePointFive = 1,
        two = 2
    }

    /// <summary>
    /// Represents communication errors that can occur during serial IO operations.
    /// </summary>
    /// <seealso cref="Port.ErrorReceived"/>
    [Flags]
    public enum CommErrorFlags : uint
    {
        /// <summary>
        /// Indicates the hardware detected a framing error.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        FRAME = 0x0008,

        /// <summary>
        /// Indicates an I/O error occurred during communications with the device.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        IOE = 0x0400,

        /// <summary>
        /// Indicates the application tried to transmit a character but the output buffer was full.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        TXFULL = 0x0100,

        /// <summary>
        /// Indicates a break condition was detected.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        BREAK = 0x0010,

        /// <summary>
        /// Indicates a character-buffer overrun.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        /// <remarks>You should consider this a fatal communication error. 
        /// You will lose data from the internal input buffer (not the port's input buffer) when this occurs.
        /// In general this error should not occur if handshaking is being used correctly (not sending data faster than the port can handle).
        /// </remarks>
        OVERRUN = 0x0002,

        /// <summary>
        /// Indicates the hardware detected a parity error.
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        RXPARITY = 0x0004,

        /// <summary>
        /// Indicates an input buffer overflow and the lack of room for more characters in the internal input buffer (not the port's input buffer).
        /// </summary>
        /// <seealso cref="Port.ErrorReceived"/>
        /// <remarks>
        /// You should consider this a fatal communication error, as you will lose data from the internal input buffer (not the port's input buffer) when this occurs.
        /// Make sure you are processing events quickly enough.
        /// </remarks>
        RXOVER = 0x0001,

        /// <summary>
        /// These are the ClearCommError CE_ bits. Each is a distinct bit, so several can be set in
        /// one error value.
        /// </summary>
        MODE = 0x8000,
        OOP = 0x1000,
        PTO = 0x0200,

        DNS = 0x0800

    }

    /// <summary>
    /// Specifies the set of events that may be raisable through serial IO.
    /// </summary>
    [Flags]
    public enum CommEventFlags : uint
    {
        /// <summary>
        /// These match the EV_ masks for SetCommMask and WaitCommEvent. ALL is the OR of bits
        /// 0x0001 to 0x2000, which is 0x3FFF.
        /// </summary>
        NONE = 0x0000,
        RXCHAR = 0x0001,
        RXFLAG = 0x0002,
        TXEMPTY = 0x0004,
        CTS = 0x0008,
        DSR = 0x0010,
        RLSD = 0x0020,
        BREAK = 0x0040,
        ERR = 0x0080,
        RING = 0x0100,
        PERR = 0x0200,
        RX80FULL = 0x0400,
        EVENT1 = 0x0800,
        EVENT2 = 0x1000,
        POWER = 0x2000,
        ALL = (RXCHAR | RXFLAG | TXEMPTY | CTS | DSR | RLSD | BREAK | ERR | RING | PERR | RX80FULL | EVENT1 | EVENT2 | POWER)
    }

    /// <summary>
    /// Specifies the flow control buffer behavior when a PurgeComm operation occurs.
    /// </summary>
    /// <remarks>Warning: this is Signficantly differant than the normal desktop version!</remarks>
    /// <seealso cref="Serial.Port.PurgeBuffer"/>
    [Flags]
    public enum PurgeCommFlags : uint
    {
        /// <summary>
        /// The TX flags are the low bits and the RX flags the higher ones, so clearing both buffers
        /// is PURGE_RXCLEAR | PURGE_TXCLEAR = 0x000C.
        /// </summary>
        NONE = 0,
        PURGE_RXABORT = 0x0002,
        PURGE_RXCLEAR = 0x0008,
        PURGE_TXABORT = 0x0001,
        PURGE_TXCLEAR = 0x0004
    }

    /// <summary>
    /// Specifies the escape character functionality performed when ExtendedFunctions is called.
    /// </summary>
    /// <seealso cref="Serial.Port.ExtendedFunctions"/>
    public enum CommEscapes : uint
    {
        /// <summary>
        /// These are the EscapeCommFunction codes. They are single values, not flags, so they
        /// cannot be combined.
        /// </summary>
        SETXOFF = 1,
        SETXON = 2,
        SETRTS = 3,
        CLRRTS = 4,
        SETDTR = 5,
        CLRDTR = 6,
        RESETDEV = 7,
        SETBREAK = 8,
        CLRBREAK = 9
    }

    /// <summary>
    /// Specifies the serial port modem status line readings.
    /// </summary>
    /// <remarks>
    /// The serial port reads the modem status lines at regular intervals.
    /// If a modem status change occurs since the last query, the port will raise a ModemStatusChanged event.
    /// These lines are readable through GetStatusFlags() and return some combination of these values.
    /// </remarks>
    /// <seealso cref="Port.GetStatusFlags"/>
    [Flags]
    public enum CommModemStatusFlags : uint
    {
        /// <summary>
        /// CD (Receive Line Signal Detect) signal (RLSD) is on. 
        /// </summary>
        MS_RLSD_ON = 0x0080,

        /// <summary>
        /// CTS (Clear To Send) signal is on. 
        /// </summary>
        MS_CTS_ON = 0x0010,

        /// <summary>
        /// DSR (Data Set Ready) signal is on. 
        /// </summary>
        MS_DSR_ON = 0x0020,

        /// <summary>
        /// Ring indicator signal is on. 
        /// </summary>
        MS_RING_ON = 0x0040
    }

    /// <summary>
    /// WAIT_ABANDONED and WAIT_ABANDONED_0 share 0x80, and WAIT_FAILED and INFINITE share
    /// 0xFFFFFFFF, so ToString may give either name. Compare these numerically.
    /// </summary>
    public enum APIConstants : uint
    {
        WAIT_OBJECT_0 = 0x00000000,
        WAIT_ABANDONED = 0x00000080,
        WAIT_ABANDONED_0 = 0x00000080,
        WAIT_FAILED = 0xFFFFFFFF,
        INFINITE = 0xFFFFFFFF
    }

    /// <summary>
    /// These are Win32 error codes as returned by Marshal.GetLastWin32Error. ERROR_IO_PENDING (997)
    /// means an overlapped operation is still running, not that it failed.
    /// </summary>
    public enum APIErrors : int
    {
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_INVALID_NAME = 123,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_HANDLE = 6,
        ERROR_IO_PENDING = 997
    }

    #endregion Enumerations
}
