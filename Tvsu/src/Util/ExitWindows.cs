using System.Diagnostics;

namespace Tvsu.Util
{
    /// <summary>
    /// The pending restart: installers that must not restart the machine themselves set
    /// BNeedReboot, and RestartSystem asks shutdown.exe for the restart.
    /// </summary>
    public static class ExitWindows
    {
        public static bool BNeedReboot { get; set; }

        public static void RestartSystem()
        {
            ProcessStartInfo info = new ProcessStartInfo("shutdown.exe", "/r /t 0");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
