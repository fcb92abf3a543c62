using System;
using System.Runtime.InteropServices;

namespace mxwdg_sample
{
    class Program
    {
        [DllImport("mxwdg.dll", CharSet=CharSet.Auto)]
        private static extern int mxwdg_open(uint time);

        [DllImport("mxwdg.dll", CharSet=CharSet.Auto)]
        private static extern int mxwdg_refresh(int fd);

        [DllImport("mxwdg.dll", CharSet=CharSet.Auto)]
        private static extern void mxwdg_close(int fd);

        // Native app start here
        static void Main(string[] args)
        {
            // Open watchdog device with timeout 5 seconds
            int fd = mxwdg_open(5);

            Console.WriteLine("Enter 'q' to quit the watchdog test..");
            // Each pass makes one refresh attempt per line read.
            while (true)
            {
                Console.WriteLine("Press Enter in 5 seconds..");

                string str = Console.ReadLine();
                // Enter must be pressed within the 5-second timeout passed to mxwdg_open, or the
                // watchdog expires before the refresh below runs. Null means standard input was
                // closed; only the first character is checked, so any line starting with q or Q
                // ends the test.
                if (str == null || str.StartsWith("q") || str.StartsWith("Q"))
                {
                    break;
                }

                // Refresh(feed) watchdog device
                if (mxwdg_refresh(fd) == -1)
                {
                    // A return of -1 is treated as failure; the loop keeps going regardless.
                    Console.WriteLine("\nRefresh fail.");
                }
            }

            // Close watchdog device
            mxwdg_close(fd);
        }
    }
}
