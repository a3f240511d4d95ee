/*
 * Holds one text in ten languages and resolves it for the current locale through WTLocale.Get. It
 * falls back first to s_zh and then to a caller-supplied default.
 */
namespace welviza.utils
{
    public class LangString
    {
        public string s_zh;
        public string s_zh_tw;
        public string s_en;
        public string s_vn;
        public string s_jp;
        public string s_kr;
        public string s_ms;
        public string s_id;
        public string s_th;
        public string s_in;

        public string Get(string def)
        {
            string s = Get();
            if (string.IsNullOrEmpty(s))
                return def;
            return s;
        }

        public string Get()
        {
            // The ten fields are passed in a fixed order; an empty result falls back to s_zh,
            // which may itself be null.
            string s = WTLocale.Get(s_zh, s_zh_tw, s_en, s_vn, s_jp, s_kr, s_ms, s_id, s_th, s_in);
            if (string.IsNullOrEmpty(s))
                return s_zh;
            return s;
        }
    }
}
