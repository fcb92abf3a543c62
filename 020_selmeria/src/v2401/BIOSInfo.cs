/*
 * Returns the byte from the bios_get_status export of mxdev.dll, exposed here under the name
 * Get_BIOS_Status.
 */
using System.Runtime.InteropServices;

namespace selmeria.v2401
{
    public class BIOSInfo
    {
        [DllImport("mxdev.dll", EntryPoint = "bios_get_status", SetLastError = true)]
        private static extern byte CEGet_BIOS_Status();
        public static byte Get_BIOS_Status()
        {
            return CEGet_BIOS_Status();
        }
    }
}
