using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs a built program of the solution under Mono, as a user runs it.
    /// </summary>
    public static class ProgramRunner
    {
        public static string RepositoryRoot
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "SidexisSyncServices.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>Starts a window program as the user starts it, from its folder.</summary>
        public static Process Start(string exe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>The ids of the display's windows with this title, found by xdotool.</summary>
        public static string[] Windows(string title)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", "search --name \"^" + title + "$\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process xdotool = Process.Start(info))
            {
                string ids = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return ids.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Waits for a window with this title that is not among the known ones.</summary>
        public static string NewWindow(string title, params string[] known)
        {
            for (int i = 0; i < 300; i++)
            {
                string window = Windows(title).Except(known).FirstOrDefault();
                if (window != null)
                    return window;
                Thread.Sleep(100);
            }
            throw new TimeoutException("no new window " + title);
        }

        /// <summary>
        /// Presses Enter in the window, as a user answers a message box, then lets the key go on
        /// the display: when the window closes on the press, xdotool cannot send the release to
        /// it, and a key left down repeats into whatever window comes next.
        /// </summary>
        public static void PressEnter(string window)
        {
            Thread.Sleep(500);
            Process.Start("xdotool", "key --window " + window + " Return").WaitForExit();
            Process.Start("xdotool", "keyup Return").WaitForExit();
        }

        public static int Run(string exe, string arguments, string input, out string output, Action<ProcessStartInfo> setup = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            setup?.Invoke(info);
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                System.Threading.Tasks.Task<string> read = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                    process.Kill();
                output = read.Result;
                return process.ExitCode;
            }
        }
    }
}
