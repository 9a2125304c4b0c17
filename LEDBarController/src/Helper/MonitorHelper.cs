using System.Collections.Generic;

namespace LEDBarController.Helper
{
    /// <summary>
    /// Detects the suite's own monitors by matching monitor interface paths against their
    /// display ids, the way VRHelper detects headsets.
    /// </summary>
    class MonitorHelper
    {
        /// <summary>
        /// Display id prefixes of supported monitors, lowercase as the paths are.
        /// </summary>
        private static List<string> SupportDevList = new List<string>()
        {
            "display#pel"
        };

        private static volatile bool IsDeviceDetected = false;

        public static void Initialize()
        {
            IsDeviceDetected = FindDevice();
        }

        /// <summary>
        /// Returns true when the result differs from the last one, and keeps the new result.
        /// </summary>
        public static bool CheckDeviceChanged()
        {
            bool findResult = FindDevice();
            if (IsDeviceDetected == findResult)
                return false;
            IsDeviceDetected = findResult;
            return true;
        }

        public static bool IsDetected()
        {
            return IsDeviceDetected;
        }

        private static bool FindDevice()
        {
            foreach (var itemPathName in HidDeviceHelper.GetDevicePathList(MonitorDeviceHelper.MonitorGuid))
            {
                foreach (var item in SupportDevList)
                {
                    if (itemPathName.IndexOf(item) >= 0)
                        return true;
                }
            }
            return false;
        }
    }
}
