/*
 * Opens the GPRS device, submits the fixed PIN 0000, closes it, then prints whether authentication
 * succeeded.
 */
using System;
using selmeria.w406;

namespace sim_input_pin
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            int num = -1;
            string pincode = "0000";
            GPRS gprs = new GPRS();
            gprs.Open();
            //check pin code for GPRS card.
            num = gprs.InputPINCode(pincode);
            gprs.Close();

            // Only a return of 0 counts as success; any other code reports failure.
            if (num == 0)
            {
                Console.WriteLine("PIN authentication 0000 success.\n");
            }
            else
            {
                Console.WriteLine("PIN authentication 0000 fail.");
            }
        }
    }
}
