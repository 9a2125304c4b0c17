using System.Windows.Media;
using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    /// <summary>
    /// One entry point for every LED command. The Nuvoton driver and the MCU driver are each made
    /// once, from the model name; a board has at most one of them, and commands for the missing
    /// kind do nothing.
    /// </summary>
    public class LEDUtil
    {
        private static readonly ILED Led = LEDFactory.newInstance();
        private static readonly IMCU_LED MCULed = LEDFactory.newMCUInstance();

        public static bool IsSupport()
        {
            return Led != null;
        }

        public static bool IsSupportMCU()
        {
            return MCULed != null;
        }

        public static bool CheckLED_SW_TAB()
        {
            return Led != null && Led.CheckLED_SW_TAB();
        }

        public static void EnableSWControl()
        {
            if (Led != null) Led.EnableSWControl();
        }

        public static void Init(bool IsSupportVGA)
        {
            if (MCULed != null) MCULed.Init(IsSupportVGA);
        }

        /// <summary>
        /// Stores the S3 setting, which MCU boards apply when the PC suspends, and hands it to the
        /// Nuvoton chip at once.
        /// </summary>
        public static void SetS3Mode(bool isEnable)
        {
            LEDBarSetting.SetS3Mode(isEnable);
            if (Led != null) Led.SetS3Mode(isEnable);
        }

        public static string GetChipType()
        {
            return MCULed != null ? MCULed.ChipType() : string.Empty;
        }

        public static void TurnOffLED(bool S3Modeoff)
        {
            if (MCULed != null) MCULed.TurnOffLED(S3Modeoff);
            else LEDoff();
        }

        public static void MCULED_Mode(Mode mode)
        {
            if (MCULed != null) MCULed.SwitchMode(mode);
        }

        public static void SWControl_SwitchMode(Mode mode)
        {
            if (Led != null) Led.SwitchMode(mode);
        }

        public static void SetColor(short r, short g, short b)
        {
            if (MCULed != null) MCULed.SetColor(r, g, b);
            else if (Led != null) Led.SetColor(r, g, b);
        }

        public static void DynamicSetColor(int ledNumber, Color setColor)
        {
            if (MCULed != null) MCULed.DynamicSetColor(ledNumber, setColor);
        }

        public static void LEDoff()
        {
            if (Led != null) Led.LEDoff();
        }

        public static void PutPeak(int peakValue)
        {
            if (MCULed != null) MCULed.PutPeak(peakValue);
        }
    }
}
