using System;
using System.IO;

namespace welviza
{
    /// <summary>
    /// The user's settings: read once from settings.json in the app-data folder, written back on
    /// every change.
    /// </summary>
    static class Settings
    {
        private static readonly string SETTING_FILENAME = "settings.json";
        private static SettingObject settingObject;

        public static SettingObject Load()
        {
            lock (SETTING_FILENAME)
            {
                if (settingObject == null)
                {
                    string file = WTUtils.AppDataFile(SETTING_FILENAME);
                    settingObject = (File.Exists(file) ? WTUtils.FromJson<SettingObject>(FileUtils.ReadText(file)) : null) ?? new SettingObject();
                }
                return settingObject;
            }
        }

        private static void Save()
        {
            lock (SETTING_FILENAME)
            {
                FileUtils.WriteText(WTUtils.AppDataFile(SETTING_FILENAME), WTUtils.ToJson(Load()));
            }
        }

        public static bool FlipSwitch
        {
            get { return Load().flip_switch; }
            set { Load().flip_switch = value; Save(); }
        }

        public static bool VerticalScreenSwitch
        {
            get { return Load().vertical_screen_switch; }
            set { Load().vertical_screen_switch = value; Save(); }
        }

        public static bool Use1080P
        {
            get { return Load().use_1080p; }
            set { Load().use_1080p = value; Save(); }
        }

        public static bool SmoothWirelessDisplay
        {
            get { return Load().smooth_wireless_display; }
            set { Load().smooth_wireless_display = value; Save(); }
        }

        public static bool ShowSyncOk
        {
            get { return Load().show_sync_ok; }
            set { Load().show_sync_ok = value; Save(); }
        }

        public static bool AutoCheckUpdate
        {
            get { return Load().auto_check_update; }
            set { Load().auto_check_update = value; Save(); }
        }

        public static string RecentUploadDate
        {
            get { return Load().recent_upload_date; }
            set { Load().recent_upload_date = value; Save(); }
        }

        public static bool DebugMode
        {
            get { return Load().debug_mode; }
        }

        public static RenderType GetRenderType()
        {
            return Load().rendertype;
        }

        public static void SetRenderType(RenderType type)
        {
            Load().rendertype = type;
            Save();
        }

        public static bool NoMoreHint(string key)
        {
            bool value;
            return Load().no_more_hints_dict.TryGetValue(key, out value) && value;
        }

        public static void SetNoMoreHint(string key, bool value)
        {
            Load().no_more_hints_dict[key] = value;
            Save();
        }
    }
}
