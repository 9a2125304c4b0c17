using System.Windows.Media;

namespace LEDBarLibrary
{
    /// <summary>
    /// The B906 board keeps its LED registers on their own page and holds a default colour set by
    /// the BIOS.
    /// </summary>
    class NuvotonLED_B906 : NuvotonLED
    {
        const byte DefaultRedIndex = 0xF9;
        const byte DefaultGreenIndex = 0xFA;
        const byte DefaultBlueIndex = 0xFB;

        public NuvotonLED_B906()
        {
            LEDPage = 0x13;
        }

        /// <summary>
        /// Black, an unset default, gives the global default colour instead.
        /// </summary>
        public Color CheckDefaultColor()
        {
            byte r = (byte)ReadRegister(DefaultRedIndex);
            byte g = (byte)ReadRegister(DefaultGreenIndex);
            byte b = (byte)ReadRegister(DefaultBlueIndex);
            if (r == 0 && g == 0 && b == 0)
                return LEDBarSetting.GetDefaultColor();
            return Color.FromRgb(r, g, b);
        }
    }
}
