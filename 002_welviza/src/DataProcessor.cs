/*
 * Receives encoded video packets from a device connection, splits each into payload and trailing
 * timing metadata, buffers them in a bounded queue of reusable packets, and decodes them on a
 * background thread through a native decoder that passes each picture to the connector. Start must
 * run before Decode for a new connection; the first valid packet lazily starts the decode thread,
 * and Stop wakes, joins and discards it. Decode is the producer and DecodeLoop the consumer,
 * sharing the PacketQue under its lock and the single PacketInfo instance. The Msg classes are
 * outgoing and incoming messages whose public fields hold an action name, error flag, text and
 * client version; status messages snapshot the static ConnectStatus counters.
 */
using welviza.connect;
using welviza.driver;
using welviza.pc;
using System;
using System.Collections.Generic;
using System.Threading;

namespace welviza
{
    class MsgReceive
    {
        public string action;
        public bool err;
        public string msg;
        public int version = 1;

        /// <summary>
        /// Any parse failure (null, non-numeric or out of int range) is swallowed and yields 0, so
        /// callers cannot tell a bad message from a real 0.
        /// </summary>
        public int GetIntMsg() {
            try {
                return int.Parse(msg);
            } catch (Exception) {

            }
            return 0;
        }

        /// <summary>
        /// Same fallback as GetIntMsg: unparseable or overflowing text returns 0.
        /// </summary>
        public long GetLongMsg() {
            try {
                return long.Parse(msg);
            } catch (Exception) {

            }
            return 0;
        }
    }

    class MsgSend
    {
        public string action;
        public bool err;
        public string msg;
        public long time_ms;
        public int version;
        public bool _1080p;

        public MsgSend() : this("MyAge", DeviceConnector.AGE.ToString() ?? ""){
        }

        /// <summary>
        /// The action name doubles as the message text.
        /// </summary>
        public MsgSend(string act): this(act, act) {
        }

        /// <summary>
        /// Every outgoing message carries the client version and the time in milliseconds at which
        /// it was constructed, not when it is sent.
        /// </summary>
        public MsgSend(string act, string m)
        {
            action = act;
            err = false;
            msg = m;
            version = DeviceConnector.VERSION;  // 客户端版本号
            _1080p = true;
            time_ms = WTUtils.CurTimeMs();
        }
    }

    class MsgSendDeviceInfo: MsgSend {
        public readonly ComputerInfo device_info;

        /// <summary>
        /// Update runs in the constructor, so the shared ComputerInfo is refreshed with the
        /// connection type before this message is used.
        /// </summary>
        public MsgSendDeviceInfo(bool isNetwork): base("DeviceInfo") {
            device_info = ComputerInfo.Instance();
            device_info.Update(isNetwork);
        }
    }

    class MsgSendLiveApps: MsgSend {
        public List<string> live_apps;

        public MsgSendLiveApps(List<string> apps): base("LiveApps") {
            live_apps = apps;
        }
    }

    class StatusInfo {
        public bool display_flip_h;
        public bool display_vertical;

        public int seesion_id;
        public long connect_duration_s;
        public long bitrate_kbps;
        public long cam_delay_ms;
        public long net_delay_ms;
        public long pc_delay_ms;
        public long sum_delay_ms;
        public int net_receive_fps;
        public int pc_display_fps;
        public float pc_cpu_usage;
        public float pc_mem_usage;
        public int pc_mem_left_mb;
        public bool usb_connect = true;
        public int res_w = 1280;
        public int res_h = 720;

        /// <summary>
        /// The constructor overwrites every field from Settings and ConnectStatus, including the
        /// 1280x720 defaults, so the object is a snapshot taken at construction.
        /// </summary>
        public StatusInfo(bool isUsbConnect) {
            usb_connect = isUsbConnect;
            display_flip_h = Settings.FlipSwitch;
            display_vertical = Settings.VerticalScreenSwitch;
            seesion_id = ConnectStatus.sessionID;
            res_w = ConnectStatus.width;
            res_h = ConnectStatus.height;
            connect_duration_s = ConnectStatus.ConnectDurationS();
            bitrate_kbps = ConnectStatus.averageBitrateKbits;
            cam_delay_ms = ConnectStatus.averageCameraDelayMs;
            net_delay_ms = ConnectStatus.averageNetworkDelayMs;
            pc_delay_ms = ConnectStatus.averageDisDelayMsFromReceive;
            sum_delay_ms = ConnectStatus.AverageAllDelayMs();
            net_receive_fps = ConnectStatus.averageNetworkFPS;
            pc_display_fps = ConnectStatus.averageDisplayFPS;
            pc_cpu_usage = ConnectStatus.cpuUsage;
            pc_mem_usage = ConnectStatus.ramUsage;
            pc_mem_left_mb = ConnectStatus.ramLeftMB;
        }
    }

