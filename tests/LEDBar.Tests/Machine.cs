/*
 * Gives tests a device log to read and each child process a world of its own. That world is a
 * temporary folder holding a copy of the machine description with a chosen model, its device log
 * and a registry path, all passed to the child through environment variables. Start launches a
 * program under Mono and queues its output lines, and Dispose kills whatever still runs before
 * removing the folder. Wait polls a condition for the timed checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LEDBarLibrary;

namespace LEDBar.Tests
{
    /// <summary>
    /// The device log of this test process (LEDBAR_DEVICE_LOG, set by the test command).
    /// </summary>
    static class DeviceLog
    {
        /// <summary>
        /// Read on every access, so it follows whatever LEDBAR_DEVICE_LOG holds at that moment.
        /// </summary>
        static string LogPath { get { return Environment.GetEnvironmentVariable("LEDBAR_DEVICE_LOG"); } }

        public static void Clear()
        {
            File.WriteAllText(LogPath, "");
        }

        public static List<string> Take()
        {
            // A log that was never written counts as empty; clearing afterwards means the next
            // Take returns only newer lines.
            var lines = File.Exists(LogPath) ? File.ReadAllLines(LogPath).ToList() : new List<string>();
            Clear();
            return lines;
        }
    }

    static class Wait
    {
        public static bool Until(Func<bool> condition, int milliseconds = 8000)
        {
            // Polls every 50 ms; with the default 8000 ms a condition is tried about 160 times.
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(50))
            {
                if (condition())
                    return true;
            }
            // One last check after time runs out, so a condition that turned true during the final
            // sleep still counts.
            return condition();
        }
    }

    /// <summary>
    /// A machine of its own for programs started as processes: a machine description made from
    /// stubs/machine.txt with the given model, a device log and a registry. They work in the
    /// tests' folder.
    /// </summary>
    sealed class Machine : IDisposable
    {
        public const string ControllerTitle = "PELRAVEL LED Bar Controller";

        /// <summary>
        /// A fresh GUID per Machine keeps machines from sharing files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ledbar-" + Guid.NewGuid().ToString("N"));
        private readonly List<Process> Processes = new List<Process>();

        string Description { get { return Path.Combine(Folder, "machine.txt"); } }
        string LogPath { get { return Path.Combine(Folder, "device.log"); } }

        public Machine(string model)
        {
            Directory.CreateDirectory(Folder);
            string template = File.ReadAllText(Environment.GetEnvironmentVariable("LEDBAR_MACHINE"));
            // Only the template's model line changes; a template without that exact line is copied
            // unchanged.
            File.WriteAllText(Description, template.Replace("wmi CIM_Product Name=B903", "wmi CIM_Product Name=" + model));
        }

        public void AddLine(string line)
        {
            File.AppendAllText(Description, line + "\n");
        }

        public void RemoveLines(string part)
        {
            File.WriteAllLines(Description, File.ReadAllLines(Description).Where(l => !l.Contains(part)));
        }

        public string[] Log()
        {
            return File.Exists(LogPath) ? File.ReadAllLines(LogPath) : new string[0];
        }

        /// <summary>
        /// Starts a program of the test folder under Mono; its output lines are collected.
        /// </summary>
        public ConcurrentQueue<string> Start(string program, string arguments, out Process process)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            // The program path is quoted so spaces in the test folder survive; arguments are
            // passed as given.
            var info = new ProcessStartInfo("mono", "\"" + path + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            // These variables apply to the child only, so its driver, log and registry all use
            // this machine's folder.
            info.EnvironmentVariables["LEDBAR_MACHINE"] = Description;
            info.EnvironmentVariables["LEDBAR_DEVICE_LOG"] = LogPath;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            var output = new ConcurrentQueue<string>();
            process = Process.Start(info);
            // The handler is attached before BeginOutputReadLine, which starts the events, so no
            // early line is missed; a null Data marks the end of output.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            Processes.Add(process);
            return output;
        }

        public Process StartController()
        {
            Process controller;
            Start("LEDBarController.exe", "", out controller);
            // Waits up to the default 8 s for the controller's window before handing the process
            // back.
            Wait.Until(() => MsgSender.CheckWindowExist(ControllerTitle));
            return controller;
        }

        public void Dispose()
        {
            foreach (Process process in Processes)
            {
                if (!process.HasExited)
                    process.Kill();
                // Waiting for exit lets the processes release their files before the folder is
                // deleted.
                process.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }
}
