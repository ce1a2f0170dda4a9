using System;
using System.Diagnostics;
using System.IO;

namespace Tvsu.Installer
{
    /// <summary>
    /// Runs the switch line that WindowsServiceInstaller builds:
    /// " /execute COMMAND /arguments ARGS /directory DIR /type TYPE [/hide]". COMMAND and Offer run
    /// the command in DIR (a file there, else a name on PATH); SHELL opens it through the shell;
    /// INF and INF_BY_COMPATIBLE_ID install the inf file in DIR for the id in ARGS with pnputil.exe.
    /// </summary>
    public class Executor
    {
        private readonly string command;
        private readonly string arguments;
        private readonly string directory;
        private readonly string type;
        private readonly bool hide;

        public Executor(string completeCommand)
        {
            string line = completeCommand;
            hide = line.EndsWith(" /hide");
            if (hide)
            {
                line = line.Substring(0, line.Length - " /hide".Length);
            }
            int typeAt = line.LastIndexOf(" /type ");
            int directoryAt = line.LastIndexOf(" /directory ", typeAt);
            int argumentsAt = line.IndexOf(" /arguments ");
            command = line.Substring(" /execute ".Length, argumentsAt - " /execute ".Length);
            arguments = line.Substring(argumentsAt + " /arguments ".Length, directoryAt - argumentsAt - " /arguments ".Length);
            directory = line.Substring(directoryAt + " /directory ".Length, typeAt - directoryAt - " /directory ".Length);
            type = line.Substring(typeAt + " /type ".Length);
        }

        /// <summary>
        /// Starts the command; unless returnAtOnce is set, waits for it and gives its exit code.
        /// </summary>
        public int Execute(bool returnAtOnce)
        {
            string file = Path.Combine(directory, command);
            ProcessStartInfo info = new ProcessStartInfo(File.Exists(file) ? file : command, arguments);
            if (type.StartsWith("INF"))
            {
                info = new ProcessStartInfo("pnputil.exe", "/add-driver \"" + file + "\" /install /hwid \"" + arguments + "\"");
            }
            // Mono splits the argument line by shell rules, where a backslash escapes the next
            // character; doubled, each one reaches the program as written, e.g. \\server\share.
            info.Arguments = info.Arguments.Replace("\\", "\\\\");
            info.WorkingDirectory = directory;
            info.UseShellExecute = type == "SHELL";
            info.CreateNoWindow = hide;
            info.WindowStyle = hide ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;
            using (Process process = Process.Start(info))
            {
                if (returnAtOnce)
                {
                    return 0;
                }
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
