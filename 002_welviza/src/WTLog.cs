/*
 * Writes timestamped lines to the console and to one log file per run in the app-data wtlog
 * folder, and can join recent log files into one string. WTLog is the static entry point, and its
 * file writes go through LogFileMgr. On first use, LogFileMgr creates the current LogFile, deletes
 * all but the last ten older files by sorted name and remembers the rest for reading. LogFile
 * opens its stream on the first write and reopens it after Read or Close released it, so later
 * writes still reach the same file. Each LogFile operation locks the instance, so lines from
 * different threads don't interleave.
 */
using System.IO;

namespace welviza
{
    class LogFile
    {
        public readonly string filePath;
        /// <summary>
        /// Null until the first Write and again after Read or Close; Write reopens it in append
        /// mode, so earlier content is kept.
        /// </summary>
        private FileStream fileStream;
        public LogFile(string filePath)
        {
            this.filePath = filePath;
        }

        public void Write(string content, bool line)
        {
            // Locking the instance keeps Read and Close from closing the stream while another
            // thread is writing.
            lock (this)
            {
                try
                {
                    if (this.fileStream == null)
                    {
                        this.fileStream = new FileStream(this.filePath, FileMode.Append);
                    }
                    byte[] infoByte = System.Text.Encoding.UTF8.GetBytes(content);
                    this.fileStream.Write(infoByte, 0, infoByte.Length);
                    // The text is UTF-8 encoded, and byte 10 is a line feed, so each line ends
                    // with LF only.
                    if (line)
                    {
                        this.fileStream.WriteByte(10);
                    }
                    // Flushing after every write means a later Read of the file sees every line
                    // written so far.
                    this.fileStream.Flush();
                }
                catch (System.Exception e)
                {
                    // Failures only go to standard error, so logging never throws to the caller;
                    // if the open failed, the stream stays null and the next Write tries again.
                    System.Console.Error.WriteLine(e);
                }
            }
        }

        public string GetFileName()
        {
            return Path.GetFileName(this.filePath);
        }

        public string Read()
        {
            string res;
            lock (this)
            {
                // The stream is closed before reading, so the file isn't held open for writing
                // while it is read; the next Write reopens it.
                if(this.fileStream != null)
                {
                    this.fileStream.Flush();
                    this.fileStream.Close();
                    this.fileStream = null;
                }
                // If nothing was ever written, the file doesn't exist yet and ReadAllText throws;
                // ReadAllLogData catches that.
                res = File.ReadAllText(this.filePath);
            }
            return res;
        }

        public void Close()
        {
            lock (this)
            {
                if (this.fileStream != null)
                {
                    this.fileStream.Flush();
                    this.fileStream.Close();
                    this.fileStream = null;
                }
            }
        }
    };

    class LogFileMgr
    {
        /// <summary>
        /// Created on first use by GetLogFile and kept for the rest of the process.
        /// </summary>
        private static LogFile curLogFile = null;
        /// <summary>
        /// Paths of the older log files that NewLogFile kept. The list object is also the lock that
        /// guards the creation of curLogFile.
        /// </summary>
        private static System.Collections.Generic.List<string> otherLogFiles = new System.Collections.Generic.List<string>();

        public static LogFile GetLogFile()
        {
            // The lock makes sure only one LogFile is created, even if several threads log to file
            // for the first time together.
            lock (otherLogFiles)
            {
                if (curLogFile == null)
                {
                    curLogFile = NewLogFile();
                }
                return curLogFile;
            }
        }

