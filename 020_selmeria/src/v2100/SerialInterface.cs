using System;
using System.IO.Ports;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace selmeria.v2100
{
	/// <summary>
	/// This version passes both directions to GetUARTMode and SetUARTMode exported by mxdev.dll.
	/// </summary>
	public class SerialInterface
	{
		//wrap class::mxdev.dll
		[DllImport("mxdev.dll", EntryPoint = "GetUARTMode", SetLastError = true)]
		private static extern int CEGetUARTMode(int index);
		[DllImport("mxdev.dll", EntryPoint = "SetUARTMode", SetLastError = true)]
		private static extern int CESetUARTMode(int index, int mode);

		public enum SerialMode : byte
		{
			UNKNOWN        = 0xFF,
			RS232_MODE     = 0x00,
			RS485_2WIRE_MODE = 0x01,
			RS422_MODE     = 0x02,
			RS485_4WIRE_MODE = 0x03,
		};

		public SerialInterface ()
		{
		}
		
		~SerialInterface ()
		{
		}
		
		//Get selmeria Module Number
		public int getModule()
    	{
            int module_no = 0;
            RegistryKey key;
            string[] valuenames;
            string portname;

            key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
			
			valuenames = key.GetValueNames();
			foreach(string objvalueName in valuenames)
            {
                portname = (string)key.GetValue(objvalueName);
                if (portname.Equals("COM1"))
                	module_no++;
			}		
		
            key.Close();
            return module_no;
    	}
		
		//Get serial mode from registry table
		public SerialMode getUartMode(int nCOM)
		{
			// The native int is cut to a byte, so a -1 from the native side arrives as 0xFF, which
			// is UNKNOWN.
			return (SerialMode)((byte)CEGetUARTMode(nCOM));
		}
		
		//Set serial mode
		public bool setUartMode(int nCOM, SerialMode Mode)
		{
			int ret;
			ret = CESetUARTMode(nCOM, (byte)Mode);
			// Only -1 counts as failure, and any other return value is treated as success.
			if (ret == -1)
				return false;
			else
				return true;
		}

		////////////////////////////////////////////////
        // Purpose: Set interface (RS232, RS422, RS485 2W, RS485 4W) for each COM port
        ////////////////////////////////////////////////
        public static bool SetComPortInterface(int COMPortNumber, SerialMode mode)
        {
			// A short-lived instance is created because the helpers are instance methods.
			SerialInterface selmeria = new SerialInterface();
			return selmeria.setUartMode(COMPortNumber, mode);
        }

        /// <summary>
        /// Get the configuration for serial port interface mode
        /// </summary>
        /// <param name="COMPortNumber"> Serial port index</param>
        /// <returns>return serial port interface mode</returns>
        public static SerialMode GetComPortInterface(int COMPortNumber)
        {
			SerialInterface selmeria = new SerialInterface();
			SerialMode mode;
			mode = selmeria.getUartMode(COMPortNumber);
			return mode;
        }

	}
}
