/*
 * Opens a GPRS object, calls PinEnable with a fixed four-digit PIN and false, closes the object,
 * and reports success only when the returned status is zero.
 */
using System;
using selmeria.w406;

namespace sim_disable_pin
{
    class Program
    {
        static void Main(string[] args)
        {
            int Status = -1;
            String pin = "0000";
            GPRS obj = new GPRS();
            obj.Open();

            Status = obj.PinEnable(pin, false);

            obj.Close();

            if (Status == 0)
                Console.WriteLine("PIN Disable success.\n");
            else
                Console.WriteLine("PIN Disable fail.");


        }
    }
}
