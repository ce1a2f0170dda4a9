using System.IO;
using Tvsu.Engine;
using Tvsu.Environment;

namespace Tvsu.Egather
{
    /// <summary>
    /// Runs the inventory tool IA.exe of the install folder once and keeps what it found, until
    /// InvalidateEgather drops it.
    /// </summary>
    public static class EgatherManager
    {
        private static EgatherParser egather;

        public static EgatherParser Egather
        {
            get
            {
                if (egather == null)
                {
                    string file = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "egather.xml");
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.Delete(file);
                    WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "IA.exe", "\"" + file + "\"");
                    egather = new EgatherParser(file);
                }
                return egather;
            }
        }

        public static void InvalidateEgather()
        {
            egather = null;
        }
    }
}
