/*
 * Sends each console line that parses as an unsigned 32-bit number to ProgrammableLED.Set, until
 * input ends or a line starts with q or Q.
 */
using System;
using selmeria.da710;

namespace ProgramLED
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Enter 'q' to quit the programmable LED test..");
            while (true) 
            {
                Console.WriteLine("Enter the value..");
                string usrInput = Console.ReadLine();
                // ReadLine returns null at end of input; StartsWith is case-sensitive here, so "Q"
                // needs its own check.
                if (usrInput == null || usrInput.StartsWith("q"))
                {
                    break;
                }
                else if (usrInput.StartsWith("Q"))
                {
                    return;
                }
                else
                {
                    uint value;
                    // Negative, blank or over-range entries such as 4294967296 fail to parse and
                    // are skipped without a message.
                    if (!UInt32.TryParse(usrInput, out value))
                    {
                        continue;
                    }
                    ProgrammableLED.Set(value);
                }
            }
            
        }
    }
}
