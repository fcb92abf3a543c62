/*
 * Selects RS-232, RS-422 or two- or four-wire RS-485 on a serial port by opening the port device,
 * sending the mode byte and closing it.
 */
namespace selmeria.w406
{
    public class SerialInterface
    {
        public enum SerialMode : byte
        {
            RS232_MODE = 0x0,
            RS485_2WIRE_MODE = 0x1,
            RS422_MODE = 0x2,
            RS485_4WIRE_MODE = 0x3
        }

        public static bool SetComPortInterface(string devCOM, SerialMode mode)
        {
            alvinia dev = new alvinia(devCOM);
            byte para = (byte)mode;
            bool bRet;

            if (!dev.Open())
            {
                return false;
            }

            bRet = dev.IoControl(alvinia.SELMERIA_SET_OP_MODE, ref para);

            dev.Close();

            // Returns the control call's result; false is also returned earlier when the port
            // cannot be opened.
            if (bRet)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
