/*
 * Classifies the connection state of Android and iPhone devices from one cached snapshot of
 * connected Plug and Play devices. The snapshot is enumerated on first use and shared by every
 * Find method for the life of the instance, so a new instance is needed to see later plug-in or
 * removal. The status methods combine the Find filters in a fixed precedence: enumeration support,
 * then error-driver categories, then properly attached devices, then portable-device entries.
 * RemoveAllErrorDevices uses the same filters to delete devices and their drivers.
 */
using System;
using System.Collections.Generic;
using ePnpGui.Utils;

namespace welviza.pc
{
    class PCDeviceManager
    {
        /// <summary>
        /// Filled once by GetConnectedDevices and never refreshed, not even after devices are
        /// removed.
        /// </summary>
        private List<DriverDeviceEntry> connectedDevices;

        private List<DriverDeviceEntry> GetConnectedDevices()
        {
            if (connectedDevices == null)
            {
                // A null result is replaced by an empty list, so every filter below can iterate
                // without a null check.
                connectedDevices = WTPnpUtil.EnumConnectedDevices();
                if (connectedDevices == null)
                {
                    connectedDevices = new List<DriverDeviceEntry>();
                }
            }
            return connectedDevices;
        }


        /// <summary>
        /// Precedence: Unknown when enumeration is unsupported. Otherwise an error-driver device
        /// gives Error even if an ADB device is present. Next is Connected, then
        /// ConnectedButNotDevMode when a non-iPhone portable-device entry exists, and last
        /// Disconnected.
        /// </summary>
        public PCDeviceStatus GetAndroidDeviceStatus(List<DriverStoreEntry> errorDrivers)
        {
            if (!WTPnpUtil.SupportEnumDevices())
            {
                return PCDeviceStatus.Unknown;
            }
            if (CheckHasErrorDevices(errorDrivers))
            {
                return PCDeviceStatus.Error;
            }
            if (FindAndroidADBDevices().Count > 0)
            {
                return PCDeviceStatus.Connected;
            }
            if (!string.IsNullOrEmpty(GetWPDDeviceName(false)))
            {
                return PCDeviceStatus.ConnectedButNotDevMode;
            }
            return PCDeviceStatus.Disconnected;
        }


        /// <summary>
        /// Unlike the Android check, a USB-attached Apple device returns Connected before error
        /// drivers are considered. An error-driver device only matters when no such device is
        /// found.
        /// </summary>
        public PCDeviceStatus GetIPhoneDeviceStatus(List<DriverStoreEntry> errorDrivers)
        {
            if (!WTPnpUtil.SupportEnumDevices())
            {
                return PCDeviceStatus.Unknown;
            }

            if (FindIPhoneMobileDevices().Count > 0)
            {
                return PCDeviceStatus.Connected;
            }
            if (CheckHasErrorDevices(errorDrivers))
            {
                return PCDeviceStatus.Error;
            }

            // An iPhone visible only as a portable device is reported as attached but not usable.
            if (HasIPhoneWPDDevice())
            {
                return PCDeviceStatus.ConnectedButNotDevMode;
            }

            return PCDeviceStatus.Disconnected;
        }

