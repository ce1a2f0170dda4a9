using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Globalization;
using System.Collections;

using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Engine.Task;
using Tvsu.Engine.Process;
using Tvsu.Environment;
using Tvsu.Nls;
using Tvsu.Sdk.Event;
using Tvt.Helpcenter.LocalRepository;
using Tvt.FileDownloader;
using Tvt.Util;
using Tvt.UNC_Authenticator;
using Tvt.PackageTrustManager;
using Tvt.XmlPackageProcessor;
using Common.tvt_util;
using Tvsu.Engine.DATABASE;
using Tvsu.UpdateHistory;

namespace Tvsu.Sdk
{
	/// <summary>
	/// Class which represents the Evritra System Update API.
	/// </summary>
	public class SuSdk
	{
        /// <summary>
        /// Holds the single SDK object. The Instance getter fills it and ShutDownApplication clears
        /// it, so the next access starts the application again.
        /// </summary>
        private static SuSdk instance = null;
		
		// The task to be executed.
		private Task task;

		// The log.
		private TvsuLogger tvsuLogger;

		// The environment manager.
		private EnvironmentManager env;

        // Database
        private DataBase db;

        // UNC_Authenticator
        private UNCAuthenticator unc;

        /// <summary>
        /// Set by CheckRebootStatus when a requested update is in INSTALL_AFTER_REBOOT, cleared when
        /// none is. It makes SetLastNumberOfUpdatesInstalled add to the stored count instead of
        /// replacing it.
        /// </summary>
        private bool isInstallAfterReboot = false;

        private string appName = "TVSUAPPLICATION";

        private const String PRODUCT_KEY = "SOFTWARE\\Evritra\\System Update";
        private const String VALUE_DIRECTORY = "InstallationDir";
        private const String LAUNCHED = "LastLaunchedArgs";
        private const String keyname = "disabled";
        private const String APPNAME = "Tvsu";

        private const string REGISTRY_SUBKEY = "SOFTWARE\\Evritra\\MND\\TVSUAPPLICATION\\";
        private const String UNC = "NetPath";

        
        /// <summary>
        /// Constructor.
        /// </summary>
        private SuSdk()
		{
		}

        /// <summary>
        /// Static so it can be set before Instance is first read. StartApplication copies it into
        /// EnvironmentManager.InvokeStyle.
        /// </summary>
        private static string startMode = "";
        /// <summary> method to access StartMode string
        /// </summary>
        public static string StartMode
        {
            set { startMode = value; }
            get { return startMode; }
        }        
        
        //Check Env Manager Disable
        /// <summary>Returns whether this Application is Enabled. 
        /// Depends on the Environment Manager setting sdkDisable
        /// </summary>
        /// <returns>a <see cref="bool"/> representing if this application is enabled or not.</returns>
        public bool IsAplicationEnabled()
        {
          // Only a case-insensitive "YES" disables the application. Null, any other value, or a
          // NullReferenceException while reading it leaves the application enabled.
          string value = null;
          try
          {
             value = env.Disable;
            if (String.Compare(value, "YES",true)==0)
              return false;
          }
          catch (NullReferenceException e)
          {
            System.Console.WriteLine(e.Message);
          }
          return true;
        }

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns>the SDK Instance.</returns>
		public static SuSdk Instance
		{
			get
			{
                // The check is not locked, so two threads reading Instance at the same time could
                // each create and start an instance.
                if (null == instance)
				{
					instance = new SuSdk();

					// Only start the application
					instance.StartApplication();
				}
                return instance;
			}
		}

