/*
 * Reads and writes the real-time clock on "RTC1:" by passing an alvinia.SYSTEMTIME through
 * DeviceIoControl, with one buffer serving as both input and output.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.uc7400
{
    public class RTC
    {
        public RTC()
        {
        }

        public static alvinia.SYSTEMTIME getRTC()
        {
            alvinia dev = new alvinia("RTC1:");
            alvinia.SYSTEMTIME systime = new alvinia.SYSTEMTIME();

            if (dev.Open())
            {
                Int32 dwBytesReturned = 0;

                // systime is marshalled only to size and fill the buffer. The reading is taken
                // back from that same buffer after the call. If Open fails, the untouched systime
                // is returned instead.
                int size = Marshal.SizeOf(systime);
                IntPtr pt = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(systime, pt, false);
                dev.DeviceIoControl(alvinia.IOCTL_RTC_GET, pt, size, pt, size, ref dwBytesReturned, IntPtr.Zero);
                dev.Close();
                alvinia.SYSTEMTIME result = (alvinia.SYSTEMTIME)Marshal.PtrToStructure(pt, typeof(alvinia.SYSTEMTIME));
                Marshal.FreeHGlobal(pt);
                return result;
            }

            return systime;
        }

        /// <summary>
        /// lpSystemTime must point to a SYSTEMTIME owned by the caller. It is read here only to get
        /// the size and is handed to the driver unchanged. Returns true once the device has opened.
        /// </summary>
        public static bool setRTC(IntPtr lpSystemTime)
        {
            alvinia dev = new alvinia("RTC1:");
            Int32 dwBytesReturned = 0;
            alvinia.SYSTEMTIME systime = (alvinia.SYSTEMTIME)Marshal.PtrToStructure(lpSystemTime, typeof(alvinia.SYSTEMTIME));
            int size = Marshal.SizeOf(systime);

            if (dev.Open())
            {
                dev.DeviceIoControl(alvinia.IOCTL_RTC_SET, lpSystemTime, size, lpSystemTime, size, ref dwBytesReturned, IntPtr.Zero);
                dev.Close();
                return true;
            }

            return false;
        }
    }
}