    class MsgStatusInfo: MsgSend {
        public readonly StatusInfo status_info;

        public MsgStatusInfo(bool isUsbConnect): base("StatusInfo") {
            status_info = new StatusInfo(isUsbConnect);
        }
    }

    /// <summary>
    /// Decode runs on the caller's thread and fills packetQue; DecodeLoop runs on decodeThread and
    /// drains it, and Stop ends that thread.
    /// </summary>
    class DataProcessor
    {
        private const bool USE_THREAD = true;

        private Thread decodeThread;
        private bool stopFlag = false;

        private readonly PacketInfo packetInfo = new PacketInfo();
        /// <summary>
        /// Holds at most about 10 waiting packets before PacketQue.Put starts reporting overflow.
        /// </summary>
        private readonly PacketQue packetQue = new PacketQue(10);
        /// <summary>
        /// A single pixel buffer reused for every decoded frame; the native decoder writes into it,
        /// so it must be at least as large as any frame it produces.
        /// </summary>
        private readonly DecodeFrame outFrame;

        private readonly DeviceConnector connector;

        private int dynamicFrameCount = 0;
        private int curDynamicFPS = 30;
        private bool updateSpsPPSFlag = true;
        private bool isWirelessDevice;

        /// <summary>
        /// Gaps between consecutive packets' receive and send times, collected only in console mode
        /// for the jitter log.
        /// </summary>
        private List<long> recvDeltaMsList = new List<long>();
        private List<long> sendDeltaMsList = new List<long>();
        private long lastReceivePtMs;
        private long lastSendPtMs;

        public DataProcessor(DeviceConnector connector) {
            this.connector = connector;
            // max size 请选择大于 width * height
            this.outFrame = new DecodeFrame(3840 * 2160);
        }

        /// <summary>
        /// Resets the pacing and timing state on every call; only a fresh connection also clears
        /// the queue and restarts packet numbering, so its first packet must again be a key frame.
        /// </summary>
        public void Start(WTDevice device, bool isReconnect) {
            // A reconnect keeps the running decode thread; Stop would reset what it keeps.
            if (decodeThread != null && !isReconnect) {
                WTLog.FileLine("decode thread is not null, stop it first");
                Stop();
            }

            stopFlag = false;
            updateSpsPPSFlag = true;
            dynamicFrameCount = 0;
            curDynamicFPS = 30;
            lastReceivePtMs = 0;
            lastSendPtMs = 0;
            if (!isReconnect) {
                isWirelessDevice = device.IsNetwork();
                packetInfo.Reset();
                packetQue.Clear();
                ConnectStatus.ConnectStarted(device);
            }
        }

