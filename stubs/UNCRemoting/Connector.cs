// Stand-in of the share server (UNCServer) and its client: a share \\server\share\rest lies at
// $UNC_ROOT/server/share/rest. The server reaches every share that holds no .credentials file
// (a share that asks for credentials is reached with net use only).
using System;
using System.IO;

namespace UNCRemoting
{
    public enum UNCAction
    {
        PINGUNC,
        DOWNLOAD
    }

    public class GeneralStatus
    {
        public bool IsSuccess { get; set; }
    }

    public class DownloadStatus : GeneralStatus
    {
        public long DownloadSize { get; set; }
    }

    public class Connector
    {
        /// <summary>The answer to the last DoEvent.</summary>
        public object Current { get; private set; }

        /// <summary>
        /// PINGUNC takes a share path and answers a GeneralStatus; DOWNLOAD takes a file bean
        /// (ServerPath, TempLocalPath) and copies the file, answering a DownloadStatus, or throws
        /// IOException when the share cannot be reached.
        /// </summary>
        public void DoEvent(UNCAction action, object argument)
        {
            if (action == UNCAction.PINGUNC)
            {
                Current = new GeneralStatus { IsSuccess = Reachable((string)argument) };
                return;
            }
            string server = (string)argument.GetType().GetProperty("ServerPath").GetValue(argument, null);
            string target = (string)argument.GetType().GetProperty("TempLocalPath").GetValue(argument, null);
            if (!Reachable(server))
            {
                throw new IOException("The share of " + server + " cannot be reached.");
            }
            File.Copy(Map(server), target, true);
            Current = new DownloadStatus { IsSuccess = true, DownloadSize = new FileInfo(target).Length };
        }

        /// <summary>Where a \\server\share\rest path lies on this machine.</summary>
        public static string Map(string unc)
        {
            string[] parts = unc.TrimStart('\\').Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(Environment.GetEnvironmentVariable("UNC_ROOT") ?? "/", Path.Combine(parts));
        }

        private static bool Reachable(string unc)
        {
            string[] parts = unc.TrimStart('\\').Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!unc.StartsWith(@"\\") || parts.Length < 2)
            {
                return false;
            }
            string share = Map(@"\\" + parts[0] + @"\" + parts[1]);
            return Directory.Exists(share) && !File.Exists(Path.Combine(share, ".credentials")) && (File.Exists(Map(unc)) || Directory.Exists(Map(unc)));
        }
    }
}
