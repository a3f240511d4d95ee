/*
 * Holds the state of the one current connection in static fields that several threads share.
 * ConnectStarted resets every figure and draws a new session id. After that, CalNetworkAverageInfo
 * is called for each packet received and CalDisplayAverageInfo for each frame decoded; each adds
 * to private sums and turns them into averages once a second or more has passed. Readers of the
 * public fields don't take the lock. ConnectStopped clears only the start time, so the last
 * averages stay readable after a disconnect, and CPU and memory figures are worked out anew on
 * every read.
 */
using System;
using welviza.pc;

namespace welviza
{
    /// <summary>
    /// Figures of the current connection: averages over the last second of the network side
    /// (bitrate, frames received, delays) and the display side (frames decoded, decode delay),
    /// plus the computer's CPU and memory use.
    /// </summary>
    static class ConnectStatus
    {
        /// <summary>
        /// Guards the reset in ConnectStarted and the two counting methods, which may be called
        /// from different threads.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Used only inside the lock, since one Random instance is not safe to share between
        /// threads without a guard.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// Zero means no connection is running, and ConnectDurationS then returns 0.
        /// </summary>
        private static long connectStartMs;

        public static int sessionID;
        public static WTDevice connectDevice;
        public static bool isUsbConnect;
        public static int mobileClientVersion = 1;
        public static int width;
        public static int height;

        public static long averageBitrateKbits;
        /// <summary>
        /// -1 means no full second has been counted since ConnectStarted.
        /// </summary>
        public static int averageNetworkFPS = -1;
        public static long averageCameraDelayMs;
        public static long averageNetworkDelayMs;
        /// <summary>
        /// -1 until the first display second is over; GetDecodeFPS turns it into 30.
        /// </summary>
        public static int averageDisplayFPS = -1;
        public static long averageDisDelayMsFromReceive;

        // sums of the second being counted
        private static long netSecondStartMs, netBytes, netDelaySum, camDelaySum;
        private static int netFrames;
        private static long disSecondStartMs, disDelaySum;
        private static int disFrames;

        public static float cpuUsage { get { return (float)CPUMonitor.CPUUsage(); } }

        public static float ramUsage
        {
            get
            {
                var info = new Microsoft.VisualBasic.Devices.ComputerInfo();
                // Guards the division below; -1 tells the caller there is no figure. Example:
                // 16384 MB total and 4096 MB available gives 100 * 12288 / 16384 = 75.
                if (info.TotalPhysicalMemory == 0) return -1;
                return 100f * (info.TotalPhysicalMemory - info.AvailablePhysicalMemory) / info.TotalPhysicalMemory;
            }
        }

        public static int ramLeftMB
        {
            // Integer division drops part megabytes, so 1.5 MB available shows as 1.
            get { return (int)(new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / (1024 * 1024)); }
        }

        public static void ConnectStarted(WTDevice device)
        {
            lock (locker)
            {
                // Drawn anew on each start, from 1 to int.MaxValue - 1 because the upper bound of
                // Next is excluded.
                sessionID = random.Next(1, int.MaxValue);
                connectDevice = device;
                // A null device counts as a non-USB connection instead of throwing.
                isUsbConnect = device != null && device.IsUsbConnect();
                connectStartMs = WTUtils.CurTimeMs();
                width = height = 0;
                averageBitrateKbits = averageCameraDelayMs = averageNetworkDelayMs = averageDisDelayMsFromReceive = 0;
                averageNetworkFPS = averageDisplayFPS = -1;
                // Both counting windows start at the connect time, so the first averages appear
                // about a second after connecting, not a second after the first packet.
                netSecondStartMs = disSecondStartMs = connectStartMs;
                netBytes = netDelaySum = camDelaySum = disDelaySum = 0;
                netFrames = disFrames = 0;
            }
        }

        public static void ConnectStopped()
        {
            // The device, size and averages keep their values until the next ConnectStarted.
            connectStartMs = 0;
        }

        public static long ConnectDurationS()
        {
            // Whole seconds, truncated: 2999 ms gives 2.
            return connectStartMs > 0 ? (WTUtils.CurTimeMs() - connectStartMs) / 1000 : 0;
        }

        public static bool ConnectDeviceIsIOS()
        {
            return connectDevice != null && connectDevice.IsIOS();
        }

        public static long AverageAllDelayMs()
        {
            // Sum of the three legs: camera 40, network 25 and display 15 give 80 ms.
            return averageCameraDelayMs + averageNetworkDelayMs + averageDisDelayMsFromReceive;
        }

        /// <summary>
        /// Frames decoded in the last second, or 30 before the first second is over.
        /// </summary>
        public static int GetDecodeFPS()
        {
            return averageDisplayFPS >= 0 ? averageDisplayFPS : 30;
        }

        /// <summary>
        /// Counts one packet received; once a second has passed the sums become the averages.
        /// </summary>
        public static void CalNetworkAverageInfo(int length, long netDelayMs, long camDelayMs)
        {
            lock (locker)
            {
                netBytes += length;
                netDelaySum += netDelayMs;
                camDelaySum += camDelayMs;
                netFrames++;
                long now = WTUtils.CurTimeMs();
                long elapsed = now - netSecondStartMs;
                // The window closes on the first packet at or after one second. When packets are
                // sparse, elapsed can be well over 1000, and dividing by it keeps the rates per
                // second.
                if (elapsed >= 1000)
                {
                    // Bytes to kilobits per second, with 1024 bits to the kilobit: 256000 bytes in
                    // 1000 ms gives 256000 * 8 * 1000 / 1024 / 1000 = 2000.
                    averageBitrateKbits = netBytes * 8 * 1000 / 1024 / elapsed;
                    // 45 frames in 1500 ms gives 45 * 1000 / 1500 = 30.
                    averageNetworkFPS = (int)(netFrames * 1000 / elapsed);
                    // netFrames is at least 1 here because this call has just counted a frame, so
                    // the division can't be by zero.
                    averageNetworkDelayMs = netDelaySum / netFrames;
                    averageCameraDelayMs = camDelaySum / netFrames;
                    netSecondStartMs = now;
                    netBytes = netDelaySum = camDelaySum = 0;
                    netFrames = 0;
                }
            }
        }

        /// <summary>
        /// Counts one frame decoded; once a second has passed the sums become the averages. The
        /// decode time is not kept: nothing shows it.
        /// </summary>
        public static void CalDisplayAverageInfo(int frameWidth, int frameHeight, long receivePtMs, long decodeMs)
        {
            lock (locker)
            {
                width = frameWidth;
                height = frameHeight;
                long now = WTUtils.CurTimeMs();
                // A receive time later than now adds 0 instead of a negative delay.
                disDelaySum += Math.Max(now - receivePtMs, 0);
                disFrames++;
                long elapsed = now - disSecondStartMs;
                if (elapsed >= 1000)
                {
                    averageDisplayFPS = (int)(disFrames * 1000 / elapsed);
                    // disFrames is at least 1 here, since this call counted one.
                    averageDisDelayMsFromReceive = disDelaySum / disFrames;
                    disSecondStartMs = now;
                    disDelaySum = 0;
                    disFrames = 0;
                }
            }
        }
    }
}
