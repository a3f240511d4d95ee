/*
 * Checks the text parsers on fixed input, with no device or process involved: adb device lines
 * become AndroidDevice entries with a status each, pnputil output in two label layouts becomes
 * driver and device entries, and model ids map to names.
 */
using System.Linq;
using ePnpGui.Utils;
using welviza.utils;
using Xunit;
using Status = welviza.DeviceInfo.DeviceStatus;

namespace welviza.Tests
{
    public class DeviceAccessTests
    {
        [Fact]
        public void AdbDeviceLinesMapToStates()
        {
            // One line per state word: the first token is the ID and the next word picks the
            // status. The long no permissions line still maps, recovery means a reboot is needed
            // and host is unknown, while the header and the trailing blank line give no entry.
            string output = "List of devices attached\n"
                + "R58M123 device usb:1-1 product:beyond1 model:SM_G973F device:beyond1 transport_id:1\n"
                + "OFF1 offline transport_id:2\n"
                + "UNA1 unauthorized usb:1-2 transport_id:3\n"
                + "NOP1 no permissions (user in plugdev group; are your udev rules wrong?); see [http://developer.android.com/tools/device.html] usb:1-3 transport_id:4\n"
                + "REC1 recovery usb:1-4 model:Pixel_7 transport_id:5\n"
                + "ODD1 host transport_id:6\n\n";
            var devices = AndroidDevice.ParseDevices(output);
            Assert.Equal(new[] { "R58M123", "OFF1", "UNA1", "NOP1", "REC1", "ODD1" }, devices.Select(d => d.ID()));
            Assert.Equal(new[] { Status.STATUS_ANDROID_ONLINE, Status.STATUS_ANDROID_OFFLINE, Status.STATUS_ANDROID_UNAUTHORIZED,
                Status.STATUS_ANDROID_NO_PERMISSIONS, Status.STATUS_ANDROID_NEED_REBOOT, Status.STATUS_ANDROID_UNKNOWN }, devices.Select(d => d.Status()).ToArray());
            // The name comes from the model field with its underscores turned to spaces; without a
            // model field, the ID stands as the name.
            Assert.Equal("SM G973F", devices[0].devInfo.device);
            Assert.Equal("OFF1", devices[1].devInfo.device);
            // The online device is available and the unauthorized one is not.
            Assert.True(devices[0].IsAvailable());
            Assert.False(devices[2].IsAvailable());
            // A daemon start message ahead of the header still yields an empty list.
            Assert.Empty(AndroidDevice.ParseDevices("* daemon started successfully\nList of devices attached\n\n"));
        }

        [Fact]
        public void PnputilDriverBlocksParse()
        {
            // Blocks are split by blank lines and their labels are padded to different widths; the
            // second block lacks several fields yet still parses, all in CRLF text.
            string win10 = "Microsoft PnP Utility\r\n\r\n"
                + "Published Name:     oem3.inf\r\nOriginal Name:      usbaapl64.inf\r\nProvider Name:      Apple, Inc.\r\n"
                + "Class Name:         USB\r\nClass GUID:         {36fc9e60-c465-11cf-8056-444553540000}\r\n"
                + "Driver Version:     05/19/2017 6.0.9999.69\r\nSigner Name:        Microsoft Windows Hardware Compatibility Publisher\r\n\r\n"
                + "Published Name:     oem7.inf\r\nOriginal Name:      libusb_device.inf\r\nProvider Name:      libusb-win32\r\n"
                + "Class Name:         libusb-win32 devices\r\n";
            var entries = PnpUtil.ParseDriverEntries(win10);
            Assert.Equal(2, entries.Count);
            Assert.Equal("oem3.inf", entries[0].DriverPublishedName);
            Assert.Equal("usbaapl64.inf", entries[0].DriverInfName);
            Assert.Equal("Apple, Inc.", entries[0].DriverPkgProvider);
            Assert.Equal("USB", entries[0].DriverClass);
            Assert.Equal("05/19/2017 6.0.9999.69", entries[0].DriverVersion);
            Assert.Equal("libusb-win32 devices", entries[1].DriverClass);

            // The older layout uses other labels, with a space before the colon and LF line ends,
            // and they fill the same fields.
            string legacy = "Microsoft PnP Utility\n\nPublished name :            oem0.inf\nDriver package provider :   Google, Inc.\n"
                + "Class :                     Android Device\nDriver version and date :   08/28/2014 11.0.0.0\n";
            var old = PnpUtil.ParseDriverEntries(legacy).Single();
            Assert.Equal("oem0.inf", old.DriverPublishedName);
            Assert.Equal("Google, Inc.", old.DriverPkgProvider);
            Assert.Equal("Android Device", old.DriverClass);

            string devices = "Microsoft PnP Utility\r\n\r\nInstance ID:                USB\\VID_05AC&PID_12A8\\1\r\n"
                + "Device Description:         Apple Mobile Device USB Composite Device\r\nClass Name:                 USB\r\n"
                + "Class GUID:                 {36fc9e60-c465-11cf-8056-444553540000}\r\nManufacturer Name:          Apple, Inc.\r\n"
                + "Status:                     Started\r\nDriver Name:                oem3.inf\r\n\r\n";
            // Device blocks carry the published name of their driver in the Driver Name field.
            var device = welviza.pc.WTPnpUtil.ParseDeviceEntries(devices).Single();
            Assert.Equal("oem3.inf", device.DriverName);
        }

        [Fact]
        public void ModelIdsGiveNamesAndUnknownOnesStay()
        {
            Assert.Equal("iPhone 13", IOSProductType.getDeviceName("iPhone14,5"));
            // An unknown model id comes back unchanged, and null gives null.
            Assert.Equal("iPhone99,9", IOSProductType.getDeviceName("iPhone99,9"));
            Assert.Null(IOSProductType.getDeviceName(null));
        }
    }
}
