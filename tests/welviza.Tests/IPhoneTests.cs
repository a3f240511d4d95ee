/*
 * Checks IOSDevice listing, streaming and driver state against a usbmuxd.py process and a JSON
 * driver store named by PNPUTIL_STATE. Each test starts with TestEnv.Init, and Dispose clears the
 * two variables that tests set, so a socket address or store file chosen in one test does not
 * reach the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace welviza.Tests
{
    /// <summary>
    /// Runs on the bench, against the usbmux and pnputil stand-ins.
    /// </summary>
    public class IPhoneTests : IDisposable
    {
        public IPhoneTests()
        {
            TestEnv.Init();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("USBMUXD_SOCKET_ADDRESS", null);
            Environment.SetEnvironmentVariable("PNPUTIL_STATE", null);
        }

        [Fact]
        public void IPhoneIsListedWithNameAndModel()
        {
            // The single device's name joins the device name with its model name in parentheses.
            var phone = IOSDevice.GetDevicesList(3).Single();
            Assert.Equal("00008110-001A2B3C4D5E801E", phone.ID());
            Assert.Equal("Test iPhone (iPhone 13)", phone.devInfo.device);
            Assert.Equal(DeviceInfo.DeviceStatus.STATUS_IOS_OK, phone.Status());
            Assert.False(IOSDevice.NeedRebootDevice);

            // an iPhone whose lockdown doesn't answer
            var info = new ProcessStartInfo("python3", Path.Combine(TestEnv.RepoRoot, "stubs", "usbmux", "usbmuxd.py")) { UseShellExecute = false };
            // A second usbmuxd.py runs on its own port with IOS_LOCKDOWN off, so it lists a device
            // that gives no lockdown answer.
            info.EnvironmentVariables["USBMUXD_PORT"] = "27016";
            info.EnvironmentVariables["IOS_LOCKDOWN"] = "off";
            using (var usbmux = Process.Start(info))
            {
                try
                {
                    // The pause lets the process start listening before the socket address is
                    // switched to it.
                    Thread.Sleep(1000);
                    Environment.SetEnvironmentVariable("USBMUXD_SOCKET_ADDRESS", "127.0.0.1:27016");
                    // Such a device is listed as invalid and unavailable, and it sets the static
                    // NeedRebootDevice flag.
                    var invalid = IOSDevice.GetDevicesList(3).Single();
                    Assert.Equal(DeviceInfo.DeviceStatus.STATUS_IOS_INVALID, invalid.Status());
                    Assert.True(IOSDevice.NeedRebootDevice);
                    Assert.False(invalid.IsAvailable());
                }
                finally
                {
                    // The process is killed in finally, so it does not stay on its port after a
                    // failing assertion.
                    usbmux.Kill();
                }
            }
        }

        [Fact]
        public void ConnectsThroughTheBridge()
        {
            // Reuses the PhoneTests listener on the singleton DeviceConnector; the Close and
            // half-second pause in finally leave no session behind for the next test.
            var listener = new PhoneTests.Listener();
            DeviceConnector.Instance().Register(listener);
            try
            {
                DeviceConnector.Instance().Connect(IOSDevice.GetDevicesList(3).Single());
                Assert.Empty(listener.Errors);
                Assert.True(TestEnv.WaitFor(() => listener.Frames > 10, 20), "frames: " + listener.Frames);
                Assert.Equal((1280, 720), (listener.Width, listener.Height));
            }
            finally
            {
                DeviceConnector.Instance().Close();
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void BridgeEndsWhenItsClientLeavesWithoutData()
        {
            // The bridge is made for the listed device's ID, and Start returns the port it listens
            // on, above zero on success.
            var bridge = new IOSWSBridge(IOSDevice.GetDevicesList(3).Single().ID(), 1936, null);
            int port = bridge.Start(27100);
            Assert.True(port > 0);
            try
            {
                // A client connects and then leaves without sending any data.
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                Thread.Sleep(1000);
                // the bridge has closed its listening port once its one client is done
                Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", port));
            }
            finally
            {
                bridge.Stop();
            }
        }

        /// <summary>
        /// Each call names a fresh file, so no state carries over; with null JSON the file is not
        /// written, which the tests below treat as a new store.
        /// </summary>
        private static void Store(string json)
        {
            string file = Path.Combine(TestEnv.TempDir, "pnputil-" + Guid.NewGuid().ToString("N") + ".json");
            if (json != null) File.WriteAllText(file, json);
            Environment.SetEnvironmentVariable("PNPUTIL_STATE", file);
        }

        private const string AppleDriver = "{\"published\": \"oem1.inf\", \"original\": \"usbaapl64.inf\", \"provider\": \"Apple, Inc.\", \"class\": \"USB\", \"guid\": \"{36fc9e60-c465-11cf-8056-444553540000}\", \"version\": \"1\"}";
        /// <summary>
        /// The device's driver field, oem1.inf, matches the driver's published name, which ties the
        /// two entries together.
        /// </summary>
        private const string IPhone = "{\"id\": \"USB\\\\VID_05AC&PID_12A8\\\\1\", \"description\": \"Apple Mobile Device USB Composite Device\", \"class\": \"USB\", \"guid\": \"{36fc9e60-c465-11cf-8056-444553540000}\", \"manufacturer\": \"Apple, Inc.\", \"driver\": \"oem1.inf\", \"connected\": true}";

        [Fact]
        public void UsbStatusFollowsTheDriverStore()
        {
            // A new IOSDriverMgr reads the store after each Store call: a device with its driver
            // gives CONNECTED_OK, the driver alone gives NO_DEVICE_HAS_DRIVER, and neither gives
            // NO_DEVICE_NO_DRIVER.
            Store(null);   // a new store: libusb-win32 has taken the iPhone
            Assert.Equal(IPhoneUSBStatus.CONNECTED_ERR_DRIVER, new IOSDriverMgr().GetUSBStatus());
            Store("{\"drivers\": [" + AppleDriver + "], \"devices\": [" + IPhone + "]}");
            Assert.Equal(IPhoneUSBStatus.CONNECTED_OK, new IOSDriverMgr().GetUSBStatus());
            Store("{\"drivers\": [" + AppleDriver + "], \"devices\": []}");
            Assert.Equal(IPhoneUSBStatus.NO_DEVICE_HAS_DRIVER, new IOSDriverMgr().GetUSBStatus());
            Store("{\"drivers\": [], \"devices\": []}");
            Assert.Equal(IPhoneUSBStatus.NO_DEVICE_NO_DRIVER, new IOSDriverMgr().GetUSBStatus());
        }

        [Fact]
        public void FixAllReplacesLibusbWithTheAppleDriver()
        {
            Store(null);
            Assert.False(new IOSDriverMgr().DriverIsOk());
            // FixAll writes its change into the store file, since a manager made afterwards finds
            // usbaapl64.inf and reports CONNECTED_OK.
            Assert.True(new IOSDriverMgr().FixAll());
            var mgr = new IOSDriverMgr();
            Assert.True(mgr.DriverIsOk());
            Assert.Equal("usbaapl64.inf", mgr.FindAppleMobileDeviceDriver().Value.DriverInfName);
            Assert.Equal(IPhoneUSBStatus.CONNECTED_OK, mgr.GetUSBStatus());
        }
    }
}
