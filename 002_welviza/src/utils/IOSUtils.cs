using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using welviza.device.ios;

namespace welviza.utils
{
    /// <summary>
    /// The Apple Mobile Device service, which serves usbmux to the program.
    /// </summary>
    public static class IOSUtils
    {
        private const string AMDS_NAME = "Apple Mobile Device Service";

        public static bool CheckAMDSIsOk()
        {
            return CheckAMDSIsOk(4);
        }

        /// <summary>
        /// True when usbmux answers within timeoutS seconds; where the service is installed and
        /// stopped it is started first.
        /// </summary>
        public static bool CheckAMDSIsOk(int timeoutS)
        {
            if (UsbmuxAnswers())
            {
                return true;
            }
            if (IsAppleMobileDeviceServerInstalled())
            {
                WTUtils.StartService(AMDS_NAME, timeoutS);
            }
            long endMs = WTUtils.CurTimeMs() + timeoutS * 1000L;
            while (WTUtils.CurTimeMs() < endMs)
            {
                if (UsbmuxAnswers()) return true;
                Thread.Sleep(500);
            }
            return false;
        }

        private static bool UsbmuxAnswers()
        {
            try
            {
                Usbmux.ListDevices(1000);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsAppleMobileDeviceServerInstalled()
        {
            try
            {
                using (var service = new ServiceController(AMDS_NAME))
                {
                    return service.ServiceName != null && service.Status >= 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The service runs when the service manager says so, or, where there is no service
        /// manager, when usbmux answers.
        /// </summary>
        public static bool IsAppleMobileDeviceServerRunning()
        {
            try
            {
                using (var service = new ServiceController(AMDS_NAME))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                return UsbmuxAnswers();
            }
        }

        /// <summary>
        /// Deletes the pairing record of the device so the phone asks to trust the computer again.
        /// </summary>
        public static void CleanLockdownFile(string udid)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Apple", "Lockdown", udid + ".plist");
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                    WTLog.FileLine("deleted lockdown file: " + file);
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("delete lockdown file failed: " + e.Message);
            }
        }
    }
}
