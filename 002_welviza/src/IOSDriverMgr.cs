/*
 * Checks and repairs the Windows driver store for iPhone USB access through a PnpUtil wrapper.
 * Driver-store entries are enumerated once per instance and cached, and every lookup searches that
 * cached list, so installs and deletes made later through the same instance are not seen by its
 * checks. GetUSBStatus combines the connected-USB-device list with whether a libusb-win32 driver
 * and the Apple mobile device driver are present, giving one status. FixAll removes the former and
 * installs the latter where needed.
 */
using ePnpGui.Utils;
using System;
using System.Collections.Generic;
using welviza.pc;
using welviza.utils;

namespace welviza
{
    public class IOSDriverMgr
    {
        readonly PnpUtil pnpUtil = new PnpUtil();
        /// <summary>
        /// Null until first use and never cleared, so the instance keeps the store as it was at
        /// first enumeration.
        /// </summary>
        private List<DriverStoreEntry> allDriverEntries = null;
        private List<DriverStoreEntry> GetDriverEntries()
        {
            if (allDriverEntries == null)
            {
                allDriverEntries = pnpUtil.EnumeratePackages();
                foreach (var item in allDriverEntries)
                {
                    WTLog.FileLine(item.ToString(), false);
                }
            }
            return allDriverEntries;
        }