        /// <summary>
        /// Packets that fail parsing are dropped before reaching the queue or the statistics.
        /// </summary>
        public void Decode(ByteArray data, int mobileVersion) {
            ConnectStatus.mobileClientVersion = mobileVersion;
            if (!packetInfo.Parse(data, mobileVersion)) {
                WTLog.FileLine("parse packet info error! mobile version: " + mobileVersion);
                return;
            }

            // The decode thread is created on the first valid packet rather than in Start; after
            // Stop clears the reference, the next packet starts a new thread.
            if (decodeThread == null) {
                decodeThread = new Thread(DecodeLoop);
                decodeThread.Start();
            }

            if (WTUtils.IS_CONSOLE_MODE) {
                // lastReceivePtMs is 0 right after Start, so the first packet only records its
                // times and produces no gap.
                if (lastReceivePtMs > 0) {
                    long recvDeltaMs = packetInfo.receivePtMs - lastReceivePtMs;
                    long sendDeltaMs = packetInfo.sendPtMs - lastSendPtMs;

                    sendDeltaMsList.Add(sendDeltaMs);
                    recvDeltaMsList.Add(recvDeltaMs);

                    long codeDelayDeltaMs = -1;
                    long sendDelayDeltaMs = -1;
                    // Once more than 20 gaps are collected, computes their sample variance in
                    // integer arithmetic and clears the list; e.g. 20 gaps of 33 and one of 93
                    // give sum 753, mean 35, squared deviations 80 + 3364 = 3444, variance 3444 /
                    // 20 = 172.
                    if (recvDeltaMsList.Count > 20) {
                        int n = recvDeltaMsList.Count;

                        long sum = 0;
                        for (int i = 0; i < n; i++) {
                            sum += recvDeltaMsList[i];
                        }
                        long mean = sum / n;
                        long sqrsum = 0;
                        for (int i = 0; i < n; i++) {
                            long d = recvDeltaMsList[i] - mean;
                            sqrsum += d * d;
                        }
                        codeDelayDeltaMs = sqrsum / (n - 1);
                        recvDeltaMsList.Clear();
                    }

                    // Both lists grow together, so both variances are normally computed on the
                    // same packet.
                    if (sendDeltaMsList.Count > 20) {
                        int n = sendDeltaMsList.Count;

                        long sum = 0;
                        for (int i = 0; i < n; i++) {
                            sum += sendDeltaMsList[i];
                        }
                        long mean = sum / n;
                        long sqrsum = 0;
                        for (int i = 0; i < n; i++) {
                            long d = sendDeltaMsList[i] - mean;
                            sqrsum += d * d;
                        }
                        sendDelayDeltaMs = sqrsum / (n - 1);
                        sendDeltaMsList.Clear();
                    }

                    // Logs only when both variances were computed this packet; the transfer value
                    // is the absolute difference between receive-gap and send-gap variance, and
                    // both are graded at 300, 600 and 900.
                    if (sendDelayDeltaMs > 0 && codeDelayDeltaMs > 0) {
                        long transferDeltaMs = Math.Abs(codeDelayDeltaMs - sendDelayDeltaMs);
                        WTLog.i("frame(" + packetInfo.index + "), 帧编码方差: " + sendDelayDeltaMs + ", 帧传输方差: " + transferDeltaMs);
                        if (sendDelayDeltaMs > 300) {
                            if (sendDelayDeltaMs > 900) {
                                WTLog.e("帧编码重度卡顿！" + sendDelayDeltaMs);
                            } else if (sendDelayDeltaMs > 600) {
                                WTLog.e("帧编码中度卡顿！" + sendDelayDeltaMs);
                            } else {
                                WTLog.i("帧编码轻微卡顿！" + sendDelayDeltaMs);
                            }
                        }
                        if (transferDeltaMs > 300) {
                            if (transferDeltaMs > 900) {
                                WTLog.e("帧传输重度卡顿！" + transferDeltaMs);
                            } else if (transferDeltaMs > 600) {
                                WTLog.e("帧传输中度卡顿！" + transferDeltaMs);
                            } else {
                                WTLog.i("帧传输轻微卡顿！" + transferDeltaMs);
                            }
                        }
                    }
                }

                // Stored for computing the next packet's gaps.
                lastReceivePtMs = packetInfo.receivePtMs;
                lastSendPtMs = packetInfo.sendPtMs;
            }

            // Statistics count the full buffer including the trailer, while the queued packet
            // copies only the payload length set by Parse.
            ConnectStatus.CalNetworkAverageInfo(data.Length, packetInfo.NetDelayMs(), packetInfo.CamDelayMs());
            packetQue.Put(data, packetInfo);
        }

        /// <summary>
        /// Runs its check only on every 30th call. The decoder rate is treated as 30 when fewer
        /// than 2 packets wait and it exceeds 27, then clamped to 20..30, and the connector is told
        /// only on a change; e.g. 24 fps with 5 waiting lowers the target from 30 to 24.
        /// </summary>
        private void DynamiceControlFPS() {
            dynamicFrameCount++;
            if (dynamicFrameCount % 30 != 0) {
                return;
            }

            int decodeFPS = ConnectStatus.GetDecodeFPS();
            if (packetQue.WaittingCount() < 2 && decodeFPS > 27) {
                decodeFPS = 30;
            }
            decodeFPS = Math.Max(decodeFPS, 20);
            decodeFPS = Math.Min(decodeFPS, 30);
            if (curDynamicFPS != decodeFPS) {
                WTLog.FileLine("Dynamic control fps from " + curDynamicFPS + " -> " + decodeFPS);
                curDynamicFPS = decodeFPS;
                connector.OnNeedDynamicFPS(decodeFPS);
            }
        }

