using System;
using System.Linq;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Util;
using Tvt.XmlPackageProcessor;

namespace Tvsu.GenericPackageInstaller
{
    /// <summary>
    /// Installs an update in the current folder: runs each command line of its descriptor as its
    /// install type asks (cmd: a command, shell: through the shell, inf: "file.inf hardware-id"),
    /// and succeeds when every return code is one the descriptor lists (default 0). A package
    /// that forces a reboot then asks for the restart.
    /// </summary>
    public class GenericPackageInstaller
    {
        private readonly Update update;

        public GenericPackageInstaller(Update update)
        {
            this.update = update;
        }

        /// <summary>Percent of the command lines run.</summary>
        public int Progress { get; private set; }

        public bool InstallUpdate(ref int rc)
        {
            Install install = update.Package.Install;
            if (install == null || install.Cmdline == null || install.Cmdline.Length == 0)
            {
                EnvironmentManager.Instance.InstallResultDesc = "The package has no install command";
                return false;
            }
            string directory = System.Environment.CurrentDirectory;
            for (int i = 0; i < install.Cmdline.Length; i++)
            {
                string line = PathExpander.getExpandedPath(install.Cmdline[i].Commad.Trim(), true);
                int space = line.IndexOf(' ');
                string command = space < 0 ? line : line.Substring(0, space);
                string args = space < 0 ? "" : line.Substring(space + 1).Trim();
                switch (install.Type)
                {
                    case InstallType.shell:
                        rc = WindowsServiceInstaller.ExecuteShell(directory, command, args);
                        break;
                    case InstallType.inf:
                        rc = WindowsServiceInstaller.ExecuteInf(directory, command, args);
                        break;
                    default:
                        rc = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, directory, command, args, update.Package.Reboot.Type);
                        break;
                }
                EnvironmentManager.Instance.IsInstallerExecuted = rc != int.MinValue;
                Progress = (i + 1) * 100 / install.Cmdline.Length;
                if (!StringUtilities.ExtractDataFromRCString(install.ReturnCodes).Contains(rc))
                {
                    EnvironmentManager.Instance.InstallResultDesc = rc == int.MinValue ? "Could not run " + command : "";
                    return false;
                }
            }
            if (update.Package.Reboot.Type == RebootType.RebootForced)
            {
                ExitWindows.BNeedReboot = true;
            }
            return true;
        }
    }

    public static class GenericPackageInstallerFactory
    {
        public static GenericPackageInstaller GetInstaller(Update update)
        {
            return new GenericPackageInstaller(update);
        }
    }
}
