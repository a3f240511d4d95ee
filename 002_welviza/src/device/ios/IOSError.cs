using System.Windows.Forms;
using welviza.device.ios;
using welviza.driver;
using welviza.pc;

namespace welviza.device.ios
{
    /// <summary>
    /// 隧道连接失败的错误码
    /// </summary>
    public enum IOSError
    {
        /// <summary>
        /// Zero means the tunnel connected without error.
        /// </summary>
        SUCCESS = 0,
        /// <summary>
        /// 连接中断
        /// </summary>
        CONNECTION_BROKEN = 1,
        /// <summary>
        /// 隧道通信时发生异常，可能使设备已被拔出
        /// </summary>
        CRASH_ERROR = 2,
    }
}
