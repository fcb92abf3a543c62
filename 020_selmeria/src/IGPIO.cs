/*
 * Defines the abstract contract for a GPIO backend: opening and closing the device, and reading or
 * setting the mode and data of a numbered port.
 */
using Microsoft.Win32;

namespace selmeria
{
    public abstract class IGPIO
    {
        public abstract bool mxgpio_open();
        public abstract void mxgpio_close();
        public abstract int mxgpio_set_mode(int port_no, int mode);
        public abstract int mxgpio_get_mode(int port_no);
        public abstract bool mxgpio_set_data(int port_no, int data);
        public abstract int mxgpio_get_data(int port_no);
    };				
}
