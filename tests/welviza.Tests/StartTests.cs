/*
 * Checks the program's start-up pieces: that the main form builds its preview and device list,
 * that a full launch through the bench script reaches the shown main form with the expected driver
 * type, that the native decoder turns one encoded frame into a picture of the right size, and that
 * switching the camera driver changes the size read back. Each test first sets up the decoder
 * through TestEnv.Init. The launch test runs the program as a child process and watches its log
 * folder, while the driver test reads the camera size in a fresh application domain after each
 * switch.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using welviza.driver;
using Xunit;

namespace welviza.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// Depth-first: returns root when it matches, otherwise the first match among the children
        /// in order, or null. Select is lazy and FirstOrDefault stops at the first non-null, so
        /// later subtrees are not searched once a match is found.
        /// </summary>
        private static Control Find(Control root, Func<Control, bool> match)
        {
            if (match(root)) return root;
            return root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void MainFormHoldsPreviewAndDeviceList()
        {
            // The form is only constructed and disposed, never shown; the test walks its control
            // tree.
            using (var form = new MainForm())
            {
                Assert.NotNull(Find(form, c => c is GLDisplayView));
                Assert.IsType<FlowLayoutPanel>(Find(form, c => c.Name == "DeviceListPanel"));
            }
        }

        [Fact]
        public void StartsOnTheBench()
        {
            string dir = Path.Combine(TestEnv.TempDir, "bench");
            var info = new ProcessStartInfo("bash", "\"" + Path.Combine(TestEnv.RepoRoot, "stubs", "bench.sh") + "\" welviza")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The log is later looked for under this folder, so the launched program's data is
            // expected to land under BENCH_DIR.
            info.EnvironmentVariables["BENCH_DIR"] = dir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // TestEnv set this variable for the test process, and the child would inherit it;
            // removing it keeps the child off the tests' registry folder.
            info.EnvironmentVariables.Remove("MONO_REGISTRY_PATH");
            string log = "";
            var output = new System.Text.StringBuilder();
            using (var bench = Process.Start(info))
            {
                // Output and error lines arrive on other threads, so the builder is locked; the
                // text is kept for failure messages.
                bench.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                bench.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                bench.BeginOutputReadLine();
                bench.BeginErrorReadLine();
                try
                {
                    // Up to 120 rounds of 500 ms, about 60 s, each rereading every log file joined
                    // together, stopping once the show line appears.
                    for (int i = 0; i < 120 && !log.Contains("MainForm show"); i++)
                    {
                        Thread.Sleep(500);
                        string logDir = Path.Combine(dir, "data", "welviza", "wtlog");
                        log = Directory.Exists(logDir) ? string.Join("", Directory.GetFiles(logDir).Select(File.ReadAllText)) : "";
                    }
                    // A further second, then the process must still be alive, so a crash right
                    // after showing the form also fails the test.
                    Thread.Sleep(1000);
                    Assert.False(bench.HasExited, "the program ended:\n" + output);
                }
                finally
                {
                    // In finally so the child is ended even when an assertion throws.
                    TestEnv.Run("kill", bench.Id.ToString());
                    bench.WaitForExit();
                }
            }
            // the log is shown where a check fails
            Assert.True(log.Contains("MainForm show"), log + output);
            Assert.True(log.Contains("final driver type: T_720p"), log);
            Assert.False(log.Contains("load pririrex native dll failed"), log);
            Assert.False(log.Contains("camera driver module file lost"), log);
        }

        [Fact]
        public void DecodesAnAccessUnitToItsSize()
        {
            string file = Path.Combine(TestEnv.TempDir, "frame.h264");
            // Encodes one 320x240 test frame as a raw H.264 stream; a non-zero exit fails here.
            Assert.Equal(0, TestEnv.Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=320x240:rate=30 -frames:v 1 -c:v libx264 -tune zerolatency -pix_fmt yuv420p -f h264 " + file));
            byte[] data = File.ReadAllBytes(file);
            Assert.True(WTNative.IsLoaded());
            Assert.True(WTNative.InitH264Decoder());
            // I420 size: 76800 luma bytes plus two quarter planes of 19200, 115200 in all.
            var output = new byte[320 * 240 * 3 / 2];
            int width = 0, height = 0;
            Assert.NotEqual(0, WTNative.DecodeFrame(data, data.Length, output, ref width, ref height, 1));
            Assert.Equal((320, 240), (width, height));
            // At least one bright byte shows the buffer was actually filled, not left all zero.
            Assert.Contains(output, b => b > 100);
        }

        /// <summary>
        /// Runs ReadCamSize inside a new domain, which leaves its result as domain data under
        /// "size"; the domain is unloaded in finally even if the callback throws.
        /// </summary>
        private static Size? CamSizeReadAnew()
        {
            // a new application domain reads the registry afresh
            var domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ReadCamSize);
                return (Size?)domain.GetData("size");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadCamSize()
        {
            AppDomain.CurrentDomain.SetData("size", CameraDevice.GetPririrexCamSize());
        }

        [Fact]
        public void SwitchesTheCameraDriver()
        {
            WTNative.SetDriverType(DriverType.T_720p);
            string folder = Environment.CurrentDirectory;
            // Checks that the driver file is found while the working folder is elsewhere; the old
            // folder is restored in finally.
            Environment.CurrentDirectory = TestEnv.TempDir;   // started from another folder, as at login
            try
            {
                Assert.True(WTNative.DriverFileIsOk());
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
            // Each switch is followed by a fresh read, so the size reflects that step: 720p, then
            // 1080p, then 720p again.
            Assert.True(WTNative.ResignCurDriver());
            Assert.Equal(new Size(1280, 720), CamSizeReadAnew());
            Assert.True(WTNative.SwitchDriver(DriverType.T_1080p));
            Assert.Equal(new Size(1920, 1080), CamSizeReadAnew());
            Assert.True(WTNative.SwitchDriver(DriverType.T_720p));
            Assert.Equal(new Size(1280, 720), CamSizeReadAnew());
        }
    }
}
