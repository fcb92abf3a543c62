/*
 * Provides a watchdog and four-channel digital input and output for one board. The watchdog keeps
 * its "UCS1:" device open from start to stop. Each digital call opens "DIO1:", exchanges a _DIO
 * port/data pair or a byte with the driver, and closes the device before returning. Channel
 * indexes run from 0 to 3, and out-of-range input is rejected before any device call.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.v2401
{
    public class Watchdog
    {
        private alvinia dev;

        public Watchdog()
        {
            dev = new alvinia("UCS1:");
        }

        ~Watchdog()
        {
            dev = null;
        }

        /// <summary>
        /// Must be called before refresh and stop, since it opens the device they use; nRefresh is
        /// passed as a 4-byte input.
        /// </summary>
        public bool start(uint nRefresh)
        {
            dev.Open();
            uint nRet = 0;
            return dev.IoControl(alvinia.IOCTL_START_WDG, ref nRefresh, 4, ref nRet, 4);
        }
        public bool refresh()
        {
            // Sends the refresh code with no input or output buffer.
            return dev.IoControl(alvinia.IOCTL_REFRESH_WDG);
        }
        public bool stop()
        {
            bool ret = dev.IoControl(alvinia.IOCTL_STOP_WDG);
            dev.Close();
            return ret;
        }
    }

    public class DigitalInput
    {
        public DigitalInput()
        {
        }

        /// <summary>
        /// Returns the value the driver writes back for input channel index, or -1 for an index
        /// outside 0 to 3, a failed open or a failed control call.
        /// </summary>
        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");
            // The device object is created before this check but is not opened, so a bad index
            // costs no device access.
            if ((index < 0) || (index > 3))
            {
                dev = null;
                return -1;
            }
            if (dev.Open())
            {
                int ret = 0;
                alvinia._DIO dioPara = new alvinia._DIO();
                int dioParaSize = Marshal.SizeOf(dioPara);
                dioPara.port = index;
                IntPtr pDioPara = Marshal.AllocHGlobal(dioParaSize);
                Marshal.StructureToPtr(dioPara, pDioPara, false);

                // The port number is sent in and the value comes back in the same buffer. On
                // failure the device is closed and -1 returned.
                if (!dev.DeviceIoControl(alvinia.IOCTL_GET_DIN, pDioPara, dioParaSize, pDioPara, dioParaSize, ref ret, IntPtr.Zero))
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pDioPara);
                    return -1;
                }

                alvinia._DIO diodata = (alvinia._DIO)Marshal.PtrToStructure(pDioPara, typeof(alvinia._DIO));
                dev.Close();
                Marshal.FreeHGlobal(pDioPara);
                dev = null;
                return diodata.data;
            }
            dev = null;
            return -1;
        }
        /// <summary>
        /// Reads all inputs as one byte in a single call. Returns 0 when the device cannot be
        /// opened or the call fails, and otherwise the byte the driver stored in data.
        /// </summary>
        public static byte GetAll()
        {
            alvinia dev = new alvinia("DIO1:");
            if (dev.Open())
            {
                byte ret = 0;
                byte data = 0;
                if (!dev.IoControl(alvinia.IOCTL_GET_DIN_ALL, ref ret, ref data))
                {
                    dev.Close();
                    dev = null;
                    return 0;
                }
                dev.Close();
                dev = null;
                return data;
            }
            dev = null;
            return 0;
        }
    }
    public class DigitalOutput
    {
        public DigitalOutput()
        {
        }

        /// <summary>
        /// Reads back the current state of output channel index through the same port-in, data-out
        /// buffer as the input read; -1 marks a bad index or a device failure.
        /// </summary>
        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");
            if ((index < 0) || (index > 3))
            {
                dev = null;
                return -1;
            }
            if (dev.Open())
            {
                int ret = 0;
                alvinia._DIO dioPara = new alvinia._DIO();
                int dioParaSize = Marshal.SizeOf(dioPara);
                dioPara.port = index;
                IntPtr pDioPara = Marshal.AllocHGlobal(dioParaSize);
                Marshal.StructureToPtr(dioPara, pDioPara, false);

                if (!dev.DeviceIoControl(alvinia.IOCTL_GET_DOUT, pDioPara, dioParaSize, pDioPara, dioParaSize, ref ret, IntPtr.Zero))
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pDioPara);
                    return -1;
                }

                alvinia._DIO diodata = (alvinia._DIO)Marshal.PtrToStructure(pDioPara, typeof(alvinia._DIO));
                dev.Close();
                Marshal.FreeHGlobal(pDioPara);
                dev = null;
                return diodata.data;
            }
            dev = null;
            return -1;
        }

        /// <summary>
        /// Drives output channel index, 0 to 3, to value, which must be 0 or 1; anything else
        /// returns false before the device is opened. For example, Set(2, 1) sends port 2 with data
        /// 1.
        /// </summary>
        public static bool Set(int index, int value)
        {
            alvinia dev = new alvinia("DIO1:");
            if ((index < 0) || (index > 3))
            {
                dev = null;
                return false;
            }
            if ((value != 0) && (value != 1))
            {
                dev = null;
                return false;
            }
            if (dev.Open())
            {
                int ret = 0;
                alvinia._DIO dioPara = new alvinia._DIO();
                int dioParaSize = Marshal.SizeOf(dioPara);
                dioPara.port = index;
                dioPara.data = value;
                IntPtr pDioPara = Marshal.AllocHGlobal(dioParaSize);
                Marshal.StructureToPtr(dioPara, pDioPara, false);

                // True is returned only when the device opens and this control call succeeds.
                if (!dev.DeviceIoControl(alvinia.IOCTL_SET_DOUT, pDioPara, dioParaSize, pDioPara, dioParaSize, ref ret, IntPtr.Zero))
                {
                    dev.Close();
                    Marshal.FreeHGlobal(pDioPara);
                    return false;
                }
                dev.Close();
                Marshal.FreeHGlobal(pDioPara);
                dev = null;
                return true;
            }
            dev = null;
            return false;
        }
    }
}
