/*
 * Reads digital inputs through a driver at a device path, either one port as an int or all ports
 * packed into one byte. Nothing is cached between calls: each static method opens its own alvinia
 * handle, makes a single control request, closes the handle and reports failure through a sentinel
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.v460
{
    public class DigitalInput
    {
        public DigitalInput()
        {

        }

        public static int Get(int index)
        {
            // Because the uint reading is cast to int, a driver value of 0xFFFFFFFF is
            // indistinguishable from this failure value.
            int ret = -1;

            alvinia dev = new alvinia("\\\\.\\DIODev");
            if (dev.Open())
            {
                int byteRet = 0;
                uint data = 0;

                alvinia._DIO dio = new alvinia._DIO();
                int dio_size = Marshal.SizeOf(dio);
                dio.port = index;

                // The unmanaged copy of the struct is what the driver reads; it is released after
                // the request on both the failure and success paths.
                IntPtr dio_buff = Marshal.AllocHGlobal(dio_size);
                Marshal.StructureToPtr(dio, dio_buff, false);

                // The driver writes four bytes into data; a failed call closes the device and
                // returns -1 here.
                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DIN, dio_buff, dio_size, ref data, 4, ref byteRet, IntPtr.Zero) == false)
                {
                    dev.Close();
                    Marshal.FreeHGlobal(dio_buff);
                    return ret;
                }

                dev.Close();
                Marshal.FreeHGlobal(dio_buff);
                dev = null;

                return (int)data;
            }
            else
            {
                dev = null;
                return ret;
            }
        }

        public static byte GetAll()
        {
            // Stays 0 on failure, so a failed read matches a reading with every input low.
            byte data = 0;

            alvinia dev = new alvinia("\\\\.\\DIODev");
            if (dev.Open())
            {
                byte input = 0;
                if (dev.IoControl(alvinia.IOCTL_GET_DIN_ALL, ref input, ref data) == false)
                {
                    dev.Close();
                    dev = null;
                    return 0;
                }

                dev.Close();
                dev = null;

                return data;
            }
            else
            {
                dev = null;
                return 0;
            }
        }
    }
}
