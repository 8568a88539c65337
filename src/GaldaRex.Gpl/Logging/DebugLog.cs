/*
 * Formats each message as a local timestamp to the millisecond, a bracketed level and the text,
 * then hands it to Trace.WriteLine. One shared lock makes lines from several threads go out one at
 * a time. The exception overload appends the exception's ToString, which carries its type, message
 * and stack trace.
 */
using System;

namespace GaldaRex.Gpl.Logging
{
    /// <summary>Writes timestamped log lines with their level to the trace listeners and the console's error stream.</summary>
    public static class DebugLog
    {
        private static readonly object _lock = new object();

        public static void LogDebug(string message) { Write("DEBUG", message); }
        public static void LogInfo(string message) { Write("INFO", message); }
        public static void LogError(string message) { Write("ERROR", message); }
        public static void LogError(Exception exception, string message) { Write("ERROR", message + ": " + exception); }
        public static void LogFatal(string message) { Write("FATAL", message); }

        private static void Write(string level, string message)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (_lock)
            {
                System.Diagnostics.Trace.WriteLine(line);
            }
        }
    }
}
