/*
 * Serial port backend that, on open, records the port number and builds a device on \\.\COMn. The
 * interface mode of each port is kept in the registry as a DWORD named COMn under
 * HKLM\SOFTWARE\SELMERIA\COM. mxsp_open must run before the interface methods, because it sets
 * regCOM and m_port, which they use.
 */
using System;
using Microsoft.Win32;
using SELMERIA;

namespace selmeria.mxsp
{    
    public class serial : SELMERIA.ISerial
    {
        public enum SerialMode : byte
        {
            RS232_MODE = 0,
            RS485_2WIRE_MODE,
            RS422_MODE,
            RS485_4WIRE_MODE,
        }

        private string regCOM;
        private mxdevice dev;
        private int m_port;

        public serial()
        {
          
        }
        ~serial()
        {
            dev = null;
        }

        public override bool mxsp_open(int port) 
        {
            string name = "\\\\.\\COM" + port;
            regCOM = "COM" + port;
            m_port = port;
            dev = new mxdevice(name);
            return true;
        }

        public override void mxsp_close() 
        {
            
        }

        public override int mxsp_get_interface()
        {
            int mode = 0;
            RegistryKey rwkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SELMERIA\\COM");

            // A port with no COMn value reads as 0 (RS-232). Throws if the key is absent, or if
            // the value is not numeric.
            string rwStr = rwkey.GetValue(regCOM, 0).ToString();
            mode = Convert.ToInt32(rwStr);
            rwkey.Close();
            return mode;
        }

        public override bool mxsp_set_interface(int mode)
        {
            // Accepts only 0–3, the four SerialMode values.
            if (mode < 0 || mode > 3)
                return false;
            // Ports 3 through 8 accept only RS-485 2-wire (1). For example, port 5 with mode 0
            // returns false without writing.
            if (m_port >= 3 && m_port <= 8)
                if (mode != (int)SerialMode.RS485_2WIRE_MODE)
                    return false;
            RegistryKey rwkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SELMERIA\\COM", true);
            rwkey.SetValue(regCOM, (UInt32)mode, RegistryValueKind.DWord);
            // Flush commits the change to the stored hive before the method returns.
            Registry.LocalMachine.Flush();
            rwkey.Close();
            return true;            
        }
    }
}
