using System;
using welviza.utils;

namespace welviza
{
    public class DeviceInfo
    {
        // Unique identifier for the device (udid or id)
        public string id;

        // Type of the device (Android, IOS, Network)
        public DeviceType type;

        // Display information: DESKTOP-XXX, MODEL (+HOST)
        public string device;

        // Host information (ip or empty)
        public string host;

        // Device Status
        public DeviceStatus status;

        // Flag indicating whether the device has been scanned
        public bool scanned;

        /// <summary>
        /// Maps a status to its localized text; OK, online and network statuses fall to the default
        /// and give an empty string, so callers can treat empty as "nothing to show".
        /// </summary>
        public static string StatusString(DeviceStatus status)
        {
            switch (status)
            {
                case DeviceStatus.STATUS_ANDROID_NEED_REBOOT: return WTLocale.DeviceStatusNeedReboot();
                case DeviceStatus.STATUS_ANDROID_NO_PERMISSIONS: return WTLocale.DeviceStatusNoPermission();
                case DeviceStatus.STATUS_ANDROID_OFFLINE: return WTLocale.DeviceStatusOffLine();
                case DeviceStatus.STATUS_ANDROID_UNAUTHORIZED: return WTLocale.DeviceStatusUnauthorized();
                case DeviceStatus.STATUS_ANDROID_UNKNOWN: return WTLocale.DeviceStatusUnknown();
                case DeviceStatus.STATUS_IOS_INVALID: return WTLocale.DeviceStatusUnavailable();
                default: return "";
            }

        }

        /// <summary>
        /// scanned defaults to false; only devices built from a network PONG reply pass true.
        /// </summary>
        public DeviceInfo(string id, DeviceType type, string device, string host, DeviceStatus status, bool scanned = false)
        {
            this.id = id;
            this.type = type;
            this.device = device;
            this.host = host;
            this.status = status;
            this.scanned = scanned;
        }

        // Enum representing different types of devices
        public enum DeviceType
        {
            TYPE_ANDROID, TYPE_IOS, TYPE_NETWORK
        }

        // Enum representing the status of a device
        public enum DeviceStatus
        {
            /// <summary>
            /// Statuses are grouped by device type; StatusString relies on the names, not the
            /// order, so new members can go anywhere.
            /// </summary>
            STATUS_NETWORK_OK,
            STATUS_IOS_INVALID, STATUS_IOS_OK,
            STATUS_ANDROID_ONLINE, STATUS_ANDROID_OFFLINE, STATUS_ANDROID_NO_PERMISSIONS, STATUS_ANDROID_UNAUTHORIZED, STATUS_ANDROID_NEED_REBOOT, STATUS_ANDROID_UNKNOWN,
            // the state a network phone is saved and found in, which IsAvailable reads
            STATUS_INIT = STATUS_NETWORK_OK,
        }

        // Override the ToString method for better representation
        public override string ToString()
        {
            // Doubled braces are escapes in the interpolated string and print a single literal
            // brace.
            return $"DeviceInfo{{" +
                    $"id='{id}', type={type}, device='{device}', host='{host}', status={status}, scanned={scanned}" +
                    "}";
        }
    }
}
