/*
 * Turns the buzzer on or off with separate calls; each opens the "UCS1:" device, sends the on or
 * off control code without a buffer, closes it and returns true.
 */
using System;

namespace selmeria.uc712x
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
