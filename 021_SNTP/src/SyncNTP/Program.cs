/*
 * Opens the device "NTP0:" through mxdevice and sends it the ASCII request "sync" with a
 * service-control IOCTL, then frees the request buffer and closes the device. The control code is
 * built once by CTL_CODE from the constants below. No output buffer is passed, so nothing is read
 * back.
 */
using selmeria;

namespace SyncNTP
{
    class Program
    {
        /// <summary>
        /// Of these constants, only FILE_DEVICE_SERVICE, METHOD_BUFFERED and FILE_ANY_ACCESS feed a
        /// control code here.
        /// </summary>
        public const uint FILE_DEVICE_HAL = 0x00000101;
        public const uint FILE_DEVICE_CONSOLE = 0x00000102;
        public const uint FILE_DEVICE_PSL = 0x00000103;
        public const uint FILE_DEVICE_SERVICE = 0x00000104;
        public const uint FILE_DEVICE_NLED = 0x00000105;
        public const uint FILE_DEVICE_NOTIFY = 0x00000106;
        public const uint METHOD_BUFFERED = 0x00000000;
        public const uint METHOD_IN_DIRECT = 0x00000001;
        public const uint METHOD_OUT_DIRECT = 0x00000002;
        public const uint METHOD_NEITHER = 0x00000003;
        public const uint FILE_ANY_ACCESS = 0x00000000;
        public const uint FILE_READ_ACCESS = 0x00000001;
        public const uint FILE_WRITE_ACCESS = 0x00000002;

        // 定义 IOCTL_SERVICE_CONTROL 控制码
        public static uint IOCTL_SERVICE_CONTROL = CTL_CODE(FILE_DEVICE_SERVICE, 0x0007, METHOD_BUFFERED, FILE_ANY_ACCESS);

        private static void Main(string[] args)
        {
            // 打开设备
            var device = new mxdevice("NTP0:");
            // If the device fails to open, Main returns without sending anything.
            if (device.Open()) {
                string str = "sync";
                int _RetLen = 0;
                var outputBuffer = System.IntPtr.Zero;
                // 调用 IOCTL 方法 IOCTL_SERVICE_CONTROL
                var _Buffer = System.Runtime.
                    InteropServices.Marshal.
                    AllocHGlobal(str.Length);
                // The four ASCII bytes of "sync" are the request.
                System.Runtime.InteropServices.Marshal.Copy(System.Text.Encoding.ASCII.GetBytes(str), 0, _Buffer, str.Length);

                // The call's result is not checked. str.Length works as the byte count because
                // ASCII encodes each character as one byte.
                device.DeviceIoControl(
                    IOCTL_SERVICE_CONTROL,
                    _Buffer,
                    str.Length, // InBufferSize
                    outputBuffer, //OutBuffer
                    0, // OutBufferSize
                    ref _RetLen,
                    outputBuffer);

                // The buffer is freed only after the call returns, since the request is read from
                // it during the call.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(_Buffer);
                device.Close();
            }
        }

        /// <summary>
        /// Packs the fields into one word, for example (0x104 &lt;&lt; 16) | (0 &lt;&lt; 14) | (7
        /// &lt;&lt; 2) | 0 = 0x0104001C for IOCTL_SERVICE_CONTROL.
        /// </summary>
        private static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }
    }
}
