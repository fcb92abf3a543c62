using System;
using System.Runtime.InteropServices;

namespace selmeria.v2420
{
    /// <summary>
    /// This class is designated to control watchdog of V2420 embedded computer.
    /// 
    /// * Open(int time) - Simple watchdog open
    /// * Refresh - Refresh timer of watchdog
    /// * Close – Close watchdog device
    /// 
    /// </summary>
    public class watchdog:SELMERIA.IWatchdog
    {
        /// <summary>
        /// Holds only the device path set in the constructor. No method below sends a request
        /// through it.
        /// </summary>
        private alvinia dev;

        /// <summary>
        /// Only the path is stored here. No handle is opened, and Open below doesn't open one
        /// either.
        /// </summary>
        public watchdog()
        {
           dev = new alvinia("\\\\.\\WDGDev");
        }

        ~watchdog() {
            dev = null;
        }

        /// <summary>
        /// Open watchdog device.
        /// <param name="time">watchdog timer count (not used).</param>
        /// </summary>
        /// <returns> Always return true</returns>
        public override bool Open(int time)
        {
            // The timer count is ignored and no device is contacted. Callers get success without
            // any timer being started.
            return true;
        }

        /// <summary>
        /// Close watchdog device
        /// </summary>
        public override void Close()
        {
            // Dropping the reference is all Close does. No device call is made.
            dev = null;
        }

        /// <summary>
        /// Refresh watchdog timer
        /// </summary>
        /// <returns> Always return true</returns>
        public override bool Refresh()
        {
            // Returns true without contacting the device, so a refresh loop never sees a failure.
            return true;
        }
    }

    /// <summary>
    /// Each call opens the DIO device by path, sends one request and closes it again. No handle is
    /// kept between calls.
    /// </summary>
    public class DigitalInput
    {
        public DigitalInput()
        {
            
        }

        /// <summary>
        /// This function will return the DI value of specific DI port (from 0 to 6). 
        /// </summary>
        /// <param name="index">To specify DI port, index from 0 to 6</param>
        /// <returns> it will return the DI value of specific DI port (0 or 1). If the port can not read, it will return -1.</returns>
        public static int Get(int index)
        {
            alvinia _v2420 = new alvinia(@"\\.\DIODev");

            // Valid ports are 0 to 6. The same -1 is returned for a bad index and for a device
            // failure.
            if (index < 0 || index > 6)
            {
                _v2420 = null;
                return -1;
            }

            if (_v2420.Open())
            {
                int retSize = 0;
                uint outputBuffer = 0;
                // The driver takes the port number in a _DIO structure copied to unmanaged memory.
                // The 4-byte outputBuffer receives the reading.
                alvinia._DIO dio = new alvinia._DIO();
                int size = Marshal.SizeOf(dio);

                dio.port = index;

                IntPtr inputData = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, inputData, false);

                _v2420.DeviceIoControl(alvinia.IOCTL_GET_DIN, inputData, size, ref outputBuffer, 4, ref retSize, IntPtr.Zero);

                if (!_v2420.DeviceIoControl(alvinia.IOCTL_GET_DIN, inputData, size, ref outputBuffer, 4, ref retSize, IntPtr.Zero))
                {
                    _v2420.Close();
                    Marshal.FreeHGlobal(inputData);
                    return -1;
                }

                _v2420.Close();

                // Memory from AllocHGlobal is not reclaimed by the garbage collector and must be
                // freed here.
                Marshal.FreeHGlobal(inputData);
                _v2420 = null;

                // The 32-bit driver result is returned unchanged. The documented values are 0 or
                // 1.
                return (int)outputBuffer;
            }
            else
            {
                _v2420 = null;
                return -1;
            }
        
        }


