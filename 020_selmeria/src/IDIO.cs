/*
 * Abstract digital I/O contract: open, read a port's input or output signal, drive an output high
 * or low, close.
 */
namespace selmeria
{
    /// <summary>Digital I/O interface</summary>
    public abstract class IDIO
    {
        public abstract bool Open();
        public abstract void Close();

        public abstract int GetInputSignal(int port);
        public abstract int GetOutputSignal(int port);
        public abstract bool SetOutputSignalHigh(int port);
        public abstract bool SetOutputSignalLow(int port);
    }
}
