/*
 * Reads the digital inputs of "DIO1:", one channel at a time through an _DIO structure or all at
 * once as one byte. Each call opens and closes its own handle.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.v2101
{
    public class DigitalInput
    {
        public DigitalInput()
        {
        }

        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");

            // Only indexes 0 to 2 are accepted. Any other index returns -1 before the device is
            // opened.
            if (index < 0 || index > 2)
            {
                dev = null;
                return -1;
            }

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
                // The same unmanaged buffer carries the port in and the result out. For example,
                // Get(1) sends port = 1, data = 0 and returns the data field the driver wrote
                // back, or -1 if the call fails.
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
        /// Returns the byte the driver wrote into wInput. Failure also gives 0, so it reads the
        /// same as all inputs low.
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
