/*
 * Command-line tool with two subcommands, chosen by the first argument. One reports or compares
 * the installed .NET Framework 4.5+ version, read from the registry key HKLM NDP\v4\Full. The
 * other tests whether any of the given files can be opened exclusively. Main strips the command
 * name and hands the rest to the subcommand, whose int return becomes the process exit code. The
 * version path reads the registry twice, once for the integer Release value and once for the
 * Version string, and maps release numbers to short names through ReleaseIntToVersion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace DotNetVersions
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: \ntools.exe dotnetframework-versions help\ntools.exe checkfileislocked a.txt b.txt c.txt");
                return -1;
            }

            // Copies the arguments after the command name, so each subcommand sees its own first
            // parameter at index 0.
            var remainingArgs = new List<string>();
            for (var i = 1; i < args.Length; i++)
            {
                remainingArgs.Add(args[i]);
            }

            var command = args[0];
            switch (command)
            {
                case "dotnetframework-versions":
                    return DotNetFrameworkTool(remainingArgs);
                case "checkfileislocked":
                    return CheckFileIsLocked(remainingArgs);
                default:
                    Console.WriteLine("Invalid command: " + command);
                    return -1;
            }
        }

        private static int CheckFileIsLocked(List<string> args)
        {
            if (args.Count < 1)
            {
                Console.WriteLine("Usage: checkfileislocked [files]");
                return -1;
            }

            var isLocked = false;
            var whoIsLocked = "";
            foreach (var arg in args)
            {
                // Paths that do not exist are skipped without output and never count as locked.
                if (File.Exists(arg))
                {
                    try
                    {
                        // Asking for FileShare.None fails while any other handle is open on the
                        // file. The using block is empty because only the success of the open
                        // matters, and the handle is released at once.
                        using (File.Open(arg, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception counts as locked, not only a sharing violation. The loop
                        // stops at the first such file, so at most one name is reported.
                        isLocked = true;
                        whoIsLocked = arg;
                        break;
                    }
                }
            }

            // Prints, for example, "True b.txt", or "False " with a trailing space. The exit code
            // is 0 either way, so callers must read the text.
            Console.WriteLine(isLocked.ToString() + " " + whoIsLocked);
            return 0;
        }

        private static int DotNetFrameworkTool(List<string> args)
        {
            var argc = args.Count;
            // With a single argument, "int" prints the raw release number, which is -1 when
            // unavailable.
            if (argc == 1)
            {
                var option = args[0];
                switch (option)
                {
                    case "int":
                        Console.WriteLine(Get45PlusDotNetFrameworkVersionInt());
                        break;
                    case "help":
                        Console.WriteLine("Usage: dotnet-versions [operator] [version]");
                        Console.WriteLine("Operators: >, <, >=, <=, ==, !=");
                        Console.WriteLine("Version: 4.5.2, 4.6, 4.6.1, 4.6.2, 4.7, 4.7.1, 4.7.2, 4.8, 4.8.1");
                        return 0;
                    default:
                        Console.WriteLine("Invalid operator: " + option);
                        return -1;
                }
                return 0;
            }

            // With zero or more than two arguments, control skips the comparison and prints this
            // raw string.
            var value = Get45PlusDotNetFrameworkVersionString();
            if (argc == 2)
            {
                // Missing registry data prints False and returns -1, whatever operator was given.
                if (string.IsNullOrEmpty(value))
                {
                    Console.WriteLine("False");
                    return -1;
                }

                var op = args[0];
                var toCompare = args[1];
                // The registry "Version" string carries a build number (4.7.2 is "4.7.03190"), so the
                // comparison runs on the short name of the release number, taken as version numbers.
                var release = ReleaseIntToVersion(Get45PlusDotNetFrameworkVersionInt());
                var installed = string.IsNullOrEmpty(release) ? value : release;
                Version installedVersion, versionToCompare;
                // Example: release 461808 maps to "4.7.2". Against "4.7", Version.CompareTo is
                // positive because the undefined build of 4.7 sorts below 2, so ">" prints True
                // and "==" prints False. If either string fails Version.TryParse, a
                // culture-sensitive string comparison is used instead.
                var compared = Version.TryParse(installed, out installedVersion) && Version.TryParse(toCompare, out versionToCompare)
                    ? installedVersion.CompareTo(versionToCompare)
                    : installed.CompareTo(toCompare);
                switch (op)
                {
                    case ">":
                        Console.WriteLine(compared > 0);
                        break;
                    case "<":
                        Console.WriteLine(compared < 0);
                        break;
                    case ">=":
                        Console.WriteLine(compared >= 0);
                        break;
                    case "<=":
                        Console.WriteLine(compared <= 0);
                        break;
                    case "==":
                        Console.WriteLine(compared == 0);
                        break;
                    case "!=":
                        Console.WriteLine(compared != 0);
                        break;
                    default:
                        Console.WriteLine("Invalid operator");
                        return -1;
                }
                return 0;
            }

            // Nothing is printed here; only the -1 exit code signals that no version was found.
            if (string.IsNullOrEmpty(value))
            {
                return -1;
            }

            Console.WriteLine(value);
            return 0;
        }

        private static int Get45PlusDotNetFrameworkVersionInt()
        {
            // The -1 sentinel covers a missing key, a missing Release value and any exception,
            // including a Release value that fails the int cast. ReleaseIntToVersion turns -1 into
            // "".
            int releaseKey = -1;
            try
            {
                using (var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    if (ndpKey == null)
                    {
                        return -1;
                    }
                    if (ndpKey.GetValue("Release") != null)
                    {
                        releaseKey = (int)ndpKey.GetValue("Release");
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }

            return releaseKey;
        }

        private static string Get45PlusDotNetFrameworkVersionString()
        {
            // An empty string means unknown, and callers test it with IsNullOrEmpty.
            string retval = "";
            try
            {
                using (var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    if (ndpKey == null)
                    {
                        return "";
                    }
                    // The registry "Version" string is preferred for printing; comparisons use the
                    // short names that ReleaseIntToVersion returns.
                    if (ndpKey.GetValue("Version") != null)
                    {
                        retval = ndpKey.GetValue("Version").ToString();
                    }
                    else if (ndpKey.GetValue("Release") != null)
                    {
                        // The same int cast as in the integer reader is used here. If it throws,
                        // the catch below returns "".
                        retval = ReleaseIntToVersion((int)ndpKey.GetValue("Release"));
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }

            return retval;
        }

        // Checking the version using >= enables forward compatibility.
        private static string ReleaseIntToVersion(int releaseKey)
        {
            // Thresholds are tested from highest to lowest, so the first match is the newest
            // release not above the key. For example, 461814 fails the 533320 and 528040 tests,
            // then passes 461808 and yields "4.7.2".
            if (releaseKey >= 533320)
                return "4.8.1";
            if (releaseKey >= 528040)
                return "4.8";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            // A non-null release key should mean that 4.5 or later is installed.
            return "";
        }
    }
}
