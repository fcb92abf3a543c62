/*
 * Controls the watchdog on the "UCS1:" device: start opens and arms it with nRefresh, refresh
 * pings it without buffers, stop disarms and closes it, and the finalizer closes the device if it
 * is still open.
 */
namespace selmeria.v460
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
            if (dev.isOpen())
                dev.Close();
            dev = null;
        }

        public bool start(uint nRefresh)
        {
            dev.Open();
            uint nRet = 0;
            return dev.IoControl(alvinia.IOCTL_START_WDG, ref nRefresh, 4, ref nRet, 4);
        }
        public bool refresh()
        {
            return dev.IoControl(alvinia.IOCTL_REFRESH_WDG);
        }
        public bool stop()
        {
            bool ret = dev.IoControl(alvinia.IOCTL_STOP_WDG);
            dev.Close();
            return ret;
        }
    }
}
