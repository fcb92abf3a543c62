/*
 * Console harness that starts a watchdog, refreshes it on each entered line, reports when a
 * refresh returns false, and stops it once the user quits or input ends.
 */
using System;

namespace Watchdog
{
    class Program
    {
        static void Main(string[] args)
        {
            selmeria.v2401.Watchdog watchdog = new selmeria.v2401.Watchdog();

            watchdog.start(5000);

            Console.WriteLine("Enter 'q' to quit the watchdog test..");

            while ( true )
            {
                Console.WriteLine("Press Enter in 5 seconds..");

                String user_in = Console.ReadLine();

                // A null read means standard input has closed, so it ends the loop just like any
                // line beginning with q or Q.
                if ( user_in == null || user_in.StartsWith("q") || user_in.StartsWith("Q") )
                    break;

                if ( !watchdog.refresh() )
                {
                    Console.WriteLine("\nRefresh fail.");
                }
            }

            watchdog.stop();
        }
    }
}
