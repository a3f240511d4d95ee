using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace welviza.pc
{
    /// <summary>
    /// Runs command-line tools with hidden windows.
    /// </summary>
    public static class CMD
    {
        private const int TIMEOUT_MS = 30000;

        /// <summary>
        /// The path of a tool of the system folder, or its bare name where there is no such file.
        /// </summary>
        private static string SysTool(string exe)
        {
            string file = exe.EndsWith(".exe") ? exe : exe + ".exe";
            string path = Path.Combine(Environment.SystemDirectory, file);
            return File.Exists(path) ? path : file;
        }

        /// <summary>
        /// Runs a system tool and returns its output, standard error included; "" on failure.
        /// </summary>
        public static string RunSysCMD(string exe, string args)
        {
            return FuckRun(SysTool(exe), args);
        }

        /// <summary>
        /// Runs a system tool and waits for it, ignoring what it prints.
        /// </summary>
        public static void FuckSysCMD(string exe, string args)
        {
            FuckRun(SysTool(exe), args);
        }

        /// <summary>
        /// Runs exe and returns its output, standard error included; "" when it can't start.
        /// </summary>
        public static string FuckRun(string exe, string args)
        {
            try
            {
                using (var process = Process.Start(NewStartInfo(exe, args)))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(TIMEOUT_MS);
                    return output + error.Result;
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("run " + exe + " " + args + " failed: " + e.Message);
                return "";
            }
        }

        internal static ProcessStartInfo NewStartInfo(string exe, string args)
        {
            return new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64EnableWow64FsRedirection(bool enable);

        /// <summary>
        /// Turns the file system redirection of a 32-bit process on 64-bit Windows on or off;
        /// does nothing elsewhere.
        /// </summary>
        public static void EnableWow64FSRedirection(bool enable)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                Wow64EnableWow64FsRedirection(enable);
            }
        }
    }

    /// <summary>
    /// A long-lived cmd.exe: lines written go to its input, the lines it prints are queued for
    /// ReadLine.
    /// </summary>
    public class CMDProcess
    {
        private readonly string name;
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public CMDProcess(string name, bool showWindow)
        {
            this.name = name;
            var info = CMD.NewStartInfo("cmd.exe", "/Q");
            info.CreateNoWindow = !showWindow;
            process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WTLog.FileLine("CMDProcess(" + name + ") started: " + process.Id);
        }

        public void WriteLine(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// The next line printed, or null when none came within timeoutMs.
        /// </summary>
        public string ReadLine(int timeoutMs)
        {
            string line;
            return lines.TryTake(out line, timeoutMs) ? line : null;
        }

        public void Kill()
        {
            try
            {
                if (!process.HasExited) process.Kill();
            }
            catch (Exception e)
            {
                WTLog.FileLine("CMDProcess(" + name + ") kill failed: " + e.Message);
            }
        }
    }
}
