/*
 * Fulfils the watchdog interface without issuing any driver call: Open and Refresh just return
 * true, and Close drops the WDGDev device object.
 */
namespace selmeria.v2416
{
    public class watchdog : SELMERIA.IWatchdog
    {
        mxdevice dev;
        public watchdog()
        {
            dev = new mxdevice(@"\\.\WDGDev");
        }

        ~watchdog()
        {
            dev = null;
        }

        public override bool Open(int time)
        {
            return true;
        }

        public override void Close()
        {
            dev = null;
        }
		
		public override bool Refresh()
        {
            return true;
        }
    }
}
