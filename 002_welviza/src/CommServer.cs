/*
 * Runs one WebSocket session with a mobile device reached through a TCP port forward on port 1936,
 * feeding binary messages to a decoder and treating text messages as JSON control messages.
 * Connect checks the device, tears down any earlier session with Close, sets up the forward and
 * opens the socket, then reports failure to every registered listener if the open handler has not
 * marked the session connected. Once open, OnClientOpen resets the packet counter, starts the
 * DataProcessor and sends base and device info. Each binary message raises the counter, goes to
 * the decoder and at set counts triggers live-app and status messages. Listeners hear connect
 * errors, success, decoded frames through OnFrameDecoded and at most one disconnect per connected
 * session.
 */
using WebSocketSharp;
using welviza.utils;

namespace welviza
{
    class CommServer
    {
        /// <summary>
        /// Compared with the age the mobile side reports in a "MyAge" message; any mismatch closes
        /// the session and tells listeners which side to upgrade.
        /// </summary>
        public static readonly int AGE = 1;
        public static readonly int VERSION = 2;

        /// <summary>
        /// Built with this server passed in, started when the socket opens and stopped by Close.
        /// </summary>
        private readonly DataProcessor dataProcessor;
        private const int PORT = 1936;
        /// <summary>
        /// Null after Close; every send goes through ?. so a send with no client is skipped.
        /// </summary>
        private WebSocket CommClient;

        /// <summary>
        /// Set by OnClientOpen and cleared by OnClientClose; Connect reads it once the socket's
        /// Connect returns to decide whether the session opened.
        /// </summary>
        private bool ConnectedFlag;
        private WTDevice CurSelectedDevice;
        /// <summary>
        /// Counts binary messages in the current session and is reset to zero on open; the periodic
        /// sends in ProcessFrameMsg key off it.
        /// </summary>
        private int PacketCount;

        private readonly System.Collections.Generic.List<CommListener> Listeners;

        /// <summary>
        /// Passed to the decoder with every frame; stays 1 until the mobile side reports its
        /// version in a "MobileVersion" or "MyAge" message.
        /// </summary>
        private int mobileClientVersion = 1;


        public CommServer()
        {
            Listeners = new System.Collections.Generic.List<CommListener>();
            dataProcessor = new DataProcessor(this);
        }

        /// <summary>
        /// Duplicate registrations are ignored, so each listener gets each callback once.
        /// </summary>
        public void Register(CommListener listener)
        {
            if (!Listeners.Contains(listener))
            {
                Listeners.Add(listener);
            }
        }

        public WTDevice GetCurSelectedDevice()
        {
            return CurSelectedDevice;
        }

        public bool IsConnected()
        {
            return this.ConnectedFlag;
        }

        /// <summary>
        /// Each early exit reports one error to every listener; the null and availability checks
        /// run before Close, so a rejected device leaves the current session untouched.
        /// </summary>
        public void Connect(WTDevice device)
        {
            if (device == null)
            {
                WTLog.FileLine("connect interrupt! device is null");
                foreach (CommListener listener in Listeners)
                {
                    listener.OnConnectError(WTLocale.SelectDeviceHintMsg());
                }
                return;
            }
            WTLog.FileLine("connect to device: " + device);
            if (!device.IsAvailable())
            {
                WTLog.FileLine("connect interrupt! device not available!");
                // Statuses without a dedicated message get a generic text followed by the status
                // name.
                string deviceStatusErrorMsg = MapStatusErrorMsg(device.Status());
                foreach (var listener in Listeners)
                {
                    listener.OnConnectError(deviceStatusErrorMsg);
                }
                return;
            }

            // Any earlier connection and its port forward are torn down before a new forward is
            // set up, and only then is the new device taken.
            Close();
            CurSelectedDevice = device;
            WTLog.FileLine("start tcp forward");
            if (!device.TcpForward())
            {
                WTLog.FileLine("connect interrupt! device tcp forward failed!");
                foreach (CommListener listener in Listeners)
                {
                    listener.OnConnectError(WTLocale.WarnTcpForwardFailed());
                }
                return;
            }
            CommClient = new WebSocket(string.Format("ws://{0}:{1}/", device.Host(), PORT));
            CommClient.OnOpen += OnClientOpen;
            CommClient.OnMessage += OnClientMsg;
            CommClient.OnClose += OnClientClose;
            CommClient.OnError += OnClientErr;

            // Both handshake timeouts are three seconds, which bounds how long Connect waits.
            CommClient.TcpTimeout = new System.TimeSpan(0, 0, 3);
            CommClient.HttpTimeout = new System.TimeSpan(0, 0, 3);
            // Exceptions from Connect are only logged; failure is then detected through
            // ConnectedFlag below.
            try
            {
                CommClient.Connect();
            }
            catch (System.Exception e)
            {
                WTLog.FileLine(e);
            }
            // No session opened, so the forward just made is removed again while CurSelectedDevice
            // still names the device.
            if (!ConnectedFlag)
            {
                device.RemoveForward();

                string baseErr = WTLocale.WarnConnectFailed() + "\n" + WTLocale.MainHintMsg();
                // For a network device the message is replaced rather than appended to, so only
                // the network hint is shown.
                if (this.CurSelectedDevice.IsNetwork())
                {
                    baseErr = "\n" + WTLocale.WarnNetDevConnectFailed();
                }
                WTLog.FileLine("device connect failed!");
                foreach (CommListener listener in Listeners)
                {
                    listener.OnConnectError(baseErr);
                }
            }
            return;
        }

