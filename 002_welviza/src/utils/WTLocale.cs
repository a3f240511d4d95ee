/*
 * Picks texts for the user's language. The language is the WTUtils.CONSOLE_LANG override when set,
 * otherwise it is derived from the current UI culture. Get chooses among ten versions of a text,
 * while T chooses only between Chinese and English. The many text methods are built on T. Because
 * the language is worked out anew on every call, a change to the override affects the next text
 * fetched.
 */
using System.Globalization;
using System.Windows.Forms;

namespace welviza.utils
{
    /// <summary>
    /// The texts the program shows, in Chinese and English, picked by the current language.
    /// </summary>
    public static class WTLocale
    {
        /// <summary>
        /// The language of the texts: WTUtils.CONSOLE_LANG when set, else the system's.
        /// </summary>
        public static string CurLang()
        {
            // Any non-empty override is taken as is, without checking that it is one of the codes
            // below. An unknown code such as "fr" then falls to the English default in Get and T.
            return string.IsNullOrEmpty(WTUtils.CONSOLE_LANG) ? SysLang() : WTUtils.CONSOLE_LANG;
        }

        /// <summary>
        /// The system's UI language as used by the web pages: zh, zh_tw, en, vn, jp, kr, ms, id,
        /// th or in.
        /// </summary>
        public static string SysLang()
        {
            var culture = CultureInfo.CurrentUICulture;
            // Switches on the two-letter ISO language code. The returned codes are not always ISO:
            // Vietnamese becomes vn, Japanese jp, Korean kr and Hindi in.
            switch (culture.TwoLetterISOLanguageName)
            {
                // Traditional Chinese is recognised by culture name: zh-TW, zh-HK or any zh-Hant…
                // name such as zh-Hant-TW gives zh_tw. Every other Chinese culture, for example
                // zh-CN or zh-MO, gives zh.
                case "zh": return culture.Name == "zh-TW" || culture.Name == "zh-HK" || culture.Name.StartsWith("zh-Hant") ? "zh_tw" : "zh";
                case "vi": return "vn";
                case "ja": return "jp";
                case "ko": return "kr";
                case "ms": return "ms";
                case "id": return "id";
                case "th": return "th";
                case "hi": return "in";
                // Any language not listed, English included, gives en.
                default: return "en";
            }
        }

        /// <summary>
        /// Picks the text of the current language; null or empty when that language has none.
        /// </summary>
        public static string Get(string zh, string zh_tw, string en, string vn, string jp, string kr, string ms, string id, string th, string _in)
        {
            // The default branch returns en for "en" and for any code not matched, so an
            // unexpected override still yields the English text.
            switch (CurLang())
            {
                case "zh": return zh;
                case "zh_tw": return zh_tw;
                case "vn": return vn;
                case "jp": return jp;
                case "kr": return kr;
                case "ms": return ms;
                case "id": return id;
                case "th": return th;
                case "in": return _in;
                // No fallback is applied when the chosen argument is null or empty; the caller
                // gets that value.
                default: return en;
            }
        }

        /// <summary>
        /// Chinese for zh and zh_tw, English for every other language.
        /// </summary>
        internal static string T(string zh, string en)
        {
            // StartsWith("zh") matches both zh and zh_tw, so Traditional Chinese users get the
            // same zh string. Every other code, including vn or jp, gets the English one.
            return CurLang().StartsWith("zh") ? zh : en;
        }

        /// <summary>
        /// Comes from the application's product name attribute and serves as the title of dialogs
        /// and message boxes.
        /// </summary>
        public static string ProductName() { return Application.ProductName; }
        /// <summary>
        /// Relative file names only; they are not resolved against any folder here.
        /// </summary>
        public static string IOSTutorialImgPath() { return "tutorial_ios.png"; }
        public static string AndroidTutorialImgPath() { return "tutorial_android.png"; }

