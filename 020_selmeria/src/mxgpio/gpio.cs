/*
 * Implements the GPIO contract over a device handle built on the path given in the constructor.
 * mxgpio_open must succeed before the data calls run. Port data is read and written through device
 * I/O control requests that carry a marshalled port/data structure in unmanaged memory. The mode
 * calls return 0 without touching the device.
 */
using System;
using System.Runtime.InteropServices;



namespace selmeria.mxgpio
{
    public class gpio : IGPIO
    {
        private mxdevice dev;
        public gpio()
        {
            dev = new mxdevice("\\\\.\\LEDDev");
        }

        ~gpio()
        {
            dev = null;
        }

        public override bool mxgpio_open()
        {
            return dev.Open();
        }

        public override void mxgpio_close() 
        {
            dev.Close();
        }

        public override  int mxgpio_set_mode(int port_no, int mode)
        {
            return 0;
        }

        public override int mxgpio_get_mode(int port_no)
        {
            return 0;
        }

        public override bool mxgpio_set_data(int port_no, int data)
        {
            int BytesReturned = 0;
            mxdevice._GPIO gpio = new mxdevice._GPIO();
            // The size comes from the marshalled layout, so the driver receives exactly the
            // structure's bytes.
            int Size = Marshal.SizeOf(gpio);
            gpio.port = port_no;
            gpio.data = data;
            // The unmanaged buffer is freed on both the failure path and the success path below.
            IntPtr buffer = Marshal.AllocHGlobal(Size);
            Marshal.StructureToPtr(gpio, buffer, false);

            // No output buffer is passed, so only the success flag of the request matters.
            if (false == dev.DeviceIoControl(mxdevice.IOCTL_SET_LED, buffer, Size, IntPtr.Zero, 0, ref BytesReturned, IntPtr.Zero))
            {
                Marshal.FreeHGlobal(buffer);
                return false;
            }
            Marshal.FreeHGlobal(buffer);
            return true;
        }

        public override int mxgpio_get_data(int port_no)
        {
            int BytesReturned = 0;
            UInt32 mps = 0;
            mxdevice._GPIO gpio = new mxdevice._GPIO();
            int Size = Marshal.SizeOf(gpio);
            gpio.port = port_no;
            IntPtr inputBuffer = Marshal.AllocHGlobal(Size);
            Marshal.StructureToPtr(gpio, inputBuffer, false);
            dev.DeviceIoControl(mxdevice.IOCTL_GET_LED, inputBuffer, Size, ref mps, 4, ref BytesReturned, IntPtr.Zero);
            // On failure this returns -1. On success the driver's four output bytes land in mps.
            if(false == dev.DeviceIoControl(mxdevice.IOCTL_GET_LED, inputBuffer, Size, ref mps, 4, ref BytesReturned, IntPtr.Zero))
            {
                Marshal.FreeHGlobal(inputBuffer);
                return -1;
            }
            Marshal.FreeHGlobal(inputBuffer);
            // The cast keeps the bit pattern, so a stored 0xFFFFFFFF comes back as -1, the same
            // value as the failure result.
            return (int)mps;
        }
    }
}
