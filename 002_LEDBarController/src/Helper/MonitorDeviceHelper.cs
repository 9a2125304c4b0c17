using System;

namespace LEDBarController.Helper
{
    /// <summary>
    /// Notifications for the monitor device interface class.
    /// </summary>
    class MonitorDeviceHelper
    {
        public static readonly Guid MonitorGuid = new Guid("E6F07B5F-EE97-4A90-B076-33F57BF4EAA7");

        public static void RegisterHidNotification(IntPtr hWnd)
        {
            HidDeviceHelper.RegisterNotification(hWnd, MonitorGuid);
        }
    }
}
