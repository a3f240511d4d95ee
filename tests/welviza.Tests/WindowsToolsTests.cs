/*
 * Checks the process helpers that shell out to Windows command-line tools, run here on the bench:
 * CPU usage sampling, listing running tasks and killing a process by id. After the monitor stops,
 * the CPU test checks that no live typeperf process remains, skipping zombies by reading their
 * state from /proc.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using welviza.pc;
using Xunit;

namespace welviza.Tests
{
    /// <summary>
    /// Runs on the bench, through the cmd.exe, typeperf, tasklist and taskkill stand-ins.
    /// </summary>
    public class WindowsToolsTests
    {
        [Fact]
        public void CpuMonitorReadsTypeperfThroughCmd()
        {
            bool spinning = true;
            // A busy-looping thread gives the monitor load to report; it is stopped in finally.
            var spinner = new Thread(() => { while (spinning) { } });
            spinner.Start();
            try
            {
                CPUMonitor.Start();
                // The wait's result is ignored; the range check below decides.
                TestEnv.WaitFor(() => CPUMonitor.CPUUsage() > 0, 10);
                Assert.InRange(CPUMonitor.CPUUsage(), 0.1, 100);
            }
            finally
            {
                spinning = false;
                CPUMonitor.Stop();
            }
            Thread.Sleep(500);
            Assert.Empty(Process.GetProcessesByName("typeperf").Where(IsRunning));
            // After Stop the monitor reports -1.
            Assert.Equal(-1, CPUMonitor.CPUUsage());
        }

        /// <summary>
        /// An ended process whose parent has gone may stay a zombie here, where nothing reaps it.
        /// </summary>
        private static bool IsRunning(Process p)
        {
            try
            {
                // The state field follows the closing parenthesis of the name; Z marks a zombie. A
                // vanished process throws an IOException and counts as ended.
                return !System.IO.File.ReadAllText("/proc/" + p.Id + "/stat").Contains(") Z ");
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        [Fact]
        public void TaskListFindsThisProcess()
        {
            int pid = Process.GetCurrentProcess().Id;
            // Single requires exactly one entry with this process id.
            var task = TaskList.ListRunningTask().Single(t => t.pid == pid);
            Assert.EndsWith(".exe", task.exeName);
        }

        [Fact]
        public void KillProcessEndsIt()
        {
            using (var sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                PCUtils.KillProcess(sleeper.Id, "sleep");
                // Waits at most 5 s for the kill to take effect.
                Assert.True(sleeper.WaitForExit(5000));
            }
        }
    }
}
