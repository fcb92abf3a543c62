using System;
using Microsoft.Win32;

namespace selmeria.mc4610
{
    /// <summary>
    /// This class is designated to control serial port of MC-4610 uc module. Support:
    /// 
    /// * Change serial port's interface.
    /// 
    /// </summary>
    /// <seealso cref="selmeria.v2420.watchdog"/>
    public class SerialInterface
    {
        /// <summary>
        /// The numbers are stored as DWORDs under SOFTWARE\SELMERIA\COM and cast back on read, so
        /// renumbering changes how settings already stored are read.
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
        /// <returns>Returns true if the function succeeds;otherwise, returns false.</returns>
        public static bool SetComPortInterface(uint COMPortNumber, SerialMode mode)
        {
            string comPortStr = string.Format("COM{0:D}", COMPortNumber);

            // Only ports 1 to 4 are accepted. Any other number returns false before the registry
            // is touched.
            if (COMPortNumber < 1 || COMPortNumber > 4)
            {
                return false;
            }

            if ((byte)mode < 0 || (byte)mode > 3)
            {
                return false;
            }

            // The mode is only recorded in the registry, under a value named like "COM3". No
            // device call is made here, and opening an HKLM key for writing needs administrative
            // rights.
            RegistryKey com_info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM", true);
            com_info.SetValue(comPortStr, (uint)mode, RegistryValueKind.DWord);
            // Flush writes the change to disk before returning, so it survives a restart right
            // after this call.
            Registry.LocalMachine.Flush();
            com_info.Close();

            return true;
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
            string comPortStr = string.Format("COM{0:D}", COMPortNumber);
            uint mode = 0;

            // Out-of-range ports report RS232_MODE instead of an error, so callers can't tell a
            // bad port number from an RS-232 port by the result.
            if (COMPortNumber < 1 || COMPortNumber > 4)
            {
                return SerialMode.RS232_MODE;
            }

            String PortM1;

            RegistryKey com_info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM");
            // A port with no value under the key reads as 0 (RS-232). The value is read as text
            // and converted back to a number.
            PortM1 = com_info.GetValue(comPortStr, 0).ToString();
            mode = Convert.ToUInt32(PortM1);
            com_info.Close();

            return (SerialMode)mode;
        }
    }
}