        /// <summary>
        /// updateSpsPPS is local, so only the first packet this thread decodes is forced through
        /// the full decode path, and a reconnect that keeps the thread does not force it again.
        /// </summary>
        private void DecodeLoop() {
            bool updateSpsPPS = true;
            /*
             * 无线设备作流畅展示
             * */
            bool isSmoothWirelessDisplay = isWirelessDevice && Settings.SmoothWirelessDisplay;
            // In smooth wireless mode, decoding waits until at least 2 packets are buffered,
            // giving a small cushion against network jitter.
            if (isSmoothWirelessDisplay) {
                WTLog.FileLine("Start decode loop with smooth display");
                while (!stopFlag && packetQue.WaittingCount() < 2) {
                    Thread.Sleep(10);
                }
            }

            // Taken before Pull, so time spent waiting for a packet counts toward the 30 ms frame
            // budget.
            long ptTimeMs = 0;
            while (!stopFlag)
            {
                if (isSmoothWirelessDisplay) {
                    ptTimeMs = WTUtils.CurTimeMs();
                }
                // Returns null after at most 30 ms when nothing arrives, letting the loop recheck
                // stopFlag.
                H264Packet packet = packetQue.Pull(30);
                if (packet != null) {
                    DecodePacket(packet, updateSpsPPS);
                    updateSpsPPS = false;

                    if (isSmoothWirelessDisplay) {
                        long elapsed = WTUtils.CurTimeMs() - ptTimeMs;
                        // Paces to about one frame per 30 ms unless 3 or more packets are backed
                        // up; e.g. a 12 ms decode with 1 waiting sleeps 18 ms.
                        long sleepMs = 30 - elapsed;
                        if (sleepMs > 0 && packetQue.WaittingCount() < 3) {
                            Thread.Sleep((int)sleepMs);
                        }
                    }
                }
            }
            WTLog.FileLine("Decode Loop Finish!");
        }

        /// <summary>
        /// Mode 1 is used for key frames when drop support is on, and for the forced first packet.
        /// supportDropFrame is read from the shared PacketInfo, which reflects the most recently
        /// parsed packet rather than this one.
        /// </summary>
        private void DecodePacket(H264Packet p, bool updateSpsPPS) {
            DateTime time = DateTime.Now;
            int decodeMode = (p.isKeyFrame && packetInfo.supportDropFrame) || updateSpsPPS ? 1 : 0;  // 普通帧也需要 decode 否则会丢失画面
            // The native call fills outFrame.pixels and writes the picture size back through the
            // ref arguments; a nonzero result means a picture was produced.
            int gotPicture = WTNative.DecodeFrame(p.GetData(), p.Length(), outFrame.pixels, 
                                                    ref outFrame.width, ref outFrame.height, 
                                                    decodeMode);
            long decodeMs = (long)(DateTime.Now - time).TotalMilliseconds;
            if (p.index == 0) {
                WTLog.FileLine("First frame decoded: " 
                    + outFrame.width + "x" + outFrame.height 
                    + ", is key frame(" + p.isKeyFrame + ")"
                    + " cost: " + decodeMs + "ms");
            }

            if (gotPicture != 0) {
                outFrame.index = p.index;
                // The same DecodeFrame object is passed for every frame, and the next decode on
                // this thread overwrites its pixels.
                connector.OnFrameDecoded(outFrame); // VN: Update screen
                
            } else {
                WTLog.FileLine("Error not got picture of frame("+p.index+")");
            }
            // The packet goes back to the free list whether or not a picture came out, so its
            // buffer is reused by a later Put.
            packetQue.Recycle(p);
            if (gotPicture != 0) {
                ConnectStatus.CalDisplayAverageInfo(outFrame.width, outFrame.height, 
                    p.receivePtMs, decodeMs);
            }
        }

        /// <summary>
        /// The pulse wakes a Pull blocked in Monitor.Wait so the loop sees stopFlag at once. Join
        /// waits at most 1000 ms and the reference is dropped either way.
        /// </summary>
        public void Stop()
        {
            stopFlag = true;

            if (decodeThread != null) {
                packetQue.Pulse();
                decodeThread.Join(1000);
                decodeThread = null;
                WTLog.FileLine("stop decode thread success");
            }

            packetQue.Clear();
            packetInfo.Reset();
            ConnectStatus.ConnectStopped();
        }
    }

