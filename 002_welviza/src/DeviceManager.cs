using welviza.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;

namespace welviza
{
    // Class managing devices of different types: Android, IOS, and Network
    class DeviceManager
    {
        public static readonly int DEVICE_TYPE_ANDROID = 0;
        public static readonly int DEVICE_TYPE_IOS = 1;

        /// <summary>
        /// -1 means no preference; GetAllDevices then puts iOS devices first, the same as
        /// DEVICE_TYPE_IOS.
        /// </summary>
        public static int UserPerfDeviceType = -1;

        public static bool UserPerIsIOS()
        {
            return UserPerfDeviceType == DEVICE_TYPE_IOS;
        }

        // A collection of device listeners
        private static List<DeviceListener> DeviceListeners = new List<DeviceListener>();

        // Lists to store different types of devices
        private static List<AndroidDevice> AllAndroidDevices = new List<AndroidDevice>();
        private static List<IOSDevice> AllIOSDevices = new List<IOSDevice>();

        // Thread lock for synchronizing access to device lists
        private static readonly object locker = new object();

        // Flag indicating whether a device refresh is in progress
        private static bool IsRefreshing = false;

        // Register a device listener
        public static void Register(DeviceListener listener)
        {
            lock (DeviceListeners)
            {
                if (!DeviceListeners.Contains(listener))
                {
                    DeviceListeners.Add(listener);
                }
            }
        }

        // Unregister a device listener
        public static void UnRegister(DeviceListener listener)
        {
            lock (DeviceListeners)
            {
                DeviceListeners.Remove(listener);
            }
        }

        // Listeners are notified from a copy, as forms may register or unregister meanwhile
        private static DeviceListener[] ListenersCopy()
        {
            lock (DeviceListeners)
            {
                return DeviceListeners.ToArray();
            }
        }

        // A flag indicating whether the device lists have been initialized
        private static object InitFlag = null;

        // Refresh the list of connected devices
        public static bool Refresh(Action preRefresh)
        {
            // IsRefreshing is not locked; it only filters repeated calls, and is cleared when the
            // background scan finishes.
            if (IsRefreshing)
            {
                WTLog.i("Is Refreshing, skip");
                return false;
            }

            IsRefreshing = true;
            preRefresh?.Invoke();
            WTLog.FileLine("start refresh device list");
            new Thread(() =>
            {
                GetAllDevicesList();
                IsRefreshing = false;
            }).Start();

            // scan network program
            NetworkScanner.Start();
            return true;
        }

        // Notify all registered device listeners about the device list
        private static void GetAllDevicesList()
        {
            WTLog.FileLine("Start Get All Device List");

            USBDeviceObtainer obtainer = new USBDeviceObtainer();
            try
            {
                // Five seconds is the shared budget for the Android and iOS queries; failures are
                // logged and the lists stay as the obtainer last held them, possibly empty.
                obtainer.Obtain(5);
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }

            // mark to available
            if (InitFlag == null)
            {
                InitFlag = true;
            }

            lock (locker)
            {
                AllAndroidDevices.Clear();
                AllAndroidDevices.AddRange(obtainer.GetAndroidDevices());

                AllIOSDevices.Clear();
                AllIOSDevices.AddRange(obtainer.GetIOSDevices());
            }

            List<WTDevice> devices = GetAllDevices();

            WTLog.FileLine("Get All Device List: " + devices.Count);
            foreach (WTDevice device in devices)
            {
                WTLog.FileLine("Device: " + device);
            }

            // Invoke on a MethodInvoker runs on this same background thread, so listeners are
            // called off the UI thread.
            new MethodInvoker(() =>
            {
                foreach (DeviceListener listener in ListenersCopy())
                {
                    listener.OnGetDeviceList(devices);
                }
            }).Invoke();
        }

        /// <summary>
        /// Keeps the saved devices' order and count, but swaps in the scanned copy when Equals
        /// matches, so current scan data replaces stored data.
        /// </summary>
        public static List<NetworkDevice> GetNetworkDevices()
        {
            List<NetworkDevice> localDevices = NetworkDevice.GetDevicesList();
            List<NetworkDevice> scannedDevices = NetworkScanner.GetAllScanned(false);

            List<NetworkDevice> result = new List<NetworkDevice>();
            foreach (NetworkDevice localDevice in localDevices)
            {
                NetworkDevice resultDevice = localDevice;
                foreach (NetworkDevice scannedDevice in scannedDevices)
                {
                    // check id + ip
                    if (localDevice.Equals(scannedDevice))
                    {
                        resultDevice = scannedDevice;
                        break;
                    }
                }
                result.Add(resultDevice);
            }
            return result;
        }

        // Get a list of all connected devices
        public static List<WTDevice> GetAllDevices()
        {
            List<WTDevice> deviceLists = new List<WTDevice>();

            // Retrieve saved network devices
            List<NetworkDevice> networkDevices = GetNetworkDevices();

            // Include scanned network devices
            lock (locker)
            {
                // Depending on the user's preference, order the Android and iOS devices
                if (UserPerfDeviceType == DEVICE_TYPE_ANDROID)
                {
                    deviceLists.AddRange(AllAndroidDevices);
                    deviceLists.AddRange(AllIOSDevices);
                }
                else
                {
                    deviceLists.AddRange(AllIOSDevices);
                    deviceLists.AddRange(AllAndroidDevices);
                }

                // Include network devices
                deviceLists.AddRange(networkDevices);
            }

            return deviceLists;
        }

        /// <summary>
        /// Called from the scanner thread; listeners are notified there and the list is read
        /// without the locker.
        /// </summary>
        public static void OnSavedNetworkDeviceNeedUpdate()
        {
            NetworkDevice.SaveNetworkDevices(GetNetworkDevices());
            if (InitFlag == null)
                return;

            List<WTDevice> devices = GetAllDevices();
            foreach (DeviceListener listener in ListenersCopy())
            {
                listener.OnGetDeviceList(devices);
            }
        }
    }
}
