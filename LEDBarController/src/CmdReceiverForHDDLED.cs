using LEDBarLibrary;

namespace LEDBarController
{
    /// <summary>
    /// Turns the drive light on or off for message 1196 and keeps the choice in the settings.
    /// </summary>
    internal class CmdReceiverForHDDLED
    {
        public void Receive(int cmdValue)
        {
            switch ((HDDLEDMsg.CmdType)cmdValue)
            {
                case HDDLEDMsg.CmdType.Off:
                    HDDLEDUtil.SetHDDLEDEnable(false);
                    LEDBarSetting.SetHDDLEDEnable(false);
                    break;
                case HDDLEDMsg.CmdType.On:
                    HDDLEDUtil.SetHDDLEDEnable(true);
                    LEDBarSetting.SetHDDLEDEnable(true);
                    break;
            }
        }

        /// <summary>
        /// Applies the stored state again, on boards that have the drive light.
        /// </summary>
        public void SyncStatus()
        {
            if (LEDBarSetting.GetHDDLEDSupported())
                HDDLEDUtil.SetHDDLEDEnable(LEDBarSetting.GetHDDLEDEnabled());
        }
    }
}
