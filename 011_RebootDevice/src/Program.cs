/*
 * Main creates one Watchdog and starts it with the value 10.
 */
using selmeria.v460;

namespace RebootDevice
{
    class Program
    {
        static void Main(string[] args)
        {

            Watchdog WatchDog = new Watchdog();
            WatchDog.start(10);

        }

    }

}
