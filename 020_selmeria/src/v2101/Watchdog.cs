/*
 * Runs the watchdog on "UCS1:" through one alvinia object held for the instance's life. start
 * opens the device and sends nRefresh as four bytes, so it must precede refresh. refresh sends its
 * code with no buffer, and stop sends the stop code and closes.
 */
using System;

namespace selmeria.v2101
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

        public bool start(UInt32 nRefresh)
        {
            dev.Open();
            UInt32 cbBytesReturned = 0;
            return dev.IoControl(alvinia.IOCTL_START_WDG, ref nRefresh, 4, ref cbBytesReturned, 4);
        }

        public bool refresh()
        {
            return dev.IoControl(alvinia.IOCTL_REFRESH_WDG);
        }

        public bool stop()
        {
            bool value = dev.IoControl(alvinia.IOCTL_STOP_WDG);
            dev.Close();
            return value;
        }
    }
}