    /// <summary>
    /// One instance is overwritten by each Parse call; index counts packets accepted since the last
    /// Reset.
    /// </summary>
    class PacketInfo {
        public int index;
        public long sendPtMs = -1;
        public long framePtMs = -1;
        public long receivePtMs = -1;
        public bool isKeyFrame;
        public bool supportDropFrame = true;
        public int dataLength;

        /// <summary>
        /// Reloads drop support from configuration; Parse can only turn it off, so it stays off
        /// until the next Reset.
        /// </summary>
        public void Reset() {
            index = 0;
            supportDropFrame = VCamServerConfigMgr.Config().allow_drop_frame;
        }

        /// <summary>
        /// Negative differences between the two timestamps are reported as 0, as in NetDelayMs.
        /// </summary>
        public long CamDelayMs() {
            return Math.Max(sendPtMs - framePtMs, 0);
        }

        public long NetDelayMs() {
            return Math.Max(receivePtMs - sendPtMs, 0);
        }

        /// <summary>
        /// For versions above 1, a buffer ending in the marker checked by EndWith0001 has its
        /// trailer length as an int at len - 8, and the trailer sits just before that: send time (8
        /// bytes), frame time (8 bytes), key-frame flag (1 byte). E.g. len 1000 with extraLen 17
        /// gives offset 975, times at 975 and 983, flag at 991, and a 975-byte payload.
        /// </summary>
        public bool Parse(ByteArray data, int mobileVersion) {
            receivePtMs = WTUtils.CurTimeMs();
            bool validPacket = true;
            int len = data.Length;

            if (mobileVersion > 1) {
                if (data.EndWith0001()) {
                    int extraLen = data.GetInt(len - 8, true);
                    // Requires a positive trailer length that leaves at least one payload byte
                    // before it.
                    if (extraLen > 0 && extraLen < len - 8) {
                        int offset = len - 8 - extraLen;
                        sendPtMs = data.GetLong(offset, true);
                        framePtMs = data.GetLong(offset+8, true);
                        isKeyFrame = data.GetBool(offset+16);
                        len = offset;

                        // The first packet after Reset must be a key frame; a rejected one leaves
                        // index at 0, so the next packet is checked the same way.
                        if (index == 0) {
                            if (!isKeyFrame) {
                                validPacket = false;
                                WTLog.FileLine("First frame not key frame, drop it!");
                            } else {
                                WTLog.FileLine("Start decode, support drop frame: " + supportDropFrame);
                            }
                        }
                    } else {
                        if (index == 0) {
                            WTLog.FileLine(
                                "Packet extra data format error! mobile version: " + mobileVersion +
                                ", [" + data.At(len- 8) + "," + data.At(len- 7) + ","
                                + data.At(len- 6) + "," + data.At(len- 5)
                                + "] extras: " + extraLen);
                        }
                        // With a malformed trailer, all times collapse to the receive time so both
                        // delays read 0, the whole buffer including trailer bytes is taken as
                        // payload, and frame dropping is turned off.
                        sendPtMs = framePtMs = receivePtMs;
                        isKeyFrame = true;
                        supportDropFrame = false;
                    }
                } else {
                    if (index == 0) {
                        WTLog.FileLine("Packet format error! mobile version: " 
                            + mobileVersion + ", ["
                            + data.At(len- 4) + "," + data.At(len- 3) + ","
                            + data.At(len- 2) + "," + data.At(len- 1)
                            + "]");
                    }
                    sendPtMs = framePtMs = receivePtMs;
                    isKeyFrame = true;  // 未知版本默认为 I 帧
                    supportDropFrame = false;
                }
            } else {
                // Version 1 or lower sends no trailer, so the packet gets the same fallback
                // without any logging.
                sendPtMs = framePtMs = receivePtMs;
                isKeyFrame = true;  // 未知版本默认为 I 帧
                supportDropFrame = false;
            }

            dataLength = len;

            // Only accepted packets advance index; Decode discards the packet when this returns
            // false.
            if (validPacket) {
                index++;
            }
            return validPacket;
        }
    }

    /// <summary>
    /// Pooled by PacketQue: Put copies the metadata and the first dataLength bytes of the input
    /// into a buffer kept between uses.
    /// </summary>
    class H264Packet {
        private readonly FlexArray h264Data = new FlexArray();
        public int index;
        public long framePtMs;
        public long sendPtMs;
        public long receivePtMs;
        public bool isKeyFrame;

