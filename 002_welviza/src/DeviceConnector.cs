/*
 * Manages one connection at a time to a selected phone and turns its WebSocket traffic into events
 * for registered listeners. Connect checks the device, sets up a TCP port forward, opens the
 * WebSocket client and sends the opening messages. Text messages carry the version and age
 * handshake, and binary messages go to the DataProcessor for decoding. Decoded frames, errors and
 * disconnects fan out to every listener. When a live connection drops without a manual close,
 * OnReconnect retries until it succeeds or Close sets ManualCloseClicked, which every reconnect
 * path checks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using welviza.connect;
using welviza.utils;

namespace welviza {
    /// <summary>
    /// 连接器：负责管理设备连接、接收远端数据并处理
    /// </summary>
    class DeviceConnector {
        /// <summary>
        /// Protocol age compared with the age the phone reports in a MyAge message; any difference
        /// in either direction forces the connection closed.
        /// </summary>
        public static readonly int AGE = 1;
        public static readonly int VERSION = 2;
        /// <summary>
        /// Created lazily by Instance on first use.
        /// </summary>
        static DeviceConnector _instance = null;

        IWSClient _iwsClient;
        /// <summary>
        /// Set in OnConnectSuccess and cleared in OnClientClose; it decides whether a drop triggers
        /// a reconnect and whether listeners get OnDisconnected.
        /// </summary>
        private bool ConnectedFlag;
        /// <summary>
        /// Set by Close and cleared by Connect; while true, drops are torn down instead of
        /// reconnected and ReconnectLoop exits.
        /// </summary>
        private bool ManualCloseClicked;
        private WTDevice CurSelectedDevice; //当前选择的设备 iOS or android
        /// <summary>
        /// Receives every callback in registration order.
        /// </summary>
        private readonly List<CommListener> Listeners;
        // debug info
        private int PacketCount;
        /// <summary>
        /// Built once with this connector, so it survives across connections and is only stopped
        /// and restarted.
        /// </summary>
        private readonly DataProcessor dataProcessor;
        private bool isReconnectingFlag;
        private readonly object reconnectLock = new object();
        /// <summary>
        /// While true, incoming binary frames are dropped before they are counted or decoded.
        /// </summary>
        private bool pauseFlag;

        public static DeviceConnector Instance() {
            if (_instance == null)
                _instance = new DeviceConnector();
            return _instance;
        }

        private DeviceConnector() {
            Listeners = new List<CommListener>();
            dataProcessor = new DataProcessor(this);
        }

        public void Register(CommListener listener) {
            // Registering the same listener twice has no effect.
            if (!Listeners.Contains(listener))
                Listeners.Add(listener);
        }

        public WTDevice GetCurSelectedDevice() {
            return CurSelectedDevice;
        }

        public bool IsConnected() {
            return ConnectedFlag;
        }

        /// <summary>
        /// 连接手机
        /// </summary>
        /// <param name="device">手机设备</param>
        public void Connect(WTDevice device) {
            // With no device, listeners only get a select-device hint, and the current connection
            // is left alone.
            if (device == null) {
                WTLog.FileLine("connect interrupt! device is null");
                foreach (CommListener listener in Listeners) {
                    listener.OnConnectError(WTLocale.SelectDeviceHintMsg());
                }
                return;
            }

            WTLog.FileLine("connect to device: " + device);
            if (!device.IsAvailable()) {
                WTLog.FileLine("connect interrupt! device not available!");
                // The device status is mapped to a localized reason, e.g. an unauthorized Android
                // device gets the unauthorized warning.
                string errorMsg = MapStatusErrorMsg(device.Status());
                foreach (CommListener listener in Listeners) {
                    listener.OnConnectError(errorMsg);
                }
                return;
            }
            // clear old state: closed as by the user, so the old session is torn down on its own
            // device instead of reconnecting
            Close();
            // Must come after Close, which sets the flag; left set, a later drop would not
            // reconnect and ReconnectLoop would exit at once.
            ManualCloseClicked = false;
            CurSelectedDevice = device;

            // Returns the local port to connect to, or zero or less when forwarding failed.
            int port = device.TcpForward(WTDevice.LOCAL_PORT, WTDevice.REMOTE_PORT);
            // ios error process: auto close when app background
            if (device.IsIOS()) {
                // The handler is hooked before the port check; OnConnectFailed and Close detach it
                // again.
                device.OnError = (string s) => { OnReconnect(null, s); };
            }
            if (port <= 0) { // failed
                OnConnectFailed(device);
                return;
            }
            if (!ConnectTo(device.Host(), port, 3000)) {
                OnConnectFailed(device);
            }
            else {
                OnConnectSuccess(false);
            }
        }

        private bool ConnectTo(string host, int port, int timeoutMs) {
            WTLog.FileLine("use sharp ws client");
            // Each call replaces the client and subscribes all four handlers to it, so callers
            // close the previous client first.
            _iwsClient = new SharpWSClient();
            _iwsClient.OnTextMessage += new EventHandler<string>(ProcessTextMsg);
            _iwsClient.OnBinaryMessage += new EventHandler<ByteArray>(ProcessFrameMsg);
            _iwsClient.OnClose += new EventHandler<string>(OnClientClose);
            _iwsClient.OnReconnect += new EventHandler<string>(OnReconnect);
            WTLog.FileLine("start connect to: " + host + ":" + port);
            bool ret = _iwsClient.Connect("ws://" + host + ":" + port, timeoutMs);
            WTLog.FileLine("connect result: " + ret);
            return ret;
        }

        /// <summary>
        /// 需要重连
        /// </summary>
        private void OnReconnect(object sender, string reason) {
            // Both the socket close and the iOS device error can request a reconnect for the same
            // drop, on different threads; only the first runs. The flag is cleared only in
            // OnConnectSuccess.
            WTDevice device = CurSelectedDevice;
            lock (reconnectLock) {
                if (isReconnectingFlag) {
                    WTLog.FileLine("reconnecting, ignore this reconnect");
                    return;
                }
                // Set only when a device exists, so a request with no device does not block later
                // reconnects.
                isReconnectingFlag = device != null;
            }

            WTLog.FileLine(">>>>>> OnReconnect: " + reason);
            if (device == null) {
                WTLog.FileLine("reconnect interrupt! device is null");
                OnClientClose(sender, "reconnect interrupt");
                return;
            }
            // The old client is closed before a new one is made in ReconnectLoop.
            _iwsClient?.Close("Reconnect close", false);
            device.RemoveForward();
            int port = WTDevice.LOCAL_PORT;
            // Android forwards once here, while iOS keeps LOCAL_PORT and is re-forwarded on every
            // loop attempt.
            if (!device.IsIOS()) { // android
                port = device.TcpForward(WTDevice.LOCAL_PORT, WTDevice.REMOTE_PORT);
            }
            if (!ReconnectLoop(device, port)) {
                // The loop only fails after a manual close, so OnClientClose takes its teardown
                // path here instead of starting another reconnect.
                OnClientClose(sender, "Manual close after reconnect failed");
            }
        }

        /// <summary>
        /// 反复重连直接设备连接成功
        /// </summary>
        private bool ReconnectLoop(WTDevice device, int port) {
            int tryAdbCount = 0;
            while (!ManualCloseClicked) {
                WTLog.e("reconnecting... " + tryAdbCount);
                ++tryAdbCount;
                // From the eleventh attempt on, file logging is paused; both exits of the loop
                // turn it back on.
                if (tryAdbCount > 10) {
                    WTLog.PAUSE_WRITEFILE = true;
                }

                // iOS forwards on every attempt, and Android only when its earlier forward gave no
                // port; a failed forward waits 500 ms and retries.
                if (device.IsIOS() || port <= 0) {
                    port = device.TcpForward(WTDevice.LOCAL_PORT, WTDevice.REMOTE_PORT);
                    if (port <= 0) {
                        Thread.Sleep(500);
                        continue;
                    }
                }
                // A Close() that lands while connecting wins: the new connection is not reported
                // but closed, and the loop exits on the next check.
                if (ConnectTo(device.Host(), port, 2000) && !ManualCloseClicked) {
                    WTLog.PAUSE_WRITEFILE = false;
                    WTLog.FileLine(">>>>>> reconnect success!");
                    OnConnectSuccess(true);
                    return true;
                }
                // A failed Android attempt re-forwards but ignores the result and keeps the
                // earlier port. For example, attempt 3 fails, the forward is rebuilt, the loop
                // sleeps 500 ms and attempt 4 uses the same port.
                _iwsClient?.Close("Reconnect cancel", false);
                device.RemoveForward();
                if (!device.IsIOS()) { // android
                    device.TcpForward(WTDevice.LOCAL_PORT, WTDevice.REMOTE_PORT);
                }
                Thread.Sleep(500);
            }
            WTLog.PAUSE_WRITEFILE = false;
            WTLog.FileLine(">>>>>> reconnect cancel!");
            return false;
        }

        /// <summary>
        /// 关闭客户端
        /// </summary>
        public void Close() {
            // Set first so that a close arriving through OnClientClose is torn down instead of
            // reconnected.
            ManualCloseClicked = true;
            if (_iwsClient != null) {
                _iwsClient?.Close("Manual Close", true);
                _iwsClient = null;
            }
            else {
                // With no client, the forward and the decoder are torn down here directly.
                CurSelectedDevice?.RemoveForward();
                dataProcessor.Stop();
            }
            WTDevice device = CurSelectedDevice;
            if (device != null) {
                // Detaching stops later iOS device errors from starting a reconnect.
                device.OnError = null;
            }
        }

        /// <summary>
        /// 连接失败
        /// </summary>
        private void OnConnectFailed(WTDevice device) {
            device.OnError = null;
            if (_iwsClient != null) {
                _iwsClient?.Close("Connect failed", false);
                _iwsClient = null;
            }
            device.RemoveForward();
            string s = WTLocale.WarnConnectFailed() + "\n" + WTLocale.MainHintMsg();
            // A network device not found by scanning gets only the network hint in place of the
            // generic message.
            if (device.IsNetwork() && !device.devInfo.scanned) {
                s = "\n" + WTLocale.WarnNetDevConnectFailed();
            }
            foreach (CommListener listener in Listeners) {
                listener.OnConnectError(s);
            }
        }

        /// <summary>
        /// 连接成功
        /// </summary>
        public void OnConnectSuccess(bool isReconnect) {
            ConnectedFlag = true;
            pauseFlag = false;
            PacketCount = 0;
            // Clears the guard set in OnReconnect so a later drop can reconnect again.
            isReconnectingFlag = false;
            String json = WTUtils.ToJson<MsgSend>(new MsgSend());
            // The default message goes out before decoding starts, with no check that the send
            // succeeded.
            _iwsClient?.Send(json);
            dataProcessor.Start(CurSelectedDevice, isReconnect);
            WTLog.FileLine("ws connect success, session id: " + ConnectStatus.sessionID +
                ", is reconnection: " + isReconnect);
            // Listeners hear only the first connection, since reconnects are silent to them, and
            // device info is sent once per Connect.
            if (!isReconnect) {
                foreach (CommListener listener in Listeners) {
                    listener.OnConnectSuccess();
                }
                json = WTUtils.ToJson<MsgSendDeviceInfo>(new MsgSendDeviceInfo(CurSelectedDevice.IsNetwork()));
                _iwsClient?.Send(json);
            }
        }

        /// <summary>
        /// 请求动态调整帧率
        /// </summary>
        public void OnNeedDynamicFPS(int fps) {
            WTLog.FileLine(string.Format("request dynamic fps: {0}", fps));
            // The frame rate travels as a string payload, and the call does nothing when there is
            // no client.
            MsgSend msg = new MsgSend("DynamicFPS", "" + fps);
            _iwsClient?.Send(WTUtils.ToJson<MsgSend>(msg));
        }

        /// <summary>
        /// 暂停帧处理
        /// </summary>
        public void SetPause(bool pause) { pauseFlag = pause; }

        /// <summary>
        /// 暂停帧处理
        /// </summary>
        public void Pause() { pauseFlag = true; }

        /// <summary>
        /// 继续帧处理
        /// </summary>
        public void Resume() {
            // Only restarts decoding if paused, and it restarts as a reconnection, so calling it
            // while running does nothing.
            if (pauseFlag) {
                dataProcessor.Start(CurSelectedDevice, true);
                pauseFlag = false;
            }
        }

        /// <summary>
        /// 处理 WebSocket 接收到的 byte[] 数据
        /// </summary>
        private void ProcessFrameMsg(object sender, ByteArray data) {
            if (pauseFlag)
                return;
            ++PacketCount;
            // Decodes with the last version the phone reported, which is 1 until a version message
            // arrives.
            dataProcessor.Decode(data, _mobileClientVersion);
            // 每隔一段时间发送状态
            if ((PacketCount - 1800) % 36000 == 0) {
                WTLog.FileLine("send status info");
                String json = WTUtils.ToJson<MsgStatusInfo>(new MsgStatusInfo(CurSelectedDevice.IsUsbConnect()));
                _iwsClient?.Send(json);
            }
            // Fires at packets 300, 9300, 18300, ... and only writes the status to the local log.
            if ((PacketCount - 300) % 9000 == 0) {
                string statusInfo = WTUtils.ToJson<StatusInfo>(new StatusInfo(CurSelectedDevice.IsUsbConnect()));
                WTLog.FileLine("status info: \n" + statusInfo);
            }
        }
        /// <summary>
        /// Not reset between connections, so a reconnect keeps the version reported earlier.
        /// </summary>
        private int _mobileClientVersion = 1;

        /// <summary>
        /// 处理 WebSocket 接收到的 文本数据
        /// </summary>
        private void ProcessTextMsg(object sender, string data) {
            WTLog.FileLine("receive mobile msg: " + data);
            MsgReceive msg = WTUtils.FromJson<MsgReceive>(data);
            // Text that does not parse is ignored, and so is any action other than the two handled
            // below.
            if (msg == null) return;
            // new version
            if (msg.action == "MobileVersion") {
                // MobileVersion carries the version in the message body.
                _mobileClientVersion = msg.GetIntMsg();
                WTLog.FileLine("mobile version: " + _mobileClientVersion);
            }
            else if (msg.action == "MyAge") {
                // MyAge carries the version in its version field and the age in the body.
                _mobileClientVersion = msg.version;
                WTLog.FileLine("mobile version: " + _mobileClientVersion);
                int mobileAge = msg.GetIntMsg();
                string errorMsg = null;
                // For example, a phone reporting age 2 against AGE 1 means the PC side must
                // upgrade, and age 0 means the app must upgrade.
                if (mobileAge > AGE) { // pc client need upgrade
                    errorMsg = WTLocale.WarnUpgradePCClient();
                }
                else if (mobileAge < AGE) { // mobile client need upgrade
                    errorMsg = WTLocale.WarnUpgradeAppClient();
                }
                WTLog.FileLine("mobile age: " + mobileAge + ", pc age: " + AGE);
                // 版本不一致 强制关闭连接
                if (errorMsg != null) {
                    WTLog.FileLine("mobile version not match, force close connection");
                    // Closing before notifying sets ManualCloseClicked, so the drop that follows
                    // is not reconnected.
                    Close();
                    foreach (CommListener listener in Listeners) {
                        listener.OnConnectError(errorMsg);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// 处理解码完成
        /// </summary>
        public void OnFrameDecoded(DecodeFrame frame) {
            foreach (CommListener listener in Listeners) {
                // Runs on whatever thread delivers the frame.
                listener.OnReceiveFrame(frame);
            }
        }

        /// <summary>
        /// 服务器连接断开（可能是机器端关闭；可能是socket错误导致）
        /// </summary>
        public void OnClientClose(object sender, string e) {
            if (!ManualCloseClicked && ConnectedFlag) {
                // A drop of a live connection reconnects on a thread-pool task, so the close
                // callback returns instead of blocking inside ReconnectLoop.
                Task.Run(() => {
                    OnReconnect(sender, e);
                });
                return;
            }
            bool hasConnected = ConnectedFlag;
            ConnectedFlag = false;
            WTLog.FileLine("OnClientClose: " + e);
            CurSelectedDevice?.RemoveForward();
            dataProcessor.Stop();
            // Listeners get OnDisconnected only if a connection had been established, so a failed
            // first connect is reported through OnConnectError alone.
            if (hasConnected) {
                foreach (CommListener listener in Listeners) {
                    listener.OnDisconnected();
                }
            }
        }

        private static string MapStatusErrorMsg(DeviceInfo.DeviceStatus status) {
            switch (status) {
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_NEED_REBOOT:
                    return WTLocale.WarnStatusAndroidNeedReboot();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_NO_PERMISSIONS:
                    return WTLocale.WarnStatusAndroidNoPerms();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_OFFLINE:
                    return WTLocale.WarnStatusAndroidOffLine();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_UNAUTHORIZED:
                    return WTLocale.WarnStatusAndroidUnauthorized();
                case DeviceInfo.DeviceStatus.STATUS_ANDROID_UNKNOWN:
                    return WTLocale.WarnStatusAndroidUnknown();
                case DeviceInfo.DeviceStatus.STATUS_IOS_INVALID:
                    return WTLocale.WarnStatusIOSInvalid();
                default:
                    // Any status not listed, including those not known to Android, gets the
                    // generic text with the status name appended.
                    return WTLocale.WarnStatusUnknown() + ": " + status;
            }
        }
    }
}