        /// <summary>
        /// Each text below is a plain T pair read at call time, so it follows the current language
        /// and needs no set-up. To add a language to these texts, T itself would have to choose
        /// among more than two strings.
        /// </summary>
        public static string AfterFix() { return T("修复后", "After the fix"); }
        public static string AlreadyInstalled() { return T("已安装", "Installed"); }
        public static string AlreadyNewestVersion() { return T("当前已是最新版本", "This is the newest version"); }
        public static string CPUUsage() { return T("CPU 使用率", "CPU usage"); }
        public static string CPUUsageNormal() { return T("CPU 使用率正常", "The CPU usage is normal"); }
        public static string CPUUsageTooHigh() { return T("CPU 使用率过高，建议关闭非必要的软件，如杀毒软件、游戏、浏览器。", "The CPU usage is too high. Close the programs you don't need, such as antivirus, games and browsers."); }
        public static string CheckAgain() { return T("重新检测", "Check again"); }
        public static string CheckDllFilesLostHintMsg() { return T("程序文件缺失，请重新安装。", "Program files are missing. Please install the program again."); }
        public static string CheckItunesHintMsg() { return T("请安装或修复 iTunes（Apple Mobile Device Support）。", "Please install or repair iTunes (Apple Mobile Device Support)."); }
        public static string CheckItunesServerAvailable() { return T("Apple Mobile Device 服务", "Apple Mobile Device service"); }
        public static string ClickToView() { return T("点击查看", "Click to view"); }
        public static string Confirm() { return T("确定", "OK"); }
        public static string Connected() { return T("已连接", "Connected"); }
        public static string DeviceIsConnected() { return T("设备已连接", "Device connected"); }
        /// <summary>
        /// The DeviceStatus… methods give short state labels, while the WarnStatus… methods further
        /// down give full sentences telling the user what to do for the same states.
        /// </summary>
        public static string DeviceStatusNeedReboot() { return T("需要重启手机", "Restart the phone"); }
        public static string DeviceStatusNoPermission() { return T("无权限", "No permission"); }
        public static string DeviceStatusOffLine() { return T("离线", "Offline"); }
        public static string DeviceStatusUnauthorized() { return T("未授权", "Unauthorized"); }
        public static string DeviceStatusUnavailable() { return T("不可用", "Unavailable"); }
        public static string DeviceStatusUnknown() { return T("未知状态", "Unknown state"); }
        public static string Disconnected() { return T("未连接", "Not connected"); }
        public static string DriverError() { return T("驱动异常", "Driver error"); }
        public static string DriverIsOk() { return T("驱动正常", "The driver is fine"); }
        public static string EverythingIsOk() { return T("一切正常！", "Everything is fine!"); }
        public static string FPSHint() { return T("帧率：每秒显示的画面数。", "FPS: pictures shown per second."); }
        public static string FixDone() { return T("修复完成", "Fixed"); }
        public static string FixOneClick() { return T("一键修复", "Fix"); }
        public static string Fixing() { return T("正在修复...", "Fixing..."); }
        public static string GetUpdateInfoFailed() { return T("检查更新失败", "The update check failed"); }
        public static string IGotIt() { return T("我知道了", "Got it"); }
        public static string InitH264DecoderFailed() { return T("解码器初始化失败", "The decoder could not start"); }
        public static string InstallAMDS() { return T("安装服务", "Install the service"); }
        public static string IsChecking() { return T("正在检测...", "Checking..."); }
        public static string LiveAppResSettingTutorial() { return T("直播软件分辨率设置教程", "Resolution settings of live apps"); }
        public static string LoadPririrexNativeDllFailed() { return T("加载解码库失败，请重新安装。", "The decoder library could not be loaded. Please install the program again."); }
        public static string MainHintMsg() { return T("请确认手机端已打开并保持在前台。", "Make sure the phone app is open and in the foreground."); }
        public static string MemUsage() { return T("内存使用率", "Memory usage"); }
        public static string MemUsageNormal() { return T("内存使用率正常", "The memory usage is normal"); }
        public static string MemUsageTooHigh() { return T("内存使用率过高，建议关闭非必要的软件。", "The memory usage is too high. Close the programs you don't need."); }
        public static string NoMoreHint() { return T("不再提示", "Don't show again"); }
        public static string Normal() { return T("正常", "Normal"); }
        public static string NotInstalled() { return T("未安装", "Not installed"); }
        public static string OrRestartComputer() { return T("或重启电脑", "or restart the computer"); }
        public static string QualityHint() { return T("优化画质", "Optimize quality"); }
        public static string SelectDeviceHintMsg() { return T("请先选择设备", "Select a device first"); }
        public static string ServerNotRunning() { return T("服务未运行", "The service is not running"); }
        public static string SyncSuccessHintMsg() { return T("同步成功！手机画面已输出到虚拟摄像头。", "Synced! The phone's camera now feeds the virtual camera."); }
        public static string Unknown() { return T("未知", "Unknown"); }
        /// <summary>
        /// The resolution named in the sentence, 1920x1080, is written into both language versions
        /// and isn't derived from any setting.
        /// </summary>
        public static string Using1080pHintMsg() { return T("手机正在以 1080P 传输画面，请在直播软件中把摄像头分辨率设为 1920x1080。", "The phone sends 1080p. Set the camera resolution of your live app to 1920x1080."); }
        public static string WarnConnectFailed() { return T("连接失败", "Connection failed"); }
        public static string WarnNetDevConnectFailed() { return T("连接失败，请确认手机与电脑在同一网络，且 IP 地址正确。", "Connection failed. Make sure the phone and the computer are on the same network and the IP address is right."); }
        public static string WarnStatusAndroidNeedReboot() { return T("手机状态异常，请重启手机。", "The phone is in a bad state. Please restart it."); }
        public static string WarnStatusAndroidNoPerms() { return T("没有权限访问手机，请重新插拔数据线。", "No permission to reach the phone. Plug the cable in again."); }
        public static string WarnStatusAndroidOffLine() { return T("手机离线，请重新插拔数据线。", "The phone is offline. Plug the cable in again."); }
        public static string WarnStatusAndroidUnauthorized() { return T("请在手机上允许 USB 调试。", "Allow USB debugging on the phone."); }
        public static string WarnStatusAndroidUnknown() { return T("手机状态未知，请重新插拔数据线。", "The phone's state is unknown. Plug the cable in again."); }
        public static string WarnStatusIOSInvalid() { return T("iPhone 不可用，请解锁并信任此电脑，或重启手机。", "The iPhone is unavailable. Unlock it and trust this computer, or restart it."); }
        public static string WarnStatusUnknown() { return T("未知状态", "Unknown state"); }
        public static string WarnTcpForwardFailed() { return T("端口转发失败", "Port forwarding failed"); }
        public static string WarnUpgradeAppClient() { return T("手机端版本过低，请升级手机端。", "The phone app is too old. Please update it."); }
        /// <summary>
        /// WarnUpgradeAppClient and WarnUpgradePCClient differ in which side is named as too old:
        /// the phone app or this program.
        /// </summary>
        public static string WarnUpgradePCClient() { return T("电脑端版本过低，请升级电脑端。", "This program is too old. Please update it."); }
    }
}
