/*
 * Builds the JSON body for statistics uploads to a web form. Each instance holds request
 * credentials, a share token and the form column keys, and it turns local machine details plus
 * optional session statistics into one cell per key. DailyUpload and LaunchUpload start from
 * built-in keys and pass them through CreateFromConfig, where a server config entry may replace
 * any slot by index. Callers then use GetPostJson, which calls GetData and nests its serialized
 * result as a string. GetData also reads, and may write, registry values to keep a stable device
 * ID.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using welviza.device;
using welviza.driver;
using welviza.pc;
using welviza.utils;
using Application = System.Windows.Forms.Application;

namespace welviza.analysis
{
    class UploadStruct
    {
        /// <summary>
        /// These three are the only public fields, and this class never writes them into the JSON;
        /// only SHARE_TOKEN and the KEY_ values go into the body.
        /// </summary>
        public readonly string REFERER;

        public readonly string COOKIES;

        public readonly string X_CSRF_TOKEN;
        /// <summary>
        /// Placed in the outer object by GetPostJson as shareToken.
        /// </summary>
        private readonly string SHARE_TOKEN;
        /// <summary>
        /// Each KEY_ field is a form column identifier used as a property name in the object
        /// GetData builds. JObject.Add throws on a repeated name, so the keys within one instance
        /// must all differ.
        /// </summary>
        private readonly string KEY_DEVICE_ID;
        private readonly string KEY_APP_VERSION;
        private readonly string KEY_INSTALL_TIME;
        /// <summary>
        /// When this is empty, GetData skips the last-version cell entirely.
        /// </summary>
        private readonly string KEY_LAST_VERSION;

        private readonly string KEY_SYS_VERSION;// Windows10专业版
        private readonly string KEY_SYS_LANG;// 简体中文
        private readonly string KEY_SYS_COUNTRY;// 中国
        private readonly string KEY_COMPUTER_BRAND;// Dell Vostro(3681)
        private readonly string KEY_COMPUTER_SCREEN_SIZE;// 1920x1080
        private readonly string KEY_COMPUTER_RAM_GB;
        private readonly string KEY_COMPUTER_CPU_NAME;// Intel Core i3-10100 4核
        private readonly string KEY_COMPUTER_GPU_NAME;// "Intel(R) UHD Graphics 630"
        private readonly string KEY_RENDER_TYPE;// CPU
        private readonly string KEY_PHONE_TYPE;// iphone,android
        private readonly string KEY_PHONE_NAME;// iPhone 11 Pro
        private readonly string KEY_PHONE_CONNECT_TYPE;// USB,WiFi
        private readonly string KEY_AVERAGE_CONNECT_DURATION_MIN;// 10 单个用户单次连接时长(min)
        private readonly string KEY_LIVE_APPS;// snapchat,tiktok
        private readonly string KEY_PC_CAM_RESOLUTION; // 1920x1080
        private readonly string KEY_PHONE_CAM_RESOLUTION; // 1920x1080
        private readonly string KEY_AVERAGE_FPS; // 8
        private readonly string KEY_AVERAGE_CPU_USAGE; //0.30
        private readonly string KEY_AVERAGE_RAM_USAGE; //0.6

        /// <summary>
        /// Daily variant: fills every field key, including the last-version key, then defers to the
        /// daily_upload config entry if present.
        /// </summary>
        public static UploadStruct DailyUpload()
        {
            // 统计页面
            string refer = "https://forms.example/share/base/form/<DAILY_SHARE_TOKEN>";
            // 统计接口cookie
            string cookie = "<DAILY_COOKIES>";
            string csrfToken = "<DAILY_CSRF_TOKEN>";
            // Argument order follows the constructor: credentials, share token, then field keys
            // from device ID to RAM usage, with the last-version key last.
            UploadStruct luanch = new UploadStruct(refer, cookie, csrfToken,
                "<DAILY_SHARE_TOKEN>",
                "fldmo0sSKe",
                "fldARuqQRS",
                "fld08t70Kj",
                "flda5N1pVz",
                "fldqLlXdIM",
                "fldHzaqtFJ",
                "fldX3dNE6N",
                "fldDAnd6rd",
                "flduQED2WM",
                "fldSVDzCu6",
                "fldSpQkPea",
                "fldCIHbbmE",
                "fldmZiQJAj",
                "fld6vll4cn",
                "fldaWEuJv3",
                "fldQU4Awok",
                "fldYkUPZm5",
                "fldADG6IcR",
                "fldMr8b3iF",
                "fldVOHs5ec",
                "fld79b8B9l",
                "fldQnbySOt",
                "fld7b0DCU5");

            // If the config has no daily_upload entry, the built-in instance is returned
            // unchanged.
            return CreateFromConfig(VCamServerConfigMgr.Config().daily_upload, luanch);
        }

        /// <summary>
        /// Launch variant: same layout as DailyUpload, but the last-version key is String.Empty, so
        /// launch data carries no last-version cell unless the luanch_upload config supplies a key
        /// at index 26.
        /// </summary>
        public static UploadStruct LaunchUpload()
        {
            // 统计页面
            string Refer = "https://forms.example/share/base/form/<LAUNCH_SHARE_TOKEN>";
            // 统计接口cookie
            string Cookie = "<LAUNCH_COOKIES>";
            string ScrfToken = "<LAUNCH_CSRF_TOKEN>";
            UploadStruct luanch = new UploadStruct(Refer, Cookie, ScrfToken,
                "<LAUNCH_SHARE_TOKEN>",
                "fldwjCjowp",
                "fldORvply2",
                "fldSxWyjby",
                "fldsijCCRs",
                "fldZERbic8",
                "fldacSuSQL",
                "fld3cqRQcY",
                "fldISrMy2O",
                "fldWxCABCA",
                "fldEt9L3mg",
                "fldcL4vS37",
                "fldUBvzLhw",
                "fld0RuoK45",
                "fld1wupiLb",
                "fldozQCsnF",
                "fldetanato",
                "fldXVznyc3",
                "fldjljLrKX",
                "fldCIpJhP1",
                "fld0JKGcW6",
                "fldsyKkKu0",
                "fldgLUFhPp",
                String.Empty);

            return CreateFromConfig(VCamServerConfigMgr.Config().luanch_upload, luanch);
        }

        /// <summary>
        /// 从配置创建UploadStruct
        /// </summary>
        /// <param name="fromConfig">配置来源</param>
        /// <param name="def">兜底占位</param>
        /// <returns></returns>
        private static UploadStruct CreateFromConfig(UploadConfig fromConfig, UploadStruct def)
        {
            // A missing config keeps the built-in values, and def itself is returned rather than a
            // new instance.
            if (fromConfig == null)
            {
                return def;
            }

            // Indexes follow constructor parameter order, not field declaration order: 0-3 are
            // referer, cookies, CSRF token and share token, 4-25 are the field keys from device ID
            // to RAM usage, and 26 is the last-version key. Each slot is paired with the matching
            // built-in value, so reordering either list would silently shift keys into the wrong
            // columns.
            UploadStruct ret = new UploadStruct(
                fromConfig.GetKey(0, def.REFERER),
                fromConfig.GetKey(1, def.COOKIES),
                fromConfig.GetKey(2, def.X_CSRF_TOKEN),
                fromConfig.GetKey(3, def.SHARE_TOKEN),
                fromConfig.GetKey(4, def.KEY_DEVICE_ID),
                fromConfig.GetKey(5, def.KEY_APP_VERSION),
                fromConfig.GetKey(6, def.KEY_INSTALL_TIME),
                fromConfig.GetKey(7, def.KEY_SYS_VERSION),
                fromConfig.GetKey(8, def.KEY_SYS_LANG),
                fromConfig.GetKey(9, def.KEY_SYS_COUNTRY),
                fromConfig.GetKey(10, def.KEY_COMPUTER_BRAND),
                fromConfig.GetKey(11, def.KEY_COMPUTER_SCREEN_SIZE),
                fromConfig.GetKey(12, def.KEY_COMPUTER_RAM_GB),
                fromConfig.GetKey(13, def.KEY_COMPUTER_CPU_NAME),
                fromConfig.GetKey(14, def.KEY_COMPUTER_GPU_NAME),
                fromConfig.GetKey(15, def.KEY_RENDER_TYPE),
                fromConfig.GetKey(16, def.KEY_PHONE_TYPE),
                fromConfig.GetKey(17, def.KEY_PHONE_NAME),
                fromConfig.GetKey(18, def.KEY_PHONE_CONNECT_TYPE),
                fromConfig.GetKey(19, def.KEY_AVERAGE_CONNECT_DURATION_MIN),
                fromConfig.GetKey(20, def.KEY_LIVE_APPS),
                fromConfig.GetKey(21, def.KEY_PC_CAM_RESOLUTION),
                fromConfig.GetKey(22, def.KEY_PHONE_CAM_RESOLUTION),
                fromConfig.GetKey(23, def.KEY_AVERAGE_FPS),
                fromConfig.GetKey(24, def.KEY_AVERAGE_CPU_USAGE),
                fromConfig.GetKey(25, def.KEY_AVERAGE_RAM_USAGE),
                fromConfig.GetKey(26, def.KEY_LAST_VERSION)
            );
            return ret;
        }

        /// <summary>
        /// UploadStruct构造器
        /// </summary>
        /// <param name="referer"></param>
        /// <param name="cookies"></param>
        /// <param name="xCsrfToken"></param>
        /// <param name="shareToken"></param>
        /// <param name="kEY_DEVICE_ID"></param>
        /// <param name="kEY_APP_VERSION"></param>
        /// <param name="kEY_INSTALL_TIME"></param>
        /// <param name="kEY_SYS_VERSION"></param>
        /// <param name="kEY_SYS_LANG"></param>
        /// <param name="kEY_SYS_COUNTRY"></param>
        /// <param name="kEY_COMPUTER_BRAND"></param>
        /// <param name="kEY_COMPUTER_SCREEN_SIZE"></param>
        /// <param name="kEY_COMPUTER_RAM_GB"></param>
        /// <param name="kEY_COMPUTER_CPU_NAME"></param>
        /// <param name="kEY_COMPUTER_GPU_NAME"></param>
        /// <param name="kEY_RENDER_TYPE"></param>
        /// <param name="kEY_PHONE_TYPE"></param>
        /// <param name="kEY_PHONE_NAME"></param>
        /// <param name="kEY_PHONE_CONNECT_TYPE"></param>
        /// <param name="kEY_AVERAGE_CONNECT_DURATION_MIN"></param>
        /// <param name="kEY_LIVE_APPS"></param>
        /// <param name="kEY_PC_CAM_RESOLUTION"></param>
        /// <param name="kEY_PHONE_CAM_RESOLUTION"></param>
        /// <param name="kEY_AVERAGE_FPS"></param>
        /// <param name="kEY_AVERAGE_CPU_USAGE"></param>
        /// <param name="kEY_AVERAGE_RAM_USAGE"></param>
        private UploadStruct(string referer, string cookies, string xCsrfToken, string shareToken,
            string kEY_DEVICE_ID, 
            string kEY_APP_VERSION, 
            string kEY_INSTALL_TIME, 
            string kEY_SYS_VERSION, 
            string kEY_SYS_LANG,
            string kEY_SYS_COUNTRY, 
            string kEY_COMPUTER_BRAND, 
            string kEY_COMPUTER_SCREEN_SIZE, 
            string kEY_COMPUTER_RAM_GB, 
            string kEY_COMPUTER_CPU_NAME, 
            string kEY_COMPUTER_GPU_NAME,
            string kEY_RENDER_TYPE, 
            string kEY_PHONE_TYPE, 
            string kEY_PHONE_NAME, 
            string kEY_PHONE_CONNECT_TYPE, 
            string kEY_AVERAGE_CONNECT_DURATION_MIN,
            string kEY_LIVE_APPS, 
            string kEY_PC_CAM_RESOLUTION, 
            string kEY_PHONE_CAM_RESOLUTION, 
            string kEY_AVERAGE_FPS, 
            string kEY_AVERAGE_CPU_USAGE, 
            string kEY_AVERAGE_RAM_USAGE,
            string kEY_LAST_VERSION
            )
        {
            // Values are stored as given, without checks; the last-version key arrives as the
            // final parameter, which index 26 in CreateFromConfig depends on.
            REFERER = referer;
            COOKIES = cookies;
            X_CSRF_TOKEN = xCsrfToken;
            SHARE_TOKEN = shareToken;
            KEY_DEVICE_ID = kEY_DEVICE_ID;
            KEY_APP_VERSION = kEY_APP_VERSION;
            KEY_INSTALL_TIME = kEY_INSTALL_TIME;
            KEY_SYS_VERSION = kEY_SYS_VERSION;
            KEY_SYS_LANG = kEY_SYS_LANG;
            KEY_SYS_COUNTRY = kEY_SYS_COUNTRY;
            KEY_COMPUTER_BRAND = kEY_COMPUTER_BRAND;
            KEY_COMPUTER_SCREEN_SIZE = kEY_COMPUTER_SCREEN_SIZE;
            KEY_COMPUTER_RAM_GB = kEY_COMPUTER_RAM_GB;
            KEY_COMPUTER_CPU_NAME = kEY_COMPUTER_CPU_NAME;
            KEY_COMPUTER_GPU_NAME = kEY_COMPUTER_GPU_NAME;
            KEY_RENDER_TYPE = kEY_RENDER_TYPE;
            KEY_PHONE_TYPE = kEY_PHONE_TYPE;
            KEY_PHONE_NAME = kEY_PHONE_NAME;
            KEY_PHONE_CONNECT_TYPE = kEY_PHONE_CONNECT_TYPE;
            KEY_AVERAGE_CONNECT_DURATION_MIN = kEY_AVERAGE_CONNECT_DURATION_MIN;
            KEY_LIVE_APPS = kEY_LIVE_APPS;
            KEY_PC_CAM_RESOLUTION = kEY_PC_CAM_RESOLUTION;
            KEY_PHONE_CAM_RESOLUTION = kEY_PHONE_CAM_RESOLUTION;
            KEY_AVERAGE_FPS = kEY_AVERAGE_FPS;
            KEY_AVERAGE_CPU_USAGE = kEY_AVERAGE_CPU_USAGE;
            KEY_AVERAGE_RAM_USAGE = kEY_AVERAGE_RAM_USAGE;
            KEY_LAST_VERSION = kEY_LAST_VERSION;
        }

        /// <summary>
        /// Returns the request body with shareToken, data and preUploadEnable set to false. data is
        /// added as a string, so the field object is serialized twice and travels as escaped JSON
        /// text inside the outer object.
        /// </summary>
        public string GetPostJson(StatInfo uploadStatInfo)
        {
            string data = GetData(uploadStatInfo);
            JObject jsonObj = new JObject();
            jsonObj.Add("shareToken", SHARE_TOKEN);
            jsonObj.Add("data", data);
            jsonObj.Add("preUploadEnable", false);
            return jsonObj.ToString();
        }

        /// <summary>
        /// Builds one property per field key. Machine details are always attempted, session
        /// statistics are added only when uploadStatInfo is non-null, and AddText drops empty text
        /// values.
        /// </summary>
        private string GetData(StatInfo uploadStatInfo)
        {
            JObject o = new JObject();
            // DeviceId
            string machineGuid = RegUtils.ReadLocalMachine("SOFTWARE\\Microsoft\\Cryptography", "MachineGuid");
            // Device ID order: the machine-wide MachineGuid, else a per-user device_id, else a new
            // GUID saved to that per-user value so later reports reuse it.
            if (string.IsNullOrEmpty(machineGuid))
            {
                // 只用作standby的
                machineGuid = RegUtils.ReadCurrentUser("Software\\welviza", "device_id");
                if (string.IsNullOrEmpty(machineGuid))
                {
                    machineGuid = Guid.NewGuid().ToString();
                    RegUtils.WriteCurrentUser("Software\\welviza", "device_id", machineGuid);
                }
            }

            AddText(o, KEY_DEVICE_ID, machineGuid);
            // 版本
            AddText(o, KEY_APP_VERSION, Application.ProductVersion);
            // InstallTime
            long installTimeMs;
            // Install time is the UTC last-write time of install.log in milliseconds. If the file
            // is missing or reading it throws, the current time is used instead, so this cell is
            // always present.
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(WTUtils.AppInstalledFilePath("install.log"));
                installTimeMs = fileInfo.Exists ? WTUtils.TimeMs(fileInfo.LastWriteTimeUtc) : WTUtils.CurTimeMs();
            }
            catch (Exception e)
            {
                WTLog.e("install time parse error: " + e);
                installTimeMs = WTUtils.CurTimeMs();
            }

            // Sent as an integer cell (type 5), not as text.
            AddInt(o, KEY_INSTALL_TIME, installTimeMs);
            
            // 上个版本
            if (!string.IsNullOrEmpty(KEY_LAST_VERSION))
            {
                string lastVersion = RegUtils.ReadCurrentUser("Software\\welviza", "last_version");
                if (string.IsNullOrEmpty(lastVersion))
                {
                    lastVersion = "0.0";
                }

                AddText(o, KEY_LAST_VERSION, lastVersion);
            }

            // 系统版本
            // Windows10专业版
            ComputerInfo ci = ComputerInfo.Instance();
            // Removes every "Microsoft " substring, e.g. "Microsoft Windows 10 Pro" becomes
            // "Windows 10 Pro".
            string sysVersion = ci.os.Replace("Microsoft ", "");
            AddText(o, KEY_SYS_VERSION, sysVersion);

            // 语言
            AddText(o, KEY_SYS_LANG, WTLocale.SysLang());
            // 国家
            string sysCountry =  System.Globalization.RegionInfo.CurrentRegion.EnglishName;
            // Any region whose English name contains China is reported as just "China", so such
            // names collapse into one value.
            if (sysCountry.Contains("China"))
            {
                sysCountry = "China";
            }

            // After the country, brand is written as brand(name) and screen as widthxheight. RAM
            // is cast to long before becoming a float cell, so 15.8 GB is sent as 15.
            AddText(o, KEY_SYS_COUNTRY, sysCountry);
            // 电脑品牌+名称
            AddText(o, KEY_COMPUTER_BRAND, ci.brand + "(" + ci.name + ")");
            // 屏幕尺寸
            AddText(o, KEY_COMPUTER_SCREEN_SIZE, ci.screen_width + "x" + ci.screen_height);
            // 电脑内存
            AddFloat(o, KEY_COMPUTER_RAM_GB, (long)ci.cpu_mem_gb);
            // CPU
            AddText(o, KEY_COMPUTER_CPU_NAME, ci.cpu);
            // GPU
            AddText(o, KEY_COMPUTER_GPU_NAME, ci.gpu);
            // 720P
            string pcCamRes = WTNative.Is1080p() ? "1920x1080" : "1280x720";
            // Comes from WTNative.Is1080p: true gives 1920x1080, otherwise 1280x720.
            AddText(o, KEY_PC_CAM_RESOLUTION, pcCamRes);

            // Session cells are added only with a StatInfo. Connection duration is converted from
            // seconds to minutes by dividing by 60, e.g. 150 s becomes 2.5.
            if (uploadStatInfo != null)
            {
                // CPU or GPU
                AddText(o, KEY_RENDER_TYPE, uploadStatInfo.renderType);
                // iphone,android
                AddText(o, KEY_PHONE_TYPE, uploadStatInfo.phoneType);
                // iPhone 11 Pro
                AddText(o, KEY_PHONE_NAME, uploadStatInfo.phoneName);
                // USB,WiFi
                AddText(o, KEY_PHONE_CONNECT_TYPE, uploadStatInfo.connectionType);
                // 手机分辨率
                AddText(o, KEY_PHONE_CAM_RESOLUTION, uploadStatInfo.phoneCamRes);
                // 单个用户单次连接时长(min)
                AddFloat(o, KEY_AVERAGE_CONNECT_DURATION_MIN, uploadStatInfo.connectDurationS / 60f);

                AddText(o, KEY_LIVE_APPS, uploadStatInfo.liveApps);

                AddFloat(o, KEY_AVERAGE_FPS, uploadStatInfo.averageFPS);

                AddFloat(o, KEY_AVERAGE_CPU_USAGE, uploadStatInfo.averageCPUUsage);

                AddFloat(o, KEY_AVERAGE_RAM_USAGE, uploadStatInfo.averageMemoryUsage);
            }
            else
            {
                // Without a StatInfo, the phone type is the only session-related cell, taken as
                // iphone or android from DeviceManager.UserPerIsIOS.
                AddText(o, KEY_PHONE_TYPE, DeviceManager.UserPerIsIOS() ? "iphone" : "android");
            }
            return o.ToString();
        }

        /// <summary>
        /// Writes a text cell as {type: 1, value: [{type: "text", text: value}]}. Null or empty
        /// values add nothing, so the key is simply absent.
        /// </summary>
        private static void AddText(JObject o, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            JObject row = new JObject();
            row.Add("type", 1);
            JArray rowVal = new JArray();
            JObject item = new JObject();
            item.Add("type", "text");
            item.Add("text", value);
            rowVal.Add(item);
            row.Add("value", rowVal);
            o.Add(key, row);
        }

        /// <summary>
        /// Numeric cells carry the value directly, unlike text cells; AddInt uses type 5 and is
        /// called here only for the install time.
        /// </summary>
        private static void AddInt(JObject o, string key, long value)
        {
            JObject row = new JObject();
            row.Add("type", 5);
            row.Add("value", value);
            o.Add(key, row);
        }

        /// <summary>
        /// Used for RAM, duration, FPS, CPU usage and RAM usage. Unlike AddText, it always writes,
        /// even for a zero value.
        /// </summary>
        private static void AddFloat(JObject o, string key, float value)
        {
            JObject row = new JObject();
            row.Add("type", 2); // 数值类型是 2
            row.Add("value", value);
            o.Add(key, row);
        }
    }
}
