/*
 * Turns the buzzer on or off by opening "UCS1:", sending one control code with no buffer and
 * closing again. Both methods return true unconditionally.
 */
using System;

namespace selmeria.ia26x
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
