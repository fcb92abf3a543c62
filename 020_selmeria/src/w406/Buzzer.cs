/*
 * Switches the buzzer on and off through the "UCS1:" device, which each call opens and closes on
 * its own, so on and off need no shared instance; both calls return true.
 */
using System;

namespace selmeria.w406
{
    public class Buzzer
    {
        public Buzzer()
        {
        }
        public static bool BeepOn()
        {
            alvinia dev = new alvinia("UCS1:");
            dev.Open();
            dev.IoControl(alvinia.IOCTL_BUZZER_ON, IntPtr.Zero);
            dev.Close();
            return true;
        }
        public static bool BeepOff()
        {
            alvinia dev = new alvinia("UCS1:");
            dev.Open();
            dev.IoControl(alvinia.IOCTL_BUZZER_OFF, IntPtr.Zero);
            dev.Close();
            return true;
        }
    }
}
