namespace selmeria
{
    /// <summary>
    /// Watchdog interface of the mxwdg library: open with the time, refresh, close.
    /// </summary>
    public abstract class IWatchdog
    {
        public abstract bool mxwdg_open(int time);
        public abstract void mxwdg_close();
        public abstract bool mxwdg_refresh();
    }
}
