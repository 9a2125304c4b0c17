namespace LEDBarLibrary.Interface
{
    /// <summary>
    /// LED bars driven through the Nuvoton chip's page/index/data ports.
    /// </summary>
    interface ILED
    {
        bool CheckLED_SW_TAB();
        void EnableSWControl();
        void SwitchMode(Mode mode);
        void SetColor(short r, short g, short b);
        void SetS3Mode(bool isEnable);
        void LEDoff();
    }
}
