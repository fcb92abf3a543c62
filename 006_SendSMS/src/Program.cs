/*
 * Sends one test text message: it fills a message structure, opens the GPRS device, sends, closes
 * the device, then prints success when the send call returned 0, otherwise the returned code.
 */
using System;

namespace SendSMS
{
    class Program
    {
        static void Main(string[] args)
        {
            int iRet = -1;
            selmeria.w406.GPRS.SMSMSG strSend;
            strSend = new selmeria.w406.GPRS.SMSMSG();
            strSend.msg_text = "This is test.";
            strSend.phone_number = "0912345678";

            selmeria.w406.GPRS gprs = new selmeria.w406.GPRS();

            gprs.Open();

            iRet = gprs.SendSMS(0, strSend);

            // Closing comes before the result check, so the device is closed whether the code is
            // zero or not.
            gprs.Close(); 

             
            if (iRet == 0)
            {
                System.Console.WriteLine("Send Success\n");

            }
            else
            {
                 
                System.Console.WriteLine("Send Fail {0}\n", iRet);  
            }
            gprs = null;    
        }
    }
}
