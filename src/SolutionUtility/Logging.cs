using System;
using System.IO;

namespace SolutionUtility
{
    /// <summary>
    /// Appends trace lines to one log file a day under the application's base directory.
    /// </summary>
    public static class Logging
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// Writes the message on a line of its own, after the time it was written.
        /// </summary>
        public static void WriteLog(string message)
        {
            DateTime now = DateTime.Now;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log_" + now.ToString("yyyyMMdd") + ".txt");
            lock (fileLock)
            {
                File.AppendAllText(path, now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
