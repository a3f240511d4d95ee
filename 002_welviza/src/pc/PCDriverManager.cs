/*
 * Looks up driver packages in the Windows driver store and uninstalls them, working on one package
 * list that is enumerated on first use and cached. Generic filters match entries by exact value or
 * substring on inf name, class, provider or device name. Device-specific finders combine the
 * filters with fallbacks. The status and uninstall methods are built on those finders. The cache
 * is not refreshed by installs or uninstalls made through this instance.
 */
using System;
using System.Collections.Generic;
using ePnpGui.Utils;

namespace welviza.pc
{
    class PCDriverManager
    {

        private readonly PnpUtil pnpUtil = new PnpUtil();
        /// <summary>
        /// Loaded lazily by GetDriverEntries and kept for the instance's lifetime.
        /// </summary>
        private List<DriverStoreEntry> allDriverEntries;

        #region 查找
        /// <summary>
        /// Exact string equality, so "AppleUSB.inf" does not match "appleusb.inf".
        /// </summary>
        public static List<DriverStoreEntry> FindDriverByName(List<DriverStoreEntry> entries, string infName)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverInfName == infName)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Substring match. Entries whose inf name is null are skipped rather than throwing.
        /// </summary>
        public List<DriverStoreEntry> FindDriversMatchName(List<DriverStoreEntry> entries, string infName)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverInfName != null && item.DriverInfName.Contains(infName))
                {
                    result.Add(item);
                }
            }
            return result;
        }


        public List<DriverStoreEntry> FindDriversByClass(List<DriverStoreEntry> entries, string clazz)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverClass == clazz)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public List<DriverStoreEntry> FindDriversMatchClass(List<DriverStoreEntry> entries, string clazz)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverClass != null && item.DriverClass.Contains(clazz))
                {
                    result.Add(item);
                }
            }
            return result;
        }


        public List<DriverStoreEntry> FindDriversByPkgProvider(List<DriverStoreEntry> entries, string pkgProvider)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverPkgProvider == pkgProvider)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public List<DriverStoreEntry> FindDriversMatchPkgProvider(List<DriverStoreEntry> entries, string pkgProvider)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            foreach (var item in entries)
            {
                if (item.DriverPkgProvider != null && item.DriverPkgProvider.Contains(pkgProvider))
                {
                    result.Add(item);
                }
            }
            return result;
        }


        /// <summary>
        /// An exception partway through the loop is swallowed, and the matches gathered so far are
        /// returned.
        /// </summary>
        public List<DriverStoreEntry> FindDriversByDeviceName(List<DriverStoreEntry> entries, string desName)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            try
            {
                foreach (var item in entries)
                {
                    if(item.DeviceName == desName)
                    {
                        result.Add(item);
                    }
                }
            }catch(Exception e) { }
            
            return result;
        }

        /// <summary>
        /// Null or empty device names are skipped. Any exception ends the scan with the partial
        /// result.
        /// </summary>
        public List<DriverStoreEntry> FindDriversMatchDeviceName(List<DriverStoreEntry> entries, string desName)
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            try
            {
                foreach (var item in entries)
                {
                    if (!string.IsNullOrEmpty(item.DeviceName) && item.DeviceName.Contains(desName))
                    {
                        result.Add(item);
                    }
                }
            }
            catch (Exception e) { }
            return result;
        }

        private List<DriverStoreEntry> GetDriverEntries()
        {
            if (allDriverEntries == null)
            {
                allDriverEntries = pnpUtil.EnumeratePackages();
            }
            return allDriverEntries;
        }
        #endregion

        #region 卸载和安装
        /// <summary>
        /// The nullable struct is unwrapped by cast after the null check. Each attempt and its
        /// result are logged.
        /// </summary>
        public bool UninstallDriver(DriverStoreEntry? entry)
        {
            if (entry == null)
            {
                return false;
            }
            WTLog.FileLine("DeleteDriver: " + entry);
            bool result = pnpUtil.DeleteDriver((DriverStoreEntry)entry, true);
            WTLog.FileLine("DeleteDriver, result: " + result);
            return result;
        }

        /// <summary>
        /// Keeps going after failures. Returns true if at least one uninstall succeeded, and false
        /// for an empty list.
        /// </summary>
        public bool UninstallDrivers(List<DriverStoreEntry> entries)
        {
            bool result = false;
            foreach (var item in entries)
            {
                if (UninstallDriver(item))
                {
                    result = true;
                }
            }
            return result;
        }

        public bool InstallDriver(string path)
        {
            return pnpUtil.AddDriver(path, true);
        }
        #endregion

        #region 查找各种驱动
        /// <summary>
        /// Prefers an exact inf-name hit and falls back to a device-name substring search only when
        /// there is none.
        /// </summary>
        public List<DriverStoreEntry> FindAppleMobileDeviceDrivers()
        {
            var drivers = FindDriverByName(GetDriverEntries(), "appleusb.inf");
            if (drivers.Count > 0)
            {
                return drivers;
            }
            return FindDriversMatchDeviceName(GetDriverEntries(), "Apple Mobile Device USB");
        }

        /// <summary>
        /// Concatenates the exact inf-name matches with the device-name matches, without removing
        /// duplicates. A package that meets both tests is counted twice.
        /// </summary>
        public List<DriverStoreEntry> FindADBDrivers()
        {
            var entries = GetDriverEntries();
            List<DriverStoreEntry> adbInterfaceDrivers = FindDriversMatchDeviceName(entries, "ADB Interface");
            List<DriverStoreEntry> result = FindDriverByName(GetDriverEntries(), "android_winusb.inf");
            result.AddRange(adbInterfaceDrivers);
            return result;
        }

        /// <summary>
        /// NotInstalled takes precedence. Error is reported only when device enumeration is
        /// unsupported, so with enumeration available this returns Installed whenever any ADB
        /// driver exists.
        /// </summary>
        public PCDriverStatus GetAndroidDriverStatus()
        {
            var drivers = FindADBDrivers();
            if (drivers.Count == 0)
            {
                return PCDriverStatus.NotInstalled;
            }
            if (!WTPnpUtil.SupportEnumDevices() && GetAllErrorDrivers().Count > 0)
            {
                return PCDriverStatus.Error;
            }
            return PCDriverStatus.Installed;
        }


        /// <summary>
        /// Same decision order as GetAndroidDriverStatus, applied to the Apple driver search.
        /// </summary>
        public PCDriverStatus GetIPhoneDriverStatus()
        {
            var drivers = FindAppleMobileDeviceDrivers();
            if (drivers.Count == 0)
            {
                return PCDriverStatus.NotInstalled;
            }
            if (!WTPnpUtil.SupportEnumDevices() && GetAllErrorDrivers().Count > 0)
            {
                return PCDriverStatus.Error;
            }
            return PCDriverStatus.Installed;
        }


        /// <summary>
        /// An exact provider match is used first. Otherwise a class substring match is tried.
        /// </summary>
        public List<DriverStoreEntry> FindLibusb_win32Drivers()
        {
            var drivers = FindDriversByPkgProvider(GetDriverEntries(), "libusb-win32");
            if (drivers.Count > 0)
            {
                return drivers;
            }

            return FindDriversMatchClass(GetDriverEntries(), "libusb-win32 devices");
        }

        public bool HasLibusb_win32Driver()
        {
            return FindLibusb_win32Drivers().Count > 0;
        }

        public bool UninstallLibusb_win32Driver()
        {
            var drivers = FindLibusb_win32Drivers();
            return UninstallDrivers(drivers);
        }

        /// <summary>
        /// The class search includes a trailing space. When it finds nothing, an exact provider
        /// match is tried.
        /// </summary>
        public List<DriverStoreEntry> FindLibusbKDrivers()
        {
            var drivers = FindDriversMatchClass(GetDriverEntries(), "libusbK ");
            if (drivers.Count > 0)
            {
                return drivers;
            }
            return FindDriversByPkgProvider(GetDriverEntries(), "libusbK");
        }

        public bool HasLibusbKDriver()
        {
            return FindLibusbKDrivers().Count > 0;
        }

        public bool UninstallLibusbKDriver()
        {
            var drivers = FindLibusbKDrivers();
            return UninstallDrivers(drivers);
        }

        public List<DriverStoreEntry> FindLibwdiDrivers()
        {
            return FindDriversMatchPkgProvider(GetDriverEntries(), "libwdi");
        }

        public bool HasLibwdiDriver()
        {
            return FindLibwdiDrivers().Count > 0;
        }

        public bool UninstallLibwdiDriver()
        {
            var drivers = FindLibwdiDrivers();
            return UninstallDrivers(drivers);
        }
        #endregion

        #region 处理
        /// <summary>
        /// Plain concatenation of the three finders, so a package matching more than one appears
        /// more than once.
        /// </summary>
        public List<DriverStoreEntry> GetAllErrorDrivers()
        {
            List<DriverStoreEntry> result = new List<DriverStoreEntry>();
            result.AddRange(FindLibusb_win32Drivers());
            result.AddRange(FindLibusbKDrivers());
            result.AddRange(FindLibwdiDrivers());
            return result;
        }

        /// <summary>
        /// Per-driver results are ignored. The order is libusbK, then libusb-win32, then libwdi.
        /// </summary>
        public void UninstallAllErrorDrivers()
        {
            WTLog.FileLine("UninstallAllErrorDrivers.start");
            //卸载相关驱动
            UninstallLibusbKDriver();
            UninstallLibusb_win32Driver();
            UninstallLibwdiDriver();
            WTLog.FileLine("UninstallAllErrorDrivers.end");
        }

        /// <summary>
        /// Lists the cached packages one per line; it does not re-enumerate.
        /// </summary>
        public string Dump()
        {
            var allDrivers = GetDriverEntries();
            string content = "";
            foreach(var item in allDrivers)
            {
                content += item.ToString() + "\n";
            }
            return content;
        }
        #endregion
    }
}