		/// <summary>
		/// Start the Application
		/// </summary>
		private void StartApplication()
		{
			// The logger and the environment manager must be set first, because Unc_Connect and
			// IsAplicationEnabled read env.
			this.tvsuLogger = TvsuLogger.Instance;
			this.env = EnvironmentManager.Instance;
			// Set the log name
			TvsuLogger.LogName = this.env.LoggerFileName;
            // Set logger level
            TvsuLogger.LogLevel = env.LoggerLevel;

            try 
            { 
                tvsuLogger.Severe("Application runs with the framework: " + System.Environment.Version); 
            }
            catch (Exception ex)
            { 
                tvsuLogger.Severe("Unable to detect the version", ex); 
            }

            // Runs before the enabled check, so the share comparison happens even when the
            // application is about to exit.
            Unc_Connect();
			// Check if this application must run
            if (!IsAplicationEnabled())
            {
				// Then we must finish
                ShutDownApplication();

                tvsuLogger.Warning( "The application is disabled, then we must finish right here." );
                tvsuLogger.Close();
                // After shutting down, a disabled application kills UNCServer.exe when a kill
                // function is registered, then leaves the process environment.
                if(DllImportWrapper.KillProcessFunc != null)
                {
                    DllImportWrapper.KillProcessFunc("UNCServer.exe");
                }
                Tools.SUExitEnvironment();
            }

			// We must specify to the enviroment what invokation mechanism was used.
			EnvironmentManager.Instance.InvokeStyle = StartMode;

            // Initialize Database
            db = DataBase.Instance;

            // Runs after the logger and the database are set up, so every Update created
            // afterwards uses the active language.
            Update.Language = NlsResources.Instance.ActiveLanguage;
            // Everything went right
			tvsuLogger.Info( "Starting the Application" );
		}

		/// <summary>
		/// Uses the Reflexion to change from ArrayList to Update.
		/// </summary>
		/// <param name="alist">the list to be converted.</param>
		/// <returns>a <see cref="Update[]"/></returns>
		private Update[] ArrayListToUpdate( System.Collections.ArrayList alist )
		{
			if ( alist != null ) 
			{
				return ( Update[] ) alist.ToArray( typeof ( Update ) );
			}
			else
			{
				// A null list gives an empty Update array, not null. Callers can loop over the
				// result without a null check.
				return ( Update[] ) new System.Collections.ArrayList().ToArray( typeof ( Update ) );
			}
		}

