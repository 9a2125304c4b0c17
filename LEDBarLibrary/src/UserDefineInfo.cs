/*
 * Holds the four fields of one user-defined effect as the raw strings given to the constructor,
 * and the private setters keep each instance unchanged after construction.
 */
namespace LEDBarLibrary
{
    /// <summary>
    /// One user-defined effect read from defaultLEDs.xml.
    /// </summary>
    public class UserDefineInfo
    {
        public string LEDMode { get; private set; }
        public string Time { get; private set; }
        public string StartColor { get; private set; }
        public string StopColor { get; private set; }

        public UserDefineInfo(string ledMode, string time, string startColor, string stopColor)
        {
            LEDMode = ledMode;
            Time = time;
            StartColor = startColor;
            StopColor = stopColor;
        }
    }
}
