/*
 * Drives a GPIO device named "GIO1:" through alvinia, sending values as I/O control requests. Open
 * must run first, because it creates the dev field that every other method uses; Config, Get and
 * Set return false while the device is not open.
 */
using System;


namespace selmeria.v460
{
    class GPIO
    {
          alvinia dev;
 
        public GPIO()
        {
        }     
        ~GPIO() 
        {
        }
        
        public bool Open()
        {
            dev = new alvinia("GIO1:");

            return (dev.Open());
        }

        public void Close()
        {
            if (dev.isOpen())
                dev.Close();
        }

        public bool Config(uint uData)
        {
            if (!dev.isOpen())
                return false;

            // The value itself travels as the pointer argument, so no buffer is allocated here.
            IntPtr pData = new IntPtr((long)uData);

            return (dev.IoControl(alvinia.IOCTL_GPIO_SET_IO, pData));
        }

        public bool Get(ref uint uData)
        {
            if (!dev.isOpen())
                return false;

            // The driver writes the data to a four-byte buffer, which is read back into uData.
            IntPtr pData = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);

            bool bRet = dev.IoControl(alvinia.IOCTL_GPIO_GET, IntPtr.Zero, 0, pData, 4);
            if (bRet)
                uData = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(pData);
            // The buffer is freed on both paths, and uData keeps its old value when the call
            // fails.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
            return bRet;
        }

        public bool Set(uint uData)
        {
            if (!dev.isOpen())
                return false;

            // As in Config, the bits are carried in the pointer value itself.
            IntPtr pData = new IntPtr((long)uData);

            return (dev.IoControl(alvinia.IOCTL_GPIO_SET, pData));
        }

    }
}
