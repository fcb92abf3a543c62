namespace SELMERIA
{
    /// <summary>
    /// Serial interface of the mxsp library: a port is opened by number, then its mode is read or
    /// set.
    /// </summary>
    public abstract class ISerial
    {
        public abstract bool mxsp_open(int port);
        public abstract void mxsp_close();
        public abstract int mxsp_get_interface();
        public abstract bool mxsp_set_interface(int mode);
    }
}
