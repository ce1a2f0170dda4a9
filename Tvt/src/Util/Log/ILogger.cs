using System;

namespace Tvt.Util.Log
{
    /// <summary>
    /// Writes log messages of a given level.
    /// </summary>
    public interface ILogger
    {
        void LogHead(string loghead);

        void Log(Level level, string msg);

        void Log(Level level, string msg, Exception ex);

        /// <summary>
        /// Lets callers skip building a message for a level that would not be written.
        /// </summary>
        bool IsLoggeable(Level level);
    }

    /// <summary>
    /// Log levels, from the most detailed to the most severe.
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// Larger values are more severe, so levels can be compared numerically.
        /// </summary>
        Finest = 1,
        Finer = 2,
        Fine = 3,
        Info = 4,
        Warning = 5,
        Severe = 6,
        INFO = Info,
        WARNING = Warning,
        WARN = Warning,
        SEVERE = Severe,
        ERROR = Severe,
        DEBUG = Fine
    }
}
