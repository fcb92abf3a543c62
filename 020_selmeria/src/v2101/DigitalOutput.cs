/*
 * Reads and sets the digital outputs 0 to 3 on "DIO1:". Arguments are checked before the device is
 * opened. An _DIO structure then travels in one unmanaged buffer used for both input and output,
 * and the handle is closed before each return.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.v2101
{
    public class DigitalOutput
    {
        public DigitalOutput()
        {
        }

        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");

            // An index outside 0 to 3 returns -1 without touching the device. -1 is also the
            // result after an open or control-call failure.
            if (index < 0 || index > 3)
            {
                dev = null;
                return -1;
            }

            if (dev.Open())
            {
                Int32 dwBytesReturned = 0;
                alvinia._DIO dout;
                dout.port = 0;
                dout.data = 0;

                int size = Marshal.SizeOf(dout);
                IntPtr pBout = Marshal.AllocHGlobal(size);
                dout.port = index;
                Marshal.StructureToPtr(dout, pBout, false);
                // The driver rewrites the buffer in place, so it is read back before being freed.
                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DOUT, pBout, size, pBout, size, ref dwBytesReturned, IntPtr.Zero))
                {
                    alvinia._DIO result = (alvinia._DIO)Marshal.PtrToStructure(pBout, typeof(alvinia._DIO));
                    dev.Close();
                    Marshal.FreeHGlobal(pBout);
                    dev = null;

                    return result.data;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pBout);
                    return -1;
                }
            }

            dev = null;
            return -1;
        }

        /// <summary>
        /// value must be 0 or 1; for example, Set(2, 0) sends port = 2, data = 0. The result is
        /// true only when the control call succeeds, and false for a bad argument, an open failure
        /// or a failed call.
        /// </summary>
        public static bool Set(int index, int value)
        {
            alvinia dev = new alvinia("DIO1:");

            if (index < 0 || index > 3)
            {
                dev = null;
                return false;
            }

            if (value != 0 && value != 1)
            {
                dev = null;
                return false;
            }

            if (dev.Open())
            {
                Int32 dwBytesReturned = 0;
                alvinia._DIO dout;
                dout.port = 0;
                dout.data = 0;

                int size = Marshal.SizeOf(dout);
                IntPtr pBout = Marshal.AllocHGlobal(size);
                dout.port = index;
                dout.data = value;

                Marshal.StructureToPtr(dout, pBout, false);
                if (dev.DeviceIoControl(alvinia.IOCTL_SET_DOUT, pBout, size, pBout, size, ref dwBytesReturned, IntPtr.Zero))
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pBout);
                    dev = null;

                    return true;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pBout);
                    return false;
                }
            }

            dev = null;
            return false;
        }
    }
}
