/*
 * Arms, refreshes and disarms the watchdog on the "UCS1:" device; start opens the device kept in
 * dev and must precede refresh and stop, and stop closes it.
 */
namespace selmeria.v481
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
