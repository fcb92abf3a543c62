namespace SELMERIA
{
    /// <summary>
    /// Abstract class, not interface, so an implementation cannot also derive from another base
    /// class.
    /// </summary>
    public abstract class IWatchdog
    {
        /// <summary>
        /// Start the watchdog timer.
        /// </summary>
        /// <param name="time">Time interval(second).</param>
        public abstract bool Open(int time);
        /// <summary>
        /// Close the watchdog timer.
        /// </summary>
        public abstract void Close();
        /// <summary>
        /// Refresh the watchdog time.
        /// Call this function to avoid reset when watchdog alarm occur.
        /// </summary>
        public abstract bool Refresh();
    }
}
