/*
 * Queries Android and iOS devices on two threads at once under one shared time budget. Obtain must
 * run before the getters, which return copies of whatever each thread has stored so far.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace welviza
{
    // a class to get android / ios devices parallelly
    class USBDeviceObtainer
    {
        private List<AndroidDevice> androidDevices = new List<AndroidDevice>();
        private List<IOSDevice> iosDevices = new List<IOSDevice>();
        private bool androidTimeouted = false;
        private bool iosTimeouted = false;

        /// <summary>
        /// The budget is timeoutS * 1000 + 500 ms, so 5 gives 5500. The Android thread may use all
        /// of it and the iOS thread gets what is left: if Android takes 2000 ms, iOS waits up to
        /// 3500 ms. Threads still running at the deadline are not stopped.
        /// </summary>
        public void Obtain(int timeoutS)
        {
            WTLog.FileLine("Start obtain android & ios devices, timeout: " + timeoutS + "s");
            Thread androidThread = new Thread(() =>
            {
                List<AndroidDevice> devs = AndroidDevice.GetDevicesList();
                // Locking on this pairs with the getters, so a thread that ends after Obtain
                // returns still fills its list under the same lock the getters take.
                lock (this)
                {
                    androidDevices.Clear();
                    androidDevices.AddRange(devs);
                }
                WTLog.FileLine("android devices obtain end: " + androidDevices.Count + ", timeout: " + androidTimeouted);
            });
            Thread iosThread = new Thread(() =>
            {
                List<IOSDevice> devs = IOSDevice.GetDevicesList(timeoutS);
                lock (this)
                {
                    iosDevices.Clear();
                    iosDevices.AddRange(devs);
                }
                WTLog.FileLine("ios devices obtain end: " + iosDevices.Count + "");
            });
            androidThread.Start();
            iosThread.Start();

            int totalMs = timeoutS * 1000 + 500;
            long time = WTUtils.CurTimeMs();

            androidThread.Join(totalMs);
            long cost = WTUtils.CurTimeMs() - time;

            if (cost < totalMs)
            {
                iosThread.Join(totalMs - (int)cost);
                if (WTUtils.CurTimeMs() - time >= totalMs)
                    iosTimeouted = true;
            }
            else
            {
                // When Android uses the whole budget, iOS is not waited for at all, and
                // iosTimeouted stays false.
                androidTimeouted = true;
            }

            cost = WTUtils.CurTimeMs() - time;
            WTLog.FileLine($"Obtain android & ios devices end, androidTimeout: {androidTimeouted}, iosTimeout: {iosTimeouted}, sum cost: {cost}ms");
        }

        public List<AndroidDevice> GetAndroidDevices()
        {
            List<AndroidDevice> devs = new List<AndroidDevice>();
            lock (this)
            {
                devs.AddRange(androidDevices);
            }
            return devs;
        }

        public List<IOSDevice> GetIOSDevices()
        {
            List<IOSDevice> devs = new List<IOSDevice>();
            lock (this)
            {
                devs.AddRange(iosDevices);
            }
            return devs;
        }
    }
}
