/*
 * Reads and sets digital outputs 0 to 3 on "DIO1:". Bad arguments are rejected before the device
 * is opened. An _DIO structure is then exchanged through one unmanaged buffer used for both input
 * and output, and the handle is closed before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.w406
{
    public class DigitalOutput
    {
        public DigitalOutput()
        {
        }

        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");

            // An index outside 0 to 3 gives -1 without opening the device. An open or call failure
            // also gives -1.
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
                // The result overwrites the input in the same buffer, so it is read before
                // FreeHGlobal.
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
        /// value must be 0 or 1; for example, Set(1, 1) sends port = 1, data = 1. Returns true only
        /// if the control call succeeds; a bad argument, open failure or failed call gives false.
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
