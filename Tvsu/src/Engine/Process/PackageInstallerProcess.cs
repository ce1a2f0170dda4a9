/*
 * Installs the updates a session requests, one at a time, and records each result in the update
 * database, the task list database, update history and install metrics. PreProcess copies the
 * session's request into InstallUpdates, orders it, logs every entry as NotInstalled and writes
 * pending statuses. Start relies on the database field PreProcess set: it flags updates whose
 * installer files are missing or fail the CRC check, marks deferred ones and runs
 * InstallNewUpdates. That loop gets an installer per update, switches the current directory to the
 * update's folder, checks co-requisites and runs the installer; before a forced reboot or shutdown
 * it saves the remaining statuses and a Run entry so work resumes after restart. PostProcess
 * re-detects updates left in PICK_LIST status and hands the request snapshot plus the deferred
 * list back to the session, while the progress property blends fixed setup steps with the share of
 * updates done.
 */
namespace Tvsu.Engine.Process
{
	using System;
    using System.Xml;
	using System.Collections;
    using System.Collections.Generic;
    using Tvt.FileDownloader;
	using Tvt.Util.Log;
	using Tvt.XmlPackageProcessor;
    using Tvsu.Beans;
	using UpdateHistory;
	using Util.Log;
	using Util;
	using Environment;
    using GenericPackageInstaller;
	using Gur;
	using Egather;
	using System.Diagnostics;
    using System.IO;
    using Tvsu.Coreq;
    using Tvt.UNC_Authenticator;
    using Tvsu.UNC_Authenticator;
    using System.Security.Principal;
    using Tvsu.ETW;
    using Tvsu.Sdk.Event;
    using TvtLogLevel = Tvt.Util.Log.Level;

    /// <summary>
    /// Process that installs the requested updates
    /// </summary>
	public class PackageInstallerProcess : AbstractProcess
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public PackageInstallerProcess()
			: base()
        {
        }

        /// <summary>
        /// retrieves the current process progress
        /// </summary>
        override public IEvent progress
		{
			// Builds a fresh event on each read from fields that the install loop changes as it
			// goes; before PreProcess the lists are null and only progressBeforeInstalling is
			// reported.
			get 
			{  
				InstallProcessEvent pe = new InstallProcessEvent();
				pe.CurrentDescriptionInstalling = currentUpdateName;
				pe.CurrentUpdateInstalled = totalInstall; 
				// Hidden packages are left out of the total shown, just as totalInstall counts
				// only non-hidden updates.
				pe.TotalUpdatesToInstall = CountUpdateToShow(InstallUpdates);
                pe.ProcessName = this.ProcessName;
                pe.GroupProcessName = this.groupProcessName;

                // currentInstaller is non-null only between getting an installer and the finally
                // block for that update, so outside an install the running share is 0.
                int progressOfCurrentUpdate = currentInstaller == null ? 0 : currentInstaller.Progress;

                if (InstallUpdates != null && InstallUpdates.Count > 0)
                {
                    // Integer division spreads the running installer's percentage over the whole
                    // list; with 4 updates an installer at 50 adds 12.
                    int progressByAnUpdate = progressOfCurrentUpdate / InstallUpdates.Count;
                    // Completed updates fill up to 80 points, and totalInstall includes the update
                    // now running, hence the minus one. Example with 5 updates, the third running
                    // at 50 and 10 setup points: (2*80)/5 = 32, plus 50/5 = 10, plus 10 gives 52.
                    // The divisor is the full list count, hidden updates included.
                    int progressOfInstalling = totalInstall == 0 ? 0 : (int)(((totalInstall -1) * 80.0) / InstallUpdates.Count);
                    pe.Progress = progressOfInstalling + progressByAnUpdate + progressBeforeInstalling;
                }
                else
                {
                    // With no install list, only the setup steps from PreProcess, Start and
                    // InstallNewUpdates are reported.
                    pe.Progress = progressBeforeInstalling;
                }
                Console.WriteLine("+++++++++++++++++++++Progress: " + pe.Progress);
                return pe; 
			}
		}

        /// <summary>
        /// retrieves the group process name
        /// </summary>
        override public string GroupProcessName
        {
            get { return this.groupProcessName; }
        }
        #region properties

        /// <summary>
        /// retrieves the process name
        /// </summary>
        override public string processName 
        {
            get {   return ProcessName;            }
        }
        #endregion

        /// <summary>
        /// Method executed before the start method
        /// </summary>
        override public void PreProcess()
        {
            // Start, PostProcess and the helpers use these singletons, so PreProcess has to run
            // before them.
            database = DataBase.Instance;
            this.updatetasklistdatabase = UpdateTaskListDataBase.Instance;
            // The task list stage switches to installing as soon as preparation starts, before any
            // update status is written.
            this.updatetasklistdatabase.SetUpdateTaskStage(UpdateTaskStage.installing);
            // Each +2 step here, in Start and in InstallNewUpdates adds to the setup share of
            // progress; PreProcess contributes 6 of the total 10.
            progressBeforeInstalling += 2;

            if (this.session.UpdateRequest != null)
            {
                // Works on a copy so the reordering below does not alter the session's own request
                // list.
                InstallUpdates = new ArrayList(this.session.UpdateRequest);
                // tempUpds keeps the request in its original order; PostProcess walks this
                // snapshot rather than the ordered list.
                tempUpds = this.InstallUpdates.ToArray(typeof(Update)) as Update[];
                OrderOfInstallProcessor orderalg = new OrderOfInstallProcessor();
                // OrderOfInstallProcessor sets the install order first, then OrderPackage may move
                // the first BIOS update within that result.
                Update[] upds = orderalg.ProcessUpdates(this.InstallUpdates.ToArray(typeof(Update)) as Update[]);
                OrderPackage(ref upds);

                // Rebuilt from upds because OrderPackage can replace the array through its ref
                // parameter.
                InstallUpdates = new ArrayList(upds);

                //save updatehistory
                UpdateHistoryManager uhm = new UpdateHistoryManager();
                // Every requested update starts with a NotInstalled history entry; later steps add
                // InstallSuccess, InstallFailed or DownloadFailed entries.
                foreach (Update upd in InstallUpdates)
                {
                    uhm.SaveUpdateHistory(upd, "NotInstalled", "");
                }
            }
            else
            {
                logger.Logger.Log(TvtLogLevel.DEBUG, "No updates to install");
            }
            progressBeforeInstalling += 2;

            // Deferred updates are kept separately; Start checks their files and PostProcess
            // returns them alongside the requested ones.
            if (this.session.DeferredUpdates != null)
            {
                DeferredUpdates = new ArrayList(this.session.DeferredUpdates);
            }
            else
            {
                logger.Logger.Log(TvtLogLevel.DEBUG, "No updates to defer");
            }
            // Runs after InstallUpdates is assigned so statuses are written for the ordered list;
            // with no request it does nothing.
            ChangePendingStatus();
            progressBeforeInstalling += 2;
        }

