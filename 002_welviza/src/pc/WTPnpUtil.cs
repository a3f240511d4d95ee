/*
 * Wraps the Windows pnputil command. It runs pnputil with scan, enumerate, remove-device and
 * delete-driver arguments, and parses the enumeration output into DriverDeviceEntry records.
 * RunCMD treats output that looks like pnputil's usage text as meaning the command is unsupported
 * and returns null, and the enumeration methods pass that null on. The Support* checks look for
 * option names in the help output, which is fetched once and cached. The parser lowercases
 * description, class and manufacturer, so the entry predicates compare against lowercase text.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace welviza.pc
{
    /// <summary>
    /// A value type, so the parser's working entry is copied into the list when it is added.
    /// </summary>
    public struct DriverDeviceEntry
    {
        public string InstanceId;
        public string Description;
        public string ClassName;
        public string ClassGuid;
        public string ManufacturerName;
        public string State;
        public string DriverName;

        /// <summary>
        /// An entry counts only when all seven fields were found; the parser drops any block
        /// missing one.
        /// </summary>
        public bool IsValid()
        {
            return InstanceId != null && Description != null
                    && ClassName != null && ClassGuid != null
                    && ManufacturerName != null && State != null && DriverName != null;
        }

        public bool IsUSBDevice()
        {
            return ClassName == "usbdevice";
        }

        public bool IsUSB()
        {
            return ClassName == "usb";
        }

        /// <summary>
        /// The Contains-based checks need ClassName to be non-null, which IsValid guarantees for
        /// parsed entries.
        /// </summary>
        public bool IsUniversalSerialBus()
        {
            return ClassName.Contains("universal serial bus devices");
        }

        public bool IsLibusbK()
        {
            return ClassName.Contains("libusbk");
        }

        public bool IsLibusb_win32()
        {
            return ClassName.Contains("libusb-win32");
        }

        public bool IsLibwdi()
        {
            return ClassName.Contains("libwdi");
        }

        public bool ISWPD()
        {
            return ClassName == "wpd";
        }

        /// <summary>
        /// State keeps its original case, so it must match "Started" exactly.
        /// </summary>
        public bool IsStarted()
        {
            return State == "Started";
        }
        public bool IsAppleDevice()
        {
            // Description and ManufacturerName are lowercased during parsing, so these lowercase
            // prefixes can match.
            return Description.StartsWith("apple mobile device") || ManufacturerName.StartsWith("apple");
        }

        public bool IsAndroidDevice()
        {
            return Description.Contains("adb interface");
        }

        public override string ToString()
        {
            return "InstanceId: " + InstanceId + "\n" +
                    "Description: " + Description + "\n" +
                    "ClassName: " + ClassName + "\n" +
                    "ClassGuid: " + ClassGuid + "\n" +
                    "ManufacturerName: " + ManufacturerName + "\n" +
                    "State: " + State + "\n" +
                    "DriverName: " + DriverName + "\n";
        }
    }

    public class WTPnpUtil
    {
        public static void ScanDevices()
        {
            RunCMD("/scan-devices");
        }

        public static void RemoveDevice(string id)
        {
            // Quotes are stripped from the id so it stays inside its quoted argument, and /force
            // is always passed.
            RunCMD("/remove-device \"" + (id ?? "").Replace("\"", "") + "\" /force");
        }

        public static void RemoveDriver(string id)
        {
            // Passes the delete-driver flags with the quote-stripped id.
            RunCMD("/f /d \"" + (id ?? "").Replace("\"", "") + "\"");
        }

        /// <summary>
        /// Keeps entries whose class is usbdevice, usb or wpd, and returns null when enumeration is
        /// unsupported.
        /// </summary>
        public static List<DriverDeviceEntry> EnumConnectedUSBDevices()
        {
            List<DriverDeviceEntry> list = EnumConnectedDevices();
            if (list == null)
            {
                return null;
            }
            List<DriverDeviceEntry> usbs = new List<DriverDeviceEntry>();
            foreach (DriverDeviceEntry d in list)
            {
                if (d.IsUSBDevice() || d.IsUSB() || d.ISWPD())
                {
                    usbs.Add(d);
                }
            }
            return usbs;
        }

        public static List<DriverDeviceEntry> EnumConnectedDevices()
        {
            return EnumDevices(true);
        }

        public static List<DriverDeviceEntry> EnumDevices(bool connected)
        {
            var output = RunCMD("/enum-devices " + (connected ? "/connected" : "/disconnected"));
            if (output == null)
            {
                return null;
            }
            return ParseDeviceEntries(output);
        }

        /// <summary>
        /// Filled by the first GetHelpOutput call and reused for the rest of the process.
        /// </summary>
        private static string HelpOutput;

        public static bool SupportEnumDevices()
        {
            return GetHelpOutput().Contains("/enum-devices");
        }

        public static bool SupportRemoveDevice()
        {
            return GetHelpOutput().Contains("/remove-device");
        }

        public static bool SupportScanDevices()
        {
            return GetHelpOutput().Contains("/scan-devices");
        }

        private static string GetHelpOutput()
        {
            if (HelpOutput == null)
            {
                HelpOutput = CMD.RunSysCMD("pnputil", "/?");
            }
            return HelpOutput;
        }

        public static string RunCMD(string args)
        {
            string output = CMD.RunSysCMD("pnputil", args);
            // Any output that contains "pnputil.exe", "-f -d" or "/?" is treated as usage text.
            if (output.Contains("pnputil.exe") || output.Contains("-f -d") || output.Contains("/?"))
            {
                // XP系统可能不支持这个命令,直接无法使用, 这时候输出的文本就是pnputil.exe 使用方式.
                return null;
            }
            return output;
        }

        /// <summary>
        /// Device blocks are separated by blank lines. Lines end with CRLF or LF; the CR is dropped
        /// before splitting, so only a real blank line ends a block.
        /// </summary>
        public static List<DriverDeviceEntry> ParseDeviceEntries(string output)
        {
            var deviceEntries = new List<DriverDeviceEntry>();
            var lines = output.Replace("\r", "").Split('\n');
            DriverDeviceEntry deviceEntry = new DriverDeviceEntry();
            foreach (var line in lines)
            {
                string thisLine = line.Trim();

                // A blank line closes the current block: a valid entry is added and a fresh struct
                // is started.
                if (string.IsNullOrEmpty(thisLine))
                {
                    if (deviceEntry.IsValid())
                    {
                        deviceEntries.Add(deviceEntry);
                    }
                    deviceEntry = new DriverDeviceEntry();
                    continue;
                }

                // Only lines with exactly one colon are read. A value containing a colon, such as
                // a path like "C:\x", splits into three parts and is ignored.
                var kv = thisLine.Split(':');
                if (kv.Length == 2)
                {
                    string key = kv[0].Trim();
                    string value = kv[1].Trim();
                    if (key == "Instance ID")
                        deviceEntry.InstanceId = value;
                    else if (key == "Device Description")
                        deviceEntry.Description = value.ToLower();
                    else if (key == "Class Name")
                        deviceEntry.ClassName = value.ToLower();
                    else if (key == "Class GUID")
                        deviceEntry.ClassGuid = value;
                    else if (key == "Manufacturer Name")
                        deviceEntry.ManufacturerName = value.ToLower();
                    else if (key == "Status")
                        deviceEntry.State = value; // 完全状态 demandStart Started
                    else if (key == "Driver Name")
                    {
                        // Normalises to an .inf name: "oem12.pnf" becomes "oem12.inf" and
                        // "oem12.inf" is unchanged. A name with no dot, or with its first dot at
                        // index 0, is kept as is.
                        value = value.ToLower();
                        if (!value.EndsWith(".inf"))
                        {
                            int idx = value.IndexOf('.');
                            if (idx > 0)
                            {
                                value = value.Substring(0, idx) + ".inf";
                            }
                        }
                        deviceEntry.DriverName = value;
                    }
                }
            }

            // The last block may not end with a blank line, so it is added here.
            if (deviceEntry.IsValid())
            {
                deviceEntries.Add(deviceEntry);
            }

            return deviceEntries;
        }


    }
}
