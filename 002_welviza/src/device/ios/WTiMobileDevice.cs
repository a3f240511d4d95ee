using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using welviza.utils;

namespace welviza.device.ios
{
    /// <summary>
    /// The iPhones attached through usbmux and what their lockdown service tells of them.
    /// </summary>
    public static class WTiMobileDevice
    {
        private const int LOCKDOWN_PORT = 62078;

        public static void EnableDebug()
        {
            Usbmux.Debug = true;
        }

        /// <summary>
        /// The UDIDs of the attached iPhones; null when usbmux can't be asked.
        /// </summary>
        public static List<string> GetUDIDList()
        {
            try
            {
                return Usbmux.ListDevices().Keys.ToList();
            }
            catch (Exception e)
            {
                WTLog.FileLine("usbmux list devices failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// "name (model)" from lockdown's DeviceName and ProductType, STATUS_IOS_OK; a device whose
        /// lockdown doesn't answer is listed by its UDID, STATUS_IOS_INVALID.
        /// </summary>
        public static DeviceInfo GetDeviceInfoByUDID(string udid)
        {
            try
            {
                using (var client = Usbmux.Connect(udid, LOCKDOWN_PORT))
                {
                    if (client != null)
                    {
                        client.ReceiveTimeout = 3000;
                        string name = LockdownGetValue(client, "DeviceName");
                        string productType = LockdownGetValue(client, "ProductType");
                        if (name != null && productType != null)
                        {
                            string device = name + " (" + IOSProductType.getDeviceName(productType) + ")";
                            return new DeviceInfo(udid, DeviceInfo.DeviceType.TYPE_IOS, device, "", DeviceInfo.DeviceStatus.STATUS_IOS_OK);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("lockdown of " + udid + " failed: " + e.Message);
            }
            return new DeviceInfo(udid, DeviceInfo.DeviceType.TYPE_IOS, udid, "", DeviceInfo.DeviceStatus.STATUS_IOS_INVALID);
        }

        /// <summary>
        /// One lockdown GetValue: plists framed by a big-endian 32-bit length.
        /// </summary>
        private static string LockdownGetValue(TcpClient client, string key)
        {
            var stream = client.GetStream();
            byte[] body = Encoding.UTF8.GetBytes(Plist.Write(new Dictionary<string, object>
            {
                { "Label", "welviza" }, { "Request", "GetValue" }, { "Key", key }
            }));
            byte[] length = BitConverter.GetBytes(body.Length).Reverse().ToArray();
            stream.Write(length, 0, 4);
            stream.Write(body, 0, body.Length);
            int answerLength = BitConverter.ToInt32(Usbmux.ReadFully(stream, 4).Reverse().ToArray(), 0);
            var answer = (Dictionary<string, object>)Plist.Read(Encoding.UTF8.GetString(Usbmux.ReadFully(stream, answerLength)));
            object value;
            return answer.TryGetValue("Value", out value) ? value as string : null;
        }
    }
}
