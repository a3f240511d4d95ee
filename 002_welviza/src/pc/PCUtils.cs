/*
 * Process and network helpers used by the monitors and managers. Processes are ended either by id
 * through a taskkill command or by name through the Process API. Executable paths come from the
 * main module, or from WMI by id when that fails. GetAllNetworkIP only writes each interface's
 * addresses and gateways to the log.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace welviza.pc
{
    class PCUtils
    {
        /// <summary>
        /// For pid 1234 the arguments passed on are " /pid 1234 /f". The name is used only in the
        /// log line.
        /// </summary>
        public static void KillProcess(int pid, string name = "")
        {
            WTLog.FileLine("Kill process:[" + pid + "], name: " + name);

            CMD.FuckSysCMD("taskkill", " /pid " + pid + " /f");
        }

        /// <summary>
        /// A process that fails to die is logged and the rest are still killed.
        /// </summary>
        public static void KillProcessesByName(string name)
        {
            try
            {
                // The name is matched without the ".exe" extension. The outer catch makes a failed
                // lookup end silently with nothing killed.
                var processes = Process.GetProcessesByName(name);
                if (processes == null)
                {
                    return;
                }
                processes.ToList().ForEach(p =>
                {
                    try
                    {
                        p.Kill();
                        WTLog.FileLine("kill process(" + name + "): " + p.Id);
                    }
                    catch (Exception e)
                    {
                        WTLog.FileLine("kill process(" + name + "): " + p.Id + " failed: " + e.Message);
                    }
                });
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Reading MainModule can throw, for example across process bitness or without access. In
        /// that case the error is logged and the WMI query by id is tried.
        /// </summary>
        public static string GetProcessPath(Process p)
        {
            try
            {
                return p.MainModule.FileName;
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }
            return GetProcessPath(p.Id);
        }

        /// <summary>
        /// Returns "" when no row comes back or the path is null. First or ToString then throws,
        /// and the exception is logged and swallowed.
        /// </summary>
        public static string GetProcessPath(int processId)
        {
            string path = "";
            try
            {
                // 通过 WMI 查询进程的可执行文件路径
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId))
                using (ManagementObjectCollection objects = searcher.Get())
                {
                    path = objects.Cast<ManagementObject>()
                                .Select(mo => mo["ExecutablePath"])
                                .First().ToString();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }

            return path;
        }


        /// <summary>
        /// Returns nothing. The result is only the log output, grouped per interface.
        /// </summary>
        public static void GetAllNetworkIP()
        {
            WTLog.FileLine("GetAllNetworkIP");
            // 获取所有网络接口
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // 遍历每个网络接口
            foreach (NetworkInterface ni in networkInterfaces)
            {
                WTLog.FileLine("Network interface Name: " + ni.Name);
                WTLog.FileLine("Network interface Description: " + ni.Description);
                // 获取 IP 地址列表
                IPInterfaceProperties ipProps = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                {
                    WTLog.FileLine("IP Address: " + ip.Address);
                }
                // 获取本机网关地址列表
                foreach (GatewayIPAddressInformation gateway in ipProps.GatewayAddresses)
                {
                    WTLog.FileLine("Gateway Address: " + gateway.Address);
                }
            }
        }
    }
}
