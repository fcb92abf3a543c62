using System;
using Microsoft.Win32;

namespace selmeria.v2416
{
    /// <summary>
    /// Modes are kept only in the registry value COMn under HKLM\SOFTWARE\SELMERIA\COM.
    /// </summary>
    public class serial : ISerial
    {
        public enum SerialMode : byte
        {
            RS232_MODE = 0x00,
            RS485_2WIRE_MODE = 0x01,
            RS422_MODE = 0x02,
            RS485_4WIRE_MODE = 0x03,
        };

        private string regCOM;
        mxdevice dev;
        public serial()
        {
        }

        ~serial()
        {
            dev = null;
        }

        // COM1 ~ COM4
        public override bool Open(int port)
        {
            string portname = "\\\\.\\COM" + port;
            // regCOM is set after the range check, so a rejected port leaves the name that
            // later calls use.
            if (port < 1 || port > 4)
            {
                return false;
            }

            regCOM = "COM" + port;

            dev = new mxdevice(portname);
            return true;
        }

        public override void Close()
        {
        }

        /// <summary>
        /// A successful Open must come first, because regCOM names the value read here.
        /// </summary>
        public override int GetInterface()
        {
            int i = 0;
            RegistryKey registry;
            string str;

            // A port with no value reads as 0 (RS-232).
            registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM");
            str = registry.GetValue(regCOM, 0).ToString();
            i = Convert.ToInt32(str);
            registry.Close();
            return i;
        }

        public override bool SetInterface(int mode)
        {
            // Only the SerialMode values 0 to 3 are accepted.
            if (mode < 0 || mode > 3)
            {
                return false;
            }

            RegistryKey registry;
            
            registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM", true);
            registry.SetValue(regCOM, (uint)mode, Microsoft.Win32.RegistryValueKind.DWord);
            // Flush pushes the change to storage before true is returned.
            Registry.LocalMachine.Flush();
            registry.Close();
            return true;
        }
    }
}
