/*
 * Wraps one named device of the embedded computer behind a Win32 handle from coredll.dll, plus two
 * static BIOS queries from mxdev.dll that need no handle. Open calls CreateFileW for exclusive
 * read-write access, and every later write or control request passes the stored m_handle to the
 * native call. Control codes are built by CTL_CODE with device type, access and method all 0, so
 * each equals its function number times four. The IoControl overloads differ only in how buffers
 * are marshalled: raw pointers, a single byte, or a uint by reference. The structs here fix the
 * byte layout of what goes into or comes out of those buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria
{
    /// <summary>
    /// A device of the embedded computer, opened by name through coredll.dll ("UCS1:", "DIO1:",
    /// @"\\.\LEDDev", "COM2:" ...). The handle stays open from Open to Close; every request goes
    /// through it.
    /// </summary>
    public class mxdevice
    {
        /// <summary>
        /// Sequential layout keeps port before data, two 4-byte ints, so a pointer to it hands the
        /// driver 8 bytes in declared order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _DIO
        {
            public int port;
            public int data;
        }

        /// <summary>
        /// Same layout as _DIO: port then data, 8 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _GPIO
        {
            public int port;
            public int data;
        }

        /// <summary>
        /// Two 4-byte unsigned ints, frequency first and duration second.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MXBeep
        {
            public uint nHz;
            public uint nMilliSeconds;
        }

        /// <summary>
        /// Eight 2-byte fields in the order of the Win32 SYSTEMTIME, 16 bytes, so a marshalled copy
        /// can be handed over as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// The UART mode registers, two bits a port: ports 1-4 in PortValED04, 5-8 in PortValED0C,
        /// 9-12 in PortValEA04 and 13-16 in PortValEA0C.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct UARTMode
        {
            /// <summary>
            /// Four single bytes, so the whole struct is 4 bytes with no padding.
            /// </summary>
            public byte PortValED04;
            public byte PortValED0C;
            public byte PortValEA04;
            public byte PortValEA0C;
        }

        /// <summary>
        /// Packs the parts into one code: device type from bit 16, access from bit 14, function
        /// from bit 2, method in bits 0-1. With type, access and method 0, as every call here
        /// passes, the code is the function shifted by 2: CTL_CODE(0, 0x50, 0, 0) gives 0x140 for
        /// IOCTL_GET_DIN.
        /// </summary>
        private static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        // Control codes; stubs/device.h holds the same table.
        public static uint IOCTL_LCM_CLEAR = CTL_CODE(0, 1, 0, 0);
        /// <summary>
        /// Function 4 shifted by 2 gives 16; IOCTL_LCM_CLEAR above is 1 &lt;&lt; 2 = 4.
        /// </summary>
        public static uint IOCTL_LCM_GOTO_X = CTL_CODE(0, 4, 0, 0);
        public static uint IOCTL_LCM_GOTO_Y = CTL_CODE(0, 5, 0, 0);
        public static uint IOCTL_LCM_BACKLIGHT_ON = CTL_CODE(0, 6, 0, 0);
        public static uint IOCTL_LCM_BACKLIGHT_OFF = CTL_CODE(0, 7, 0, 0);
        public static uint IOCTL_RTC_SET = CTL_CODE(0, 0x2A, 0, 0);
        public static uint IOCTL_RTC_GET = CTL_CODE(0, 0x2B, 0, 0);
        public static uint IOCTL_GET_DIN = CTL_CODE(0, 0x50, 0, 0);
        public static uint IOCTL_GET_DOUT = CTL_CODE(0, 0x51, 0, 0);
        public static uint IOCTL_SET_DOUT = CTL_CODE(0, 0x52, 0, 0);
        public static uint IOCTL_GET_DIN_ALL = CTL_CODE(0, 0x53, 0, 0);
        public static uint IOCTL_SET_DEBUG_LED = CTL_CODE(0, 0x60, 0, 0);
        public static uint IOCTL_GET_DEBUG_LED = CTL_CODE(0, 0x61, 0, 0);
        public static uint IOCTL_SET_LED = CTL_CODE(0, 0x62, 0, 0);
        public static uint IOCTL_GET_LED = CTL_CODE(0, 0x63, 0, 0);
        public static uint IOCTL_SIGNAL_LED = CTL_CODE(0, 0x64, 0, 0);
        public static uint IOCTL_GPIO_BEEP_ON = CTL_CODE(0, 0x6A, 0, 0);
        public static uint IOCTL_GPIO_SET_IO = CTL_CODE(0, 0x70, 0, 0);
        public static uint IOCTL_GPIO_SET = CTL_CODE(0, 0x71, 0, 0);
        public static uint IOCTL_GPIO_GET = CTL_CODE(0, 0x72, 0, 0);
        public static uint IOCTL_GET_MODE = CTL_CODE(0, 0x80, 0, 0);
        public static uint IOCTL_SET_MODE = CTL_CODE(0, 0x81, 0, 0);
        /// <summary>
        /// 0xA4 shifted by 2 gives 0x290.
        /// </summary>
        public static uint IOCTL_START_WDG = CTL_CODE(0, 0xA4, 0, 0);
        public static uint IOCTL_STOP_WDG = CTL_CODE(0, 0xA5, 0, 0);
        public static uint IOCTL_REFRESH_WDG = CTL_CODE(0, 0xA6, 0, 0);
        public static uint IOCTL_BUZZER_ON = CTL_CODE(0, 0xA7, 0, 0);
        public static uint IOCTL_BUZZER_OFF = CTL_CODE(0, 0xA8, 0, 0);

        // Raw codes of the serial ports, not built with CTL_CODE.
        public const uint SELMERIA_SET_OP_MODE = 0x442;
        public const uint SELMERIA_GET_OP_MODE = 0x443;

        /// <summary>
        /// Both access flags are OR-ed together in Open, asking for read and write on one handle.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Makes CreateFileW fail rather than create anything when no device has the name.
        /// </summary>
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// The value CreateFileW returns on failure, reused as the closed state of m_handle.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// SetLastError keeps the native error so Marshal.GetLastWin32Error can read it after a
        /// failed call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int CloseHandle(IntPtr hObject);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
            out int lpNumberOfBytesWritten, IntPtr lpOverlapped);
        /// <summary>
        /// The four overloads bind the same native DeviceIoControl with different marshalling; a
        /// ref argument passes the address of the caller's variable, so the driver reads and writes
        /// it in place.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool CEDeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize,
            IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool CEDeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize,
            ref uint lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool CEDeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref uint lpInBuffer, int nInBufferSize,
            ref uint lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool CEDeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref byte lpInBuffer, int nInBufferSize,
            ref byte lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Plain functions of mxdev.dll, not device requests, so they take no handle.
        /// </summary>
        [DllImport("mxdev.dll", EntryPoint = "Get_Boot_ErrorCode", SetLastError = true)]
        private static extern int CEGet_Boot_ErrorCode();
        [DllImport("mxdev.dll", EntryPoint = "Get_Temperature_Status", SetLastError = true)]
        private static extern bool CEGet_Temperature_Status();

        private string m_name;
        /// <summary>
        /// Starts invalid so isOpen is false until Open succeeds.
        /// </summary>
        private IntPtr m_handle = INVALID_HANDLE_VALUE;

        public mxdevice(string name)
        {
            m_name = name;
        }

        public bool Open()
        {
            // Share mode 0 asks for exclusive access: while this handle is held, another
            // CreateFileW on the same name fails.
            m_handle = CreateFileW(m_name, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // Success is judged only by the handle differing from -1.
            return isOpen();
        }

        public void Close()
        {
            // CloseHandle is skipped when nothing was opened; resetting afterwards makes a second
            // Close do nothing.
            if (isOpen())
                CloseHandle(m_handle);
            m_handle = INVALID_HANDLE_VALUE;
        }

        public bool isOpen()
        {
            // Only -1 counts as closed; any other handle value reads as open.
            return m_handle != INVALID_HANDLE_VALUE;
        }

        public bool WriteDev(byte[] buffer, int length, out int written)
        {
            // WriteFile returns nonzero on success; written receives the count the device
            // accepted.
            return WriteFile(m_handle, buffer, length, out written, IntPtr.Zero) != 0;
        }

        public bool DeviceIoControl(uint code, IntPtr inBuffer, int inSize, IntPtr outBuffer, int outSize, ref int bytesReturned, IntPtr overlapped)
        {
            return CEDeviceIoControl(m_handle, code, inBuffer, inSize, outBuffer, outSize, ref bytesReturned, overlapped);
        }

        public bool DeviceIoControl(uint code, IntPtr inBuffer, int inSize, ref uint outBuffer, int outSize, ref int bytesReturned, IntPtr overlapped)
        {
            return CEDeviceIoControl(m_handle, code, inBuffer, inSize, ref outBuffer, outSize, ref bytesReturned, overlapped);
        }

        public bool IoControl(uint code)
        {
            // No input or output buffer: the code alone is the request.
            return IoControl(code, IntPtr.Zero, 0, IntPtr.Zero, 0);
        }

        /// <summary>
        /// The input pointer goes to the driver with size 0; the driver knows what it points to.
        /// </summary>
        public bool IoControl(uint code, IntPtr inBuffer)
        {
            return IoControl(code, inBuffer, 0, IntPtr.Zero, 0);
        }

        public bool IoControl(uint code, IntPtr inBuffer, IntPtr outBuffer)
        {
            // Both sizes are 0, as in the one-pointer form; the driver knows what each pointer
            // holds.
            return IoControl(code, inBuffer, 0, outBuffer, 0);
        }

        public bool IoControl(uint code, IntPtr inBuffer, int inSize, IntPtr outBuffer, int outSize)
        {
            // The driver fills bytesReturned, but it is dropped; callers only learn success or
            // failure.
            int bytesReturned = 0;
            return DeviceIoControl(code, inBuffer, inSize, outBuffer, outSize, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// Sends one byte, with no output.
        /// </summary>
        public bool IoControl(uint code, ref byte data)
        {
            // The output buffer must still be an address, so a local byte is passed with size 0.
            byte none = 0;
            int bytesReturned = 0;
            return CEDeviceIoControl(m_handle, code, ref data, 1, ref none, 0, ref bytesReturned, IntPtr.Zero);
        }

        public bool IoControl(uint code, ref byte inData, ref byte outData)
        {
            int bytesReturned = 0;
            // One byte each way; outData receives the driver's answer in place.
            return CEDeviceIoControl(m_handle, code, ref inData, 1, ref outData, 1, ref bytesReturned, IntPtr.Zero);
        }

        public bool IoControl(uint code, ref uint inData, int inSize, ref uint outData, int outSize)
        {
            int bytesReturned = 0;
            // The caller gives both sizes, and each ref points at a single uint, so a size above 4
            // would reach past the variable.
            return CEDeviceIoControl(m_handle, code, ref inData, inSize, ref outData, outSize, ref bytesReturned, IntPtr.Zero);
        }

        /// <summary>
        /// The BIOS boot error code: bit 0 a checksum error, bit 1 a keyboard error.
        /// </summary>
        public static int Get_Boot_ErrorCode()
        {
            // Static: no Open is needed before calling.
            return CEGet_Boot_ErrorCode();
        }

        /// <summary>
        /// True while the BIOS reports a temperature alarm.
        /// </summary>
        public static bool Get_Temperature_Status()
        {
            return CEGet_Temperature_Status();
        }
    }

    /// <summary>
    /// The same device class under the name the older models use.
    /// </summary>
    public class alvinia : mxdevice
    {
        /// <summary>
        /// Only stores the name; Open must still be called before any request.
        /// </summary>
        public alvinia(string name) : base(name)
        {
        }
    }
}
