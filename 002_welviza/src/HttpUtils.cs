/*
 * HTTP helpers built on WebRequest. They cover GET and form POST returning the body as a string, a
 * streamed download to a file with byte progress, and an image fetch backed by a disk cache named
 * after WTUtils.MD5Encrypt32 of the URL. The Obtain* and DownloadFile methods pass the synchronous
 * helpers to WTUtils.RunAsync and report results through callbacks. Failures are logged through
 * WTLog.FileLine and signalled by null, an empty string or false instead of being thrown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace welviza
{
    internal class HttpUtils
    {
        public static void ObtainImage(string url, Action<Image> action)
        {
            WTUtils.RunAsync(() =>
            {
                try
                {
                    var dstFile = GetImage(url);
                    // When GetImage yields no file, action is not called at all. Only the catch
                    // below calls it with null.
                    if (!string.IsNullOrEmpty(dstFile) && File.Exists(dstFile))
                    {
                        var image = Image.FromFile(dstFile.Replace('\\', '/'));
                        action(image);
                    }
                }
                catch (Exception e)
                {
                    WTLog.FileLine("update ad pos image view failed: " + e);
                    // An exception thrown by action itself also lands here, so action can then run
                    // a second time, with null.
                    action(null);
                }
            }, null);
        }

        public static string GetImage(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            // The whole URL, query included, goes into the cache file name. URLs that differ in
            // any character use different files.
            var finalName = WTUtils.MD5Encrypt32(url);

            var imgCacheDir = WTUtils.AppDataFile("img_caches");
            if (!Directory.Exists(imgCacheDir)) Directory.CreateDirectory(imgCacheDir);
            var dstFile = imgCacheDir + '\\' + finalName;
            // A cached file is returned with no network request, whatever its age.
            if (File.Exists(dstFile)) return dstFile;
            try
            {
                using (var responseStream = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    FileUtils.WriteStream(dstFile, responseStream);
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("get image(" + url + ") error: " + e);
            }

            // Success is judged only by the file existing afterwards, because WriteStream catches
            // and logs its own errors.
            if (File.Exists(dstFile)) return dstFile;
            return "";
        }

        public static void ObtainString(string url, Action<string> callback)
        {
            WTUtils.RunAsync(() =>
            {
                // On failure HttpGet returns null, and callback receives that null.
                var str = HttpGet(url);
                callback(str);
            }, null);
        }

        public static string HttpGet(string url)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                using (var response = (HttpWebResponse) httpWebRequest.GetResponse())
                using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("http get(" + url + ") error: " + e);
            }

            return null;
        }

        public static void DownloadFile(string url, string dstFile, Action<int, int> progressCallback,
            Action<string> finishCallback)
        {
            WTUtils.RunAsync(() =>
            {
                var success = DownloadFileSync(url, dstFile, progressCallback);
                // The caller learns the outcome only through the argument: the destination path on
                // success, or "" on failure.
                finishCallback(success ? dstFile : "");
            }, null);
        }

        public static bool DownloadFileSync(string url, string dstFile, Action<int, int> progressCb = null)
        {
            var isSucceeded = false;

            try
            {
                using (var httpResponse = (HttpWebResponse) ((HttpWebRequest) WebRequest.Create(url)).GetResponse())
                using (var responseStream = httpResponse.GetResponseStream())
                using (var fs = new FileStream(dstFile, FileMode.Create))
                {
                    // HttpWebResponse reports -1 when the server sends no Content-Length, and the
                    // progress callback then receives -1 as the total.
                    var totalBytes = httpResponse.ContentLength;
                    long totalDownloadedByte = 0;
                    var bufferSize = 1024 * 64;
                    var by = new byte[bufferSize];
                    var osize = responseStream.Read(by, 0, bufferSize);
                    while (osize > 0)
                    {
                        totalDownloadedByte = osize + totalDownloadedByte;
                        fs.Write(by, 0, osize);
                        osize = responseStream.Read(by, 0, bufferSize);
                        // Progress is reported after each chunk is written and the next read
                        // completes. With a 150 KB body and full 64 KB reads, the callback sees
                        // 65536, 131072 and then 153600. Network reads may return fewer bytes,
                        // which gives more calls.
                        progressCb?.Invoke((int) totalDownloadedByte, (int) totalBytes);
                    }
                }
                // This is reached only after the using blocks have disposed the file, so a true
                // result means all bytes were written and the file is closed.
                isSucceeded = true;
            }
            catch (Exception e)
            {
                WTLog.FileLine("download file(" + url + ") failed: " + e);
            }

            return isSucceeded;
        }

        public static string HttpPost(string url, string data)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                // The length must be set before GetRequestStream and must equal the bytes written
                // below. That is why it is counted with UTF-8, the same encoding the writer uses.
                httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(data);
                // No byte-order mark: ContentLength counts the data's bytes alone.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream(), new UTF8Encoding(false)))
                {
                    streamWriter.Write(data);
                }
                using (var response = (HttpWebResponse) httpWebRequest.GetResponse())
                using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("http post(" + url + ") error: " + e);
            }

            return null;
        }

        public static string HttpPostMultipartForm(string url, MultipartFormData form)
        {
            string html = null;

            try
            {
                var request = (HttpWebRequest) HttpWebRequest.Create(url);
                request.Method = "POST";
                // The request body and its content type are left entirely to form.WriteTo. Only
                // the method and the response handling are set here.
                form.WriteTo(request);

                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    var stream = response.GetResponseStream();
                    var sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                    html = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("http post multi form(" + url + ") error: " + e);
            }

            // html stays null when any step throws.
            return html;
        }
    }
}
