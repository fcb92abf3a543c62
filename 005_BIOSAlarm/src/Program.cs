/*
 * Reads a boot error code and temperature status from selmeria.mxdevice and prints them, with two
 * bits of the code shown as separate flags.
 */
using System;

namespace BIOSAlarm
{
    class Program
    {
        static void Main(string[] args)
        {
            int iErr;
            bool bTemper;
            bool bChk, bKeyB;

            iErr = selmeria.mxdevice.Get_Boot_ErrorCode();
            bTemper = selmeria.mxdevice.Get_Temperature_Status();
            // Bit 0 sets the checksum flag and bit 1 the keyboard flag, so a code of 3 sets both.
            bChk = ((iErr & 1) > 0) ? true : false;
            bKeyB = ((iErr & 2) > 0) ? true : false;

            System.Console.WriteLine("Temperature_Status=" + bTemper);
            System.Console.WriteLine("Checksum_Error=" + bChk);
            System.Console.WriteLine("Keyboard_Error=" + bKeyB);
        }
    }
}
