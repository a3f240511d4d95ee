/*
 * Finds devices on the local network by UDP broadcast. Start launches one background loop that
 * sends PING_FLAG to the broadcast address on port 1935 from each local socket about once a second
 * and reads any replies already queued. RecieveMsg turns a PONG_FLAG reply into an id, ip and
 * display name, and CheckAllScanned merges it into AllScannedNetworkDevices, notifying scan
 * listeners and DeviceManager when the list changes. The loop pauses while DeviceConnector reports
 * a connection, and PONG_FLAG is the monitor that both the loop's waits and later Start calls use.
 */
using welviza.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace welviza
{
    internal class NetworkScanner
    {
        /// <summary>
        /// Set once by the first Start; while it is non-null, Start only wakes the running loop.
        /// </summary>
        private static Thread SenderThread = null;

        private static readonly string PING_FLAG = "WELVIZA_DEVICE_SCAN__PING";
        private static readonly string PONG_FLAG = "WELVIZA_DEVICE_SCAN__PONG";

        /// <summary>
        /// Also serves as the lock for every read and write of itself.
        /// </summary>
        private static List<NetworkDevice> AllScannedNetworkDevices = new List<NetworkDevice>();
        private static List<IDeviceScanListener> ScanListeners = new List<IDeviceScanListener>();

        public static void Register(IDeviceScanListener listener)
        {
            lock (ScanListeners)
            {
                if (!ScanListeners.Contains(listener))
                    ScanListeners.Add(listener);
            }
        }

        public static void UnRegister(IDeviceScanListener listener)
        {
            lock (ScanListeners)
            {
                ScanListeners.Remove(listener);
            }
        }

        private static bool CheckAllScanned(string id, string ip, string displayName)
        {
            bool changed = false;

            List<NetworkDevice> newScannedDevices = new List<NetworkDevice>();
            lock (AllScannedNetworkDevices)
            {
                bool scannedFlag = false;
                foreach (NetworkDevice device in AllScannedNetworkDevices)
                {
                    if (device.ID() == id)
                    {
                        if (device.Host() != ip)
                        {
                            WTLog.FileLine("Update device ip " + device + " -> " + ip);
                            changed = true;
                            // The removal is followed directly by break, so the enumerator is
                            // never advanced after the list changes.
                            AllScannedNetworkDevices.Remove(device);
                            break;
                        }
                        else
                        {
                            scannedFlag = true;
                            break;
                        }
                    }
                }
                if (!scannedFlag)
                {
                    NetworkDevice networkDevice = new NetworkDevice(new DeviceInfo(id, DeviceInfo.DeviceType.TYPE_NETWORK, displayName, ip, DeviceInfo.DeviceStatus.STATUS_NETWORK_OK, true));
                    AllScannedNetworkDevices.Add(networkDevice);
                    changed = true;
                }
                // The snapshot is copied under the list lock, and listeners are called only after
                // that lock is released.
                if (changed)
                    newScannedDevices.AddRange(AllScannedNetworkDevices);
            }

            // Update scanned device lists
            if (changed)
            {
                lock (ScanListeners)
                {
                    foreach (IDeviceScanListener listener in ScanListeners)
                    {
                        listener.OnScannedDeviceUpdate(newScannedDevices);
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// With filterLocal, drops every scanned device that the saved list contains by
        /// NetworkDevice equality; without it, returns a copy of all scanned devices.
        /// </summary>
        public static List<NetworkDevice> GetAllScanned(bool filterLocal)
        {
            List<NetworkDevice> devices = new List<NetworkDevice>();
            lock (AllScannedNetworkDevices)
            {

                if (filterLocal)
                {
                    List<NetworkDevice> localSaved = NetworkDevice.GetDevicesList();
                    foreach (NetworkDevice device in AllScannedNetworkDevices)
                    {
                        if (!localSaved.Contains(device))
                            devices.Add(device);
                    }
                }
                else
                    devices.AddRange(AllScannedNetworkDevices);
            }

            return devices;
        }

        public static void Start()
        {
            // A later Start pulses the monitor, so the waiting loop sends its next ping at once
            // instead of after its one-second wait.
            if (SenderThread != null)
            {
                lock (PONG_FLAG)
                {
                    Monitor.Pulse(PONG_FLAG);
                }
                return;
            }

            SenderThread = new Thread(() =>
            {
                WTLog.FileLine("start scan network devices!");
                int tagIdx = 0;

                byte[] pingBytes = Encoding.UTF8.GetBytes(PING_FLAG);
                List<UdpClient> scanClients = new List<UdpClient>();
                IPEndPoint BROADCAST = new IPEndPoint(IPAddress.Broadcast, 1935);

                while (true)
                {
                    // if connected, pause scan.
                    if (DeviceConnector.Instance().IsConnected())
                    {
                        lock (PONG_FLAG)
                        {
                            Monitor.Wait(PONG_FLAG, 1000);
                        }
                        continue;
                    }

                    try
                    {
                        // create one client for local ip
                        if (scanClients.Count == 0)
                        {
                            scanClients.Add(new UdpClient());
                            foreach (IPAddress address in NetUtils.GetAllLocalIPAddress())
                            {
                                IPEndPoint endpoint = new IPEndPoint(address, 1935);
                                try
                                {
                                    scanClients.Add(new UdpClient(endpoint));
                                }
                                catch (Exception e)
                                {
                                    WTLog.FileLine("scan bind " + endpoint + " failed: " + e.Message);
                                }
                            }
                        }

                        // send & recieve
                        foreach (UdpClient client in scanClients)
                        {
                            try
                            {
                                client.Send(pingBytes, pingBytes.Length, BROADCAST);
                                // Receive runs only when a datagram is already queued, so the loop
                                // never blocks; a reply to this ping is usually read on a later
                                // pass, and each client yields at most one datagram per pass.
                                if (client.Available > 0)
                                    RecieveMsg(client);
                            }
                            catch (Exception e)
                            {
                                WTLog.FileLine("scan send failed: " + e.Message);
                            }
                        }

                        // clear all sockets
                        if ((++tagIdx % 3) == 0)
                        {
                            foreach (UdpClient client in scanClients)
                                client.Close();
                            scanClients.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        WTLog.FileLine("scan network devices failed: " + e);
                    }

                    lock (PONG_FLAG)
                    {
                        Monitor.Wait(PONG_FLAG, 1000);
                    }
                }
            });
            SenderThread.Start();
        }



        static void RecieveMsg(UdpClient client)
        {
            IPEndPoint remoteEndPoint = null;
            try
            {
                byte[] data = client.Receive(ref remoteEndPoint);
                string msg = Encoding.UTF8.GetString(data);
                if (!msg.StartsWith(PONG_FLAG))
                    return;
                string ip = remoteEndPoint.Address.ToString();

                string id = ip;
                string displayName = ip;

                // Parse the received message
                msg = msg.Remove(0, PONG_FLAG.Length).Trim();
                if (string.IsNullOrEmpty(msg))
                    return;

                // new json format, not encrypted
                PongMsg newPongMsg;
                if (msg.StartsWith("{"))
                {
                    newPongMsg = WTUtils.FromJson<PongMsg>(msg);
                }
                else  // previous version encrypted
                {
                    newPongMsg = WTUtils.FromJson<PongMsg>(Decrypt(msg));
                }

                if (newPongMsg != null)
                {
                    id = newPongMsg.id;
                    if ("iOS" == newPongMsg.deviceType)
                    {
                        // For iOS, the model is mapped through IOSProductType.getDeviceName before
                        // it goes in the brackets.
                        displayName = newPongMsg.displayName + " (" + IOSProductType.getDeviceName(newPongMsg.model) + ")";
                    }
                    else
                        displayName = newPongMsg.displayName + " (" + newPongMsg.model + ")";
                }

                if (string.IsNullOrEmpty(id))
                {
                    WTLog.e("receive id is null or empty: " + displayName);
                    // An empty id falls back to deviceType, displayName and model joined with
                    // hyphens.
                    id = newPongMsg.deviceType + "-" + newPongMsg.displayName + "-" + newPongMsg.model;
                }

                // check id (unique) over ip change
                if (CheckAllScanned(id, ip, displayName))
                {
                    WTLog.FileLine("new network device is detected: " + displayName + " from: " + ip);
                    // DeviceManager saves the merged network list and, once its first refresh has
                    // run, sends the full device list to its listeners.
                    DeviceManager.OnSavedNetworkDeviceNeedUpdate();
                }
            }
            catch (Exception ex)
            {
                // Any failure in receiving or parsing is logged and that datagram is dropped; the
                // loop keeps running.
                WTLog.e(ex);
            }
        }

        /// <summary>
        /// If decryption throws, the input comes back unchanged, so the caller's JSON parse sees
        /// the raw text.
        /// </summary>
        private static string Decrypt(string data)
        {
            try
            {
                return WTUtils.AesDecrypt(data, "<AES_KEY>");
            }
            catch (Exception ex)
            {
                WTLog.e(ex);
            }
            return data;
        }
    }
}
