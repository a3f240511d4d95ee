/*
 * Lists DirectShow video input devices and works out the frame size of the camera whose friendly
 * name contains a fixed substring. FindAllDevices tags each device with its position in the
 * DirectShow list. FrameSize later passes that position to the OpenCV helper as the camera index.
 * GetPririrexCamSize tries several registry keys first and only enumerates and opens cameras when
 * none of them yields a size.
 */
using DirectShowLib;
using Microsoft.Win32;
using System;
using System.Drawing;

namespace welviza.driver
{
    class CameraDevice
    {
        /// <summary>
        /// Position of the device in the DirectShow array, used by FrameSize as the OpenCV camera
        /// index. Ids keep array positions even when null entries are skipped.
        /// </summary>
        public readonly int id;

        private readonly DsDevice device;

        public CameraDevice(int id, DsDevice device)
        {
            this.id = id;
            this.device = device;
        }

        public string Name()
        {
            return device.Name;
        }

        /// <summary>
        /// Matches on a substring of the friendly name, so FindPririrexCam returns the first
        /// matching device in enumeration order.
        /// </summary>
        public bool IsPririrexCam()
        {
            return device.Name.Contains("无他伴侣");
        }

        public Size FrameSize()
        {
            return opencv.OpenCV.GetCamSize(id);
        }

        public string Path()
        {
            return device.DevicePath;
        }

        public override string ToString()
        {
            return string.Format("CameraDevice(id={0}, name={1}, path={2}, classid={3})", id, Name(), Path(), device.ClassID);
        }

        public static System.Collections.Generic.List<CameraDevice> FindAllDevices()
        {
            var list = new System.Collections.Generic.List<CameraDevice>();

            // A null array ends the loop at once. Null slots are skipped while i still advances.
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            for (int i = 0; devices != null && i < devices.Length; ++i)
            {
                if (devices[i] == null)
                    continue;
                list.Add(new CameraDevice(i, devices[i]));
            }
            return list;
        }

        private static CameraDevice FindPririrexCam()
        {
            var devices = FindAllDevices();
            foreach (var device in devices)
            {
                if (device.IsPririrexCam())
                    return device;
            }
            return null;
        }

        public static Size? GetPririrexCamSize()
        {
            // Each probe reads the default value of a COM InprocServer32 key, and the first probe
            // that yields a size wins. The camera is only opened after all four probes return
            // null.
            Size? size = GetPririrexCamSizeFromRegistry(Registry.ClassesRoot, "WOW6432Node\\CLSID\\{B5FF52FC-7EBA-46A9-B43D-C8B225209701}\\InprocServer32");
            if (size.HasValue)
                return size;

            size = GetPririrexCamSizeFromRegistry(Registry.ClassesRoot, "CLSID\\{B5FF52FC-7EBA-46A9-B43D-C8B225209701}\\InprocServer32");
            if (size.HasValue)
                return size;

            size = GetPririrexCamSizeFromRegistry(Registry.ClassesRoot, "CLSID\\{27B05C2D-93DC-474A-A5DA-9BBA34CB2A9C}\\InprocServer32");
            if (size.HasValue)
                return size;

            size = GetPririrexCamSizeFromRegistry(Registry.LocalMachine, "SOFTWARE\\WOW6432Node\\Classes\\CLSID\\{B5FF52FC-7EBA-46A9-B43D-C8B225209701}\\InprocServer32");
            if (size.HasValue)
                return size;

            // find by video input devices
            var device = FindPririrexCam();
            if (device == null)
                return null;
            // This fallback can return Size.Empty (0x0) when the camera does not open, and
            // WTNative.Initialize treats that as an invalid size.
            return device.FrameSize();
        }

        private static Size? GetPririrexCamSizeFromRegistry(RegistryKey rootKey, string subkeystr)
        {
            using (var key = rootKey.OpenSubKey(subkeystr))
            {
                if (key != null)
                {
                    var v = key.GetValue("") as string;
                    WTLog.FileLine("GetPririrexCamSize from registry(" + subkeystr + "): " + v);
                    if (!string.IsNullOrEmpty(v))
                    {
                        // Only the text inside the server path decides the size. Because "720p" is
                        // checked first, a path containing both gives 1280x720, and a path with
                        // neither gives null.
                        if (v.Contains("720p"))
                            return new Size(1280, 720);
                        else if (v.Contains("1080p"))
                            return new Size(1920, 1080);
                    }
                }
            }
            return null;
        }
    }
}
