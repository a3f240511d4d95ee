using System;
using System.Collections.Generic;
using welviza.pc;

namespace welviza
{
    /// <summary>
    /// An Android phone on USB, reached through adb and its port forwarding.
    /// </summary>
    public class AndroidDevice : WTDevice
    {
        private int forwardedPort = -1;

        public AndroidDevice(DeviceInfo devInfo) : base(devInfo)
        {
        }

        public static List<AndroidDevice> GetDevicesList()
        {
            return ParseDevices(ADBCMD.Devices());
        }

        /// <summary>
        /// Reads the lines of "adb devices -l" after its header: the serial, the state words, then
        /// key:value pairs of which model: gives the shown name (the serial where it is missing).
        /// </summary>
        public static List<AndroidDevice> ParseDevices(string output)
        {
            var list = new List<AndroidDevice>();
            foreach (var rawLine in (output ?? "").Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("List of devices") || line.StartsWith("*") || line.StartsWith("adb "))
                {
                    continue;
                }
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    continue;
                }
                string serial = words[0];
                string model = serial;
                foreach (var word in words)
                {
                    if (word.StartsWith("model:"))
                    {
                        model = word.Substring("model:".Length).Replace('_', ' ');
                    }
                }
                string state = line.Substring(serial.Length).TrimStart();
                var info = new DeviceInfo(serial, DeviceInfo.DeviceType.TYPE_ANDROID, model, "", MapStatus(state));
                list.Add(new AndroidDevice(info));
            }
            return list;
        }

        private static DeviceInfo.DeviceStatus MapStatus(string state)
        {
            if (state.StartsWith("device")) return DeviceInfo.DeviceStatus.STATUS_ANDROID_ONLINE;
            if (state.StartsWith("offline")) return DeviceInfo.DeviceStatus.STATUS_ANDROID_OFFLINE;
            if (state.StartsWith("unauthorized")) return DeviceInfo.DeviceStatus.STATUS_ANDROID_UNAUTHORIZED;
            if (state.StartsWith("no permissions")) return DeviceInfo.DeviceStatus.STATUS_ANDROID_NO_PERMISSIONS;
            // a phone in its boot loader, recovery or sideload mode has to be restarted
            if (state.StartsWith("bootloader") || state.StartsWith("recovery") || state.StartsWith("sideload") || state.StartsWith("rescue"))
                return DeviceInfo.DeviceStatus.STATUS_ANDROID_NEED_REBOOT;
            return DeviceInfo.DeviceStatus.STATUS_ANDROID_UNKNOWN;
        }

        /// <summary>
        /// adb forward tcp:lport tcp:rport; the local port, or -1 when adb refused.
        /// </summary>
        public override int TcpForward(int lport = LOCAL_PORT, int rport = REMOTE_PORT)
        {
            string output = ADBCMD.Forward(devInfo.id, lport, rport);
            if (output.Contains("error") || output.Contains("cannot"))
            {
                WTLog.FileLine("adb forward failed: " + output);
                return -1;
            }
            forwardedPort = lport;
            return lport;
        }

        public override void RemoveForward()
        {
            if (forwardedPort > 0)
            {
                ADBCMD.RemoveForward(devInfo.id, forwardedPort);
                forwardedPort = -1;
            }
        }
    }
}
