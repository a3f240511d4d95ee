/*
 * Defines the states reported for the PC driver and for a device, including connected but not in
 * developer mode.
 */
using System.Management;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace welviza.pc
{
    public enum PCDriverStatus
    {
        Installed,
        NotInstalled,
        Error
    }

    public enum PCDeviceStatus
    {
        Connected,
        Disconnected,
        /// <summary>
        /// 设备连接，但是不是开发者模式
        /// </summary>
        ConnectedButNotDevMode,
        Error,
        Unknown,
    }
}