        /// <summary>
        /// This function will return the all DI value. 
        /// </summary>
        /// <returns> it will return the all DI value of specific DI port (0 or 1).</returns>
        /// <remarks> We suggest that you always use this function to get all DI values for good performance.</remarks>
        public static byte GetAll()
        {
            // All inputs come back in one byte from a single request, avoiding an open and close
            // per port as in Get.
            alvinia _v2420=new alvinia(@"\\.\DIODev");

            if (_v2420.Open())
            {
                byte inputBuffer = 0;
                byte outputBuffer = 0;

                if (!_v2420.IoControl(alvinia.IOCTL_GET_DIN_ALL, ref inputBuffer, ref outputBuffer))
                {
                    _v2420.Close();
                    _v2420 = null;
                    // A failed read returns 0, which looks the same as all inputs low.
                    return 0;
                }

                _v2420.Close();
                _v2420 = null;

                return outputBuffer;
            }
            else
            {
                _v2420 = null;
                return 0;
            }
        }
    }

    /// <summary>
    /// Same open, request, close pattern as DigitalInput, for ports 0 and 1.
    /// </summary>
    public class DigitalOutput
    {
        public DigitalOutput()
        {

        }

        /// <summary>
        /// This function will return the DO value of specific DO port (from 0 to 1). 
        /// </summary>
        /// <param name="index">To specify DO port, index from 0 to 1</param>
        /// <returns> it will return the DO value of specific DO port (0 or 1).</returns>
        public static int Get(int index)
        {
            alvinia _v2420 = new alvinia(@"\\.\DIODev");

            // Only DO ports 0 and 1 are accepted. The same -1 is returned for a bad index and for
            // a device failure.
            if (index < 0 || index > 1)
            {
                _v2420 = null;
                return -1;
            }

            if (_v2420.Open())
            {
                int retSize = 0;
                uint outputBuffer = 0;
                alvinia._DIO dio = new alvinia._DIO();
                int size = Marshal.SizeOf(dio);

                dio.port = index;

                IntPtr inputData = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, inputData, false);

                _v2420.DeviceIoControl(alvinia.IOCTL_GET_DOUT, inputData, size, ref outputBuffer, 4, ref retSize, IntPtr.Zero);

                if (!_v2420.DeviceIoControl(alvinia.IOCTL_GET_DOUT, inputData, size, ref outputBuffer, 4, ref retSize, IntPtr.Zero))
                {
                    _v2420.Close();
                    Marshal.FreeHGlobal(inputData);
                    return -1;
                }

                _v2420.Close();
                

                Marshal.FreeHGlobal(inputData);
                _v2420 = null;

                return (int)outputBuffer;
            }
            else
            {
                _v2420 = null;
                return -1;
            }
        }
        
        /// <summary>
        /// This function will enable you to set value of specific DO port (from 0 to 1). 
        /// </summary>
        /// <param name="index">To specify DO port, index from 0 to 1</param>
        /// <param name="value">The DO value will be specified(only 0 or 1).</param>
        /// <returns>Returns true if the function succeeds; otherwise, returns false.</returns>
        public static bool Set(int index, int value)
        {
            alvinia _v2420=new alvinia(@"\\.\DIODev");

            if (index<0 || index>1) 
            {
                _v2420 = null;
                return false;
            }

            // Both index and value are checked before the device is opened, so bad arguments never
            // reach the driver.
            if (value!=0 && value!=1)
            {
                _v2420 = null;
                return false;
            }

            if (_v2420.Open())
            {
                int retSize = 0;
                alvinia._DIO dio = new alvinia._DIO();
                int size = Marshal.SizeOf(dio);

                dio.port = index;
                // Port and value travel together in one _DIO structure. The set request has no
                // output buffer.
                dio.data = value;

                IntPtr inputBuffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, inputBuffer, false);

                if (!_v2420.DeviceIoControl(alvinia.IOCTL_SET_DOUT, inputBuffer, size, IntPtr.Zero, 0, ref retSize, IntPtr.Zero))
                {
                    _v2420.Close();
                    Marshal.FreeHGlobal(inputBuffer);
                    return false;
                }

                _v2420.Close();

                Marshal.FreeHGlobal(inputBuffer);
                // Every successful write waits 100 ms, so setting both outputs back to back takes
                // at least 200 ms.
                System.Threading.Thread.Sleep(100);

                _v2420 = null;

                return true;
            }
            else
            {
                _v2420 = null;
                return false;
            }
        }
    }
}
