using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace welviza.Tests
{
    /// <summary>
    /// Gives the tests their own app-data folder and registry, and stubs/bin on PATH.
    /// </summary>
    static class TestEnv
    {
        public static readonly string RepoRoot;
        public static readonly string TempDir;

        static TestEnv()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "welviza-tools.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            RepoRoot = dir;
            TempDir = Path.Combine(Path.GetTempPath(), "welviza-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(TempDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TempDir, "data"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TempDir, "registry"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// What the program's start does before any connect: the decoders are set up.
        /// </summary>
        public static void Init()
        {
            Assert.True(welviza.driver.WTNative.InitH264Decoder());
        }

        /// <summary>
        /// Polls done every 100 ms for up to seconds; its last answer.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++) System.Threading.Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Runs a command and returns its exit code.
        /// </summary>
        public static int Run(string exe, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
