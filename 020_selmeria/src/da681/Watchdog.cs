/*
 * Drives a hardware watchdog on the "UCS1:" device held for the object's lifetime: start opens the
 * device and arms it, refresh sends a fixed value of 1 to keep it alive, and stop disarms and
 * closes it.
 */
namespace selmeria.da681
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
            uint para1 = 1;
            uint para2 = 1;
            return dev.IoControl(alvinia.IOCTL_REFRESH_WDG, ref para1, 4, ref para2, 4);
        }
        public bool stop()
        {
            bool ret = dev.IoControl(alvinia.IOCTL_STOP_WDG);
            dev.Close();
            return ret;
        }
    }
}
