using selmeria.da682;

namespace SetInterface
{
    class Program
    {
        /// <summary>
        /// Runs once at startup; return values are ignored, so a failed port setting goes
        /// unreported.
        /// </summary>
        static void Main(string[] args)
        {
   
            // Ports are given by number; each call sets one port's electrical mode independently.
            SerialInterface.SetComPortInterface(1, SerialInterface.SerialMode.RS232_MODE);
            SerialInterface.SetComPortInterface(2, SerialInterface.SerialMode.RS422_MODE);
            SerialInterface.SetComPortInterface(3, SerialInterface.SerialMode.RS485_2WIRE_MODE);
            SerialInterface.SetComPortInterface(4, SerialInterface.SerialMode.RS485_4WIRE_MODE);

        }
    }
}
