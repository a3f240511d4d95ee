/*
 * Finds running processes that have loaded one of the listed welviza DLLs, and wraps each one in a
 * TaskItem that can produce a display name and end the process. SearchTask scans a caller-supplied
 * process array. TaskItem resolves its Process lazily by id and looks up its parent through WMI at
 * most once, so display-name and kill decisions share the cached parent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace welviza.pc
{
    /// <summary>
    /// Identified by exeName and pid. The Process and its parent are resolved on demand and cached.
    /// </summary>
    public class TaskItem
    {
        private Process process;
        private Process parentProcess;
        public readonly string exeName;
        public readonly int pid;
        /// <summary>
        /// Set before the lookup, so a failed or rejected parent search is not repeated.
        /// </summary>
        private bool parentProcessHasFoundFlag;

        public TaskItem(Process p)
        {
            process = p;
            exeName = p.ProcessName;
            pid = p.Id;
        }

        public TaskItem(string exeName, int pid)
        {
            this.exeName = exeName;
            this.pid = pid;
        }

        public bool IsWelviZa()
        {
            return exeName.Contains("welviza");
        }

        /// <summary>
        /// Returns null when no process with this pid is running, because the lookup exception is
        /// swallowed. A later call retries while the field is still null.
        /// </summary>
        public Process GetProcess()
        {
            if (process == null)
            {
                try
                {
                    process = Process.GetProcessById(pid);
                }
                catch (Exception) { }
            }
            return process;
        }

        /// <summary>
        /// Fallback order: without a live process, exeName or "pid: N". Otherwise the window title,
        /// then the accepted parent's title or name, then exeName.
        /// </summary>
        public string GetAppName()
        {
            var p = GetProcess();
            if (p == null)
            {
                if (!string.IsNullOrEmpty(exeName))
                {
                    return exeName;
                }
                return "pid: " + pid;
            }
            var windowTitle = p.MainWindowTitle;
            if (!string.IsNullOrEmpty(windowTitle))
            {
                return windowTitle;
            }
            var parent = GetParentProcess();
            if (parent != null)
            {
                if (!string.IsNullOrEmpty(parent.MainWindowTitle))
                {
                    return parent.MainWindowTitle;
                }
                return parent.ProcessName;
            }
            return exeName;
        }

        /// <summary>
        /// Queries WMI for the parent id. It rejects a parent with no window title or whose name
        /// contains "explorer", and returns null for it afterwards.
        /// </summary>
        private Process GetParentProcess()
        {
            if (parentProcess != null || parentProcessHasFoundFlag)
            {
                return parentProcess;
            }
            parentProcessHasFoundFlag = true;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + pid))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var parent = Process.GetProcessById(Convert.ToInt32(obj["ParentProcessId"]));
                        if (parent != null)
                        {
                            parentProcess = parent;
                            break;
                        }
                    }
                }
                if (parentProcess != null)
                {
                    if (string.IsNullOrEmpty(parentProcess.MainWindowTitle) || parentProcess.ProcessName.Contains("explorer"))
                    {
                        parentProcess = null;
                        WTLog.FileLine("parent process is explorer, ignore!");
                        return null;
                    }
                    WTLog.FileLine("find process(" + pid + ":" + exeName + ") parent process: " + parentProcess.Id + ", name: " + parentProcess.ProcessName + ", window title: " + parentProcess.MainWindowTitle);
                }
                else
                {
                    WTLog.FileLine("find process(" + pid + ":" + exeName + ") parent process failed");
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }
            return parentProcess;
        }

        /// <summary>
        /// When an accepted parent window exists, the parent is killed first and then this process.
        /// </summary>
        public void Kill()
        {
            var parent = GetParentProcess();
            if (parent != null
                && !string.IsNullOrEmpty(parent.MainWindowTitle)
                && !parent.ProcessName.EndsWith("explorer.exe"))
            {
                PCUtils.KillProcess(parent.Id, parent.ProcessName);
            }
            PCUtils.KillProcess(pid, exeName);
        }

        public override string ToString()
        {
            return exeName + " " + pid;
        }
    }

    class SearchTask
    {
        private readonly Process[] processes;

        public SearchTask(Process[] processes)
        {
            this.processes = processes;
        }

        /// <summary>
        /// A process whose modules cannot be read is skipped by the empty catch. The break keeps
        /// each process to one entry. With slow set, each process not skipped by name adds 50 ms,
        /// so 200 such processes take about 10 seconds.
        /// </summary>
        public List<TaskItem> Search(bool slow = false)
        {
            List<TaskItem> result = new List<TaskItem>();
            foreach (var pro in processes)
            {
                // 查找正在使用摄像头的进程
                try
                {
                    // ProcessName carries no extension.
                    if (pro.ProcessName.Contains("welviza") || pro.ProcessName.Contains("adb"))
                    {
                        continue;
                    }
                    foreach (ProcessModule module in pro.Modules)
                    {
                        string fileName = module.FileName;
                        // Substring tests on the full module path, so any file whose path contains
                        // one of these names matches.
                        if (fileName.Contains("welviza.dll") || fileName.Contains("welviza_vertical.dll") || fileName.Contains("welviza64.dll") || fileName.Contains("welviza_vertical64.dll"))
                        {
                            result.Add(new TaskItem(pro));
                            break;
                        }
                    }
                }
                catch
                {
                }
                if (slow)
                {
                    Thread.Sleep(50);
                }
            }
            return result;
        }
    }
}
