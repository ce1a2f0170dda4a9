using System;
using System.Diagnostics;
using System.IO;

namespace Tvsu.Util
{
    public static class Tools
    {
        /// <summary>Kills the running processes of a detection tool (by file name); stopped tells whether one was.</summary>
        public static void StopExternalDetection(string filename, out bool stopped)
        {
            stopped = false;
            string name = Path.GetFileNameWithoutExtension(filename);
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (string.Compare(process.ProcessName, name, true) == 0 || string.Compare(process.ProcessName, filename, true) == 0)
                    {
                        process.Kill();
                        stopped = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Restarts the WMI service with net stop and net start; a failure is ignored.</summary>
        public static void RestartWMIService()
        {
            foreach (string args in new[] { "stop winmgmt /y", "start winmgmt" })
            {
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo("net.exe", args) { UseShellExecute = false, CreateNoWindow = true };
                    using (Process process = Process.Start(info))
                    {
                        process.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Leaves the program.</summary>
        public static void SUExitEnvironment()
        {
            System.Environment.Exit(0);
        }

        /// <summary>True on Windows 8 and 8.1 (NT 6.2 and 6.3).</summary>
        public static bool IsWin8()
        {
            Version v = System.Environment.OSVersion.Version;
            return System.Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major == 6 && (v.Minor == 2 || v.Minor == 3);
        }
    }
}
