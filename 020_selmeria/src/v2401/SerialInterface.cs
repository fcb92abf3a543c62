/*
 * Sets a serial port's mode by sending the SerialMode byte with SELMERIA_SET_OP_MODE. After
 * success it records the mode under HKEY_LOCAL_MACHINE\SOFTWARE\SELMERIA\COM. On failure it prints
 * a message and returns false.
 */
using System;

namespace selmeria.v2401
{
    public class SerialInterface
    {
		public enum SerialMode : byte
		{
			RS232_MODE	= 0x00,	/* default */
			RS485_2WIRE_MODE,		
			RS422_MODE,			
			RS485_4WIRE_MODE
		};

        public static bool SetComPortInterface(string devCOM, SerialMode mode)
        {
            alvinia dev = new alvinia(devCOM);
            byte wData = (byte)mode;

            if (dev.Open() == false)
                return false;

			if (dev.IoControl(alvinia.SELMERIA_SET_OP_MODE, ref wData))
			{
                dev.Close();

                // The value name is the first four characters of devCOM, so "COM2:" is stored as
                // "COM2". A name shorter than four characters makes Substring throw.
                string dev_name = devCOM.Substring(0, 4);

                Microsoft.Win32.RegistryKey regKey;
                // The key must already exist, because OpenSubKey returns null otherwise. The mode
                // is stored as its number, for example RS422_MODE as 2, and Flush writes the
                // change out before true is returned.
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM", true);
                regKey.SetValue(dev_name, (uint)mode, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.LocalMachine.Flush();
                regKey.Close();

                return true;
			}

            dev.Close();
            Console.WriteLine("Save UART mode fail.");
            return false;
		}
	}
}
