namespace LEDBarLibrary.Interface
{
    /// <summary>
    /// LED controllers driven as a whole device (MCU over SMBus, FinTek over USB).
    /// </summary>
    interface IMCU_LED
    {
        void Init(bool IsSupportVGA);
        string ChipType();
        void SetColor(short r, short g, short b);
        void DynamicSetColor(int ledNumber, System.Windows.Media.Color setColor);
        void SwitchMode(Mode Mode);
        void TurnOffLED(bool S3Modeoff);
        void PutPeak(int peakValue);
        void KeepSetting();
    }
}
