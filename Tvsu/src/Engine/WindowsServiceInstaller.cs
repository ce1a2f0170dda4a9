/*
 * Builds a single command string from switches, namely /execute, /arguments, /directory, /type and
 * optionally /hide, and hands it to an Executor. It returns the Executor's result, or int.MinValue
 * when the input is rejected or an exception is caught. Every public entry point funnels into the
 * six-parameter CommonExecutor and chooses an installation type: COMMAND, SHELL, INF,
 * INF_BY_COMPATIBLE_ID, or Offer for offer-severity packages. For a forced reboot of .msu or .msi
 * commands, restart switches are rewritten to norestart and ExitWindows.BNeedReboot is set
 * instead.
 */
using System;
using Tvsu.Util.Log;
using Tvsu.Environment;
using Tvsu.Installer;
using Tvsu.Util;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Engine
{
    /// <summary>
    /// Executes commands, shell tasks and inf installations.
    /// </summary>
    public class WindowsServiceInstaller
    {
        private static string tvsuDirectory = EnvironmentManager.InstallDirectory;
        private static TvsuLogger logger = TvsuLogger.Instance;


        /// <summary>
        /// Private constructor, since all members are static.
        /// </summary>
        private WindowsServiceInstaller()
        {


        }

        /// <param name="directory">Working directory of executable or inf file. Cannot be empty.</param>
        /// <param name="command">Command to be executed. It can an executable or an inf file. Cannot be empty and it has to be a valid filename.</param>
        /// <param name="arguments">Parameters to be passed to the command or executable. Could be empty, but cannot be null.</param>
        /// <param name="type">Install type <see cref="InstallationType"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type)
        {
            // Synchronized on a static method locks on the type, so calls through this
            // four-parameter overload run one at a time. The other overloads carry no such
            // attribute.
            return CommonExecutor(directory, command, arguments, type, false, RebootType.NO_REBOOT);
        }

        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type, bool hideWindow)
        {
            return CommonExecutor(directory, command, arguments, type, hideWindow, RebootType.NO_REBOOT);
        }

        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type, bool hideWindow, RebootType reboot)
        {
            // int.MinValue is the result for rejected input and for caught exceptions.
            int result = int.MinValue;
            try
            {
                if (directory == null || directory == "")
                {
                    logger.Warning("The directory cannot be empty");
                    return result;
                }
                if (command == null || command == "")
                {
                    logger.Warning("The command or inf file cannot be empty");
                    return result;
                }
                // Null arguments become empty, but an empty directory or command ends the call
                // early.
                if (arguments == null)
                {
                    arguments = "";
                }
                logger.Info("I received this info:\n"
                    + "Directory: " + directory
                    + "\nCommand: " + command
                    + "\nArguments: " + arguments
                    + "\nInstall type: " + type.ToString());

                //
                //  for package reboot = forcerestart
                //
                if( reboot == RebootType.FORCE_REBOOT)
                {
                    //only msu or msi, skip other installers
                    if( command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1)
                    {
                        // append /norestart for msu/msi by force even package specify "/forcerestart"
                        if( arguments.IndexOf("forcerestart", StringComparison.OrdinalIgnoreCase) > -1 )
                        {
                          
                            // The match ignores case, so "ForceRestart" is replaced too.
                            arguments = System.Text.RegularExpressions.Regex.Replace(arguments, "forcerestart", "norestart", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        }
                        else 
                        {
                            // Example: "/quiet" becomes "/quiet /norestart ", and "/quiet
                            // /forcerestart" (from the branch above) becomes "/quiet /norestart".
                            arguments += " /norestart ";
                        }
                        ExitWindows.BNeedReboot = true;     
                    }
                }



                // Example: command setup.exe, arguments -s, directory pkg and type COMMAND give "
                // /execute setup.exe /arguments -s /directory pkg /type COMMAND".
                String completeCommand = ACTION_PARAM + command + ARGS_PARAM + arguments
                    + DIRECTORY_PARAM + directory
                    + INSTALL_TYPE_PARAM + type.ToString();
                if (hideWindow)
                {
                    completeCommand = completeCommand + HIDE_WINDOW;
                }
                Executor executor = new Executor(completeCommand);
                result = executor.Execute(false);
            }
            catch (Exception e)
            {
                // Logged as severe. result is still int.MinValue if Execute itself threw.
                logger.Severe("Error executing command: " + command, e);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Offer severity maps to the Offer type, and every other severity to COMMAND.
        /// </summary>
        public static int ExecuteCommand(Tvt.XmlPackageProcessor.SeverityType severitytype, String directory, String command, String arguments)
        {
            if(SeverityType.Offer == severitytype)
            {
                return CommonExecutor(directory, command, arguments, InstallationType.Offer);
            }
            else
            {
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
            }
        }

        public static int ExecuteCommand(Tvt.XmlPackageProcessor.SeverityType severitytype, String directory, String command, String arguments, RebootType reboot)
        {
            if (SeverityType.Offer == severitytype)
            {
                return CommonExecutor(directory, command, arguments, InstallationType.Offer, false, reboot);
            }
            else
            {
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
            }
        }

        public static int ExecuteCommand(String directory, String command, String arguments)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
        }

        public static int ExecuteCommand(String directory, String command, String arguments, RebootType reboot)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
        }

        public static int ExecuteHideCommand(String directory, String command, String arguments)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, true);
        }

        /// <summary>
        /// Same as a command run, but with the SHELL type.
        /// </summary>
        public static int ExecuteShell(String directory, String command, String arguments)
        {
            int result = int.MinValue;
            try
            {
                result = CommonExecutor(directory, command, arguments, InstallationType.SHELL);
            }
            catch (Exception e)
            {
                logger.Warning("Error extracting the executable file name", e);
            }
            return result;
        }

        /// <summary>
        /// The hardware ID travels in the arguments slot of the command string.
        /// </summary>
        public static int ExecuteInf(String directory, String infFile, String hardwareId)
        {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF);
        }

        /// <summary>
        /// Same as ExecuteInf but sends the INF_BY_COMPATIBLE_ID type.
        /// </summary>
        public static int ExecuteInfByCompatibleID(String directory, String infFile, String hardwareId)
        {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF_BY_COMPATIBLE_ID);
        }

        /// <summary>
        /// Runs one shell execution of calc.exe from the current directory.
        /// </summary>
        public static void Main()
        {
            ExecuteShell(".", "\\calc.exe", "");

        }

        /// <summary>
        /// Names are written with ToString into the /type switch, so renaming a member changes the
        /// command text.
        /// </summary>
        private enum InstallationType
        {
            COMMAND,
            SHELL,
            INF,
            INF_BY_COMPATIBLE_ID,
            Offer,
        }

        /// <summary>
        /// Each switch starts and ends with a space so that plain concatenation keeps switches and
        /// values apart.
        /// </summary>
        private const string ACTION_PARAM = " /execute ";
        private const string DIRECTORY_PARAM = " /directory ";
        private const string INSTALL_TYPE_PARAM = " /type ";
        private const string ARGS_PARAM = " /arguments ";
        private const string HIDE_WINDOW = " /hide";
    }
}
