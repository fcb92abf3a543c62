/*
 * Reads and sets each serial port's interface mode as two-bit fields in a pair of driver-held
 * bytes, ports 1 to 4 in PortValED04 and 5 to 8 in PortValED0C. Setting reads the pair, changes
 * one field and writes the pair back, then stores the mode under COMn in the registry. Reading
 * decodes every field into the shared static COM array and returns one entry, so callers share
 * that array.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace selmeria.v481
{
	public class SerialInterface
	{
		public enum SerialMode : byte
		{
			UNKNOWN        = 0xFF,
			RS232_MODE     = 0x00,
			RS485_2WIRE_MODE = 0x01,
			RS422_MODE     = 0x02,
			RS485_4WIRE_MODE = 0x03,
		};
		
		public static uint[] COM = new uint[9];
    	public static byte mask;
		/// <summary>
		/// Entry n is port n's two-bit field mask; entries 1 to 4 and 5 to 8 repeat because each
		/// byte holds four ports. The array covers indexes 0 to 8 only.
		/// </summary>
		public static byte[] mask_array = { 0x00, 0x03, 0x0c, 0x30, 0xc0, 0x03, 0x0c, 0x30, 0xc0};
		
		public SerialInterface ()
		{
		}
		
		~SerialInterface ()
		{
		}
        
        public static bool SetComPortInterface(string devCOM, int COMPortNumber, SerialMode mode)
        {
            string regCOM = "COM" + COMPortNumber.ToString();
            object rvalue = (int)mode;
			Microsoft.Win32.RegistryKey key;
			
            mxdevice dev = new mxdevice(devCOM);
            
			mxdevice.UARTMode	uart_mode = new mxdevice.UARTMode();	
		    mxdevice.UARTMode	old_mode = new mxdevice.UARTMode();	
			
			int m_mode = (byte)mode;
			int m_port = COMPortNumber;
            int size = Marshal.SizeOf(uart_mode);
            IntPtr pt = Marshal.AllocHGlobal(size);
                
            if(dev.Open() == false)
            {
			    Marshal.FreeHGlobal(pt);
			    return false;    
            }
  			
            Marshal.StructureToPtr(old_mode, pt, false);
			// The current register pair is read first so that the other ports keep their modes
			// when it is written back; if it cannot be read, nothing is written.
			if (dev.IoControl(mxdevice.SELMERIA_GET_OP_MODE, IntPtr.Zero, 0, pt, size) == false)
			{
			    dev.Close();
			    Marshal.FreeHGlobal(pt);
			    return false;
			}
		    uart_mode = (mxdevice.UARTMode)Marshal.PtrToStructure(pt, typeof(mxdevice.UARTMode));
                
		    // Example for port 3 and mode 2: mask 0x30 clears bits 4 and 5, then 2 << 4 = 0x20 is
		    // ORed in, giving (old & 0xCF) | 0x20.
		    mask = mask_array[m_port];

			if (m_port<=4 && m_port>=1)
			{
				uart_mode.PortValED04 &= (byte)~(mask);
                uart_mode.PortValED04 |= ((byte)((byte)mode<<(m_port-1)*2));
			}
			else
			{
				// Ports 5 to 8 use the second byte, e.g. port 6 with mode 1 clears 0x0c and ORs in
				// 1 << 2 = 0x04.
				uart_mode.PortValED0C &= (byte)~(mask);
                uart_mode.PortValED0C |= ((byte)((byte)m_mode<<(m_port-5)*2));
			}

            Marshal.StructureToPtr(uart_mode, pt, false);
			bool result = dev.IoControl(mxdevice.SELMERIA_SET_OP_MODE, pt, size, IntPtr.Zero, 0);
            dev.Close();
            Marshal.FreeHGlobal(pt);
                
			// The registry is written only after the driver accepted the change; a missing key
			// prints a message but the method still returns true.
			if(result)
			{
				//write registry
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey (@"SOFTWARE\SELMERIA\COM", true);
				if (key == null) {
					Console.WriteLine ("The registry key doesn't exist");
				}
				else
					key.SetValue (regCOM, rvalue);
				
				return true;
			}

			return false;
        
        }

        /// <summary>
        /// Get the configuration for serial port interface mode
        /// </summary>
        /// <param name="COMPortNumber"> Serial port index</param>
        /// <returns>return serial port interface mode</returns>
        public static SerialMode GetComPortInterface(string devCOM, int COMPortNumber)
        {
            mxdevice dev = new mxdevice(devCOM);
            
			mxdevice.UARTMode	uart_mode = new mxdevice.UARTMode();	
			
            if (dev.Open() == false)
            {
			    return SerialMode.UNKNOWN;    
            }
            
			int size = Marshal.SizeOf(uart_mode);
            IntPtr pt = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(uart_mode, pt, false);
            
			if (dev.IoControl(mxdevice.SELMERIA_GET_OP_MODE, IntPtr.Zero, 0, pt, size)==false)
            {
			    dev.Close();
			    Marshal.FreeHGlobal(pt);
                return SerialMode.UNKNOWN;    
			}
            uart_mode = (mxdevice.UARTMode)Marshal.PtrToStructure(pt, typeof(mxdevice.UARTMode));
            Marshal.FreeHGlobal(pt);
			
            dev.Close();
			// Example: PortValED04 = 0x24 gives COM[1] = 0, COM[2] = 1, COM[3] = 2 and COM[4] = 0,
			// so port 3 reads as RS422_MODE.
			COM[1] = (uart_mode.PortValED04 &(0x03u));
			COM[2] = ((uart_mode.PortValED04 &(0x0cu))>>2);
			COM[3] = ((uart_mode.PortValED04 &(0x30u))>>4);
			COM[4] = ((uart_mode.PortValED04 &(0xc0u))>>6);
            
			COM[5] = (uart_mode.PortValED0C &(0x03u));
			COM[6] = ((uart_mode.PortValED0C &(0x0cu))>>2);
			COM[7] = ((uart_mode.PortValED0C &(0x30u))>>4);
			COM[8] = ((uart_mode.PortValED0C &(0xc0u))>>6);

            return (SerialMode)COM[COMPortNumber];
        }

	}
}
