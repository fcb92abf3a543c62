/*
 * Switches a serial port between RS-232, two-wire RS-485, RS-422 and four-wire RS-485. It sends
 * the SerialMode value as one byte to the named port with SELMERIA_SET_OP_MODE. The result is true
 * only if the port opened and the control call succeeded.
 */
namespace selmeria.da66x
{
    public class SerialInterface
    {
        public enum SerialMode : byte
        {
            RS232_MODE = 0x00,	/* default */
            RS485_2WIRE_MODE,
            RS422_MODE,
            RS485_4WIRE_MODE
        };

        public static bool SetComPortInterface(string devCOM, SerialMode mode)
        {
            alvinia dev = new alvinia(devCOM);
            byte wData = (byte)mode;

            if (dev.Open() == false)
                return false;

            if (dev.IoControl(alvinia.SELMERIA_SET_OP_MODE, ref wData))
            {
                dev.Close();
                return true;
            }

            dev.Close();
            return false;
        }
    }
}
