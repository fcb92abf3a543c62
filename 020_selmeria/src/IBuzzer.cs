/*
 * Abstract buzzer device: open, beep for a given time, close.
 */
namespace selmeria
{
	public abstract class IBuzzer
	{
        public abstract bool Open();
		public abstract void Close();
		public abstract bool Beep(int time);
	}
}
