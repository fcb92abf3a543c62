///*******************************************************************
/// Header files 
///*******************************************************************
using System;

namespace sim_enable_pin
{
    class Program
    {
        static void Main(string[] args)
        {
            int iRet = -1;
            string strPIN = "0000";
            selmeria.w406.GPRS gprsLib = new selmeria.w406.GPRS();

            // Open comes before PinEnable and Close after it, so the device session covers just
            // the one PIN call.
            gprsLib.Open();

            iRet = gprsLib.PinEnable(strPIN, true);

            gprsLib.Close();

            // Only a return of 0 counts as success; any other code prints the failure message.
            if (iRet == 0)
                Console.WriteLine("PIN Enable success.\n");
            else
                Console.WriteLine("PIN Enable fail.");
        }
    }
}
