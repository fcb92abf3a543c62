/*
 * Reads and writes digital I/O lines and sounds a buzzer by sending control codes to device
 * drivers through the alvinia wrapper. Each static method creates a fresh alvinia on a device
 * name, opens it, makes one control call and closes it, so no handle or state is kept between
 * calls. The per-line methods copy an alvinia._DIO holding port and data into unmanaged memory and
 * pass that block as both input and output buffer. The driver's answer is then read back from the
 * same block. An open failure or a failed control call is reported only through the return value.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.uc7400
{
    public class DigitalInput
    {
        public DigitalInput()
        {
        }

        /// <summary>
        /// Returns the driver's data for input line index, or -1 when the device cannot be opened
        /// or the control call fails. Unlike DigitalOutput.Get, index is sent as is, with no range
        /// check here.
        /// </summary>
        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");
            if (dev.Open())
            {
                int lpBytesReturned = 0;
                alvinia._DIO structDIO = new alvinia._DIO();
                // The size comes from the struct layout, so one block fits both the request and
                // the driver's reply.
                int lpInBufferSize = Marshal.SizeOf(structDIO);
                structDIO.port = index;

                IntPtr lpInBuffer = Marshal.AllocHGlobal(lpInBufferSize);
                Marshal.StructureToPtr(structDIO, lpInBuffer, false);

                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DIN, lpInBuffer, lpInBufferSize, lpInBuffer, lpInBufferSize, ref lpBytesReturned, IntPtr.Zero))
                {
                    // The block is read back because the driver's reply is placed there; until
                    // this line structDIO still holds only the request.
                    structDIO = (alvinia._DIO)Marshal.PtrToStructure(lpInBuffer, typeof(alvinia._DIO));

                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    dev = null;
                    return structDIO.data;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    return -1;
                }
            }
            else
            {
                dev = null;
                return -1;
            }
        }

        /// <summary>
        /// Reads all inputs in one call, with data receiving the byte the driver fills. 0 is
        /// returned both on failure and for a byte with no bits set, so callers cannot tell these
        /// cases apart.
        /// </summary>
        public static byte GetAll()
        {
            alvinia dev = new alvinia("DIO1:");

			if (dev.Open())
			{
				byte channel = 0;
				byte data = 0;

				if (!dev.IoControl(alvinia.IOCTL_GET_DIN_ALL, ref channel, ref data))
				{
					dev.Close();
					dev = null;
					return 0;
				}
				dev.Close();
                dev = null;

                return data;
			}
            else
            {
                dev = null;
                return 0;
            }
        }

    }

    public class DigitalOutput
    {
        public DigitalOutput()
        {
        }

        /// <summary>
        /// Returns the driver's data for output line index 0 to 7, or -1 for an index outside that
        /// range, an open failure or a failed control call. The range check comes before Open, so
        /// out-of-range indexes never reach the driver.
        /// </summary>
        public static int Get(int index)
        {
            alvinia dev = new alvinia("DIO1:");

            if (index < 0 || index > 7)
            {
                dev = null;
                return -1;
            }

            if (dev.Open())
            {
                int lpBytesReturned = 0;
                alvinia._DIO structDIO = new alvinia._DIO();
                int lpInBufferSize = Marshal.SizeOf(structDIO);
                structDIO.port = index;

                IntPtr lpInBuffer = Marshal.AllocHGlobal(lpInBufferSize);
                Marshal.StructureToPtr(structDIO, lpInBuffer, false);

                if (dev.DeviceIoControl(alvinia.IOCTL_GET_DOUT, lpInBuffer, lpInBufferSize, lpInBuffer, lpInBufferSize, ref lpBytesReturned, IntPtr.Zero))
                {
                    structDIO = (alvinia._DIO)Marshal.PtrToStructure(lpInBuffer, typeof(alvinia._DIO));

                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    dev = null;
                    return structDIO.data;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    return -1;
                }
            }
            else
            {
                dev = null;
                return -1;
            }
        }

        /// <summary>
        /// Drives output line index to value, checking both arguments before Open. For example,
        /// Set(3, 1) sends port 3 with data 1 and returns true if the control call succeeds. Set(3,
        /// 2) or Set(8, 0) returns false without opening the device.
        /// </summary>
        public static bool Set(int index, int value)
        {
            alvinia dev = new alvinia("DIO1:");
            
            if (index < 0 || index > 7)
            {
                dev = null;
                return false;
            }
            if ((value != 0) && (value != 1))
            {
                dev = null;
                return false;
            }

            if (dev.Open())
            {
                int lpBytesReturned = 0;
                alvinia._DIO structDIO = new alvinia._DIO();
                int lpInBufferSize = Marshal.SizeOf(structDIO);
                structDIO.port = index;
                structDIO.data = value;

                IntPtr lpInBuffer = Marshal.AllocHGlobal(lpInBufferSize);
                Marshal.StructureToPtr(structDIO, lpInBuffer, false);

                if (dev.DeviceIoControl(alvinia.IOCTL_SET_DOUT, lpInBuffer, lpInBufferSize, lpInBuffer, lpInBufferSize, ref lpBytesReturned, IntPtr.Zero))
                {
                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    dev = null;
                    return true;
                }
                else
                {
                    dev.Close();
                    Marshal.FreeHGlobal(lpInBuffer);
                    return false;
                }
            }
            else
            {
                dev = null;
                return false;
            }
        }

    }

    public class Buzzer
    {
        public Buzzer()
        {
        }

        /// <summary>
        /// Packs the frequency in hertz and the duration in milliseconds into an MXBeep and sends
        /// it to PIO1: in one control call. The unmanaged buffer is freed only after the call and
        /// Close have returned.
        /// </summary>
        public static bool Beep(uint hz, uint milli_seconds)
        {
            alvinia dev = new alvinia("PIO1:");
            alvinia.MXBeep mxBeepSetting = new alvinia.MXBeep();
            mxBeepSetting.nHz = hz;
            mxBeepSetting.nMilliSeconds = milli_seconds;
            IntPtr lpInBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(mxBeepSetting));
            Marshal.StructureToPtr(mxBeepSetting, lpInBuffer, false);

            dev.Open();
            dev.IoControl(alvinia.IOCTL_GPIO_BEEP_ON, lpInBuffer);
            dev.Close();
            Marshal.FreeHGlobal(lpInBuffer);
            return true;
        }
    }

    public delegate void KeyClickEventHandler(object sender, int e);
}
