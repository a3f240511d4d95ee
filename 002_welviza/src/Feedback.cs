/*
 * Collects a feedback report and posts it as a multipart/form-data request on a background task,
 * then reports the outcome through a callback. Feedback records the phone platform, connection
 * kind and app version when it is built. Send assembles a MultipartFormData from those fields, the
 * caller's text, computer info and a log attachment, and posts it. MultipartFormData keeps its
 * parts in the order added, and WriteTo writes each FormPart between boundary lines. Success means
 * the server returned JSON whose code is 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using welviza.pc;

namespace welviza
{
    public class Feedback
    {
        /// <summary>
        /// content and contact start empty and are sent as they stand unless the caller assigns
        /// them before Send; the "unknown" default for connect_type is always replaced by the
        /// constructor.
        /// </summary>
        public string mobile_type, connect_type = "unknown", content = "", contact = "", pc_info = "";
        public readonly string version;

        public Feedback()
        {
            // Platform and connection are captured once here, so a Feedback built earlier reports
            // the state at construction time, not at Send time.
            mobile_type = DeviceManager.UserPerIsIOS() ? "ios" : "android";
            connect_type = ConnectStatus.isUsbConnect ? "usb" : "network";
            version = Application.ProductVersion;
        }

        public void Send(FeedbackCallback callback)
        {
            WTUtils.RunAsync(() =>
            {
                var postUrl = "https://feedback.example/others/feedback/create_pc";
                var postData = new MultipartFormData();
                postData.Add("type", "无他伴侣问题");
                postData.Add("text", this.content);
                postData.Add("contact", this.contact);
                // This is a hand-built brace string, not JSON: values are unquoted, giving for
                // example {mobile_type:ios, connect_type:usb}.
                postData.Add("device_type", "{mobile_type:" + this.mobile_type + ", connect_type:" + this.connect_type + "}");
                
                var computerInfo = ComputerInfo.Instance();
                postData.Add("system_info", WTUtils.ToJson<ComputerInfo>(computerInfo));
                postData.Add("pririrex_version", this.version);
                // The attachment name is the local time down to milliseconds, so two sends in the
                // same millisecond would share a name.
                var currentLogName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".log";
                var logData = WTLog.ReadAllLogData();
                var statusInfo = "";
                var pcManager = PCManager.Reset();
                // Status text is appended after the stored log, so the attachment ends with the
                // driver section followed by the device section.
                statusInfo = statusInfo + "\n\nDriver Status:\nIPhone: " + pcManager.GetIPhoneDriverStatus().ToString() + "\nAndroid: " + pcManager.GetAndroidDriverStatus().ToString();
                statusInfo += "\n" + pcManager.DumpDrivers();
                statusInfo = statusInfo + "\n\nDevice Status:\nIPhone: " + pcManager.GetIPhoneDeviceStatus().ToString() + "\nAndroid: " + pcManager.GetAndroidDeviceStatus().ToString();
                statusInfo += "\n" + pcManager.DumpDevices();
                logData += statusInfo;
                postData.AddTextFile("log", currentLogName, UTF8Encoding.UTF8.GetBytes(logData));
                var response = HttpUtils.HttpPostMultipartForm(postUrl, postData);
                // Stays false for a null or empty response, unparsable JSON, or a nonzero code.
                bool isSuccess = false;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        JObject jObj = JObject.Parse(response);
                        // A missing or non-integer code throws here and is handled by the catch
                        // below, leaving isSuccess false.
                        var code = jObj.GetValue("code").Value<int>();
                        isSuccess = code == 0;
                    }
                    catch (Exception e)
                    {
                        // Only parsing errors are caught; they are logged with the URL and the
                        // exception text.
                        var errorMessage = "http post multi form(";
                        errorMessage = errorMessage + postUrl + ") result error: ";
                        errorMessage += e;
                        WTLog.FileLine(errorMessage);
                    }
                }
                // Reached once per Send unless code before the try throws, in which case the
                // callback never runs.
                callback(isSuccess);
            }, null);
        }
    }
    /// <summary>
    /// Ordered list of form fields and file parts; every Add method funnels into a FormPart, and
    /// WriteTo streams them in insertion order.
    /// </summary>
    public class MultipartFormData
    {
        private readonly List<FormPart> parts = new List<FormPart>();

        public void Add(string key, string value)
        {
            this.parts.Add(new FormPart(key, value));
        }

        public void AddTextFile(string key, string filename, byte[] data)
        {
            this.AddFile(key, filename, FormPartType.TEXT_FILE, data);
        }

        public void AddBinFile(string key, string filename, byte[] data)
        {
            this.AddFile(key, filename, FormPartType.BINARY_FILE, data);
        }

        public void AddFile(string key, string fileName, FormPartType type, byte[] data)
        {
            this.parts.Add(new FormPart(key, fileName, type, data));
        }

        /// <summary>
        /// Sets the content type and writes the whole body through the request stream, so it must
        /// run before the response is read.
        /// </summary>
        public void WriteTo(HttpWebRequest request)
        {
            var boundary = "---------------------------7db1851cd1158";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (var stream = request.GetRequestStream())
            {
                foreach (var part in this.parts)
                {
                    part.WriteToStream(stream, boundary);
                }
                // The closing delimiter ends the body; with no parts the body holds only this
                // line.
                var lastBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(lastBoundary, 0, lastBoundary.Length);
            }
        }
    }
    /// <summary>
    /// For plain fields value is the field text; for file parts value is the filename and fileData
    /// holds the contents.
    /// </summary>
    class FormPart
    {
        public readonly string key;
        public readonly string value;
        public readonly FormPartType type;
        public readonly byte[] fileData;

        public FormPart(string key, string value) : this(key, value, FormPartType.KV, null)
        {

        }

        public FormPart(string key, string value, FormPartType type, byte[] fileData)
        {
            this.key = key;
            this.value = value;
            this.type = type;
            this.fileData = fileData;
        }

        public void WriteToStream(Stream stream, string boundary)
        {
            if (type == FormPartType.KV)
            {
                var formData = FormKeyVaule(boundary, key, value);
                stream.Write(formData, 0, formData.Length);
            }
            else
            {
                // Binary files default to octet-stream; text files are labelled UTF-8, matching
                // the UTF-8 bytes Send attaches.
                string fileType = "application/octet-stream";
                if (type == FormPartType.TEXT_FILE)
                {
                    fileType = "text/plain; charset=utf-8";
                }

                var sb = new StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(key);
                sb.Append("\"; filename=\"");
                sb.Append(value);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(fileType);
                sb.Append("\r\n");
                sb.Append("\r\n");

                var data = UTF8Encoding.UTF8.GetBytes(sb.ToString());
                stream.Write(data, 0, data.Length);

                // The headers are already written at this point, so a null payload leaves a part
                // with headers but no body and no closing CRLF.
                if (fileData == null)
                {
                    WTLog.e("form part data error: " + key + " -> " + value + ", data is null!");
                }
                else
                {
                    stream.Write(fileData, 0, fileData.Length);
                    var endData = UTF8Encoding.UTF8.GetBytes("\r\n");
                    stream.Write(endData, 0, endData.Length);
                }
            }
        }

        /// <summary>
        /// Builds one field part; key contact with value x gives --boundary, CRLF,
        /// Content-Disposition: form-data; name="contact", a blank line, then x and CRLF.
        /// </summary>
        static byte[] FormKeyVaule(string boundary, string key, string value)
        {
            var sb = new StringBuilder();
            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\n");
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append(key);
            sb.Append("\"");
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append(value);
            sb.Append("\r\n");
            return UTF8Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
