/*
 * Static wrappers send I/O control codes to two device drivers: one holds a four-bit LED mask, the
 * other reads digital inputs and reads or sets digital outputs by channel. Every call builds its
 * own mxdevice, opens it, issues one control code and closes it, so no handle or state is kept
 * between calls. Per-channel requests pack the channel, and for writes the level, into an
 * mxdevice._DIO struct copied to unmanaged memory, which is freed on both the success and failure
 * paths. Errors come back as -1, 0 or false depending on the method, not as exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.da710
{
    /// <summary>
    /// Holds no state; both members are static and talk to the LED driver path.
    /// </summary>
    public class ProgrammableLED
    {
        public ProgrammableLED()
        {
        }

        /// <summary>
        /// Get LED Status, (to get each channel, mask the integer)
        /// </summary>
        public static uint Get()
        {
            // A new device object is built on every call; nothing is cached between calls.
            mxdevice dev = new mxdevice(@"\\.\LEDDev");
            uint data2 = 0;
            // When the device cannot be opened the method returns 0, the same value as a mask with
            // every LED bit clear, so a caller cannot tell the two apart.
            if (dev.Open() == true)
            {
                uint data = 0;

                // No input is sent (input size 0); the driver writes up to 4 bytes into data2, and
                // that mask is returned as it was left, e.g. 0x5 has bits 0 and 2 set.
                dev.IoControl(mxdevice.IOCTL_GET_DEBUG_LED, ref data, 0, ref data2, 4);

                dev.Close();

                dev = null;
                return data2;
            }
            else
            {
                dev = null;
                return 0;
            }
        }

        /// <summary>
        /// Set LED Status for each LED Channel
        /// </summary>
        /// <param name="value">LED bit mask, Range : 0 ~ 15</param>
        /// <returns>true: successful  false: failed</returns>
        public static bool Set(uint value)
        {
            mxdevice dev = new mxdevice(@"\\.\LEDDev");
            // Four channel bits give the range 0 to 15, so larger values are rejected before the
            // device is opened: 16 (binary 10000) returns false, while 9 (1001) goes through.
            if (value > 15)
            {
                dev = null;
                return false;
            }
            if (dev.Open() == true)
            {
                uint RetSize = 0;

                // value is passed by reference as the 4-byte input buffer; true is returned once
                // the device opened, whatever this call itself reports.
                dev.IoControl(mxdevice.IOCTL_SET_DEBUG_LED, ref value, 4, ref RetSize, 4);

                dev.Close();

                dev = null;
                return true;
            }
            else
            {
                dev = null;
                return false;
            }
        }
    }

    /// <summary>
    /// All members are static; each call opens DIODev, does one request and closes it again.
    /// </summary>
    public class DigitalInput
    {
        public DigitalInput()
        {
        }

        /// <summary>
        /// Get the digital input value
        /// </summary>
        /// <param name="index">Digital Input Channel Index, Range:0 ~ 3</param>
        /// <returns>-1 : Error, 0 : Low Level, 1 : High Level</returns>
        public static int Get(int index)
        {
            mxdevice dev = new mxdevice(@"\\.\DIODev");
            // An index outside 0 to 3 returns -1 without opening the device, the same value a
            // driver failure gives.
            if (index < 0 || index > 3)
            {
                dev = null;
                return -1;
            }
            if (dev.Open() == true)
            {
                int rlen = 0;
                uint data = 0;
                mxdevice._DIO dio = new mxdevice._DIO();
                // The marshalled size of _DIO is used both to allocate the unmanaged buffer and as
                // the input length given to the driver.
                int size = Marshal.SizeOf(dio);
                dio.port = index;
                IntPtr pt = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, pt, false);

                //execute io control call
                dev.DeviceIoControl(mxdevice.IOCTL_GET_DIN, pt, size, ref data, 4, ref rlen, System.IntPtr.Zero);
                // A false result closes the device and frees the buffer before returning -1; on
                // success the 4-byte output is cast to int and returned as the driver wrote it.
                if (dev.DeviceIoControl(mxdevice.IOCTL_GET_DIN, pt, size, ref data, 4, ref rlen, System.IntPtr.Zero) == false)
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pt);
                    return -1;
                }

                //close device
                dev.Close();
                Marshal.FreeHGlobal(pt);
                dev = null;

                return (int)data;
            }
            else
            {
                dev = null;
                return -1;
            }

        }

        /// <summary>
        /// Get All of digital input value in one byte
        /// </summary>
        public static byte GetAll()
        {
            mxdevice dev = new mxdevice(@"\\.\DIODev");
            if (dev.Open() == true)
            {
                byte inData = 0;
                byte outData = 0;
                // One byte goes in and one comes back; a failed call returns 0, which reads the
                // same as a byte with every input low.
                if (dev.IoControl(mxdevice.IOCTL_GET_DIN_ALL, ref inData, ref outData) == false)
                {
                    dev.Close();
                    dev = null;
                    return 0;
                }

                //close device
                dev.Close();
                dev = null;

                return outData;
            }
            else
            {
                dev = null;
                return 0;
            }
        }
    }

    public class DigitalOutput
    {
        public DigitalOutput()
        {
        }

        /// <summary>
        /// Get the digital output value
        /// </summary>
        /// <param name="index">Digital Output Channel Index, Range:0 ~ 3</param>
        /// <returns>-1 : Error, 0 : Low Level, 1 : High Level</returns>
        public static int Get(int index)
        {
            mxdevice dev = new mxdevice(@"\\.\DIODev");
            // The output channels share the 0 to 3 range with the inputs and are checked before
            // the device is opened.
            if (index < 0 || index > 3)
            {
                dev = null;
                return -1;
            }
            if (dev.Open() == true)
            {
                int rlen = 0;
                uint data = 0;
                mxdevice._DIO dio = new mxdevice._DIO();
                int size = Marshal.SizeOf(dio);
                dio.port = index;
                IntPtr pt = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, pt, false);

                //execute io control call
                dev.DeviceIoControl(mxdevice.IOCTL_GET_DOUT, pt, size, ref data, 4, ref rlen, System.IntPtr.Zero);
                if (dev.DeviceIoControl(mxdevice.IOCTL_GET_DOUT, pt, size, ref data, 4, ref rlen, System.IntPtr.Zero) == false)
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pt);
                    return -1;
                }

                //close device
                dev.Close();
                Marshal.FreeHGlobal(pt);

                dev = null;
                return (int)data;
            }
            else
            {
                dev = null;
                return -1;
            }

        }

        /// <summary>
        /// Set the digital output value
        /// </summary>
        /// <param name="index">Digital Output Channel Index, Range:0 ~ 3</param>
        /// <param name="value">Output Value (0 or 1)</param>
        /// <returns>true: successful  false: failed</returns>
        public static bool Set(int index, int value)
        {
            mxdevice dev = new mxdevice(@"\\.\DIODev");
            if (index < 0 || index > 3)
            {
                dev = null;
                return false;
            }
            // Only 0 and 1 are accepted as levels, e.g. Set(2, 5) returns false without touching
            // the device.
            if (value != 0 && value != 1)
            {
                dev = null;
                return false;
            }
            if (dev.Open() == true)
            {
                int rlen = 0;
                mxdevice._DIO dio = new mxdevice._DIO();
                int size = Marshal.SizeOf(dio);
                dio.port = index;
                // Unlike the reads, the struct carries the requested level into the driver, and no
                // output buffer is passed.
                dio.data = value;
                IntPtr pt = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(dio, pt, false);

                //execute io control call
                if (dev.DeviceIoControl(mxdevice.IOCTL_SET_DOUT, pt, size, IntPtr.Zero, 0, ref rlen, System.IntPtr.Zero) == false)
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pt);
                    return false;
                }

                //close device
                dev.Close();
                Marshal.FreeHGlobal(pt);
                // Only a successful write waits 100 ms before returning true; a failed write
                // returns at once.
                System.Threading.Thread.Sleep(100);

                dev = null;
                return true;
            }
            else
            {
                dev = null;
                return false;
            }
        }
    }
}
