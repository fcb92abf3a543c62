/*
 * Opens the device, deletes the SMS at a fixed index, closes the device, then prints success only
 * when the returned status is 0.
 */
using System;

namespace DeleteSMS
{
    class Program
    {
        static void Main(string[] args)
        {
            int RET_Status = -1;
            int InputIndex = 1;	// Specify the SMS index that you want to delete. 

            selmeria.w406.GPRS m_Device = new selmeria.w406.GPRS();
            m_Device.Open();

            // Close runs before the status check, so both outcomes close the device.
            RET_Status = m_Device.DeleteSMS(InputIndex);

            m_Device.Close();

            if (RET_Status == 0 )
            {
                Console.WriteLine("DeleteSMS Success.\n");
            }
            else
            {
                Console.WriteLine("DeleteSMS Fail.\n");
            }

        }
    }
}
