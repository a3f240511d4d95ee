/*
 * Declares a callback taking Android devices and a listener receiving device lists.
 */
using System.Collections.Generic;
using welviza.device;

namespace welviza
{
    internal delegate void AndroidDeviceCallback(List<AndroidDevice> devices);

    internal interface DeviceListener
    {
        void OnGetDeviceList(List<WTDevice> devices);
    }
}
