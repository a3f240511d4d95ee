/*
 * Static helpers for reading and writing whole UTF-8 text files, copying a stream into a file, and
 * checking whether a file can be opened exclusively. Each method catches every exception. Reads
 * return null, writes log the error, and the lock check returns true.
 */
using System;
using System.IO;
using System.Text;

namespace welviza
{
    internal class FileUtils
    {
        public static string ReadText(string path)
        {
            string text = "";
            try
            {
                using (var sr = new StreamReader(path, Encoding.UTF8))
                {
                    string line;
                    // ReadLine strips every line ending, so the lines are joined again with "\n".
                    // A file holding "a\r\nb" comes back as "a\nb".
                    while ((line = sr.ReadLine()) != null)
                    {
                        text += line + "\n";
                    }
                }
                // This drops the "\n" added after the last line. For an empty file the text is
                // still empty, so Substring throws and the method returns null, as it does for a
                // read failure.
                text = text.Substring(0, text.Length - 1);
            }
            catch (Exception)
            {
                text = null;
            }

            return text;
        }

        public static void WriteText(string path, string text)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the text replaces its old
                // contents.
                using (var fs = new FileStream(path, FileMode.Create))
                using (var sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.Write(text);
                    sw.Flush();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("write file(" + path + ") error: " + e);
            }
        }

        public static void WriteStream(string fileName, Stream stream)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Create))
                using (var bw = new BinaryWriter(fs))
                {
                    var buffer = new byte[1024];
                    int len;
                    do
                    {
                        // Read returns 0 only at end of stream. Up to 1024 bytes are copied each
                        // pass.
                        len = stream.Read(buffer, 0, buffer.Length);
                        if (len > 0) bw.Write(buffer, 0, len);
                    } while (len > 0);
                }
            }
            catch (Exception e)
            {
                WTLog.e("write file(" + fileName + ") error: " + e);
            }
        }

        public static bool FileIsLocked(String file)
        {
            try
            {
                // FileShare.None fails while any other handle is open on the file. A missing or
                // unreadable file also throws, so it is reported as locked too.
                using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }

                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
