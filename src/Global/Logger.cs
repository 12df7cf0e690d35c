/*
 * Appends one line per call to logs/<name>.log under the application base directory, stamped with
 * local time to the millisecond and tagged ERROR or DEBUG.
 */
using System;
using System.IO;

namespace Global
{
    /// <summary>
    /// 日志，写入程序目录下 logs 文件夹
    /// </summary>
    public static class Logger
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 错误日志
        /// </summary>
        public static void Error(string message, string name) => Write("ERROR", message, name);

        /// <summary>
        /// 调试日志
        /// </summary>
        public static void Debug(string message, string name) => Write("DEBUG", message, name);

        private static void Write(string level, string message, string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            // The lock keeps lines from threads of this process from interleaving; other processes
            // are not covered.
            lock (locker)
            {
                // CreateDirectory does nothing when the folder exists, so it can safely run on
                // every write.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, name + ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
