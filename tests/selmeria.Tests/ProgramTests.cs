/*
 * Runs each sample program as its own process against a Device built from "key value" settings,
 * typing input into it where needed. Each test then checks the program's standard output, the
 * "[device]" lines on standard error, the exit code and the settings the device is left with.
 * Several tests run a program twice on one Device, showing that state such as read flags, deleted
 * messages and LED values carries from one run to the next. The serial tests put a socat
 * pseudo-terminal pair in the device directory, so that the port name and the file "far" are the
 * two ends of one line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace selmeria.Tests
{
    /// <summary>The programs, each run as a person runs it, against the stand-in.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Counts non-overlapping literal occurrences. Regex.Escape stops characters such as '+' or
        /// '.' in the searched text from acting as pattern syntax.
        /// </summary>
        static int Count(string text, string what)
        {
            return Regex.Matches(text, Regex.Escape(what)).Count;
        }

        [Theory]
        [InlineData("001_Watchdog")]
        [InlineData("002_mxwdgsample")]
        public void Watchdog_IsRefreshedOnEachEnterAndStoppedOnQ(string program)
        {
            // Two Enter presses and then q: the program must refresh the watchdog exactly twice,
            // stop it last and exit with 0.
            var r = new Device().Run(program, "\n\nq\n");
            Assert.DoesNotContain("Refresh fail.", r.Out);
            Assert.Contains("[device] watchdog started, 5000 ms", r.Err);
            Assert.Equal(2, Count(r.Err, "watchdog refreshed"));
            Assert.EndsWith("[device] watchdog stopped\n", r.Err);
            Assert.Equal(0, r.Code);
        }

        [Theory]
        [InlineData("001_Watchdog")]
        [InlineData("002_mxwdgsample")]
        public void Watchdog_ResetsTheDeviceWhenEnterIsNotPressedInTime(string program)
        {
            var watch = Stopwatch.StartNew();
            // Nothing is typed, so the 5000 ms watchdog must expire. The run must take between 5
            // and 14 seconds and end in a reset with no stop line.
            var r = new Device().Run(program, null, 15);
            Assert.InRange(watch.Elapsed.TotalSeconds, 5, 14);
            Assert.Contains("[device] watchdog expired after 5000 ms: device reset", r.Err);
            Assert.DoesNotContain("watchdog stopped", r.Err);
        }

        [Fact]
        public void GetBIOSInfo_ShowsTheChecksumAndKeyboardBits()
        {
            // bios_status 66 makes both flags print True, while 0 makes both print False, each
            // under its ErrorCode line.
            Assert.Equal("BIOS ErrorCode=66\nChecksum_Error=True\nKeyboard_Error=True\n", new Device("bios_status 66").Run("003_GetBIOSInfo").Out);
            Assert.Equal("BIOS ErrorCode=0\nChecksum_Error=False\nKeyboard_Error=False\n", new Device().Run("003_GetBIOSInfo").Out);
        }

        [Fact]
        public void GetGPRSError_NamesEachErrorBit()
        {
            // gprs_error 40 prints two error names, each followed by a blank line, and a zero mask
            // prints nothing at all.
            Assert.Equal("PINCODE_ERROR\n\nSIGNALSTRENGTH_ERROR\n\n", new Device("gprs_error 40").Run("004_GetGPRSError").Out);
            Assert.Equal("", new Device("gprs_error 0").Run("004_GetGPRSError").Out);
        }

        [Fact]
        public void BIOSAlarm_ShowsTemperatureAndBootErrors()
        {
            // boot_error 3 sets both boot flags and temperature_alarm 1 sets the temperature flag;
            // zeros give False for all three.
            Assert.Equal("Temperature_Status=True\nChecksum_Error=True\nKeyboard_Error=True\n",
                new Device("boot_error 3", "temperature_alarm 1").Run("005_BIOSAlarm").Out);
            Assert.Equal("Temperature_Status=False\nChecksum_Error=False\nKeyboard_Error=False\n",
                new Device("boot_error 0", "temperature_alarm 0").Run("005_BIOSAlarm").Out);
        }

        [Fact]
        public void SendSMS_SendsWhenTheSIMIsReadyAndFailsWithoutOne()
        {
            var r = new Device().Run("006_SendSMS");
            Assert.Contains("Send Success", r.Out);
            Assert.Contains("[device] SMS sent to 0912345678: This is test.", r.Err);
            // Without a SIM, the program prints the -1 result and no send reaches the device.
            r = new Device("sim 0").Run("006_SendSMS");
            Assert.Contains("Send Fail -1", r.Out);
            Assert.DoesNotContain("SMS sent", r.Err);
        }

        /// <summary>A socat pseudo-terminal pair: one end linked at the port name, the other "far".</summary>
        static Process SerialLine(Device device, string port)
        {
            // Both ends are raw with echo off and are linked inside the device directory, so the
            // program opening the port name reaches this line.
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=far")
            { WorkingDirectory = device.Dir, UseShellExecute = false });
            // Waits up to 100 × 50 ms = 5 s for the far link. If it never appears, the method
            // still returns, and a later open of far throws.
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(device.Dir, "far")); i++)
                Thread.Sleep(50);
            return socat;
        }

        [Fact]
        public void SerialSend_WritesTenLinesToTheFarEnd()
        {
            // The uart setting starts the register at a non-zero value, so reading 0 for port 3
            // afterwards shows that the program wrote it.
            var device = new Device("uart 48");
            using (var socat = SerialLine(device, "COM3:"))
            using (var far = new FileStream(Path.Combine(device.Dir, "far"), FileMode.Open, FileAccess.Read))
            {
                var read = new StreamReader(far);
                // The reader task starts before the program runs, so the ten lines are taken as
                // they arrive; ReadLine returns each line without its newline.
                var lines = System.Threading.Tasks.Task.Run(() => Enumerable.Range(0, 10).Select(i => read.ReadLine()).ToList());
                var r = device.Run("007_SerialSend");
                // The 10 s bound makes a silent port fail the test instead of hanging it.
                Assert.True(lines.Wait(10000));
                Assert.All(lines.Result, l => Assert.Equal("1234567890", l));
                Assert.Equal(10, Count(r.Out, "Send:1234567890"));
                Assert.Equal(0, device.Uart(3));
                // socat is killed explicitly, because disposing a Process object does not end the
                // process.
                socat.Kill();
            }
        }

        [Fact]
        public void SetInterface_SetsTheFourPortsToTheFourModes()
        {
            var device = new Device();
            device.Run("008_SetInterface", registry: Device.Registry);
            // After the run, ports 1 to 4 read modes 0, 2, 1 and 3, both from the device register
            // here and through da682.SerialInterface on the next line.
            Assert.Equal(new[] { 0, 2, 1, 3 }, Enumerable.Range(1, 4).Select(device.Uart));
            Assert.Equal(new[] { 0, 2, 1, 3 }, Enumerable.Range(1, 4).Select(p => (int)da682.SerialInterface.GetComPortInterface(p)));
        }

        [Fact]
        public void Buzzer_BeepsFor20Milliseconds()
        {
            // Standard error holds exactly the on and off lines; the 20 ms length of the beep is
            // not measured.
            Assert.Equal("[device] buzzer on\n[device] buzzer off\n", new Device().Run("009_Buzzer").Err);
        }

        [Fact]
        public void DeleteSMS_DeletesMessageOneForGood()
        {
            var device = new Device("sms 1 0 2026/12/01 08:00:00 0911222333 hello");
            Assert.Contains("DeleteSMS Success.", device.Run("010_DeleteSMS").Out);
            // The message entry is gone from the device settings, so a second run of the same
            // program on this device fails.
            Assert.Null(device["sms 1"]);
            Assert.Contains("DeleteSMS Fail.", device.Run("010_DeleteSMS").Out);
        }

        [Fact]
        public void RebootDevice_IsResetAfterMainHasReturned()
        {
            var r = new Device().Run("011_RebootDevice");
            // The program's only device output is a 10 ms watchdog that is then left to expire,
            // which resets the device.
            Assert.Equal("[device] watchdog started, 10 ms\n[device] watchdog expired after 10 ms: device reset\n", r.Err);
        }

        [Theory]
        [InlineData("012_simdisablepin", "pin_enabled 1", "PIN Disable", "0")]
        [InlineData("013_simenablepin", "pin_enabled 0", "PIN Enable", "1")]
        public void SimPin_IsSwitchedWithTheRightPinOnly(string program, string before, string message, string after)
        {
            // With default settings, the PIN the program uses matches, so the switch succeeds and
            // pin_enabled takes its new value.
            var device = new Device(before);
            Assert.Contains(message + " success.", device.Run(program).Out);
            Assert.Equal(after, device["pin_enabled"]);
            // With another PIN in force, the program reports failure and pin_enabled keeps its
            // value, checked by rebuilding the original setting string.
            device = new Device(before, "pin 1234");
            Assert.Contains(message + " fail.", device.Run(program).Out);
            Assert.Equal(before, "pin_enabled " + device["pin_enabled"]);
        }

        [Fact]
        public void ProgramLED_LightsEachValueAndSkipsTheRest()
        {
            var device = new Device();
            // 5 and 15 are lit and q ends the input. In the second run, 16 and x light nothing,
            // and debug_led keeps 15 from the first run.
            var r = device.Run("014_ProgramLED", "5\n15\nq\n");
            Assert.Equal("[device] debug LEDs 5\n[device] debug LEDs 15\n", r.Err);
            r = device.Run("014_ProgramLED", "16\nx\n");
            Assert.Equal("", r.Err);
            Assert.Equal("15", device["debug_led"]);
        }

        [Fact]
        public void SerialReceive_PrintsEachLineFromTheFarEnd()
        {
            var device = new Device("uart 12");
            using (var socat = SerialLine(device, "COM2:"))
            {
                var writer = System.Threading.Tasks.Task.Run(() =>
                {
                    Thread.Sleep(3000);
                    foreach (string line in new[] { "first", "second" })
                    {
                        // far is reopened for each line, and Length + 1 counts the newline, since
                        // ASCII encodes one byte per character.
                        using (var far = new FileStream(Path.Combine(device.Dir, "far"), FileMode.Open, FileAccess.Write))
                            far.Write(System.Text.Encoding.ASCII.GetBytes(line + "\n"), 0, line.Length + 1);
                        Thread.Sleep(700);
                    }
                });
                var r = device.Run("015_SerialReceive", "\n", 15, typeAfter: 6000);
                writer.Wait();
                socat.Kill();
                Assert.Contains("Recv:first\n", r.Out);
                Assert.Contains("Recv:second\n", r.Out);
                // The register started non-zero, so 0 for port 2 shows that the program set it.
                Assert.Equal(0, device.Uart(2));
            }
        }

        [Fact]
        public void GprsDiagnose_NamesEachFaultBit()
        {
            // diagnose 132 prints two fault names, each followed by a blank line, and the default
            // diagnose value prints none.
            Assert.Equal("GPRS Module Flow Control Error\n\nGPRS Module Error\n\n", new Device("diagnose 132").Run("016_gprsdiagnose").Out);
            Assert.Equal("", new Device().Run("016_gprsdiagnose").Out);
        }

        [Fact]
        public void ReceiveSMS_ShowsMessageOne()
        {
            var device = new Device("sms 1 0 2026/12/01 08:00:00 0911222333 see you at noon");
            Assert.Equal("Receiving message for index=1\nStatus: UNREAD\nDate:2026/12/01\nTime:08:00:00\nPhoneNumber:0911222333\nMessage:see you at noon\n",
                device.Run("017_ReceiveSMS").Out);
            // The first run marks the message read, so a second run shows READ; a device with no
            // message prints the does-not-exist line.
            Assert.Contains("Status: READ\n", device.Run("017_ReceiveSMS").Out);
            Assert.Contains("The Message does not exist.", new Device().Run("017_ReceiveSMS").Out);
        }

        [Fact]
        public void SimInputPin_UnlocksWithTheRightPinAndCostsAnAttemptOtherwise()
        {
            // pin_ok 0 leaves the enabled SIM locked; the program's PIN matches the default one,
            // so pin_ok becomes 1.
            var device = new Device("pin_enabled 1", "pin_ok 0");
            Assert.Contains("PIN authentication 0000 success.", device.Run("018_siminputpin").Out);
            Assert.Equal("1", device["pin_ok"]);
            device = new Device("pin_enabled 1", "pin_ok 0", "pin 4321");
            Assert.Contains("PIN authentication 0000 fail.", device.Run("018_siminputpin").Out);
            // With another PIN in force, the failed entry costs one attempt, leaving 2 of the
            // starting 3.
            Assert.Equal("2", device["pin_attempts"]);
        }

        [Fact]
        public void MessageQueue_DeliversEveryMessageOfTheFiveWriters()
        {
            // Enter is typed after 6 s, and by then the five writers must have delivered 30
            // messages each, 150 in all.
            var r = new Device().Run("019_MessageQueue", "\n", 20, typeAfter: 6000);
            Assert.Equal(150, Count(r.Out, "Received:"));
            for (int q = 1; q <= 5; q++)
            {
                // For each queue, the numbers must arrive as 29 down to 0 with no gap or repeat,
                // and that queue's closed line must appear.
                var received = Regex.Matches(r.Out, "Received:queue" + q + ":(\\d+)\n").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value));
                Assert.Equal(Enumerable.Range(0, 30).Reverse(), received);
                Assert.Contains("queue" + q + ":closed\n", r.Out);
            }
            Assert.EndsWith("Receive Queue closed\n", r.Out);
        }

        [Theory]
        [InlineData("021_SNTP/src/SNTP")]
        [InlineData("021_SNTP/src/SyncNTP")]
        public void Sntp_SynchronisesTheDeviceClock(string program)
        {
            // The rtc setting starts at 500, and the synchronised run must leave it at 0.
            var device = new Device("rtc 500");
            Assert.Contains("[device] clock synchronised with the time server (sync)", device.Run(program).Err);
            Assert.Equal("0", device["rtc"]);
        }

        [Fact]
        public void SetInterface022_SetsThePortInTheRegisterAndTheRegistry()
        {
            var device = new Device();
            // After this input, the program shows COM2 as RS422_MODE, and mode 2 must then be both
            // in the uart register and in the registry value.
            Assert.Contains("COM2:=RS422_MODE", device.Run("022_SetInterface/src/SetInterface", "1\n2\n2\n0\n").Out);
            Assert.Equal(2, device.Uart(2));
            Assert.Equal("2", device.RegistryValue(@"SOFTWARE\SELMERIA\COM", "COM2"));
        }

        [Fact]
        public void UartMode_SetsAndShowsAPortAndRefusesOtherModesOnPortThree()
        {
            var device = new Device();
            // Setting and then showing COM1 prints the RS485 two-wire line twice. Asking for mode
            // 2 on port 3 leaves RS232, with 0 stored in the registry.
            Assert.Equal(2, Count(device.Run("022_SetInterface/src/UartMode", "2\n1\n1\n1\n1\n0\n").Out, "COM1=RS485_2WIRE_MODE\n"));
            Assert.Contains("COM3=RS232_MODE\n", device.Run("022_SetInterface/src/UartMode", "2\n3\n2\n0\n").Out);
            Assert.Equal("0", device.RegistryValue(@"SOFTWARE\SELMERIA\COM", "COM3"));
        }
    }
}
