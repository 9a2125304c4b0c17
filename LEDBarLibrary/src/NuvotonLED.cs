using LEDBarLibrary.Interface;

namespace LEDBarLibrary
{
    /// <summary>
    /// NuvotonLED drives the LED bar through the registers of the Nuvoton chip's LED page.
    /// </summary>
    class NuvotonLED : ILED
    {
        // Bit 0 of the switch-table register is set when the BIOS table drives the LEDs.
        const byte SwTabIndex = 0xF0;
        // 0x80 hands the LEDs to software; bit 0 selects the dual-colour bar.
        const byte ControlIndex = 0xF1;
        // The effect number; in effect 0 (Mode.Color) the LEDs show the colour registers.
        const byte ModeIndex = 0xF2;
        const byte RedIndex = 0xF3;
        const byte GreenIndex = 0xF4;
        const byte BlueIndex = 0xF5;
        const byte S3Index = 0xF6;

        const short SWControl = 0x80;
        const short DualColor = 0x01;

        protected short LEDPage = 0x12;
        private bool IsDualColor = false;

        public void SetDualColor()
        {
            IsDualColor = true;
        }

        public bool CheckLED_SW_TAB()
        {
            return (ReadRegister(SwTabIndex) & 0x01) != 0;
        }

        public void EnableSWControl()
        {
            WriteRegister(ControlIndex, (short)(IsDualColor ? SWControl | DualColor : SWControl));
        }

        public void SwitchMode(Mode mode)
        {
            WriteRegister(ModeIndex, (short)mode);
        }

        public void SetColor(short r, short g, short b)
        {
            WriteRegister(RedIndex, r);
            WriteRegister(GreenIndex, g);
            WriteRegister(BlueIndex, b);
        }

        public void SetS3Mode(bool isEnable)
        {
            WriteRegister(S3Index, (short)(isEnable ? 1 : 0));
        }

        /// <summary>
        /// Off is black, so the next colour write lights the bar again.
        /// </summary>
        public void LEDoff()
        {
            SetColor(0, 0, 0);
        }

        protected void WriteRegister(byte index, short value)
        {
            ChipPort.Write(LEDPage, index, value);
        }

        protected short ReadRegister(byte index)
        {
            return ChipPort.Read(LEDPage, index);
        }
    }
}
