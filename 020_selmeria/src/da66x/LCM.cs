/*
 * Drives a two-row character display and its four keys through the device named "LCM1:". Each
 * public method creates its own alvinia object, opens it, sends control codes or a raw write, and
 * closes it again. No handle is held between calls, so the methods can be called in any order. The
 * control codes are computed once into static fields by CTL_CODE. A positioned write sends the
 * cursor position as a packed LCM_POS before writing the text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace selmeria.da66x
{
    public class LCM
    {
        // contructor
        public LCM()
        {
        }


        /// <summary>
        /// Two one-byte fields laid out in declaration order. Marshal.SizeOf gives 2, so the driver
        /// receives x followed by y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LCM_POS
        {
            [MarshalAs(UnmanagedType.U1)]
            public Byte x;
            [MarshalAs(UnmanagedType.U1)]
            public Byte y;
        }

        // Control codes
        private static UInt32 CTL_CODE(UInt32 DeviceType, UInt32 Function, UInt32 Method, UInt32 Access)
        {
            // Packs the fields as the Windows CTL_CODE macro does: device type from bit 16 up,
            // access in bits 14-15, function in bits 2-13 and method in bits 0-1. With every other
            // argument 0 the result is the function shifted left by 2. For example, CTL_CODE(0,
            // 45, 0, 0) = 180 and CTL_CODE(0, 1, 0, 0) = 4.
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        // Clear LCM display
        private static uint IOCTL_LCM_CLEAR = CTL_CODE(0, 1, 0, 0);

        // Get the length of LCM in x-direction
        private static uint IOCTL_LCM_GET_X_RANGE = CTL_CODE(0, 2, 0, 0);

        // Get the length of LCM in y-direction
        private static uint IOCTL_LCM_GET_Y_RANGE = CTL_CODE(0, 3, 0, 0);

        // Clean the current line in LCM
        private static uint IOCTL_LCM_CLEAN_LINE = CTL_CODE(0, 8, 0, 0);

        // Set the LED (Light Emitting Diode) on LCM
        private static uint IOCTL_LED_SET = CTL_CODE(0, 11, 0, 0);
        // Get the LED (Light Emitting Diode) status on LCM
        private static uint IOCTL_LED_GET = CTL_CODE(0, 12, 0, 0);

        // Get KEYPAD_MENU_STATE <- Get the KEYPAD_MENU_STATE [0:disable 1:enable]
        private static uint IOCTL_KEYPAD_GET_MENU_STATE = CTL_CODE(0, 41, 0, 0);

        // Get KEYPAD_SELE_STATE <- Get the KEYPAD_SELECT_STATE [0:disable 1:enable]
        private static uint IOCTL_KEYPAD_GET_SELE_STATE = CTL_CODE(0, 42, 0, 0);

        // Get KEYPAD_DOWN_STATE <- Get the KEYPAD_DOWN_STATE [0:disable 1:enable]
        private static uint IOCTL_KEYPAD_GET_DOWN_STATE = CTL_CODE(0, 43, 0, 0);

        // Get KEYPAD_UP_STATE <- Get the KEYPAD_UP_STATE [0:disable 1:enable]
        private static uint IOCTL_KEYPAD_GET_UP_STATE = CTL_CODE(0, 44, 0, 0);

        // GOTO_XY
        private static uint IOCTL_LCM_GOTO_XY = CTL_CODE(0, 45, 0, 0);

        // GET_XY
        private static uint IOCTL_LCM_GET_XY = CTL_CODE(0, 46, 0, 0);

        // Make LCM cursor to be visible
        private static uint IOCTL_LCM_CURSOR_ON = CTL_CODE(0, 47, 0, 0);

        // Make LCM cursor to be invisible
        private static uint IOCTL_LCM_CURSOR_OFF = CTL_CODE(0, 48, 0, 0);

        // Make LCM cursor to blink
        private static uint IOCTL_LCM_BLINK_ON = CTL_CODE(0, 49, 0, 0);

        // Make LCM cursor keeps in on state
        private static uint IOCTL_LCM_BLINK_OFF = CTL_CODE(0, 50, 0, 0);

        /// <summary>
        /// Row count is a constant; nothing is read from the device.
        /// </summary>
        public UInt32 height
        {
            get { return 2; }
        }
        public UInt32 width
        {
            get { return 16; }
        }

        public void cls()
        {
            // If Open fails nothing is sent and the caller is not told.
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                byte data = 0;
                dev.IoControl(IOCTL_LCM_CLEAR, ref data);
                dev.Close();
            }

            dev = null;
        }

        /// <summary>
        /// Reads the four keys with four control calls on one open handle, in the order menu,
        /// select, down, up. The single outData byte receives each answer and is overwritten by the
        /// next call. Only a value of exactly 1 gives true; any other value gives false. If Open
        /// fails, all four ref arguments keep the values the caller passed in.
        /// </summary>
        public void getKeyState(ref bool menu, ref bool up, ref bool down, ref bool sel)
        {
            alvinia dev = new alvinia("LCM1:");
            byte inData = 0;
            byte outData = 0;

            if (dev.Open())
            {
                dev.IoControl(IOCTL_KEYPAD_GET_MENU_STATE, ref inData, ref outData);
                if (outData == 1)
                    menu = true;
                else
                    menu = false;
                dev.IoControl(IOCTL_KEYPAD_GET_SELE_STATE, ref inData, ref outData);
                if (outData == 1)
                    sel = true;
                else
                    sel = false;
                dev.IoControl(IOCTL_KEYPAD_GET_DOWN_STATE, ref inData, ref outData);
                if (outData == 1)
                    down = true;
                else
                    down = false;
                dev.IoControl(IOCTL_KEYPAD_GET_UP_STATE, ref inData, ref outData);
                if (outData == 1)
                    up = true;
                else
                    up = false;

                dev.Close();
            }

            dev = null;
        }

        /// <summary>
        /// Text goes out at the current cursor position, encoded with Encoding.Default, so the byte
        /// count can differ from the character count. The result only tells whether the device
        /// opened; pcbWritten is not examined.
        /// </summary>
        public bool write(string sContent)
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                Byte[] buf = Encoding.Default.GetBytes(sContent);
                int pcbWritten = 0;
                dev.WriteDev(buf, buf.Length, out pcbWritten);

                dev.Close();
                dev = null;
                return true;
            }

            dev = null;
            return false;
        }

        /// <summary>
        /// x and y are cast to byte, so values above 255 wrap; for example, x = 260 becomes column
        /// 4.
        /// </summary>
        public bool write(string sContent, UInt32 x, UInt32 y)
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                Byte[] buf = Encoding.Default.GetBytes(sContent);
                int pcbWritten = 0;

                LCM_POS data;
                data.x = (byte)x;
                data.y = (byte)y;
                int size = Marshal.SizeOf(data);
                // The goto call takes a pointer and a length, so the struct is copied into
                // unmanaged memory here. That memory is freed only after the write and the close.
                IntPtr pdata = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(data, pdata, false);
                // The cursor has to move before the write so the text starts at (x, y). No output
                // buffer is expected.
                dev.IoControl(IOCTL_LCM_GOTO_XY, pdata, size, IntPtr.Zero, 0);

                dev.WriteDev(buf, buf.Length, out pcbWritten);
                dev.Close();
                Marshal.FreeHGlobal(pdata);
                dev = null;

                return true;
            }

            dev = null;
            return false;
        }

    }
}
