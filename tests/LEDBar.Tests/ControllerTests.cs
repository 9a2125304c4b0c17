/*
 * Drives the LED bar controller with window messages and commands, then checks the hardware writes
 * recorded in DeviceLog as "smbus" and "sio" text lines, along with the stored settings. Settings
 * are written through LEDBarSetting before a window or receiver is built, because the first
 * assertions expect construction to apply them. Each test shuts its window, receiver or board in
 * finally, so no controller window of that title is left for the next test. Board runs a second
 * board model in an application domain of its own.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LEDBarController;
using LEDBarLibrary;
using Xunit;
using Color = System.Windows.Media.Color;

namespace LEDBar.Tests
{
    /// <summary>
    /// The controller's window as the program builds it, on this test process's machine (B903,
    /// MCU); a message goes straight to its DefWndProc.
    /// </summary>
    class ControllerWindow : MainForm
    {
        /// <summary>
        /// Closes the window as WM_CLOSE does, then destroys it so that no window of that title
        /// is left.
        /// </summary>
        public void Shut()
        {
            Close();
            Dispose();
            // Lets the close and destroy messages be processed before returning, so FindWindow no
            // longer finds the title when the next test starts.
            Application.DoEvents();
        }

        public void Receive(int msg, int wParam)
        {
            // Reading Handle creates the window handle if it does not exist yet.
            Message m = Message.Create(Handle, msg, (IntPtr)wParam, IntPtr.Zero);
            DefWndProc(ref m);
        }
    }

    public class ControllerTests
    {
        const int LEDCommand = LEDBarMsg.CmdMessageID;
        /// <summary>
        /// A device line in the machine description's format; its vid_2833 part is the key that
        /// RemoveLines later uses to take it out again.
        /// </summary>
        const string VRHeadset = @"hid \\?\hid#vid_2833&pid_0031&mi_00#8&1#{4d1e55b2-f16f-11cf-88cb-001111000030}";

        [Fact]
        public void StartAppliesTheStoredModeAndCommandsDriveTheBar()
        {
            // Stored before the window exists, because the window's constructor applies them.
            LEDBarSetting.SetLedBarEnable(true);
            LEDBarSetting.SetMode((int)LEDBarMsg.Mode.Breath);
            LEDBarSetting.SetLedSelectAll(true);
            LEDBarSetting.SetSelectedColor(Color.FromRgb(0, 255, 0));
            LEDBarSetting.SetLedNumber("2");
            // Cleared before construction so the startup writes are the first in the log.
            DeviceLog.Clear();
            var window = new ControllerWindow();
            try
            {
                Assert.Contains("smbus 52 E5=0A", DeviceLog.Take());

                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.Color);
                // The first two writes of the colour command are skipped. The next three carry the
                // stored green 0, 255, 0 as 00, FF, 00.
                Assert.Equal(new[] { "smbus 52 E0=00", "smbus 52 E1=FF", "smbus 52 E2=00", "smbus 52 E3=3F" }, DeviceLog.Take().Skip(2));
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.GradientColor);
                Assert.Equal("smbus 52 E4=00", DeviceLog.Take().Last());
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.RGB_lightning);
                Assert.Equal("smbus 52 EE=07", DeviceLog.Take().Last());
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.LEDBarTurnOff);
                Assert.Equal("smbus 52 E4=00", DeviceLog.Take().Last());
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.DynamicColorSetting);
                // Dynamic colour writes the same values as the static colour, at another register
                // block.
                Assert.Equal(new[] { "smbus 52 20=00", "smbus 52 21=FF", "smbus 52 22=00", "smbus 52 23=3F" }, DeviceLog.Take());
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.INIT);
                Assert.Equal("smbus 52 E5=0A", DeviceLog.Take().Last());
                // An unknown command value must leave the device untouched.
                window.Receive(LEDCommand, 99);
                Assert.Empty(DeviceLog.Take());

                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.S3ModeEnable);
                Assert.True(LEDBarSetting.GetS3Mode());
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.S3ModeDisable);
                Assert.False(LEDBarSetting.GetS3Mode());

                // The remote commands change the stored setting and whether any remote answers
                // discovery.
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.LEDRemoteOff);
                Assert.False(LEDBarSetting.GetLEDRemoteEnable());
                Assert.Null(Remote.Discover(1));
                window.Receive(LEDCommand, (int)LEDBarMsg.CmdType.LEDRemoteOn);
                Assert.NotNull(Remote.Discover());
            }
            finally
            {
                window.Shut();
            }
        }

        [Fact]
        public void DriveLightSessionAndPowerMessages()
        {
            LEDBarSetting.SetLedBarEnable(true);
            LEDBarSetting.SetMode((int)LEDBarMsg.Mode.Random);
            var window = new ControllerWindow();
            try
            {
                DeviceLog.Clear();
                // On then Off gives two writes to the same register and leaves the HDD LED setting
                // disabled.
                window.Receive(HDDLEDMsg.CmdMessageID, (int)HDDLEDMsg.CmdType.On);
                window.Receive(HDDLEDMsg.CmdMessageID, (int)HDDLEDMsg.CmdType.Off);
                Assert.Equal(new[] { "sio 08:22=00", "sio 08:22=80" }, DeviceLog.Take());
                Assert.False(LEDBarSetting.GetHDDLEDEnabled());

                // 689 is WM_WTSSESSION_CHANGE. wParam 2 is a console disconnect, after which no
                // remote answers, and wParam 1 is a console connect, which brings one back.
                window.Receive(689, 2);
                Assert.Null(Remote.Discover(1));
                DeviceLog.Clear();
                window.Receive(689, 1);
                Assert.Equal("smbus 52 E6=00", DeviceLog.Take().Last());
                Assert.NotNull(Remote.Discover());

                // WM_POWERBROADCAST with PBT_APMRESUMEAUTOMATIC, the automatic resume after sleep,
                // must bring the same write as a session reconnect.
                window.Receive(0x0218, 0x0012);
                Assert.Equal("smbus 52 E6=00", DeviceLog.Take().Last());
            }
            finally
            {
                window.Shut();
            }
        }

        [Fact]
        public void SuspendFollowsTheS3SettingAndShutdownTurnsOff()
        {
            // A CmdReceiver without a window, driven directly through ChangeStatus.
            var receiver = new CmdReceiver();
            receiver.Init();
            try
            {
                LEDBarSetting.SetS3Mode(true);
                DeviceLog.Clear();
                // With S3 mode on, the bar is expected to keep an effect running while suspended;
                // with it off, the same call is expected to end in the write that turns the bar
                // off.
                receiver.ChangeStatus(false, false);
                Assert.Equal("smbus 52 E5=0A", DeviceLog.Take().Last());

                LEDBarSetting.SetS3Mode(false);
                receiver.ChangeStatus(false, false);
                Assert.Equal("smbus 52 E4=00", DeviceLog.Take().Last());

                // Shutdown stops the effects (the CPU temperature reading among them), then turns off.
                receiver.ChangeStatus(false, true);
                Assert.Equal(new[] { "sio 07:F0=00", "smbus 52 E4=00" }, DeviceLog.Take());
            }
            finally
            {
                receiver.Close();
            }
        }

        static bool Saw(ConcurrentQueue<string> output, string line)
        {
            return Wait.Until(() => output.Contains(line));
        }

        [Fact]
        public void ControllerTakesMessagesAndReportsHeadsetAndMonitor()
        {
            using (var machine = new Machine("B903"))
            {
                // With the monitor lines removed, the controller's first report, "4759 2 0", is
                // for an absent monitor.
                machine.RemoveLines("display#pel");
                Process gamingCenter;
                ConcurrentQueue<string> reports = machine.Start("Gaming Center.exe", "", out gamingCenter);
                Assert.True(Wait.Until(() => MsgSender.CheckWindowExist("Gaming Center")));
                Process controller = machine.StartController();
                Assert.True(Saw(reports, "4759 2 0"));

                Process sender;
                machine.Start("Gaming Center.exe", "send 1195 3", out sender);
                Assert.True(Wait.Until(() => machine.Log().Contains("smbus 52 E5=0A")));

                machine.AddLine(VRHeadset);
                // WM_DEVICECHANGE with DBT_DEVICEARRIVAL, so the controller sees the headset line
                // just added and reports it as "4758 1 0".
                MsgSender.PostMsgToWindow(Machine.ControllerTitle, 0x0219, 0x8000, 0);
                Assert.True(Saw(reports, "4758 1 0"));
                machine.RemoveLines("vid_2833");
                machine.AddLine(@"monitor \\?\display#pel3ca9#5&2a9d8e3&0&uid4352#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}");
                // DBT_DEVICEREMOVECOMPLETE after the headset is removed and a monitor is added:
                // the test expects both the headset report and the monitor report to change.
                MsgSender.PostMsgToWindow(Machine.ControllerTitle, 0x0219, 0x8004, 0);
                Assert.True(Saw(reports, "4758 2 0"));
                Assert.True(Saw(reports, "4759 1 0"));

                MsgSender.CheckWindowExistToClose(Machine.ControllerTitle);
                // The WM_CLOSE posted above must end the controller process within ten seconds.
                Assert.True(controller.WaitForExit(10000));
            }
        }

        /// <summary>
        /// A board of another model in an application domain of its own, so that LEDUtil picks
        /// that model's driver. Commands go through CmdReceiver as MainForm hands them on; the
        /// caller's thread pumps the effect timers.
        /// </summary>
        class Board : MarshalByRefObject
        {
            CmdReceiver Receiver;

            /// <summary>
            /// Environment variables are shared by the whole process, so the new domain is created
            /// and initialised while LEDBAR_MACHINE names the new machine. It is restored in
            /// finally, so this domain keeps its own machine even if creation throws.
            /// </summary>
            public static Board Start(string machine)
            {
                string current = Environment.GetEnvironmentVariable("LEDBAR_MACHINE");
                Environment.SetEnvironmentVariable("LEDBAR_MACHINE", machine);
                try
                {
                    AppDomain domain = AppDomain.CreateDomain(machine, null, AppDomain.CurrentDomain.SetupInformation);
                    // Board derives from MarshalByRefObject, so this is a proxy and every call on
                    // it runs in the new domain.
                    var board = (Board)domain.CreateInstanceAndUnwrap(typeof(Board).Assembly.FullName, typeof(Board).FullName);
                    board.Init();
                    return board;
                }
                finally
                {
                    Environment.SetEnvironmentVariable("LEDBAR_MACHINE", current);
                }
            }

            void Init()
            {
                Receiver = new CmdReceiver();
                Receiver.Init();
            }

            public void Receive(int cmdValue, int milliseconds)
            {
                Receiver.Receive(cmdValue);
                // Pumps pending messages every 10 ms until the time has passed, so the effect
                // timers can write. With 0 there is no pumping, and only the command's direct
                // writes are made.
                for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; System.Threading.Thread.Sleep(10))
                    Application.DoEvents();
            }

            public void Close()
            {
                Receiver.Close();
            }
        }

        [Fact]
        public void NuvotonBoardRunsTheSoftwareEffects()
        {
            string machine = System.IO.Path.GetTempFileName();
            // A copy of this test's machine description with the board name changed from B903 to
            // B106.
            System.IO.File.WriteAllText(machine, System.IO.File.ReadAllText(Environment.GetEnvironmentVariable("LEDBAR_MACHINE")).Replace("Name=B903", "Name=B106"));
            Board board = Board.Start(machine);
            try
            {
                // From NuvotonLED: page 0x12, control register 0xF1 and value 0x80 hand the LEDs
                // to software, without the dual-colour bit.
                Assert.Contains("sio 12:F1=80", DeviceLog.Take());

                board.Receive((int)LEDBarMsg.CmdType.Breath, 450);
                // Substring(10) drops the ten characters of "sio 12:F3=" and keeps the red value.
                // The first three red writes of the breath effect must rise in steps of 9.
                Assert.Equal(new[] { "09", "12", "1B" }, DeviceLog.Take().Where(l => l.StartsWith("sio 12:F3=")).Select(l => l.Substring(10)).Take(3));

                board.Receive((int)LEDBarMsg.CmdType.GradientColor, 350);
                var log = DeviceLog.Take();
                // A subset check, so the gradient must have written the colours of columns 1 and 2
                // in any order, among other writes.
                Assert.Subset(new HashSet<string>(log), new HashSet<string>(ColourWrites(Colormap.Mode.GradientColor, 1).Concat(ColourWrites(Colormap.Mode.GradientColor, 2))));

                board.Receive((int)LEDBarMsg.CmdType.CPUTemp, 1300);
                log = DeviceLog.Take();
                // The CPU temperature effect writes 01 to this register, and the shutdown in the
                // suspend test writes 00 there.
                Assert.Contains("sio 07:F0=01", log);
                // The machine description gives 55 degrees.
                Assert.Subset(new HashSet<string>(log), new HashSet<string>(ColourWrites(Colormap.Mode.CPUTemp, 55)));

                // Off, then static colour: the mode register is not left at 0xFF, and the colour is written last.
                board.Receive((int)LEDBarMsg.CmdType.LEDBarTurnOff, 0);
                board.Receive((int)LEDBarMsg.CmdType.Color, 0);
                log = DeviceLog.Take();
                // LastOrDefault gives null when no mode write occurred, which also passes.
                Assert.NotEqual("sio 12:F2=FF", log.LastOrDefault(l => l.StartsWith("sio 12:F2=")));
                // Substring(7, 2) picks the register from a line such as "sio 12:F3=09", so the
                // last three writes must be red, green and blue.
                Assert.Equal(new[] { "F3", "F4", "F5" }, log.Skip(log.Count - 3).Select(l => l.Substring(7, 2)));
            }
            finally
            {
                board.Close();
                System.IO.File.Delete(machine);
            }
        }

        /// <summary>
        /// Builds the expected NuvotonLED colour writes from a Colormap of its own, closed once the
        /// colour for the column is read.
        /// </summary>
        static string[] ColourWrites(Colormap.Mode mode, int column)
        {
            Color color;
            var map = new Colormap(mode);
            map.GetColor(column, out color);
            map.Close();
            return new[] { $"sio 12:F3={color.R:X2}", $"sio 12:F4={color.G:X2}", $"sio 12:F5={color.B:X2}" };
        }
    }
}
