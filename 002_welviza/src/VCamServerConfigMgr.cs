/*
 * Supplies a ServerConfig that comes first from a JSON file on disk (the app-data copy, else the
 * installed one) and later from a single background fetch. A successful fetch is written back to
 * app data and replaces the in-memory config. Obtain either answers at once, if the fetch has
 * finished, or stores its callback and starts Load. Load's background task then sets the loaded
 * flag and invokes the stored callback. The flag and the callback are read and written under a
 * lock on FILENAME.
 */
using System;
using System.IO;
using System.Windows.Forms;
using welviza.utils;

namespace welviza
{
    public class VCamServerConfigMgr
    {
        private static readonly string FILENAME = "server_config.json";
        /// <summary>
        /// __loadedFlag marks that the fetch was started; __serverIsLoaded marks that it finished,
        /// whether or not parsing succeeded.
        /// </summary>
        private static bool __serverIsLoaded = false;
        private static bool __loadedFlag = false;
        private static ServerConfig __curConfig = null;
        private static System.Action<ServerConfig> __callback;

        /// <summary>
        /// A callback given after the fetch finishes runs synchronously on the caller's thread.
        /// Otherwise it is stored, replacing any earlier stored one, and later runs on the
        /// background thread.
        /// </summary>
        public static void Obtain(System.Action<ServerConfig> callback)
        {
            // Shares the lock with the end of the fetch, so a callback is either stored before
            // the fetch reads it or sees the loaded flag.
            lock (FILENAME)
            {
                if (__serverIsLoaded)
                {
                    if (callback != null)
                        callback(Config());
                }
                else
                {
                    __callback = callback;
                    Load();
                }
            }
        }

        public static bool IsServerLoaded()
        {
            return __serverIsLoaded;
        }

        /// <summary>
        /// Starts the fetch at most once. Calling Config first makes the on-disk config available
        /// while the request is in flight.
        /// </summary>
        public static void Load()
        {
            if (__loadedFlag)
                return;
            __loadedFlag = true;
            
            Config();
            
            WTUtils.RunAsync(() =>
            {
                var url = "https://res-release.configs.example/json/vcam_pc.json";
                if (WTUtils.IS_CONSOLE_MODE)
                {
                    url = "https://res-release.configs.example/json/vcam_pc_test.json";
                }
                var str = HttpUtils.HttpGet(url);
                WTLog.FileLine($"get server config data: \n{str}");
                var config = WTUtils.FromJson<ServerConfig>(str);
                // Only a response that parses is saved and adopted. On failure the earlier config
                // stays, but the fetch is still marked loaded.
                if (config != null) {
                    FileUtils.WriteText(WriteFilePath(), str);
                    __curConfig = config;
                }

                System.Action<ServerConfig> loadedCallback;
                lock (FILENAME)
                {
                    __serverIsLoaded = true;
                    loadedCallback = __callback;
                }
                // The callback is invoked outside the lock with the current config, so it can call
                // Obtain without blocking.
                loadedCallback?.Invoke(Config());
            });
        }

        /// <summary>
        /// Reads prefer the app-data copy and fall back to the installed file; writes always go to
        /// app data.
        /// </summary>
        private static string ReadFilePath()
        {
            var path = WTUtils.AppDataFile(FILENAME);
            if (!File.Exists(path))
            {
                path = WTUtils.AppInstalledFilePath(FILENAME);
            }
            return path;
        }

        private static string WriteFilePath()
        {
            return WTUtils.AppDataFile(FILENAME);
        }

        /// <summary>
        /// Loads lazily and never returns null: if parsing yields nothing, an empty ServerConfig is
        /// cached instead.
        /// </summary>
        public static ServerConfig Config()
        {
            if (__curConfig == null)
            {
                __curConfig = WTUtils.FromJson<ServerConfig>(FileUtils.ReadText(ReadFilePath()));
                if (__curConfig == null)
                {
                    __curConfig = new ServerConfig();
                }
            }

            return __curConfig;
        }
    }

    public class ServerConfig
    {
        public ADPosition adpos;
        public string[] live_app_map;
        public LangString resolution_tutorial_urls;
        public UploadConfig daily_upload;
        public UploadConfig luanch_upload;
        public bool allow_drop_frame = true;

        /// <summary>
        /// live_app_map is read as flat pairs: even indices are prefixes, and the following odd
        /// index is the name returned. The first matching prefix wins. Example: with ["abc",
        /// "Name"], "abc64.exe" yields "Name".
        /// </summary>
        public string GetLiveAppNameMatchStart(string exeName)
        {
            if (live_app_map == null || live_app_map.Length == 0)
                return null;
            
            for (int i = 0; i < live_app_map.Length; i += 2)
            {
                if (exeName.StartsWith(live_app_map[i]))
                    return live_app_map[i+1];
            }

            return null;
        }

        /// <summary>
        /// def is passed to Get and is also returned when that lookup gives null or empty.
        /// </summary>
        public string GetResolutionTutorialUrl(string def)
        {
            var url = resolution_tutorial_urls?.Get(def);
            if (string.IsNullOrEmpty(url))
                return def;
            return url;
        }
    }

    public class ADPosition
    {
        public string icon;
        public string action;
        public string[] args;
    }

    public class UploadConfig
    {
        public string[] keys;
        public string hithash;

        /// <summary>
        /// Returns def when keys is null, i is past the end, or the entry is empty.
        /// </summary>
        public string GetKey(int i, string def)
        {
            if (keys == null || i >= keys.Length || string.IsNullOrEmpty(keys[i]))
                return def;
            return keys[i];
        }
    }
}
