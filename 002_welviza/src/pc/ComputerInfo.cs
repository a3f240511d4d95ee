/*
 * Takes a one-time snapshot of the machine into the public fields of a lazily created singleton:
 * UI culture, OS, CPU, GPU, screen size, memory sizes, DPI, and the product name, vendor and
 * version from WMI. Everything is gathered inside one try block in the private constructor. If one
 * step throws, the exception is logged and that field and every later one keep their defaults.
 * After construction only connection_type changes, through Update.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;
using System.Management;

namespace welviza.pc
{
    // 电脑设备信息
    public class ComputerInfo
    {
        /// <summary>
        /// The lock makes concurrent first calls build a single instance.
        /// </summary>
        static readonly object locker = new object();
        static ComputerInfo instance = null;

        public static ComputerInfo Instance()
        {
            // Every call takes the lock, not just the first. The constructor runs inside it, so
            // other callers wait until the slow queries finish.
            lock (locker)
            {
                if (instance == null)
                    instance = new ComputerInfo();
            }
            return instance;
        }


        public string brand;
        public string name;
        public string model;
        public string os;
        public string cpu;
        public float cpu_mem_gb;
        public string gpu;
        public float gpu_mem_gb;
        public int screen_width;
        public int screen_height;
        public float dpix;
        public float dpiy;
        public string connection_type; // wired=有线连接 wireless=无线连接
        public string language;


        private ComputerInfo()
        {
            try
            {
                this.language = CultureInfo.InstalledUICulture.Name;
                this.os = PCDeviceUtils.GetSystemName();
                this.cpu = PCDeviceUtils.GetCPUName();
                this.gpu = PCDeviceUtils.GetGPUName();
                // Index 0 holds the width and index 1 the height.
                var size = PCDeviceUtils.GetScreenSize();
                this.screen_width = size[0];
                this.screen_height = size[1];
                this.cpu_mem_gb = PCDeviceUtils.GetSystemMemorySizeOfGB();
                this.gpu_mem_gb = PCDeviceUtils.GetGPUMemorySize();
                // Both DPI fields are filled in place through ref.
                PCDeviceUtils.GetDpi(ref this.dpix, ref this.dpiy);
                // Win32_ComputerSystemProduct comes last: where there is no WMI it throws, and the
                // fields above are kept.
                foreach (ManagementObject product in new ManagementClass("Win32_ComputerSystemProduct").GetInstances().Cast<ManagementObject>())
                {
                    foreach (PropertyData property in product.Properties)
                    {
                        // A null property value becomes an empty string, while a property that is
                        // absent leaves its field null. If WMI returns several instances, the last
                        // one's values remain.
                        if (property.Name == "Name") this.name = (property.Value != null) ? property.Value.ToString() : "";
                        else if (property.Name == "Vendor") this.brand = (property.Value != null) ? property.Value.ToString() : "";
                        else if (property.Name == "Version") this.model = (property.Value != null) ? property.Value.ToString() : "";
                    }
                }

            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }
        }
        /// <summary>
        /// true maps to "wireless" and false to "wired"; the caller decides which applies.
        /// </summary>
        public void Update(bool isNetwork)
        {
            this.connection_type = isNetwork ? "wireless" : "wired";
        }
    }
}