        /// <summary>
        /// Can be called with no session open, since the client and device are both reached through
        /// ?. calls. Exceptions from closing the socket are swallowed so that forward removal and
        /// decoder stop still run; ConnectedFlag is left for OnClientClose to clear.
        /// </summary>
        public void Close()
        {
            // Only decides whether the start and end of the close are logged.
            bool show = CommClient != null;
            if (show)
            {
                WTLog.FileLine("start close comm client");
            }
            try
            {
                CommClient?.Close();
            }
            catch (System.Exception)
            {
            }
            CommClient = null;
            CurSelectedDevice?.RemoveForward();
            dataProcessor.Stop();
            if (show)
            {
                WTLog.FileLine("close comm client success");
            }
        }

        /// <summary>
        /// The flag is what Connect checks once the socket's Connect returns. The counter is reset
        /// before frames arrive, and the decoder is started with the device before listeners hear
        /// of success. Base info goes out before listeners are told, device info after.
        /// </summary>
        public void OnClientOpen(object sender, System.EventArgs e)
        {
            ConnectedFlag = true;
            PacketCount = 0;
            this.dataProcessor.Start(CurSelectedDevice);
            WTLog.FileLine("comm client open success, session id: " + ConnectStatus.sessionID);
            var baseInfo = WTUtils.ToJson(new MsgSend());
            this.CommClient?.Send(baseInfo);
            WTLog.FileLine("send base info: \n" + baseInfo);

            foreach (CommListener listener in Listeners)
            {
                listener.OnConnectSuccess();
            }

            var devInfo = WTUtils.ToJson(new MsgSendDeviceInfo(CurSelectedDevice.IsNetwork()));
            this.CommClient?.Send(devInfo);
        }

        /// <summary>
        /// Sends a "DynamicFPS" request with the rate as text; nothing is sent when no client is
        /// open.
        /// </summary>
        public void OnNeedDynamicFPS(int fps)
        {
            WTLog.FileLine($"request dynamic fps: {fps}");
            MsgSend msg = new MsgSend("DynamicFPS", fps.ToString());
            this.CommClient?.Send(WTUtils.ToJson(msg));
        }

        /// <summary>
        /// Binary messages carry frame data and text messages carry JSON; messages that are neither
        /// are ignored.
        /// </summary>
        public void OnClientMsg(object sender, WebSocketSharp.MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                ProcessFrameMsg(e.RawData);
                
            }
            else if (e.IsText)
            {
                ProcessTextMsg(e.Data);
            }
        }

