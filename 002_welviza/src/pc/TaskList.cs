/*
 * Static helpers for finding processes. They parse tasklist LIST output into TaskItem entries, ask
 * two bundled helper tools (x86 and x64) for pids and turn those pids into TaskItems, run a slower
 * scan through MultiThreadSearchTask, and map running executables to short live-app keys. Pids
 * that cannot be parsed or looked up are skipped quietly instead of being thrown as errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace welviza.pc
{

    public class TaskList
    {
        public static List<TaskItem> ListRunningTask()
        {
            // /fo LIST prints one "Key: value" line per field, which is the format
            // ParseTaskListListOutput reads.
            var stdout = CMD.RunSysCMD("tasklist", "/fi \"status eq running\" /fo LIST");

            return ParseTaskListListOutput(stdout);
        }

        public static List<TaskItem> ListUsingModule(string module)
        {
            // Quotes are stripped so the module name cannot end the quoted /m argument early; a
            // null name becomes empty.
            var stdout = CMD.RunSysCMD("tasklist", "/m \"" + (module ?? "").Replace("\"", "") + "\" /fo LIST");

            return ParseTaskListListOutput(stdout);
        }

        /// <summary>
        /// Expects each "Image Name:" line to be followed directly by its "PID:" line: "Image Name:
        /// a.exe" then "PID: 1234" yields TaskItem("a.exe", 1234). Trim also removes the CR left by
        /// splitting on '\n'.
        /// </summary>
        private static List<TaskItem> ParseTaskListListOutput(string output)
        {
            var list = new List<TaskItem>();
            string[] lines = output.Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // The bound check keeps lines[i + 1] in range when the last line is an image name.
                if (line.Length > 0 && line.StartsWith("Image Name:") && i < (lines.Length - 1))
                {
                    string imageName = line.Replace("Image Name:", "").Trim();
                    string pidLine = lines[i + 1].Trim();

                    var pidText = pidLine.Replace("PID:", "").Trim();
                    try
                    {
                        // A pid that is not numeric throws here, and that record is dropped.
                        int pid = int.Parse(pidText);

                        var task = new TaskItem(imageName, pid);

                        list.Add(task);
                    }
                    catch (Exception) { }

                    // Together with the loop's i++, the scan resumes three lines after the
                    // image-name line.
                    i += 2;
                }
            }

            return list;
        }
        /// <summary>
        /// Measures how long the tool-based lookup takes and logs it.
        /// </summary>
        public static List<TaskItem> FindUsingPririrexApps()
        {
            var begin = WTUtils.CurTimeMs();
            var ret = FindUsingPririrexAppsByTools();
            WTLog.i("list all process, cost: " + (WTUtils.CurTimeMs() - begin) + "ms");
            return ret;
        }

        public static List<TaskItem> FindUsingPririrexAppsSlow()
        {
            var searcher = new MultiThreadSearchTask();
            // One thread with slow set: by MultiThreadSearchTask's slicing, all processes go to a
            // single worker.
            return searcher.Search(1, true);
        }

        private static List<TaskItem> FindUsingPririrexAppsByTools()
        {
            var allpids = new List<int>();
            // The two tools run in parallel. Each merges its pids into allpids under the lock and
            // skips duplicates.
            Thread x86 = new Thread(() =>
            {
                var pids = GetUsingPririrexAppsByTools(WTUtils.AppInstalledFilePath("tools\\wttools_x86.exe"));
                lock (allpids)
                {
                    foreach (int pid in pids)
                    {
                        if (!allpids.Contains(pid))
                        {
                            allpids.Add(pid);
                        }
                    }
                }
            });
            Thread x64 = new Thread(() =>
            {
                var pids = GetUsingPririrexAppsByTools(WTUtils.AppInstalledFilePath("tools\\wttools_x64.exe"));
                lock (allpids)
                {
                    foreach (int pid in pids)
                    {
                        if (!allpids.Contains(pid))
                        {
                            allpids.Add(pid);
                        }
                    }
                }
            });
            x86.Start();
            x64.Start();
            // Each Join waits up to 5 seconds, one after the other. A tool still running after its
            // Join is not waited for, so its pids may be missing.
            x86.Join(5000);
            x64.Join(5000);

            // A tool that outlives its Join may still be adding, so a copy is taken under the lock.
            int[] foundPids;
            lock (allpids)
            {
                foundPids = allpids.ToArray();
            }
            var tasks = new List<TaskItem>();
            foreach (var pid in foundPids)
            {
                try
                {
                    // GetProcessById throws for a pid that has already exited; the catch skips
                    // that pid.
                    var p = System.Diagnostics.Process.GetProcessById(pid);
                    if (p != null)
                    {
                        tasks.Add(new TaskItem(p));
                    }
                }
                catch (Exception) { }
            }
            return tasks;
        }

        /// <summary>
        /// Runs the tool with --findanyusingwt, logs the raw output, and takes the integer after
        /// "FOUNDPID:" from each line that contains it, so "FOUNDPID: 4321" gives 4321. Null or
        /// empty output, or a number that cannot be parsed, adds nothing.
        /// </summary>
        public static List<int> GetUsingPririrexAppsByTools(string tools)
        {
            var list = new List<int>();
            var output = CMD.FuckRun(tools, "--findanyusingwt");
            WTLog.i(output);
            if (!string.IsNullOrEmpty(output))
            {
                foreach (var line in output.Split('\n'))
                {
                    if (line.Contains("FOUNDPID:"))
                    {
                        try
                        {
                            var pid = int.Parse(line.Replace("FOUNDPID:", "").Trim());
                            list.Add(pid);
                        }
                        catch (Exception) { }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps one key per app in first-seen order, even when several running processes match it.
        /// </summary>
        public static List<string> FindAllLiveApps()
        {
            List<string> apps = new List<string>();
            ListRunningTask().ForEach((item) =>
            {
                string app = FindLiveAppMatch(item.exeName);
                if (app != null && !apps.Contains(app))
                {
                    apps.Add(app);
                }
            });
            return apps;
        }

        /// <summary>
        /// Flat pairs: each even index holds an executable-name prefix and the next index holds its
        /// app key.
        /// </summary>
        private static readonly string[] LIVE_EXE_MAP = new string[]
        {
            "直播伴侣.exe","douyin",
            "obs64.exe","obs",
            "BeautyCam.exe","beautycam",
            "HuyaClient.exe","huya",
            "DyWebClient.exe","douyu",
            "bililive_browser.exe","bili",
            "淘宝直播主播工作台.exe","taobao",
            "kwaiLive.exe","kuaishou",
            "FanXingBanZou.exe","kugou",
        };
        /// <summary>
        /// Names matched by VCamServerConfigMgr's configuration take precedence. After that, the
        /// first table prefix matching the start of exeName wins, and null means no match.
        /// </summary>
        private static string FindLiveAppMatch(string exeName)
        {
            string v;
            if ((v = VCamServerConfigMgr.Config().GetLiveAppNameMatchStart(exeName)) != null)
            {
                return v;
            }
            for (int i = 0; i < LIVE_EXE_MAP.Length; i += 2)
            {
                if (exeName.StartsWith(LIVE_EXE_MAP[i]))
                {
                    return LIVE_EXE_MAP[i + 1];
                }
            }
            return null;
        }

    }
}
