/*
 * Manages two sets of COM filter DLLs, one per resolution, each with 32-bit, 64-bit and vertical
 * variants, by registering and unregistering them through regsvr32. DriverEntry holds the four
 * relative paths of one set and runs regsvr32 over them. DriverManager owns a 720p and a 1080p
 * entry and tracks which one is current. It switches by unregistering both sets before registering
 * the target, and changes the current type only when that registration succeeds.
 */
namespace welviza.driver
{
    class DriverEntry
    {
        public readonly string x86;
        public readonly string x86_vertical;
        public readonly string x64;
        public readonly string x64_vertical;

        public DriverEntry(string res)
        {
            // A relative folder such as "720p" gives "720p\welviza.dll"; the install path is
            // resolved later in Regsvr.
            x86 = System.IO.Path.Combine(res, "welviza.dll");
            x86_vertical = System.IO.Path.Combine(res, "welviza_vertical.dll");
            x64 = System.IO.Path.Combine(res, "welviza64.dll");
            x64_vertical = System.IO.Path.Combine(res, "welviza_vertical64.dll");
        }

        public DriverEntry(string x86, string x86_vertical, string x64, string x64_vertical)
        {
            this.x86 = x86;
            this.x86_vertical = x86_vertical;
            this.x64 = x64;
            this.x64_vertical = x64_vertical;
        }

        /// <summary>
        /// Returns on the first locked file, checking x86, x86_vertical, x64, then x64_vertical.
        /// The path is passed to FileUtils.FileIsLocked as stored, whereas CheckFiles and Regsvr
        /// resolve it through WTUtils.AppInstalledFilePath.
        /// </summary>
        public bool IsUsing()
        {
            if (FileUtils.FileIsLocked(x86))
            {
                WTLog.FileLine(x86 + " is using!");
                return true;
            }
            if (FileUtils.FileIsLocked(x86_vertical))
            {
                WTLog.FileLine(x86_vertical + " is using!");
                return true;
            }
            if (FileUtils.FileIsLocked(x64))
            {
                WTLog.FileLine(x64 + " is using!");
                return true;
            }
            if (FileUtils.FileIsLocked(x64_vertical))
            {
                WTLog.FileLine(x64_vertical + " is using!");
                return true;
            }
            return false;
        }

        public string[] Files()
        {
            return new string[] { x86, x86_vertical, x64, x64_vertical };
        }

        /// <summary>
        /// Returns the two architecture variants of one orientation, x86 first.
        /// </summary>
        public string[] Files(bool vertical)
        {
            if (!vertical)
                return new string[] { x86, x64 };
            return new string[] { x86_vertical, x64_vertical };
        }

        public bool CheckFiles()
        {
            foreach (var x in Files())
            {
                if (!System.IO.File.Exists(WTUtils.AppInstalledFilePath(x)))
                {
                    WTLog.FileLine(x + " not exits!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// If any unregistration fails, the short-circuit &amp;&amp; skips Sign entirely.
        /// </summary>
        public bool Resign()
        {
            return Unsign() && Sign();
        }

        public bool Unsign()
        {
            WTLog.FileLine("unsign driver files...");
            // Stops at the first regsvr32 failure, so files earlier in the list are already
            // unregistered and later ones keep their previous state.
            foreach (var x in Files())
            {
                if (!Regsvr(x, false))
                    return false;
            }
            WTLog.FileLine("unsign driver files success!");
            return true;
        }

        public bool Sign()
        {
            WTLog.FileLine("sign driver files...");
            foreach (var x in Files())
            {
                if (!Regsvr(x, true))
                    return false;
            }
            WTLog.FileLine("sign driver files success!");
            return true;
        }

        /// <summary>
        /// Runs regsvr32 silently (/s), adding /u to unregister, and blocks until it exits. Any
        /// non-zero exit code counts as failure.
        /// </summary>
        private static bool Regsvr(string dll, bool sign)
        {
            string file = WTUtils.AppInstalledFilePath(dll);
            string args;
            if (sign)
                args = $"/s \"{file}\"";
            else
                args = $"/u /s \"{file}\"";
            using (var p = System.Diagnostics.Process.Start("regsvr32.exe", args))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    WTLog.FileLine("regsvr32 " + args + " failed! exit code: " + p.ExitCode);
                    return false;
                }
            }
            return true;
        }
    }

    public class DriverManager
    {
        private DriverEntry curDriver;
        private DriverType curType;

        private readonly DriverEntry _720p = new DriverEntry("720p");
        private readonly DriverEntry _1080p = new DriverEntry("1080p");

        /// <summary>
        /// Any type other than T_720p selects the 1080p entry.
        /// </summary>
        public DriverManager(DriverType type)
        {
            curType = type;
            curDriver = type == DriverType.T_720p ? _720p : _1080p;
        }

        public DriverType CurDriverType()
        {
            return curType;
        }

        public bool Is1080p()
        {
            return curType == DriverType.T_1080p;
        }

        public bool ResignCurDriver()
        {
            return curDriver.Resign();
        }

        public bool DriverFilesIsOk()
        {
            return _720p.CheckFiles() && _1080p.CheckFiles();
        }

        public bool AnyDriverIsUsing()
        {
            return _720p.IsUsing() || _1080p.IsUsing();
        }

        /// <summary>
        /// Asking for the current type returns true without running regsvr32.
        /// </summary>
        public bool SwitchTo(DriverType type)
        {
            if (curType == type)
                return true;
            WTLog.FileLine("switch driver from " + curType + " -> " + type);

            // unsign all drivers
            _720p.Unsign();
            // Neither Unsign result is used, so success depends only on Sign of the target. If
            // that fails, curType and curDriver keep their old values although both sets have been
            // unregistered.
            _1080p.Unsign();

            bool success;
            if (type == DriverType.T_720p)
            {
                success = _720p.Sign();
                if (success)
                {
                    curDriver = _720p;
                    curType = type;
                }
            }
            else
            {
                success = _1080p.Sign();
                if (success)
                {
                    curDriver = _1080p;
                    curType = type;
                }
            }
            if (!success)
            {
                WTLog.FileLine("Driver " + type + " sign failed!");
                return false;
            }
            WTLog.FileLine("Driver " + type + " sign success!");
            return true;
        }

        /// <summary>
        /// As in the constructor, any type other than T_720p maps to the 1080p set.
        /// </summary>
        public string[] Files(DriverType type, bool vertical)
        {
            return (type == DriverType.T_720p) ? _720p.Files(vertical) : _1080p.Files(vertical);
        }

        public string[] Files(DriverType type)
        {
            return (type == DriverType.T_720p) ? _720p.Files() : _1080p.Files();
        }
    }
}
