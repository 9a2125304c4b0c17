/*
 * Tracks whether any HID device whose path contains one of a fixed list of vendor/product ID pairs
 * is present. Initialize caches a first scan. CheckDeviceChanged rescans, updates the cache and
 * returns true only on a transition. IsDetected returns the cached result without scanning. All
 * state is static and shared by every caller.
 */
using System.Collections.Generic;

namespace LEDBarController.Helper
{
    class VRHelper
    {
        /// <summary>
        /// VR device list. INPUT_[DevicesNum]
        /// </summary>
        private static List<DeviceInfo> SupportDevList = new List<DeviceInfo>()
        {
        new DeviceInfo("0bb4", "2c87"),//INPUT_0
        new DeviceInfo("2833", "0031")//INPUT_1
        };

        /// <summary>
        /// Guards writes to IsDeviceDetected; the reads in IsDetected and CheckDeviceChanged do not
        /// take it.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// VR device detecting result.
        /// </summary>
        private static bool IsDeviceDetected = false;

        public static void Initialize()
        {
            SetDetected(FindDevice());
        }

        /// <summary>
        /// Check device changed or not.
        /// </summary>
        /// <returns>Changed true, or false.</returns>
        public static bool CheckDeviceChanged()
        {
            bool findResult = false;

            if (FindDevice())
            {
                findResult = true;
            }

            // Example: the cache holds false and a listed device is now plugged in, so true is
            // stored and returned. The next call with the device still present returns false.
            if (IsDeviceDetected != findResult)
            {
                SetDetected(findResult);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get device detecting result.
        /// </summary>
        /// <returns>Detected true, or false.</returns>
        public static bool IsDetected()
        {
            return IsDeviceDetected;
        }

        /// <summary>
        /// Set device detecting result.
        /// </summary>
        /// <param name="bDetected">true or false data.</param>
        private static void SetDetected(bool bDetected)
        {
            // Returns early when unchanged, so the lock is taken only when the value actually
            // flips.
            if (IsDeviceDetected == bDetected)
            {
                return;
            }

            lock (lockObj)
            {
                IsDeviceDetected = bDetected;
            }
        }

        /// <summary>
        /// Find device by HidDeviceHelper.
        /// </summary>
        /// <returns>Found device true, or false.</returns>
        private static bool FindDevice()
        {
            // A null or empty path list counts as no device found.
            List<string> strPathNameItemList = HidDeviceHelper.GetDevicePathList();
            if (strPathNameItemList == null || strPathNameItemList.Count == 0)
            {
                return false;
            }

            string strVidPid;
            foreach (var itemPathName in strPathNameItemList)
            {
                foreach (var item in SupportDevList)
                {
                    // For the first entry this builds "vid_0bb4&pid_2c87". IndexOf matches it
                    // case-sensitively against each path, using IDs already lower-cased by
                    // DeviceInfo.
                    strVidPid = "vid_" + item.VID + "&pid_" + item.PID;
                    // Null or empty paths are skipped, and the first match across all paths and
                    // devices returns true.
                    if (!string.IsNullOrEmpty(itemPathName) && itemPathName.IndexOf(strVidPid) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One vendor/product ID pair, lower-cased in the constructor to match the lower-case "vid_"
    /// and "pid_" text built in FindDevice.
    /// </summary>
    class DeviceInfo
    {
        public string VID
        {
            get;
            private set;
        }
        public string PID
        {
            get;
            private set;
        }
        public DeviceInfo(string vid, string pid)
        {
            // A null vid or pid throws here, since ToLowerInvariant is called on it.
            this.VID = vid.ToLowerInvariant();
            this.PID = pid.ToLowerInvariant();
        }
    }
}
