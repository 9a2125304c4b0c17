using System;
using NAudio.CoreAudioApi;

namespace LEDBarLibrary
{
    public class AudioUtil
    {
        /// <summary>
        /// The default output device's peak level, 0 to 100; -1 when there is no output device.
        /// </summary>
        public static int GetPeakValue()
        {
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    return (int)(device.AudioMeterInformation.MasterPeakValue * 100);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
