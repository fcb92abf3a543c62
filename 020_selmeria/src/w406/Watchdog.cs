/*
 * Drives the watchdog on "UCS1:" with one alvinia object kept for the instance's life. start opens
 * the device and sends nRefresh as four bytes, so it must come before refresh. refresh writes a
 * 4-byte 1, and stop sends the stop code and closes the handle.
 */
using System;

namespace selmeria.w406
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
            UInt32 cbBytesReturned = 0;
            UInt32 data = 1;
            return dev.IoControl(alvinia.IOCTL_REFRESH_WDG, ref data, 4, ref cbBytesReturned, 4);
        }

        public bool stop()
        {
            bool value = dev.IoControl(alvinia.IOCTL_STOP_WDG);
            dev.Close();
            return value;
        }
    }
}