        private void ProcessFrameMsg(byte[] data)
        {
            // The counter rises before the checks below, so the first frame of a session is 1.
            PacketCount++;
            this.dataProcessor.Decode(data, this.mobileClientVersion);

            // Fires once per session, on the 9000th binary message, since the counter only resets
            // on open. The lookup reports back through the callback, which sends the list only
            // when it is not empty.
            if (PacketCount == 9000)
            {
                WTLog.FileLine("start find all running live apps");
                var liveApps = new MsgSendLiveApps();
                liveApps.Found(() =>
                {
                    if (liveApps.live_apps.Count == 0)
                    {
                        WTLog.FileLine("no live apps found");
                    } else
                    {
                        var liveAppsJson = WTUtils.ToJson(liveApps);
                        WTLog.FileLine("found live apps: \n" + liveAppsJson);
                        this.CommClient?.Send(liveAppsJson);
                    }
                });
            }

            // Fires at 1800, 37800, 73800 and so on: 37800 - 1800 = 36000, a multiple of 36000.
            // Below 1800 the difference is negative with a nonzero remainder, so nothing is sent
            // earlier.
            if ((PacketCount - 1800) % (18000 * 2) == 0)
            {
                WTLog.FileLine("send status info");
                var status = WTUtils.ToJson(new MsgStatusInfo(CurSelectedDevice.IsUsbConnect()));
                this.CommClient?.Send(status);
            }

            // Only logs, nothing is sent: fires at 300, 9300, 18300 and so on.
            if ((PacketCount - 300) % 9000 == 0)
            {
                var status = WTUtils.ToJson(new StatusInfo(CurSelectedDevice.IsUsbConnect()));
                WTLog.FileLine("status info: \n" + status);
            }
        }

        private void ProcessTextMsg(string data)
        {
            WTLog.FileLine("receive mobile msg: " + data);
            // A null parse result ends processing of this message.
            var mobileMsg = WTUtils.FromJson<MsgReceive>(data);
            if (mobileMsg == null) return;
            
            if (mobileMsg.action == "MobileVersion")
            {
                this.mobileClientVersion = mobileMsg.GetIntMsg();
                WTLog.FileLine("mobile version: " + this.mobileClientVersion);
            }

            if (mobileMsg.action == "MyAge")
            {
                // In "MyAge" the version comes from its own field and the age from the int
                // payload.
                this.mobileClientVersion = mobileMsg.version;
                WTLog.FileLine("mobile version: " + this.mobileClientVersion);

                int mobileAge = mobileMsg.GetIntMsg();
                string err = null;
                // A higher mobile age means this side must upgrade, a lower one means the app
                // must; equal ages leave err null and the session continues.
                if (mobileAge > CommServer.AGE)
                {
                    err = WTLocale.WarnUpgradePCClient();
                } else if (mobileAge < CommServer.AGE)
                {
                    err = WTLocale.WarnUpgradeAppClient();
                }
                WTLog.FileLine("mobile age: " + mobileAge + ", pc age: " + CommServer.AGE);

                if (err != null)
                {
                    WTLog.FileLine("mobile version not match, force close connection");
                    // Closed before listeners are told, so they get the error with the session
                    // already torn down.
                    Close();
                    foreach (CommListener listener in Listeners)
                    {
                        listener.OnConnectError(err);
                    }
                }
            }
        }

        /// <summary>
        /// Fans each decoded frame out to every listener in registration order.
        /// </summary>
        public void OnFrameDecoded(DecodeFrame frame)
        {
            foreach (CommListener listener in Listeners)
            {
                listener.OnReceiveFrame(frame);
            }
        }
        
        public void OnClientErr(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            WTLog.FileLine("OnClientError: " + e);
            // Null args skip the close log line while the disconnect logic still runs.
            OnClientClose(sender, null);
        }

        public void OnClientClose(object sender, System.EventArgs e)
        {
            // Only a change from connected to not connected notifies listeners, so an error
            // followed by a close yields a single OnDisconnected, and a close without a prior open
            // yields none.
            bool first = this.ConnectedFlag;
            this.ConnectedFlag = false;

            if (e != null)
            {
                WTLog.FileLine("OnClientClose: " + e);
            }
            if (first)
            {
                foreach (CommListener listener in Listeners)
                {
                    listener.OnDisconnected();
                }
            }
        }

        /// <summary>
        /// Only six statuses have dedicated messages; any other status falls through to the generic
        /// text.
        /// </summary>
        static private string MapStatusErrorMsg(DeviceInfo.DeviceStatus status)
        {
            switch (status)
            {
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_NEED_REBOOT: return WTLocale.WarnStatusAndroidNeedReboot();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_NO_PERMISSIONS: return WTLocale.WarnStatusAndroidNoPerms();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_OFFLINE: return WTLocale.WarnStatusAndroidOffLine();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_UNAUTHORIZED: return WTLocale.WarnStatusAndroidUnauthorized();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_UNKNOWN: return WTLocale.WarnStatusAndroidUnknown();
                case DeviceInfo.DeviceStatus.STATUS_IOS_INVALID: return WTLocale.WarnStatusIOSInvalid();
            }
            return WTLocale.WarnStatusUnknown() + ": " + status.ToString();
        }
    }
}
