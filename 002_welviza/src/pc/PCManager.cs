/*
 * Gathers PC-side driver and device status and offers repair actions through a process-wide
 * singleton that wraps a driver manager and a device manager. Initialize hands WTUtils.RunAsync a
 * delegate that logs computer info and four statuses. It then starts the CPU monitor and the adb
 * server without waiting for that delegate. Instance methods lock on the PCManager object, so
 * calls into the two managers run one at a time per instance.
 */
namespace welviza.pc
{
    class PCManager
    {
        /// <summary>
        /// Reset replaces this field, and callers still holding the old object keep using it under
        /// its own lock.
        /// </summary>
        public static PCManager instance = new PCManager();

        public static PCManager Reset()
        {
            instance = new PCManager();
            return instance;
        }

        public static void Initialize()
        {
            WTLog.FileLine("PCManager.Initialize");

            // The delegate reads the static instance when it runs, so it uses whatever object
            // Reset has left in place by then.
            WTUtils.RunAsync(()=>
            {
                ComputerInfo info = ComputerInfo.Instance();
                WTLog.FileLine("Current computer info: \n" + WTUtils.ToJson(info));

                PCDriverStatus androidDriverStatus = instance.GetAndroidDriverStatus();
                WTLog.FileLine("Android driver status: " + androidDriverStatus.ToString());

                PCDriverStatus iPhoneDriverStatus = instance.GetIPhoneDriverStatus();
                WTLog.FileLine("IPhone driver status: " + iPhoneDriverStatus.ToString());

                PCDeviceStatus androidDeviceStatus = instance.GetAndroidDeviceStatus();
                WTLog.FileLine("Android device status: " + androidDeviceStatus.ToString());

                PCDeviceStatus iPhoneDeviceStatus = instance.GetIPhoneDeviceStatus();
                WTLog.FileLine("IPhone device status: " + iPhoneDeviceStatus.ToString());

                WTLog.FileLine("PCManager.Initialize end");
            }, null);

            // start cpu monitor
            WTLog.FileLine("PCManager.Initialize: start cpu monitor");
            CPUMonitor.Start();

            // start adb server
            WTLog.FileLine("PCManager.Initialize: start adb server");
            ADBCMD.StartServer();
        }

        /// <summary>
        /// Kills every process with either of two fixed names through PCUtils.KillProcessesByName.
        /// </summary>
        public static void KillFuckingProcess()
        {
            WTLog.FileLine("Fixing: try kill fucking process");

            PCUtils.KillProcessesByName("Zadig");
            PCUtils.KillProcessesByName("usbscreendriver");
        }

        readonly PCDriverManager driverMgr = new PCDriverManager();
        readonly PCDeviceManager deviceMgr = new PCDeviceManager();

        private PCManager()
        {

        }

        public PCDriverStatus GetAndroidDriverStatus()
        {
            lock (this)
            {
                return driverMgr.GetAndroidDriverStatus();
            }
        }

        public PCDriverStatus GetIPhoneDriverStatus()
        {
            lock (this)
            {
                return driverMgr.GetIPhoneDriverStatus();
            }
        }

        public PCDeviceStatus GetAndroidDeviceStatus()
        {
            lock (this)
            {
                // Device status is judged against the current list of error drivers, read from
                // driverMgr under the same lock.
                return deviceMgr.GetAndroidDeviceStatus(driverMgr.GetAllErrorDrivers());
            }
        }

        public PCDeviceStatus GetIPhoneDeviceStatus()
        {
            lock (this)
            {
                return deviceMgr.GetIPhoneDeviceStatus(driverMgr.GetAllErrorDrivers());
            }
        }

        public string GetWPDDeviceName(bool iphone)
        {
            lock (this)
            {
                return deviceMgr.GetWPDDeviceName(iphone);
            }
        }

        /// <summary>
        /// Logs before taking the lock, so the line appears even while another call holds it.
        /// </summary>
        public void UninstallAllErrorDrivers()
        {
            WTLog.FileLine("Fixing: UninstallAllErrorDrivers");
            lock (this)
            {
                driverMgr.UninstallAllErrorDrivers();
            }
        }

        public void RemoveAllErrorDevices()
        {
            WTLog.FileLine("Fixing: RemoveAllErrorDevices");
            lock (this)
            {
                deviceMgr.RemoveAllErrorDevices(driverMgr.GetAllErrorDrivers());
            }
        }

        public void RemoveADBIntefaceDevice()
        {
            WTLog.FileLine("Fixing: RemoveADBIntefaceDevice");
            lock (this)
            {
                deviceMgr.RemoveADBInterfaceDevice();
            }
        }

        public void InstallDriver(string path)
        {
            lock (this)
            {
                driverMgr.InstallDriver(path);
            }
        }

        /// <summary>
        /// The two dump methods do not take the lock, unlike the other instance methods.
        /// </summary>
        public string DumpDrivers()
        {
            return driverMgr.Dump();
        }

        public string DumpDevices()
        {
            return deviceMgr.Dump();
        }
    }
}
