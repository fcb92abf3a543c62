/*
 * Reads back and drives digital output ports 0 to 7 through the same driver device as the input
 * code. Both methods validate their arguments before opening the device, so out-of-range input
 * returns a failure with no driver call. A valid call packs the port and, for Set, the value into
 * an alvinia._DIO in unmanaged memory and sends one control request. It then closes the device and
 * frees the buffer before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.v460
{
    public class DigitalOutput
    {
        public DigitalOutput()
        {

        }

        public static int Get(int index)
        {
            int ret = -1;
            alvinia dev = new alvinia("\\\\.\\DIODev");

            // Ports 0 to 7 are accepted; an index of 8 or -1 returns -1 without touching the
            // device.
            if (index < 0 || index > 7)
            {
                dev = null;
                return ret;
            }

            if (dev.Open())
            {
                int byteRet = 0;
                uint data = 0;

                alvinia._DIO dio = new alvinia._DIO();
                int dio_size = Marshal.SizeOf(dio);
                dio.port = index;

                // Marshal.StructureToPtr needs unmanaged memory sized to the struct; fDeleteOld is
                // false since the fresh buffer holds nothing to release.
                IntPtr dio_buff = Marshal.AllocHGlobal(dio_size);
                Marshal.StructureToPtr(dio, dio_buff, false);

                // The driver writes four bytes into data; a failed call closes the device and
                // returns -1 here.
                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DOUT, dio_buff, dio_size, ref data, 4, ref byteRet, IntPtr.Zero) == false)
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

        public static Boolean Set(int index, int value)
        {
            alvinia dev = new alvinia("\\\\.\\DIODev");
            if (index < 0 || index > 7)
            {
                dev = null;
                return false;
            }

            // Only 0 and 1 are valid states; any other value, such as 2, fails before the open.
            if (value != 0 && value != 1)
            {
                dev = null;
                return false;
            }

            if (dev.Open())
            {
                int byteRet = 0;
                alvinia._DIO dio = new alvinia._DIO();
                int dio_size = Marshal.SizeOf(dio);
                dio.port = index;
                dio.data = value;

                IntPtr dio_buff = Marshal.AllocHGlobal(dio_size);
                Marshal.StructureToPtr(dio, dio_buff, false);

                // This call sends the port and value only and expects no output buffer; a false
                // result closes the device and returns.
                if (dev.DeviceIoControl(alvinia.IOCTL_SET_DOUT, dio_buff, dio_size, IntPtr.Zero, 0, ref byteRet, IntPtr.Zero) == false)
                {
                    dev.Close();
                    Marshal.FreeHGlobal(dio_buff);
                    return false;
                }

                // True means only that the driver accepted the request; the line is not read back
                // here.
                dev.Close();
                Marshal.FreeHGlobal(dio_buff);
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
