/*
 * Abstract LCM display: open, set control flags, write text at a position or whole screen, move
 * cursor, close.
 */
namespace selmeria
{
	/// <summary>LCM interface</summary>
	public abstract class ILCM
	{
		public abstract bool Open();
		public abstract void Close();

		public abstract bool Control(int flags);

		public abstract bool Write(int x, int y, string text);
		public abstract bool WriteScreen(string[] text);

		public abstract bool GetCursor(ref int x, ref int y);
		public abstract bool SetCursor(int x, int y);
	}
}
