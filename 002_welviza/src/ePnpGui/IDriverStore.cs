/*
 * Defines whether a driver store is online or offline, and an interface to enumerate, add and
 * delete driver packages in such a store.
 */
using System;
using System.Collections.Generic;

namespace ePnpGui
{
    public enum DriverStoreType
    {
        Online,

        Offline
    }
}

namespace ePnpGui.Utils
{
    public interface IDriverStore
    {
        DriverStoreType Type { get; }

        string OfflineStoreLocation { get; }

        List<DriverStoreEntry> EnumeratePackages();

        bool DeleteDriver(DriverStoreEntry driverStoreEntry, bool forceDelete);

        bool AddDriver(string infFullPath, bool install);
    }
}