        /// <summary>
        /// Method executed after the installer has finish
        /// </summary>
        override public void PostProcess()
        {
            //动态检测是否安装完成
            System.Collections.ArrayList resultUpds = new System.Collections.ArrayList();
            // tempUpds stays null when the session had no update request, in which case only
            // deferred updates are returned.
            if(tempUpds!=null)
            { 
                if (tempUpds.Length > 0)
                {
                    foreach (Update upd in tempUpds)
                    {
                        UpdateHistoryManager uhm = new UpdateHistoryManager();
                        // Only updates still in PICK_LIST status are re-detected here; others keep
                        // whatever status the install loop or earlier steps left on them.
                        if (upd.Status == UpdateStatus.PICK_LIST)
                        {
                            GUR2 gur = GUR2.CreateGur(upd);                           
                            // Detection, not an installer result, decides success here; a positive
                            // detection records success in the object, both databases and history
                            // the same way a normal install does.
                            bool detectInstallRet = gur.EvaluateDetectInstall();
                            if (detectInstallRet)
                            {
                                upd.Status = UpdateStatus.INSTALL_SUCCESSFUL;
                                upd.InstallDate = DateTime.Now.Ticks;
                                database.ChangeStatus(upd, UpdateStatus.INSTALL_SUCCESSFUL);
                                database.ChangeInstallDate(upd);
                                uhm.SaveUpdateHistory(upd, "InstallSuccess", "");
                                if (EnvironmentManager.ExportToWmi)
                                {
                                    uhm.ExportUpdateHistoryToWmi();
                                }
                                // Collects the files that must survive the cleanup of the update
                                // folder below.
                                ArrayList paths = new ArrayList();
                                FillArrayList(paths, upd);
                                // User names containing the fixed marker report "user" to metrics,
                                // all others "admin".
                                String tempUsername = System.Environment.UserName.Contains("evritra_tmp_") ? "user" : "admin";
                                string strVer = upd.GetDetectVersion();
                                // Builds the version pair "detected,package"; with no detected
                                // version and package version 1.2 it becomes "none,1.2".
                                string strVers = String.Empty == strVer ? "none" : strVer;
                                strVers = strVers + "," + upd.Package.Version;
                                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, upd.Id,
                                        upd.Title, upd.Package.Severity.Type.ToString(), "success",
                                        upd.RepositoryType.ToString(), strVers, tempUsername, "false","");
                                // A critical update's title is removed from the critical updates
                                // list file once it is installed.
                                if (upd.Package.Severity.Type == SeverityType.Critical)
                                {
                                    UpdateXML(upd.Title);
                                }
                                logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("upd {0} was installed successfully", upd.Title));
                                // Deletes the update's downloaded files except the kept ones, then
                                // marks the task installed.
                                CleanFolder(upd.LocalPath, paths);
                                this.updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installed);
                            }
                            else//change status failed for the dynamic detecting failed.
                            {
                                // Only the in-memory status changes here, so the failure reaches
                                // the session through UpdateResponse without a database write.
                                upd.Status = UpdateStatus.INSTALL_FAILED;
                            }
                        }
                    }
                }
                // All snapshot entries go back regardless of status, in the original request
                // order, followed by any deferred updates.
                resultUpds.AddRange(tempUpds);
            }
            if(DeferredUpdates!=null)
            {
                resultUpds.AddRange(DeferredUpdates);
            }
            //设置install子进程结果，结果为安装与延迟的并集
            this.session.UpdateResponse = resultUpds;
        }

		/// <summary>
		/// Starts the thread
		/// </summary>
        override public void Start()
        {
            // Start's setup step; InstallNewUpdates adds the last 2 before installing.
            progressBeforeInstalling += 2;
            //检查下载失败的包
            ChangeDownloadFailedUpdates(this.InstallUpdates);
            // The deferred list is checked too, so ChangeDeferredStatus below skips deferred
            // updates whose files are missing or corrupt.
            ChangeDownloadFailedUpdates(this.DeferredUpdates);

            // Deferred statuses are written before any installer runs; each list is handled only
            // when PreProcess set it.
            if (DeferredUpdates != null)
            {
                ChangeDeferredStatus();
            }
            if (InstallUpdates != null)
            {
                InstallNewUpdates();
            }
        }
        /// <summary>
        /// Moves the first BIOS update so it sits right before the first update with a forced or
        /// shutdown reboot, or at the end when there is none, keeping the others in their relative
        /// order.
        /// </summary>
        private void OrderPackage(ref Update[] upds)
        {
            try
            {
                int bios = 0, reboot = 0;
                bool foundBios = false;
                Update[] temp = new Update[upds.Length];

                // Scans backwards, overwriting on each hit, so bios and reboot end up as the
                // lowest matching indexes; reboot stays 0 when nothing reboots.
                for (int i = upds.Length - 1; i >= 0; i--)
                {
                    if (SeverityType.BIOS == upds[i].Package.Severity.Type)
                    {
                        bios = i;
                        foundBios = true;
                    }
                    if (upds[i].Package.Reboot.Type == RebootType.Forced ||
                        upds[i].Package.Reboot.Type == RebootType.Shutdown)
                    {
                        reboot = i;
                    }
                }

                // Nothing moves when the BIOS update already precedes the reboot update, is
                // already last, or no BIOS update exists.
                if (reboot == bios + 1 ||
                    bios == upds.Length - 1 ||
                    !foundBios)
                {
                    return;
                }

                // BIOS at index 0 with reboot 0: everything shifts left and the BIOS update goes
                // last, so [B,A,C] becomes [A,C,B].
                if (bios == 0 && reboot == 0)
                {
                    Array.Copy(upds, 1, temp, 0, upds.Length - 1);
                    temp[upds.Length - 1] = upds[0];
                }
                else
                    if (reboot == 0)
                    {
                        // reboot 0 is handled like no reboot update: the BIOS entry goes to the
                        // end, so [A,B,C,D] with BIOS at 1 becomes [A,C,D,B].
                        Array.Copy(upds, 0, temp, 0, bios);
                        Array.Copy(upds, bios + 1, temp, bios, upds.Length - bios - 1);
                        temp[upds.Length - 1] = upds[bios];
                    }
                    else
                    {
                        // Keeps entries before the BIOS one, shifts those between it and the
                        // reboot one down by one, keeps the reboot one onward in place and fills
                        // the gap: [A,B,C,R,D] with bios 1 and reboot 3 becomes [A,C,B,R,D]. If
                        // the reboot update comes before the BIOS one the copy length is negative,
                        // Array.Copy throws and the catch leaves upds in its incoming order.
                        Array.Copy(upds, 0, temp, 0, bios);
                        Array.Copy(upds, bios + 1, temp, bios, reboot - bios - 1);
                        Array.Copy(upds, reboot, temp, reboot, upds.Length - reboot);
                        temp[reboot - 1] = upds[bios];
                    }
                // upds is replaced only after every copy succeeds, so a thrown exception never
                // hands back a partly filled array.
                upds = temp;
            }
            catch
            { }
        }

        /// <summary>
        /// 检查下载的包是否正确的下载了。
        /// </summary>
        /// <param name="list"></param>
        private void ChangeDownloadFailedUpdates(ArrayList list)
        {
            // A null list is ignored, which covers sessions without requested or deferred updates.
            if (list != null)
            {
                foreach (Update upd in list)
                {
                    // PRELOAD updates are installed from their ServerURL, not from downloaded
                    // files, so their files are not checked.
                    if (upd.RepositoryType == RepositoryTypes.PRELOAD)
                    { continue; }
                   foreach (FileToDownloadBean ftdb in upd.GetInstallerFiles())
                    {
                        // A file fails when it is absent or its CRC does not match the value
                        // carried by the download bean.
                        if ((!File.Exists(ftdb.LocalPath)) ||
                             (!StringUtil.CheckFileCRC(ftdb.LocalPath, ftdb.CRC)))
                        {
                            upd.Status = UpdateStatus.DOWNLOAD_FAILED;
                            upd.InstallDate = DateTime.Now.Ticks;
                            database.ChangeStatus(upd, UpdateStatus.DOWNLOAD_FAILED);
                            // The reason recorded depends on whether the file exists: an existing
                            // file means the CRC check failed, otherwise the file is missing.
                            string downloadFailedReason = File.Exists(ftdb.LocalPath) ? "InsatllerFileCrcNotMatch" : "InstallerFileNotExist";
                            new UpdateHistoryManager().SaveUpdateHistory(upd, "DownloadFailed", downloadFailedReason);
                            logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", upd.Title, upd.LocalPath));
                            // One bad file is enough; the remaining files of this update are not
                            // checked.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancel the process
        /// </summary>
		override public void Cancel()
		{
			// The flag is read only at the top of each install loop pass, so an installer already
			// running finishes before the remaining updates are marked failed.
			CANCELED = true;          
		}

        /// <summary>
        /// save the status of all the update list to db
        /// </summary>
		private void SaveStatus(int next)
		{
            logger.Info("Saving status of the updates for the reboot");
            // Same singleton as the database field, fetched again into a local.
            DataBase database = DataBase.Instance;
			
			// Starts at index next, the update after the one that reboots, and marks it and every
			// later update INSTALL_AFTER_REBOOT, so the run after the reboot knows what is left.
			for(int i = next; i < InstallUpdates.Count; i++)			
			{				
				Update upd = (Update)this.InstallUpdates[i];				
				database.ChangeStatus(upd,UpdateStatus.INSTALL_AFTER_REBOOT);
			}
        }

        /// <summary>
        /// write in the registry for start ShowGUI module after reboot
        /// </summary>
		private void WriteInRegistry()
		{
            // The current directory moves to the install folder; InstallNewUpdates restores its
            // saved directory in its finally block.
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            logger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");
			// Checkes for Export2WMI to exist and handle if so.
			if (EnvironmentManager.ExportToWmi)
			{

				// Writes the ContinueAfterReboot value under the machine-wide Run key so Tvsu.exe
				// starts with CONTINUEINSTALL SHOWGUI at the next logon, adding -exporttowmi when
				// WMI export is on; the leading quote here pairs with the one inside the TVSU
				// constants.
				Tvt.Util.RegistryUtilities.WriteRegistryValue(
					Tvt.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\",
                    CONTINUE_AFTER_REBOOT,
                    "\"" + EnvironmentManager.InstallDirectory + TVSU_EXPORT_TO_WMI);	
			}
			else
			{
				Tvt.Util.RegistryUtilities.WriteRegistryValue(Tvt.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", CONTINUE_AFTER_REBOOT, "\"" + EnvironmentManager.InstallDirectory + TVSU);	
			}
			// On systems Tools.IsWin8 reports, ShowDesktop.scf is also placed in the all-users
			// Startup folder unless already there; a failed copy is ignored.
			if (Tvsu.Util.Tools.IsWin8())
			{
                string rebootStartUpFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Microsoft\\Windows\\Start Menu\\Programs\\Startup\\ShowDesktop.scf");
				if (!File.Exists(rebootStartUpFile))
				{
					try
					{
						Tvt.Util.DiskUtilities.CopyFile(EnvironmentManager.InstallDirectory + "\\ShowDesktop.scf", rebootStartUpFile);
					}
					catch (System.Exception e)
					{
					}
				}
			}
        }

        /// <summary>
        /// delete the write of registry
        /// </summary>
		private void CleanRegistry()
		{
            // Undoes WriteInRegistry: removes the Run value and deletes the Startup file if
            // present, ignoring delete errors.
            string RebootStartUpFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Microsoft\\Windows\\Start Menu\\Programs\\Startup\\ShowDesktop.scf");

            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            logger.Info("Cleaning the registry");
			Tvt.Util.RegistryUtilities.DeleteRegName(Tvt.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
				"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", CONTINUE_AFTER_REBOOT, false);
			if (File.Exists(RebootStartUpFile))
			{
				try
				{
					Tvt.Util.DiskUtilities.DeleteFile(RebootStartUpFile);
				}
				catch (System.Exception e)
				{
				}
			}
        }

        /// <summary>
        /// change the status of the updates that were not installed due for some reason (user selected not to install, reboot propblems, etc)
        /// </summary>
        private void ChangePendingStatus()
		{
			// Writes statuses to the databases only; the Update objects keep their own Status
			// values.
			if (InstallUpdates != null)
			{
				foreach (Update update in InstallUpdates)
				{
					// Updates that already failed get the failure, a fresh install date and an
					// InstallFailed history entry persisted.
					if (update.Status == UpdateStatus.INSTALL_FAILED)
					{
						database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						update.InstallDate = DateTime.Now.Ticks;
						database.ChangeInstallDate(update);	
						new UpdateHistoryManager().SaveUpdateHistory(update, "InstallFailed", "");
					}
					else
					{
						// All other updates except declined and deferred ones become
						// INSTALL_PENDING in the database and pendinginstall in the task list.
						if (update.Status != UpdateStatus.DECLINED && update.Status != UpdateStatus.DEFERRED)
						{ 
							database.ChangeStatus(update, UpdateStatus.INSTALL_PENDING);
							                       
                            this.updatetasklistdatabase.ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.pendinginstall);
						}
					}
				}
			}         
		}
		/// <summary>
		/// change the status of the updates that were deferred by user
		/// </summary>
		private void ChangeDeferredStatus()
		{
            // Expects DeferredUpdates to be non-null; Start only calls it after checking.
            foreach (Update update in this.DeferredUpdates)
            {
                // Null entries and updates that Start found DOWNLOAD_FAILED are left alone.
                if (update == null || update.Status == UpdateStatus.DOWNLOAD_FAILED)
                    continue;
                // An update is deferred when it has no detector or none of its co-requisites
                // failed at any depth; otherwise its status is not changed here.
                if (update.Detector == null || CoreqInstallFailed(update.Detector.CoreqUpdates) == false)
                {
                    update.DeferredDate = DateTime.Now.Ticks;
                    update.Status = UpdateStatus.DEFERRED;
                    database.ChangeStatus(update, UpdateStatus.DEFERRED);
                }
            }
		}
        /// <summary>
        /// Check if an update has the dependencies correct evaluated
        /// </summary>
        /// <param name="upd">update to be checked</param>
        /// <returns>true if evaluate successfulid, false otherwise</returns>
        private bool CheckDependencies(Update upd)
        {
            // Evaluates an update's dependencies with its own folder as current directory; any
            // exception counts as not applicable and returns false.
            string startUpFolder = System.Environment.CurrentDirectory;
            try
            {
                string repositoryAndUpdateFolder = upd.LocalPath;
                System.Environment.CurrentDirectory = repositoryAndUpdateFolder;
                // The cached Egather is dropped so the next EgatherManager.Egather reads the newly
                // set directory.
                EgatherManager.InvalidateEgather(); // for the new Egather instance to read the right directory
                GUR2 gur = new GUR2();
                gur.SetXmlDescriptor(upd);
                gur.EGatherParser = EgatherManager.Egather;
                if (gur.EvaluateDependencies(false))
                {
                    logger.Logger.Log(TvtLogLevel.DEBUG, "Update " + upd.Id + " is applicable.");
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Logger.Log(TvtLogLevel.DEBUG, "Update " + upd.Id + " is NOT applicable. Error->" + e.Message);
            }
            finally
            {
                // Runs on every path, including the early return of true, so the caller's
                // directory always comes back.
                System.Environment.CurrentDirectory = startUpFolder;
            }
            return false;
        }
        /// <summary>
        /// check if update's coreq update install failed
        /// </summary>
        /// <param name="up"></param>
        /// <returns></returns>
        private bool CoreqInstallFailed(Update[] up)
        {
            // Walks the co-requisite tree depth-first and returns true at the first update whose
            // status is DOWNLOAD_FAILED or INSTALL_FAILED; a null array or no match yields false.
            // Example: A needs B and B needs a failed C, so A's check returns true.
            bool bCoreqInstallFailed = false;

            if (up != null)
            {
                foreach (Update update in up)
                {
                    if (update.Status == UpdateStatus.DOWNLOAD_FAILED ||
                        update.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        return true;
                    }
                    else if (update.Detector.CoreqUpdates != null)
                    {
                        // Nested co-requisites are checked only for updates that did not fail
                        // themselves.
                        bCoreqInstallFailed = CoreqInstallFailed(update.Detector.CoreqUpdates);
                        if (bCoreqInstallFailed == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return bCoreqInstallFailed;
        }
        /// <summary>
        /// check if update's coreq update has delayed reboot flag
        /// </summary>
        /// <param name="up"></param>
        /// <returns></returns>
        private bool CoreqHasRebootDelayed(Update[] up)
        {
            // Same depth-first walk as CoreqInstallFailed, returning true at the first
            // co-requisite with a Delayed reboot type.
            bool bhasRebootDelayed = false;
            if (up != null)
            {
                foreach (Update update in up)
                {
                    // Updates without a Reboot object count as not delayed.
                    if (update.Package.Reboot != null &&
                        update.Package.Reboot.Type == RebootType.Delayed)
                    {
                        return true;
                    }
                    else if (update.Detector.CoreqUpdates != null)
                    {
                        bhasRebootDelayed = CoreqHasRebootDelayed(update.Detector.CoreqUpdates);
                        if (bhasRebootDelayed == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return bhasRebootDelayed;
        }

        /// <summary>
        /// Process of the installer
        /// </summary>
        private void InstallNewUpdates()
        {
            // The counter restarts for this run, and the +2 completes the 10 setup points.
            totalInstall = 0;
            progressBeforeInstalling += 2;
            UpdateHistoryManager uhm = new UpdateHistoryManager();
            // Same marker rule as PostProcess for the user type sent with metrics.
            String tempUsername = System.Environment.UserName.Contains("evritra_tmp_") ? "user" : "admin";
            // The loop index is shared with the cancel branch, which carries on from the current
            // update.
            for (int i = 0; i < InstallUpdates.Count; i++)
            {
                Update eachupdate = (Update)InstallUpdates[i];
                if (eachupdate != null)
                {
                    // Updates that already failed are skipped without advancing totalInstall; in
                    // service mode their result is first written as INSTALL_FAIL.
                    if (eachupdate.Status == UpdateStatus.DOWNLOAD_FAILED || eachupdate.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        if (EnvironmentManager.BEServiceMode)
                        {
                            propertyList.Clear();
                            propertyList.Add("result", "INSTALL_FAIL");
                            Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList, null);

                            progressList.Clear();
                            progressList.Add("Progress", progress.ToString());
                            Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "DownloadAndInstall", "InstallResult", "Progress", null, progressList, null);
                        }
                        continue;
                    }
                }
                // In service mode the update is marked as in progress in the service XML before
                // any further checks.
                if (EnvironmentManager.BEServiceMode)
                {
                    propertyList.Clear();
                    propertyList.Add("result", "INSTALLing");
                    if (eachupdate != null)
                        Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList, null);
                }
                // On cancel the current update and every later one are stored as failed with a
                // NotInstalled history entry and a canceled metric, then the method returns, so no
                // installer runs after that.
                if (CANCELED)
                {
                    logger.Logger.Log(TvtLogLevel.DEBUG, "Canceling the intallation process ...");

                    for (; i < this.InstallUpdates.Count; i++)
                    {
                        Update upd = this.InstallUpdates[i] as Update;
                        if (upd != null)
                        {
                            upd.InstallDate = DateTime.Now.Ticks;
                            database.ChangeStatus(upd, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(upd);
                            this.updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installfailed);
                            uhm.SaveUpdateHistory(upd, "NotInstalled", "");

                            string strVer = upd.GetDetectVersion();
                            string strVers = String.Empty == strVer ? "none" : strVer;
                            strVers = strVers + "," + upd.Package.Version;
                            MetricCollection.InstallUpdate(MetricCollection.LaunchMode, upd.Id,
                                upd.Title, upd.Package.Severity.Type.ToString(), "canceled",
                                upd.RepositoryType.ToString(),strVers, tempUsername, String.Empty,"");
                        }
                    }
                    // The cached Egather is discarded before returning so a later evaluation reads
                    // fresh data.
                    EgatherManager.InvalidateEgather();
                    if (EnvironmentManager.BEServiceMode)
                    {
                        propertyList.Clear();
                        propertyList.Add("result", "INSTALL_FAIL");
                        Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList, null);

                        propertyList.Clear();
                        propertyList.Add("Date", System.DateTime.Now.ToString());
                        Tvt.XmlHelp.XmlHelp.InsertAttributes(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList);
                    }
                    return;
                }
                // Hidden updates do not advance totalInstall and blank the name shown in progress
                // events.
                if (!eachupdate.Package.Hide)
                {
                    totalInstall++;
                    currentUpdateName = eachupdate.Title;
                }
                else
                {
                    currentUpdateName = "";
                }
                eachupdate.InstallDate = DateTime.Now.Ticks;
                // Assigned before the reboot handling so progress can read the installer's own
                // progress while it runs.
                GenericPackageInstaller inst = GenericPackageInstallerFactory.GetInstaller(eachupdate);
                currentInstaller = inst;
                // Before an installer that forces a reboot or shutdown runs, the remaining
                // statuses and the Run key are saved so work can continue after restart. This is
                // done only when more updates follow in the list.
                if (eachupdate.Package.Reboot != null)
                {
                    if ((RebootType.Forced == eachupdate.Package.Reboot.Type) || (RebootType.Shutdown == eachupdate.Package.Reboot.Type))
                    {
                        if (i + 1 < this.InstallUpdates.Count)
                        {
                            logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("********The package has reboot type forced or shutdown********"));
                            SaveStatus(i + 1);
                            WriteInRegistry();
                        }
                    }
                }
                // The previous directory is restored in the finally block whatever happens below.
                string startUpFolder = System.Environment.CurrentDirectory;
                bool IsCritical = false;
                try
                {
                    // Installers run with the update's source folder as current directory: the
                    // ServerURL for PRELOAD updates, the downloaded local folder otherwise.
                    if (eachupdate.RepositoryType == RepositoryTypes.PRELOAD)
                    {
                        System.Environment.CurrentDirectory = eachupdate.ServerURL;
                    }
                    else
                    {
                        string repositoryAndUpdateFolder = eachupdate.LocalPath;
                        System.Environment.CurrentDirectory = repositoryAndUpdateFolder;
                    }
                    if (eachupdate.Detector.CoreqUpdates != null)
                    {
                        // A failed co-requisite fails this update without running its installer;
                        // the Run value is cleared, and continue still passes through finally.
                        if (CoreqInstallFailed(eachupdate.Detector.CoreqUpdates))
                        {
                            CleanRegistry();
                            database.ChangeStatus(eachupdate, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(eachupdate);
                            this.updatetasklistdatabase.ChangeUpdateTaskStatus(eachupdate.Package.Id, UpdateTaskStatus.installfailed);
                            uhm.SaveUpdateHistory(eachupdate, "InstallFailed", "");
                            logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("Because coreq update installation failed, Update {0} installation failed", eachupdate.Title));
                            continue;
                        }
                        else if (CoreqHasRebootDelayed(eachupdate.Detector.CoreqUpdates))
                        {
                            DataBase database = DataBase.Instance;
                            database.ChangeStatus(eachupdate, UpdateStatus.INSTALL_AFTER_REBOOT);
                            uhm.SaveUpdateHistory(eachupdate, "NotInstalled", "");
                            WriteInRegistry();
                            continue;
                        }
                    }
                    // The shared reboot flag is reset before each installer so a value from an
                    // earlier update is not carried over.
                    ExitWindows.BNeedReboot = false;
                    ArrayList paths = new ArrayList();
                    FillArrayList(paths, eachupdate);
                    String tuname = eachupdate.Title;
                    String tid = eachupdate.Id;
                    String tSeverityType = "";

                    // Only three severities get a label for metrics; BIOS and any other type
                    // report an empty string. IsCritical drives the critical list update after
                    // success.
                    switch (eachupdate.Package.Severity.Type)
                    {
                        case SeverityType.Critical:
                            tSeverityType = "Critical"; IsCritical = true;
                            break;
                        case SeverityType.Recommended: tSeverityType = "Recommended"; break;
                        case SeverityType.Optional: tSeverityType = "Optional"; break;
                        default: break;
                    }
                    // Success is stored before the installer runs; the failure branch below
                    // overwrites it with INSTALL_FAILED.
                    database.ChangeStatus(eachupdate, UpdateStatus.INSTALL_SUCCESSFUL);
                    database.ChangeInstallDate(eachupdate);
                    this.updatetasklistdatabase.ChangeUpdateTaskStatus(eachupdate.Package.Id, UpdateTaskStatus.installing);

                    // Int32.MinValue marks that the installer gave back no exit code; the failure
                    // branch then sends InstallResultDesc as extra information.
                    int iRet = Int32.MinValue;
                    // These shared fields are filled during the installer run and read afterwards,
                    // so they are cleared here and again in finally.
                    EnvironmentManager.Instance.IsInstallerExecuted = false;
                    EnvironmentManager.Instance.InstallerName = string.Empty;
                    EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                    if (eachupdate.GetInstallCommands != null &&
                        !string.IsNullOrEmpty(eachupdate.GetInstallCommands.InstallCommand))
                    {
                        EnvironmentManager.Instance.InstallerName = eachupdate.GetInstallCommands.InstallCommand;
                    }
                    // For forced-reboot or shutdown packages the success history, and the WMI
                    // export when enabled, are written before the installer runs.
                    if (eachupdate.Package.Reboot != null)
                    {
                        if (RebootType.Forced == eachupdate.Package.Reboot.Type || RebootType.Shutdown == eachupdate.Package.Reboot.Type)
                        {
                            uhm.SaveUpdateHistory(eachupdate, "InstallSuccess", "");
                            if (EnvironmentManager.ExportToWmi)
                            {
                                uhm.ExportUpdateHistoryToWmi();
                            }
                        }
                    }
                    // InstallUpdate returns whether the install succeeded and passes the exit code
                    // back through iRet.
                    if (inst.InstallUpdate(ref iRet))
                    {
                        // BIOS updates send no success metric from here.
                        if (SeverityType.BIOS != eachupdate.Package.Severity.Type)
                        {
                            string strVer = eachupdate.GetDetectVersion();
                            string strVers = String.Empty == strVer ? "none" : strVer;
                            strVers = strVers + "," + eachupdate.Package.Version;
                            MetricCollection.InstallUpdate(MetricCollection.LaunchMode, tid,
                                tuname, tSeverityType, "success",
                                eachupdate.RepositoryType.ToString(), strVers, tempUsername, "true","");
                        }
                        if (IsCritical == true)
                        {
                            UpdateXML(tuname);
                        }
                        logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("Update {0} was installed successfully", eachupdate.Title));
                        // A UNC start folder that is not reachable is reconnected before it
                        // becomes the current directory again.
                        if (startUpFolder.StartsWith(@"\") && !Directory.Exists(startUpFolder))
                        {
                            IUncAuthenticator uncConnection = new TvsuUNCAuthenticator();
                            uncConnection.Connect(startUpFolder);
                        }
                        System.Environment.CurrentDirectory = startUpFolder;
                        // Cleanup runs after leaving the update folder and deletes everything
                        // there except the paths FillArrayList kept.
                        CleanFolder(eachupdate.LocalPath, paths);
                        this.updatetasklistdatabase.ChangeUpdateTaskStatus(eachupdate.Package.Id, UpdateTaskStatus.installed);
                        uhm.SaveUpdateHistory(eachupdate, "InstallSuccess", "");
                        // After a successful forced-reboot or shutdown install the loop stops;
                        // SaveStatus already marked the later updates INSTALL_AFTER_REBOOT. The
                        // service-mode XML writes below are skipped, while finally still runs.
                        if (eachupdate.Package.Reboot != null)
                        {
                            if ((RebootType.Forced == eachupdate.Package.Reboot.Type) || (RebootType.Shutdown == eachupdate.Package.Reboot.Type))
                            {
                                break;
                            }
                        }
                        if (EnvironmentManager.BEServiceMode)
                        {
                            if (eachupdate != null)
                            {
                                propertyList.Clear();
                                propertyList.Add("result", "INSTALL_SUCCESSFUL");
                                Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList, null);

                                propertyList.Clear();
                                propertyList.Add("Date", System.DateTime.Now.ToString());
                                Tvt.XmlHelp.XmlHelp.InsertAttributes(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList);
                            }
                        }

                    }
                    else
                    {
                        if (SeverityType.BIOS != eachupdate.Package.Severity.Type)
                        {
                            string strVer = eachupdate.GetDetectVersion();
                            string strVers = String.Empty == strVer ? "none" : strVer;
                            strVers = strVers + "," + eachupdate.Package.Version;
                            // Exit codes that MatchCancelCondition treats as a user cancel give a
                            // canceled metric instead of a failure.
                            if (MatchCancelCondition(iRet, eachupdate))
                            {
                                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, tid,
                                    tuname, tSeverityType, "canceled",
                                    eachupdate.RepositoryType.ToString(),strVers, tempUsername, String.Empty,"");
                            }
                            else
                            {
                                String InstallResultAdditionalInfo= "";
                                // Without an exit code, the installer's result description is sent
                                // as additional information.
                                if(iRet == Int32.MinValue)
                                {
                                    InstallResultAdditionalInfo = EnvironmentManager.Instance.InstallResultDesc;
                                }
                                // The two metric calls differ only in the flag telling whether the
                                // installer was executed; an exit code of 5 reports as
                                // failure(rc=5).
                                if (EnvironmentManager.Instance.IsInstallerExecuted == false)
                                {
                                    MetricCollection.InstallUpdate(MetricCollection.LaunchMode, tid,
                                        tuname, tSeverityType, "failure(rc=" + iRet.ToString() + ")",
                                        eachupdate.RepositoryType.ToString(), strVers, tempUsername, "false",InstallResultAdditionalInfo);
                                }
                                else
                                {
                                    MetricCollection.InstallUpdate(MetricCollection.LaunchMode, tid,
                                    tuname, tSeverityType, "failure(rc=" + iRet.ToString() + ")",
                                    eachupdate.RepositoryType.ToString(), strVers, tempUsername, "true",InstallResultAdditionalInfo);
                                }

                                EnvironmentManager.Instance.IsInstallerExecuted = false;
                                EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                            }
                        }
                        // A failed install clears the reboot flag and the Run value, and the loop
                        // goes on, so later updates that SaveStatus marked INSTALL_AFTER_REBOOT
                        // are still tried in this run.
                        ExitWindows.BNeedReboot = false;
                        CleanRegistry();
                        database.ChangeStatus(eachupdate, UpdateStatus.INSTALL_FAILED);
                        database.ChangeInstallDate(eachupdate);
                        this.updatetasklistdatabase.ChangeUpdateTaskStatus(eachupdate.Package.Id, UpdateTaskStatus.installfailed);
                        uhm.SaveUpdateHistory(eachupdate, "InstallFailed", "");
                        logger.Logger.Log(TvtLogLevel.DEBUG, string.Format("Update {0} installation failed", eachupdate.Title));

                        if (EnvironmentManager.BEServiceMode)
                        {
                            if (eachupdate != null)
                            {
                                propertyList.Clear();
                                propertyList.Add("result", "INSTALL_FAIL");
                                Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList, null);

                                propertyList.Clear();
                                propertyList.Add("Date", System.DateTime.Now.ToString());
                                Tvt.XmlHelp.XmlHelp.InsertAttributes(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", eachupdate.Id, propertyList);
                            }
                        }
                    }
                    // Progress is written to the service XML after each update that reached an
                    // install result.
                    if (EnvironmentManager.BEServiceMode)
                    {
                        progressList.Clear();
                        progressList.Add("Progress", this.progress.ToString());
                        Tvt.XmlHelp.XmlHelp.UpdateNode(Tvt.XmlHelp.XmlHelp.StrXmlFileForEService, "DownloadAndInstall", "InstallResult", "Progress", null, progressList, null);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Exceptions are logged and the loop moves to the next update; database
                    // statuses keep whatever was written before the error, which may be the
                    // INSTALL_SUCCESSFUL stored ahead of the installer.
                    logger.Logger.Log(TvtLogLevel.ERROR, string.Format("File not found"));
                }
                catch (Exception ex)
                {
                    logger.Logger.Log(TvtLogLevel.ERROR, string.Format("Unknown error ocurred while installing {0}", currentUpdateName), ex);
                }
                finally
                {
                    // Clears per-update shared state, drops the Egather cache, releases the
                    // installer for progress and returns to the saved directory, also after
                    // continue and break.
                    EnvironmentManager.Instance.IsInstallerExecuted = false;
                    EnvironmentManager.Instance.InstallerName = string.Empty;
                    EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                    EgatherManager.InvalidateEgather();
                    currentInstaller = null;
                    if (startUpFolder.StartsWith(@"\") && !Directory.Exists(startUpFolder))
                    {
                        IUncAuthenticator uncConnection = new TvsuUNCAuthenticator();
                        uncConnection.Connect(startUpFolder);
                    }
                    System.Environment.CurrentDirectory = startUpFolder;
                }
            }
        }

        /// <summary>
        /// Decides whether a failing exit code means the user canceled. Codes are compared as
        /// strings against fixed lists, and each match can only set the result to true. Example: 10
        /// on a package named bios_x gives true, while the same code on a package of another name
        /// and type gives false.
        /// </summary>
        private bool MatchCancelCondition(int iRet, Update upd)
        {
            bool bRet = false;
            List<string> listSpecialCancelRet = new List<string>()
            {
               "1618","-1073741510",
            };
            List<string> listThirdPartyBIOSTypeExt = new List<string>()
            {
                "-1","-10","10","11",
            };
            List<string> listThirdPartyFWTypeExt = new List<string>()
            {
                "20"
            };
            List<string> listThirdPartyToolTypeExt = new List<string>()
            {
                "-1","-10","10","11","1","2","4","1701","1702"
            };
            // Codes in this list count as a cancel for every package.
            bRet = listSpecialCancelRet.Contains(iRet.ToString());
            if (listThirdPartyBIOSTypeExt.Contains(iRet.ToString()))
            {
                // The name prefix is compared case-insensitively, and a package also matches
                // through its PackageType.
                if (upd.Package.Name.ToLower().StartsWith("bios_")
                    || ((upd.Package.PackageType != null) && (upd.Package.PackageType.Type == PackageType.BIOS)))
                {
                    bRet = true;
                }
            }
            // The firmware list applies only to packages named fw_ or typed as firmware.
            if (listThirdPartyFWTypeExt.Contains(iRet.ToString()))
            {
                if (upd.Package.Name.ToLower().StartsWith("fw_")
                    || ((upd.Package.PackageType != null) && (upd.Package.PackageType.Type == PackageType.FIRMWARE)))
                {
                    bRet = true;
                }
            }
            // Third-party brand packages use a wider list, still limited to BIOS packages.
            if (upd.Package.Brand != null)
            {
                switch (upd.Package.Brand.Type)
                {
                    case Brand.ThirdParty:
                        if (listThirdPartyToolTypeExt.Contains(iRet.ToString()))
                        {
                            if (upd.Package.Name.ToLower().StartsWith("bios_")
                                || ((upd.Package.PackageType != null) && (upd.Package.PackageType.Type == PackageType.BIOS)))
                            {
                                bRet = true;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Exit code -1 counts as a cancel when the first install command line refers to an
            // .msu file.
            if (iRet.ToString() == "-1" &&
                upd.Package.Install.Cmdline != null && upd.Package.Install.Cmdline.Length > 0 &&
                upd.Package.Install.Cmdline[0].Commad.ToLower().Contains(".msu")
                )
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// 更新critical update xml
        /// </summary>
        /// <param name="title"></param>
        private static void UpdateXML(string title)
        {
            // Runs only from version 6.2 on. If the file is missing, nothing happens.
            // Any error while editing it is ignored.
            if (System.Environment.OSVersion.Version >= new Version(6, 2))
            {
                // The list file lives under the app data folder in sessionSE.
                string xmlFile = EnvironmentManager.GetAppDataFolder() + "sessionSE\\criticalupdates.xml";
                if (!File.Exists(xmlFile))
                {
                    return;
                }
                try
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(xmlFile);
                    // Finds the first criticalupdate whose title child equals the title;
                    // ToXPathLiteral quotes it so apostrophes or double quotes in the title do not
                    // break the expression.
                    XmlNode xn = xml.DocumentElement.SelectSingleNode("//criticalupdates//criticalupdate[title=" + ToXPathLiteral(title) + "]");
                    if (xn != null)
                    {
                        // RemoveChild needs the match to be a direct child of the root; otherwise
                        // it throws and the catch leaves the file unsaved.
                        xml.DocumentElement.RemoveChild(xn);
                        // The count attribute drops by one and never below zero: "3" becomes "2",
                        // while "0" or a missing or non-numeric value gives "0".
                        string append = xml.DocumentElement.GetAttribute("count");
                        int count = 0;
                        int.TryParse(append, out count);
                        count--;
                        if (count < 0)
                        {
                            count = 0;
                        }
                        xml.DocumentElement.SetAttribute("count", count.ToString());
                        // lastUpdate is written as year-month-day with two-digit month and day, so
                        // the fifth of March ends in "-03-05".
                        xml.DocumentElement.SetAttribute("lastUpdate", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00"));
                        xml.Save(xmlFile);
                        // An ETW message is logged only after an entry was removed and the file
                        // saved.
                        ETWLib etw = new ETWLib();
                        etw.Init();
                        etw.LogMessage(string.Format("update install successful,title: {0}", title));
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 将字符串转换为XPath字面量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToXPathLiteral(string value)
        {
            // Builds a quoted XPath string literal; null is treated as empty, giving ''.
            value = value ?? string.Empty;
            // Without an apostrophe, single quotes suffice: abc gives 'abc'.
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            // With an apostrophe but no double quote, double quotes are used: it's gives "it's".
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            // With both kinds of quote, each apostrophe becomes its own double-quoted piece inside
            // concat: a'b"c gives concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// 获取不应删除的文件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="upd"></param>
        private void FillArrayList(ArrayList list, Update upd)
        {
            // Gathers the paths CleanFolder must keep: external, license, readme and descriptor
            // files always, installer files only when KeepInstallerFile is YES in any letter case.
            foreach (FileToDownloadBean beandownfile in upd.GetExternalFiles())
            {
                if (!list.Contains(beandownfile.LocalPath))
                {
                    // Stored with doubled backslashes collapsed, the form CleanFolder compares
                    // against the folder listing.
                    list.Add(beandownfile.LocalPath.Replace(@"\\", @"\"));
                }
            }
            // Otherwise installer files stay off the keep list, so CleanFolder deletes them.
            if (EnvironmentManager.Instance.KeepInstallerFile.ToUpper() == "YES")
            {
                foreach (FileToDownloadBean beandownfile in upd.GetInstallerFiles())
                {
                    if (!list.Contains(beandownfile.LocalPath))
                    {
                        list.Add(beandownfile.LocalPath.Replace(@"\\", @"\"));
                    }
                }
            }
            foreach (FileToDownloadBean beandownfile in upd.GetLicenseFiles())
            {
                if (!list.Contains(beandownfile.LocalPath))
                {
                    list.Add(beandownfile.LocalPath.Replace(@"\\", @"\"));
                }
            }
            foreach (FileToDownloadBean beandownfile in upd.GetReadmeFiles())
            {
                if (!list.Contains(beandownfile.LocalPath))
                {
                    list.Add(beandownfile.LocalPath.Replace(@"\\", @"\"));
                }
            }
            foreach (FileToDownloadBean beandownfile in upd.GetXmlDescriptorFile())
            {
                if (!list.Contains(beandownfile.LocalPath))
                {
                    list.Add(beandownfile.LocalPath.Replace(@"\\", @"\"));
                }
            }
        }

        /// <summary>
        /// delete the folder
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="arrList"></param>
        private void CleanFolder(String dir, ArrayList arrList)
        {
            // Takes the last folder name as the update ID: a dir ending in
            // sessionSE\Repository\abc\ is trimmed to end in \abc and yields abc.
            String dirtemp = dir.Replace(@"\\", @"\");
            if (dirtemp.EndsWith(@"\"))
            { 
                dirtemp= dirtemp.Substring(0, dirtemp.Length - 1); 
            }
            String updateID = dirtemp.Substring(dirtemp.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // Only folders whose path contains sessionSE\Repository\<that ID> are cleaned; any
            // other location returns untouched.
            if (dir.Contains(Path.Combine("sessionSE", "Repository", updateID)) == false)
            { return; }

            // Every subfolder is deleted recursively without consulting the keep list, and errors
            // are ignored.
            String[] dirs = Directory.GetDirectories(dir);
            if (dirs != null)
            {
                foreach (string d in dirs)
                {
                    try
                    {
                        Directory.Delete(d, true);
                    }
                    catch
                    {
                    }
                }
            }

            // Files are kept only on an exact string match with a kept path; other files are
            // deleted and failures ignored.
            String[] files = Directory.GetFiles(dir);
            if (files != null)
            {
                foreach (string sfile in files)
                {
                    // Check if the file is used by a post install method
                    if (!arrList.Contains(sfile))
                    {
                        try
                        {
                            File.Delete(sfile);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts updates not marked Hide; a null list counts 0.
        /// </summary>
        private int CountUpdateToShow(ArrayList updateList)
        {
            int number = 0;
            if (updateList != null)
            {
                foreach (Update update in updateList)
                {
                    if (update.Package.Hide == false)
                    {
                        number++;
                    }
                }
            }

            return number;
        }

        #region private instance variables
        /// <summary>
        /// Installer of the update being processed; read by progress and cleared in the finally
        /// block of InstallNewUpdates.
        /// </summary>
        private GenericPackageInstaller currentInstaller;
        private const bool FILE_DO_NOT_EXIST = false;
        /// <summary>
        /// Setup share of progress, reaching 10 after PreProcess, Start and the start of
        /// InstallNewUpdates; nothing resets it.
        /// </summary>
        private int progressBeforeInstalling = 0;
        /// <summary>
        /// Set by Cancel and read at the top of each install loop pass.
        /// </summary>
        private bool CANCELED = false;
		/// <summary>
		/// Ordered install list built in PreProcess; its indexes drive SaveStatus and the cancel
		/// loop.
		/// </summary>
		private ArrayList InstallUpdates = null;
		private ArrayList DeferredUpdates = null;
		/// <summary>
		/// Number of non-hidden updates started so far, counting the one running.
		/// </summary>
		private int totalInstall = 0;
		private DataBase database = null;
        private UpdateTaskListDataBase updatetasklistdatabase = null;
		private string currentUpdateName = null;
		/// <summary>
		/// Request order before sorting, used by PostProcess to build the response.
		/// </summary>
		private Update[] tempUpds = null;
        private string groupProcessName = "InstallerGroup";
        private string ProcessName = "PackageInstallerProcess";
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Reused dictionaries; each is cleared before it is filled for a service XML write.
        /// </summary>
        private Dictionary<string, string> progressList = new Dictionary<string, string>();
        private Dictionary<string, string> propertyList = new Dictionary<string, string>();
        #endregion

        #region Registry key Strings
        private static readonly string RUN_ONCE = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";
        /// <summary>
        /// Name of the Run value written by WriteInRegistry and removed by CleanRegistry.
        /// </summary>
        private static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
        /// <summary>
        /// Starts with the executable name and a closing quote, matching the quote placed before
        /// the install directory.
        /// </summary>
        private static readonly string TVSU = "Tvsu.exe\" CONTINUEINSTALL SHOWGUI";
        private static readonly string TVSU_EXPORT_TO_WMI = "Tvsu.exe\" CONTINUEINSTALL SHOWGUI -exporttowmi";
        #endregion
	}
}
