/*
 * Static helpers shared across the app: epoch milliseconds, cached app-data and install folder
 * paths, JSON conversion through Newtonsoft.Json, and background threads. It also opens web pages
 * and programs through the system and starts or stops Windows services with a bounded wait.
 * Further helpers shut the process down, build bitmaps from raw pixels, hash strings with MD5 and
 * encrypt or decrypt them with AES. Many of these helpers catch exceptions, log them through WTLog
 * and return a fallback such as null, "{}" or false instead of throwing. The path helpers cache
 * their result on first call and end with a backslash, so callers can append file names directly.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using WebSocketSharp;
using welviza.pc;
using welviza.utils;

namespace welviza
{
    public class WTUtils
    {
        public static bool IS_CONSOLE_MODE = true;
        public static string CONSOLE_LANG = "";

        /// <summary>
        /// The Unix epoch in UTC. TimeMs and CurTimeMs count whole milliseconds from it and drop
        /// any fraction.
        /// </summary>
        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// DateTime subtraction ignores Kind, so a local-time dt is measured as though it were UTC;
        /// one and a half seconds after the epoch gives 1500.
        /// </summary>
        public static long TimeMs(DateTime dt)
        {
            return (long)(dt - Jan1st1970).TotalMilliseconds;
        }

        public static long CurTimeMs()
        {
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }

        private static string AppDataDirPath = null;
        /// <summary>
        /// 获取AppData文件夹所在路径，末尾包含'\'
        /// Gets the directory path of AppData folder, contains '\' at the end
        /// </summary>
        /// <returns></returns>
        public static string AppDataDir()
        {
            // Computed on the first call and cached in the static field afterwards.
            if (AppDataDirPath == null)
            {
                AppDataDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welviza");
                if (!Directory.Exists(AppDataDirPath))
                {
                    // A plain file with the folder's name would make CreateDirectory fail, so it
                    // is deleted first.
                    if (File.Exists(AppDataDirPath))
                    {
                        File.Delete(AppDataDirPath);
                    }
                    // Create the directory it does not exist.
                    Directory.CreateDirectory(AppDataDirPath);
                }
                if (string.IsNullOrEmpty(AppDataDirPath))
                {
                    // if the path is empty, use AppInstallDir
                    AppDataDirPath = AppInstalledDir();
                }
                // The trailing backslash lets AppDataFile join by plain concatenation;
                // AppDataFile("wtlog") gives the welviza folder path followed by wtlog.
                if (!AppDataDirPath.EndsWith("\\")) {
                    AppDataDirPath = AppDataDirPath + "\\";
                }
            }
            return AppDataDirPath;
        }

        public static string AppDataFile(string path)
        {
            return AppDataDir() + path;
        }

        private static string AppInstalledDirPath = null;
        /// <summary>
        /// 获取应用程序安装路径，可保证末尾包含 '\'
        /// Gets the directory path where the application is installed, contains '\' at the end
        /// </summary>
        /// <returns></returns>
        public static string AppInstalledDir()
        {
            if (AppInstalledDirPath == null)
            {
                AppInstalledDirPath = AppDomain.CurrentDomain.BaseDirectory;
                // BaseDirectory is the folder the app was loaded from; a backslash is added only
                // when missing.
                if (!AppInstalledDirPath.EndsWith("\\"))
                {
                    AppInstalledDirPath = AppInstalledDirPath + "\\";
                }
            }
            return AppInstalledDirPath;
        }

        public static string AppInstalledFilePath(string file)
        {
            return AppInstalledDir() + file;
        }

        /// <summary>
        /// Scales a size given at 120 DPI to the screen's vertical DPI and truncates the result.
        /// For example, 10 dp at 144 DPI gives 10 * 144 / 120 = 12 px, and 7 dp gives 8.4,
        /// truncated to 8. If GetDpi leaves both values at 120, dp comes back unchanged.
        /// </summary>
        public static int Dp2Px(int dp)
        {
            float xDpi = 120;
            float yDpi = 120;
            PCDeviceUtils.GetDpi(ref xDpi, ref yDpi);
            return (int)(dp * yDpi / 120);
        }

        /// <summary>
        /// Returns null for null or empty text, and for text that Newtonsoft can't turn into a T,
        /// after logging the exception. T is restricted to classes so that null can signal failure.
        /// </summary>
        public static T FromJson<T>(String json) where T : class
        {
            if (json == null || json.IsNullOrEmpty())
            {
                return null;
            }
            JsonSerializer serializer = new JsonSerializer();
            try
            {
                T serializeClass = serializer.Deserialize<T>(new JsonTextReader(new StringReader(json)));
                return serializeClass;
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
                return null;
            }
        }

        /// <summary>
        /// Produces indented JSON. On a serialization error the exception is logged and "{}" is
        /// returned, so callers always get a string.
        /// </summary>
        public static String ToJson<T>(T obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj, Formatting.Indented);
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
            }
            return "{}";
        }

        /// <summary>
        /// Each call starts a new dedicated foreground thread and returns at once; the process
        /// won't exit normally while action runs. An exception from action is logged, then
        /// exceptionCb runs on that same thread.
        /// </summary>
        public static void RunAsync(System.Action action, System.Action exceptionCb = null)
        {
            new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    WTLog.FileLine(e);
                    if (exceptionCb != null)
                    {
                        exceptionCb();
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Each page helper below opens a fixed address with the current WTLocale language added as
        /// a query value; some add a fragment that jumps to a section.
        /// </summary>
        public static void OpenTutorialPage()
        {
            OpenWeb("https://www.vcam-home.example/doc/vcam_wiki.html?lang=" + WTLocale.CurLang());
        }

        public static void OpenWeb()
        {
            OpenWeb("https://www.vcam-home.example/?lang=" + WTLocale.CurLang());
        }

        public static void OpenTutorialFAQPage()
        {
            OpenWeb("https://www.vcam-home.example/doc/vcam_wiki.html?lang=" + WTLocale.CurLang() + "#question-answer");
        }

        public static void OpenDownloadPririrexVCPage()
        {
            OpenWeb("https://www.vcam-home.example/?lang=" + WTLocale.CurLang() + "#vc-app");
        }

        public static void OpeniTunesDownloadPage()
        {
            string downloadUrl;
            // Chooses the 64-bit installer on a 64-bit operating system and the 32-bit one
            // otherwise.
            if (Environment.Is64BitOperatingSystem)
            {
                downloadUrl = "https://www.vcam-home.example/itunes/iTunes64Setup.exe";
            }
            else
            {
                downloadUrl = "https://www.vcam-home.example/itunes/iTunesSetup.exe";
            }
            OpenWeb(downloadUrl);
        }

        public static void OpenHDAdjustTutorialPage()
        {
            OpenWeb(VCamServerConfigMgr.Config().GetResolutionTutorialUrl("https://docs.vcam-home.example/wiki/resolution-tutorial"));
        }

        public static void OpenIPhoneFAQ()
        {
            OpenWeb("https://docs.vcam-home.example/docx/iphone-faq");
        }

        public static void OpenAndroidFAQ()
        {
            OpenWeb("https://docs.vcam-home.example/wiki/android-faq");
        }

        public static void OpenWeb(string url)
        {
            OpenWeb(url, false);
        }
        /// <summary>
        /// With appendLang, lang is added as a new query parameter, joined with &amp; when the url
        /// already has a query. For example, a url ending in ?a=1 becomes ?a=1&amp;lang= plus the
        /// current language. A null url returns without logging, and failures from Process.Start
        /// are logged, not thrown.
        /// </summary>
        public static void OpenWeb(string url, bool appendLang)
        {
            try
            {
                if (url == null)
                {
                    return;
                }
                if (appendLang)
                {
                    if (url.Contains("?"))
                    {
                        url += "&";
                    }
                    else
                    {
                        url += "?";
                    }
                    url = url + "lang=" + WTLocale.CurLang();
                }
                WTLog.FileLine("open web url: " + url + ", append lang: " + appendLang);
                Process.Start(url);
            }
            catch (Exception e)
            {
                WTLog.FileLine("open (" + url + ") failed: " + e);
            }
        }

        public static void ShowInfoDialog(string msg, bool isError)
        {
            // MessageBox.Show is modal, so this blocks until the user presses OK; the title is the
            // product name from WTLocale.
            System.Windows.Forms.MessageBox.Show(msg, WTLocale.ProductName(), System.Windows.Forms.MessageBoxButtons.OK,
                isError ? System.Windows.Forms.MessageBoxIcon.Error : System.Windows.Forms.MessageBoxIcon.Information);
        }

        public static void OpenSysDevMgr()
        {
            // devmgmt.msc is the Windows Device Manager console, started through StartProcess so a
            // failure is only logged.
            StartProcess("devmgmt.msc");
        }

        public static void StartProcess(string exe)
        {
            try
            {
                Process.Start(exe);
            }
            catch (Exception e)
            {
                WTLog.FileLine("StartProcess(" + exe + ") failed: " + e);
            }
        }

        /// <summary>
        /// Starts the installer package from the for_ios subfolder of the install folder and
        /// returns its Process, so the caller can wait on it. Returns null if starting threw.
        /// </summary>
        public static Process InstallAMDS()
        {
            Process process = null;
            try
            {
                process = Process.Start(AppInstalledFilePath("for_ios\\AppleMobileDeviceSupport64.msi"));
            } catch(Exception e)
            {
                WTLog.FileLine("InstallAMDS failed: \n" + e);
            }
            return process;
        }

        public static bool StartService(string serviceName)
        {
            return StartService(serviceName, 4);
        }

        /// <summary>
        /// After Start, polls once per second for at most timeoutSecs sleeps; the default of 4
        /// means up to about four seconds. A service in any state other than Stopped gets no Start
        /// call, and success only reflects whether it is Running at the end. An unknown service
        /// name throws on the first property read; that is logged and false is returned.
        /// </summary>
        public static bool StartService(string serviceName, int timeoutSecs)
        {
            bool success = false;
            long timeCost = CurTimeMs();
            WTLog.FileLine("StartService(" + serviceName + "), timeout sec: " + timeoutSecs);
            try
            {
                using (ServiceController singleService = new ServiceController(serviceName))
                {
                    // These status reads are written to the log for diagnosis only and don't
                    // affect the result.
                    WTLog.FileLine("Service(" + serviceName + ") Start Type = " + singleService.StartType);
                    WTLog.FileLine("Service(" + serviceName + ") Status = " + singleService.Status);
                    WTLog.FileLine("Service(" + serviceName + ") Can Pause and Continue = " + singleService.CanPauseAndContinue);
                    WTLog.FileLine("Service(" + serviceName + ") Can ShutDown = " + singleService.CanShutdown);
                    WTLog.FileLine("Service(" + serviceName + ") Can Stop = " + singleService.CanStop);

                    if (singleService.Status == ServiceControllerStatus.Stopped)
                    {
                        singleService.Start();
                        while (singleService.Status != ServiceControllerStatus.Running && (timeoutSecs--) > 0)
                        {
                            Thread.Sleep(1000);
                            singleService.Refresh();
                        }
                    }
                    success = (ServiceControllerStatus.Running == singleService.Status);
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("StartService(" + serviceName + ") Exception = " + e);
            }
            WTLog.FileLine("StartService(" + serviceName + ") success = " + success + " cost ms: " + (CurTimeMs() - timeCost));
            return success;
        }

        public static bool StopService(string serviceName)
        {
            return StopService(serviceName, 4);
        }

        /// <summary>
        /// Mirrors StartService but towards Stopped: any state other than Stopped gets a Stop
        /// request, then the same polling runs. Success means Stopped when the wait ends, and
        /// exceptions such as a service that can't be stopped are logged and give false.
        /// </summary>
        public static bool StopService(string serviceName, int timeoutSecs)
        {
            bool success = false;
            long timeCost = CurTimeMs();
            WTLog.FileLine("StopService(" + serviceName + ") timeout sec: " + timeoutSecs);
            try
            {
                using (ServiceController singleService = new ServiceController(serviceName))
                {
                    if (singleService.Status != ServiceControllerStatus.Stopped)
                    {
                        singleService.Stop();
                        while (singleService.Status != ServiceControllerStatus.Stopped && (timeoutSecs--) > 0)
                        {
                            Thread.Sleep(1000);
                            singleService.Refresh();
                        }
                    }
                    success = ServiceControllerStatus.Stopped == singleService.Status;
                }
            } 
            catch (Exception e)
            {
                WTLog.FileLine("StopService(" + serviceName + ") Exception = " + e);
            }
            WTLog.FileLine("StopService(" + serviceName + ") success = " + success + " cost ms: " + (CurTimeMs()-timeCost));
            return success;
        }

        /// <summary>
        /// Closes the log file first, then calls ADBCMD.Exit, CPUMonitor.Stop and prekill in that
        /// order. Anything logged after WTLog.Close, including by prekill, reopens the current file
        /// in append mode and is still written. Killing the current process ends it at once,
        /// without normal shutdown of other threads.
        /// </summary>
        public static void Kill(System.Action prekill = null)
        {
            // 关闭日志文件写入
            WTLog.Close();

            // 退出adb
            ADBCMD.Exit();

            // stop CPU Monitor
            CPUMonitor.Stop();

            if (prekill != null)
            {
                prekill();
            }
            // 最后退出当前进程
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Copies bufferSize raw bytes straight into the locked pixel memory. pixels must hold at
        /// least that many bytes, in pixelFormat and with the bitmap's row stride; 100x50 at 32
        /// bits per pixel needs 100 * 4 * 50 = 20000 bytes.
        /// </summary>
        public static Bitmap CreateBitmapFromBytes(byte[] pixels, int bufferSize, PixelFormat pixelFormat, int width, int height, bool upsideDown)
        {
            // 创建一个位图
            Bitmap bmp = new Bitmap(width, height, pixelFormat);

            // 锁定位图的位
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            // 将字节数组复制到位图的位图数据中
            IntPtr pNative = bmpData.Scan0;
            Marshal.Copy(pixels, 0, pNative, bufferSize);

            // 解锁位图的位图数据
            bmp.UnlockBits(bmpData);

            if (upsideDown)
            {
                // Rotating 180 degrees and then flipping horizontally equals a vertical flip: the
                // row order is reversed and left-to-right order is kept.
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
            }
            return bmp;
        }

        #region md5 aes
        /// <summary>
        /// MD5 32位加密
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string MD5Encrypt32(string password)
        {
            // Builds uppercase hex, two characters per byte of the 16-byte digest, so the result
            // is always 32 characters; a byte 0x0A becomes "0A". A null password throws from
            // Encoding.GetBytes.
            string pwd = "";
            byte[] result = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)); //加密
            for (int i = 0; i < result.Length; i++)
            {
                pwd = pwd + result[i].ToString("X2");
            }
            return pwd;
        }

        /// <summary>
        /// Aes加密
        /// </summary>
        /// <param name="str">需要加密字符串</param>
        /// <param name="aesKey">密钥(32位)</param>
        /// <returns>加密后字符串</returns>
        public static string AesEncrypt(string str, string aesKey)
        {
            string encryptStr = string.Empty;
            // Either argument null or empty gives an empty string instead of ciphertext.
            if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(aesKey))
            {
                // The key set below is the UTF-8 bytes of aesKey, so it must encode to 16, 24 or
                // 32 bytes, such as 32 ASCII characters. Any other length makes the Key setter
                // throw, and nothing here catches that.
                var strBytes = Encoding.UTF8.GetBytes(str);
                using (Aes aes = Aes.Create())
                {
                    //设置向量IV，长度16固定
                    var ivBytes = new byte[16];
                    for (int i = 0; i < ivBytes.Length; i++)
                    {
                        ivBytes[i] = 0;
                    }
                    aes.IV = ivBytes;
                    //设置密钥
                    aes.Key = Encoding.UTF8.GetBytes(aesKey);
                    //设置密钥模式为ECB
                    aes.Mode = CipherMode.ECB;
                    //设置加密方式为PKCS7
                    aes.Padding = PaddingMode.PKCS7;
                    //设置数据块长度为128(16*8)
                    aes.BlockSize = 128;
                    //调用加密器加密
                    var encryptBytes = aes.CreateEncryptor().TransformFinalBlock(strBytes, 0, strBytes.Length);
                    //转换为base64返回
                    encryptStr = Convert.ToBase64String(encryptBytes, 0, encryptBytes.Length);
                }
            }
            // Returns Base64 of the ECB ciphertext. PKCS7 pads up to the next 16-byte multiple, so
            // a 5-byte input becomes one block and 24 Base64 characters. An input of exactly 16
            // bytes gets a full extra padding block, giving 32 bytes.
            return encryptStr;
        }

        /// <summary>
        /// aes 解密
        /// </summary>
        /// <param name="str">加密后的base64字符串</param>
        /// <param name="aesKey">密钥(32位)</param>
        /// <returns>解密后字符串</returns>
        public static string AesDecrypt(string str, string aesKey)
        {
            string decryptStr = string.Empty;
            // Either argument null or empty gives an empty string. Text that isn't valid Base64, a
            // key of the wrong byte length, or ciphertext whose padding doesn't check out throws
            // to the caller.
            if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(aesKey))
            {
                var strBytes = Convert.FromBase64String(str);
                using (Aes aes = Aes.Create())
                {
                    //设置向量IV，长度16固定
                    var ivBytes = new byte[16];
                    for (int i = 0; i < ivBytes.Length; i++)
                    {
                        ivBytes[i] = 0;
                    }
                    aes.IV = ivBytes;
                    //设置密钥
                    aes.Key = Encoding.UTF8.GetBytes(aesKey);
                    //设置密钥模式为ECB
                    aes.Mode = CipherMode.ECB;
                    //设置加密方式为PKCS7
                    aes.Padding = PaddingMode.PKCS7;
                    //设置数据块长度为128(16*8)
                    aes.BlockSize = 128;
                    //调用解密器解密
                    var decryptBytes = aes.CreateDecryptor().TransformFinalBlock(strBytes, 0, strBytes.Length);
                    // Decryption has already removed the PKCS7 padding, and reading the bytes as
                    // UTF-8 reverses the encoding that AesEncrypt applied.
                    decryptStr = Encoding.UTF8.GetString(decryptBytes);
                }
            }
            return decryptStr;
        }
        #endregion
    }
}
