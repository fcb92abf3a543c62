/*
 * Reads an error word from GetGPRSError and prints a name for each set bit among its low seven
 * bits that matches a GPRSFunction constant.
 */
using System;
using selmeria.w406;
namespace GetGPRSError
{
    class Program
    {
        static void Main(string[] args)
        {
            int i;
            int result = 0;
            var test = new GPRSFunction();
            result = test.GetGPRSError();
            // Tests bits 0 to 6 separately, so several errors can print from one result; higher
            // bits are ignored.
            for (i = 0; i < 7; i++)
            {
                // The mask leaves 0 or 1 << i; for result 5, i=0 gives 1, i=1 gives 0, i=2 gives
                // 4. Unmatched values print nothing.
                switch (result & (1 << i))
                {
                    case GPRSFunction.BAUDRATE_ERROR_COM3:
                        // The "\n" plus WriteLine's own newline leaves a blank line after each
                        // name.
                        Console.WriteLine("BAUDRATE_ERROR_COM3\n");
                        break;
                    case GPRSFunction.BAUDRATE_ERROR_COM4:
                        Console.WriteLine("BAUDRATE_ERROR_COM4\n");
                        break;
                    case GPRSFunction.FLOWCONTROL_ERROR:
                        Console.WriteLine("FLOWCONTROL_ERROR:\n");
                        break;
                    case GPRSFunction.PINCODE_ERROR:
                        Console.WriteLine("PINCODE_ERROR\n");
                        break;
                    case GPRSFunction.TEMPERATURE_ERROR:
                        Console.WriteLine("TEMPERATURE_ERROR:\n");
                        break;
                    case GPRSFunction.SIGNALSTRENGTH_ERROR:
                        Console.WriteLine("SIGNALSTRENGTH_ERROR\n");
                        break;
                    case GPRSFunction.RADIOBAND_ERROR:
                        Console.WriteLine("RADIOBAND_ERROR\n");
                        break;
                }
            }
        }
    }
}
