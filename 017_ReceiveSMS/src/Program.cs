/*
 * Reads the stored SMS at index 1 through a GPRS device and prints it. The device is opened, read
 * and closed before the result is checked, so the printing uses only the filled message struct.
 */
using System;
using selmeria.w406;

namespace ReceiveSMS
{
    class Program
    {
        static void Main(string[] args)
        {
            GPRS gprs = new GPRS();
            GPRS.SMSMSG SMSMsg = new GPRS.SMSMSG();

            Console.WriteLine("Receiving message for index=1");

            gprs.Open();
            // RecvSMS fills SMSMsg through ref, and a return of 0 means it succeeded.
            int ret = gprs.RecvSMS(1, 0, ref SMSMsg);
            gprs.Close();

            if (ret == 0)
            {
                // Only a value of 1 counts as read; any other value prints UNREAD.
                if (SMSMsg.been_read == 1)
                    Console.WriteLine("Status: READ");
                else
                    Console.WriteLine("Status: UNREAD");

                Console.WriteLine("Date:" + SMSMsg.msg_date);
                Console.WriteLine("Time:" + SMSMsg.msg_time);
                Console.WriteLine("PhoneNumber:" + SMSMsg.phone_number);
                Console.WriteLine("Message:" + SMSMsg.msg_text);
            }
            else
                Console.WriteLine("The Message does not exist.");

        }
    }
}
