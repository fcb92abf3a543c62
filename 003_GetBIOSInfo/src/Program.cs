/*
 * Reads a BIOS status code, prints it, then prints two boolean flags taken from single bits of it.
 */
using System;
using selmeria.v2101;

namespace GetBIOSInfo
{
    class Program
    {
        static void Main(string[] args)
        {
            int ErrorCode = 0;
            bool ChecksumError = false;
            bool KeyboardError = false;
            
            ErrorCode = BIOSInfo.Get_BIOS_Status();
            Console.WriteLine("BIOS ErrorCode=" + ErrorCode.ToString());
            // Each flag tests one mask bit: code 66 (0x42) sets both, 64 only ChecksumError.
            ChecksumError = ((ErrorCode & 0x40) > 0) ? true : false;
            KeyboardError = ((ErrorCode & 0x02) > 0) ? true : false;

            Console.WriteLine("Checksum_Error=" + ChecksumError.ToString());
            Console.WriteLine("Keyboard_Error=" + KeyboardError.ToString());
        }
    }
}
