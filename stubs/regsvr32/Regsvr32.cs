// Stand-in for Windows' regsvr32.exe and the camera filters it registers (a device driver):
// "/s FILE" registers, "/u /s FILE" unregisters, by writing or removing the filter's
// InprocServer32 key, whose default value names the file, in Mono's registry.
using System;
using System.IO;
using Microsoft.Win32;

static class Regsvr32
{
    private const string FILTER_CLSID = "{B5FF52FC-7EBA-46A9-B43D-C8B225209701}";
    private const string VERTICAL_FILTER_CLSID = "{27B05C2D-93DC-474A-A5DA-9BBA34CB2A9C}";

    static int Main(string[] args)
    {
        bool unregister = Array.IndexOf(args, "/u") >= 0;
        string file = null;
        foreach (var arg in args)
        {
            // switches are a slash and a letter
            if (!(arg.Length == 2 && arg[0] == '/')) file = arg.Replace('\\', '/');
        }
        if (file == null || !File.Exists(file))
        {
            Console.Error.WriteLine("regsvr32: module \"" + file + "\" failed to load");
            return 3;
        }
        file = Path.GetFullPath(file);
        string name = Path.GetFileNameWithoutExtension(file);
        string clsid = (name.Contains("vertical") ? VERTICAL_FILTER_CLSID : FILTER_CLSID);
        // 32-bit filters register in the 32-bit view of the classes
        string clsidKey = (name.EndsWith("64") ? "CLSID\\" : "WOW6432Node\\CLSID\\") + clsid;

        if (unregister)
        {
            using (var key = Registry.ClassesRoot.OpenSubKey(clsidKey + "\\InprocServer32"))
            {
                if (key == null || (key.GetValue("") as string) != file) return 0;
            }
            Registry.ClassesRoot.DeleteSubKeyTree(clsidKey, false);
        }
        else
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(clsidKey + "\\InprocServer32"))
            {
                key.SetValue("", file);
                key.SetValue("ThreadingModel", "Both");
                key.Flush();
            }
        }
        return 0;
    }
}
