/*
 * WTDevice wraps a DeviceInfo with queries for type and status, an identity with fallbacks, and
 * equality; subclasses supply port forwarding. NetworkDevice keeps a static cache of network
 * devices read from a JSON file. Saving sets LocalDataUpdated, so the next GetDevicesList call
 * rebuilds the cache from the file. A network device needs no forwarding, so TcpForward just
 * returns the local port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using welviza.connect;
using welviza.device;
using welviza.device.ios;
using welviza.utils;
using WebSocketSharp;


namespace welviza
{
    public class NetworkDevice : WTDevice
    {
        private static readonly string SETTING_FILENAME = "network_devices.json";
        /// <summary>
        /// Also serves as the lock that guards the cache, the flag and the file write.
        /// </summary>
        private static readonly List<NetworkDevice> AllDevices = new List<NetworkDevice>();
        /// <summary>
        /// Starts true so the first GetDevicesList call reads the file.
        /// </summary>
        private static bool LocalDataUpdated = true;

        public static List<NetworkDevice> GetDevicesList()
        {
            // A new list is returned each call, so changes to it do not alter the cache; the
            // device objects themselves are shared.
            var list = new List<NetworkDevice>();

            lock (AllDevices)
            {
                if (LocalDataUpdated)
                {
                    foreach (var info in GetDevicesInfoList())
                    {
                        // A reload builds new objects, so earlier instances are not in the new
                        // cache.
                        list.Add(new NetworkDevice(info));
                    }

                    AllDevices.Clear();
                    AllDevices.AddRange(list);
                    LocalDataUpdated = false;
                }
                else
                {
                    list.AddRange(AllDevices);
                }
            }

            return list;
        }

        private static List<DeviceInfo> GetDevicesInfoList()
        {
            string jfile = WTUtils.AppDataFile(SETTING_FILENAME);
            // Falls back to the copy in the install folder when the per-user data file does not
            // exist.
            if (!File.Exists(jfile))
            {
                jfile = WTUtils.AppInstalledFilePath(SETTING_FILENAME);
            }

            string sdata = FileUtils.ReadText(jfile);
            List<DeviceInfo> list = WTUtils.FromJson<List<DeviceInfo>>(sdata);
            // When parsing yields null, an empty list is returned instead.
            if (list != null)
            {
                return list;
            }
            
            return new List<DeviceInfo> { };
        }

        public static  void SaveNetworkDevices(List<NetworkDevice> list)
        {
            LocalDataUpdated = true;

            var devlist = new List<DeviceInfo> { };
            foreach (NetworkDevice dev in list)
            {
                devlist.Add(dev.devInfo);
            }
            SaveNetworkDevices(devlist);
        } 
        
        
        public static void SaveNetworkDevices(List<DeviceInfo> list)
        {
            var jfile = WTUtils.AppDataFile(SETTING_FILENAME);
            var sdata = WTUtils.ToJson(list);

            lock (AllDevices)
            {
                // Setting the flag and writing under the same lock keeps GetDevicesList from
                // reloading while the file is half written.
                LocalDataUpdated = true;
                FileUtils.WriteText(jfile, sdata);
            }
        } 
        
        
        public NetworkDevice(DeviceInfo devInfo) : base(devInfo)
        {
        }


        public override void RemoveForward()
        {
            //nothing
        }


        /// <summary>
        /// rport is ignored; the caller connects to Host() at lport.
        /// </summary>
        public override int TcpForward(int lport = LOCAL_PORT, int rport = REMOTE_PORT)
        {
            return lport;
        }
    }   




    public abstract class WTDevice
    {
        public const int LOCAL_PORT = 1936;
        public const int REMOTE_PORT = 1936;

        public readonly DeviceInfo devInfo;

        public Action<string> OnError = null;

        public WTDevice(DeviceInfo devInfo)
        {
            this.devInfo = devInfo;
        }


        public bool IsAvailable()
        {
            // Only these three statuses count as usable.
            return devInfo.status == DeviceInfo.DeviceStatus.STATUS_INIT ||
                   devInfo.status == DeviceInfo.DeviceStatus.STATUS_IOS_OK ||
                   devInfo.status == DeviceInfo.DeviceStatus.STATUS_ANDROID_ONLINE;
        }

        public bool IsAndroid()
        {
            return devInfo.type == DeviceInfo.DeviceType.TYPE_ANDROID;
        }

        public bool IsIOS()
        {
            return devInfo.type == DeviceInfo.DeviceType.TYPE_IOS;
        }

        public bool IsNetwork()
        {
            return devInfo.type == DeviceInfo.DeviceType.TYPE_NETWORK;
        }

        public bool IsUsbConnect()
        {
            // Any type other than network counts as USB.
            return !IsNetwork();
        }

        public string ID()
        {
            // With an empty id, a network device falls back to its host and any other device to
            // its device name.
            if (string.IsNullOrEmpty(devInfo.id))
            {
                if (IsNetwork())
                {
                    return Host();
                }

                return devInfo.device;
            }

            return devInfo.id;
        }

        public string Host()
        {
            if (IsNetwork())
            {
                return devInfo.host;
            }

            // Devices other than network ones report the loopback address.
            return "127.0.0.1";
        }

        public abstract int TcpForward(int lport = LOCAL_PORT, int rport = REMOTE_PORT);

        public abstract void RemoveForward();

        public DeviceInfo.DeviceStatus Status()
        {
            return this.devInfo.status;
        }

        public override string ToString()
        {
            return "{" + devInfo.id + ", " + devInfo.type + ", " + devInfo.device+", "+devInfo.host + ", " + devInfo.status + "}";
        }

        public override bool Equals(object obj)
        {
            // A DeviceInfo is matched on its raw id, but a WTDevice on ID() with its fallbacks, so
            // two network devices with empty ids and the same host are equal.
            if (obj is DeviceInfo info)
            {
                return info.id == devInfo.id && info.type == devInfo.type;
            }
            else if (obj is WTDevice dev)
            {
                return dev.ID() == this.ID() && dev.devInfo.type == this.devInfo.type;
            }

            return base.Equals(obj);
        }
    }
}
