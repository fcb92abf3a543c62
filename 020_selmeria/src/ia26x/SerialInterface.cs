/*
 * Switches a serial port between RS-232, RS-422 and two- or four-wire RS-485 by opening the named
 * port device, sending the mode as one byte and closing it again.
 */
namespace selmeria.ia26x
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

            // For example RS422_MODE sends byte 2; the control call's result becomes the return
            // value.
            bRet = dev.IoControl(alvinia.SELMERIA_SET_OP_MODE, ref para);

            dev.Close();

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
