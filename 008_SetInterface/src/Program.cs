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
   
            // Port names keep the trailing colon, as Windows CE device names do; each call sets
            // one port's electrical mode independently.
            SerialInterface.SetComPortInterface("COM1:", SerialInterface.SerialMode.modeRS232);
            SerialInterface.SetComPortInterface("COM2:", SerialInterface.SerialMode.modeRS422);
            SerialInterface.SetComPortInterface("COM3:", SerialInterface.SerialMode.modeRS485_2Wire);
            SerialInterface.SetComPortInterface("COM4:", SerialInterface.SerialMode.modeRS485_4Wire);

        }
    }
}
