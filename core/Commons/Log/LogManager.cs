/*
 * Creates named loggers that all pass through Write. Write stamps each message with local time,
 * level and name, sends it to trace output and, when LogFile is set, appends it to that file.
 * GetCurrentClassLogger names its logger after the calling source file without extension, which
 * the compiler supplies.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PellaRa.BridaRa.Commons.Log
{
    /// <summary>
    /// Hands out loggers that append to one log file (set by <see cref="LogFile"/>, by default in the program's data folder).
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// This one lock is shared by every logger, so appends from different threads do not
        /// interleave.
        /// </summary>
        private static readonly object _lock = new object();

        public static string LogFile { get; set; }

        public static ILogger GetLogger(string name)
        {
            return new FileLogger(name);
        }

        public static ILogger GetCurrentClassLogger([CallerFilePath] string callerFile = "")
        {
            // Backslashes are turned into slashes so that a Windows path is split correctly on any
            // platform.
            return new FileLogger(Path.GetFileNameWithoutExtension(callerFile.Replace('\\', '/')));
        }

        internal static void Write(string level, string name, string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, name, message);
            System.Diagnostics.Trace.WriteLine(line);
            // With no file set, messages go to trace output only.
            if (string.IsNullOrEmpty(LogFile)) return;
            lock (_lock)
            {
                try
                {
                    // The folder is created on every write, so LogFile can point to a new
                    // directory at any time.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFile)));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // a locked or full log file must not stop the program
                }
            }
        }

        private class FileLogger : ILogger
        {
            private readonly string _name;

            public FileLogger(string name)
            {
                _name = name;
            }

            public void Debug(string message) => Write("DEBUG", _name, message);
            public void Info(string message) => Write("INFO", _name, message);
            public void Warn(string message) => Write("WARN", _name, message);
            public void Error(string message) => Write("ERROR", _name, message);
            /// <summary>
            /// A null exception is logged with an empty message.
            /// </summary>
            public void Error(Exception exception) => Write("ERROR", _name, exception?.ToString());
            /// <summary>
            /// A malformed format string throws FormatException to the caller.
            /// </summary>
            public void Error(string format, params object[] args) => Write("ERROR", _name, string.Format(format, args));
        }
    }
}
