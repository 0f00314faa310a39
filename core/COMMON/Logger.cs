/*
 * Every overload reduces its arguments to a level and one line of text and passes them to Write,
 * which appends them to the shared file. Some overloads add a module::method: prefix, and those
 * given an exception add its full ToString.
 */
using System;
using System.IO;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// Appends dated lines to DORDARIA.DB.log beside the program. Every method is static and works
    /// before Instance() is called.
    /// </summary>
    public class Logger
    {
        private static readonly object FileLock = new object();
        private static Logger instance;

        public static Logger Instance()
        {
            if (instance == null)
                instance = new Logger();
            return instance;
        }

        public static void InfoLog(string message)
        {
            Write("INFO", message);
        }

        public static void DebugLog(string message)
        {
            Write("DEBUG", message);
        }

        public static void DebugLog(string module, string method, string message)
        {
            Write("DEBUG", module + "::" + method + ": " + message);
        }

        public static void ErrorLog(string message)
        {
            Write("ERROR", message);
        }

        public static void ErrorLog(string message, Exception ex)
        {
            Write("ERROR", message + " " + ex);
        }

        public static void ErrorLog(string module, string method, string message)
        {
            Write("ERROR", module + "::" + method + ": " + message);
        }

        public static void ErrorLog(string module, string method, string message, Exception ex)
        {
            Write("ERROR", module + "::" + method + ": " + message + " " + ex);
        }

        private static void Write(string level, string message)
        {
            // I/O and access failures are swallowed, so a full disk or a read-only folder drops
            // the line instead of throwing to the caller.
            try
            {
                // The lock serializes appends from this process's threads so their lines do not
                // interleave.
                lock (FileLock)
                {
                    // Each line is the local time to the second, the level in brackets, then the
                    // text, as in "[ERROR] ZipUtil::Zip: IOException: ..." after the timestamp.
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DORDARIA.DB.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
