/*
 * Exercises the w406 cellular modem through its two APIs. The GPRS class is opened by each test
 * and closed at the end; its calls return 0 or -1 and fill ref arguments. GPRSFunction needs no
 * open call, takes NUL-terminated ASCII byte arrays and hands back AT answers as pointers to ANSI
 * strings. Each test first builds a Device from "key value" settings, then checks the modem's
 * answers against them. Changing a setting with Set partway through shows the modem reading the
 * new value on its next call. Device.Log returns the device lines an action writes, so they can be
 * compared exactly.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using selmeria.w406;
using Xunit;

namespace selmeria.Tests
{
    /// <summary>The cellular modem through both APIs of w406, on the stand-in's one modem.</summary>
    public class ModemTests
    {
        /// <summary>
        /// Fails the test at once if Open returns false, so every GPRS test starts from an opened
        /// modem; each caller closes the instance itself.
        /// </summary>
        static GPRS Open()
        {
            var gprs = new GPRS();
            Assert.True(gprs.Open());
            return gprs;
        }

        /// <summary>
        /// Appends the NUL terminator that the GPRSFunction byte-array parameters are given, so
        /// "AT" becomes the three bytes 'A', 'T', 0.
        /// </summary>
        static byte[] Z(string s)
        {
            return Encoding.ASCII.GetBytes(s + "\0");
        }

        // ---- GPRS ----

        [Fact]
        public void Gprs_ConnectsOnlyWithAReadySIM()
        {
            // The Device is built before Open, so its default settings, which give a ready SIM,
            // are in place for the connect; the variable is kept to change the sim setting later.
            var device = new Device();
            var gprs = Open();
            Assert.Equal(GPRS.ConnectionState.Disconnected, gprs.GetConnectionStatus());
            Assert.Equal(0, gprs.Connect("user", "secret"));
            Assert.Equal(GPRS.ConnectionState.Connected, gprs.GetConnectionStatus());
            Assert.Equal(0, gprs.Disconnect());
            Assert.Equal(GPRS.ConnectionState.Disconnected, gprs.GetConnectionStatus());
            // The SIM is removed after Open, yet Connect now returns -1, so the SIM state is read
            // when Connect is called, not fixed when Open ran.
            device.Set("sim", "0");
            Assert.Equal(-1, gprs.Connect());
            gprs.Close();
        }

        [Fact]
        public void Gprs_ReportsTheModemAndAnswersATCommandsFromItsState()
        {
            // The three settings feed, in order, the three readings checked on the next line:
            // signal 17, module temperature 55 and diagnose code 4.
            var device = new Device("signal 17", "module_temperature 55", "diagnose 4");
            var gprs = Open();
            Assert.Equal(new[] { 17, 55, 4 }, new[] { gprs.GetSignalStrength(), gprs.GetGPRSModuleTemperature(), gprs.Diagnose() });
            Assert.Equal("[device] signal LED shows strength 17\n", device.Log(() => gprs.UpdateSignalLed(17)));
            string answer = "";
            Assert.Equal(0, gprs.SendATCommand("AT", ref answer, 1000));
            Assert.Equal("OK", answer);
            gprs.SendATCommand("AT+CSQ", ref answer, 1000);
            // The answer is built from the signal setting, 17, plus a fixed second field, with OK
            // on its own line after CRLF.
            Assert.Equal("+CSQ: 17,99\r\nOK", answer);
            gprs.SendATCommand("AT+CPIN?", ref answer, 1000);
            Assert.Equal("+CPIN: READY\r\nOK", answer);
            // A dial command is refused: the call returns -1, and ERROR overwrites the previous
            // answer held in the ref string.
            Assert.Equal(-1, gprs.SendATCommand("ATD0911222333;", ref answer, 1000));
            Assert.Equal("ERROR", answer);
            gprs.Close();
        }

        [Fact]
        public void Gprs_SimWantsThePinThenThePukAfterThreeWrongOnes()
        {
            var device = new Device("pin_enabled 1");
            var gprs = Open();
            Assert.Equal(GPRS.SIMCardState.NeedPINCode, gprs.GetSIMCardStatus());
            // Each wrong PIN costs one attempt from the starting three: 2 remain after the first
            // failure and 0 after the third, and then the SIM wants the PUK.
            for (int left = 2; left >= 0; left--)
            {
                Assert.Equal(-1, gprs.InputPINCode("1111"));
                Assert.Equal(left, gprs.GetPINAttemptCount());
            }
            Assert.Equal(GPRS.SIMCardState.NeedPUKCode, gprs.GetSIMCardStatus());
            // While the PUK is needed, even a PIN entry fails. Only UnlockSIMCard with the right
            // PUK clears the lock, resets the count to 3 and makes its second argument the PIN in
            // force.
            Assert.Equal(-1, gprs.InputPINCode("0000"));
            Assert.Equal(-1, gprs.UnlockSIMCard("87654321", "1234"));
            Assert.Equal(0, gprs.UnlockSIMCard("12345678", "1234"));
            Assert.Equal(GPRS.SIMCardState.Ready, gprs.GetSIMCardStatus());
            Assert.Equal(3, gprs.GetPINAttemptCount());
            // ChangePINCode and PinEnable check their first argument against the current PIN, so
            // after the change the old PIN no longer disables the lock.
            Assert.Equal(-1, gprs.ChangePINCode("0000", "9999"));
            Assert.Equal(0, gprs.ChangePINCode("1234", "9999"));
            Assert.Equal("9999", device["pin"]);
            Assert.Equal(-1, gprs.PinEnable("1234", false));
            Assert.Equal(0, gprs.PinEnable("9999", false));
            Assert.Equal(0, gprs.GetPinEnableStatus());
            // Removing the SIM is reported as NoSIMCard, even with the PIN lock already switched
            // off.
            device.Set("sim", "0");
            Assert.Equal(GPRS.SIMCardState.NoSIMCard, gprs.GetSIMCardStatus());
            gprs.Close();
        }

        [Fact]
        public void Gprs_StoresSendsReceivesAndDeletesMessages()
        {
            // The fields after each index are the read flag, date, time, sender and text; message
            // 1 is read and message 2 unread.
            var device = new Device("sms 1 1 2026/11/30 23:59:00 0911000111 old news", "sms 2 0 2026/12/01 08:00:00 0911222333 see you at noon");
            var gprs = Open();
            Assert.Equal(0, gprs.SetSMSStorageBase(GPRS.StorageBase.CellularModule));
            Assert.Equal(GPRS.StorageBase.CellularModule, gprs.GetSMSStorageBase());
            // A value outside the named StorageBase members is refused with -1.
            Assert.Equal(-1, gprs.SetSMSStorageBase((GPRS.StorageBase)5));
            int maximum = 0;
            // Two messages are stored, and the capacity of 30 comes back through the ref argument.
            Assert.Equal(2, gprs.GetSMSMessagesCount(ref maximum));
            Assert.Equal(30, maximum);
            var sent = new GPRS.SMSMSG { phone_number = "0933444555", msg_text = "on my way" };
            // The send writes one device line naming the number and text. The count of 1 after a
            // single delete shows that the sent message was not added to storage.
            Assert.Equal("[device] SMS sent to 0933444555: on my way\n", device.Log(() => Assert.Equal(0, gprs.SendSMS(0, sent))));
            var msg = new GPRS.SMSMSG();
            Assert.Equal(0, gprs.RecvSMS(2, 0, ref msg));
            // msg_length is 15, the length of the stored text, and been_read still reads 0 for the
            // unread message.
            Assert.Equal(new object[] { 0u, "2026/12/01", "08:00:00", "0911222333", "see you at noon", 15u },
                new object[] { msg.been_read, msg.msg_date, msg.msg_time, msg.phone_number, msg.msg_text, msg.msg_length });
            Assert.Equal(0, gprs.DeleteSMS(2));
            Assert.Equal(1, gprs.GetSMSMessagesCount(ref maximum));
            // Once message 2 is deleted, reading it and deleting it again both return -1.
            Assert.Equal(-1, gprs.RecvSMS(2, 0, ref msg));
            Assert.Equal(-1, gprs.DeleteSMS(2));
            gprs.Close();
        }

        // ---- GPRSFunction ----

        [Fact]
        public void GprsFunction_ConnectsDetectsAndReportsErrors()
        {
            // The gprs_error setting is what GetGPRSError returns as its error mask, checked below
            // against two flags combined with OR.
            var device = new Device("gprs_error 12");
            var f = new GPRSFunction();
            Assert.Equal(0, f.GPRSAutoDetect());
            // Passing true as the first argument connects, so DetectConnection gives 1; passing
            // false disconnects, giving 0.
            Assert.Equal(0, f.GPRSConnect(true, false, 0));
            Assert.Equal(1, f.DetectConnection());
            f.GPRSConnect(false, false, 0);
            Assert.Equal(0, f.DetectConnection());
            Assert.Equal(GPRSFunction.FLOWCONTROL_ERROR | GPRSFunction.PINCODE_ERROR, f.GetGPRSError());
            // Marshal.PtrToStringAnsi copies the returned ANSI string into a managed one; an
            // unknown command yields ERROR.
            Assert.Equal("+CPIN: READY\r\nOK", Marshal.PtrToStringAnsi(f.SendATCommand(Z("AT+CPIN?"))));
            Assert.Equal("ERROR", Marshal.PtrToStringAnsi(f.SendATCommand(Z("AT+XYZ"))));
            // With no SIM, both auto-detect and connect fail with -1.
            device.Set("sim", "0");
            Assert.Equal(-1, f.GPRSAutoDetect());
            Assert.Equal(-1, f.GPRSConnect(true, false, 0));
        }

        [Fact]
        public void GprsFunction_SendsReceivesAndDeletesMessages()
        {
            var device = new Device("sms 1 0 2026/12/01 08:00:00 0911222333 see you at noon");
            var f = new GPRSFunction();
            // Unlike GPRS.SendSMS, this API takes the number and the text as NUL-terminated byte
            // arrays, and the device line it produces is the same.
            Assert.Equal("[device] SMS sent to 0933444555: on my way\n", device.Log(() => Assert.Equal(0, f.SendSMS(Z("0933444555"), Z("on my way")))));
            // The first read shows the message as UNREAD and marks it read, so the second read on
            // the next line gives READ.
            global::alvinia.SMS sms = f.ReceiveSMS(1);
            Assert.Equal(new[] { "2026/12/01", "08:00:00", "UNREAD", "0911222333", "see you at noon" },
                new[] { sms.chDate, sms.chTime, sms.chStatus, sms.chPhoneNumber, sms.chMessage });
            Assert.Equal("READ", f.ReceiveSMS(1).chStatus);
            Assert.Equal(0, f.DeleteSMS(1));
            // A missing message is not reported through a return code: ReceiveSMS gives a
            // structure whose date is null, while DeleteSMS returns -1.
            Assert.Null(f.ReceiveSMS(1).chDate);
            Assert.Equal(-1, f.DeleteSMS(1));
        }

        [Fact]
        public void GprsFunction_PinAndPukAsTheSimWants()
        {
            // With the PIN enabled and a single attempt left, status 2 means the PIN is needed;
            // one wrong PIN moves it to 3, the PUK state.
            var device = new Device("pin_enabled 1", "pin_attempts 1");
            var f = new GPRSFunction();
            Assert.Equal(2, f.GetPINLockStatus());
            Assert.Equal(-1, f.PINAuthenticate(Z("1111")));
            Assert.Equal(3, f.GetPINLockStatus());
            Assert.Equal(-1, f.PUKAuthenticate(Z("11111111")));
            // The right PUK brings the status to 0. PUKAuthenticate takes no new PIN, and the next
            // line changes the PIN from the value the test expects to be in force after the
            // unlock.
            Assert.Equal(0, f.PUKAuthenticate(Z("12345678")));
            Assert.Equal(0, f.GetPINLockStatus());
            Assert.Equal(0, f.SetPINCode(Z("0000"), Z("2468")));
            Assert.Equal(-1, f.PINDisable(Z("0000")));
            Assert.Equal(0, f.PINDisable(Z("2468")));
            Assert.Equal("0", device["pin_enabled"]);
            Assert.Equal(0, f.PINEnable(Z("2468")));
            // Clearing pin_ok relocks the SIM, giving status 2 again, and the PIN set above then
            // authenticates it.
            device.Set("pin_ok", "0");
            Assert.Equal(2, f.GetPINLockStatus());
            Assert.Equal(0, f.PINAuthenticate(Z("2468")));
            Assert.Equal(0, f.GetPINLockStatus());
        }
    }
}
