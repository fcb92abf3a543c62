/*
 * Sends one control request to the device "UCS1:". Main opens it through selmeria.mxdevice, copies
 * the ASCII bytes of "sync" into unmanaged memory, and issues IOCTL_SERVICE_CONTROL with that
 * buffer as input and no output buffer. It then frees the buffer and closes the device. If Open
 * returns false, nothing else runs. The IOCTL fields are computed by CTL_CODE when the class is
 * first used.
 */
using System;
using System.Runtime.InteropServices;

namespace SNTP
{
    class Program
    {
        public const uint OPEN_EXISTING = 0x03;
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        #region Define control code
        public const uint FILE_DEVICE_HAL       = 0x00000101;
        public const uint FILE_DEVICE_CONSOLE   = 0x00000102;
        public const uint FILE_DEVICE_PSL       = 0x00000103;
        public const uint FILE_DEVICE_SERVICE   = 0x00000104;
        public const uint FILE_DEVICE_NLED      = 0x00000105;
        public const uint FILE_DEVICE_NOTIFY    = 0x00000106;

        public const uint METHOD_BUFFERED = 0x00000000;
        public const uint METHOD_IN_DIRECT = 0x00000001;
        public const uint METHOD_OUT_DIRECT = 0x00000002;
        public const uint METHOD_NEITHER = 0x00000003;

        public static uint IOCTL_GPIO_BEEP_ON = 424;

        public const uint FILE_ANY_ACCESS = 0;
        public const uint FILE_READ_ACCESS = 1;
        public const uint FILE_WRITE_ACCESS = 2;

        /// <summary>
        /// Worked example: (0x101 &lt;&lt; 16) | (0x0f &lt;&lt; 2) gives 0x0101003C.
        /// </summary>
        public static uint IOCTL_HAL_REBOOT  = CTL_CODE(FILE_DEVICE_HAL, 0x0f, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_RTC_SET = CTL_CODE(0x00, 0x2A, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static uint IOCTL_RTC_GET = CTL_CODE(0x00, 0x2B, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_START_WDG = CTL_CODE(0x00, 0xA4, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_STOP_WDG = CTL_CODE(0x00, 0xA5, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_REFRESH_WDG = CTL_CODE(0x00, 0xA6, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_BUZZER_ON   = CTL_CODE(0x00, 0xa7, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_BUZZER_OFF  = CTL_CODE(0x00, 0xa8, METHOD_BUFFERED, FILE_ANY_ACCESS);

        /// <summary>
        /// Worked example: (0x104 &lt;&lt; 16) | (0x7 &lt;&lt; 2) gives 0x0104001C, the code Main
        /// sends.
        /// </summary>
        public static uint IOCTL_SERVICE_CONTROL = CTL_CODE(FILE_DEVICE_SERVICE, 0x7, METHOD_BUFFERED, FILE_ANY_ACCESS);

        public static uint IOCTL_SYNC_NTP    = CTL_CODE(0x00, 0xa7, METHOD_BUFFERED, FILE_ANY_ACCESS);

        /// <summary>
        /// Shifts the device type to bit 16, access to bit 14 and function to bit 2, and ORs in the
        /// method at bits 0–1. Fields are not masked, so a value too wide for its range spills into
        /// the neighbouring field.
        /// </summary>
        private static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return(((DeviceType)<<16)|((Access)<<14)|((Function)<<2)|(Method));
        }
        #endregion

        #region Define Multi-port
        public const uint SELMERIA_SET_OP_MODE = 0x442;
        public const uint SELMERIA_GET_OP_MODE = 0x443;

        public const uint RS232_MODE        = 0;
        public const uint RS485_2WIRE_MODE  = 1;
        public const uint RS422_MODE        = 2;
        public const uint RS485_4WIRE_MODE  = 3;
        #endregion Define Multi-port

        static void Main(string[] args)
        {
            selmeria.mxdevice p = new selmeria.mxdevice("UCS1:");
            if (p.Open())
            {
                string s = "sync";
                int bytesReturned = 0;

                // The four ASCII bytes of "sync" are the request; its length is the input size.
                var length = s.Length;
                // ASCII encodes one byte per character, so the string length equals the byte count
                // copied into the buffer.
                var ptr = Marshal.AllocHGlobal(length);
                Marshal.Copy(System.Text.Encoding.ASCII.GetBytes(s), 0, ptr, length);
                // The output pointer is IntPtr.Zero with size 0, so only bytesReturned can report
                // on the result.
                p.DeviceIoControl(IOCTL_SERVICE_CONTROL, ptr, length, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
                // The buffer is released only after DeviceIoControl returns, because the device
                // reads from ptr during the call.
                Marshal.FreeHGlobal(ptr);
                p.Close();
            }
        }
    }
}
