using System;

namespace LEDBarController.Helper
{
    /// <summary>
    /// Notifications for the monitor device interface class.
    /// </summary>
    class MonitorDeviceHelper
    {
        public static readonly Guid MonitorGuid = new Guid("E6F07B5F-EE97-4A90-B076-33F57BF4EAA7");

        private static IntPtr NotificationHandle = IntPtr.Zero;

        public static void RegisterMonitorNotification(IntPtr hWnd)
        {
            NotificationHandle = HidDeviceHelper.RegisterNotification(hWnd, MonitorGuid);
        }

        public static void UnregisterMonitorNotification(IntPtr hWnd)
        {
            HidDeviceHelper.UnregisterNotification(NotificationHandle);
            NotificationHandle = IntPtr.Zero;
        }
    }
}
