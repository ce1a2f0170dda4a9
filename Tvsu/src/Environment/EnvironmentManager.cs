using System;
using System.IO;
using Microsoft.Win32;
using Tvt.Util.Log;

namespace Tvsu.Environment
{
    /// <summary>
    /// The program's settings. The install folder is InstallationDir under the product key and the
    /// preferences are values under its Preferences key, read through Settings with a default for
    /// each missing value; the setters write the same values back. The rest is this run's state.
    /// </summary>
    public class EnvironmentManager
    {
        private const string PRODUCT_KEY = "SOFTWARE\\Evritra\\System Update";
        private const string PREFERENCES_KEY = "Software\\Evritra\\System Update\\Preferences";
        private const string HKLM = "HKEY_LOCAL_MACHINE";

        private static EnvironmentManager instance;
        private static string appDataFolder;

        public static EnvironmentManager Instance
        {
            get { return instance ?? (instance = new EnvironmentManager()); }
        }

        /// <summary>The install folder, ending with a separator; the program's own folder when unset.</summary>
        public static string InstallDirectory
        {
            get
            {
                string dir = Settings.getRegistryValueSZ(HKLM, PRODUCT_KEY, "InstallationDir") ?? AppDomain.CurrentDomain.BaseDirectory;
                return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>The program data folder under %ALLUSERSPROFILE%, ending with a separator; it holds the session folder sessionSE.</summary>
        public static string GetAppDataFolder()
        {
            if (string.IsNullOrEmpty(appDataFolder))
            {
                string root = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                if (string.IsNullOrEmpty(root))
                {
                    root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                }
                appDataFolder = Path.Combine(root, "Evritra", "SystemUpdate") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(Path.Combine(appDataFolder, "sessionSE"));
            }
            return appDataFolder;
        }

        /// <summary>Registry reads try the native view first where it differs from the process's own.</summary>
        public static bool RegSwitch
        {
            get { return System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess; }
        }

        public static bool ExportToWmi
        {
            get { return IsYes(Preference("ExportToWMI", "NO")); }
        }

        /// <summary>Set when the program runs for the BE service, which reads a result file.</summary>
        public static bool BEServiceMode { get; set; }

        /// <summary>Set when the license notice must be shown again after a rollback.</summary>
        public static bool BRollbackLicenseDisplay { get; set; }

        public static bool IsOfferEnabled()
        {
            return IsYes(Preference("EnableOffer", "NO"));
        }

        public string Disable
        {
            get { return Preference("Disable", "NO"); }
        }

        public string InvokeStyle { get; set; } = "";

        /// <summary>The log file; a relative name lies in the program data folder.</summary>
        public string LoggerFileName
        {
            get { return Path.Combine(GetAppDataFolder(), Preference("LogFileName", "tvsu.log")); }
        }

        public Level LoggerLevel
        {
            get { return (Level)Enum.Parse(typeof(Level), Preference("LogLevel", "Info"), true); }
        }

        /// <summary>The repository folder that the search reads: a local path or a \\server\share path.</summary>
        public string NetworkShareFolder
        {
            get { return Preference("RepositoryLocation", ""); }
        }

        public string SelectionServer
        {
            get { return Preference("SelectionServer", "https://download.evritra.com/catalog/"); }
        }

        public string UNCMaxAttempts
        {
            get { return Preference("UNCMaxAttempts", "3"); }
        }

        public string LocalRepositoryBlockSize
        {
            get { return Preference("LocalRepositoryBlockSize", ""); }
        }

        public string KeepInstallerFile
        {
            get { return Preference("KeepInstallerFile", "NO"); }
        }

        public string DisplayLicenseNotice
        {
            get { return Preference("DisplayLicenseNotice", "YES"); }
            set { SetPreference("DisplayLicenseNotice", value); }
        }

        public bool IgnoreRMLicCRCSize
        {
            get { return IsYes(Preference("IgnoreRMLicCRCSize", "NO")); }
        }

        public int NumberOfCriticalPending
        {
            get { return Counter("NumberOfCriticalPending"); }
            set { Settings.setRegistryValueDWord(HKLM, PREFERENCES_KEY, "NumberOfCriticalPending", value); }
        }

        public int LastNumberOfUpdatesInstalled
        {
            get { return Counter("LastNumberOfUpdatesInstalled"); }
            set { Settings.setRegistryValueDWord(HKLM, PREFERENCES_KEY, "LastNumberOfUpdatesInstalled", value); }
        }

        /// <summary>Machine type model, OS and OS language, as the hello task found them.</summary>
        public string MTM { get; set; }

        public string QOS { get; set; }

        public string QOSLang { get; set; }

        public bool IsInstallerExecuted { get; set; }

        public string InstallerName { get; set; } = "";

        public string InstallResultDesc { get; set; } = "";

        /// <summary>Ends this run's settings; the next Instance reads them anew.</summary>
        public void closeEM()
        {
            instance = null;
        }

        private static bool IsYes(string value)
        {
            return string.Compare(value, "YES", true) == 0;
        }

        private static string Preference(string name, string fallback)
        {
            try
            {
                return Settings.getRegistryValueSZ(HKLM, PREFERENCES_KEY, name) ?? fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private static void SetPreference(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PREFERENCES_KEY))
            {
                key.SetValue(name, value);
            }
        }

        private static int Counter(string name)
        {
            try
            {
                return Settings.getRegistryValueDWord(HKLM, PREFERENCES_KEY, name);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
