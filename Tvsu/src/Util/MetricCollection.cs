/*
 * Appends usage records to metrics.log in the sessionSE subfolder of the app data folder, one line
 * per record. Each line holds a sortable local timestamp, the record kind, then the fields, all
 * joined by '|'.
 */
using System;
using System.IO;
using Tvsu.Environment;

namespace Tvsu.Util
{
    /// <summary>
    /// Usage records (installs and exceptions), appended one a line to metrics.log in the session
    /// folder, fields separated by '|'.
    /// </summary>
    public static class MetricCollection
    {
        private static readonly object sync = new object();

        /// <summary>How the program was started (the invocation style).</summary>
        public static string LaunchMode
        {
            get { return EnvironmentManager.Instance.InvokeStyle; }
        }

        /// <summary>
        /// The path is rebuilt from the app data folder on each use.
        /// </summary>
        private static string File
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "metrics.log"); }
        }

        public static void Exception(string message)
        {
            // Each CR LF pair becomes a space so a multi-line message stays on one line; a lone LF
            // is kept.
            Append("Exception", message.Replace("\r\n", " "));
        }

        public static void InstallUpdate(string launchMode, string id, string title, string severity, string result,
            string repositoryType, string versions, string userType, string installerExecuted, string additionalInfo)
        {
            // The argument order here sets the column order of the record. A field that contains
            // '|' is written as it is.
            Append("InstallUpdate", launchMode, id, title, severity, result, repositoryType, versions, userType, installerExecuted, additionalInfo);
        }

        private static void Append(params string[] fields)
        {
            // The lock serializes writers within this process.
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(File));
                System.IO.File.AppendAllText(File, DateTime.Now.ToString("s") + "|" + string.Join("|", fields) + System.Environment.NewLine);
            }
        }
    }
}
