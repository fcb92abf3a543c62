/*
 * Sounds the buzzer at a given frequency for a given time by passing an MXBeep block through
 * unmanaged memory to the "PIO1:" device.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.da66x
{
    public class Buzzer
    {
        public Buzzer()
        {
        }

        public static bool Beep(uint hz, uint milli_seconds)
        {
            alvinia dev = new alvinia("PIO1:");
            alvinia.MXBeep para = new alvinia.MXBeep();

            para.nHz = hz;
            para.nMilliSeconds = milli_seconds;

            IntPtr paraPtr = Marshal.AllocHGlobal(Marshal.SizeOf(para));
            Marshal.StructureToPtr(para, paraPtr, false);

            dev.Open();
            dev.IoControl(alvinia.IOCTL_GPIO_BEEP_ON, paraPtr);
            dev.Close();
            Marshal.FreeHGlobal(paraPtr);
            // Returns true in every case.
            return true;
        }
    }
}
