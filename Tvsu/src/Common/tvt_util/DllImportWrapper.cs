using System;
using System.Diagnostics;
using System.IO;

namespace Common.tvt_util
{
    /// <summary>Native helpers of the program, as delegates.</summary>
    public static class DllImportWrapper
    {
        /// <summary>Kills the running processes of a program file, e.g. "UNCServer.exe".</summary>
        public static Action<string> KillProcessFunc = file =>
        {
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(file)))
            {
                process.Kill();
            }
        };
    }
}
