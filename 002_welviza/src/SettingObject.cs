/*
 * Holds user settings as public fields, each starting at the value shown here; nothing in this
 * class reads or changes them.
 */
using System;
using System.Collections.Generic;

namespace welviza
{
    class SettingObject
    {
        public bool auto_check_update = true;
        public bool show_tutorial = true;
        public bool show_sync_ok = true;
        public bool flip_switch = false;
        public bool vertical_screen_switch = false;
        public int selected_lang_index = 0;
        public bool use_1080p = false;
        public bool debug_mode = false;
        /// <summary>
        /// Has no initializer, so it starts at the zero value of the RenderType enum.
        /// </summary>
        public RenderType rendertype;
        public string recent_upload_date = "";
        public bool smooth_wireless_display = false;
        /// <summary>
        /// Starts empty, with one string key per entry and a yes or no value.
        /// </summary>
        public Dictionary<String, bool> no_more_hints_dict = new Dictionary<String, bool>();
    }
}
