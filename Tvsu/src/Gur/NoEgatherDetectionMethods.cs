/*
 * Evaluates detection conditions on the host computer, each public static method returning true or
 * false from one kind of evidence. Some checks run external tools: a signature-checked command
 * line guarded by a 30-second timer, a device query tool whose exit code is read as bit flags, and
 * an optical drive tool whose exit code is masked against drive-type bits. Other checks read local
 * facts: whether a file exists, its last write date or version, free disk space and installed
 * memory through WMI, or a matching entry in GUR2.CandidateUpdates. The methods share only the
 * static logger and the constant bitmasks; GUR2.CandidateUpdates must be filled before the coreq
 * checks, since a null array makes them return false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Tvt.Util;
using System.Management;
using Tvsu.Util;
using System.Threading.Tasks;
using System.Threading;
namespace Tvsu.Gur
{
    public class NoEgatherDetectionMethods
    {
        /// <summary>
        /// One shared logger instance used by every method for the result line of each evaluation
        /// and for warnings from caught exceptions.
        /// </summary>
        private static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        public static string GWWAN = "GWWAN";
        public static string TOSA = "TOSA";
        public static string KARAFUTO = "KARAFUTO";
        public static string AKITA = "AKITA";
        public static string APS = "APS";
        public static string UB = "UB";
        public static string BDCB = "BDCB";
        public static string SATAPM = "SATAPM";
        /// <summary>
        /// Each flag occupies its own bit, so the values run 1, 2, 4, up to SATAPM_BITMASK = 128,
        /// and several can be OR-ed into one int without overlap.
        /// </summary>
        public static int GWWAN_BITMASK = 1 << 0;
        public static int TOSA_BITMASK = 1 << 1;
        public static int KARAFUTO_BITMASK = 1 << 2;
        public static int AKITA_BITMASK = 1 << 3;
        public static int APS_BITMASK = 1 << 4;
        public static int UB_BITMASK = 1 << 5;
        public static int BDCB_BITMASK = 1 << 6;
        public static int SATAPM_BITMASK = 1 << 7;
        public static string CD_ROM = "CD-ROM";
        public static string CD_R = "CD-R";
        public static string CD_RW = "CD-RW";
        public static string DVD_ROM = "DVD-ROM";
        public static string DVD_R = "DVD-R";
        public static string DVD_RAM = "DVD-RAM";
        public static string BD_ROM = "BD-ROM";
        public static string BD_RW = "BD-RW";
        public static string HD_DVD = "HD-DVD";
        /// <summary>
        /// Drive-type bits from 1 (CD_ROM) to 256 (HD_DVD); evalOpticalDrive ORs the bits of the
        /// requested type names and ANDs the result with the exit code of the drive enumeration
        /// tool.
        /// </summary>
        public static int CD_ROM_BITMASK = 1 << 0;
        public static int CD_R_BITMASK = 1 << 1;
        public static int CD_RW_BITMASK = 1 << 2;
        public static int DVD_ROM_BITMASK = 1 << 3;
        public static int DVD_R_BITMASK = 1 << 4;
        public static int DVD_RAM_BITMASK = 1 << 5;
        public static int BD_ROM_BITMASK = 1 << 6;
        public static int BD_RW_BITMASK = 1 << 7;
        public static int HD_DVD_BITMASK = 1 << 8;
        /*
         * Constant to define time out for external detection
         */
        public const int TIMEOUTEXTERNALDETECTION = 30;

        #region Remove Egather
        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Runs an external detection tool and compares its return code with the expected return codes.
        /// </summary>
        /// <param name = "exeFile">The command line of the tool.</param>
        /// <param name = "expectedReturnCode">Expected return codes.</param>
        /// <returns>bool</returns>
        public static bool evalExternalDetection(string exeFile, string expectedReturnCode)
        {
            // A null or empty command line fails the condition before anything is parsed or run.
            if (exeFile == null) return false;

            if (exeFile.Equals("")) return false;

            // Splitting on both spaces and the package path placeholder strips that prefix, so
            // "%PACKAGEPATH%\tool.exe /q" gives the tokens "tool.exe" and "/q" once the empty
            // leading entry is removed.
            string[] sdelimiter = new string[] { " ", "%PACKAGEPATH%\\" };
            string[] splittedCmdLine = exeFile.Split(sdelimiter, StringSplitOptions.RemoveEmptyEntries);
            string filename = string.Empty;
            if (splittedCmdLine != null && splittedCmdLine.Length >= 1)
            {
                // The first token ending in ".exe", compared case-insensitively, becomes filename;
                // it is used only to stop the process on timeout and in log text, so a command
                // with no such token cannot be stopped by the timer.
                foreach (string token in splittedCmdLine)
                {
                    if (token.ToLowerInvariant().EndsWith(".exe"))
                    {
                        filename = token;
                        break;
                    }
                }
            }

            // The expanded command line, not the raw one, is what gets split into executable and
            // options below; filename was taken from the unexpanded text.
            exeFile = PathExpander.getExpandedPath(exeFile, true);

            string EachCommandLine = "";
            string strOption = "";
            // Only the first space-delimited piece is treated as the executable and everything
            // after it, trimmed, becomes the options: "C:\pkg\tool.exe /q /x" gives
            // EachCommandLine "C:\pkg\tool.exe" and strOption "/q /x".
            string[] ExeFileAndOption = exeFile.Split(' ');

            if (ExeFileAndOption != null && ExeFileAndOption.Length >= 1)
            {
                EachCommandLine = ExeFileAndOption[0];
            }

            strOption = exeFile.Substring(EachCommandLine.Length).Trim();
            // Int32.MinValue is the starting code and also the code forced after a timeout; it is
            // held as a long so it compares directly with the long values from
            // ExtractDataFromRCString.
            long retCD = Int32.MinValue;
            bool result = false;
            bool isValidReturnCode = false;
            bool IsStopExternal = false;

            try
            {
                // When the expected return code text fails validation the condition counts as
                // passed (result true) and the tool is never run.
                isValidReturnCode = StringUtilities.ValidateReturnCode(expectedReturnCode);
                if (!isValidReturnCode)
                {
                    result = true;
                    logger.Logger.Log(Tvt.Util.Log.Level.WARN, "Error format of ReturnCode");
                }
                else
                {
                    //Collect Signature Info
                    Lenovo.CertificateValidation.TrustStatus checkResult = Lenovo.CertificateValidation.FileValidator.GetTrustStatus(EachCommandLine);

                    if (checkResult != Lenovo.CertificateValidation.TrustStatus.Trusted)
                    {
                        // The ID in this message is the last folder of the current directory:
                        // "C:\pkgs\abc123" plus "\" gives "C:\pkgs\abc123" from GetDirectoryName
                        // and "abc123" from GetFileName.
                        logger.Logger.Log(Tvt.Util.Log.Level.WARN, "External detection tool Signature Verification Failed, ID:" + Path.GetFileName(Path.GetDirectoryName(System.Environment.CurrentDirectory + "\\")));
                        MetricCollection.Exception("External detection tool Signature Verification Failed, ID:" + Path.GetFileName(Path.GetDirectoryName(System.Environment.CurrentDirectory + "\\")));
                        return false;
                    }

                    // The timer is created here so both the scheduled task and the code after
                    // ExecuteHideCommand can stop and close it, whichever finishes first.
                    System.Timers.Timer timer = new System.Timers.Timer();

                    Task.Factory.StartNew(() =>
                    {
                        timer.Interval = TIMEOUTEXTERNALDETECTION * 1000;
                        // On expiry the timer stops itself and asks Tools.StopExternalDetection to
                        // end the process by file name; the captured IsStopExternal variable
                        // carries the outcome back to this method.
                        timer.Elapsed += (o, e) =>
                        {
                            timer.Stop();
                            timer.Close();
                            if (!string.IsNullOrEmpty(filename)) Tools.StopExternalDetection(filename, out IsStopExternal);
                        };
                        // AutoReset false makes the timer fire at most once, 30 × 1000 = 30000 ms
                        // after it is enabled.
                        timer.AutoReset = false;
                        timer.Enabled = true;
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, String.Format("{0}s timer launch.", TIMEOUTEXTERNALDETECTION));
                    }
                    );

                    // The tool runs hidden with the current directory as its working folder; its
                    // return code is read once this call returns.
                    retCD = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory, EachCommandLine, strOption);
                    // When the timer reported that it stopped the process, the exit code of that
                    // run is replaced with Int32.MinValue and a timeout is logged and reported as
                    // an exception metric.
                    if (IsStopExternal)
                    {
                        retCD = Int32.MinValue;
                        logger.Logger.Log(Tvt.Util.Log.Level.WARN, Path.GetFileName(Path.GetDirectoryName(System.Environment.CurrentDirectory + "\\")) + "\\" + filename + "is Timeout! Kill external detection process.");
                        MetricCollection.Exception("ExternalDetectionToolTimeoutException \r\nID: " + Path.GetFileName(Path.GetDirectoryName(System.Environment.CurrentDirectory + "\\")) + " \r\nToolfile: " + filename);
                    }
                    else
                    {
                        // On a normal finish the timer is stopped and closed so it cannot fire
                        // later against an unrelated process of the same name.
                        timer.Stop();
                        timer.Close();
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, String.Format("External detection < {0}s, finish timer.", TIMEOUTEXTERNALDETECTION));
                    }

                    // The condition passes on the first expected code equal to the actual one; for
                    // example, if the expected text yields 0 and 3 and the tool exits with 3,
                    // result becomes true.
                    foreach (long code in StringUtilities.ExtractDataFromRCString(expectedReturnCode))
                    {
                        if (code == retCD)
                        {
                            result = true;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the signature check or the launch, is logged
                // and leaves result as it was, which is false on the path that runs the tool.
                logger.Logger.Log(Tvt.Util.Log.Level.WARN, "Problem executing external detection file", ex);
            }
            logger.Logger.Log(Tvt.Util.Log.Level.INFO, "ReturnCode: " + retCD + " ExpectedReturnCodes: " + expectedReturnCode + " Result: " + result);
            return result;
        }

        /// <summary>
        /// 
        /// specifies an executable file to launch as a command line. The command line includes arguments that are passed to the executable file. The maximum length of ExternalDetectionTool and its options is 1024 characters.
        /// 
        /// This method will split existFile into cmd and args, and after launch cmd with args, using the return code to compare with expectedReturnCode.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        private static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
        {
            // Rebuilds the executable path by joining space-separated pieces one at a time until
            // the joined text names an existing file as given or with ".exe" or ".com" appended.
            char[] splitLine = { ' ' };
            string[] input = cmdLine.Split(splitLine);
            string current = "";

            // Reconstruct cmd until it is 
            // a valid execution file
            foreach (string str in input)
            {
                // For "C:\Program Files\app\x.exe /s" the pieces are "C:\Program",
                // "Files\app\x.exe" and "/s"; after the second piece current is "C:\Program
                // Files\app\x.exe", the file exists and the loop stops.
                current += str;
                string fileEx = string.Format("{0}.exe", current);
                string fileCom = string.Format("{0}.com", current);
                Console.WriteLine("ComandLine: " + current);
                Console.WriteLine("Exe: " + fileEx);
                Console.WriteLine("Com: " + fileCom);


                // If cmd is a valid execution file, break out!
                if (File.Exists(current) ||
                    File.Exists(fileEx) ||
                    File.Exists(fileCom))
                    break;

                // The space is restored only when no file matched, so if nothing matches, current
                // ends as the whole line plus one trailing space.
                current += " ";
            }

            cmd = current;

            // If cmd's length equals with 
            // source command line, there are no args
            if (cmd.Length >= cmdLine.Length)
            {
                args = null;
                return;
            }

            // Because if-statement is false, 
            // args is shorter than source
            args = cmdLine.Substring(cmd.Length);
        }

        /// <summary>
        /// run the cmd line with specified options
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sArgs"></param>
        /// <returns>Exit Code of this processing</returns>
        private static int runCmd(string cmd, string sArgs)
        {

            // Starts cmd with a hidden window, passing sArgs only when it is non-empty, and
            // returns the exit code.
            Process newProc = new Process();

            ProcessStartInfo startProc;
            if (sArgs == null || sArgs == "")
            {
                startProc = new ProcessStartInfo(cmd);
            }
            else
            {
                startProc = new ProcessStartInfo(cmd, sArgs);
            }
            startProc.WindowStyle = ProcessWindowStyle.Hidden;
            newProc.StartInfo = startProc;

            Console.WriteLine("\n\nFileName Path: {0}\n\n", newProc.StartInfo.FileName);

            // Start is outside the try, so an exception from launching reaches the caller instead
            // of becoming exit code 0.
            newProc.Start();

            int exitCode = 0;
            try
            {
                // Waits until the process has exited before reading ExitCode, which can only be
                // read after exit.
                while (!newProc.HasExited)
                {
                    newProc.WaitForExit();
                }

                exitCode = newProc.ExitCode;

                newProc.Close();
            }
            catch (Exception ex)
            {
                // Any failure while waiting or reading the code is printed to the console and the
                // method returns 0, the same value as a successful exit.
                Console.WriteLine("Exception: {0}", ex.ToString());
            }

            return exitCode;
        }
        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// File Date - Can eval a File date of HostComputer using latest gather
        /// </summary>
        /// <param name = "filePath">A file specified.</param>
        /// <param name = "operatorDT">Operator: EQ, GT, LT or BT.</param>
        /// <param name = "date">Date(s) to compare with.</param>
        /// <param name = "timeZone">Time zone offset(s) in hours.</param>
        /// <returns>bool</returns>
        /// <example>If option is =EQ 10-5-2003
        /// [ExeFile].LastWriteTime = '10/5/2003 12:32:12 PM'
        /// Return True
        /// </example>
        public static bool evalFileDate(string filePath, string operatorDT, string[] date, int[] timeZone)
        {
            bool result = false;
            if (filePath == null || filePath == "") return false;
            if (date == null) return false;
            if (operatorDT == null || operatorDT == "") return false;
            // GT, LT and EQ need exactly one date and one time zone offset; BT needs exactly two
            // of each; any other operator fails at once.
            if (StringUtilities.Compare(operatorDT, "GT", true)
                || StringUtilities.Compare(operatorDT, "LT", true)
                || StringUtilities.Compare(operatorDT, "EQ", true))
            {
                if (date.Length != 1 || timeZone.Length != 1) return false;
            }
            else if (StringUtilities.Compare(operatorDT, "BT", true))
            {
                if (date.Length != 2 || timeZone.Length != 2) return false;
            }
            else
                return false;

            try
            {
                // The path is expanded before the lookup, and a missing file makes the condition
                // false.
                FileInfo exeFile = new FileInfo(PathExpander.getExpandedPath(filePath));
                if (!exeFile.Exists == true)
                    return false;

                if (!StringUtilities.Compare(operatorDT, "BT", true))
                {
                    // Dates are read as year-month-day separated by '-'; with fewer than three
                    // parts result stays false and nothing is logged, and a non-numeric part
                    // throws and is caught below.
                    string[] parseDate = date[0].Split('-');
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    if (parseDate.Length > 2)
                    {
                        year = Convert.ToInt32(parseDate[0]);
                        month = Convert.ToInt32(parseDate[1]);
                        day = Convert.ToInt32(parseDate[2]);

                        DateTime compareDate = new DateTime(year, month, day);
                        // The offset in hours is added to the UTC last write time: 2003-10-04
                        // 22:00 UTC with offset 9 becomes 2003-10-05 07:00, which matches
                        // "2003-10-5" under EQ.
                        TimeSpan compareTimeZone = new TimeSpan(timeZone[0], 0, 0);
                        DateTime finalDate = exeFile.LastWriteTimeUtc.Add(compareTimeZone);
                        switch (operatorDT.ToUpper())
                        {
                            case "EQ":
                                {
                                    // EQ compares only the short date strings, so the time of day
                                    // is ignored.
                                    if (finalDate.ToShortDateString().Equals(compareDate.ToShortDateString()) == true)
                                        result = true;

                                    break;
                                }
                            case "GT":
                                {
                                    // GT and LT compare with midnight at the start of the given
                                    // date, so under GT a file from 07:00 on that same day counts
                                    // as later, and LT holds only for times before that day
                                    // begins.
                                    if (DateTime.Compare(finalDate, compareDate) > 0)
                                        result = true;
                                    break;
                                }
                            case "LT":
                                {
                                    if (DateTime.Compare(finalDate, compareDate) < 0)
                                        result = true;
                                    break;
                                }
                        }
                        // The log shows the local LastWriteTime, not the offset-adjusted time that
                        // was compared.
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "\nFile Date:     " + exeFile.LastWriteTime.Year + "-" + exeFile.LastWriteTime.Month + "-" + exeFile.LastWriteTime.Day
                                                            + "\nCompare Date:  " + compareDate.Year + "-" + compareDate.Month + "-" + compareDate.Day
                                                            + "\nOperator: " + operatorDT
                                                            + "\nResult: " + result);
                    }
                }
                else
                {
                    // Between needs both bounds in year-month-day form; each bound is compared
                    // with the file time shifted by its own offset.
                    string[] parseDate_BT_From = date[0].Split('-');
                    string[] parseDate_BT_To = date[1].Split('-');

                    int year_From = 0;
                    int month_From = 0;
                    int day_From = 0;
                    int year_To = 0;
                    int month_To = 0;
                    int day_To = 0;

                    if (parseDate_BT_From.Length > 2 && parseDate_BT_To.Length > 2)
                    {
                        year_From = Convert.ToInt32(parseDate_BT_From[0]);
                        month_From = Convert.ToInt32(parseDate_BT_From[1]);
                        day_From = Convert.ToInt32(parseDate_BT_From[2]);

                        year_To = Convert.ToInt32(parseDate_BT_To[0]);
                        month_To = Convert.ToInt32(parseDate_BT_To[1]);
                        day_To = Convert.ToInt32(parseDate_BT_To[2]);

                        DateTime dateFrom = new DateTime(year_From, month_From, day_From);
                        DateTime dateTo = new DateTime(year_To, month_To, day_To);

                        TimeSpan timezoneFrom = new TimeSpan(timeZone[0], 0, 0);
                        TimeSpan timezoneTo = new TimeSpan(timeZone[1], 0, 0);
                        DateTime finalDateFrom = exeFile.LastWriteTimeUtc.Add(timezoneFrom);
                        DateTime finalDateTo = exeFile.LastWriteTimeUtc.Add(timezoneTo);

                        // Both bounds are exclusive midnights: with From 2003-10-01 and To
                        // 2003-10-05, a file time of 2003-10-05 07:00 is not before 10-05 00:00,
                        // so the result is false.
                        if (DateTime.Compare(finalDateFrom, dateFrom) > 0 && DateTime.Compare(finalDateTo, dateTo) < 0)
                            result = true;

                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "\nFile Date:     " + exeFile.LastWriteTime.Year + "-" + exeFile.LastWriteTime.Month + "-" + exeFile.LastWriteTime.Day
                                                            + "\nOperator: " + operatorDT
                                                            + "\nFrom:  " + dateFrom.Year + "-" + dateFrom.Month + "-" + dateFrom.Day
                                                            + "\nTo:  " + dateTo.Year + "-" + dateTo.Month + "-" + dateTo.Day
                                                            + "\nResult: " + result);
                    }
                }
            }
            catch (Exception e)
            {
                // Parse errors and invalid dates such as month 13 end here and give false.
                logger.Logger.Log(Tvt.Util.Log.Level.WARN, "Problem executing external detection file: _FileDate", e);
            }

            return result;
        }

        /// <summary>
        /// Determine if the version of the file on the host computer is the given version.
        /// </summary>
        /// <param name = "file"></param>
        /// <param name = "version"></param>
        /// <returns>bool</returns>
        /// <example>if the version of the file C:\test.exe is 5.2.1234.1
        /// evalFileVersionByVersion('C:\test.exe', '5.2.1234.1')
        /// Return True
        /// </example>
        public static bool evalFileVersionByVersion(string file, string version)
        {
            if (file == null) return false;
            if (file.Equals("")) return false;
            file = PathExpander.getExpandedPath(file);
            FileInfo exeFile = new FileInfo(file);
            // If reading or parsing the version throws, or the file is missing, the result is
            // false.
            bool result = true;
            if (exeFile.Exists == true)
            {
                try
                {
                    System.Diagnostics.FileVersionInfo version_info = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);
                    // The four numeric parts give text such as "5.2.1234.1"; the expected version
                    // is passed to parseVersion first and the file version second.
                    string fileVersion = version_info.FileMajorPart + "." + version_info.FileMinorPart + "." + version_info.FileBuildPart + "." + version_info.FilePrivatePart;
                    logger.Info("FileVersion: " + fileVersion);
                    result = LevelVersionParser.parseVersion(version, fileVersion);
                    logger.Logger.Log(Tvt.Util.Log.Level.INFO, "File Version: " + fileVersion + ", Validate Version: " + version + "Result: " + result);
                }
                catch (System.Exception)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "evalFileVersionByVersion is false because the file doesn't exist!!!");
            }
            return result;
        }

        /// <summary>
        /// Determine if the version of the file on the host computer is equal to or uper the given version.
        /// Special case is that both given VERSION(0) and FILE(0.0.0.0) are equal.
        /// Setting || Getting
        /// Setting   Getting   Equal       
        /// 5.1.1     5.1.1.0   True?
        /// 5         5.0.0.0   True?
        /// 05.1      5.1.0.0   True
        /// 5.01      5.1       True
        /// 5.01      5.1.0.0   True
        /// 5.1.1     5.1.1.100 True
        /// 5.1.1     5.1.1     True
        /// 5.1.1     5.1.100.1 False
        /// 5.2.7     5.1.3200.0 False
        /// </summary>
        /// <param name = "file"></param>
        /// <param name = "version"></param>
        /// <returns>bool</returns>
        /// <exception></exception>
        public static bool evalFileVersionByLevel(string file, string version)
        {
            if (file == null) return false;
            if (file.Equals("")) return false;
            file = PathExpander.getExpandedPath(file);
            FileInfo exeFile = new FileInfo(file);
            // As in evalFileVersionByVersion, an exception after the file is found gives false.
            bool result = true;
            if (exeFile.Exists == true)
            {
                try
                {
                    System.Diagnostics.FileVersionInfo version_info = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);

                    string fileVersion = version_info.FileMajorPart + "." + version_info.FileMinorPart + "." + version_info.FileBuildPart + "." + version_info.FilePrivatePart;
                    logger.Info("FileVersion: " + fileVersion);
                    // Same flow as evalFileVersionByVersion, but the check uses parseLevel with
                    // the required level first and the file version second.
                    result = LevelVersionParser.parseLevel(version, fileVersion);
                    logger.Logger.Log(Tvt.Util.Log.Level.INFO, "File Version: " + fileVersion + ", Validate Version: " + version + ", Result: " + result);
                }
                catch (System.Exception)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "evalFileVersionByLevel is false because the file doesn't exist!!!");
            }
            return result;
        }

        /// <summary>
        /// Determine if the file exist on the host computer.
        /// </summary>
        /// <param name = "files"></param>
        /// <returns>bool</returns>
        /// <example>files = {'C:\test.exe','C:\test.cfg'), if the file C:\test.cfg is exist
        /// evalFileExists(files)
        /// Return True.</example>
        public static bool evalFileExists(String[] files)
        {
            // Entries of the caller's array are overwritten in place: nulls become "" and other
            // paths are expanded.
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] == null) files[i] = "";
                else
                    files[i] = PathExpander.getExpandedPath(files[i]);
            }
            bool result = false;
            FileInfo file;

            // The first existing file makes the result true and ends the loop by setting i to
            // files.Length; empty entries are skipped, and an empty array gives false.
            for (int i = 0; i < files.Length; i++)
            {
                if (!("".Equals(files[i])))
                {
                    file = new FileInfo(files[i]);
                    if (file.Exists == true)
                    {
                        result = true;
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "File Exist?: " + files[i] + ", Result: " + true);
                        i = files.Length;
                    }
                    else
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "File Exist?: " + files[i] + ", Result: " + false);
                }
            }

            return result;

        }

        /// <summary>
        /// Formats an array for logging with each element quoted and followed by ", " and a newline
        /// inside braces: {"a","b"} becomes {"a", &lt;newline&gt;"b", &lt;newline&gt;}; a null
        /// array gives "null".
        /// </summary>
        private static string arrayTostring(Object[] array)
        {
            if (array == null) return "null";
            System.Text.StringBuilder resultBuf = new System.Text.StringBuilder();
            resultBuf.Append("{");
            for (int i = 0; i < array.Length; i++)
            {
                resultBuf.Append("\"" + array[i] + "\", \n");
            }
            resultBuf.Append("}");
            return resultBuf + "";
        }

        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine if a coreq exists on host computer.
        /// </summary>
        /// <param name = "coreqName">A coreq specified.</param>
        /// <param name = "coreqVersion">Version specified.</param>
        /// <returns>bool</returns>
        /// <example>If version = 5.2.80967.9.2 and name = '22Vapps Clients', 
        /// and the coreq 22Vapps Clients exists on the host computer.
        /// evalCoreqByVersion('22Vapps Clients', '5.2.80967.9.2')
        /// Return True.
        /// </example>
        public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
        {
            if (coreqName == null) return false;

            if (coreqName.Equals("")) return false;
            bool result = false;

            string candidates = "";


            // With no candidate list the coreq cannot be found, so the result is false.
            if (GUR2.CandidateUpdates == null) return result;
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                // A match needs a case-insensitive name match and parseVersion true for the
                // requested version against that package's version; the first such entry ends the
                // search.
                bool exist = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool eval = LevelVersionParser.parseVersion(coreqVersion, GUR2.CandidateUpdates[i].Package.Version);
                if ((exist == true) && (eval == true))
                {
                    result = true;
                    // candidates holds only the matched name, so the log shows an empty list when
                    // nothing matched.
                    candidates = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }
            logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion " + coreqVersion + " \nAvailable coreqs: " + candidates + "\n\n Coreq evaluation result: " + result);
            return result;
        }


        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine if a coreq exists on host computer.
        /// </summary>
        /// <param name = "coreqName">A coreq specified.</param>
        /// <param name = "coreqLevel">Level specified.</param>
        /// <returns>bool</returns>
        /// <example>If version = 5.2.80967.9.2 and name = '22Vapps Clients', 
        /// and the coreq 22Vapps Clients exists on the host computer.
        /// evalCoreqByLevel('22Vapps Clients', '5.2.80967.9.2')
        /// evalCoreqByLevel('22Vapps Clients', '5.2.100.0')
        /// evalCoreqByLevel('22Vapps Clients', '5.2.80.90')
        /// evalCoreqByLevel('22Vapps Clients', '5.100.100.0')
        /// Return True.
        /// </example>
        public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
        {
            if (coreqName == null) return false;

            if (coreqName.Equals("")) return false;
            bool result = false;
            string candidates = "";


            // Same search as evalCoreqByVersion, but versions are compared with parseLevel.
            if (GUR2.CandidateUpdates == null) return result;
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool exist = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool eval = LevelVersionParser.parseLevel(coreqLevel, GUR2.CandidateUpdates[i].Package.Version);
                if ((exist == true) && (eval == true))
                {
                    result = true;
                    candidates = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }
            logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion " + coreqLevel + " \nAvailable coreqs: " + candidates + "\n\n Coreq evaluation result: " + result);
            return result;
        }

        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine if the free space of host computer greater, less or equal to the free space specified.
        /// </summary>
        /// <param name = "operatorFS">Vaid operator includes 'LT' as less than '<', 'GT' as greater than '>' and 'EQ' as equal '=', case insensitive.</param>
        /// <param name = "freeSpace">specify a free space in MB or GB on the target computer.</param>
        /// <returns>bool</returns>
        /// <example>if the free space of the host computer is 2000MB
        /// evalFreeSpace('GT', '1500MB')
        /// evalFreeSpace('gt', '1GB')
        /// Return True.
        /// </example>
        public static bool evalFreeSpace(string operatorFS, string freeSpace)
        {
            bool result = false;
            ulong free = 0;

            // freeSpaceInput holds the caller's original text, untrimmed, and is used only for
            // logging.
            string freeSpaceInput = freeSpace;
            if (operatorFS == null || operatorFS == "") return false;
            if (freeSpace == null || freeSpace == "") return false;
            freeSpace = freeSpace.Trim();

            string sFreeSpace = "";
            bool queryFreeDone = false;

            // Gives the WMI query at most two tries: a ManagementException on the first try
            // restarts the WMI service and loops once more, and any other exception or a second
            // failure leaves result false.
            int retryQuery = 0;
            while (true)
            {
                try
                {
                    // Walks disk drives to their partitions and then to logical disks; the first
                    // logical disk on a partition whose PrimaryPartition is true, in WMI
                    // enumeration order, supplies the free space.
                    ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                    foreach (ManagementObject diskdrive in diskDriveSearcher.Get())
                    {
                        ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + diskdrive["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                        foreach (ManagementObject partition in partitionSearcher.Get())
                        {
                            ManagementObjectSearcher logicalSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                            foreach (ManagementObject logical in logicalSearcher.Get())
                            {
                                if (true.Equals(partition["PrimaryPartition"]))
                                {
                                    // Free bytes become whole MB by integer division:
                                    // 2,147,483,648 bytes gives 2048.
                                    sFreeSpace = (ulong.Parse(logical["FreeSpace"].ToString()) / 1024 / 1024).ToString();
                                    queryFreeDone = true;
                                    break;
                                }
                            }
                            if (queryFreeDone)
                            {
                                break;
                            }
                        }
                        if (queryFreeDone)
                        {
                            break;
                        }
                    }

                    // When no primary-partition logical disk was found the condition is false.
                    if (sFreeSpace == "")
                        return false;

                    // The requested size must end in MB or GB, compared case-insensitively; GB is
                    // multiplied by 1024, so "1GB" becomes 1024. Any other suffix returns false,
                    // and a non-numeric value throws and is caught below.
                    if (freeSpace.ToUpper().EndsWith("MB"))
                    {
                        freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                        free = ulong.Parse(freeSpace);
                    }
                    else if (freeSpace.ToUpper().EndsWith("GB"))
                    {
                        freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                        free = ulong.Parse(freeSpace) * 1024;
                    }
                    else
                    {
                        return false;
                    }

                    // An operator other than GT, LT or EQ matches no case and leaves result false.
                    switch (operatorFS.ToUpper())
                    {
                        case "GT":
                            {
                                if (ulong.Parse(sFreeSpace) > free)
                                    result = true;
                                break;
                            }
                        case "LT":
                            {
                                if (ulong.Parse(sFreeSpace) < free)
                                    result = true;
                                break;
                            }
                        case "EQ":
                            {
                                if (ulong.Parse(sFreeSpace) == free)
                                    result = true;
                                break;
                            }
                    }
                    logger.Logger.Log(Tvt.Util.Log.Level.INFO, "\nActual Free Space: " + sFreeSpace + "MB\nFree Space Input:  " + freeSpaceInput + "\nOperator: " + operatorFS + "\nResult: " + result);

                }
                catch (System.Exception e)
                {
                    logger.Logger.Log(Tvt.Util.Log.Level.WARN, "Problem executing external detection file: _FreeSpace", e);
                    if (e is ManagementException && retryQuery < 1)
                    {
                        retryQuery++;
                        Tools.RestartWMIService();
                        continue;
                    }

                }
                // Reached after a successful pass or a failure that is not retried; only the retry
                // path skips it by continuing.
                break;
            }

            return result;
        }
        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine if the memory size of host computer greater, less or equal to the memory size specified.
        /// </summary>
        /// <param name = "operatorMD">Vaid operator includes 'LT' as less than '<', 'GT' as greater than '>' and 'EQ' as equal '=', case insensitive.</param>
        /// <param name = "memorySize">specify a memory size in MB or GB on the target computer.</param>
        /// <returns>bool</returns>
        /// <example>if the memory size of the host computer is 2000MB
        /// evalMemDetect('GT', '1500MB')
        /// evalMemDetect('gt', '1GB')
        /// Return True.
        /// </example>
        public static bool evalMemDetect(string operatorMD, string memorySize)
        {
            bool result = false;
            ulong requestedMemSize = 0;
            string operatorInputMemSize = memorySize;

            ulong installedMem = 0;

            if (operatorMD == null || operatorMD == "") return false;
            if (memorySize == null || memorySize == "") return false;
            memorySize = memorySize.Trim();

            try
            {
                ManagementObjectSearcher memQuery = new ManagementObjectSearcher("Select * from Win32_PhysicalMemory");
                ManagementObjectCollection memCol = memQuery.Get();

                foreach (ManagementObject tempMemClass in memCol)
                {
                    if (!(tempMemClass["Capacity"] == null))
                    {
                        // Each module's capacity is converted to MB before it is added: two
                        // 8,589,934,592-byte modules give 8192 + 8192 = 16384, which equals "16GB"
                        // under EQ.
                        installedMem = installedMem + ulong.Parse(tempMemClass["Capacity"].ToString()) / 1024 / 1024;
                    }
                }

                // When WMI reports no capacity at all the condition is false rather than comparing
                // against zero.
                if (installedMem == 0)
                    return false;

                if (memorySize.ToUpper().EndsWith("MB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    requestedMemSize = ulong.Parse(memorySize);
                }
                else if (memorySize.ToUpper().EndsWith("GB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    // "GB" is converted to MB by multiplying by 1024, as in evalFreeSpace.
                    requestedMemSize = ulong.Parse(memorySize) * 1024;
                }
                else
                {
                    return false;
                }

                // Unknown operators leave result false; a parse error in the size throws and is
                // logged below, which also gives false.
                switch (operatorMD.ToUpper())
                {
                    case "GT":
                        {
                            if (installedMem > requestedMemSize)
                                result = true;
                            break;
                        }
                    case "LT":
                        {
                            if (installedMem < requestedMemSize)
                                result = true;
                            break;
                        }
                    case "EQ":
                        {
                            if (installedMem == requestedMemSize)
                                result = true;
                            break;
                        }
                }
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "\nActual Memory Size: " + installedMem + "MB\nMemory Size Input:  " + operatorInputMemSize + "\nOperator: " + operatorMD + "\nResult: " + result);
            }
            catch (System.Exception e)
            {
                logger.Logger.Log(Tvt.Util.Log.Level.WARN, "Problem executing external detection file: _MemDetect", e);
            }

            return result;
        }

        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine ioctl exists on host computer.
        /// </summary>
        /// <param name = "deviceElements">Devices specified by type, index and parameter.</param>
        /// <returns>bool</returns>
        public static bool evalIoctl(Tvt.XmlPackageProcessor.DeviceElement[] deviceElements)
        {
            bool result = false;
            // With no device elements there is nothing to query and the condition is false.
            if (deviceElements == null || deviceElements.Length == 0) return result;

            string cmdLine = "";
            foreach (Tvt.XmlPackageProcessor.DeviceElement deviceElement in deviceElements)
            {
                // Each element adds "Type Index Parameter " to one argument string, so two
                // elements produce "A 0 p B 1 q " with a trailing space.
                cmdLine = cmdLine + deviceElement.Type.ToString() + " ";
                cmdLine = cmdLine + deviceElement.Index.ToString() + " ";
                cmdLine = cmdLine + deviceElement.Parameter + " ";
            }
            int retCd = Int32.MinValue;
            // This exact leading text sends the check to a separate checker chosen by OS bitness
            // instead of the device query tool; only exit code 1 from that checker counts as true.
            if (cmdLine.TrimEnd().StartsWith("SMAPI 0 0x00000003"))
            {
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    retCd = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "ApsChk64.exe", "");
                }
                else
                {
                    retCd = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "ApsChk86.exe", "");
                }
                if (retCd == 1)
                {
                    result = true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // All other requests run the device query tool from the install directory with the
                // whole argument string.
                retCd = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "tpisysidsu.exe", cmdLine);
                // result is still false on this path, so the return code is always examined.
                if (!result)
                {
                    if (retCd == Int32.MinValue)
                    {
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Return code of tpisysidsu.exe is invalid.");
                        result = false;
                    }
                    else if (retCd > 0)
                    {
                        // Any positive code passes; each set bit i, counted from the least
                        // significant, is logged as device deviceElements[i]. For example, 5 is
                        // "101" in binary, naming elements 0 and 2.
                        result = true;
                        try
                        {
                            string tmpRetCode = Convert.ToString(retCd, 2);
                            int bitCount = tmpRetCode.Length;
                            for (int index = 0; index < bitCount; index++)
                            {
                                if (tmpRetCode[bitCount - index - 1] == '1')
                                {
                                    logger.Logger.Log(Tvt.Util.Log.Level.INFO, string.Format("tpisysidsu.exe runs normally, the device {0} found.", deviceElements[index].Type.ToString()));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A set bit beyond the element count throws an index error that is
                            // only logged; result stays true.
                            logger.Logger.Log(Tvt.Util.Log.Level.WARN, "tpisysidsu.exe runs normally, but failed to determine which device(s) were found.", e);
                        }
                    }
                    else if (retCd == 0)
                    {
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "tpisysidsu.exe runs normally, the device(s) not found.");
                        result = false;
                    }
                    else
                    {
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "tpisysidsu.exe occur an inner error.");
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// In a process to determine if the needs of the host computer are opened. 
        /// Determine if the optical drive exists on host computer.
        /// </summary>
        /// <param name = "type">drive type specified.</param>
        /// <param name = "deviceName">device name specified(module name).</param>
        /// <returns>bool</returns>
        /// <example>If device name = 'CD-R', 
        /// Return: True.
        /// </example>
        public static bool evalOpticalDrive(string[] type, string[] deviceName)
        {
            // The check fails only when both the type list and the name list are null or empty;
            // either one alone is enough to proceed.
            if (type == null || type.Length == 0)
            {
                if (deviceName == null || deviceName.Length == 0)
                {
                    return false;
                }
            }
            String deviceNameStr = null;
            if (deviceName != null && deviceName.Length > 0)
            {
                // Non-empty names are joined with commas, skipping null and empty entries:
                // {"A","","B"} becomes "A,B," here.
                foreach (string name in deviceName)
                {
                    if (name != null && name.Length > 0)
                    {
                        deviceNameStr += name;
                        deviceNameStr += ",";
                    }
                }
            }
            int retCd = Int32.MinValue;
            if (deviceNameStr != null && deviceNameStr.Length > 0)
            {
                // The trailing comma is removed and the list is quoted, so the tool receives -n
                // "A,B"; without names it runs with no arguments.
                deviceNameStr = deviceNameStr.Remove(deviceNameStr.Length - 1, 1);
                deviceNameStr = "\"" + deviceNameStr + "\"";
                retCd = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", "-n " + deviceNameStr);
            }
            else
            {
                retCd = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", null);
            }

            // Int32.MinValue as the return code means no usable result and fails the check.
            if (Int32.MinValue == retCd)
            {
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Return code of EnumCD is invalid.");
                return false;
            }

            int resultFromEnumCDByDriveType = 0;
            if (type != null && type.Length > 0)
            {
                int bitmask = 0;
                // Each type name is matched case-insensitively to a drive-type constant and its
                // bit is OR-ed in; unrecognised names add nothing. {"cd-r","DVD-ROM"} gives 2 | 8
                // = 10.
                foreach (string _type in type)
                {
                    if (StringUtilities.Compare(_type, CD_ROM, true))
                    {
                        bitmask = bitmask | CD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, CD_R, true))
                    {
                        bitmask = bitmask | CD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, CD_RW, true))
                    {
                        bitmask = bitmask | CD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, DVD_ROM, true))
                    {
                        bitmask = bitmask | DVD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, DVD_R, true))
                    {
                        bitmask = bitmask | DVD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, DVD_RAM, true))
                    {
                        bitmask = bitmask | DVD_RAM_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, BD_ROM, true))
                    {
                        bitmask = bitmask | BD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, BD_RW, true))
                    {
                        bitmask = bitmask | BD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(_type, HD_DVD, true))
                    {
                        bitmask = bitmask | HD_DVD_BITMASK;
                    }
                }
                // Only the requested type bits are kept: with mask 10 and code 8, 8 & 10 = 8,
                // which is nonzero.
                resultFromEnumCDByDriveType = retCd & bitmask;
            }

            int resultFromEnumCDByDeviceName = 0;
            if (deviceNameStr != null && deviceNameStr.Length > 0)
            {
                // When names were given, any bit from 16 through 30 of the code counts as a name
                // match.
                resultFromEnumCDByDeviceName = retCd & 0x7FFF0000;
            }

            // The drive is reported present when either the type part or the name part is nonzero;
            // when neither request produced bits the result is false.
            if (resultFromEnumCDByDriveType == 0 && resultFromEnumCDByDeviceName == 0)
            {
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Return code of EnumCD is false.");
                return false;
            }
            else
            {
                logger.Logger.Log(Tvt.Util.Log.Level.INFO, "Return code of EnumCD is true.");
                return true;
            }
        }
        #endregion
    }
}
