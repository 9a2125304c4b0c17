/*
 * Declares the Windows session-notification calls and constants. A window registers with
 * WTSRegisterSessionNotification using one of the NOTIFY_ flags. It then receives
 * WM_WTSSESSION_CHANGE messages whose wParam is one of the WTS_ event codes, and unregisters with
 * WTSUnRegisterSessionNotification.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LEDBarLibrary
{
    public class WtsAPI
    {
        public const int NOTIFY_FOR_THIS_SESSION = 0;
        public const int NOTIFY_FOR_ALL_SESSIONS = 1;
        public const int WM_WTSSESSION_CHANGE = 0x2b1;

        /// <summary>
        /// U4 marshals dwFlags as an unsigned 32-bit value.
        /// </summary>
        [DllImport("WtsApi32.dll")]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("WtsApi32.dll")]
        public static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        public const int WTS_CONSOLE_CONNECT = 0x1;
        public const int WTS_CONSOLE_DISCONNECT = 0x2;
        public const int WTS_REMOTE_CONNECT = 0x3;
        public const int WTS_REMOTE_DISCONNECT = 0x4;
        public const int WTS_SESSION_LOGON = 0x5;
        public const int WTS_SESSION_LOGOFF = 0x6;
        public const int WTS_SESSION_LOCK = 0x7;
        public const int WTS_SESSION_UNLOCK = 0x8;
        public const int WTS_SESSION_REMOTE_CONTROL = 0x9;
    }
}
