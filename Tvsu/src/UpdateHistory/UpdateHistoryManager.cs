/*
 * Keeps a per-update status history in a local database file and publishes it for WMI.
 * SaveUpdateHistory turns an Update and a status string into an UpdateHistory row and inserts or
 * updates it. ExportUpdateHistoryToWmi writes every row to a text file, then runs a PowerShell
 * script found beside the assembly, with that file's folder as the working directory. The database
 * handle and folder are static and created on first use, so all manager instances share them.
 * Failures in both public methods are logged as warnings and never reach the caller.
 */
using System;
using Tvsu.Engine;
using System.Reflection;
using System.Resources;
using System.Data;
using System.IO;
using System.Diagnostics;
using Tvsu.Environment;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvt.Util.Log;

namespace Tvsu.UpdateHistory
{
    public class UpdateHistoryManager
    {
        public const string PowerShellPath = "system32\\WindowsPowerShell\\v1.0\\powershell.exe";
        private const string wmiProviderScript = "export_update_history_wmi.ps1";
        private const string exportTextFile = "update_history.txt";

        /// <summary>
        /// The lock belongs to the instance while dataBase is static, so it orders initialization
        /// and database access only among calls on the same manager object.
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Save the status of the update in the update history database.
        /// </summary>
        public void SaveUpdateHistory(Update update, String statusForWmi, String additionalInfo = "")
        {
            // Any exception, including one from a null Package or Severity, is logged below and
            // swallowed.
            try
            {
                String installDate = string.Empty;
                DataBase db = DataBase.Instance;
                // InstallDate is used as a DateTime tick count, and 0 leaves installDate empty. A
                // non-zero value is formatted with the current culture, so the stored text follows
                // the machine's regional settings.
                if (db.GetUpdate(update).InstallDate != 0)
                {
                    DateTime date = new DateTime(db.GetUpdate(update).InstallDate);
                    installDate = date.ToString();
                }

                // status for wmi will be consumed by CIM
                UpdateHistory historyToSave = new UpdateHistory 
                { 
                    Id = update.Id, 
                    Title = update.Title, 
                    Status = statusForWmi, 
                    Version = update.Package.Version, 
                    Severity = update.Package.Severity.Type.ToString(),
                    AddtionalInfo = additionalInfo,
                    InstallDate = installDate
                };
                
                bool databaseInitialized = false;

                lock (thisLock)
                {
                    databaseInitialized = dataBase != null;
                    if (!databaseInitialized)
                    {
                        // If initialization fails, dataBase stays null, nothing is saved, and the
                        // next call tries again.
                        databaseInitialized = InitializeDataBase();
                    }

                    // When Insert returns false, the same record is written with Update instead,
                    // so the pair acts as an insert-or-update.
                    if (databaseInitialized && dataBase != null && !dataBase.Insert(historyToSave))
                    {
                        dataBase.Update(historyToSave);
                    }
                }
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Tvt.Util.Log.Level.WARNING, "Save to history database got exception. error message : " + ex.Message);
            }
        }

        private static string dataBaseFolder = "";
        private const string dataBaseFile = "update_history.db";
        private static UpdateDatabase dataBase = null;

        private static bool InitializeDataBase()
        {
            bool isSuccess = false;
            try
            {
                // dataBaseFolder is assigned before the UpdateDatabase constructor runs, so it
                // holds the path even when that constructor throws.
                dataBaseFolder = EnvironmentManager.GetAppDataFolder() + "sessionSE";
                string dataBaseFilePath = Path.Combine(dataBaseFolder, dataBaseFile);
                dataBase = new UpdateDatabase(dataBaseFilePath);

                isSuccess = true;
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Tvt.Util.Log.Level.WARNING, "Initialize update history database failed. error message : " + ex.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Export the update history to text, and use the text to generate a WMI class.
        /// </summary>
        public void ExportUpdateHistoryToWmi()
        {
            try
            {
                ExportUpdateHistoryToTxt();
                // A missing script leaves ExportTxtToWmi at its starting value of 1, so a missing
                // script and a non-zero exit both end in the warning below.
                if (ExportTxtToWmi() != 0)
                {
                    throw new Exception("the export script is missing or failed");
                }
                TvsuLogger.Instance.Logger.Log(Tvt.Util.Log.Level.INFO, "Export update history to WMI success.");
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Tvt.Util.Log.Level.WARNING, "Export update history to WMI failed. error message : " + ex.Message);
            }
        }

        private int ExportTxtToWmi()
        {
             int exitCode = 1;
            string scriptFullPathName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), wmiProviderScript);
            if (!string.IsNullOrEmpty(scriptFullPathName) && File.Exists(scriptFullPathName))
            {
                Process process = new Process();

                ProcessStartInfo startInfo = new ProcessStartInfo();                
                string windows = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
                // If the Windows folder path comes back empty, only the bare file name
                // powershell.exe is given to the process start.
                string powerShellFullPath = windows == "" ? "powershell.exe" : Path.Combine(windows, PowerShellPath);
                startInfo.FileName = powerShellFullPath;
                //execution policy param for powershell 2.0
                startInfo.Arguments = "-ExecutionPolicy Bypass -NoProfile -NonInteractive -File \"" + scriptFullPathName + "\"";

                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                // This is the folder where ExportUpdateHistoryToTxt has just written
                // update_history.txt.
                startInfo.WorkingDirectory = dataBaseFolder;

                process.StartInfo = startInfo;
                process.Start();
                // There is no timeout, so the caller waits until the script exits.
                process.WaitForExit();

                exitCode = process.ExitCode;
                process.Close();
            }

            return exitCode;
        }

        private void ExportUpdateHistoryToTxt()
        {
            DataTable dataTable;
            
            lock (thisLock)
            {
                if (dataBase == null)
                {
                    // If this initialization fails, dataBase is still null, and LoadHistoryTable
                    // throws NullReferenceException, which ExportUpdateHistoryToWmi catches and
                    // logs.
                    InitializeDataBase();
                }

                dataTable = dataBase.LoadHistoryTable("select * from updatehistory");
            }

            String exportTextFileName = Path.Combine(dataBaseFolder, exportTextFile);
            // CreateText replaces any earlier export, so the file holds only the current table.
            StreamWriter sw = File.CreateText(exportTextFileName);

            try
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    // Each row becomes one line of seven fields joined by " %-% " in the order id,
                    // title, status, additionalinfo, version, severity, installdate.
                    sw.WriteLine(string.Format("{0} %-% {1} %-% {2} %-% {3} %-% {4} %-% {5} %-% {6}", dr["id"], dr["title"], dr["status"], dr["additionalinfo"], dr["version"], dr["severity"], dr["installdate"]));
                }
            }
            finally 
            {
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }
    }
}