        /// <summary>
        /// Returns the first entry matching any non-empty criterion; null or empty arguments are
        /// ignored, and with all of them empty the result is null. Each entry is tested against
        /// every criterion before the next entry, so store order, not argument order, decides which
        /// entry wins.
        /// </summary>
        public DriverStoreEntry? FindDriver(string infName, string clazz, string pkgProvider, string desName)
        {
            foreach (var entry in GetDriverEntries())
            {
                if (!string.IsNullOrEmpty(infName) && entry.DriverInfName == infName)
                {
                    return entry;
                }
                if (!string.IsNullOrEmpty(clazz) && entry.DriverClass == clazz)
                {
                    return entry;

                }
                if (!string.IsNullOrEmpty(pkgProvider) && entry.DriverPkgProvider == pkgProvider)
                {
                    return entry;
                }
                if (!string.IsNullOrEmpty(desName) && entry.DeviceName == desName)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// A null entry returns false without calling PnpUtil.
        /// </summary>
        public Boolean DeleteDriver(DriverStoreEntry? entry)
        {
            if (entry == null) return false;
            WTLog.FileLine("DeleteDriver: " + entry.ToString());
            bool result = pnpUtil.DeleteDriver(entry.Value, true);
            WTLog.FileLine("DeleteDriver, result: " + result);
            return result;
        }

        /// <summary>
        /// Matches on driver class or package provider.
        /// </summary>
        public DriverStoreEntry? FindLibUsb_win32Driver()
        {
            return FindDriver(null, "libusb-win32 devices", "libusb-win32", null);
        }

        public Boolean HasLibusb_win32Driver()
        {
            return FindLibUsb_win32Driver() != null;
        }

        public Boolean UninstallLibusb_win32Driver()
        {
            DriverStoreEntry? entry = FindLibUsb_win32Driver();
            return DeleteDriver(entry);
        }

        public DriverStoreEntry? FindAppleMobileDeviceDriver()
        {
            // Matches on INF name, provider or device name, so any entry from that provider
            // counts.
            return FindDriver("appleusb.inf", null, "Apple, Inc.", "Apple Mobile Device USB Device");
        }


        public Boolean HasAppleMobileDeviceDriver()
        {
            return FindAppleMobileDeviceDriver() != null;
        }

        public Boolean InstallAppleMobileDeviceDriver()
        {
            // The INF path is resolved under the application's install directory.
            string fullPath = WTUtils.AppInstalledFilePath("for_ios\\usb_driver\\usbaapl64.inf");
            WTLog.FileLine("InstallAppleMobileDeviceDriver: " + fullPath);
            bool result = pnpUtil.AddDriver(fullPath, true);
            WTLog.FileLine("InstallAppleMobileDeviceDriver, result: " + result);
            return result;
        }

        /// <summary>
        /// The delete result is ignored, and the return value reports only the install; with no
        /// existing entry this is a plain install.
        /// </summary>
        public Boolean ReInstallAppleMobileDeviceDriver()
        {
            DriverStoreEntry? entry = FindAppleMobileDeviceDriver();
            DeleteDriver(entry);
            return InstallAppleMobileDeviceDriver();
        }

        /// <summary>
        /// True only with no libusb-win32 driver and with the Apple driver present.
        /// </summary>
        public Boolean DriverIsOk()
        {
            return !HasLibusb_win32Driver() && HasAppleMobileDeviceDriver();
        }

        public IPhoneUSBStatus GetUSBStatus()
        {
            // A null list means device enumeration is unsupported here; an empty list means it
            // works but nothing is connected.
            List<DriverDeviceEntry> connectedDevices = WTPnpUtil.EnumConnectedUSBDevices();

            Boolean not_support = false;
            Boolean hasAppleDevice = false;
            Boolean hasMTPDevice = false;
            Boolean hasUSBDevice = false;
            if (connectedDevices != null)
            {
                WTLog.FileLine("connectedDevices: "+connectedDevices.Count);
                foreach (var device in connectedDevices)
                {
                    WTLog.FileLine("\n" + device.ToString() + "\n", false);
                    // Only Apple devices count; a WPD entry sets the MTP flag, otherwise a USB
                    // entry sets the USB flag, and several Apple entries can set both.
                    if (device.IsAppleDevice())
                    {
                        hasAppleDevice = true;
                        if (device.ISWPD())
                        {
                            hasMTPDevice = true;
                        } else if (device.IsUSBDevice() || device.IsUSB())
                        {
                            hasUSBDevice = true;
                        }
                    }
                }
            }
            else
            {
                not_support = true;
                WTLog.FileLine("connectedDevices: null, cur sys pnputil /enum-devices not supported!");
            }

            var hasAppleMobileDeviceDriver = HasAppleMobileDeviceDriver();
            var hasLibusb_win32Driver = HasLibusb_win32Driver();

            // Without a device list the status rests on drivers alone, with libusb-win32 taking
            // precedence over the Apple driver.
            if (not_support) {
                if (hasLibusb_win32Driver) {
                    return IPhoneUSBStatus.UNKNOWN_ERR_DRIVER;
                }
                if (hasAppleMobileDeviceDriver)
                {
                    return IPhoneUSBStatus.UNKNOWN_HAS_DRIVER;
                }
                return IPhoneUSBStatus.UNKNOWN_NO_DRIVER;
            }

            // With an Apple device, libusb-win32 gives CONNECTED_ERR_DRIVER, otherwise a USB entry
            // gives CONNECTED_OK, otherwise CONNECTED_NO_DRIVER. E.g. a phone seen only as WPD
            // while the Apple driver is installed still yields CONNECTED_NO_DRIVER.
            if (hasAppleDevice)
            {
                if (hasLibusb_win32Driver)
                {
                    if (hasUSBDevice)
                    {
                        WTLog.FileLine("has device, has err driver, but has usb device. something wrong");
                    }
                    return IPhoneUSBStatus.CONNECTED_ERR_DRIVER;
                }
                else if (hasUSBDevice)
                {
                    return IPhoneUSBStatus.CONNECTED_OK;
                }
                else if (hasMTPDevice)
                {
                    if (hasAppleMobileDeviceDriver)
                    {
                        WTLog.FileLine("has device, no usb device, has mtp device, but has driver. something wrong");
                    }
                    return IPhoneUSBStatus.CONNECTED_NO_DRIVER;
                }else
                {
                    WTLog.FileLine("has device, no usb device, no mtp device, something wrong");
                    return IPhoneUSBStatus.CONNECTED_NO_DRIVER;
                }
                
                
            }
            else
            {
                // With no Apple device, libusb-win32 comes first, then the Apple driver, and with
                // neither the method falls through to NO_DEVICE_NO_DRIVER.
                if (hasLibusb_win32Driver)
                {
                    return IPhoneUSBStatus.NO_DEVICE_ERR_DRIVER;
                }
                else if (hasAppleMobileDeviceDriver)
                {
                    return IPhoneUSBStatus.NO_DEVICE_HAS_DRIVER;
                }
            }
            return IPhoneUSBStatus.NO_DEVICE_NO_DRIVER;
        }

        /// <summary>
        /// Both driver checks are read once up front. True means at least one step succeeded, not
        /// that both problems are gone; false also covers the case where nothing needed fixing.
        /// </summary>
        public Boolean FixAll()
        {
            WTLog.FileLine("start fix iphone usb driver problem.");
            var hasLibusb_win32Driver = HasLibusb_win32Driver();
            var hasAppleMobileDeviceDriver = HasAppleMobileDeviceDriver();
            Boolean hasFix = false;

            if (hasLibusb_win32Driver)
            {
                WTLog.FileLine("has libusb-win32 driver, uninstall it.");
                var result = UninstallLibusb_win32Driver();
                hasFix = result;
                WTLog.FileLine("uninstall libusb-win32 driver, result: " + result);
            }
            else
            {
                WTLog.FileLine("no libusb-win32 driver.");
            }

            if (!hasAppleMobileDeviceDriver)
            {
                WTLog.FileLine("no apple mobile device driver, install it.");
                var result = InstallAppleMobileDeviceDriver();
                hasFix |= result;
                WTLog.FileLine("install apple mobile device driver, result: " + result);
            }
            else
            {
                WTLog.FileLine("has apple mobile device driver.");
            }

            WTLog.FileLine("end fix iphone usb driver problem. any problem has been fixed: " + hasFix);
            return hasFix;
        }
    }
}
