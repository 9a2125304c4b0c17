/*
 * Finds top-level windows by their exact title through user32 FindWindow and sends or posts window
 * messages to them. It also starts other programs of the suite. Send uses SendMessage, so it waits
 * until the controller's window has handled the message. PostMsgToWindow and
 * CheckWindowExistToClose post the message and return at once, and each window method looks the
 * handle up afresh on every call.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LEDBarLibrary
{
    /// <summary>
    /// Window messages between the programs of the suite, addressed by window title.
    /// </summary>
    public class MsgSender
    {
        const string ControllerTitle = "PELRAVEL LED Bar Controller";
        const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Milliseconds, as WaitForInputIdle takes them, so a launch waits at most ten seconds.
        /// </summary>
        const int LaunchIdleTimeout = 10000;

        public static string GamingCenterPath = @"C:\Program Files\PELRAVEL\Gaming Center\Gaming Center.exe";

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends to the LED bar controller; nothing happens when it is not running.
        /// </summary>
        public static void Send(int msg, int wParam)
        {
            IntPtr hWnd = FindWindow(null, ControllerTitle);
            // FindWindow gives IntPtr.Zero when no top-level window has this title, and the
            // message is then dropped.
            if (hWnd != IntPtr.Zero)
                SendMessage(hWnd, msg, (IntPtr)wParam, IntPtr.Zero);
        }

        public static bool PostMsgToWindow(string title, int msg, int wParam, int lParam)
        {
            IntPtr hWnd = FindWindow(null, title);
            // PostMessage runs only when a window was found; true means the message was queued,
            // not that it was handled.
            return hWnd != IntPtr.Zero && PostMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
        }

        public static bool CheckWindowExist(string title)
        {
            return FindWindow(null, title) != IntPtr.Zero;
        }

        public static void CheckWindowExistToClose(string title)
        {
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
                PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Returns once the launched program can take window messages, or after LaunchIdleTimeout.
        /// </summary>
        public static void LaunchWithArg(string filepath, string argStr)
        {
            try
            {
                // The null check covers Process.Start returning null when no new process is
                // started; WaitForInputIdle throws for a program without a message loop, and the
                // catch turns that, like a missing file, into a plain return.
                Process.Start(new ProcessStartInfo(filepath, argStr) { UseShellExecute = true })?.WaitForInputIdle(LaunchIdleTimeout);
            }
            catch (Exception)
            { }
        }
    }
}
