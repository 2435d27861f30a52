/*
 * Wraps the Win32 serial-port, event and wait functions for both desktop Windows and Windows CE.
 * Each internal wrapper reads FullFramework and calls the matching kernel32.dll or coredll.dll
 * import with the same arguments, then turns the integer BOOL result into a bool, where nonzero
 * means true. No state is kept: CreateFile and CreateEvent hand back handles that callers pass to
 * the other wrappers and finally to CloseHandle. The CE branch of SetEvent, ResetEvent and
 * PulseEvent goes through EventModify with an EventFlags code, and WaitForSingleObject returns the
 * raw wait status instead of a bool.
 */
namespace Serial
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds no fields, only constants and static methods.
    /// </summary>
    public class CommAPI
    {
        /// <summary>
        /// CreateFile signals failure with this value, not IntPtr.Zero, so callers check the
        /// returned handle against -1.
        /// </summary>
        internal const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Combined with GENERIC_WRITE in CreateFile to open the port for both reading and writing.
        /// </summary>
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Returns the raw status because more than two outcomes matter: 0 when the object is
        /// signaled, 0x102 on timeout, and -1 (0xFFFFFFFF read as an int) on failure. Passing
        /// 0xFFFFFFFF as dwMilliseconds waits with no limit.
        /// </summary>
        internal static int WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds)
        {
            int result;
            if (FullFramework)
            {
                result = WinWaitForSingleObject(hHandle, dwMilliseconds);
            }
            else
            {
                result = CEWaitForSingleObject(hHandle, dwMilliseconds);
            }
            return result;
        }

        /// <summary>
        /// Each function has a pair of imports with the same entry point, one from coredll.dll for
        /// CE and one from kernel32.dll for the desktop. The wrapper calls only the one that
        /// matches FullFramework.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="WaitForSingleObject", SetLastError=true)]
        private static extern int CEWaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", EntryPoint="WaitForSingleObject", SetLastError=true)]
        private static extern int WinWaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        /// <summary>
        /// Leaves the event signaled until it is reset; an auto-reset event stays signaled only
        /// until one waiter is released.
        /// </summary>
        internal static bool SetEvent(IntPtr hEvent)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinSetEvent(hEvent));
            }
            else
            {
                flag = Convert.ToBoolean(CEEventModify(hEvent, (uint)EventFlags.EVENT_SET));
            }
            return flag;
        }

        /// <summary>
        /// CE exposes set, reset and pulse through this single export, and the function argument is
        /// the EventFlags code that picks the operation.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="EventModify", SetLastError=true)]
        private static extern int CEEventModify(IntPtr hEvent, uint function);
        /// <summary>
        /// Returns the event to unsignaled so that later waits block again; this matters only for
        /// manual-reset events.
        /// </summary>
        internal static bool ResetEvent(IntPtr hEvent)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinResetEvent(hEvent));
            }
            else
            {
                flag = Convert.ToBoolean(CEEventModify(hEvent, (uint)EventFlags.EVENT_RESET));
            }
            return flag;
        }
        /// <summary>
        /// Signals the event and resets it at once, which releases only threads that are already
        /// waiting. A thread that starts waiting afterwards still blocks.
        /// </summary>
        internal static bool PulseEvent(IntPtr hEvent)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinPulseEvent(hEvent));
            }
            else
            {
                flag = Convert.ToBoolean(CEEventModify(hEvent, (uint)EventFlags.EVENT_PULSE));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="SetEvent", SetLastError=true)]
        private static extern int WinSetEvent(IntPtr hEvent);
        [DllImport("kernel32.dll", EntryPoint="ResetEvent", SetLastError=true)]
        private static extern int WinResetEvent(IntPtr hEvent);
        [DllImport("kernel32.dll", EntryPoint="PulseEvent", SetLastError=true)]
        private static extern int WinPulseEvent(IntPtr hEvent);
        [DllImport("coredll.dll", EntryPoint="CreateEvent", SetLastError=true)]
        private static extern IntPtr CECreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, string lpName);
        /// <summary>
        /// The bool arguments become 1 or 0 as Win32 BOOLs, and a null lpName creates an unnamed
        /// event. A manual-reset event stays signaled until ResetEvent, while an auto-reset event
        /// clears itself after releasing one waiter. Failure returns IntPtr.Zero, not
        /// INVALID_HANDLE_VALUE.
        /// </summary>
        internal static IntPtr CreateEvent(bool bManualReset, bool bInitialState, string lpName)
        {
            IntPtr handle;
            if (FullFramework)
            {
                handle = WinCreateEvent(IntPtr.Zero, Convert.ToInt32(bManualReset), Convert.ToInt32(bInitialState), lpName);
            }
            else
            {
                handle = CECreateEvent(IntPtr.Zero, Convert.ToInt32(bManualReset), Convert.ToInt32(bInitialState), lpName);
            }
            return handle;
        }

        [DllImport("kernel32.dll", EntryPoint="CreateEvent", SetLastError=true)]
        private static extern IntPtr WinCreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, string lpName);

        [DllImport("coredll.dll", EntryPoint="EscapeCommFunction", SetLastError=true)]
        private static extern int CEEscapeCommFunction(IntPtr hFile, uint dwFunc);
        /// <summary>
        /// The CommEscapes value is cast straight to the Win32 function code, so its members must
        /// carry the API's numeric values.
        /// </summary>
        internal static bool EscapeCommFunction(IntPtr hPort, CommEscapes escape)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinEscapeCommFunction(hPort, (uint) escape));
            }
            else
            {
                flag = Convert.ToBoolean(CEEscapeCommFunction(hPort, (uint) escape));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="EscapeCommFunction", SetLastError=true)]
        private static extern int WinEscapeCommFunction(IntPtr hFile, uint dwFunc);
        [DllImport("coredll.dll", EntryPoint="SetCommTimeouts", SetLastError=true)]
        private static extern int CESetCommTimeouts(IntPtr hFile, CommTimeouts timeouts);
        /// <summary>
        /// Sets how long ReadFile and WriteFile block on this handle. CreateFile opens the port
        /// without overlapped I/O, so these timeouts are the only limit on how long those calls
        /// wait.
        /// </summary>
        internal static bool SetCommTimeouts(IntPtr hPort, CommTimeouts timeouts)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinSetCommTimeouts(hPort, timeouts));
            }
            else
            {
                flag = Convert.ToBoolean(CESetCommTimeouts(hPort, timeouts));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="SetCommTimeouts", SetLastError=true)]
        private static extern int WinSetCommTimeouts(IntPtr hFile, CommTimeouts timeouts);
        [DllImport("coredll.dll", EntryPoint="GetCommState", SetLastError=true)]
        private static extern int CEGetCommState(IntPtr hFile, DCB dcb);
        /// <summary>
        /// Reads the port's current baud rate, framing and flow-control settings into dcb.
        /// SetCommState replaces all of them at once, so reading first lets a caller change only
        /// some fields.
        /// </summary>
        internal static bool GetCommState(IntPtr hPort, DCB dcb)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinGetCommState(hPort, dcb));
            }
            else
            {
                flag = Convert.ToBoolean(CEGetCommState(hPort, dcb));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="GetCommState", SetLastError=true)]
        private static extern int WinGetCommState(IntPtr hFile, DCB dcb);
        [DllImport("coredll.dll", EntryPoint="SetCommState", SetLastError=true)]
        private static extern int CESetCommState(IntPtr hFile, DCB dcb);
        /// <summary>
        /// Applies every field of dcb together, so a dcb that is only partly filled overwrites
        /// settings the caller did not mean to change.
        /// </summary>
        internal static bool SetCommState(IntPtr hPort, DCB dcb)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinSetCommState(hPort, dcb));
            }
            else
            {
                flag = Convert.ToBoolean(CESetCommState(hPort, dcb));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="SetCommState", SetLastError=true)]
        private static extern int WinSetCommState(IntPtr hFile, DCB dcb);
        [DllImport("coredll.dll", EntryPoint="SetupComm", SetLastError=true)]
        private static extern int CESetupComm(IntPtr hFile, uint dwInQueue, uint dwOutQueue);
        /// <summary>
        /// Asks the driver for input and output buffers of the given byte sizes; the driver may
        /// choose other sizes.
        /// </summary>
        internal static bool SetupComm(IntPtr hPort, uint dwInQueue, uint dwOutQueue)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinSetupComm(hPort, dwInQueue, dwOutQueue));
            }
            else
            {
                flag = Convert.ToBoolean(CESetupComm(hPort, dwInQueue, dwOutQueue));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="SetupComm", SetLastError=true)]
        private static extern int WinSetupComm(IntPtr hFile, uint dwInQueue, uint dwOutQueue);
        [DllImport("coredll.dll", EntryPoint="CloseHandle", SetLastError=true)]
        private static extern int CECloseHandle(IntPtr hObject);
        /// <summary>
        /// Closes any handle from CreateFile or CreateEvent, despite the parameter name. The handle
        /// must not be used after this returns true.
        /// </summary>
        internal static bool CloseHandle(IntPtr hPort)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinCloseHandle(hPort));
            }
            else
            {
                flag = Convert.ToBoolean(CECloseHandle(hPort));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="CloseHandle", SetLastError=true)]
        private static extern int WinCloseHandle(IntPtr hObject);
        [DllImport("coredll.dll", EntryPoint="CreateFileW", SetLastError=true)]
        private static extern IntPtr CECreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        /// <summary>
        /// fileName names the port device. On failure the result is INVALID_HANDLE_VALUE, and
        /// because the imports set SetLastError, Marshal.GetLastWin32Error gives the cause.
        /// </summary>
        internal static IntPtr CreateFile(string fileName)
        {
            uint dwDesiredAccess = GENERIC_READ | GENERIC_WRITE;
            IntPtr handle;
            if (FullFramework)
            {
                // Share mode 0 blocks any second opener. OPEN_EXISTING makes a missing port fail
                // instead of being created. Flags 0 means no overlapped I/O.
                handle = WinCreateFileW(fileName, dwDesiredAccess, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            }
            else
            {
                handle = CECreateFileW(fileName, dwDesiredAccess, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            }
            return handle;
        }

        [DllImport("kernel32.dll", EntryPoint="WriteFile", SetLastError=true)]
        private static extern int WinWriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint="WriteFile", SetLastError=true)]
        private static extern int CEWriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);
        /// <summary>
        /// With no overlapped structure, the call blocks until the bytes are queued or the write
        /// timeout ends. It can return true with cbWritten below cbToWrite when the timeout cuts
        /// the write short, so callers compare the two.
        /// </summary>
        internal static bool WriteFile(IntPtr hPort, byte[] buffer, uint cbToWrite, ref int cbWritten)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinWriteFile(hPort, buffer, cbToWrite, ref cbWritten, IntPtr.Zero));
            }
            else
            {
                flag = Convert.ToBoolean(CEWriteFile(hPort, buffer, cbToWrite, ref cbWritten, IntPtr.Zero));
            }
            return flag;
        }

        /// <summary>
        /// Blocks under the read timeouts set through SetCommTimeouts. A true result with cbRead at
        /// 0 means the timeout passed with no data, not an error. buffer must hold at least
        /// cbToRead bytes.
        /// </summary>
        internal static bool ReadFile(IntPtr hPort, byte[] buffer, uint cbToRead, ref int cbRead)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinReadFile(hPort, buffer, cbToRead, ref cbRead, IntPtr.Zero));
            }
            else
            {
                flag = Convert.ToBoolean(CEReadFile(hPort, buffer, cbToRead, ref cbRead, IntPtr.Zero));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="ReadFile", SetLastError=true)]
        private static extern int WinReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, ref int lpNumberOfBytesRead, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint="ReadFile", SetLastError=true)]
        private static extern int CEReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, ref int lpNumberOfBytesRead, IntPtr lpOverlapped);
        /// <summary>
        /// Chooses which events WaitCommEvent waits for; a zero mask selects none.
        /// </summary>
        internal static bool SetCommMask(IntPtr hPort, CommEventFlags dwEvtMask)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinSetCommMask(hPort, dwEvtMask));
            }
            else
            {
                flag = Convert.ToBoolean(CESetCommMask(hPort, dwEvtMask));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="SetCommMask", SetLastError=true)]
        private static extern int WinSetCommMask(IntPtr handle, CommEventFlags dwEvtMask);
        [DllImport("coredll.dll", EntryPoint="SetCommMask", SetLastError=true)]
        private static extern int CESetCommMask(IntPtr handle, CommEventFlags dwEvtMask);
        /// <summary>
        /// Depending on the flags, discards data still in the driver's input or output buffer, or
        /// aborts reads and writes in progress.
        /// </summary>
        internal static bool PurgeComm(IntPtr hPort, PurgeCommFlags dwFlags)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinPurgeComm(hPort, dwFlags));
            }
            else
            {
                flag = Convert.ToBoolean(CEPurgeComm(hPort, dwFlags));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="PurgeComm", SetLastError=true)]
        private static extern int WinPurgeComm(IntPtr handle, PurgeCommFlags dwFlags);
        [DllImport("coredll.dll", EntryPoint="PurgeComm", SetLastError=true)]
        private static extern int CEPurgeComm(IntPtr handle, PurgeCommFlags dwFlags);
        /// <summary>
        /// Fills lpModemStat with the modem line bits, such as CTS, DSR, RING and carrier detect.
        /// </summary>
        internal static bool GetCommModemStatus(IntPtr hPort, ref uint lpModemStat)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinGetCommModemStatus(hPort, ref lpModemStat));
            }
            else
            {
                flag = Convert.ToBoolean(CEGetCommModemStatus(hPort, ref lpModemStat));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="GetCommModemStatus")]
        private static extern int WinGetCommModemStatus(IntPtr hFile, ref uint lpModemStat);
        [DllImport("coredll.dll", EntryPoint="GetCommModemStatus", SetLastError=true)]
        private static extern int CEGetCommModemStatus(IntPtr hFile, ref uint lpModemStat);
        /// <summary>
        /// Writes the port's error bits into flags and its queue counts into stat, then clears the
        /// error state. When the DCB asks to abort on error, reads and writes keep failing until
        /// this runs.
        /// </summary>
        internal static bool ClearCommError(IntPtr hPort, ref CommErrorFlags flags, CommStat stat)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinClearCommError(hPort, ref flags, stat));
            }
            else
            {
                flag = Convert.ToBoolean(CEClearCommError(hPort, ref flags, stat));
            }
            return flag;
        }

        [DllImport("kernel32.dll", EntryPoint="ClearCommError", SetLastError=true)]
        private static extern int WinClearCommError(IntPtr hFile, ref CommErrorFlags lpErrors, CommStat lpStat);
        [DllImport("coredll.dll", EntryPoint="ClearCommError", SetLastError=true)]
        private static extern int CEClearCommError(IntPtr hFile, ref CommErrorFlags lpErrors, CommStat lpStat);
        [DllImport("kernel32.dll", EntryPoint="WaitCommEvent", SetLastError=true)]
        private static extern int WinWaitCommEvent(IntPtr hFile, ref CommEventFlags lpEvtMask, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint="WaitCommEvent", SetLastError=true)]
        private static extern int CEWaitCommEvent(IntPtr hFile, ref CommEventFlags lpEvtMask, IntPtr lpOverlapped);
        /// <summary>
        /// With no overlapped structure, the calling thread blocks until one of the events chosen
        /// with SetCommMask occurs. flags then holds the events that fired.
        /// </summary>
        internal static bool WaitCommEvent(IntPtr hPort, ref CommEventFlags flags)
        {
            bool flag;
            if (FullFramework)
            {
                flag = Convert.ToBoolean(WinWaitCommEvent(hPort, ref flags, IntPtr.Zero));
            }
            else
            {
                flag = Convert.ToBoolean(CEWaitCommEvent(hPort, ref flags, IntPtr.Zero));
            }
            return flag;
        }

        /// <summary>
        /// CharSet.Unicode makes the string marshal as UTF-16 to match the W entry point.
        /// CECreateFileW needs no such setting because CE marshals strings as Unicode.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="CreateFileW", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern IntPtr WinCreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// True on every platform but Windows CE, which takes the coredll.dll path.
        /// </summary>
        internal static bool FullFramework
        {
            get
            {
                // Read again on each wrapper call. The platform does not change while the program
                // runs, so every call takes the same branch.
                return (Environment.OSVersion.Platform != PlatformID.WinCE);
            }
        }
    }
}
