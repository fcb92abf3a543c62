/*
 * Wraps the native cellular modem API in mxdev.dll in one instance class that covers GPRS data
 * connections, AT commands, SIM PIN handling and SMS storage. Open gets a handle from
 * cellular_modem_open and keeps it in fd. Every other instance method passes that fd to its native
 * call, so Open must succeed first; Close releases the handle and resets fd to 0. Most methods
 * return the native Int32 result unchanged, while GetConnectionStatus, GetSMSStorageBase and
 * GetSIMCardStatus turn it into the nested enums. RecvSMS and SendSMS move message fields between
 * the SMSMSG struct and the native string and count parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace selmeria.w406
{ 
    public class GPRS
    {
        public enum ConnectionState
        {
            Connected = 0,
            Disconnected = 1
        }

        public enum StorageBase
        {
            SIMCard = 0,
            CellularModule = 1,
            Both = 2
        }

        public enum SIMCardState
        {
            Ready = 0,
            NoSIMCard = 1,
            NeedPINCode = 2,
            NeedPUKCode = 3
        }

        /// <summary>
        /// Carries one message in either direction: SendSMS reads only phone_number, msg_text and
        /// msg_length, while RecvSMS fills all six fields.
        /// </summary>
        public struct SMSMSG //short message
        {
            public uint been_read;
            public string msg_date;
            public string msg_time;
            public string phone_number;
            public uint msg_length;
            public string msg_text;
        }

        public const uint MAX_SMS_BYTES = 512; 

        /// <summary>
        /// Each code is a distinct power of two, so several can share one value and be tested with
        /// bitwise AND; for example 8 | 32 gives 40, and 40 &amp; GPRS_ERROR_PINCODE is nonzero.
        /// </summary>
        public const uint GPRS_ERROR_BAUDRATE_COM3 = 1;
        public const uint GPRS_ERROR_BAUDRATE_COM4 = 2;
        public const uint GPRS_ERROR_FLOWCONTROL = 4;
        public const uint GPRS_ERROR_PINCODE = 8;
        public const uint GPRS_ERROR_TEMPERATURE = 16;
	    public const uint GPRS_ERROR_SIGNAL_STRENGTH	= 32;
	    public const uint GPRS_ERROR_RADIOBAND		    = 64;
	    public const uint GPRS_ERROR_MODULE		= 128;

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_open")]
        private static extern uint cellular_modem_open();

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_close")]
        private static extern void cellular_modem_close(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_send_cmd")]
        private static extern Int32 wcs_cellular_modem_send_cmd(UInt32 fd, string atcmd, ref string recv, UInt32 timeout);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_gprs_get_signal_strength")]
        private static extern Int32 cellular_modem_gprs_get_signal_strength(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_gprs_establish_connection")]
        private static extern Int32 wcs_cellular_modem_gprs_establish_connection(UInt32 fd, string user, string password);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_gprs_abort_connection")]
        private static extern Int32 cellular_modem_gprs_abort_connection(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_gprs_check_connection_status")]
        private static extern Int32 cellular_modem_gprs_check_connection_status(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_gprs_diagnose_status")]
        private static extern Int32 cellular_modem_gprs_diagnose_status(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sms_set_storage_base")]
        private static extern Int32 cellular_modem_sms_set_storage_base(UInt32 fd, int mode);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sms_get_storage_base")]
        private static extern Int32 cellular_modem_sms_get_storage_base(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sms_get_message_count")]
        private static extern Int32 cellular_modem_sms_get_message_count(UInt32 fd, ref Int32 maximum);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sms_send_message")]
        private static extern Int32 wcs_cellular_modem_sms_send_message(UInt32 fd, uint msg_mode, string szPhoneNumber, string szText, uint PDU_Length);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sms_recv_message")]
        private static extern Int32 wcs_cellular_modem_sms_recv_message(UInt32 fd, Int32 index, uint msg_mode,
                    ref string  szPhoneNumber, ref string szText, ref string szDate, ref string szTime,
	                ref Int32 nRead, ref Int32 nTextLen);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sms_delete_message")]
        private static extern Int32 cellular_modem_sms_delete_message(UInt32 fd, Int32 index);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sim_get_sim_card_status")]
        private static extern Int32 cellular_modem_sim_get_sim_card_status(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sim_get_pin_attempt_count")]
        private static extern Int32 cellular_modem_sim_get_pin_attempt_count(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sim_authenticate_pin_code")]
        private static extern Int32 wcs_cellular_modem_sim_authenticate_pin_code(UInt32 fd, string pin_code);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sim_assign_pin_code")]
        private static extern Int32 wcs_cellular_modem_sim_assign_pin_code(UInt32 fd, string old_pin_code, string new_pin_code);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sim_unlock_pin_code")]
        private static extern Int32 wcs_cellular_modem_sim_unlock_pin_code(UInt32 fd, string puk_code, string new_pin_code);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "wcs_cellular_modem_sim_enable_pin_code")]
        private static extern Int32 wcs_cellular_modem_sim_enable_pin_code(UInt32 fd, string pin_code, int enable);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_sim_get_pin_enable_status")]
        private static extern Int32 cellular_modem_sim_get_pin_enable_status(UInt32 fd);

        [DllImport("mxdev.dll", SetLastError = true, EntryPoint = "cellular_modem_gprs_get_module_temperature")]
        private static extern Int32 cellular_modem_gprs_get_module_temperature(UInt32 fd);

        /// <summary>
        /// Imported from coredll.dll and public, unlike the mxdev.dll imports; UpdateSignalLed uses
        /// it to send a control code to the modem handle.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, EntryPoint = "DeviceIoControl")]
        public static extern Boolean _DeviceIoControl(IntPtr hDevice, UInt32 dwIoControlCode,
                ref Int32 lpInBuffer, Int32 nInBufferSize,
                IntPtr lpOutBuffer, Int32 nOutBufferSize,
                ref Int32 lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Native modem handle, where 0 means not open. Open sets it, Close puts it back to 0, and
        /// every other method passes it through unchanged.
        /// </summary>
        private UInt32 fd = 0;
        public GPRS()
        {
            fd = 0;
        }

        ~GPRS()
        {

        }

        public Boolean Open()
        {
            // An existing nonzero handle is kept, so calling Open twice does not ask the native
            // layer for a second handle.
            if (fd == 0)
                fd = cellular_modem_open();

            // Both 0 and 0xFFFFFFFF count as a failed open. fd goes back to 0, so a later Open
            // tries again.
            if (fd == 0xFFFFFFFF || fd == 0)
            {
                fd = 0;
                return false;
            }

            return true;
        }

        public void Close()
        {
            // fd is reset after the native close so that the next Open requests a new handle
            // instead of keeping the closed one.
            cellular_modem_close(fd);
            fd = 0;
        }

	    public Int32 Connect()
        {
            // Passing null for both user and password leaves credentials to the native call; the
            // two-argument overload supplies them.
            return wcs_cellular_modem_gprs_establish_connection(fd, null, null);
        }

	    public Int32 Connect(string user, string password)
        {
            return wcs_cellular_modem_gprs_establish_connection(fd, user, password);
        }

	    public Int32 Disconnect()
        {
            return cellular_modem_gprs_abort_connection(fd);
        }

	    public Int32 SendATCommand(String atCmd, ref string szRecv, UInt32 timeout)
        {
            // szRecv is passed by ref so the native call can return the modem's reply text in it,
            // and the return value is the native status.
            return wcs_cellular_modem_send_cmd(fd, atCmd, ref szRecv, timeout);
        }

	    public Int32 GetSignalStrength()
        {
            return cellular_modem_gprs_get_signal_strength(fd);
        }

        public void UpdateSignalLed(Int32 Strength)
        {
            Int32 dwBytesReturned = 0;
            // The modem handle is reused as the device handle. Strength goes as a four-byte input
            // buffer with no output buffer, and the Boolean result of DeviceIoControl is not
            // passed back.
            IntPtr h = new IntPtr(fd);
            _DeviceIoControl(h,
                        mxdevice.IOCTL_SIGNAL_LED,
                        ref Strength, sizeof(int),
                        IntPtr.Zero, 0, ref dwBytesReturned,
                        IntPtr.Zero);
        }

        public ConnectionState GetConnectionStatus()
        {
            Int32 nRet = cellular_modem_gprs_check_connection_status(fd);

            // Only a native result of exactly 0 means Connected; any other value, including a
            // negative one, reports Disconnected.
            if (0 == nRet)
                return ConnectionState.Connected;
            else
                return ConnectionState.Disconnected;
        }

	    public Int32 GetGPRSModuleTemperature()
        {
            return cellular_modem_gprs_get_module_temperature(fd);
        }

        public Int32 Diagnose()
        {
            return cellular_modem_gprs_diagnose_status(fd);
        }

        public Int32 GetPINAttemptCount()
        {
            return cellular_modem_sim_get_pin_attempt_count(fd);
        }

        public StorageBase GetSMSStorageBase()
        {
            Int32 nRet = cellular_modem_sms_get_storage_base(fd);
            // The cast does no range check. 0, 1 and 2 map to SIMCard, CellularModule and Both,
            // while any other result, such as -1, becomes an enum value with no name.
            return (StorageBase)nRet;
        }

        public Int32 SetSMSStorageBase(StorageBase mode)
        {
            // The native call receives the enum's underlying number, so Both is sent as 2.
            return cellular_modem_sms_set_storage_base(fd, (Int32)mode);
        }

        public SIMCardState GetSIMCardStatus()
        {
            Int32 nRet = 0;

            nRet = cellular_modem_sim_get_sim_card_status(fd);

            // Only 1, 2 and 3 map to problem states. 0 and any other value, for example -1, fall
            // through to Ready.
            switch (nRet)
            {
                case 1: return SIMCardState.NoSIMCard;
                case 2: return SIMCardState.NeedPINCode;
                case 3: return SIMCardState.NeedPUKCode;

                default: return SIMCardState.Ready;
            }
        }

        public Int32 GetPinEnableStatus()
        {
            return cellular_modem_sim_get_pin_enable_status(fd);
        }

        public Int32 PinEnable(string pin_code, Boolean bEnable)
        {
            // The Boolean becomes the integer flag the native call takes: true sends 1 and false
            // sends 0.
            if (bEnable)
                return wcs_cellular_modem_sim_enable_pin_code(fd, pin_code, 1);
            else
                return wcs_cellular_modem_sim_enable_pin_code(fd, pin_code, 0);
        }

        public Int32 InputPINCode(string password)
        {
            return wcs_cellular_modem_sim_authenticate_pin_code(fd, password);
        }

        public Int32 UnlockSIMCard(string puk, string pin)
        {
            return wcs_cellular_modem_sim_unlock_pin_code(fd, puk, pin);
        }

        public Int32 ChangePINCode(string oldpin, string newpin)
        {
            return wcs_cellular_modem_sim_assign_pin_code(fd, oldpin, newpin);
        }

        public Int32 GetSMSMessagesCount(ref Int32 maximum)
        {
            // maximum is passed by ref so the native call can fill it, and the return value is the
            // native result.
            return cellular_modem_sms_get_message_count(fd, ref maximum); 
        }

        public Int32 SendSMS(uint msg_mode, SMSMSG msg)
        {
            // msg_length is passed as the native PDU_Length argument; been_read, msg_date and
            // msg_time are not sent.
            return wcs_cellular_modem_sms_send_message(fd, msg_mode, msg.phone_number, msg.msg_text, msg.msg_length);
        }

        public Int32 RecvSMS(Int32 index, uint msg_mode, ref SMSMSG msg)
        {
            // nRead and nTextLen start at -1. If the native call leaves them unchanged, the uint
            // casts below turn them into 4294967295.
            Int32 nRead = -1, nTextLen = -1, nRecv = 0;

            // Each string field is set to an empty string before the call, so none of the ref
            // arguments goes in as null.
            msg.phone_number = "";
            msg.msg_text = "";
            msg.msg_date = "";
            msg.msg_time = "";

            nRecv = wcs_cellular_modem_sms_recv_message(fd, index, msg_mode, 
                        ref msg.phone_number, ref msg.msg_text, ref msg.msg_date, ref msg.msg_time, 
			            ref nRead, ref nTextLen);

            // Both counts are copied into the struct whatever nRecv holds, so callers check the
            // return value before relying on msg.
            msg.msg_length = (uint)nTextLen;
            msg.been_read = (uint)nRead;

            return nRecv;
        }

        public Int32 DeleteSMS(Int32 index)
        {
            return cellular_modem_sms_delete_message(fd, index);
        }
    }
}
