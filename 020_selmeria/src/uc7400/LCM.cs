/*
 * Drives an 8-row, 16-column character display on "LCM1:", opening and closing the device on every
 * call. It clears the screen, switches the backlight, and writes text. Text goes either at the
 * current cursor or after moving the cursor with separate column and row codes taken from alvinia.
 */
using System;
using System.Text;

namespace selmeria.uc7400
{
    public class LCM
    {
        public LCM()
        {
        }

        public UInt32 height
        {
            get { return 8; }
        }

        public UInt32 width
        {
            get { return 16; }
        }

        public void cls()
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                byte data = 0;
                dev.IoControl(alvinia.IOCTL_LCM_CLEAR, ref data);
                dev.Close();
            }
        }

        /// <summary>
        /// true sends the backlight-on code and false the off code, each with a zero byte.
        /// </summary>
        public void backlight_on(bool value)
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                byte data = 0;
                if (value)
                    dev.IoControl(alvinia.IOCTL_LCM_BACKLIGHT_ON, ref data);
                else
                    dev.IoControl(alvinia.IOCTL_LCM_BACKLIGHT_OFF, ref data);

                dev.Close();
            }
        }

        public bool write(string sContent)
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                Byte[] buf = Encoding.Default.GetBytes(sContent);
                int pcbWritten = 0;

                dev.WriteDev(buf, buf.Length, out pcbWritten);

                dev.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The column is sent before the row, each cast to byte so values above 255 wrap. The text
        /// is written only after both moves. Returns true once the device has opened.
        /// </summary>
        public bool write(string sContent, UInt32 x, UInt32 y)
        {
            alvinia dev = new alvinia("LCM1:");
            if (dev.Open())
            {
                Byte[] buf = Encoding.Default.GetBytes(sContent);
                int pcbWritten = 0;
                byte data;

                data = (byte)x;
                dev.IoControl(alvinia.IOCTL_LCM_GOTO_X, ref data);

                data = (byte)y;
                dev.IoControl(alvinia.IOCTL_LCM_GOTO_Y, ref data);

                dev.WriteDev(buf, buf.Length, out pcbWritten);

                dev.Close();
                return true;
            }

            return false;
        }
    }
}