		/// <summary>
		/// Shut Down the Application
		/// </summary>
		public void ShutDownApplication()
		{
			try 
			{
                try
                {
                    // Enable eula again for SSU rollback
                    if ( EnvironmentManager.BRollbackLicenseDisplay )
                    {                        
                        EnvironmentManager.Instance.DisplayLicenseNotice = "YES";
                    }

                    //Logout from UNC
                    //Connect_UNC object needs to initialized 
                    //Because in Shutdown chances of connect_UNC object being null
                    unc = new UNCAuthenticator( appName, env.NetworkShareFolder );
                    unc.Shutdown();
                    // The TvsuSession folder under common application data is removed on every
                    // shutdown where the UNC step succeeds.
                    string tvsusessionpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
                    if (System.IO.Directory.Exists(tvsusessionpath))
                    {
                        DiskUtilities.DeleteDirectory(tvsusessionpath);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the UNC or session cleanup is logged only. Shutdown of the
                    // database and the WMI export still go ahead.
                    tvsuLogger.Severe("Has happened an exception while the UNCAuthenticator.Shutdown() was executed" + ex.Message);
                }

				// Shut Down the Database
				this.db.ShutDownDataBase();

                // The export runs after the main database is shut down. It reads only the separate
                // update history database.
                if (EnvironmentManager.ExportToWmi)
                {
                    UpdateHistoryManager manager = new UpdateHistoryManager();
                    manager.ExportUpdateHistoryToWmi();
                }                
				
				// Close the EM.
				this.env.closeEM();

				// Everything went right
				tvsuLogger.Info( "Shut Down the Application" );
			}
			catch ( Exception exep ) 
			{
				// Error
				tvsuLogger.Severe( "Error shutting down the application", exep );
			}
			finally 
			{
				// Anyway
				instance = null;
			}
		}

		/// <summary>
		/// Get the applicable updates.
		/// </summary>
		/// <param name="spd">the scanning delegate</param>
		/// <param name="sed">the error message delegate</param>
		/// <returns>an array <see cref="Update[]"/> with the applicable updates.</returns>
		public Tvsu.Beans.Update[] GetApplicableUpdates( searchingFolderDelegate spd, showErrMsgDelegate sed)
		{
            // The return value is not used; it is called only for what the call itself does.
            EnvironmentManager.IsOfferEnabled();
            // Throws HelpCenterInvalidServerException before any task starts if the server URL is
            // not on the expected host.
            CheckServerURL();

            tvsuLogger.Info( "Get Applicable Updates" );
			this.task = new ApplicableUpdatesTask();
			( ( ApplicableUpdatesTask ) task ).spDelegate = spd;
            ((ApplicableUpdatesTask)task).seDelegate = sed;
			this.task.StartExecution();

			tvsuLogger.Info( "Return Applicable Updates" );

            // Remove failed downloaded updates
            ArrayList validUpdates = RemoveDownloadFailedUpdates((ArrayList)task.Response);

            Update[] rstUpdates = ArrayListToUpdate(validUpdates);

            // The scan date, the history rows and the critical count are written only after the
            // filtered list is ready. The count therefore covers only the updates actually
            // returned.
            SaveScanDateInReg();
            SaveApplicableUpdatesInHistoryDatabase(rstUpdates);
            SetNumberOfCriticalPending(rstUpdates);

		    return rstUpdates;
        }

        /// <summary>
        /// Save overdue status of updates in history database
        /// </summary>
        /// <param name="updates">updates is advised to install</param>
        private void SaveApplicableUpdatesInHistoryDatabase(Update[] updates)
        {
            UpdateHistoryManager manager = new UpdateHistoryManager();
            foreach (Update update in updates)
            {
                manager.SaveUpdateHistory(update, "Applicable");
            }
         }

        private void SaveScanDateInReg()
        {
            // Read from the registry
            string keyPath = PRODUCT_KEY;
            string valueName = "LastScanDate";
            // With the invariant culture, a scan on 5 March at 14:07:09 is stored as
            // "YYYY-03-05 14:07:09" for that year.
            string format = "yyyy-MM-dd HH:mm:ss";
            RegistryKey hklm = Registry.LocalMachine;
            // Opened for writing under HKLM, which normally needs administrator rights. If it
            // cannot be opened it is created.
            RegistryKey key = hklm.OpenSubKey( keyPath, true );
            if ( key == null )
            {
                key = hklm.CreateSubKey( keyPath );
            }

            if (key != null)
            {
                // Modify "LASTSCANDATE"
                key.SetValue(valueName, DateTime.Now.ToString(format, CultureInfo.InvariantCulture)); 
                key.Close();
            }
        }

		private void CheckServerURL()
		{
            // Compared after ToLower, so a change in letter case in the configured URL still
            // passes. The path must start with the exact prefix.
            if ( !EnvironmentManager.Instance.SelectionServer.ToLower().StartsWith( "https://download.evritra.com/" ))
            {
                tvsuLogger.Severe("The server URL is invalid, pls check the configuration and try again!:" + EnvironmentManager.Instance.SelectionServer);
                throw new HelpCenterInvalidServerException();

            }
		}

        private ArrayList RemoveDownloadFailedUpdates( ArrayList list )
        {
            if (list != null)
            {
                // After a RemoveAt the index steps back by one, so the element that moves into
                // slot i is still checked.
                for (int i = 0; i < list.Count; i++)
                {
                    Update update = (Update)list[i];
                    if (update != null)
                    {
                        foreach (FileToDownloadBean bean in update.GetExternalFiles())
                        {
                            if (!File.Exists(bean.LocalPath) || !StringUtil.CheckFileCRC(bean.LocalPath, bean.CRC))
                            {
                                list.RemoveAt(i);
                                i--;

                                // The first bad file decides the WMI status. The break stops
                                // checking the rest of that update's files after it has been
                                // removed.
                                string statusForWmi = !File.Exists(bean.LocalPath) ? "ExternalFileNotExist" : "ExternalFileCrcNotMatch";
                                new UpdateHistoryManager().SaveUpdateHistory(update, "NotApplicable", statusForWmi);
                                tvsuLogger.Logger.Log(Tvt.Util.Log.Level.INFO, String.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", update.Title, bean.LocalPath));
                                break;
                            }
                        }
                    }
                }
            }

            // Runs even when list is null, and RemoveDuplicateIDs passes null back unchanged.
            return RemoveDuplicateIDs(list);
        }

        //This method is to be used to remove duplicate ids from the validupdates arraylist returned from helpcenter
        private ArrayList RemoveDuplicateIDs(ArrayList arr)
        {
            if (arr != null)
            {
                Update u1,u2;
                for (int i = 0; i < arr.Count; i++)
                {
                    u1= (Tvsu.Beans.Update)arr[i];
                    for(int j = i+1; j<arr.Count; j++)
                    {
                       u2= (Tvsu.Beans.Update)arr[j];
                       // IDs match without regard to case. The first occurrence is kept and later
                       // ones are removed; j steps back after each removal. Example: A, b, a, B
                       // becomes A, b.
                       if (u1 != null && u2 != null && u1.Id.ToLower() == u2.Id.ToLower())
                       {
                           arr.RemoveAt(j);
                           j--;
                       }   
                    
                    }
                    
                }

            }
            return arr;
        }

        /// <summary>
	    /// Install the given updates.
		/// </summary>
		/// <param name="updatesInstall">the updates to be installed.</param>
		/// <param name="updatesDefer">the updates to be deferred.</param>
		/// <param name="downDelegate">the downloading delegate.</param>
		/// <returns>the Updates which were attempted to be installed.</returns>
		public Update[] InstallUpdates( Update[] updatesInstall, Tvsu.Beans.Update[] updatesDefer, downloadingDelegate downDelegate )
		{
			tvsuLogger.Info( "Install Updates" );
            // This must run before the task, because SetLastNumberOfUpdatesInstalled reads the
            // flag it sets for this install.
            CheckRebootStatus(updatesInstall);

			this.task = new InstallUpdatesTask(downDelegate,true);
			( ( InstallUpdatesTask ) task ).InstallDeferred = false;
            // Set deferred updates
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
			this.task.StartExecution();

			tvsuLogger.Info( "Return install Updates" );

            Update[] updates = ArrayListToUpdate((ArrayList)task.Response);
            // The installed count is updated only when something was requested. A null or empty
            // request leaves the stored counters as they were.
            if (updatesInstall != null && updatesInstall.Length > 0)
            {
                SetLastNumberOfUpdatesInstalled(updates);
            }

            // If any installed update asked for a reboot, the system restarts before this method
            // returns.
            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }

			return updates;
		}

        /// <summary>
        /// Install the deferred updates
        /// </summary>
        /// <param name="updatesInstall"></param>
        /// <returns></returns>
        public Update[] InstallDeferredUpdates(Update[] updatesInstall)
        {
            tvsuLogger.Info("Install Deferred Updates");
            CheckRebootStatus(updatesInstall);

            // There is no download delegate here, and InstallDeferred tells the task to work on
            // the deferred set.
            this.task = new InstallUpdatesTask(null, true);
            ((InstallUpdatesTask)task).InstallDeferred = true;
            task.Request = updatesInstall;
            task.StartExecution();

            tvsuLogger.Info("Return Install Deferred Updates");

            Update[] updates = ArrayListToUpdate((ArrayList)task.Response);
            SetLastNumberOfUpdatesInstalled(updates);

            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }

            return updates;
        }

