/*
 * Reads digital inputs on "DIO1:", a single channel through an _DIO structure or every channel as
 * one byte. Each call opens and closes its own handle.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.w406
{
    public class DigitalInput
    {
        public DigitalInput()
        {
        }

        /// <summary>
        /// index goes straight into the port field. One unmanaged buffer is both input and output,
        /// and the driver's data field is read back from it. For example, Get(0) returns that
        /// field, or -1 if the open or the call fails.
        /// </summary>
        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");
            if (dev.Open())
            {
                Int32 dwBytesReturned = 0;
                alvinia._DIO din;
                din.port = 0;
                din.data = 0;

                int size = Marshal.SizeOf(din);
                IntPtr pBin = Marshal.AllocHGlobal(size);
                din.port = index;
                Marshal.StructureToPtr(din, pBin, false);
                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DIN, pBin, size, pBin, size, ref dwBytesReturned, IntPtr.Zero))
                {
                    alvinia._DIO result = (alvinia._DIO)Marshal.PtrToStructure(pBin, typeof(alvinia._DIO));
                    dev.Close();
                    Marshal.FreeHGlobal(pBin);
                    dev = null;

                    return result.data;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pBin);
                    return -1;
                }
            }

            dev = null;
            return -1;
        }

        /// <summary>
        /// Returns wInput as the driver filled it. Failure also returns 0, which matches a reading
        /// with every input low.
        /// </summary>
        public static byte GetAll()
        {
            alvinia dev = new alvinia("DIO1:");
            if (dev.Open())
            {
                byte IN = 0;
                byte wInput = 0x00;

                if (dev.IoControl(alvinia.IOCTL_GET_DIN_ALL, ref IN, ref wInput) == false)
                {
                    dev.Close();
                    dev = null;
                    return 0;
                }
                else
                {
                    dev.Close();
                    dev = null;
                    return wInput;
                }

            }

            dev = null;
            return 0;
        }
    }
}