        /// <summary>
        /// Checks five categories in order and stops at the first non-empty one. It logs only that
        /// category's devices, so devices in later categories go unlogged.
        /// </summary>
        private bool CheckHasErrorDevices(List<DriverStoreEntry> errorDrivers)
        {
            var errorDevices = FindErrorDevicesByErrorDrivers(errorDrivers);
            if (errorDevices.Count > 0)
            {
                WTLog.FileLine("Device error: HasErrorDriver");
                foreach (var errorDevice in errorDevices)
                {
                    WTLog.FileLine(errorDevice.ToString());
                }
                return true;
            }

            var libusb_win32Devices = FindLibusb_win32Devices();
            if (libusb_win32Devices.Count > 0)
            {
                WTLog.FileLine("Device error: HasLibusb_win32Driver");
                foreach (var errorDevice in libusb_win32Devices)
                {
                    WTLog.FileLine(errorDevice.ToString());
                }
                return true;
            }

            var usbDevices = FindUniversalSerialBusDevices();
            if (usbDevices.Count > 0)
            {
                WTLog.FileLine("Device error: HasUniversalSerialBusDriver");
                foreach (var errorDevice in usbDevices)
                {
                    WTLog.FileLine(errorDevice.ToString());
                }
                return true;
            }
            var libusbKDevices = FindLibusbKDevices();
            if (libusbKDevices.Count > 0)
            {
                WTLog.FileLine("Device error: HasLibusbKDriver");
                foreach (var errorDevice in libusbKDevices)
                {
                    WTLog.FileLine(errorDevice.ToString());
                }
                return true;
            }
            var libwdiDevices = FindLibwdiDevices();
            if (libwdiDevices.Count > 0)
            {
                WTLog.FileLine("Device error: HasLibwdiDriver");
                foreach (var errorDevice in libwdiDevices)
                {
                    WTLog.FileLine(errorDevice.ToString());
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Keeps Apple devices that pass either of the two USB checks; the result is a new list
        /// each call, built from the cached snapshot.
        /// </summary>
        public List<DriverDeviceEntry> FindIPhoneMobileDevices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsAppleDevice())
                {
                    if (item.IsUSBDevice() || item.IsUSB())
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same filter as FindIPhoneMobileDevices, but with the Android test.
        /// </summary>
        public List<DriverDeviceEntry> FindAndroidADBDevices()
        {
            var devices = GetConnectedDevices();
            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsAndroidDevice())
                {
                    if (item.IsUSBDevice() || item.IsUSB())
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only the device instances are removed here; their drivers stay installed, unlike
        /// RemoveDevices.
        /// </summary>
        public void RemoveADBInterfaceDevice()
        {
            var devices = FindAndroidADBDevices();
            foreach (var device in devices)
            {
                WTPnpUtil.RemoveDevice(device.InstanceId);
            }
        }

        /// <summary>
        /// With iphone true, returns the first portable-device description containing "iPhone";
        /// with false, the first one not containing it. For example, with "iPhone" and "Galaxy",
        /// false returns "Galaxy" and true returns "iPhone". "" means no match.
        /// </summary>
        public string GetWPDDeviceName(bool iphone)
        {
            var wpdDevices = FindWPDDevices();
            if (wpdDevices.Count > 0)
            {
                foreach (var device in wpdDevices)
                {
                    if (iphone)
                    {
                        if (!device.Description.Contains("iPhone"))
                        {
                            continue;
                        }
                        return device.Description;
                    }
                    if (!device.Description.Contains("iPhone"))
                    {
                        return device.Description;
                    }
                }
            }
            return "";
        }

        public bool HasIPhoneWPDDevice()
        {
            var wpdDevices = FindWPDDevices();
            foreach (var item in wpdDevices)
            {
                if (item.Description.Contains("iPhone"))
                {
                    return true;
                }

            }
            return false;
        }


        /// <summary>
        /// Published driver names are matched against each device's DriverName by exact,
        /// case-sensitive list equality. A null errorDrivers gives an empty name list, so the
        /// result is empty.
        /// </summary>
        public List<DriverDeviceEntry> FindErrorDevicesByErrorDrivers(List<DriverStoreEntry> errorDrivers)
        {
            var result = new List<DriverDeviceEntry>();
            var errorDriverNames = new List<string>();
            if (errorDrivers != null)
            {
                foreach (var item in errorDrivers)
                {
                    errorDriverNames.Add(item.DriverPublishedName);
                }
            }
            var entries = GetConnectedDevices();
            foreach (var entry in entries)
            {
                if (errorDriverNames.Contains(entry.DriverName))
                {
                    result.Add(entry);
                }
            }
            return result;
        }

        public List<DriverDeviceEntry> FindWPDDevices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.ISWPD())
                {
                    result.Add(item);
                }
            }
            return result;
        }


        public List<DriverDeviceEntry> FindLibusb_win32Devices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsLibusb_win32())
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public List<DriverDeviceEntry> FindUniversalSerialBusDevices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsUniversalSerialBus())
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public List<DriverDeviceEntry> FindLibusbKDevices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsLibusbK())
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public List<DriverDeviceEntry> FindLibwdiDevices()
        {
            var devices = GetConnectedDevices();

            List<DriverDeviceEntry> result = new List<DriverDeviceEntry>();
            foreach (var item in devices)
            {
                if (item.IsLibwdi())
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static void RemoveDevice(DriverDeviceEntry entry)
        {
            WTPnpUtil.RemoveDevice(entry.InstanceId);
        }

        /// <summary>
        /// Each device is removed first. Its driver package is then removed only when it has a
        /// driver name.
        /// </summary>
        private static void RemoveDevices(List<DriverDeviceEntry> entries)
        {
            foreach (var entry in entries)
            {
                WTLog.FileLine("RemoveDevice: " + entry);
                WTPnpUtil.RemoveDevice(entry.InstanceId);
                if (!string.IsNullOrEmpty(entry.DriverName))
                {
                    WTPnpUtil.RemoveDriver(entry.DriverName);
                }
            }
        }

        /// <summary>
        /// Every category is queried from the same cached snapshot, so removals in earlier calls do
        /// not shrink the later lists.
        /// </summary>
        public void RemoveAllErrorDevices(List<DriverStoreEntry> errorDrivers)
        {
            WTLog.FileLine("RemoveAllErrorDevices.start");
            //卸载相关驱动
            RemoveDevices(FindErrorDevicesByErrorDrivers(errorDrivers));
            RemoveDevices(FindLibusb_win32Devices());
            RemoveDevices(FindUniversalSerialBusDevices());
            RemoveDevices(FindLibusbKDevices());
            RemoveDevices(FindLibwdiDevices());
            WTLog.FileLine("RemoveAllErrorDevices.end");
        }


        /// <summary>
        /// One device string per line, in enumeration order; an empty snapshot gives "".
        /// </summary>
        public string Dump()
        {
            var allDevices = GetConnectedDevices();
            string content = "";
            foreach (var item in allDevices)
            {
                content += item.ToString() + "\n";
            }
            return content;
        }
    }
}
