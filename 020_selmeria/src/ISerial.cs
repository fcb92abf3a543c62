/*
 * Abstract serial port: open by port number, get or set interface mode, close.
 */
namespace selmeria
{
	/// <summary>Serial Interface</summary>
	public abstract class ISerial
	{
		public abstract bool Open(int port);
		public abstract void Close();

		public abstract int GetInterface();
		public abstract bool SetInterface(int mode);
	}
}
