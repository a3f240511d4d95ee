/*
 * Exercises the network-facing features against the bench's web server, checking both in-process
 * results and what the server recorded under BENCH_DIR/web. It covers fetching and caching the
 * server config and its promo image, the update check against a version file, feedback upload with
 * the log attached, connection statistics saved to file, and statistics uploads. The constructor
 * refuses to run unless the bench folder exists. Some tests clear private static caches by
 * reflection so the code reads its files again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using welviza.analysis;
using Xunit;

namespace welviza.Tests
{
    /// <summary>
    /// Runs on the bench, against the web stand-in; what it received is under BENCH_DIR/web.
    /// </summary>
    public class WebServicesTests
    {
        /// <summary>
        /// With BENCH_DIR unset this becomes a relative "web" folder, which the constructor's check
        /// then rejects unless one exists.
        /// </summary>
        private static readonly string Web = Path.Combine(Environment.GetEnvironmentVariable("BENCH_DIR") ?? "", "web");

        public WebServicesTests()
        {
            TestEnv.Init();
            Assert.True(Directory.Exists(Web), "run on the bench: stubs/bench.sh");
        }

        [Fact]
        public void ConfigIsFetchedAndCached()
        {
            ServerConfig config = null;
            // The callback may come from another thread, so the test polls up to 20 s for it.
            VCamServerConfigMgr.Obtain(c => config = c);
            Assert.True(TestEnv.WaitFor(() => config != null, 20));
            Assert.Equal("https://res-release.configs.example/img/promo.png", config.adpos.icon);
            Assert.Equal("open_web", config.adpos.action);
            string cached = File.ReadAllText(WTUtils.AppDataFile("server_config.json"));
            Assert.Contains("promo.png", cached);
            // the promo image is cached under the MD5 of its URL, two hex digits a byte
            Assert.EndsWith("21FD96FFDFDC832A330F96E02B74F434", HttpUtils.GetImage(config.adpos.icon + "?v=1"));
        }

        [Fact]
        public void UpdateCheckFindsNewerSameOrNothing()
        {
            // Check is private, so it is reached by reflection; each call passes true.
            var check = typeof(CheckUpdate).GetMethod("Check", BindingFlags.NonPublic | BindingFlags.Instance);
            string version = Path.Combine(Web, "release", "version");
            try
            {
                File.WriteAllText(version, "1.0.0.1");
                var update = new CheckUpdate();
                Assert.True((bool)check.Invoke(update, new object[] { true }));
                Assert.Equal("https://www.vcam-updates.example/release/welviza-setup.exe", update.updateInformation.url);

                // The same version as the running build gives no update.
                File.WriteAllText(version, System.Windows.Forms.Application.ProductVersion);
                Assert.False((bool)check.Invoke(new CheckUpdate(), new object[] { true }));

                // With no version file the check fails and updateInformation stays null.
                File.Delete(version);
                update = new CheckUpdate();
                Assert.False((bool)check.Invoke(update, new object[] { true }));
                Assert.Null(update.updateInformation);
            }
            finally
            {
                // Restores the file so later runs start from the same served version.
                File.WriteAllText(version, "1.0.0.1");
            }
        }

        [Fact]
        public void FeedbackArrivesWithTheLog()
        {
            // Written before sending so the uploaded log must include it.
            WTLog.FileLine("a line of the log before the feedback");
            bool? sent = null;
            new Feedback { content = "the preview is dark", contact = "tester@example.org" }.Send(ok => sent = ok);
            Assert.True(TestEnv.WaitFor(() => sent != null, 30));
            Assert.True(sent);
            // The last folder in the listing is taken as this upload's.
            string folder = Directory.GetDirectories(Path.Combine(Web, "feedback")).Last();
            var fields = JObject.Parse(File.ReadAllText(Path.Combine(folder, "fields.json")));
            Assert.Equal("the preview is dark", (string)fields["text"]);
            Assert.Equal("tester@example.org", (string)fields["contact"]);
            Assert.Equal(System.Windows.Forms.Application.ProductVersion, (string)fields["pririrex_version"]);
            // The log field names the log file stored beside fields.json.
            string log = File.ReadAllText(Path.Combine(folder, (string)fields["log"]));
            Assert.Contains("a line of the log before the feedback", log);
        }

        [Fact]
        public void StatisticsCollectEachFrameOverTheSavedRecord()
        {
            string file = WTUtils.AppDataFile("statistic.json");
            File.WriteAllText(file, "{\"liveApps\":\"OBS\"}");
            // Clearing the cached record makes Statistic load the seeded file, whose other fields
            // must survive the save.
            typeof(Statistic).GetField("_statInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConnectStatus.ConnectStarted(null);
            Statistic.OnConnectting();
            Thread.Sleep(1100);
            // Brings the total to 1200 calls after the 1.1 s wait; the saved duration is expected
            // to be 1 whole second.
            for (int i = 1; i < 1200; i++) Statistic.OnConnectting();
            var saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("OBS", (string)saved["liveApps"]);
            Assert.Equal(1, (long)saved["connectDurationS"]);
        }

        /// <summary>
        /// Counts recorded uploads whose text contains token; 0 while the folder does not exist
        /// yet.
        /// </summary>
        private static int Uploads(string token)
        {
            string stats = Path.Combine(Web, "stats");
            return Directory.Exists(stats) ? Directory.GetFiles(stats).Count(f => File.ReadAllText(f).Contains(token)) : 0;
        }

        [Fact]
        public void StatisticsUploadDailyOnceAndLaunchEachTime()
        {
            // An empty date makes the daily upload due.
            Settings.RecentUploadDate = "";
            Statistic.Send();
            Assert.True(TestEnv.WaitFor(() => Uploads("<LAUNCH_SHARE_TOKEN>") == 1, 30));
            Assert.Equal(1, Uploads("<DAILY_SHARE_TOKEN>"));
            // The daily upload stores today's date as yyyy-MM-dd, which keeps a second send the
            // same day from repeating it.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Settings.RecentUploadDate);

            Statistic.Send();
            Assert.True(TestEnv.WaitFor(() => Uploads("<LAUNCH_SHARE_TOKEN>") == 2, 30));
            Assert.Equal(1, Uploads("<DAILY_SHARE_TOKEN>"));

            // a form post arrives whole
            Assert.Equal("{\"code\":0}", HttpUtils.HttpPost("https://stats.example/space/api/form", "record=a+form+post"));
            // The form body must reach the server intact in one recorded file.
            Assert.Equal(1, Uploads("record=a+form+post"));
        }
    }
}
