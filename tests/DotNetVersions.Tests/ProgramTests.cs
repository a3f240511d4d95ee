/*
 * Runs the tools program inside this process by invoking the entry point of the loaded tools
 * assembly, capturing what it writes to Console.Out and returning its exit code with that text.
 * Each test first shapes the NDP v4 Full key with SetKey, then checks the printed version, release
 * number or comparison result, or the file lock check. Parallel runs are turned off for the
 * assembly because the tests share Console.Out, environment variables and that one registry key.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNetVersions.Tests
{
    // Runs tools.exe through its own Main. Mono keeps HKLM under MONO_REGISTRY_PATH, which points
    // at a temporary folder here, so the machine's own registry is never written.
    public class ProgramTests
    {
        private const string NdpPath = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";

        /// <summary>
        /// The static constructor runs once before any member of the class is used, so the registry
        /// path is set before SetKey or Run first touch HKLM; the GUID in N form gives each run a
        /// folder of its own.
        /// </summary>
        static ProgramTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tools-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
        }

        /// <summary>
        /// The args array is wrapped in an object array so that Invoke passes it as Main's single
        /// string[] parameter, and the cast assumes Main returns int. Carriage returns are dropped
        /// so expectations can use bare newlines, and the finally restores Console.Out even when
        /// Main throws.
        /// </summary>
        private static (int code, string output) Run(params string[] args)
        {
            var main = Assembly.Load("tools").EntryPoint;
            var saved = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                var code = (int)main.Invoke(null, new object[] { args });
                return (code, writer.ToString().Replace("\r", ""));
            }
            finally
            {
                Console.SetOut(saved);
            }
        }

        private static void SetKey(string version, int? release)
        {
            // Deleting the whole tree first, with no error when it is absent, keeps values from an
            // earlier test out; with both arguments null the key stays absent.
            Registry.LocalMachine.DeleteSubKeyTree(NdpPath, false);
            if (version == null && release == null)
            {
                return;
            }
            using (var key = Registry.LocalMachine.CreateSubKey(NdpPath))
            {
                if (version != null) key.SetValue("Version", version);
                if (release != null) key.SetValue("Release", release.Value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void BadCommandLinesPrintUsageOrErrorAndFail()
        {
            var none = Run();
            Assert.Equal(-1, none.code);
            Assert.Contains("tools.exe dotnetframework-versions help", none.output);

            var unknown = Run("frobnicate");
            Assert.Equal(-1, unknown.code);
            Assert.Equal("Invalid command: frobnicate\n", unknown.output);

            Assert.Equal((-1, "Usage: checkfileislocked [files]\n"), Run("checkfileislocked"));
        }

        [Fact]
        public void VersionsHelpPrintsUsage()
        {
            var help = Run("dotnetframework-versions", "help");
            Assert.Equal(0, help.code);
            Assert.StartsWith("Usage: dotnet-versions [operator] [version]\nOperators: >, <, >=, <=, ==, !=\n", help.output);
            Assert.Equal((-1, "Invalid operator: what\n"), Run("dotnetframework-versions", "what"));
        }

        [Fact]
        public void VersionsReadTheRegistry()
        {
            SetKey("4.8.04084", 528040);
            Assert.Equal((0, "528040\n"), Run("dotnetframework-versions", "int"));
            // The Version string wins over the release number.
            Assert.Equal((0, "4.8.04084\n"), Run("dotnetframework-versions"));
            // Three words after the command are ignored and the plain version is printed, while
            // the single unknown word what is rejected.
            Assert.Equal((0, "4.8.04084\n"), Run("dotnetframework-versions", "a", "b", "c"));
            Assert.Equal((0, "True\n"), Run("dotnetframework-versions", ">=", "4.8"));
            Assert.Equal((0, "False\n"), Run("dotnetframework-versions", "<", "4.7.2"));
            Assert.Equal((0, "True\n"), Run("dotnetframework-versions", "==", "4.8"));
            // Compared as versions of the release, not as the text of the build version.
            SetKey("4.7.03190", 461814);
            Assert.Equal((0, "True\n"), Run("dotnetframework-versions", ">=", "4.7.2"));
            SetKey("4.7.02558", 461308);
            // Read as a version, 4.7.02558 would be 4.7.2558, above 4.7.2, yet the answer is False
            // because release 461308 stands for 4.7.1, as the theory below also shows.
            Assert.Equal((0, "False\n"), Run("dotnetframework-versions", ">=", "4.7.2"));
            // An unknown operator placed before a version gets the short message, without the
            // word.
            Assert.Equal((-1, "Invalid operator\n"), Run("dotnetframework-versions", "=>", "4.8"));
        }

        [Theory]
        [InlineData(533320, "4.8.1")]
        [InlineData(533319, "4.8")]
        [InlineData(461814, "4.7.2")]
        [InlineData(461308, "4.7.1")]
        [InlineData(394254, "4.6.1")]
        [InlineData(378389, "4.5")]
        public void ReleaseNumberGivesVersionWhenNoVersionString(int release, string expected)
        {
            SetKey(null, release);
            Assert.Equal((0, expected + "\n"), Run("dotnetframework-versions"));
            Assert.Equal((0, "True\n"), Run("dotnetframework-versions", "==", expected));
        }

        [Fact]
        public void MissingKeyOrTooOldReleaseFails()
        {
            // 378388 is one below the release number that gives 4.5, so no version is found: exit
            // -1 and no output.
            SetKey(null, 378388);
            Assert.Equal((-1, ""), Run("dotnetframework-versions"));
            SetKey("4.8", null);
            // Without a Release value the int form prints -1 yet exits 0; a comparison with no
            // version at all prints False but exits -1.
            Assert.Equal((0, "-1\n"), Run("dotnetframework-versions", "int"));
            SetKey(null, null);
            Assert.Equal((0, "-1\n"), Run("dotnetframework-versions", "int"));
            Assert.Equal((-1, ""), Run("dotnetframework-versions"));
            Assert.Equal((-1, "False\n"), Run("dotnetframework-versions", ">", "4.5"));
        }

        [Fact]
        public void CheckFileIsLockedReportsFirstLockedFile()
        {
            var free = Path.GetTempFileName();
            var locked = Path.GetTempFileName();
            var missing = free + ".missing";
            Assert.Equal((0, "False \n"), Run("checkfileislocked", missing, free));
            using (File.Open(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // Only the first locked path is printed, even though it is listed twice; a missing
                // path counts as free, and the all-free answer keeps a space before its empty
                // name.
                Assert.Equal((0, "True " + locked + "\n"), Run("checkfileislocked", free, locked, locked));
            }
            Assert.Equal((0, "False \n"), Run("checkfileislocked", locked));
        }
    }
}
