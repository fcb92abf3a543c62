using System;
using Microsoft.Win32;

namespace selmeria.v2400
{
	/// <summary>
	/// This version keeps port modes only in the DWORD value COMn under HKLM\SOFTWARE\SELMERIA\COM,
	/// and no driver is called.
	/// </summary>
	public class SerialInterface
	{
        public enum SerialMode : byte
        {
            RS232_MODE = 0x00,
            RS485_2WIRE_MODE = 0x01,
            RS422_MODE = 0x02,
            RS485_4WIRE_MODE = 0x03,
        };

		public SerialInterface ()
		{
		}
		
		~SerialInterface ()
		{
		}
        
        /// <summary>
        /// Set the configuration for serial port interface mode
        /// </summary>
        /// <param name="COMPortNumber">Serial port index</param>
        /// <param name="mode">serial port interface mode</param>
        /// <returns>True: successful, False failed.</returns>
        public static bool SetComPortInterface(uint COMPortNumber, SerialMode mode)
        {
            string regCOM = "COM" + COMPortNumber;
            
            // Only COM1 to COM4 are accepted.
            if (COMPortNumber < 1 || COMPortNumber > 4)
            {
                return false;
            }

            // Only modes 0 to 3 match the enum, so larger byte values cast in are refused.
            if ((byte)mode < 0 || (byte)mode > 3)
            {
                return false;
            }

			//write registry
			RegistryKey key;
               
            //check and open the registry
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM", true);

		    // The mode is stored as a DWORD; for example RS422 is stored as 2.
		    key.SetValue (regCOM, (uint)mode, Microsoft.Win32.RegistryValueKind.DWord);
            // Flush pushes the change to storage before success is reported.
            Registry.LocalMachine.Flush();
            key.Close();

            return true;
        }

        /// <summary>
        /// Get the configuration for serial port interface mode
        /// </summary>
        /// <param name="COMPortNumber"> Serial port index</param>
        /// <returns>return serial port interface mode</returns>
        public static SerialMode GetComPortInterface(uint COMPortNumber)
        {
			string regCOM = "COM" + COMPortNumber;
            uint i = 0;
			
            // Ports outside 1 to 4 report RS232 instead of an error.
            if (COMPortNumber < 1 || COMPortNumber > 4)
            {
                return SerialMode.RS232_MODE;
            }

            RegistryKey registry;
            string ss;

            registry = Registry.LocalMachine.OpenSubKey (@"SOFTWARE\SELMERIA\COM");
            // The stored value, 0 (RS-232) when the port has none, is read back through its text
            // form and cast to the enum without a range check.
            ss = registry.GetValue(regCOM, 0).ToString(); 
            i = System.Convert.ToUInt32(ss);
            registry.Close();
			
            return (SerialMode)i;
        }

	}
}
