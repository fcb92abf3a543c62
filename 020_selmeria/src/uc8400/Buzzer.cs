using System.Threading;
using System;

namespace selmeria.uc8400
{
	/// <summary>Buzzer control device</summary>
	public class Buzzer : IBuzzer
	{
        private mxdevice dev = null;

		/// <summary>
		/// Buzzer constructor
		/// </summary>
		public Buzzer()
		{
            // This shares the device name used by Watchdog.
            dev = new mxdevice("UCS1:");
		}

		~Buzzer()
		{
            dev = null;
		}

		/**
         * @Description	Open the Buzzer control device
         * @Param		none      
         * @Retval		true	success
         * @Retval		false	fail
		 */  
        public override bool Open()
		{
			// Open Buzzer Control device
            return dev.Open();
		}

		/**
         * @Description	close the Buzzer control device
         * @Param		none      
         * @Retval		none
		 */  
        public override void Close()
		{
			// Close Buzzer Control device
            if (dev.isOpen() == true)   dev.Close();
		}

		/**
         * @Description	Sound the Buzzer for the given time
         * @Param		time	duration in milliseconds
         * @Retval		true	success
         * @Retval		false	fail
		 */  
		public override bool Beep(int time)
		{
			if (dev.isOpen() == true)
			{
				// Turn ON Buzzer
				dev.IoControl(mxdevice.IOCTL_BUZZER_ON, IntPtr.Zero);

				// Blocks the calling thread for time milliseconds while the buzzer sounds.
				Thread.Sleep(time);

				// Turn OFF Buzzer
                dev.IoControl(mxdevice.IOCTL_BUZZER_OFF, IntPtr.Zero);

			    // True reflects only that the device was open; the on and off results do not
			    // change it.
			    return true;
			}

			return false;
		}
	}
}