        /// <summary>
        /// Check Reboot status in update array
        /// </summary>
        /// <param name="ups">update array</param>
        private void CheckRebootStatus(Update[] ups)
        {
            this.isInstallAfterReboot = false;
            if (null !=  ups)
            {
                foreach (Update up in ups)
                {
                    // Throws NullReferenceException if the array holds a null element.
                    if (up.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    {
                        this.isInstallAfterReboot = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Set number of critical pending updates count in SystemEntry.
        /// </summary>
        /// <param name="ups">updates to install.</param>
        private void SetNumberOfCriticalPending(Update[] ups)
        {
            if (null != ups)
            {
                int countPending = 0;
                foreach (Update up in ups)
                {
                    // Declined, hidden or package-less updates are not counted. Example: three
                    // critical updates with one declined gives a count of 2.
                    if ((up.Status != UpdateStatus.DECLINED) &&
                        (null != up.Package) &&
                        (up.Package.Severity.Type == SeverityType.CRITICAL) &&
                        (!up.Package.Hide))
                    {
                        countPending++;
                    }
                }

                env.NumberOfCriticalPending = countPending;
                // The installed counter is reset at each scan, so a later install after reboot
                // adds to zero and not to the figure from an older run.
                env.LastNumberOfUpdatesInstalled = 0;// reset last installed number before scanning applicable updates to get correct pending number.
            }
        }

        /// <summary>
        /// Set number of updates we just installed in SystemEntry. 
        /// It only should be called when success to install at least one update
        /// </summary>
        /// <param name="ups">updates we try to install</param>
        private void SetLastNumberOfUpdatesInstalled(Update[] ups)
        {
            if(ups == null || ups.Length == 0)
            {
                return; 
            }

            int countInstalled = 0;
            int countInstalledCritical = 0;

            foreach (Update up in ups)
            {
                if ((up != null) && (up.Package != null) && 
                    (up.Status == UpdateStatus.INSTALL_SUCCESSFUL) &&
                    (!up.Package.Hide))
                {
                    countInstalled++;
                    if (up.Package.Severity.Type == SeverityType.CRITICAL)
                    {
                        countInstalledCritical++;
                    }
                }
            }

            if (this.isInstallAfterReboot)
            {
                // After a reboot install, the count adds to the one from before the reboot.
                // Example: 2 stored and 3 now gives 5.
                env.LastNumberOfUpdatesInstalled += countInstalled;
            }
            else
            {
                env.LastNumberOfUpdatesInstalled = countInstalled;
            }

            // Clamped at zero, because installs can include critical updates that were not part of
            // the last scan.
            env.NumberOfCriticalPending -= countInstalledCritical;
            if (env.NumberOfCriticalPending < 0)
                env.NumberOfCriticalPending = 0;
        }
		
		/// <summary>
		/// Get the current Task Progress
		/// </summary>
		/// <returns></returns>
		public TaskEvent getCurrentTaskProgress()
		{
            // Throws NullReferenceException if no task has been started yet.
            return this.task.Progress;
        }
             


		/// <summary>
		/// Gets a Readme for the given update.
		/// </summary>
		/// <param name="update">the <see cref="Update"/>.</param>
		/// <returns>the Path to the local copy of the Readme or Null if there is no Readme file</returns>
		public String GetReadme( Update update )
		{
            return GetLicenseOrReadme(update, true);
		}

		public String GetLicense( Update update)
		{
            return GetLicenseOrReadme(update, false);
		}

		/// <summary>
		/// Gets the license. This is a helper because getting the Readme and the License are almost the same
		/// thing, and this avoids code duplication.
		/// <param name="update">the <see cref="Update"/>.</param>
		/// <param name="ReadmeFile">  whether we want the readme or the license. true -> readme, false -> license.</param>
		/// <returns>the Path to the local copy of the Readme or Null if there is no Readme file</returns>
		/// </summary>
		private String GetLicenseOrReadme( Update update, bool ReadmeFile )
		{
			this.tvsuLogger.Fine( "Getting the license for update: " + update );
			this.tvsuLogger.Fine( "Getting the Readme files: " + ReadmeFile );

			// Convert the update to a list.
			IList request = new ArrayList();
			request.Add( update );

			FileToDownloadBean helpFileDocBean = null;
			string localhelpFilepath = "";
			if ( ReadmeFile )
			{
				// Throws if the readme or licence list is empty, because index 0 is read before
				// the null check.
				helpFileDocBean = ( FileToDownloadBean )update.GetReadmeFiles()[ 0 ];
				if ( null == helpFileDocBean )
				{
					this.tvsuLogger.Fine( "the readme file bean is null" );
					return null;
				}

				localhelpFilepath = helpFileDocBean.LocalPath;
			}
			else
            {
                helpFileDocBean = ( FileToDownloadBean )update.GetLicenseFiles()[ 0 ];
                if ( null == helpFileDocBean )
                {
                    this.tvsuLogger.Fine( "the readme file bean is null" );
                    return null;
                }

				localhelpFilepath = helpFileDocBean.LocalPath;
			}
			// Check if the file is already in the pull				
			if ( File.Exists( localhelpFilepath ) )
			{
				// No need to continue
				return localhelpFilepath;
			}
			else
			{
				// Download the document
				this.task = new DocsDownloadTask(this.env.IgnoreRMLicCRCSize);
				( ( DocsDownloadTask ) task ).Readme = ReadmeFile; 
				// Replaces the current task, so progress, cancel and pause now act on this
				// document download.
				this.task.Request = request;
				this.task.StartExecution();

				// Check if download was made
				if ( File.Exists( localhelpFilepath ) )
				{
					return localhelpFilepath;
				}
				else
				{
					// No need to continue
					return null;
				}
			}
		}

		/// <summary>
		/// Load the data from the Update table (used when new updates are added to table)
		/// </summary>
		public void ReloadUpdateData()
		{
            this.db.LoadUpdateData();
		}

		/// <summary>
		/// Fetch the data from the DB and return a status argument in the Update parameter
		/// </summary>
		/// <returns>a list</returns>
		public Update[] GetUpdatesByStatus(UpdateStatus status)
		{
			 return ArrayListToUpdate ((ArrayList)this.db.GetUpdateWithStatus(status));
		}

        /// <summary>
		/// Gets the properties for this System.
		/// </summary>
		/// <returns>a <see cref="SystemProperties"/> object.</returns>
		public SystemProperties GetSystemProperties()
		{
            CheckServerURL();
            tvsuLogger.Info("Get the System Properties");
            this.task = new HelloTask();
            this.task.StartExecution();
            SystemProperties ret = new SystemProperties();
            ret.Os = env.QOS;
            ret.OsLanguage = env.QOSLang;
            ret.Mtm = env.MTM;
            tvsuLogger.Info("Return the System Properties");
            return ret;
		}

        /// <summary>
        /// Gets the MTM properties for this System.
        /// </summary>
        /// <returns>a <see cref="SystemProperties"/> object.</returns>
        public SystemProperties GetMTMProperties()
        {
            tvsuLogger.Info("Get the System Properties");

            try
            {
                // Waits up to 120000 ms, which is 2 minutes, for the first process named IA (case
                // ignored) so that the properties are read after it has finished. Only the first
                // match is waited for.
                Process[] PS = Process.GetProcesses();
                foreach (Process p in PS)
                {
                    if (StringUtilities.Compare(p.ProcessName, "IA", true))
                    {
                        p.WaitForExit(120000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                tvsuLogger.Severe("An error occurred while checking if IA is running.");
                // Otherwise we continue if we have to
            }
                  
            SystemProperties ret = new SystemProperties();
            ret.Os = env.QOS;
            ret.OsLanguage = env.QOSLang;
            ret.Mtm = env.MTM;
            tvsuLogger.Info("Return the System Properties");
            return ret;
        }

        /// <summary>
		/// Indicates whether a Task is running.
		/// </summary>
		/// <returns>a bool if the task is running.</returns>
		public bool IsTaskRunning()
		{
			if ( this.task == null )
			{
				this.tvsuLogger.Finest( "The task is not running and is null" );
				return false;
			}
			else
			{
				this.tvsuLogger.Finest( "Is the task running? " + this.task.Running );
				return this.task.Running;
			}
		}

		/// <summary>
		/// Cancels the Update Task.
		/// </summary>
		public void CancelCurrentTask()
		{
			if ( this.task == null )
			{
				return;
			}

            this.tvsuLogger.Info("Cancelling the current Task");
            // Cancel is sent to the most recent task, even if that task has already finished.
            this.task.Cancel();
        }
           
		public void DeclineUpdate(Update update)
		{
			tvsuLogger.Info("Decline update");
			try
			{
                // A failure is only logged; success is logged only after the change.
                this.db.ChangeStatus(update, UpdateStatus.DECLINED);				
				tvsuLogger.Info("Decline update success");
			}
			catch(Exception e)
			{
				tvsuLogger.Severe("Unable to decline the update",e);				
			}
		}
		
		public void RestoreDeclinedUpdates(Update[] updates)
		{
			tvsuLogger.Info("Restore Declined updates");
			try
			{
				// If one update fails, the updates after it in the array are not restored.
				foreach(Update update in updates)
				{
                    this.db.ChangeStatus(update, UpdateStatus.PICK_LIST);	                
                }
				tvsuLogger.Info("Restore Declined updates success");
			}
			catch(Exception e)
			{
				tvsuLogger.Severe("Unable to restore the declined update",e);				
			}	
		}
		
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			tvsuLogger.Info("Deleting expired and not supported");
            this.db.DeleteExpiredAndNotSupportedUpdates();
			tvsuLogger.Info("Deleting expired and not supported success");
		}

        private static String GetProcessName()
        {
            String strPath = System.Windows.Forms.Application.ExecutablePath;
            char[] strSplit = { Path.DirectorySeparatorChar };
            String[] strArray = strPath.Split(strSplit);
            // Returns only the file name. RestartApplication adds it straight after the install
            // directory, which therefore has to end with a separator.
            return strArray[strArray.Length - 1];
        }

        public static void RestartApplication()
        {
            // Throws NullReferenceException if the product key or either value is missing.
            RegistryKey productKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PRODUCT_KEY);
            String InstallDirectory = productKey.GetValue(VALUE_DIRECTORY).ToString();
            String ProcessName = GetProcessName();
            String LaunchedArgs = productKey.GetValue(LAUNCHED).ToString();
            productKey.Close();

                // set SU current directoy same as installation directory before launch SU again
                // otherwise SU will fail to load libTvsu.dll
                try
                {
                    // The working directory must be the install folder before starting, or the new
                    // process cannot load its native library.
                    System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
                    Process.Start(new ProcessStartInfo(InstallDirectory + ProcessName)
                    {
                        Arguments = LaunchedArgs,
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        UseShellExecute = false
                    });
                }
                catch (Exception e)
                {
                    throw e;
                }
            
        }
         private string Read(string KeyName)
        {
            // Opening the registry key
            string rk = null;
            RegistryKey hklm = Registry.LocalMachine;
            RegistryKey key = hklm.OpenSubKey(REGISTRY_SUBKEY);
           
            // Open a subKey as read-only
            if (key == null)
            {
                return null;
            }
            else
            {
                try
                {
                    // If the RegistrySubKey doesn't exist -> (null)
                    rk = (String)key.GetValue(KeyName.ToUpper());
                }
                catch (Exception e)
                {
                    tvsuLogger.Severe("Error reading from the registry: " + KeyName + " key", e);
                    rk = null;
                }
            }
            key.Close();
            return rk;
        }

         private void Unc_Connect()
         {
             // Reading UNC path from registry
             UNCAuthenticator unc = new UNCAuthenticator(appName, "//build");
             string registryShare = "";
             string networkShareFolder = env.NetworkShareFolder;

             try
             {
                 registryShare = Read(UNC);

             }
             catch (Exception e)
             {
                 tvsuLogger.Severe("Unable to read from the registry - ", e);
             }

             // Removig trailing '\' characters for comparison of folder values.

             if (registryShare == null || networkShareFolder == null)
                 return;

             // One trailing backslash is removed from each side so that "\\srv\share\" and
             // "\\srv\share" compare equal. The comparison is case-sensitive.
             if (networkShareFolder.EndsWith("\\"))
                 networkShareFolder = networkShareFolder.Substring(0, networkShareFolder.Length - 1);

             if (registryShare.EndsWith("\\"))
                 registryShare = registryShare.Substring(0, registryShare.Length - 1);

             if (networkShareFolder.Equals(registryShare))
             {
                 return; // If the folders are the same no reconnect is needed.
             }

             System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
             // Credentials are stored only for a real UNC path that starts with "\\" and that
             // differs from the path recorded in the registry.
             if (networkShareFolder.StartsWith("\\\\"))
             {
                 unc.StoreCredentials("", "");
             }
         }
          
       private bool HasCriticalUpdates(Update[] ups)
       {
           bool ret = false;
           // Throws if the array is null or if any update has no package.
           foreach (Update u in ups)
           {
               if (!u.Package.Hide 
                   && u.Status != UpdateStatus.DECLINED
                   && u.Status != UpdateStatus.DEFERRED  
                   && SeverityType.CRITICAL == u.Package.Severity.Type)
               {
                   ret = true;
                   break;
               }
           }
           return ret;
       }

        public void ReloadUpdates(Update[] updArr)
       {
                db.ReloadUpdates(updArr);
        }

        public void DeletePauseUpdates()
        {
            //Delete Paused updates in DB, Will be loaded after downloading finish
            db.DeletePauseUpdates();
        }

        /// <summary>
        /// Pause or resume the current task.
        /// </summary>
        /// <param name="bPause"></param>
        /// <returns></returns>
        public bool PauseCurrentTask(bool bPause)
        {
            if (task == null)
            {
                return false;
            }
            this.tvsuLogger.Info("Pausing the current Task");

            // The same call both pauses and resumes, depending on bPause, even though only
            // "Pausing" is logged.
            return this.task.Pause(bPause);
        }


        public static void Main()
		{
            SuSdk api = SuSdk.Instance;
            SystemProperties props = api.GetSystemProperties();
            Update[] applicables = api.GetApplicableUpdates(null,null);
            
            Console.Out.WriteLine(props.Mtm);
            Console.Out.WriteLine(props.Os);
            Console.Out.WriteLine(props.OsLanguage);
            // Throws IndexOutOfRangeException when no updates apply.
            api.GetLicenseOrReadme(applicables[0],true);
            api.ShutDownApplication();
        }
    }

}