        private static LogFile NewLogFile()
        {
            string dir = WTUtils.AppDataFile("wtlog");	

	    try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string[] files = Directory.GetFiles(dir);
                if (files != null && files.Length > 0) {
                    // Names are timestamps, so sorting puts them in age order. With 13 files,
                    // indices 0 to 2 (i < 13 - 10) are deleted and 3 to 12 are recorded. That
                    // leaves at most ten older files beside the new one.
                    System.Array.Sort(files);
                    for (int i = 0; i < files.Length; ++i)
                    {
                        if (i < files.Length - 10)
                        {
                            try
                            {
                                File.Delete(files[i]);
                            }
                            catch(System.Exception e)
                            {
                                System.Console.Error.WriteLine(e);
                            }
                        }
                        else
                        {
                            otherLogFiles.Add(files[i]);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure here only skips the cleanup; a new LogFile is still returned.
                System.Console.Error.WriteLine(e);
            }

            // Millisecond timestamps make names sort in creation order, which the pruning above
            // depends on.
            string time = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
            return new LogFile(dir + @"\" + time + ".log");
        }

        public static void Close()
        {
            // Does nothing if no file line was ever logged. curLogFile stays set, so a later
            // FileLine reopens the same file.
            if (curLogFile != null)
            {
                curLogFile.Close();
            }
        }

        /// <summary>
        /// Joins the older files and then the current one, each under a header line with its file
        /// name and separated by two blank lines. Reading the current file closes its stream until
        /// the next write.
        /// </summary>
        public static string ReadAllLogData()
        {
            string res = "";
            foreach(string f in otherLogFiles)
            {
                try
                {
                    string c = File.ReadAllText(f);
                    if (res.Length > 0)
                    {
                        res += "\n\n\n";
                    }
                    res += "============================" + Path.GetFileName(f) + "==========================\n";
                    res += c;
                } 
                catch(System.Exception e)
                {
                    // The failure is logged through FileLine, which may create the current file
                    // here if none existed yet.
                    WTLog.FileLine("Read log file(" + f + " failed: " + e);
                }
            }
            try
            {
                if (LogFileMgr.curLogFile != null)
                {
                    string c = LogFileMgr.curLogFile.Read();
                    if (res.Length > 0)
                    {
                        res += "\n\n\n";
                    }
                    res += "============================" + LogFileMgr.curLogFile.GetFileName() + "==========================\n";
                    res += c;
                }
            }
            catch(System.Exception e)
            {
                WTLog.FileLine("Read log file(" + LogFileMgr.curLogFile + " failed: " + e);
            }
            return res;
        }
    }

    public class WTLog
    {
        /// <summary>
        /// When true, FileLine(string) still prints to the console but skips the file.
        /// </summary>
        public static bool PAUSE_WRITEFILE = false;

        /// <summary>
        /// Writes only to standard output, and e below only to standard error; both prefix Tag and
        /// print "null" for a null argument.
        /// </summary>
        public static void i(string content)
        {
            // 添加时间属性
            content = Tag() + (content ?? "null");
            System.Console.WriteLine(content);
        }

        public static void i(object obj)
        {
            System.Console.WriteLine(Tag() + (obj ?? "null"));
        }

        public static void e(string content)
        {
            System.Console.Error.WriteLine(Tag() + (content ?? "null"));
        }

        public static void e(object obj)
        {
            System.Console.Error.WriteLine(Tag() + (obj ?? "null"));
        }

        public static void FileLine(string content)
        {
            FileLine(content, true);
        }

        public static void FileLine(string content, bool console)
        {
            // 添加时间属性
            content = Tag() + (content ?? "null");
            if (console)
            {
                System.Console.WriteLine(content);
            }
            if (true != PAUSE_WRITEFILE)
            {
                // The first file write of the process creates the log file and prunes old ones
                // inside GetLogFile.
                LogFile logFile = LogFileMgr.GetLogFile();
                // 换行写日志
                logFile.Write(content, true);
            }
        }

        /// <summary>
        /// Unlike FileLine(string), this overload prints nothing at all while writing is paused,
        /// not even to the console.
        /// </summary>
        public static void FileLine(System.Exception e)
        {
            if (true != PAUSE_WRITEFILE)
            {
                WTLog.FileLine(e.ToString());
            }
        }

        public static string ReadAllLogData()
        {
            return LogFileMgr.ReadAllLogData();
        }

        public static void Close()
        {
            LogFileMgr.Close();
        }

        /// <summary>
        /// Local time to the millisecond followed by " - ", so every line starts with the moment it
        /// was logged.
        /// </summary>
        private static string Tag()
        {
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - ";
        }
    }
}
