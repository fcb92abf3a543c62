/*
 * Drives hardware through mxdevice handles named by device string: setting a serial port's
 * operating mode, reading and writing four digital I/O lines, and running a hardware watchdog.
 * SerialInterface opens, sends one control request and closes within a single call, while DIO and
 * Watchdog each create their handle in the constructor and need Open before use and Close
 * afterwards. DIO copies a _DIO struct holding port and data into unmanaged memory, passes that
 * one buffer as both input and output of DeviceIoControl, then reads the struct back.
 */
using System;
using System.Runtime.InteropServices;


namespace selmeria.uc8400
{
    public class SerialInterface
    {
        /// <summary>
        /// Values run 0 to 3 in declared order and are sent as that byte, e.g. RS422_MODE goes to
        /// the driver as 2.
        /// </summary>
        public enum SerialMode : byte { RS232_MODE = 0, RS485_2WIRE_MODE, RS422_MODE, RS485_4WIRE_MODE };

        /// <summary>
        /// Returns false if the port device cannot be opened or the SELMERIA_SET_OP_MODE request
        /// fails; no handle outlives the call.
        /// </summary>
        public static bool SetComPortInterface(string devCOM, SerialMode mode)
        {
            mxdevice dev = new mxdevice(devCOM);
            byte bMode = (byte)mode;
			
			if (!dev.Open())
				return false;

            bool ret = dev.IoControl(mxdevice.SELMERIA_SET_OP_MODE, ref bMode);
			
            // Closed whether or not the request succeeded, so a failed mode change still releases
            // the port.
            dev.Close();

            if (ret)	return true;
            else		return false;
        }

    }

    /// <summary>
    /// Digital I/O on the "DIO1:" device; every method returns -1 or false while the device is not
    /// open.
    /// </summary>
    public class DIO : IDIO
    {
        private mxdevice dev = null;

        public DIO()
        {
            dev = new mxdevice("DIO1:");
        }

        /// <summary>
        /// Only drops the reference; Close is not called here.
        /// </summary>
        ~DIO()
        {
            dev = null;
        }

        public override bool Open()
        {
            return dev.Open();
        }

        public override void Close()
        {
            if (dev.isOpen() == true)
                dev.Close();
        }

        /// <summary>
        /// Gives the data field the driver writes back for the port, or -1 when port is outside 0
        /// to 3, the device is closed or the request fails.
        /// </summary>
        public override int GetInputSignal(int port)
        {
            if ((port < 0) || (port > 3))
                return -1;

            if (dev.isOpen() == true)
            {
                int BytesReturned = 0;
                mxdevice._DIO stDIO = new mxdevice._DIO();

                // This size is used for the allocation and for both the input and output lengths
                // of the request.
                int tSize = Marshal.SizeOf(stDIO);
                stDIO.port = port;

                IntPtr p = Marshal.AllocHGlobal(tSize);
                Marshal.StructureToPtr(stDIO, p, false);
                // The same buffer is input and output, so the driver's answer overwrites the
                // struct in place; the memory is freed on the failure path too.
                if (dev.DeviceIoControl(mxdevice.IOCTL_GET_DIN, p, tSize, p, tSize, ref BytesReturned, IntPtr.Zero) == false)
                {
                    Marshal.FreeHGlobal(p);
                    return -1;
                }

                mxdevice._DIO s = (mxdevice._DIO)Marshal.PtrToStructure(p, typeof(mxdevice._DIO));
                Marshal.FreeHGlobal(p);

                return s.data;
            }

            return -1;
        }

        public override int GetOutputSignal(int port)
        {
            if (dev.isOpen() == true)
            {
                int BytesReturned = 0;
                mxdevice._DIO stDIO = new mxdevice._DIO();

                int tSize = Marshal.SizeOf(stDIO);
                stDIO.port = port;

                IntPtr p = Marshal.AllocHGlobal(tSize);
                Marshal.StructureToPtr(stDIO, p, false);
                // IOCTL_GET_DOUT reads back the level currently driven on the output line into
                // data.
                if (dev.DeviceIoControl(mxdevice.IOCTL_GET_DOUT, p, tSize, p, tSize, ref BytesReturned, IntPtr.Zero) == false)
                {
                    Marshal.FreeHGlobal(p);
                    return -1;
                }

                mxdevice._DIO s = (mxdevice._DIO)Marshal.PtrToStructure(p, typeof(mxdevice._DIO));
                Marshal.FreeHGlobal(p);
                
                return s.data;
            }

            return -1;
        }

        public override bool SetOutputSignalHigh(int port)
        {
            if ((port < 0) || (port > 3))
                return false;

            if (dev.isOpen() == true)
            {
                int BytesReturned = 0;
                mxdevice._DIO stDIO = new mxdevice._DIO();

                int tSize = Marshal.SizeOf(stDIO);
                stDIO.port = port;
                // Data 1 drives the line high; SetOutputSignalLow sends the same request with 0.
                stDIO.data = 1;

                IntPtr p = Marshal.AllocHGlobal(tSize);
                Marshal.StructureToPtr(stDIO, p, false);
                // Returns true only when the driver accepts the request; the buffer is freed
                // either way.
                if (dev.DeviceIoControl(mxdevice.IOCTL_SET_DOUT, p, tSize, p, tSize, ref BytesReturned, IntPtr.Zero) == false)
                {
                    Marshal.FreeHGlobal(p);
                    return false;
                }

                Marshal.FreeHGlobal(p);
                return true;
            }

            return false;
        }

        public override bool SetOutputSignalLow(int port)
        {
            if ((port < 0) || (port > 3))
                return false;

            if (dev.isOpen() == true)
            {
                int BytesReturned = 0;
                mxdevice._DIO stDIO = new mxdevice._DIO();

                int tSize = Marshal.SizeOf(stDIO);
                stDIO.port = port;
                stDIO.data = 0;
				
                IntPtr p = Marshal.AllocHGlobal(tSize);
                Marshal.StructureToPtr(stDIO, p, false);
                if (dev.DeviceIoControl(mxdevice.IOCTL_SET_DOUT, p, tSize, p, tSize, ref BytesReturned, IntPtr.Zero) == false)
                {
                    Marshal.FreeHGlobal(p);
                    return false;
                }

                Marshal.FreeHGlobal(p);
                return true;
            }

            return false;
        }
    }

    public class Watchdog : SELMERIA.IWatchdog
    {
        private mxdevice dev = null;

        public Watchdog()
        {
            dev = new mxdevice("UCS1:");
        }

        ~Watchdog()
        {
            dev = null;
        }
        
        /// <summary>
        /// Returns the outcome of the start request alone; time goes as a 4-byte unsigned value, so
        /// -1 would arrive as 4294967295.
        /// </summary>
        public override bool Open(int time)
        {
            dev.Open();

            uint value = (uint)time;
            uint size = 0;
            return dev.IoControl(mxdevice.IOCTL_START_WDG, ref value, 4, ref size, 4);
        }

        /// <summary>
        /// Sends the value 1 with the refresh request in a 4-byte buffer; it relies on Open having
        /// been called.
        /// </summary>
        public override bool Refresh()
        {
            uint value = 1;
            uint size = 0;
            return dev.IoControl(mxdevice.IOCTL_REFRESH_WDG, ref value, 4, ref size, 4);
        }

        public override void Close()
        {
            // The stop request is sent before the handle is closed, since it needs the open
            // device.
            dev.IoControl(mxdevice.IOCTL_STOP_WDG);
            dev.Close();
        }
    }
}
