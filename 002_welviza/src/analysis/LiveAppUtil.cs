/*
 * Turns a running-process entry into a display name for the streaming, meeting or chat application
 * it belongs to. A fixed table keyed by executable name is checked first. Otherwise the process's
 * app name is tested against a few case-insensitive substrings and prefixes. Anything left
 * unmatched is reported as the executable name, with the app name added in parentheses when it
 * says more than the file name.
 */
using System;
using System.Collections.Generic;
using welviza.pc;

namespace welviza.analysis
{
    class LiveAppUtil
    {
        /// <summary>
        /// Keys must carry the ".exe" suffix and match case exactly, because the lookup uses the
        /// dictionary's default comparer after the suffix is appended; several executables can map
        /// to one display name.
        /// </summary>
        private static readonly Dictionary<string, string> LIVE_EXE_MAP = new Dictionary<string, string>() 
        {
            { "直播伴侣.exe", "抖音直播伴侣"},
            { "MediaSDK_Server.exe", "抖音直播伴侣"},
            { "obs64.exe", "OBS"},
            { "obs32.exe", "OBS"},
            { "pddobs.exe", "拼多多直播"},
            { "WeChat.exe", "微信"},
            { "livehime.exe", "哔哩哔哩直播姬"},
            { "bililive_browser.exe", "B站直播姬"},
            { "WeCam.exe", "WeCam"},
            { "iVCam.exe", "iVCam"},
            { "huajiaoobs64.exe", "花椒直播"},
            { "yyobs.exe", "YY直播"},
            { "HuyaClient.exe", "虎牙"},
            { "DyWebClient.exe", "斗鱼"},
            { "淘宝直播主播工作台.exe", "淘宝直播"},
            { "kwaiLive.exe", "快手直播伴侣"},
            { "FanXingBanZou.exe", "酷狗直播伴侣"},
            { "finderliveobs.exe", "视频号直播工具"},
            { "wemeetapp.exe", "腾讯会议"},
            { "QQ.exe", "QQ"},
            { "TIM.exe", "TIM"},
        };
        
        
        public static string GetLiveAppName(TaskItem p)
        {
            // A null or empty exe name yields "", which Statistic treats as "no app" and skips.
            if (string.IsNullOrEmpty(p.exeName)) return "";
            string exeName = p.exeName.Trim();
            // The suffix test is case-sensitive, so only a lowercase ".exe" counts as already
            // present.
            if (!exeName.EndsWith(".exe"))
            {
                exeName += ".exe";
            }
            if (LIVE_EXE_MAP.ContainsKey(exeName))
            {
                return LIVE_EXE_MAP[exeName];
            }
            string appName = p.GetAppName();
            if (string.IsNullOrEmpty(appName))
            {
                return exeName;
            }

            // The lowered copy gives case-insensitive matching for the Latin-script names; the
            // non-Latin title check just below uses appName as it is.
            string appNameLower = appName.ToLower();
            if (appNameLower.Contains("stripchat"))
            {
                return "Stripchat";
            }
            if (appNameLower.Contains("google chrome"))
            {
                return "Chrome";
            }
            if (appNameLower.Contains("microsoft edge"))
            {
                return "Edge";
            }

            if (appName.Contains("全民K歌"))
            {
                return "全民K歌";
            }
            if (appNameLower.StartsWith("huya"))
            {
                return "虎牙";
            }
            
            // Stream Master
            if (appNameLower.StartsWith("stream master"))
            {
                return "Stream Master";
            }
            
            // An app name ending in "exe" only repeats the file name, so the bare exe name is
            // returned; otherwise "foo.exe" with app name "Foo Studio" becomes "foo.exe(Foo
            // Studio)".
            if (appName.EndsWith("exe"))
            {
                return exeName;
            }
            return exeName + "(" + appName + ")";
        }

    }
}
