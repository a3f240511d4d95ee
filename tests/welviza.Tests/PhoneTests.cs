/*
 * Exercises connecting, streaming and device listing end to end through the singleton
 * DeviceConnector, against a phone process reachable at BENCH_PHONE_IP and an adb tool whose
 * reported state follows ADB_STATE. The constructor registers a fresh Listener for each test, and
 * Dispose clears ADB_STATE, closes the connector and waits half a second, so the next test starts
 * without a live session. Callbacks land in the Listener's counters, which the tests poll through
 * TestEnv.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using welviza.comps;
using Xunit;

namespace welviza.Tests
{
    /// <summary>
    /// Runs on the bench (the README's test command), against the phone stand-in, reached over the
    /// network or through the adb stand-in.
    /// </summary>
    public class PhoneTests : IDisposable
    {
        /// <summary>
        /// Counts each callback; Errors and the frame fields are written under lock(this), while
        /// Successes and Disconnects are plain increments.
        /// </summary>
        internal class Listener : CommListener
        {
            public readonly List<string> Errors = new List<string>();
            public int Frames, Width, Height, Successes, Disconnects;
            public byte[] LastFrame;

            public void OnConnectError(string error) { lock (this) Errors.Add(error); }
            public void OnConnectSuccess() { Successes++; }
            public void OnDisconnected() { Disconnects++; }
            public void OnReceiveFrame(DecodeFrame frame)
            {
                lock (this)
                {
                    Frames++;
                    Width = frame.width;
                    Height = frame.height;
                    // Copies only one frame's worth of bytes, width times height times 3/2, for
                    // the Y plane plus quarter-size U and V planes: 1280 by 720 gives 921600 times
                    // 1.5, which is 1382400 bytes.
                    LastFrame = frame.pixels.Take(frame.width * frame.height * 3 / 2).ToArray();
                }
            }
        }

        private readonly Listener listener = new Listener();
        private static readonly string PhoneIP = Environment.GetEnvironmentVariable("BENCH_PHONE_IP");

        public PhoneTests()
        {
            TestEnv.Init();
            // Fails at once when BENCH_PHONE_IP is not set, which means the test is not running on
            // the bench.
            Assert.False(string.IsNullOrEmpty(PhoneIP), "run on the bench: stubs/bench.sh");
            DeviceConnector.Instance().Register(listener);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_STATE", null);
            DeviceConnector.Instance().Close();
            Thread.Sleep(500);
        }

        private static NetworkDevice Phone(string ip)
        {
            // Every text field of the DeviceInfo is the address, and it starts in the STATUS_INIT
            // state.
            return new NetworkDevice(new DeviceInfo(ip, DeviceInfo.DeviceType.TYPE_NETWORK, ip, ip, DeviceInfo.DeviceStatus.STATUS_INIT));
        }

        [Fact]
        public void ScanFindsThePhone()
        {
            DeviceManager.Refresh(null);
            // Refresh starts a scan, and the test waits for an entry whose host is the phone's
            // address before reading it.
            Assert.True(TestEnv.WaitFor(() => NetworkScanner.GetAllScanned(false).Any(d => d.Host() == PhoneIP), 15));
            var found = NetworkScanner.GetAllScanned(false).First(d => d.Host() == PhoneIP);
            Assert.Equal("phone-standin-1", found.ID());
            Assert.Equal("Test Phone (SM-G973F)", found.devInfo.device);
            Assert.True(found.IsAvailable());
        }

        [Fact]
        public void ConnectStreamsDecodedFramesAndReconnectsAfterADrop()
        {
            DeviceConnector.Instance().Connect(Phone(PhoneIP));
            Assert.Empty(listener.Errors);
            // One success counted right after Connect returns shows that the success callback
            // comes before Connect returns.
            Assert.Equal(1, listener.Successes);
            Assert.True(TestEnv.WaitFor(() => listener.Frames > 10, 20), "frames: " + listener.Frames);
            Assert.Equal((1280, 720), (listener.Width, listener.Height));

            // the CPU preview shows the frame
            using (var view = new MyImageView { Size = new Size(640, 360) })
            using (var bitmap = new Bitmap(640, 360))
            {
                view.SetYuvImage(listener.LastFrame, 1280, 720);
                view.DrawToBitmap(bitmap, new Rectangle(0, 0, 640, 360));
                // The 1280 by 720 frame is drawn into a 640 by 360 view; sampling every tenth
                // pixel across the middle row, one bright pixel shows that a picture was drawn.
                Assert.Contains(Enumerable.Range(0, 64).Select(i => bitmap.GetPixel(i * 10, 180)), c => c.R + c.G + c.B > 200);
            }

            // no device chosen: the live session stays and still reconnects after a drop
            DeviceConnector.Instance().Connect(null);
            // Connecting with no device only reports the select-device hint and leaves the current
            // session in place.
            Assert.Equal(new[] { welviza.utils.WTLocale.SelectDeviceHintMsg() }, listener.Errors);
            // SIGUSR1 makes the phone drop the connection, which phone.log records as drop
            // requested; the pause lets the drop take effect before counting frames.
            Process.Start("kill", "-USR1 " + Environment.GetEnvironmentVariable("BENCH_PHONE_PID")).WaitForExit();
            Thread.Sleep(1500);
            int before = listener.Frames;
            Assert.True(TestEnv.WaitFor(() => listener.Frames > before + 10, 20), "no frames after the drop");
            // The reconnect happens without a disconnect callback and keeps the session's duration
            // running.
            Assert.Equal(0, listener.Disconnects);
            Assert.True(ConnectStatus.ConnectDurationS() > 0, "the reconnect stopped the session's figures");
            string phoneLog = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("BENCH_DIR"), "phone.log"));
            Assert.Contains("received DeviceInfo", phoneLog);
            Assert.Contains("drop requested", phoneLog);
        }

        [Fact]
        public void ConnectAgainDropsTheOldSocketWithoutNotice()
        {
            var client = new welviza.connect.SharpWSClient();
            int closes = 0;
            client.OnClose += (s, e) => closes++;
            Assert.True(client.Connect("ws://" + PhoneIP + ":1936"));
            // A second Connect on the same client replaces the socket without raising OnClose;
            // only the explicit Close raises it, and only once.
            Assert.True(client.Connect("ws://" + PhoneIP + ":1936"));
            Thread.Sleep(1000);
            Assert.Equal(0, closes);
            client.Close("done", true);
            Assert.Equal(1, closes);
        }

        [Fact]
        public void NewerPhoneAgeGivesTheUpgradeError()
        {
            // Starts a second phone process in the BENCH_PHONE_NS namespace, bound to its own
            // address, with PHONE_AGE 2 and a log of its own.
            var info = new ProcessStartInfo("ip", "netns exec " + Environment.GetEnvironmentVariable("BENCH_PHONE_NS") + " python3 "
                + Path.Combine(TestEnv.RepoRoot, "stubs", "phone", "phone.py")) { UseShellExecute = false };
            info.EnvironmentVariables["PHONE_AGE"] = "2";
            info.EnvironmentVariables["PHONE_BIND"] = "10.77.0.3";
            info.EnvironmentVariables["PHONE_LOG"] = Path.Combine(TestEnv.TempDir, "newer-phone.log");
            using (var phone = Process.Start(info))
            {
                try
                {
                    // Gives the process time to bind before connecting.
                    Thread.Sleep(1500);
                    DeviceConnector.Instance().Connect(Phone("10.77.0.3"));
                    Assert.True(TestEnv.WaitFor(() => listener.Errors.Count > 0, 10));
                    // The first error must be the upgrade warning, and no session remains.
                    Assert.Equal(welviza.utils.WTLocale.WarnUpgradePCClient(), listener.Errors[0]);
                    Assert.False(DeviceConnector.Instance().IsConnected());
                }
                finally
                {
                    // The process is killed in finally, so it never outlives a failed assertion.
                    phone.Kill();
                }
            }
        }
    
        [Fact]
        public void AdbListsThePhoneInEachState()
        {
            var expected = new Dictionary<string, DeviceInfo.DeviceStatus>
            {
                { "device", DeviceInfo.DeviceStatus.STATUS_ANDROID_ONLINE },
                { "offline", DeviceInfo.DeviceStatus.STATUS_ANDROID_OFFLINE },
                { "unauthorized", DeviceInfo.DeviceStatus.STATUS_ANDROID_UNAUTHORIZED },
                { "no permissions", DeviceInfo.DeviceStatus.STATUS_ANDROID_NO_PERMISSIONS },
            };
            foreach (var state in expected)
            {
                // Each state word sets what adb lists, and the phone keeps its ID in every state.
                Environment.SetEnvironmentVariable("ADB_STATE", state.Key);
                var phone = AndroidDevice.GetDevicesList().Single();
                Assert.Equal("R58M12ABCDE", phone.ID());
                Assert.Equal(state.Value, phone.Status());
            }
            // Switches back to the device state to read the name from the model field.
            Environment.SetEnvironmentVariable("ADB_STATE", "device");
            Assert.Equal("SM G973F", AndroidDevice.GetDevicesList().Single().devInfo.device);
        }

        [Fact]
        public void ConnectsThroughAdbForward()
        {
            var phone = AndroidDevice.GetDevicesList().Single();
            DeviceConnector.Instance().Connect(phone);
            Assert.Empty(listener.Errors);
            Assert.True(TestEnv.WaitFor(() => listener.Frames > 10, 20), "frames: " + listener.Frames);
            // This pid file exists while the forward on port 1936 is up, so its removal shows that
            // Close took the forward down within the wait.
            string forward = Path.Combine(Environment.GetEnvironmentVariable("BENCH_DIR"), "adb", "forward-1936.pid");
            Assert.True(File.Exists(forward));
            DeviceConnector.Instance().Close();
            Assert.True(TestEnv.WaitFor(() => !File.Exists(forward), 5), "the forward stays");

            // another phone chosen while this one streams: this one's forward goes, the other streams
            DeviceConnector.Instance().Connect(phone);
            Assert.True(File.Exists(forward));
            // Choosing the network phone while the adb phone streams must remove the adb forward
            // and stream from the network phone instead.
            DeviceConnector.Instance().Connect(Phone(PhoneIP));
            Assert.True(TestEnv.WaitFor(() => !File.Exists(forward), 5), "the first phone's forward stays");
            int before = listener.Frames;
            Assert.True(TestEnv.WaitFor(() => listener.Frames > before + 10, 20), "no frames from the other phone");
        }

        [Fact]
        public void UnauthorizedAdbPhoneGivesItsWarning()
        {
            Environment.SetEnvironmentVariable("ADB_STATE", "unauthorized");
            DeviceConnector.Instance().Connect(AndroidDevice.GetDevicesList().Single());
            // An unauthorized phone yields only its warning and no success callback.
            Assert.Equal(new[] { welviza.utils.WTLocale.WarnStatusAndroidUnauthorized() }, listener.Errors);
            Assert.Equal(0, listener.Successes);
        }
    }
}
