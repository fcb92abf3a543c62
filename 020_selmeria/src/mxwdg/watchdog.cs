/*
 * Watchdog backend holding a device built on its path. Open and refresh report success without
 * sending requests, and close drops the device reference.
 */
namespace selmeria.mxwdg
{
    public class watchdog : IWatchdog
    {
        private mxdevice dev;
        public watchdog()
        {
            dev = new mxdevice("\\\\.\\WDGDev");
        }

        ~watchdog()
        {
            dev = null;
        }

        public override bool mxwdg_open(int time)
        {
            return true;
        }

        public override void mxwdg_close()
        {
            dev = null;
        }

        public override bool mxwdg_refresh() 
        {
            return true;
        }
    }
}
