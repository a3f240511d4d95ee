// Stand-in for DirectShowLib, which is not served as a package: lists the machine's video input
// devices (the /dev/video* nodes with their names from sysfs where there is no DirectShow).
using System;
using System.Collections.Generic;
using System.IO;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        public Guid ClassID { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            var devices = new List<DsDevice>();
            if (category == FilterCategory.VideoInputDevice && Directory.Exists("/sys/class/video4linux"))
            {
                foreach (var dir in Directory.GetDirectories("/sys/class/video4linux"))
                {
                    string nameFile = Path.Combine(dir, "name");
                    devices.Add(new DsDevice
                    {
                        Name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : Path.GetFileName(dir),
                        DevicePath = "/dev/" + Path.GetFileName(dir),
                        ClassID = category,
                    });
                }
            }
            return devices.ToArray();
        }
    }
}
