/*
 * Listens for presses of one of five function keys by binding the key's system interrupt to an
 * event on a background thread, and raises KeyClick with the key number on each press. A
 * constructor fixes the key and its interrupt id, and listen starts the thread. The stop method
 * sets a flag that the thread checks after each wait of at most one second. The finalizer calls
 * stop if stop was not already called.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace selmeria.uc7400
{
    public class KeyPad
    {
        /// <summary>
        /// Wait return values from the platform API; the listener compares against 0, the value of
        /// WAIT_OBJECT_0.
        /// </summary>
        [Flags]
        internal enum APIConstants : uint
        {
            WAIT_OBJECT_0 = 0x00000000,
            WAIT_ABANDONED = 0x00000080,
            WAIT_ABANDONED_0 = 0x00000080,
            WAIT_FAILED = 0xFFFFFFFF,
            INFINITE = 0xFFFFFFFF,
        }

        internal const int INVALID_HANDLE_VALUE = -1;
        internal const uint OPEN_EXISTING = 3;
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        internal const uint CreateAccess = GENERIC_READ | GENERIC_WRITE;
        internal const uint ERROR_IO_PENDING = 997;
        /// <summary>
        /// Interrupt ids for keys 1 to 5; the constructors compute the same values as key number
        /// plus 49.
        /// </summary>
        internal const uint KEY1 = 50;
        internal const uint KEY2 = 51;
        internal const uint KEY3 = 52;
        internal const uint KEY4 = 53;
        internal const uint KEY5 = 54;

        /// <summary>
        /// Handlers for KeyClick, invoked on the listener thread.
        /// </summary>
        private KeyClickEventHandler m_KeyClick;
        /// <summary>
        /// Key number from 1 to 5; nSysIntr holds the matching interrupt id from 50 to 54.
        /// </summary>
        public int nKeyNo;
        public uint nSysIntr;
        /// <summary>
        /// Event bound to the interrupt; it is created, waited on and closed by the listener
        /// thread.
        /// </summary>
        private IntPtr hEvent;
        private System.Threading.Thread trdKeypadlisten;
        private System.Threading.ManualResetEvent _exitThreadEvent;
        /// <summary>
        /// Set by stop and cleared by listen; the listener loop exits once it reads true.
        /// </summary>
        private bool bStop;
        
        /// <summary>
        /// Platform calls into coredll.dll, the Windows CE core library.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition,
				 uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int CloseHandle(IntPtr hObject);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead,
			out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead,
			ref int lpNumberOfBytesRead, IntPtr lpOverlapped);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode,
			IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize,
			ref int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, int bManualReset,
			int bInitialState, string lpName);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool SetEvent(IntPtr hEvent);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool InterruptInitialize(uint idInt, IntPtr hEvent, IntPtr pvData, uint cbData);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void InterruptDone(uint idInt);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void InterruptDisable(uint idInt);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void Sleep(uint dwMilliseconds);

        public event KeyClickEventHandler KeyClick
        {
            // Synchronized accessors lock the instance, so subscribing from several threads does
            // not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_KeyClick += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_KeyClick -= value;
            }
        }
        public KeyPad(int KeyNo)
        {
            // Out-of-range numbers leave nKeyNo and nSysIntr at zero without throwing, unlike the
            // string constructor.
            if ((KeyNo >= 1) & (KeyNo <= 5))
            {
                nKeyNo = KeyNo;
                // For example, key 3 gives interrupt id 52.
                nSysIntr = (uint)(KeyNo + 49);    // Starting id 50
            }
            _exitThreadEvent = new System.Threading.ManualResetEvent(false);
            bStop = false;
        }
        public KeyPad(string sFunKey)
        {
            int nKeyNo = 0;
            // Only the exact, case-sensitive names "F1" to "F5" are accepted; a null name throws
            // at the first Equals call.
            if (sFunKey.Equals("F1")) { nKeyNo = 1; }
            if (sFunKey.Equals("F2")) { nKeyNo = 2; }
            if (sFunKey.Equals("F3")) { nKeyNo = 3; }
            if (sFunKey.Equals("F4")) { nKeyNo = 4; }
            if (sFunKey.Equals("F5")) { nKeyNo = 5; }
            if ((nKeyNo >= 1) & (nKeyNo <= 5))
            {
                this.nKeyNo = nKeyNo;
                nSysIntr = (uint)(nKeyNo + 49);    // Starting id 50
            }
            else
            {
                throw (new System.Exception("Invalid Function Key"));
            }
            _exitThreadEvent = new System.Threading.ManualResetEvent(false);
            bStop = false;
        }
        ~KeyPad()
        {
            try
            {
                    // Setting the stop flag lets a running listener leave its loop after its
                    // current wait.
                    if (!bStop)
                    {
                        this.stop();
                    }
                    trdKeypadlisten = null;
            }
            catch (System.Exception ex) { System.Console.WriteLine(ex.Message); }
        }
        protected virtual void OnKeyClick(int e)
        {
            // Passes the key number, not an event-args object, to each handler.
            if (m_KeyClick != null) { m_KeyClick(this, e); }
        }
        void ThreadTask()
        {
            // Auto-reset event, initially unsignalled, so each wake resets it for the next press.
            hEvent = CreateEvent(System.IntPtr.Zero, System.Convert.ToInt32(false), System.Convert.ToInt32(false), null);
            // The interrupt id must be bound to the event before waiting. If binding fails, the
            // exception is raised on the listener thread, which prints it and closes the event.
            try
            {
            if (InterruptInitialize(nSysIntr, hEvent, System.IntPtr.Zero, 0))
            {
                do
                {
                    // The one-second timeout lets the loop notice bStop without a key press; a
                    // timeout returns nonzero and the loop simply goes round again.
                    if (WaitForSingleObject(hEvent, 1000) == 0)
                    {
                        OnKeyClick(this.nKeyNo);
                        // Unmasks the interrupt for the next press.
                        InterruptDone(nSysIntr);
                    }
                } while (!bStop);
                // Runs only after a normal stop, releasing the interrupt before the event is
                // closed.
                InterruptDisable(nSysIntr);
            }
            else { throw (new System.Exception("InterruptInitialize fail! (" + nSysIntr.ToString() + ")")); }
            }
            catch (System.Exception ex) { System.Console.WriteLine(ex.Message); }
            // A zero handle means CreateEvent failed, so there is nothing to close.
            if (hEvent.ToInt32() != 0) { CloseHandle(hEvent); }
        }
        /// <summary>
        /// Each call starts a new listener thread for the same interrupt id. A stopped listener
        /// ends its last wait first, and the new one runs until stop() is called again.
        /// </summary>
        public void listen()
        {
            // Joining makes the old thread disable the interrupt and close its event before the
            // new thread overwrites hEvent and binds the same id again.
            if (bStop && trdKeypadlisten != null) { trdKeypadlisten.Join(); }
            bStop = false;
            trdKeypadlisten = new System.Threading.Thread(ThreadTask);
            trdKeypadlisten.Priority = System.Threading.ThreadPriority.Normal;
            trdKeypadlisten.Start();
        }
        public void stop()
        {
            // The listener sees the flag after its current wait, up to one second later; stop
            // itself does not wait for the thread.
            _exitThreadEvent.Set();
            bStop = true;
        }
    }
}
