using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace selmeria.Tests
{
    /// <summary>The library's classes in this process, against the stand-in.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// throwOnError is true, so a model without the class makes GetType throw instead of giving
        /// null; "v460.GPIO" resolves to selmeria.v460.GPIO.
        /// </summary>
        static Type Class(string name)
        {
            return typeof(mxdevice).Assembly.GetType("selmeria." + name, true);
        }

        /// <summary>Calls a static method, or a method of the object given.</summary>
        static object Call(Type type, string method, object target, params object[] args)
        {
            // Single throws unless exactly one public method has that name and argument count, so
            // a class with two overloads of the same arity cannot be reached this way.
            var m = type.GetMethods().Single(x => x.Name == method && x.GetParameters().Length == args.Length);
            var p = m.GetParameters();
            // Each argument is converted to its parameter's type: an int becomes an enum member
            // through Enum.ToObject (2 becomes the SerialMode whose value is 2), anything else
            // goes through Convert.ChangeType (int 60000 to the parameter's numeric type). target
            // is null for static methods.
            return m.Invoke(target, args.Select((a, i) => p[i].ParameterType.IsEnum ? Enum.ToObject(p[i].ParameterType, a)
                : Convert.ChangeType(a, p[i].ParameterType)).ToArray());
        }

        static object Registry(string key, string name)
        {
            // Reads the image MONO_REGISTRY_PATH names; OpenSubKey gives null for a missing key,
            // so GetValue then throws and the test fails.
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key).GetValue(name);
        }

        // ---- watchdogs ----

        [Theory]
        [InlineData("da681")] [InlineData("da682")] [InlineData("ia26x")] [InlineData("uc712x")] [InlineData("v2101")]
        [InlineData("v2401")] [InlineData("v460")] [InlineData("v481")] [InlineData("w406")]
        public void Watchdog_StartsRefreshesAndStops(string model)
        {
            // A Device with no lines starts with an empty state file.
            var device = new Device();
            var type = Class(model + ".Watchdog");
            object w = Activator.CreateInstance(type);
            object[] results = null;
            // The results are gathered inside the logged action, so all three calls run while
            // standard error is captured, in the order start, refresh, stop.
            string log = device.Log(() => results = new[] { Call(type, "start", w, 60000), Call(type, "refresh", w), Call(type, "stop", w) });
            Assert.Equal(new object[] { true, true, true }, results);
            Assert.Equal("[device] watchdog started, 60000 ms\n[device] watchdog refreshed\n[device] watchdog stopped\n", log);
        }

        [Fact]
        public void Watchdog_RefreshBeforeStartFails()
        {
            var device = new Device();
            Assert.Equal("", device.Log(() => Assert.False(new v2401.Watchdog().refresh())));
        }

        [Fact]
        public void Watchdog_Uc8400OpensRefreshesAndCloses()
        {
            var device = new Device();
            var w = new uc8400.Watchdog();
            string log = device.Log(() => { Assert.True(w.Open(60000)); Assert.True(w.Refresh()); w.Close(); });
            Assert.Equal("[device] watchdog started, 60000 ms\n[device] watchdog refreshed\n[device] watchdog stopped\n", log);
        }

        [Fact]
        public void Watchdog_MxwdgV2416AndV2420AnswerTrueWithoutTheDevice()
        {
            var device = new Device();
            string log = device.Log(() =>
            {
                var a = new mxwdg.watchdog();
                // && short-circuits: refresh runs only if open succeeded, and one assertion covers
                // both.
                Assert.True(a.mxwdg_open(5) && a.mxwdg_refresh());
                a.mxwdg_close();
                foreach (SELMERIA.IWatchdog w in new SELMERIA.IWatchdog[] { new v2416.watchdog(), new v2420.watchdog() })
                {
                    Assert.True(w.Open(5) && w.Refresh());
                    w.Close();
                }
            });
            Assert.Equal("", log);
        }

        // ---- digital I/O ----

        [Theory]
        [InlineData("ia26x")] [InlineData("uc7400")] [InlineData("v2100")] [InlineData("v2101")] [InlineData("v2400")] [InlineData("v2401")]
        [InlineData("v2420")] [InlineData("v460")] [InlineData("w406")] [InlineData("mc4610")] [InlineData("da710")]
        public void DigitalInput_ReadsEachLineAndAllAsAByte(string model)
        {
            new Device("din 5");
            var type = Class(model + ".DigitalInput");
            Assert.Equal(new object[] { 1, 0, 1 }, new object[] { Call(type, "Get", null, 0), Call(type, "Get", null, 1), Call(type, "Get", null, 2) });
            // GetAll returns every input as one byte, here the whole value 5.
            Assert.Equal((byte)5, Call(type, "GetAll", null));
            // Line -1 is out of range and answers -1 instead of throwing.
            Assert.Equal(-1, Call(type, "Get", null, -1));
        }

        [Theory]
        [InlineData("ia26x")] [InlineData("uc7400")] [InlineData("v2100")] [InlineData("v2101")] [InlineData("v2400")] [InlineData("v2401")]
        [InlineData("v2420")] [InlineData("v460")] [InlineData("w406")] [InlineData("mc4610")] [InlineData("da710")]
        public void DigitalOutput_SetThenGetAndRangesRefused(string model)
        {
            var device = new Device();
            var type = Class(model + ".DigitalOutput");
            Assert.True((bool)Call(type, "Set", null, 1, 1));
            Assert.Equal(1, Call(type, "Get", null, 1));
            Assert.Equal("2", device["dout"]);
            Assert.True((bool)Call(type, "Set", null, 1, 0));
            Assert.Equal(0, Call(type, "Get", null, 1));
            // Level 2 is refused, as is port 9, whose Get answers -1.
            Assert.False((bool)Call(type, "Set", null, 1, 2));
            Assert.False((bool)Call(type, "Set", null, 9, 1));
            Assert.Equal(-1, Call(type, "Get", null, 9));
            // dout still reads 0 after the refused calls, so they wrote nothing.
            Assert.Equal("0", device["dout"]);
        }

        [Fact]
        public void Uc8400Dio_ReadsAndSwitchesPortsZeroToThreeWhileOpen()
        {
            var device = new Device("din 2");
            var dio = new uc8400.DIO();
            // Before Open, reads fail with -1.
            Assert.Equal(-1, dio.GetInputSignal(1));
            Assert.True(dio.Open());
            // din 2 is binary 10: only port 1 is high.
            Assert.Equal(1, dio.GetInputSignal(1));
            Assert.True(dio.SetOutputSignalHigh(3));
            Assert.Equal(1, dio.GetOutputSignal(3));
            Assert.True(dio.SetOutputSignalLow(3));
            Assert.Equal(0, dio.GetOutputSignal(3));
            // Port 4 lies outside 0-3 and is refused both for reading and for writing.
            Assert.Equal(-1, dio.GetInputSignal(4));
            Assert.False(dio.SetOutputSignalHigh(4));
            dio.Close();
        }

        // ---- serial interfaces ----

        [Theory]
        [InlineData("da66x")] [InlineData("ia26x")] [InlineData("uc712x")] [InlineData("uc7400")] [InlineData("v2101")]
        [InlineData("v460")] [InlineData("w406")] [InlineData("uc8400")] [InlineData("v2401")]
        public void SerialInterface_SetsThePortModeWithOneByte(string model)
        {
            var device = new Device();
            var type = Class(model + ".SerialInterface");
            Assert.True((bool)Call(type, "SetComPortInterface", null, "COM2:", 2));
            // Uart(2) takes bits 2-3 of the uart state: if the state holds 8 (binary 1000), (8 >>
            // 2) & 3 gives 2.
            Assert.Equal(2, device.Uart(2));
            // The refused mode 7 and the unknown name COMX: both leave port 2 at mode 2.
            Assert.False((bool)Call(type, "SetComPortInterface", null, "COM2:", 7));
            Assert.False((bool)Call(type, "SetComPortInterface", null, "COMX:", 1));
            Assert.Equal(2, device.Uart(2));
            // Only v2401 is checked for also recording the mode in the registry under COM2.
            if (model == "v2401")
                Assert.Equal(2, Registry(@"SOFTWARE\SELMERIA\COM", "COM2"));
        }

        [Fact]
        public void SerialInterface_Da682SetsAndReadsTheModeRegisters()
        {
            var device = new Device();
            // This model takes port numbers instead of device names.
            Assert.True(da682.SerialInterface.SetComPortInterface(6, da682.SerialInterface.SerialMode.RS422_MODE));
            Assert.True(da682.SerialInterface.SetComPortInterface(5, da682.SerialInterface.SerialMode.RS485_4WIRE_MODE));
            Assert.Equal(da682.SerialInterface.SerialMode.RS422_MODE, da682.SerialInterface.GetComPortInterface(6));
            // The registers show RS485_4WIRE as 3 and RS422 as 2; ports 5 and 6 sit at bits 8-9
            // and 10-11, so with no other port set the state holds 3 * 256 + 2 * 1024 = 2816.
            Assert.Equal(new[] { 3, 2 }, new[] { device.Uart(5), device.Uart(6) });
            // Port 17 lies past the sixteen ports the registers cover and reads as UNKNOWN.
            Assert.Equal(da682.SerialInterface.SerialMode.UNKNOWN, da682.SerialInterface.GetComPortInterface(17));
        }

        [Fact]
        public void SerialInterface_V2100SetsThroughMxdev()
        {
            var device = new Device();
            Assert.True(v2100.SerialInterface.SetComPortInterface(3, v2100.SerialInterface.SerialMode.RS485_4WIRE_MODE));
            Assert.Equal(v2100.SerialInterface.SerialMode.RS485_4WIRE_MODE, v2100.SerialInterface.GetComPortInterface(3));
            // The value 5 cast to SerialMode is refused.
            Assert.False(v2100.SerialInterface.SetComPortInterface(3, (v2100.SerialInterface.SerialMode)5));
            Assert.Equal(v2100.SerialInterface.SerialMode.UNKNOWN, v2100.SerialInterface.GetComPortInterface(17));
        }

        [Fact]
        public void SerialInterface_V481SetsTheRegistersAndTheRegistry()
        {
            var device = new Device();
            Assert.True(v481.SerialInterface.SetComPortInterface(@"\\.\COM1", 6, v481.SerialInterface.SerialMode.RS422_MODE));
            Assert.Equal(v481.SerialInterface.SerialMode.RS422_MODE, v481.SerialInterface.GetComPortInterface(@"\\.\COM1", 6));
            Assert.Equal(2, device.Uart(6));
            Assert.Equal(2, Registry(@"SOFTWARE\SELMERIA\COM", "COM6"));
            // An unknown device name gives UNKNOWN instead of failing the call.
            Assert.Equal(v481.SerialInterface.SerialMode.UNKNOWN, v481.SerialInterface.GetComPortInterface("COMX:", 6));
            // Without the registry key the registers are set all the same.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\SELMERIA\COM");
            // With the key gone, the set still succeeds and the register shows RS-232 as 0; the
            // finally copies the image back over the shared folder so later tests in this process
            // find the key again.
            try
            {
                Assert.True(v481.SerialInterface.SetComPortInterface(@"\\.\COM1", 6, v481.SerialInterface.SerialMode.RS232_MODE));
                Assert.Equal(0, device.Uart(6));
            }
            finally { Device.CopyRegistry(Device.Registry); }
        }

        [Fact]
        public void SerialInterface_Da710SetsThePortAndBothRegistryCopies()
        {
            var device = new Device();
            // RS485_2WIRE is stored as 1 in both registry copies, under 1180 and 1380.
            Assert.True(da710.SerialInterface.SetComPortInterface(2, da710.SerialInterface.SerialMode.RS485_2WIRE_MODE));
            Assert.Equal(da710.SerialInterface.SerialMode.RS485_2WIRE_MODE, da710.SerialInterface.GetComPortInterface(2));
            Assert.Equal(new object[] { 1, 1 }, new[] { Registry(@"SOFTWARE\SELMERIA\COM\1180", "COM2"), Registry(@"SOFTWARE\SELMERIA\COM\1380", "COM2") });
            // Port 20 is refused.
            Assert.False(da710.SerialInterface.SetComPortInterface(20, da710.SerialInterface.SerialMode.RS422_MODE));
        }

        [Theory]
        [InlineData("mc4610")] [InlineData("v2400")] [InlineData("v2420")]
        public void SerialInterface_KeepsTheModeInTheRegistryForPortsOneToFour(string model)
        {
            new Device();
            var type = Class(model + ".SerialInterface");
            // Call turns the int 2 into the model's SerialMode member with value 2.
            Assert.True((bool)Call(type, "SetComPortInterface", null, 3, 2));
            // Convert.ToInt32 works whether the model returns an enum or an int.
            Assert.Equal(2, Convert.ToInt32(Call(type, "GetComPortInterface", null, 3)));
            // Port 5 lies outside 1-4: the set is refused and the get answers 0.
            Assert.False((bool)Call(type, "SetComPortInterface", null, 5, 1));
            Assert.Equal(0, Convert.ToInt32(Call(type, "GetComPortInterface", null, 5)));
            // Port 3 goes back to 0 so the shared image is left with that value.
            Assert.True((bool)Call(type, "SetComPortInterface", null, 3, 0));
            // A port with no value in the registry reads as RS-232.
            var com = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SELMERIA\COM", true);
            // Once COM4 has no value the get must answer RS-232 (0); the finally writes COM4 back
            // as a DWord 0.
            com.DeleteValue("COM4");
            try { Assert.Equal(0, Convert.ToInt32(Call(type, "GetComPortInterface", null, 4))); }
            finally { com.SetValue("COM4", 0u, RegistryValueKind.DWord); com.Close(); }
        }

        [Fact]
        public void Serial_V2416AndV2420KeepTheModeInTheRegistry()
        {
            new Device();
            foreach (ISerial s in new ISerial[] { new v2416.serial(), new v2420.serial() })
            {
                // Port 5 is refused and port 4 accepted: these classes stop at port 4.
                Assert.False(s.Open(5));
                Assert.True(s.Open(4));
                Assert.True(s.SetInterface(3));
                Assert.Equal(3, s.GetInterface());
                // Mode 4 is refused and the stored mode stays 3.
                Assert.False(s.SetInterface(4));
                Assert.Equal(3, s.GetInterface());
                s.Close();
            }
        }

        // ---- buzzers ----

        [Fact]
        public void Buzzers_BeepAsTheStandInPrints()
        {
            var device = new Device();
            var bz = new uc8400.Buzzer();
            // Before Open, Beep returns false.
            Assert.False(bz.Beep(10));
            string log = device.Log(() =>
            {
                // A static beep with frequency and duration prints one line carrying both.
                da66x.Buzzer.Beep(1000, 100);
                uc7400.Buzzer.Beep(2000, 50);
                ia26x.Buzzer.BeepOn(); ia26x.Buzzer.BeepOff();
                uc712x.Buzzer.BeepOn(); uc712x.Buzzer.BeepOff();
                w406.Buzzer.BeepOn(); w406.Buzzer.BeepOff();
                // uc8400's Beep(10) prints an on and off pair, the fourth of the repeated pairs
                // expected below.
                Assert.True(bz.Open() && bz.Beep(10));
                bz.Close();
            });
            // Two beep lines, then four on and off pairs in call order: ia26x, uc712x, w406,
            // uc8400.
            Assert.Equal("[device] beep 1000 Hz, 100 ms\n[device] beep 2000 Hz, 50 ms\n"
                + string.Concat(Enumerable.Repeat("[device] buzzer on\n[device] buzzer off\n", 4)), log);
        }

        // ---- LCM, keypads ----

        [Fact]
        public void Lcm_Da66xWritesAtTheCursorAndReadsTheKeypad()
        {
            var device = new Device("keypad 9");
            var lcm = new da66x.LCM();
            // A write without a position continues after the last text: "Hi" at column 3 takes
            // columns 3 and 4, so "!" lands at 5,1.
            string log = device.Log(() => { lcm.cls(); lcm.write("Hi", 3, 1); lcm.write("!"); });
            Assert.Equal("[device] LCM cleared\n[device] LCM at 3,1: Hi\n[device] LCM at 5,1: !\n", log);
            // down and sel start true, so the check shows getKeyState overwrites every flag rather
            // than only setting some.
            bool menu = false, up = false, down = true, sel = true;
            lcm.getKeyState(ref menu, ref up, ref down, ref sel);
            Assert.Equal(new[] { true, true, false, false }, new[] { menu, up, down, sel });
        }

        [Fact]
        public void Lcm_Uc7400ClearsLightsAndWritesAt()
        {
            var device = new Device();
            var lcm = new uc7400.LCM();
            // backlight_on(true) and backlight_on(false) print on and off respectively, each in
            // call order between the LCM lines.
            string log = device.Log(() => { lcm.cls(); lcm.backlight_on(true); lcm.write("Yo", 2, 4); lcm.backlight_on(false); });
            Assert.Equal("[device] LCM cleared\n[device] LCM backlight on\n[device] LCM at 2,4: Yo\n[device] LCM backlight off\n", log);
        }

        static int WaitForClick(Device device, string interrupt, Action<KeyClickHandler> listen)
        {
            // clicked stays 0 when no click arrives in time, so a missing event fails the caller's
            // assertion with 0.
            int clicked = 0;
            var done = new ManualResetEvent(false);
            listen((s, key) => { clicked = key; done.Set(); });
            // The keys line lists pending interrupts: 54 first, then the one under test.
            device.Set("keys", "54 " + interrupt);
            done.WaitOne(5000);
            return clicked;
        }

        /// <summary>
        /// A local delegate type lets WaitForClick take one handler for both models; the lambdas at
        /// the call sites forward each event to it.
        /// </summary>
        delegate void KeyClickHandler(object sender, int key);

        [Fact]
        public void KeyPad_ListenersGetTheirKeyNumberWhenTheInterruptComes()
        {
            var device = new Device();
            var da = new da66x.KeyPad("sel");
            // "sel" on da66x is key 2, raised through interrupt 51.
            Assert.Equal(2, WaitForClick(device, "51", h => { da.KeyClick += (s, k) => h(s, k); da.listen(); }));
            da.stop();
            // Only 51 was consumed; 54, which no listener holds, stays in the state.
            Assert.Equal("54", device["keys"]);
            var uc = new uc7400.KeyPad("F4");
            // uc7400's "F4" is key 4, raised through interrupt 53.
            Assert.Equal(4, WaitForClick(device, "53", h => { uc.KeyClick += (s, k) => h(s, k); uc.listen(); }));
            uc.stop();
            // Unknown key names throw, and names are case-sensitive: "f1" is refused where "F1" is
            // accepted.
            Assert.Throws<Exception>(() => new da66x.KeyPad("XYZ"));
            Assert.Throws<Exception>(() => new uc7400.KeyPad("f1"));
        }

        [Fact]
        public void KeyPad_ReportsEveryPressAlsoAfterStopAndListenAgain()
        {
            var device = new Device();
            // A blocking collection lets Press wait until the handler adds a key.
            var clicks = new BlockingCollection<int>();
            void Press(string interrupt, int expected)
            {
                // Set replaces the keys line with the single interrupt to raise.
                device.Set("keys", interrupt);
                Assert.True(clicks.TryTake(out int key, 5000), "no click for " + interrupt);
                Assert.Equal(expected, key);
            }
            var da = new da66x.KeyPad("menu");
            da.KeyClick += (s, k) => clicks.Add(k);
            da.listen();
            // "menu" on da66x is key 1 on interrupt 50; two presses check that each one is
            // reported, not only the first.
            Press("50", 1);
            Press("50", 1);
            da.stop();
            // After stop, listening again must deliver presses as before.
            da.listen();
            Press("50", 1);
            // While da holds interrupt 50, another listener of it is refused and says so.
            var console = Console.Out;
            // Console.Out is swapped to capture the refusal message and restored in the finally.
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                new uc7400.KeyPad("F1").listen();
                // Polls up to 5 seconds for the message instead of expecting it before listen
                // returns.
                Assert.True(SpinWait.SpinUntil(() => printed.ToString().Contains("InterruptInitialize fail! (50)"), 5000));
            }
            finally { Console.SetOut(console); }
            // The refused listener leaves da's hold on interrupt 50 working.
            Press("50", 1);
            da.stop();
            var uc = new uc7400.KeyPad("F3");
            uc.KeyClick += (s, k) => clicks.Add(k);
            uc.listen();
            // "F3" on uc7400 is key 3 on interrupt 52.
            Press("52", 3);
            uc.stop();
            uc.listen();
            Press("52", 3);
            Press("52", 3);
            uc.stop();
        }

        // ---- RTC, BIOS, programmable LED, GPIO lights ----

        [Theory]
        [InlineData("da66x")] [InlineData("uc7400")]
        public void Rtc_GivesBackTheTimeSet(string model)
        {
            new Device();
            var type = Class(model + ".RTC");
            // wDayOfWeek and wMilliseconds stay 0 and are not checked on the way back.
            var set = new mxdevice.SYSTEMTIME { wYear = 2031, wMonth = 2, wDay = 3, wHour = 4, wMinute = 5, wSecond = 6 };
            // setRTC takes a pointer, so the struct is copied into unmanaged memory first and
            // freed once the call returns.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(set));
            Marshal.StructureToPtr(set, p, false);
            Assert.True((bool)Call(type, "setRTC", null, p));
            Marshal.FreeHGlobal(p);
            var got = (mxdevice.SYSTEMTIME)Call(type, "getRTC", null);
            Assert.Equal(new[] { 2031, 2, 3, 4, 5 }, new int[] { got.wYear, got.wMonth, got.wDay, got.wHour, got.wMinute });
            // The seconds may read 6 to 8, allowing up to two seconds between set and get.
            Assert.InRange(got.wSecond, 6, 8);
        }

        [Fact]
        public void Bios_V2401ReadsTheStatus()
        {
            new Device("bios_status 66");
            // The state value 66 comes back unchanged.
            Assert.Equal(66, v2401.BIOSInfo.Get_BIOS_Status());
        }

        [Fact]
        public void ProgrammableLED_SetThenGetAndOver15Refused()
        {
            new Device();
            Assert.True(da710.ProgrammableLED.Set(9));
            Assert.Equal(9u, da710.ProgrammableLED.Get());
            // 16 is refused and 9 is kept, so only values up to 15 are accepted.
            Assert.False(da710.ProgrammableLED.Set(16));
            Assert.Equal(9u, da710.ProgrammableLED.Get());
        }

        [Fact]
        public void Gpio_LightsSetThenRead()
        {
            var device = new Device();
            var gpio = new mxgpio.gpio();
            Assert.True(gpio.mxgpio_open());
            // Pin 3 high sets bit 3 of the state.
            Assert.True(gpio.mxgpio_set_data(3, 1));
            Assert.Equal(1, gpio.mxgpio_get_data(3));
            // 8 is 1 << 3, only pin 3 set.
            Assert.Equal("8", device["gpio"]);
            Assert.True(gpio.mxgpio_set_data(3, 0));
            Assert.Equal(0, gpio.mxgpio_get_data(3));
            gpio.mxgpio_close();
            // v460's GPIO gives back the data set through GIO1:.
            var type = Class("v460.GPIO");
            object gio = Activator.CreateInstance(type);
            Assert.True((bool)Call(type, "Open", gio));
            Assert.True((bool)Call(type, "Set", gio, 5u));
            // Get returns its value through a by-reference parameter; Invoke writes it back into
            // this array, which Call's freshly built argument array would lose.
            var data = new object[] { 0u };
            Assert.True((bool)type.GetMethod("Get").Invoke(gio, data));
            Assert.Equal(5u, data[0]);
            Call(type, "Close", gio);
        }
    }
}
