/*
 * Collects per-session streaming statistics into one StatInfo record, mirrored to a JSON file in
 * the app data folder, and later uploads them. OnConnectting is called per displayed frame: a new
 * session ID resets the counters and records device fields, and frame-count milestones refresh the
 * duration and running averages and, once per session, the list of applications using the camera.
 * Each of these changes is written straight to the file through Update. Send works on a background
 * task: it reads and deletes the file, posts a daily record when the date changed or a newer
 * install is flagged, and posts a launch record every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using welviza.pc;
using welviza.utils;
using Formatting = Newtonsoft.Json.Formatting;

namespace welviza.analysis
{
    /// <summary>
    /// Plain record of one session's statistics, persisted whole through the WTUtils JSON helpers;
    /// string fields stay null until the matching step fills them.
    /// </summary>
    class StatInfo
    {
        public string renderType = null;  // 渲染方式
        public string phoneType = null;   // android or iphone or network androidx
        public string phoneName = null;     // 手机型号(usb 才支持)
        public string phoneCamRes = null;   // 手机推送分辨率
        public long connectDurationS = 0; // 连接时长
        public string connectionType = null;  // 连接方式：usb or wifi
        /// <summary>
        /// Filled as a sorted, de-duplicated, comma-joined list of display names, e.g. "A,B".
        /// </summary>
        public string liveApps = null;    // 使用的直播应用,多个应用逗号分隔
        /// <summary>
        /// These three are running means of samples taken every 301 frames, not of every frame.
        /// </summary>
        public float averageFPS = 0;        // 平均显示FPS
        public float averageCPUUsage = 0;   // 平均CPU占用
        public float averageMemoryUsage = 0; // 平均内存占用
    }

    class Statistic
    {
        private const string STAT_FILE = "statistic.json";
        /// <summary>
        /// Lazily loaded cache shared by all static methods; once loaded, later calls return the
        /// same object instead of re-reading the file.
        /// </summary>
        private static StatInfo _statInfo = null;
        /// <summary>
        /// Starting at -1 makes the first OnConnectting call begin a session, unless sessionID is
        /// itself -1.
        /// </summary>
        private static int lastSessionID = -1;
        private static int frameCount = 0;
        /// <summary>
        /// Holds a wall-clock reading in milliseconds taken at session start, not a frame
        /// timestamp; connectDurationS is measured from it.
        /// </summary>
        private static long startPts = 0;

        /// <summary>
        /// Sums and sample counts for the running averages. The counts are incremented before each
        /// division, so they are at least 1 when used.
        /// </summary>
        private static double totalFPS = 0;
        private static double fpsCount = 0;
        private static double totalCPUUsage = 0;
        private static double cpuUsageCount = 0;
        private static double totalMemoryUsage = 0;
        private static double memoryUsageCount = 0;

        public static StatInfo GetStatInfo()
        {
            if (_statInfo == null)
            {
                var statInfoFile = WTUtils.AppDataFile(STAT_FILE);
                _statInfo = WTUtils.FromJson<StatInfo>(FileUtils.ReadText(statInfoFile));
                // When the file yields no StatInfo, an empty record is used and is written out on
                // the next Update.
                if (_statInfo == null)
                {
                    _statInfo = new StatInfo();
                }
            }

            return _statInfo;
        }

        /// <summary>
        /// 更新统计数据
        /// </summary>
        private static void Update()
        {
            StatInfo statInfo = GetStatInfo();
            if (statInfo == null) return;
            // Uses the same lock object as SendInternal, so a rewrite cannot interleave with the
            // read-and-delete done before uploading.
            lock (STAT_FILE)
            {
                string jsonFile = WTUtils.AppDataFile(STAT_FILE);
                // The whole record is rewritten each time, so the file always holds the latest
                // in-memory values.
                string json = WTUtils.ToJson(statInfo);
                FileUtils.WriteText(jsonFile, json);
            }
        }

        /// <summary>
        /// 连接开始
        /// </summary>
        private static void OnConnectStart()
        {
            StatInfo statInfo = GetStatInfo();
            // Any render type other than CPU is recorded as "opengl".
            statInfo.renderType = (Settings.GetRenderType() == RenderType.CPU ? "cpu" : "opengl");
            var device = ConnectStatus.connectDevice;
            if (device != null)
            {
                // For network devices the platform comes from the user's stored preference, not
                // from the device, and phoneName stays empty.
                bool isPerIos = DeviceManager.UserPerIsIOS();
                string phoneType = "unknown";
                string phoneName = "";
                if (device.IsNetwork())
                {
                    phoneType = $"network-{(isPerIos ? "iphone" : "android")}";
                }
                else
                {
                    if (device.IsAndroid())
                    {
                        phoneType = "android";
                    } else if (device.IsIOS())
                    {
                        phoneType = "iphone";
                    }
                    phoneName = device.devInfo.device;
                }
                
                statInfo.phoneType = phoneType;
                statInfo.phoneName = phoneName;
                // Every non-USB connection is labelled "wifi", network devices included.
                statInfo.connectionType = device.IsUsbConnect() ? "usb" : "wifi";
            }
            // Written even when no device is set; e.g. width 1280 and height 720 give "1280x720".
            statInfo.phoneCamRes = ConnectStatus.width + "x" + ConnectStatus.height;
            Update();
        }

        /// <summary>
        /// 视频传输中
        /// </summary>
        public static void OnConnectting()
        {
            //计算显示的平均FPS
            if (lastSessionID != ConnectStatus.sessionID)
            {
                // A changed session ID clears every counter before the device is recorded, so
                // figures from two sessions never mix.
                frameCount = 0;
                startPts = WTUtils.CurTimeMs();
                lastSessionID = ConnectStatus.sessionID;
                totalFPS = 0;
                fpsCount = 0;
                totalCPUUsage = 0;
                cpuUsageCount = 0;
                totalMemoryUsage = 0;
                memoryUsageCount = 0;
                OnConnectStart();
                
            }
            // The first frame of a session makes frameCount 1, so the milestones fall on frames
            // 301, 602, …, 1200, 2400, … and 9000.
            frameCount++;

            if (frameCount % 1200 == 0)
            {
                // Stored in seconds from two CurTimeMs readings, updated every 1200 frames
                // (about 40 s at 30 fps).
                GetStatInfo().connectDurationS = (WTUtils.CurTimeMs() - startPts) / 1000;
                Update();
            }

            if (frameCount % 301 == 0)
            {
                // One sample of display FPS, CPU and RAM is taken every 301 frames (about 10 s at
                // 30 fps); e.g. FPS samples 28, 30 and 32 give averageFPS 30.
                totalFPS += ConnectStatus.averageDisplayFPS;
                fpsCount++;
                totalCPUUsage += ConnectStatus.cpuUsage;
                cpuUsageCount++;
                totalMemoryUsage += ConnectStatus.ramUsage;
                memoryUsageCount++;

                var stat = GetStatInfo();
                stat.averageFPS = (float)(totalFPS / fpsCount);
                stat.averageCPUUsage = (float)(totalCPUUsage / cpuUsageCount);
                stat.averageMemoryUsage = (float)(totalMemoryUsage / memoryUsageCount);
                Update();
            }
            
            // Runs once per session, at frame 9000 (about 5 minutes at 30 fps). The slow process
            // scan runs on another task so the frame path isn't blocked.
            if (frameCount == 9000)
            {
                // 读取正在跑的程序
                WTUtils.RunAsync(() =>
                {
                    WTLog.FileLine("start search apps while using pririrex cam");
                    var tasks = TaskList.FindUsingPririrexAppsSlow();
                    // De-duplicated by display name, since several executables share one name, and
                    // sorted so the stored string doesn't depend on process order.
                    var apps = new List<string>();
                    foreach (var taskItem in tasks)
                    {
                        var app = LiveAppUtil.GetLiveAppName(taskItem);
                        if (!string.IsNullOrEmpty(app) && !apps.Contains(app))
                        {
                            apps.Add(app);
                        }
                    }
                    apps.Sort();
                    var ret = string.Join(",", apps);
                    WTLog.FileLine("find apps using pririrex: " + ret);
                    // An empty result leaves any earlier liveApps value untouched.
                    if (!string.IsNullOrEmpty(ret))
                    {
                        var stat = GetStatInfo();
                        stat.liveApps = ret;
                        Update();
                    }
                });
            }
        }

        /// <summary>
        /// Returns at once; any exception from the upload path is only logged.
        /// </summary>
        public static void Send()
        {
            WTUtils.RunAsync(() =>
            {
                WTLog.FileLine("start send analysis data");
                try
                {
                    SendInternal();
                }
                catch (Exception e)
                {
                    WTLog.FileLine("send analysis data failed: " + e);
                }
            });
        }

        private static void SendInternal()
        {
            StatInfo readInfo;
            // The file is deleted right after it is read, so each saved record is handed to at
            // most one Send call.
            lock (STAT_FILE)
            {
                var statinfoFile = WTUtils.AppDataFile(STAT_FILE);
                string jsonStr = FileUtils.ReadText(statinfoFile);
                // Empty or missing content passes a null StatInfo on to both uploads.
                readInfo = string.IsNullOrEmpty(jsonStr) ? null : WTUtils.FromJson<StatInfo>(jsonStr);
                
                File.Delete(statinfoFile);
            }

            // Compares yyyy-MM-dd strings, so the daily record goes out at most once per local
            // calendar day, provided that upload succeeds.
            var lastUpload = Settings.RecentUploadDate;
            var nowDate = DateTime.Now.ToString("yyyy-MM-dd");
            var needUpload = lastUpload != nowDate;
            var install_flag = RegUtils.ReadPririrex("install_flag");
            var lastVersion = RegUtils.ReadPririrex("last_version");

            // 如果是新安装的，忽略时间，强制提交一次
            if ("true" == install_flag)
            {
                // The flag is cleared as soon as it is seen, so it forces at most one upload, and
                // only when last_version is empty or a lower version than the running one.
                RegUtils.WritePririrex("install_flag", "false");
                Version last;
                // Parseable versions compare numerically: a last_version of "1.9" is below
                // "1.10.0", although an ordinal string comparison would rank "1.9" higher. Only
                // unparseable values fall back to string order.
                if (string.IsNullOrEmpty(lastVersion) || (Version.TryParse(lastVersion, out last)
                    ? last < new Version(System.Windows.Forms.Application.ProductVersion)
                    : lastVersion.CompareTo(System.Windows.Forms.Application.ProductVersion) < 0))
                {
                    WTLog.FileLine("new version installed, need upload");
                    needUpload = true;
                }
            }

            if (needUpload)
            {
                const string TAG = "daily";
                var dataStruct = UploadStruct.DailyUpload();
                // RecentUploadDate advances only on success, so a failed daily upload is tried
                // again on the next Send.
                if (Upload(TAG, dataStruct, readInfo))
                {
                    Settings.RecentUploadDate = nowDate;
                }
                
                var dailyUploadConfig = VCamServerConfigMgr.Config().daily_upload;
                if (dailyUploadConfig != null && !string.IsNullOrEmpty(dailyUploadConfig.hithash))
                {
                    var hashUrl = dailyUploadConfig.hithash;
                    // The hit-hash URL is requested on a separate task whether or not the upload
                    // succeeded.
                    WTUtils.RunAsync(() =>
                    {
                        HttpUtils.HttpGet(hashUrl);
                        WTLog.FileLine("daily send hit hash");
                    
                    });
                }
            }

            const string TAG_LAUNCH = "launch";
            var launchStruct = UploadStruct.LaunchUpload();
            // The launch record is sent on every call, and its result is ignored.
            Upload( TAG_LAUNCH, launchStruct, readInfo);
            
            var launchUploadConfig = VCamServerConfigMgr.Config().luanch_upload;
            if (launchUploadConfig != null && !string.IsNullOrEmpty(launchUploadConfig.hithash))
            {
                var hashUrl = launchUploadConfig.hithash;
                WTUtils.RunAsync(() =>
                {
                    HttpUtils.HttpGet(hashUrl);
                    WTLog.FileLine("launch send hit hash");
                    
                });
            }
        }
        
        /// <summary>
        /// Returns true only when the response parses and its "code" is 0. Network failures, a
        /// non-JSON body and a missing "code" (GetValue returns null, so ToObject throws) all end
        /// in the catch and return false.
        /// </summary>
        private static bool Upload(string tag, UploadStruct dataStruct, StatInfo statinfo)
        {
            string json = dataStruct.GetPostJson(statinfo);
            if (Settings.DebugMode)
            {
                WTLog.i("send " + tag + " analysis data: " + json);
                // Logs only whether a cookie is present, never its value.
                WTLog.i("upload cookie set: " + !string.IsNullOrEmpty(dataStruct.COOKIES));
            }
                
            byte[] requestBytes = Encoding.UTF8.GetBytes(json);

            var request =
                (HttpWebRequest)HttpWebRequest.Create(
                    "https://stats.example/space/api/bitable/share/content");
            request.Method = "POST";
            request.ContentType = "application/json";
            // The length comes from the UTF-8 bytes rather than the string, so multi-byte
            // characters are counted correctly.
            request.ContentLength = requestBytes.Length;
            request.Referer = dataStruct.REFERER;
            request.UserAgent =
                    "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/1122.0.0.0 Safari/537.36";

            // Cookie and CSRF token come from the UploadStruct, so each tag carries its own
            // credentials.
            request.Headers.Add("Cookie", dataStruct.COOKIES);
            request.Headers.Add("X-Csrftoken", dataStruct.X_CSRF_TOKEN);

            try
            {
                //发送请求
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(requestBytes, 0, requestBytes.Length);
                }

                //读取响应
                //获取响应体
                string responseText;
                // GetResponse throws a WebException for a non-success HTTP status, and the catch
                // below turns that into false.
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    responseText = reader.ReadToEnd();
                }

                JObject jsonObj = JObject.Parse(responseText);
                if (jsonObj == null)
                {
                    WTLog.FileLine("parse response json failed");
                    return false;
                }

                if (jsonObj.GetValue("code").ToObject<int>() != 0)
                {
                    WTLog.FileLine("send " + tag + " analysis data failed: " + jsonObj);
                    return false;
                }
             
            }
            catch (Exception e)
            {
                WTLog.FileLine("send " + tag + " analysis data failed: " + e);
                return false;
            }
            WTLog.FileLine("send " + tag + " analysis data success");
            return true;
        }
    }
}
