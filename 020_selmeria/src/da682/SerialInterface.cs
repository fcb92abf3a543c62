/*
 * Reads and changes the electrical interface (RS-232, RS-422, or two- or four-wire RS-485) of a
 * numbered serial port through the \\.\ModeDev device, using the alvinia wrapper. Both the getter
 * and the setter first fetch the whole mode block with IOCTL_GET_MODE into a UARTMode struct,
 * whose byte fields each pack four ports at two bits apiece. getModule counts the COM1 and COM9
 * entries in the serial device map, and that count of 1 or 2 decides which struct fields ports 9
 * to 16 use. The setter changes only the target port's two bits and writes the whole block back
 * with IOCTL_SET_MODE.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace selmeria.da682
{
    public class SerialInterface
    {
        /// <summary>
        /// Values 0 to 3 are the raw two-bit field values stored per port; UNKNOWN is what
        /// getUartMode returns when the device cannot be opened or read.
        /// </summary>
        public enum SerialMode : byte
        {
            UNKNOWN = 0xFF,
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

        public int getModule()
        {
            int slot = 0;

            // Each value under SERIALCOMM maps a device to a COM name. Counting matches for "COM1"
            // and "COM9" gives the slot count used below; with neither present the result is 0,
            // and no port then matches in the get or set branches.
            RegistryKey com_info = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            foreach (string s in com_info.GetValueNames())
            {
                string v = (string)com_info.GetValue(s);
                if (v.Equals("COM1"))
                {
                    slot++;
                }
                else if (v.Equals("COM9"))
                {
                    slot++;
                }
            }
            com_info.Close();
            return slot;
        }

        public SerialMode getUartMode(int nCOM)
        {
            // Mask for a port's two bits, indexed by the port's position within its group of four;
            // port 1 of a group uses bits 0-1 and port 4 uses bits 6-7.
            byte[] port_mask = { 0x03, 0x0C, 0x30, 0xC0 };
            alvinia m_device;
            m_device = new alvinia(@"\\.\ModeDev");

            alvinia.UARTMode uartmode = new alvinia.UARTMode();

            SerialMode mode = SerialMode.UNKNOWN;
            int retSize = 0;       
            // The freshly built struct is copied into the unmanaged buffer so it holds defined
            // contents before the driver fills it.
            int size = Marshal.SizeOf(uartmode);
            IntPtr outputBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(uartmode, outputBuffer, false);

            if (m_device.Open())
            {                
                if(!m_device.DeviceIoControl(alvinia.IOCTL_GET_MODE, IntPtr.Zero, 0, 
                    outputBuffer, size, ref retSize, IntPtr.Zero))
                {
                    m_device.Close();
                    Marshal.FreeHGlobal(outputBuffer);
                    return mode;
                }
            }
            else
            {
                Console.WriteLine("can't open \\\\.\\ModeDev!");
                Marshal.FreeHGlobal(outputBuffer);
                return mode;
            }

            // The driver's output is copied back into a managed struct only on the success path;
            // the device is closed right after.
            alvinia.UARTMode gpc40_mode = (alvinia.UARTMode)
            Marshal.PtrToStructure(outputBuffer, typeof(alvinia.UARTMode));

            m_device.Close();

            int slot = getModule();
            int com = nCOM;

            int ret=-1;

            // With one slot, ports 9-12 and 13-16 read the same fields as ports 1-4 and 5-8; with
            // two slots they read PortValEA04 and PortValEA0C.
            if (slot == 1)
            {
                if (com >= 1 && com <= 4)
                {
                    gpc40_mode.PortValED04 &= port_mask[com - 1];
                    ret = gpc40_mode.PortValED04 >> (com - 1) * 2;
                }
                else if (com >= 5 && com <= 8)
                {
                    // Example: port 6 gives index 1, mask 0x0C and shift 2; a PortValED0C of 0x08
                    // yields 0x08 >> 2 = 2, RS422_MODE. Only the local copy is masked.
                    gpc40_mode.PortValED0C &= port_mask[com - 5];
                    ret = gpc40_mode.PortValED0C >> (com - 5) * 2;
                }
                else if (com >= 9 && com <= 12)
                {
                    gpc40_mode.PortValED04 &= port_mask[com - 9];
                    ret = gpc40_mode.PortValED04 >> (com - 9) * 2;
                }
                else if (com >= 13 && com <= 16)
                {
                    gpc40_mode.PortValED0C &= port_mask[com - 13];
                    ret = gpc40_mode.PortValED0C >> (com - 13) * 2;
                }
            }
            else if (slot == 2)
            {
                if (com >= 1 && com <= 4)
                {
                    gpc40_mode.PortValED04 &= port_mask[com - 1];
                    ret = gpc40_mode.PortValED04 >> (com - 1) * 2;
                }
                else if (com >= 5 && com <= 8)
                {
                    gpc40_mode.PortValED0C &= port_mask[com - 5];
                    ret = gpc40_mode.PortValED0C >> (com - 5) * 2;
                }
                else if (com >= 9 && com <= 12)
                {
                    gpc40_mode.PortValEA04 &= port_mask[com - 9];
                    ret = gpc40_mode.PortValEA04 >> (com - 9) * 2;
                }
                else if (com >= 13 && com <= 16)
                {
                    gpc40_mode.PortValEA0C &= port_mask[com - 13];
                    ret = gpc40_mode.PortValEA0C >> (com - 13) * 2;
                }
            }

            m_device = null;
            Marshal.FreeHGlobal(outputBuffer);

            // ret stays -1 when the slot count is not 1 or 2 or the port is outside 1-16; in the
            // default unchecked context the cast to the byte enum gives 0xFF, UNKNOWN.
            return (SerialMode)ret;
        }

        public bool setUartMode(int nCOM, SerialMode Mode)
        {
            byte[] port_mask = { 0x03, 0x0C, 0x30, 0xC0 };
            alvinia m_device;
            m_device = new alvinia(@"\\.\ModeDev");

            // Only the modes 0 to 3 fit a port's two bits; UNKNOWN and larger values are refused.
            if ((byte)Mode > 3)
                return false;

            alvinia.UARTMode uartmode = new alvinia.UARTMode();
            // ret receives the returned byte count from both IOCTL calls and is not checked
            // afterwards.
            int ret = 0;            
            int size = Marshal.SizeOf(uartmode);
            IntPtr outputBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(uartmode, outputBuffer, false);

            // Unlike the getter, a failed open returns false without writing a console message.
            if (m_device.Open())
            {
                if(!m_device.DeviceIoControl(alvinia.IOCTL_GET_MODE, IntPtr.Zero, 0, 
                    outputBuffer, size, 
                    ref ret, IntPtr.Zero))
                {
                    m_device.Close();
                    Marshal.FreeHGlobal(outputBuffer);                  
                    return false;
                }
            }
            else
            {
                Marshal.FreeHGlobal(outputBuffer);
                return false;
            }

            // The device stays open after this read, so the same handle issues the set request
            // below.
            alvinia.UARTMode gpc40_mode = (alvinia.UARTMode)Marshal.PtrToStructure(outputBuffer, typeof(alvinia.UARTMode));

            Marshal.FreeHGlobal(outputBuffer);

            int slot = getModule();
            int com = nCOM;
            // Mode is 0 to 3 here, so shifted into place it sets this port's bits alone.
            int val = (byte)Mode;

            if (slot == 1)
            {
                if (com >= 1 && com <= 4)
                {
                    // Clearing before ORing keeps other ports' bits. Example: port 3 with
                    // RS422_MODE (2) uses mask 0x30 and shift 4, so a PortValED04 of 0x3F becomes
                    // 0x0F and then 0x2F.
                    gpc40_mode.PortValED04 &= (byte)~(port_mask[com - 1]);
                    gpc40_mode.PortValED04 |= (byte)(val << (com - 1) * 2);
                }
                else if (com >= 5 && com <= 8)
                {
                    gpc40_mode.PortValED0C &= (byte)~(port_mask[com - 5]);
                    gpc40_mode.PortValED0C |= (byte)(val << (com - 5) * 2);
                }
                else if (com >= 9 && com <= 12)
                {
                    gpc40_mode.PortValED04 &= (byte)~(port_mask[com - 9]);
                    gpc40_mode.PortValED04 |= (byte)(val << (com - 9) * 2);
                }
                else if (com >= 13 && com <= 16)
                {
                    gpc40_mode.PortValED0C &= (byte)~(port_mask[com - 13]);
                    gpc40_mode.PortValED0C |= (byte)(val << (com - 13) * 2);
                }                
            }
            else if (slot == 2)
            {
                if (com >= 1 && com <= 4)
                {
                    gpc40_mode.PortValED04 &= (byte)~(port_mask[com - 1]);
                    gpc40_mode.PortValED04 |= (byte)(val << (com - 1) * 2);
                }
                else if (com >= 5 && com <= 8)
                {
                    gpc40_mode.PortValED0C &= (byte)~(port_mask[com - 5]);
                    gpc40_mode.PortValED0C |= (byte)(val << (com - 5) * 2);
                }
                else if (com >= 9 && com <= 12)
                {
                    gpc40_mode.PortValEA04 &= (byte)~(port_mask[com - 9]);
                    gpc40_mode.PortValEA04 |= (byte)(val << (com - 9) * 2);
                }
                else if (com >= 13 && com <= 16)
                {
                    gpc40_mode.PortValEA0C &= (byte)~(port_mask[com - 13]);
                    gpc40_mode.PortValEA0C |= (byte)(val << (com - 13) * 2);
                }
            }

            // The whole struct is sent, so every other port goes back exactly as read. If no
            // branch matched, it is sent unchanged and true is still returned.
            IntPtr inputBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(gpc40_mode, inputBuffer, false);

            if(!m_device.DeviceIoControl(alvinia.IOCTL_SET_MODE, inputBuffer, size, 
                IntPtr.Zero, 0, 
                ref ret,IntPtr.Zero))
            {
                m_device.Close();
                Marshal.FreeHGlobal(inputBuffer);
                return false;
            }

            m_device.Close();
            Marshal.FreeHGlobal(inputBuffer);
            m_device = null;

            return true;
        }
        /// <summary>
        /// Each call builds a new instance; the instance holds no state, so these simply forward
        /// the port number and mode.
        /// </summary>
        public static bool SetComPortInterface(int COMPortNumber, SerialMode mode)
        {         
            SerialInterface SerialInt = new SerialInterface();
          return  SerialInt.setUartMode(COMPortNumber, mode);     
        }

        public static SerialMode GetComPortInterface(int COMPortNumber)
        {
            SerialInterface SerialInt = new SerialInterface();
            SerialMode mode= SerialInt.getUartMode(COMPortNumber);
            return mode;
        }
    }
}
