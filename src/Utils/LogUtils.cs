using System;
using System.IO;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    public static class LogUtils
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// The folder of the patcher's log file, which the failure page opens.
        /// </summary>
        public static string LogFolder
        {
            get { return Path.Combine(Path.GetTempPath(), typeof(LogUtils).Assembly.GetName().Name); }
        }

        /// <summary>
        /// Appends a time-stamped line to the log file; the patcher logs from the worker thread
        /// too, so writes are serialized.
        /// </summary>
        public static void LogInfo(string message)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, "Patcher.log"), string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }
    }
}
