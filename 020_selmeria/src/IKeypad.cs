/*
 * Abstract keypad: open it, read the pressed key as int, close.
 */
namespace selmeria
{
    /// <summary>
    /// Keypad interface
    /// </summary>
    public abstract class IKeypad
    {
        public abstract bool Open();
        public abstract void Close();

        public abstract int GetPressedKey();
    }
}
