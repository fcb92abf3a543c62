using System.Runtime.InteropServices;

namespace alvinia
{
    /// <summary>
    /// A short message as GPRSFunction.ReceiveSMS gives it.
    /// </summary>
    public struct SMS
    {
        public string chDate;
        public string chTime;
        public string chStatus;
        public string chPhoneNumber;
        public string chMessage;
    }

    /// <summary>
    /// A short message as the device returns it: NUL-terminated fields held by value, the text
    /// ending in a carriage return.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SMS_r
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] chDate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] chTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] chStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] chPhoneNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] chMessage;
    }
}
