/*
 * Exercises the LED library inside this process against the machine description named by
 * LEDBAR_MACHINE, reading each device write back from the device log. Driver pins LEDFactory's
 * static model name while a factory method builds a driver. OnMachine points the environment
 * variable at an edited copy of the description for one call. Both helpers put the old value back
 * in finally. The tests cover the driver families, the two-way message code mapping, persisted
 * settings and the support list check against the machine's graphics card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using LEDBarLibrary;
using LEDBarLibrary.Interface;
using Xunit;

namespace LEDBar.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Makes a driver as LEDFactory does for the model, then puts back the machine's model.
        /// </summary>
        static T Driver<T>(string model, Func<T> make)
        {
            // The factory reads the static ModelName, so it is saved here and restored even when
            // make throws; code run after this sees the machine's own model again.
            string machineModel = LEDFactory.ModelName;
            try
            {
                LEDFactory.ModelName = model;
                return make();
            }
            finally
            {
                LEDFactory.ModelName = machineModel;
            }
        }

        /// <summary>
        /// Runs on a copy of the machine description without the lines holding drop and with
        /// the lines in add.
        /// </summary>
        static T OnMachine<T>(string drop, string add, Func<T> action)
        {
            string machine = Environment.GetEnvironmentVariable("LEDBAR_MACHINE");
            string changed = Path.GetTempFileName();
            // Keeps each line not containing drop, then appends add; for example drop "sio 13:"
            // with three register lines replaces the whole page 13 block, and an empty add leaves
            // only a blank last line.
            File.WriteAllText(changed, string.Join("\n", Array.FindAll(File.ReadAllLines(machine), l => !l.Contains(drop))) + "\n" + add + "\n");
            try
            {
                // Environment variables are process-wide, so everything the action calls reads the
                // edited copy; the original path comes back and the temporary file is deleted in
                // finally.
                Environment.SetEnvironmentVariable("LEDBAR_MACHINE", changed);
                return action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("LEDBAR_MACHINE", machine);
                File.Delete(changed);
            }
        }

        [Fact]
        public void RenesasDriverWritesColourEffectPeakAndOff()
        {
            // Cleared first so the assertion below shows that building this driver turns
            // select-all on.
            LEDBarSetting.SetLedSelectAll(false);
            DeviceLog.Clear();
            // The product name holds the model among other text.
            var renesas = Driver("MS-B9101", LEDFactory.newMCUInstance);
            Assert.Equal("Renesas_B910", renesas.ChipType());
            Assert.True(LEDBarSetting.GetLedSelectAll());
            // A different model text gives a different chip name from the same factory method.
            Assert.Equal("Renesas_R5F104", Driver("B912", LEDFactory.newMCUInstance).ChipType());
            renesas.Init(true);
            renesas.SetColor(4, 5, 6);
            renesas.SwitchMode(Mode.SC_NuTC);
            renesas.PutPeak(40);
            renesas.DynamicSetColor(2, Color.FromRgb(7, 8, 9));
            renesas.TurnOffLED(false);
            // Bytes are logged in hex: colour 4,5,6 lands in B1 to B3, the peak 40 becomes B4=28,
            // the dynamic colour 7,8,9 goes to registers 20 to 22, and TurnOffLED ends with B0=FF.
            Assert.Equal(new[] { "smbus 54 B1=04", "smbus 54 B2=05", "smbus 54 B3=06", "smbus 54 B0=12",
                "smbus 54 B4=28", "smbus 54 20=07", "smbus 54 21=08", "smbus 54 22=09", "smbus 54 B0=FF" }, DeviceLog.Take());
        }

        [Fact]
        public void FinTekDriverNeedsItsUSBChip()
        {
            var fintek = Driver("B905", LEDFactory.newMCUInstance);
            Assert.IsType<FinTek>(fintek);
            DeviceLog.Clear();
            // SC_Flash runs on a background thread so a hang fails the 5 s Join instead of
            // blocking the run; the expected log shows it writes nothing.
            var noCase = new System.Threading.Thread(() => fintek.SwitchMode(Mode.SC_Flash)) { IsBackground = true };
            noCase.Start();
            Assert.True(noCase.Join(5000));
            fintek.SetColor(1, 2, 3);
            fintek.SwitchMode(Mode.Waterfall);
            fintek.TurnOffLED(true);
            LEDBarSetting.GetSelectedColor(out Color selected);
            // Colour channels are logged blue first: SetColor(1, 2, 3) gives 3 2 1, and Waterfall
            // writes the stored selected colour in the same order.
            Assert.Equal(new[] { "fintek 2 3 2 1", $"fintek 13 {selected.B} {selected.G} {selected.R}", "fintek 0 85 0 0" }, DeviceLog.Take());

            // An unplugged chip never answers: each call gives up instead of holding the thread.
            Assert.True(OnMachine("VID_2C42", "", () =>
            {
                var unplugged = new System.Threading.Thread(() => { fintek.Init(false); fintek.SetColor(1, 2, 3); fintek.SwitchMode(Mode.Breath); }) { IsBackground = true };
                unplugged.Start();
                return unplugged.Join(10000);
            }));
            Assert.Empty(DeviceLog.Take());

            // Without the VID_2C42 line the factory gives no driver at all for B905.
            Assert.Null(OnMachine("VID_2C42", "", () => Driver("B905", LEDFactory.newMCUInstance)));
        }

        [Fact]
        public void NuvotonDriversWriteTheChipPages()
        {
            // For B106 only newInstance gives a driver; newMCUInstance returns null, so models are
            // split between the two factory methods.
            var led = (NuvotonLED)Driver("B106", LEDFactory.newInstance);
            Assert.Null(Driver("B106", LEDFactory.newMCUInstance));
            DeviceLog.Clear();
            Assert.False(led.CheckLED_SW_TAB());
            led.EnableSWControl();
            led.SetColor(1, 2, 3);
            led.SwitchMode(Mode.Breath);
            led.SetS3Mode(true);
            led.LEDoff();
            // Every write goes to page 12: F1 for software control, F3 to F5 for red, green and
            // blue, F2 for the mode, F6 for S3, and LEDoff zeroes the three colour registers.
            Assert.Equal(new[] { "sio 12:F1=80", "sio 12:F3=01", "sio 12:F4=02", "sio 12:F5=03",
                "sio 12:F2=02", "sio 12:F6=01", "sio 12:F3=00", "sio 12:F4=00", "sio 12:F5=00" }, DeviceLog.Take());

            Driver("B09011", LEDFactory.newInstance).EnableSWControl();
            // Model B09011 writes 81 instead of 80 to the same control register.
            Assert.Contains("sio 12:F1=81", DeviceLog.Take());

            // The B906 driver reads its default colour from page 13 when it is created: F9=00,
            // FA=80, FB=FF become red 0, green 0x80, blue 0xFF.
            var b906 = OnMachine("sio 13:", "sio 13:F9=00\nsio 13:FA=80\nsio 13:FB=FF", () => Driver("B906", LEDFactory.newInstance));
            Assert.IsType<NuvotonLED_B906>(b906);
            Assert.Equal(Color.FromRgb(0, 0x80, 0xFF), LEDBarSetting.GetDefaultColor());
            // After the check the stored default is set to red, and the colour write then lands on
            // page 13 rather than page 12.
            LEDBarSetting.SetDefaultColor(Colors.Red);
            b906.SetColor(9, 8, 7);
            Assert.Contains("sio 13:F3=09", DeviceLog.Take());
        }

        [Fact]
        public void MessageCodesConvertBothWays()
        {
            Assert.Equal(LEDBarMsg.Mode.Breath, LEDBarMsg.Convert(LEDBarMsg.CmdType.Breath));
            Assert.Equal(LEDBarMsg.Mode.RGB_Marquee, LEDBarMsg.Convert(LEDBarMsg.CmdType.RGB_Marquee));
            Assert.Equal(LEDBarMsg.CmdType.RGB_Marquee, LEDBarMsg.Convert(LEDBarMsg.Mode.RGB_Marquee));
            Assert.Equal(LEDBarMsg.CmdType.Rainbow, LEDBarMsg.Convert(LEDBarMsg.Mode.Rainbow));
            // Each listed command must map to a real mode and back to itself, so the two Convert
            // overloads stay inverse for these codes.
            foreach (LEDBarMsg.CmdType cmd in new[] { LEDBarMsg.CmdType.NOISE, LEDBarMsg.CmdType.NUTC_V2, LEDBarMsg.CmdType.AURARGB, LEDBarMsg.CmdType.Pendulum })
            {
                Assert.NotEqual(LEDBarMsg.Mode.None, LEDBarMsg.Convert(cmd));
                Assert.Equal(cmd, LEDBarMsg.Convert(LEDBarMsg.Convert(cmd)));
            }
            // Commands that are not effects, and a mode value outside the enum such as 99, fall
            // back to None.
            Assert.Equal(LEDBarMsg.Mode.None, LEDBarMsg.Convert(LEDBarMsg.CmdType.INIT));
            Assert.Equal(LEDBarMsg.Mode.None, LEDBarMsg.Convert(LEDBarMsg.CmdType.S3ModeEnable));
            Assert.Equal(LEDBarMsg.CmdType.None, LEDBarMsg.Convert((LEDBarMsg.Mode)99));
        }

        [Fact]
        public void SettingsKeepModeColourAndLEDList()
        {
            LEDBarSetting.SetMode(7);
            Assert.Equal(7, LEDBarSetting.GetMode());
            LEDBarSetting.SetSelectedColor(Color.FromRgb(1, 2, 3));
            Assert.True(LEDBarSetting.GetSelectedColor(out Color color));
            Assert.Equal(Color.FromRgb(1, 2, 3), color);

            LEDBarSetting.LEDNumList.Clear();
            LEDBarSetting.LEDNumList["1"] = "#FF0000FF";
            LEDBarSetting.LEDNumList["2"] = "#FFFF0000";
            // Cleared between saving and loading so the final equality proves the list came back
            // from storage, not from memory.
            LEDBarSetting.SaveLEDNumList();
            LEDBarSetting.LEDNumList.Clear();
            LEDBarSetting.LoadLEDNumList();
            Assert.Equal(new Dictionary<string, string> { { "1", "#FF0000FF" }, { "2", "#FFFF0000" } }, LEDBarSetting.LEDNumList);
        }

        [Fact]
        public void SupportListIsParsedAndMatchedToTheCard()
        {
            // Mono reads the Windows path as one file name in the program's folder.
            string cfg = AppDomain.CurrentDomain.BaseDirectory + @"\GamingApp\Support.cfg";
            // A file with no rows under any graphics section makes parseCFG report failure.
            File.WriteAllLines(cfg, new[] { "[Graphics]", "[Motherboard]", "B903", "[GraphicsNumber]" });
            Assert.False(CheckVGAList.parseCFG());

            // The machine's card is VEN_10DE DEV_1B80 SUBSYS_33621462; its [Graphics] row decides.
            File.WriteAllLines(cfg, new[] { "; supported cards", "[Motherboard]", "B903", "[Graphics]",
                "10DE|1B80|3362|1462|x|1|0|0|a|b", "[GraphicsNumber]", "10DE|1B81|3362|1462|P|x|1|0|0|a|b" });
            // Parsing skips the leading comment line and accepts the sections in any order.
            Assert.True(CheckVGAList.parseCFG());
            Assert.True(CheckVGAList.Compare_Support_VGA());

            // The same ids with 0 in the sixth field make Compare_Support_VGA false while
            // GetVGASupport still reports true, so the two answers are kept apart.
            File.WriteAllLines(cfg, new[] { "[Motherboard]", "[Graphics]", "10DE|1B80|3362|1462|x|0|0|0|a|b", "[GraphicsNumber]" });
            Assert.True(CheckVGAList.parseCFG());
            Assert.False(CheckVGAList.Compare_Support_VGA());
            Assert.True(LEDBarSetting.GetVGASupport());

            // With every Win32_VideoController line removed the machine shows no card, and the
            // comparison is false.
            Assert.False(OnMachine("Win32_VideoController", "", CheckVGAList.Compare_Support_VGA));
        }
    }
}
