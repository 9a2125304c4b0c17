/*
 * Starts other programs, or this program again with elevation, through Process. On a 64-bit
 * system, Launch goes through a hidden cmd.exe with WOW64 file system redirection turned off for
 * the calling thread, so paths resolve as a 64-bit process sees them. Otherwise, and in
 * LaunchWithArg, the shell starts the file directly. The public methods catch exceptions from
 * starting, so a failed start passes silently, except in LaunchWithArgForOC, which reports it by
 * returning IntPtr.Zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MysticLight_Standalone
{
    class ProcessHelper
    {
        /// <summary>
        /// The two imports form a pair: Disable stores the previous state in the ref value, which
        /// must be handed back to Revert on the same thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Starts a second copy of this executable with the runas verb, which asks Windows for
        /// elevation. The current process keeps running, and a refused prompt ends in the catch
        /// with nothing started.
        /// </summary>
        public static void RestartElevated()
        {
           

            var startInfo = new ProcessStartInfo();
            // Verbs such as runas take effect only when UseShellExecute is true.
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = true;
           
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            startInfo.FileName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            startInfo.Verb = "runas";

            try
            {
                Process.Start(startInfo);
            }
            catch
            {
                return;
            }
        }

        public static void Launch(string filepath)
        {
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    LaunchFromCMD(filepath);
                    return;
                }

                using (var p = new Process())
                {
                    p.StartInfo.FileName = filepath;
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.RedirectStandardInput = false;
                    p.Start();
                }
            }
            catch (Exception)
            { }
        }

        private static void LaunchFromCMD(string filepath)
        {
            string origPath = System.IO.Path.GetDirectoryName(filepath);
            string origFileName = System.IO.Path.GetFileName(filepath);
            // For C:\Tools\app.exe, the root is C:\, so driveletter becomes C:, origPath is
            // C:\Tools and origFileName is app.exe. A relative path has an empty root, so the
            // method returns without launching.
            var path = System.IO.Path.GetPathRoot(filepath);

            IntPtr OldValue = IntPtr.Zero;
            var driveletter = path.Replace("\\", "");
            if (String.IsNullOrEmpty(driveletter))
                return;

            // Redirection is reverted only inside this branch. If disabling it fails, the file is
            // not started at all.
            if (Wow64DisableWow64FsRedirection(ref OldValue))
            {
                using (var p = new Process())
                {
                    p.StartInfo.FileName = "cmd.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = true;
                    p.Start();

                    // The script moves to the root, switches drive, changes to the folder, runs
                    // the quoted file name and exits. The quotes keep spaces in the folder or name
                    // intact.
                    p.StandardInput.WriteLine("cd\\");
                    p.StandardInput.WriteLine(driveletter);
                    p.StandardInput.WriteLine("cd \"" + origPath + "\"");
                    p.StandardInput.WriteLine("\"" + origFileName + "\"");
                    p.StandardInput.WriteLine("exit");

                    // Blocks until cmd.exe has worked through the script to its exit line, and
                    // only then are the streams closed and redirection restored.
                    p.WaitForExit();
                    p.StandardInput.Close();
                    p.StandardOutput.Close();
                    Wow64RevertWow64FsRedirection(OldValue);
                }
            }
          
        }

        public static void LaunchWithArg(string filepath, string argStr)
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.FileName = filepath;
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.RedirectStandardInput = false;
                    // argStr goes through as one command-line string, so the caller must quote any
                    // argument that contains spaces.
                    p.StartInfo.Arguments = argStr;
                    p.Start();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Starts hidden and returns the process handle, or IntPtr.Zero when starting fails. The
        /// caller owns the handle: disposing the Process leaves it open.
        /// </summary>
        public static IntPtr LaunchWithArgForOC(string filepath, string argStr)
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.FileName = filepath;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.RedirectStandardInput = false;
                    p.StartInfo.Arguments = argStr;
                    p.Start();

                    IntPtr handle = p.Handle;
                    // Marking the SafeHandle invalid stops the Dispose at the end of the using
                    // block from closing the handle, which keeps the raw value returned here
                    // usable.
                    p.SafeHandle.SetHandleAsInvalid();
                    return handle;
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

    }
}
