using System;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

namespace selmeria.da66x
{
    public class KeyPad
    {
        #region CESYSGEN IOCTL

        internal const Int32 INVALID_HANDLE_VALUE = -1;
        internal const uint OPEN_EXISTING = 3;
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        internal const uint CreateAccess = (GENERIC_READ | GENERIC_WRITE);
        internal const uint ERROR_IO_PENDING = 997;

        #endregion

        #region Defines

        internal const uint KEY1 = 50;
        internal const uint KEY2 = 51;
        internal const uint KEY3 = 52;
        internal const uint KEY4 = 53;

        #endregion

        #region Event Handlers

        private KeyClickEventHandler KeyClickEvent;

        public event KeyClickEventHandler KeyClick
        {
            // The add and remove accessors lock on this instance, so subscribers can change while
            // the listener thread is running.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { KeyClickEvent += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { KeyClickEvent -= value; }
        }
        #endregion

        /// <summary>
        /// Constructor of KeyPad by using key number
        /// </summary>

        public KeyPad(int KeyNo)
        {
            // Keys 1 to 4 map to system interrupts 50 to 53, matching KEY1 to KEY4. For example,
            // key 3 maps to 52. Any other number leaves both fields at zero and throws nothing.
            if (KeyNo >= 1 & KeyNo <= 4)
            {
                this.nKeyNo = KeyNo;
                this.nSysIntr = (uint)(KeyNo + 49);
            }

            _exitThreadEvent = new ManualResetEvent(false);
            bStop = false;
        }

        /// <summary>
        /// Constructor of KeyPad by using function key name
        /// </summary>
        
        public KeyPad(string sFunKey)
        {
            // Name matching ignores case, so "menu" and "Menu" both select key 1. An unknown name
            // throws, so a constructed instance always has a valid key.
            Int32 iKey = 0;
            if (sFunKey.ToUpper().Equals("MENU"))
            {
                iKey = 1;
            }
            if (sFunKey.ToUpper().Equals("SEL"))
            {
                iKey = 2;
            }
            if (sFunKey.ToUpper().Equals("DOWN"))
            {
                iKey = 3;
            }
            if (sFunKey.ToUpper().Equals("UP"))
            {
                iKey = 4;
            }

            if (iKey >= 1 & iKey <= 4)
            {
                this.nKeyNo = iKey;
                this.nSysIntr = (uint)(iKey + 49);
            }
            else
            {
                throw new Exception("Invalid Function Key");
            }

            _exitThreadEvent = new ManualResetEvent(false);
            bStop = false;
        }

