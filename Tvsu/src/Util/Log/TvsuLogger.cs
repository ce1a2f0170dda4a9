/*
 * Provides one shared logger that filters by level and appends lines to a file. Log builds
 * "timestamp [LEVEL] message", adding the exception's text when one is given, drops levels below
 * LogLevel, and passes the line to Write. LogHead writes its text as it is, with no timestamp and
 * no level check. Each convenience method fixes a level and goes through Log.
 */
using System;
using System.IO;
using Tvt.Util.Log;

namespace Tvsu.Util.Log
{
    /// <summary>
    /// The program's log: one instance, writing timestamped lines to the file that LogName names
    /// (nothing is written while it is unset), for messages at LogLevel or more severe.
    /// </summary>
    public class TvsuLogger : ILogger
    {
        private static readonly TvsuLogger instance = new TvsuLogger();
        private static readonly object sync = new object();

        public static TvsuLogger Instance { get { return instance; } }

        public static string LogName { get; set; }

        public static Level LogLevel { get; set; } = Level.Info;

        public ILogger Logger { get { return this; } }

        public void LogHead(string loghead)
        {
            Write(loghead);
        }

        public bool IsLoggeable(Level level)
        {
            // Compares levels by the numeric order of the Level enum.
            return level >= LogLevel;
        }

        public void Log(Level level, string msg)
        {
            Log(level, msg, null);
        }

        public void Log(Level level, string msg, Exception ex)
        {
            if (IsLoggeable(level))
            {
                Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Name(level) + "] " + msg + (ex == null ? "" : " " + ex));
            }
        }

        private static string Name(Level level)
        {
            switch (level)
            {
                case Level.Severe: return "SEVERE";
                case Level.Warning: return "WARNING";
                case Level.Info: return "INFO";
                // Fine, Finest and every other level not listed above all print as FINE.
                default: return "FINE";
            }
        }

        private static void Write(string line)
        {
            // A null or empty LogName turns every write into a no-op, so messages logged before it
            // is set are lost.
            string file = LogName;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            // The lock keeps concurrent appends in this process from interleaving. The folder is
            // created on each write because AppendAllText does not create folders.
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.AppendAllText(file, line + System.Environment.NewLine);
            }
        }

        public void Finest(string msg) { Log(Level.Finest, msg); }
        public void Fine(string msg) { Log(Level.Fine, msg); }
        public void Info(string msg) { Log(Level.Info, msg); }
        public void Info(string msg, Exception ex) { Log(Level.Info, msg, ex); }
        public void Warning(string msg) { Log(Level.Warning, msg); }
        public void Warning(string msg, Exception ex) { Log(Level.Warning, msg, ex); }
        public void Severe(string msg) { Log(Level.Severe, msg); }
        public void Severe(string msg, Exception ex) { Log(Level.Severe, msg, ex); }

        /// <summary>
        /// There is nothing to release, because each write opens and closes the file.
        /// </summary>
        public void Close()
        {
        }
    }
}
