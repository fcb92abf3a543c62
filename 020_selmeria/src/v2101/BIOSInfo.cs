/*
 * Returns the byte from the Get_BIOS_Status export of mxdev.dll, called through P/Invoke with no
 * arguments.
 */
using System.Runtime.InteropServices;

namespace selmeria.v2101
{
    public class BIOSInfo
    {
        [DllImport("mxdev.dll", EntryPoint = "Get_BIOS_Status", SetLastError = true)]
        private static extern byte CEGet_BIOS_Status();
        public static byte Get_BIOS_Status()
        {
            return CEGet_BIOS_Status();
        }
    }
}
