/*
 * Lists USB-connected iOS devices and forwards a local TCP port to a port on one of them.
 * GetDevicesList(timeoutS) first waits on the AMDS check, then wraps each DeviceInfo from
 * GetDevicesInfoList in an IOSDevice, and the listing also sets the static NeedRebootDevice flag.
 * TcpForward and RemoveForward share the single iosWSBridge field, so each device object runs at
 * most one bridge at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using welviza.device.ios;
using welviza.utils;

namespace welviza
{
    public class IOSDevice : WTDevice
    {
        /// <summary>
        /// Indicates whether a connected iOS device needs to be rebooted.
        /// </summary>
        public static bool NeedRebootDevice = false;

        public static List<IOSDevice> GetDevicesList(int timeoutS)
        {
            // A failed check is only logged; the listing still goes ahead and may then find no
            // devices.
            if (!IOSUtils.CheckAMDSIsOk(timeoutS))
            {
                WTLog.FileLine("AMDS not running");
            }
            return GetDevicesList();
        }

        private static List<IOSDevice> GetDevicesList()
        {
            List<IOSDevice> ret = new List<IOSDevice>();

            List<DeviceInfo> devices = GetDevicesInfoList();
            foreach (DeviceInfo deviceInfo in devices)
            {
                IOSDevice dev = new IOSDevice(deviceInfo);
                ret.Add(dev);
            }
            return ret;
        }

        public static List<DeviceInfo> GetDevicesInfoList()
        {
            // Reset at the start of every listing, so the flag reflects only the devices seen in
            // the latest call.
            NeedRebootDevice = false;
            WTLog.FileLine("start get ios devices list");
            if (WTUtils.IS_CONSOLE_MODE)
            {
                WTiMobileDevice.EnableDebug();
            }

            List<DeviceInfo> infos = new List<DeviceInfo>();
            List<string> udids = WTiMobileDevice.GetUDIDList();
            // A null list means the query failed and an empty one means no device; both return an
            // empty result, and NeedRebootDevice stays false.
            if (udids == null)
            {
                WTLog.FileLine("get ios devices list failed");
                return infos;
            }
            if (udids.Count == 0)
            {
                WTLog.FileLine("get ios devices list: no devices found!");
                return infos;
            }

            foreach (string udid in udids)
            {
                DeviceInfo info = WTiMobileDevice.GetDeviceInfoByUDID(udid);
                WTLog.FileLine("ios device info: " + info);
                // Any status other than STATUS_IOS_OK, such as STATUS_IOS_INVALID, marks a reboot
                // as needed and cleans the lockdown file for that udid; the device is still added
                // to the list.
                if (info.status != DeviceInfo.DeviceStatus.STATUS_IOS_OK)
                {
                    NeedRebootDevice = true;
                    IOSUtils.CleanLockdownFile(udid);
                    WTLog.FileLine("ios device: " + udid + " has problem, need reboot!");
                }
                infos.Add(info);
            }
            WTLog.FileLine("get ios devices list done, count: " + infos.Count);
            return infos;
        }

        public IOSDevice(DeviceInfo devInfo) : base(devInfo)
        {
        }

        /// <summary>
        /// remove usbmuxd port forward
        /// </summary>
        public override void RemoveForward()
        {
            iosWSBridge?.Stop();
            iosWSBridge = null;
        }

        /// <summary>
        /// tcp forward lport <-> rport
        /// </summary>
        public override int TcpForward(int lport, int rport)
        {
            // Stays -1 when creating or starting the bridge throws; otherwise it holds whatever
            // Start returns for lport.
            int result = -1;
            try
            {
                // Any earlier bridge is stopped first, so a repeated forward replaces it instead
                // of running a second one.
                iosWSBridge?.Stop();
                iosWSBridge = new IOSWSBridge(devInfo.id, rport, s =>
                {
                    // error callback
                    OnError?.Invoke(s);
                });
                result = iosWSBridge.Start(lport);
                WTLog.FileLine("ios device: " + devInfo.id + " tcp forward result port: " + result);
            }
            catch (Exception ex)
            {
                WTLog.FileLine("ios device: " + devInfo.id + " -> " + ex.Message + "\n" + ex.StackTrace);
            }
            return result;
        }

        private IOSWSBridge iosWSBridge = null;
    }
}
