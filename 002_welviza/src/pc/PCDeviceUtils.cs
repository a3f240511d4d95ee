/*
 * Reads the operating system, processor and graphics adapter names and the graphics memory size
 * through WMI. It also reports the physical memory size, the primary screen size and the screen
 * DPI. Every WMI value goes through one query helper that turns an error into an empty string.
 * Callers therefore get "" or 0 instead of an exception.
 */
using System;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace welviza.pc
{
    /// <summary>
    /// The computer's hardware as WMI reports it; a query that fails gives an empty value.
    /// </summary>
    public static class PCDeviceUtils
    {
        /// <summary>
        /// Builds a query of one property of one class and returns the first instance whose value
        /// isn't null. With several graphics adapters this is whichever the enumeration yields
        /// first. An error is logged and gives "".
        /// </summary>
        private static string QueryWMI(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var value = obj[property];
                        if (value != null) return value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("WMI " + wmiClass + "." + property + " failed: " + e.Message);
            }
            return "";
        }

        public static string GetSystemName()
        {
            string name = QueryWMI("Win32_OperatingSystem", "Caption");
            // An empty answer falls back to the framework's OS version string, so this never
            // returns "".
            return string.IsNullOrEmpty(name) ? Environment.OSVersion.ToString() : name;
        }

        public static string GetCPUName()
        {
            return QueryWMI("Win32_Processor", "Name");
        }

        public static string GetGPUName()
        {
            return QueryWMI("Win32_VideoController", "Name");
        }

        public static float GetGPUMemorySize()
        {
            long bytes;
            // AdapterRAM is in bytes: 4294967296 gives 4.0. A failed query returns "", which
            // doesn't parse and so gives 0.
            return long.TryParse(QueryWMI("Win32_VideoController", "AdapterRAM"), out bytes) ? bytes / 1024f / 1024f / 1024f : 0;
        }

        public static float GetSystemMemorySizeOfGB()
        {
            // TotalPhysicalMemory is in bytes and is divided down to GB, as the GPU size is.
            return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / 1024f / 1024f / 1024f;
        }

        public static int[] GetScreenSize()
        {
            // Only the primary screen, in pixels, as [width, height].
            var bounds = Screen.PrimaryScreen.Bounds;
            return new int[] { bounds.Width, bounds.Height };
        }

        public static void GetDpi(ref float xDpi, ref float yDpi)
        {
            try
            {
                // A graphics object for a zero window handle reads the desktop's DPI.
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    xDpi = g.DpiX;
                    yDpi = g.DpiY;
                }
            }
            catch (Exception e)
            {
                // On failure xDpi and yDpi keep the values the caller passed in, so callers should
                // set defaults first.
                WTLog.FileLine("GetDpi failed: " + e.Message);
            }
        }
    }
}
