/*
 * Declares the callback for an add button on a broadcast item view and a listener that receives
 * the updated list of scanned network devices.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using welviza.device.ios;
using welviza.driver;
using welviza.pc;

/****************************************************************
 * 共享逻辑
 ****************************************************************/
namespace welviza
{
    internal delegate void AddButtnClickCallback(NetworkDeviceBroadcastItemView item);

    internal interface IDeviceScanListener
    {
        void OnScannedDeviceUpdate(List<NetworkDevice> devices);
    }
}
