/*
 * Collects a one-time snapshot of the host's hardware, operating system, screen and language
 * details into one shared object. The first call to Instance builds it under a lock. The private
 * constructor reads the UI culture, queries the WMI class Win32_ComputerSystemProduct for vendor,
 * name and version, then fills the other fields from DeviceUtils. After construction only
 * connection_type changes, through Update.
 */
using System;
using System.Linq;

namespace welviza.utils
{
    public class ComputerInfo
    {
        public String brand;// 设备品牌 : 电脑主板 Vendor
        public String name;// 设备名 : 电脑主板 Name
        public String model;// 设备模型 : 电脑主板 Version
        public String os;// 设备操作系统	: Windows/Mac/Linux/Android/iOS
        public String cpu;// 处理器
        public float cpu_mem_gb;    // 处理器内存容量 单位GB
        public String gpu;// 显卡
        public float gpu_mem_gb; // 显卡存储器容量 ~ 0 ~ 32×1024 单位MB
        public int screen_width;  // 主屏横向分辨率 ~ 414 ~ 4096 单位像素 
        public int screen_height;// 主屏竖向分辨率 ~ 414 ~ 4096 单位像素
        public float dpix;       // 主屏像素密度 ~ 0 ~ 1000 单位dpi
        public float dpiy;   // 主屏像素密度 ~ 0 ~ 1000 单位dpi
        public String connection_type;   // 连接方式	设备当前的连接方式 ～ "wired"～有线，"wireless"～无线
        public String language;     // 设备语言

        /// <summary>
        /// Guards the null check and creation in Instance.
        /// </summary>
        private static readonly object locker = new object();
        private static ComputerInfo instance = null;

        public static ComputerInfo Instance()
        {
            // With the check inside the lock, threads that call Instance at the same moment the
            // first time still get one shared object.
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new ComputerInfo();
                }
            }
            return instance;
        }

        private ComputerInfo()
        {
            // Any exception is logged and swallowed. Fields set before the failing step keep their
            // values, and later fields stay null or zero, so the singleton can be partly filled.
            try
            {
                language = System.Globalization.CultureInfo.InstalledUICulture.Name; // 设备语言
                var mbs = new System.Management.ManagementClass("Win32_ComputerSystemProduct").GetInstances();
                // If WMI returns several instances, the last one's values win. A null property
                // value becomes an empty string.
                foreach (var mo in mbs.Cast<System.Management.ManagementObject>())
                {
                    foreach (System.Management.PropertyData property in mo.Properties)
                    {
                        if (property.Name == "Name")
                        {
                            name = property.Value?.ToString() ?? "";     // 设备名
                        }
                        else if (property.Name == "Vendor")
                        {
                            brand = property.Value?.ToString() ?? "";    // 设备品牌
                        }
                        else if (property.Name == "Version")
                        {
                            model = property.Value?.ToString() ?? "";    // 设备模型
                        }
                    }
                }
                os = DeviceUtils.GetSystemName();  // 设备操作系统	: Windows/Mac/Linux/Android/iOS
                cpu = DeviceUtils.GetCPUName();    // 处理器
                gpu = DeviceUtils.GetGPUName();     // 显卡
                // Index 0 is read as the width and index 1 as the height. A shorter array throws,
                // which skips the memory and dpi steps below.
                int[] screenSize = DeviceUtils.GetScreenSize();  // 主屏幕尺寸 ~ 414 ~ 4096 单位像素 
                screen_width = screenSize[0];      // 主屏横向分辨率 ~ 414 ~ 4096 单位像素
                screen_height = screenSize[1];    // 主屏竖向分辨率 ~ 414 ~ 4096 单位像素
                cpu_mem_gb = DeviceUtils.GetSystemMemorySizeOfGB();       // 处理器内存容量 单位GB
                gpu_mem_gb = DeviceUtils.GetGPUMemorySize();       // 显卡存储器容量 ~ 0 ~ 32×1024 单位MB
                // Writes straight into the dpix and dpiy fields through ref.
                DeviceUtils.GetDpi(ref dpix, ref dpiy);           // 主屏像素密度 ~ 0 ~ 1000 单位dpi
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }
        }

        /// <summary>
        /// true gives "wireless" and false gives "wired". Until the first call, connection_type
        /// stays null.
        /// </summary>
        public void Update(bool isNetwork)
        {
            connection_type = isNetwork ? "wireless" : "wired";   // 连接方式	设备当前的连接方式
        }
    }
}
