using System;
using System.Collections.Generic;
using welviza;
using welviza.pc;

namespace ePnpGui.Utils
{
    /// <summary>
    /// One driver package of the driver store, as pnputil lists it.
    /// </summary>
    public struct DriverStoreEntry
    {
        public string DriverPublishedName;
        public string DriverInfName;
        public string DriverPkgProvider;
        public string DriverClass;
        public string DriverVersion;
        public string DriverSignerName;
        public string DeviceName;

        public override string ToString()
        {
            return DriverPublishedName + " (" + DriverInfName + "), provider: " + DriverPkgProvider + ", class: " + DriverClass
                + ", version: " + DriverVersion + ", device: " + DeviceName;
        }
    }

    /// <summary>
    /// The running system's driver store through pnputil.
    /// </summary>
    public class PnpUtil : IDriverStore
    {
        public DriverStoreType Type
        {
            get { return DriverStoreType.Online; }
        }

        public string OfflineStoreLocation
        {
            get { return null; }
        }

        /// <summary>
        /// pnputil /enum-drivers, or -e where the system's pnputil is older.
        /// </summary>
        public List<DriverStoreEntry> EnumeratePackages()
        {
            var entries = ParseDriverEntries(CMD.RunSysCMD("pnputil", "/enum-drivers"));
            if (entries.Count == 0)
            {
                entries = ParseDriverEntries(CMD.RunSysCMD("pnputil", "-e"));
            }
            return entries;
        }

        /// <summary>
        /// Reads the blank-line separated blocks of "Key: value" (or "Key : value") lines that
        /// both forms of the listing print; a block without a published name is left out.
        /// </summary>
        public static List<DriverStoreEntry> ParseDriverEntries(string output)
        {
            var entries = new List<DriverStoreEntry>();
            var entry = new DriverStoreEntry();
            foreach (var rawLine in (output ?? "").Replace("\r", "").Split('\n'))
            {
                int colon = rawLine.IndexOf(':');
                if (rawLine.Trim().Length == 0 || colon < 0)
                {
                    if (entry.DriverPublishedName != null) entries.Add(entry);
                    entry = new DriverStoreEntry();
                    continue;
                }
                string key = rawLine.Substring(0, colon).Trim().ToLower();
                string value = rawLine.Substring(colon + 1).Trim();
                switch (key)
                {
                    case "published name": entry.DriverPublishedName = value; break;
                    case "original name": entry.DriverInfName = value; break;
                    case "provider name":
                    case "driver package provider": entry.DriverPkgProvider = value; break;
                    case "class name":
                    case "class": entry.DriverClass = value; break;
                    case "driver version":
                    case "driver version and date": entry.DriverVersion = value; break;
                    case "signer name": entry.DriverSignerName = value; break;
                    case "device description":
                    case "device name": entry.DeviceName = value; break;
                }
            }
            if (entry.DriverPublishedName != null) entries.Add(entry);
            return entries;
        }

        public bool DeleteDriver(DriverStoreEntry driverStoreEntry, bool forceDelete)
        {
            string output = CMD.RunSysCMD("pnputil", "/delete-driver " + driverStoreEntry.DriverPublishedName + (forceDelete ? " /force" : ""));
            WTLog.FileLine("pnputil delete-driver: " + output);
            return output.IndexOf("deleted successfully", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool AddDriver(string infFullPath, bool install)
        {
            string output = CMD.RunSysCMD("pnputil", "/add-driver \"" + infFullPath + "\"" + (install ? " /install" : ""));
            WTLog.FileLine("pnputil add-driver: " + output);
            return output.IndexOf("added successfully", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
