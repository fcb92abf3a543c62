/*
 * Reads and sets the real-time clock through the "RTC1:" device, exchanging a SYSTEMTIME structure
 * with the driver through unmanaged memory; each call opens and closes the device itself.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.da66x
{
    public class RTC
    {
        public RTC()
        {
        }

        public static alvinia.SYSTEMTIME getRTC()
        {
            alvinia dev = new alvinia("RTC1:");
            alvinia.SYSTEMTIME stime = new alvinia.SYSTEMTIME();

            if (dev.Open())
            {
                int ret = 0;
                int SystemTimeSize = Marshal.SizeOf(stime);
                IntPtr pSystemTime = Marshal.AllocHGlobal(SystemTimeSize);
                Marshal.StructureToPtr(stime, pSystemTime, false);

                // The same buffer serves as input and output, so the driver overwrites the zeroed
                // structure with the current time.
                dev.DeviceIoControl(alvinia.IOCTL_RTC_GET, pSystemTime, SystemTimeSize, pSystemTime, SystemTimeSize, ref ret, IntPtr.Zero);
                dev.Close();
                alvinia.SYSTEMTIME stPara = (alvinia.SYSTEMTIME)Marshal.PtrToStructure(pSystemTime, typeof(alvinia.SYSTEMTIME));
                Marshal.FreeHGlobal(pSystemTime);
                return stPara;
            }
            // If the device cannot be opened, the zero-filled structure is returned.
            return stime;
        }

        public static bool setRTC(IntPtr lpSystemTime)
        {
            alvinia dev = new alvinia("RTC1:");
            int ret = 0;
            // The pointer must hold a SYSTEMTIME; it is read here only to learn its size, and the
            // caller keeps ownership of that memory.
            alvinia.SYSTEMTIME stPara = (alvinia.SYSTEMTIME)Marshal.PtrToStructure(lpSystemTime, typeof(alvinia.SYSTEMTIME));
            int SystemTimeSize = Marshal.SizeOf(stPara);
            if (dev.Open())
            {
                dev.DeviceIoControl(alvinia.IOCTL_RTC_SET, lpSystemTime, SystemTimeSize, lpSystemTime, SystemTimeSize, ref ret, IntPtr.Zero);
                dev.Close();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