        public void Put(ByteArray input, PacketInfo info) {
            index = info.index;
            framePtMs = info.framePtMs;
            sendPtMs = info.sendPtMs;
            isKeyFrame = info.isKeyFrame;
            receivePtMs = info.receivePtMs;
            h264Data.Put(input, info.dataLength);
        }

        public int Length() {
            return h264Data.Length();
        }

        public byte[] GetData() {
            return h264Data.GetData();
        }
    }

    /// <summary>
    /// Both queues are guarded by lock(this), and Monitor.Wait and Pulse on the same object hand
    /// packets from Put to Pull.
    /// </summary>
    class PacketQue {
        private readonly int MAX_CACHES;
        private readonly Queue<H264Packet> waitingQue = new Queue<H264Packet>();
        private readonly Queue<H264Packet> freeQue = new Queue<H264Packet>();

        public PacketQue(int maxCaches) {
            MAX_CACHES = maxCaches;
        }

        /// <summary>
        /// Called only under the lock; prefers a recycled packet so its byte buffer is reused.
        /// </summary>
        private H264Packet NewPacket() {
            if (freeQue.Count > 0) {
                return freeQue.Dequeue();
            }
            return new H264Packet();
        }

        public int WaittingCount() {
            return waitingQue.Count;
        }

        /// <summary>
        /// The payload copy happens outside the lock so Pull is not blocked during it. When more
        /// than MAX_CACHES packets wait and the incoming one is a droppable key frame, all waiting
        /// packets are discarded so decoding restarts from it; otherwise the queue keeps growing.
        /// </summary>
        public void Put(ByteArray input, PacketInfo info) {
            H264Packet packet;
            lock (this) {
                packet = NewPacket();
                if (waitingQue.Count > MAX_CACHES) {
                    WTLog.e("packet queue is full! size(" + waitingQue.Count + ") > max(" + MAX_CACHES + ")");
                    if (info.supportDropFrame && info.isKeyFrame) {
                        var count = waitingQue.Count;
                        waitingQue.Clear();
                        WTLog.FileLine("clear queue!! drop count: " + count);
                    }
                }
            }

            packet.Put(input, info);

            lock (this) {
                waitingQue.Enqueue(packet);
                Monitor.Pulse(this);
            }
        }

        /// <summary>
        /// Waits only when the queue is empty and at most waitingMs; still empty after a timeout or
        /// pulse returns null.
        /// </summary>
        public H264Packet Pull(int waitingMs) {
            lock (this) {
                if (waitingQue.Count == 0 && waitingMs > 0) {
                    Monitor.Wait(this, waitingMs);
                }
                if (waitingQue.Count > 0) {
                    return waitingQue.Dequeue();
                }
            }
            return null;
        }

        public void Recycle(H264Packet packet) {
            lock (this) {
                freeQue.Enqueue(packet);
            }
        }

        /// <summary>
        /// Wakes every thread waiting in Pull without adding a packet.
        /// </summary>
        public void Pulse() {
            lock (this) {
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Discards waiting and free packets; a packet being decoded at that moment is still
        /// recycled into freeQue afterwards.
        /// </summary>
        public void Clear() {
            lock (this) {
                freeQue.Clear();
                waitingQue.Clear();
            }
        }
    }

    /// <summary>
    /// Grows its buffer to 1.5 times the requested length when too small and never shrinks it: a
    /// 1000-byte put allocates 1500, a later 1400 reuses it, 1600 allocates 2400.
    /// </summary>
    class FlexArray {
        private byte[] data;
        private int dataLength;

        public void Put(ByteArray input, int length) {
            dataLength = length;
            var buff = GetData(length);
            input.CopyTo(0, length, buff, 0);
        }

        /// <summary>
        /// Without an argument it returns the current buffer, which may be longer than the stored
        /// data or null before the first Put, so callers pair it with Length.
        /// </summary>
        public byte[] GetData(int len = -1) {
            if (len != -1) {
                if (data == null || data.Length < len) {
                    data = new byte[len * 3 / 2];
                }
            }
            return data;
        }

        public int Length() {
            return dataLength;
        }
    }

    /// <summary>
    /// Fixed-capacity pixel buffer plus the size and packet index of the latest decoded picture.
    /// </summary>
    public class DecodeFrame {
        public int index;
        public readonly byte[] pixels;
        public int width, height;

        public DecodeFrame(int cap) {
            pixels = new byte[cap];
        }
    }
}