        //Destructor of this class
        ~KeyPad() 
        {
            try
            {
                // If the listener was never stopped, the finalizer asks it to stop so the loop can
                // end.
                if (bStop == false) { stop(); }
                trdKeypadlisten = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        protected virtual void OnKeyClick(int e)
        {
            // Handlers run on the listener thread, not on the thread that called listen.
            if (KeyClickEvent != null)
                KeyClickEvent(this, e);
        }


        private void ThreadTask()
        {
            // An auto-reset event, which is not manual reset and starts unsignalled. Each wait
            // that succeeds consumes one interrupt signal.
            hEvent = CECreateEvent(IntPtr.Zero, Convert.ToInt32(false), Convert.ToInt32(false), null);

            // Binds the key's system interrupt to the event. If binding fails, the exception is
            // raised on the listener thread, which prints it and closes the event.
            try
            {
                if (CEInterruptInitialize(nSysIntr, hEvent, IntPtr.Zero, 0))
                {
                    do
                    {
                        // A one-second timeout lets the loop re-check bStop, so stop takes effect
                        // within about a second. A return value of 0 means the event was signalled;
                        // InterruptDone then unmasks the interrupt for the next press.
                        if (CEWaitForSingleObject(hEvent, 1000) == 0)
                        {
                            OnKeyClick(nKeyNo);
                            CEInterruptDone(nSysIntr);
                        }
                    } while (bStop == false);
                    // Releases the interrupt binding once the loop ends, before the event handle is
                    // closed.
                    CEInterruptDisable(nSysIntr);
                }
                else
                    throw new Exception("InterruptInitialize fail! (" + nSysIntr.ToString() + ")");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


            // The handle is closed only if the event was actually created.
            if (hEvent.ToInt32() != 0)
            {
                CECloseHandle(hEvent);
            }
        }


        /// <summary>
        /// Start listening the event of the key be clicked
        /// </summary>
        public void listen()
        {
            // Each call creates a new thread waiting on the same interrupt. A stopped listener
            // ends its last wait first, and the new one runs until stop is called again.
            if (bStop && trdKeypadlisten != null)
                trdKeypadlisten.Join();
            bStop = false;
            trdKeypadlisten = new Thread(new ThreadStart(ThreadTask));
            trdKeypadlisten.Priority = ThreadPriority.Normal;
            trdKeypadlisten.Start();
        }

        /// <summary>
        /// Stop listen the event of the key be clicked
        /// </summary>
        public void stop()
        {
            // Setting bStop is what ends the loop; the listener polls it between waits.
            _exitThreadEvent.Set();
            bStop = true;
        }
        public int nKeyNo;                                  //key number assigned by selmeria for distinquish 4 keys
        public UInt32 nSysIntr;                             //system interrupt
        private IntPtr hEvent;                              //system event for listen the event of interrupt
        private Thread trdKeypadlisten;                     //thread of listen the event of interrupt
        private ManualResetEvent _exitThreadEvent;          //determine whether end listen function
        private Boolean bStop;                              //determine whether stop listen function

        #region API
        [Flags]
        internal enum APIConstants : uint
        {
            WAIT_OBJECT_0 = 0x00000000,
            WAIT_ABANDONED   = 0x00000080,
            WAIT_ABANDONED_0 = 0x00000080, 
            WAIT_FAILED      = 0xFFFFFFFF,
            INFINITE         = 0xFFFFFFFF,
        }
        #endregion

        #region coredll.dll API
        [DllImport("coredll.dll", EntryPoint = "CreateFileW", SetLastError = true)]
        private static extern IntPtr CECreateFileW(
            string lpFileName,
            uint dwDesiredAccess, 
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes, 
            IntPtr hTemplateFile);

        [DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]		
        private static extern int CECloseHandle(IntPtr hObject);
 
        [DllImport("coredll.dll", EntryPoint = "WriteFile", SetLastError = true)]		
        private static extern Int32 CEWriteFile(IntPtr hFile, Byte[] lpBuffer,
            Int32 nNumberOfBytesToRead, out Int32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("coredll.dll", EntryPoint = "ReadFile", SetLastError = true)]		
        private static extern Int32 CEReadFile(IntPtr hFile, Byte[] lpBuffer,
            Int32 nNumberOfBytesToRead,    ref Int32 lpNumberOfBytesRead, IntPtr lpOverlapped);
      
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        public static extern Boolean DeviceIoControl(IntPtr hDevice, UInt32 dwIoControlCode,
            IntPtr lpInBuffer, Int32 nInBufferSize, IntPtr lpOutBuffer,
            Int32 nOutBufferSize, ref Int32 lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("coredll.dll", EntryPoint = "CreateEvent", SetLastError = true)]
        private static extern IntPtr CECreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, String lpName);

        [DllImport("coredll.dll", EntryPoint = "SetEvent", SetLastError = true)]
        private static extern Boolean CESetEvent(IntPtr hEvent);

        [DllImport("coredll.dll", EntryPoint = "InterruptInitialize", SetLastError = true)]
        private static extern Boolean CEInterruptInitialize(UInt32 idInt, IntPtr hEvent, IntPtr pvData, UInt32 cbData);

        [DllImport("coredll.dll", EntryPoint = "InterruptDone", SetLastError = true)]
        private static extern void CEInterruptDone(UInt32 idInt);

        [DllImport("coredll.dll", EntryPoint = "InterruptDisable", SetLastError = true)]
        private static extern void CEInterruptDisable(UInt32 idInt);

        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern int CEWaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("coredll.dll", EntryPoint = "Sleep", SetLastError = true)]		
        private static extern void CESleep(uint dwMilliseconds);
    #endregion
    }
    public delegate void KeyClickEventHandler(object sender, int e);                //delegate definition of key click event
}
