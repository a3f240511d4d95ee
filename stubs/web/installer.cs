// Placeholder of the installer of a newer version (a host program), built by the bench with mcs
// into the release folder the web stand-in serves, as a .NET program so that Mono starts the
// downloaded file: appends a line with its arguments to BENCH_DIR/installer.log.
using System;
using System.IO;

class Installer
{
    static void Main(string[] args)
    {
        string dir = Environment.GetEnvironmentVariable("BENCH_DIR") ?? "/tmp";
        File.AppendAllText(Path.Combine(dir, "installer.log"), "installer started: " + string.Join(" ", args) + "\n");
    }
}
