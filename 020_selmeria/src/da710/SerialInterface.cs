using Microsoft.Win32;

namespace selmeria.da710
{
    /// <summary>
    /// This class is designated to control serial port of DA-710 uc module. Support:
    /// 
    /// * Change serial port's interface.
    /// 
    /// </summary>
    public class SerialInterface
    {
        /// <summary>
        /// The byte value is sent to the driver as is and also stored as a DWORD in the registry,
        /// so both must agree on the numbering.
        /// </summary>
        public enum SerialMode : byte
        {
            RS232_MODE = 0,					///< RS-232
            RS485_2WIRE_MODE = 1,			///< RS-485 2-Wire
            RS422_MODE = 2,					///< RS-422
            RS485_4WIRE_MODE = 3			///< RS-485 4-Wire
        }

        public SerialInterface()
        {
        }

        ~SerialInterface()
        {
        }

        /// <summary>
        /// Change serial port's interface.
        /// </summary>
        /// <param name="COMPortNumber">COM port number is 1~4</param>
        /// <param name="mode">specific port's transfer interface</param>
        public static bool SetComPortInterface(uint COMPortNumber, SerialMode mode)
        {
            string s = string.Format(@"\\.\COM{0:D}", COMPortNumber);
            string comPortStr = string.Format("COM{0:D}", COMPortNumber);
		    // The mode change goes to the COM port's own device as a one-byte request, so the port
		    // must be openable at that moment.
		    alvinia mdev = new alvinia(s);
		    byte m = (byte) mode;

            if ( !mdev.Open()) 
            {
                return false;
            }

            bool result = mdev.IoControl(alvinia.SELMERIA_SET_OP_MODE, ref m);
		
			// Close device
            mdev.Close();
            
            // The registry is updated only after the driver accepts the change. The same value is
            // written under both the 1180 and 1380 keys.
            if (result)
            {
               RegistryKey com_info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM\1180", true);
               com_info.SetValue(comPortStr, (uint)mode, RegistryValueKind.DWord);
               com_info.Close();

               com_info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM\1380", true);
               com_info.SetValue(comPortStr, (uint)mode, RegistryValueKind.DWord);
               com_info.Close();
               
               // Flush writes both changes to disk before reporting success.
               Registry.LocalMachine.Flush();
               return true;            
            }
            
            else
            {
                return false;
            }
        }

        /// <summary>
        /// To get serial port's interface.
        /// </summary>
        /// <param name="COMPortNumber">COM port number is 1~4</param>
        /// <returns>
        /// returns SerialMode.RS232_MODE(0):RS-232	interface. 
        /// returns SerialMode.RS485_2WIRE_MODE(1):RS-485 2-Wire interface. 
        /// returns SerialMode.RS422_MODE(2):RS-422	interface. 
        /// returns SerialMode.RS485_4WIRE_MODE(3):RS-485 4-Wire interface.
        /// </returns>
        public static SerialMode GetComPortInterface(uint COMPortNumber)
        {
            string s = string.Format(@"\\.\COM{0:D}",COMPortNumber);
            uint mode = 0;            
            alvinia mdev = new alvinia(s);
            
            if (mdev.Open())
            {              
           	    // The port number goes in and the mode comes back, both as 4-byte values. The
           	    // result of this request is not checked.
           	    mdev.IoControl(alvinia.SELMERIA_GET_OP_MODE, ref COMPortNumber, sizeof(uint),
                ref mode, sizeof(uint));
		      
		        mdev.Close();
		        mdev = null;

		        return (SerialMode)mode;
            }
                     
            else
            {
                // When the port can't be opened, mode is still 0, so the caller sees RS232_MODE.
                return (SerialMode)mode;
            }
        }
    }
}
