/*
 * Holds the fields of a network scan reply; Parse reads them from JSON text with Newtonsoft.Json,
 * logs any exception and returns null, so callers get null on malformed input.
 */
using System;
using System.IO;

namespace welviza
{
    class PongMsg
    {
        public string id;
        public string deviceType;
        public string displayName;
        public string brand;
        public string model;
        public string systemVersion;

        public static PongMsg Parse(String str)
        {
            try
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                using (var sr = new StringReader(str))
                using (var jsonTextReader = new Newtonsoft.Json.JsonTextReader(sr))
                {
                    return serializer.Deserialize<PongMsg>(jsonTextReader);
                }
            }
            catch (Exception e)
            {
                WTLog.e(e);
            }
            return null;
        }
    }
}
