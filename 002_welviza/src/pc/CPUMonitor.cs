/*
 * Samples total CPU utilization by running typeperf in a background command process and parsing
 * its output into a shared static value that CPUUsage reads. Start and Stop share the monitoring
 * flag, and samplerCount lets a background loop see that a newer Start has replaced it and exit.
 */
using System;

namespace welviza.pc
{
    /// <summary>
    /// 获取CPU当前的占用率
    /// </summary>
    public class CPUMonitor
    {

        /// <summary>
        /// Set by Start under startLock and cleared by Stop; while it is false CPUUsage reports -1.
        /// </summary>
        private static bool monitoring;
        /// <summary>
        /// Starts at 0 and survives Stop, so after a restart the previous reading is reported until
        /// a new line parses.
        /// </summary>
        private static double cpuUsageValue;
        private static CMDProcess cmdProcess;
        /// <summary>
        /// Counts the Starts, so a sampler left from before a quick Stop and Start ends.
        /// </summary>
        private static int samplerCount;
        private static readonly object startLock = new object();

        public static double CPUUsage()
        {
            if (!monitoring)
            {
                return -1;
            }
            return cpuUsageValue;
        }

        public static void Start()
        {
            int sampler;
            lock (startLock)
            {
                if (monitoring)
                {
                    return;
                }
                monitoring = true;
                // This run's loop keeps this number; a later Start increments samplerCount and
                // ends this loop even when monitoring is true again.
                sampler = ++samplerCount;
            }
            WTLog.FileLine("CPUMonitor Start");
            WTUtils.RunAsync(() =>
            {
                // Leftover typeperf processes from earlier runs are ended before a new one is
                // launched.
                KillAllTypeperf();
                cmdProcess?.Kill();
                CMD.EnableWow64FSRedirection(false);
                cmdProcess = new CMDProcess("monitor", false);
                cmdProcess.WriteLine("\"C:\\Windows\\System32\\typeperf.exe\" \"\\Processor Information(_Total)\\% Processor Utility\"");
                CMD.EnableWow64FSRedirection(true);
                WTLog.FileLine("CPUMonitor Started success");
                while (monitoring && sampler == samplerCount)
                {
                    //读取终端输出
                    var content = cmdProcess.ReadLine(2000);
                    if (!string.IsNullOrEmpty(content))
                    {
                        var strs = content.Split(',');
                        // typeperf writes quoted, comma-separated time and value fields. A second
                        // field of "12.5" parses to 12.5. A header line fails to parse, and the
                        // previous value is kept.
                        if (strs.Length == 2)
                        {
                            try
                            {
                                cpuUsageValue = double.Parse(strs[1].Replace("\"", "").Trim());
                            }
                            catch (Exception) { }
                        }
                    }
                }
                WTLog.FileLine("CPUMonitor Stop");
            }, null);
        }

        public static void Stop()
        {
            monitoring = false;
            KillAllTypeperf();
            cmdProcess?.Kill();
        }

        private static void KillAllTypeperf()
        {
            PCUtils.KillProcessesByName("typeperf");
        }
    }
}
