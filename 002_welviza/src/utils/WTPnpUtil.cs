/*
 * Lists Windows Plug and Play devices by running pnputil /enum-devices and parsing its text output
 * into DriverDeviceEntry records. EnumConnectedUSBDevices calls EnumConnectedDevices, which calls
 * EnumDevices(true). That method runs the command through RunCMD and hands the text to
 * ParseDeviceEntries. A null from RunCMD passes back up through each level unchanged.
 * DriverDeviceEntry offers exact, case-sensitive string tests on the parsed class, status,
 * description and manufacturer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace welviza.utils
{
    /// <summary>
    /// A default instance has every field null, so IsValid is false until all seven are assigned.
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
        /// ParseDeviceEntries keeps an entry only when this is true, so a block that lacks any one
        /// of the seven keys is dropped.
        /// </summary>
        public bool IsValid()
        {
            return InstanceId != null && Description != null && ClassName != null && ClassGuid != null && ManufacturerName != null && State != null && DriverName != null;
        }

        public bool IsUSBDevice()
        {
            return ClassName== "USBDevice";
        }
        public bool IsUSB()
        {
            return ClassName == "USB";
        }
        public bool ISWPD()
        {
            return ClassName == "WPD";
        }

        public bool IsStarted()
        {
            return State == "Started";
        }

        /// <summary>
        /// Calls StartsWith on both fields, so it throws if either is null. Entries that
        /// ParseDeviceEntries returns have passed IsValid, so they are non-null.
        /// </summary>
        public bool IsAppleDevice ()
        {
            return Description.StartsWith("Apple Mobile Device") || ManufacturerName.StartsWith("Apple");
        }

        public bool IsAndroidDevice()
        {
            // Like IsAppleDevice, this needs a non-null Description.
            return Description.Contains("ADB Interface");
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
        public static List<DriverDeviceEntry> EnumConnectedUSBDevices()
        {
            // Returns null when the command run failed, and an empty list when nothing matched.
            List<DriverDeviceEntry> entries = EnumConnectedDevices();
            if (entries == null)
                return null;

            List<DriverDeviceEntry> usbEntries = new List<DriverDeviceEntry>();
            foreach (var entry in entries)
            {
                // Keeps entries whose ClassName is exactly "USBDevice", "USB" or "WPD".
                if (entry.IsUSBDevice() || entry.IsUSB() || entry.ISWPD())
                {
                    usbEntries.Add(entry);
                }
            }
            return usbEntries;
        }

        public static List<DriverDeviceEntry> EnumConnectedDevices()
        {
            return EnumDevices(true);
        }

        public static List<DriverDeviceEntry> EnumDevices(bool connected)
        {
            // Passing false lists disconnected devices instead of connected ones.
            String output = RunCMD("/enum-devices " + (connected ? "/connected" : "/disconnected"));
            if (output == null)
                return null;
            return ParseDeviceEntries(output);
        }

        public static string RunCMD(string args)
        {
            string output = CMD.RunCMD("pnputil " + args, false);
            // Output containing any of these substrings is treated as a failed run. Callers then
            // get null instead of a list.
            if (output.Contains("pnputil.exe") || output.Contains("-f -d") || output.Contains("/?"))
            {
                return null;
            }
            return output;
        }

        public static List<DriverDeviceEntry> ParseDeviceEntries(String output)
        {
            List<DriverDeviceEntry> results = new List<DriverDeviceEntry>();

            // Removing carriage returns lets CRLF and LF output both split cleanly on '\n'.
            string[] lines = output.Replace("\r", "").Split('\n');
            DriverDeviceEntry entry = new DriverDeviceEntry();
            foreach (string lineBefore in lines)
            {
                string line = lineBefore.Trim();
                // A blank line ends one device block. The entry is stored if valid, then reset so
                // no field carries into the next block. Because DriverDeviceEntry is a struct, Add
                // stores a copy, and the reset does not touch it.
                if (string.IsNullOrEmpty(line))
                {
                    if (entry.IsValid())
                    {
                        results.Add(entry);
                    }
                    entry = new DriverDeviceEntry();
                    continue;
                }
                // For example, "Class Name: USB" gives the key "Class Name" and the value "USB". A
                // line with no colon, or with more than one, is skipped, so a value that itself
                // contains ':' is never recorded.
                string[] items = line.Split(':');
                if (items.Length != 2)
                    continue;
                string type = items[0].Trim();
                string value = items[1].Trim();
                // A repeated key within one block overwrites the earlier value. Unknown keys are
                // ignored.
                if (type == "Instance ID")
                {
                    entry.InstanceId = value;
                }
                else if (type == "Device Description")
                {
                    entry.Description = value;
                }
                else if (type == "Class Name")
                {
                    entry.ClassName = value;
                }
                else if (type == "Class GUID")
                {
                    entry.ClassGuid = value;
                }
                else if (type == "Manufacturer Name")
                {
                    entry.ManufacturerName = value;
                }
                else if (type == "Status")
                {
                    entry.State = value;
                }
                else if (type == "Driver Name")
                {
                    entry.DriverName = value;
                }
            }
            // Stores the last block when the output does not end with a blank line.
            if (entry.IsValid())
            {
                results.Add(entry);
            }
            return results;
        }
    }
}
