using System;
using System.Diagnostics;
using System.IO;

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
