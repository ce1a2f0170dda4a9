/*
 * Runs the engine's tasks, each a sequence of processes that Task.StartExecution runs one after
 * another with a single shared session. HelloTask refreshes the inventory. The search copies every
 * repository descriptor into the session folder, judges it with GUR2 and answers the applicable
 * updates. The document and install tasks read the session's request and copy its files through
 * the shared Copy helper, and the install task can then install them. Processes is an iterator, so
 * each process is created only after the one before it has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tvsu.Beans;
using Tvsu.Egather;
using Tvsu.Engine.Process;
using Tvsu.Environment;
using Tvsu.FileDownloader;
using Tvsu.FileNetwork;
using Tvsu.Gur;
using Tvsu.Sdk.Event;
using Tvsu.UNC_Authenticator;
using Tvsu.Util.Log;
using Tvt.FileDownloader;
using Tvt.Helpcenter.LocalRepository;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Engine.Task
{
    /// <summary>Finds this system's model, OS and language with the inventory tool.</summary>
    public class HelloTask : Task
    {
        protected override IEnumerable<AbstractProcess> Processes()
        {
            // The inventory is invalidated before it is read, so the model, OS and language stored
            // below come from this call; later tasks read them from EnvironmentManager.
            yield return new WorkProcess("HelloProcess", process =>
            {
                EgatherManager.InvalidateEgather();
                EgatherParser egather = EgatherManager.Egather;
                EnvironmentManager.Instance.MTM = egather.MTM;
                EnvironmentManager.Instance.QOS = egather.OS;
                EnvironmentManager.Instance.QOSLang = egather.Language;
            });
        }
    }

    /// <summary>
    /// Searches the repository folder (NetworkShareFolder) package by package: copies each
    /// descriptor and its external files into the session folder, and answers the updates that
    /// apply to this system and are not installed, recorded in the DataBase; only their session
    /// folders stay. spDelegate hears of each folder searched, seDelegate of an error that ends
    /// the search.
    /// </summary>
    public class ApplicableUpdatesTask : Task
    {
        /// <summary>
        /// spDelegate gets each folder name, which is the update id, before that folder's
        /// descriptor is copied. seDelegate gets only the message of an exception that ends the
        /// whole search.
        /// </summary>
        public searchingFolderDelegate spDelegate;
        public showErrMsgDelegate seDelegate;

        protected override IEnumerable<AbstractProcess> Processes()
        {
            yield return new WorkProcess("ApplicableUpdatesProcess", Search);
        }

        private void Search(WorkProcess process)
        {
            // The response starts as an empty list, so a search that throws still answers a list,
            // just an empty one.
            process.Session.UpdateResponse = new ArrayList();
            try
            {
                string repository = EnvironmentManager.Instance.NetworkShareFolder;
                // A path beginning with two backslashes is connected to first and its updates are
                // marked UNC; any other path is marked LOCAL. An unset repository is "", and
                // listing "" throws into the outer catch.
                bool share = repository.StartsWith(@"\\");
                TvsuUNCAuthenticator unc = new TvsuUNCAuthenticator();
                LocalDownload copier = new LocalDownload(unc);
                process.OnCancel = copier.Cancel;
                if (share)
                {
                    ((Tvt.UNC_Authenticator.IUncAuthenticator)unc).Connect(repository);
                }
                string session = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "Repository");
                // With an ordinal sort, CandidateUpdates and the response come out in the same
                // order on every run.
                string[] folders = Directory.GetDirectories(repository).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                List<Update> found = new List<Update>();
                for (int i = 0; i < folders.Length && !process.Canceled; i++)
                {
                    process.WaitWhilePaused();
                    string id = Path.GetFileName(folders[i]);
                    // The first loop reports 0 to 49 percent. With 8 folders, index 3 reports
                    // 3*50/8 = 18 by integer division.
                    process.Event.Progress = i * 50 / folders.Length;
                    if (spDelegate != null)
                    {
                        spDelegate(id);
                    }
                    // The descriptor is read from (id)\(id).xml and copied to the same relative
                    // place under the session folder, where SecondaryDataBase finds it later.
                    FileToDownloadBean descriptor = new FileToDownloadBean { ServerPath = Path.Combine(folders[i], id + ".xml"), LocalPath = Path.Combine(session, id, id + ".xml"), RepositoryLocation = repository };
                    try
                    {
                        // If a descriptor fails to copy or parse, the warning is logged and that
                        // folder is skipped, so one bad folder does not end the search.
                        copier.StartDownload(new FileDownloadInfo(descriptor), null);
                        found.Add(new Update(Package.Load(descriptor.LocalPath))
                        {
                            LocalPath = Path.Combine(session, id),
                            ServerURL = folders[i],
                            RepositoryLocation = repository,
                            RepositoryType = share ? RepositoryTypes.UNC : RepositoryTypes.LOCAL
                        });
                    }
                    catch (Exception e)
                    {
                        TvsuLogger.Instance.Warning("No package in " + folders[i], e);
                    }
                }
                // Every parsed update, applicable or not, goes into CandidateUpdates before any
                // evaluation, because Coreq rules pick their coreq from this array.
                GUR2.CandidateUpdates = found.ToArray();
                ArrayList applicable = new ArrayList();
                // TakeWhile stops at the first update reached after a cancel. Updates not yet
                // evaluated are not answered, and their session folders are deleted below.
                foreach (Update update in found.TakeWhile(u => !process.Canceled))
                {
                    // The external files are copied first because GUR2 runs the rules inside the
                    // update's session folder. Copy's result is ignored here.
                    Copy(copier, update.GetExternalFiles(), null, process);
                    GUR2 gur = GUR2.CreateGur(update);
                    gur.EGatherParser = EgatherManager.Egather;
                    try
                    {
                        // An update is applicable when its dependencies and system compatibility
                        // hold and DetectInstall does not find it installed. An exception thrown
                        // while judging one update drops only that update.
                        if (gur.EvaluateDependencies(true) && !gur.EvaluateDetectInstall())
                        {
                            applicable.Add(update);
                        }
                    }
                    catch (Exception e)
                    {
                        TvsuLogger.Instance.Warning("Could not evaluate " + update.Id, e);
                    }
                }
                // Any session folder whose path is not exactly an answered update's LocalPath is
                // deleted. This removes rejected updates and folders left from earlier searches.
                foreach (string stale in Directory.GetDirectories(session).Where(d => !applicable.Cast<Update>().Any(u => u.LocalPath == d)))
                {
                    Directory.Delete(stale, true);
                }
                // DataBase and the response get the same list.
                DataBase.Instance.ReloadUpdates((Update[])applicable.ToArray(typeof(Update)));
                process.Session.UpdateResponse = applicable;
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Severe("The search failed", e);
                if (seDelegate != null)
                {
                    seDelegate(e.Message);
                }
            }
        }

        /// <summary>Copies the files; false when one could not be copied.</summary>
        internal static bool Copy(LocalDownload copier, IList beans, downloadingDelegate downDelegate, WorkProcess process)
        {
            // Every file is tried even after one fails. For example, with three beans where the
            // second fails, the first and third are copied and the result is false.
            bool copied = true;
            foreach (FileToDownloadBean bean in beans)
            {
                try
                {
                    copier.StartDownload(new FileDownloadInfo(bean), size =>
                    {
                        // The pause wait is inside the copier's progress callback, so a pause can
                        // take hold in the middle of a file.
                        process.WaitWhilePaused();
                        if (downDelegate != null)
                        {
                            downDelegate(size);
                        }
                    });
                }
                catch (Exception e)
                {
                    TvsuLogger.Instance.Warning("Could not copy " + bean.ServerPath, e);
                    copied = false;
                }
            }
            // A cancel also returns false, even when no copy threw.
            return copied && !process.Canceled;
        }
    }

    /// <summary>Copies the readme (Readme set) or license files of the requested update.</summary>
    public class DocsDownloadTask : Task
    {
        private readonly bool ignoreCrc;

        /// <param name="ignoreCrc">Copy the documents without checking their CRC.</param>
        public DocsDownloadTask(bool ignoreCrc)
        {
            this.ignoreCrc = ignoreCrc;
        }

        public bool Readme { get; set; }

        protected override IEnumerable<AbstractProcess> Processes()
        {
            yield return new WorkProcess("DocsDownloadProcess", process =>
            {
                LocalDownload copier = new LocalDownload(new TvsuUNCAuthenticator());
                process.OnCancel = copier.Cancel;
                foreach (Update update in process.Session.UpdateRequest)
                {
                    IList beans = Readme ? update.GetReadmeFiles() : update.GetLicenseFiles();
                    foreach (FileToDownloadBean bean in beans)
                    {
                        // With ignoreCrc set, the CRC is cleared on the bean itself before the
                        // copy.
                        bean.CRC = ignoreCrc ? null : bean.CRC;
                    }
                    ApplicableUpdatesTask.Copy(copier, beans, null, process);
                }
            });
        }
    }

    /// <summary>
    /// Copies the installer files of the requested and the deferred updates (progress through the
    /// downloading delegate), then, when install is set, installs them with
    /// PackageInstallerProcess. With InstallDeferred the request is the deferred updates installed
    /// now, so none is deferred.
    /// </summary>
    public class InstallUpdatesTask : Task
    {
        private readonly downloadingDelegate downDelegate;
        private readonly bool install;

        public InstallUpdatesTask(downloadingDelegate downDelegate, bool install)
        {
            this.downDelegate = downDelegate;
            this.install = install;
        }

        public bool InstallDeferred { get; set; }

        protected override IEnumerable<AbstractProcess> Processes()
        {
            yield return new WorkProcess("DownloadProcess", process =>
            {
                Update[] updates = process.Session.UpdateRequest == null ? new Update[0] : process.Session.UpdateRequest.Cast<Update>().ToArray();
                if (InstallDeferred)
                {
                    // The deferred list is cleared before it is read below, so only the request is
                    // copied.
                    process.Session.DeferredUpdates = null;
                }
                Update[] deferred = process.Session.DeferredUpdates == null ? new Update[0] : process.Session.DeferredUpdates.Cast<Update>().ToArray();
                // The task list is built from the request alone, although the loop also copies
                // deferred updates.
                UpdateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDownloadAndInstall(updates);
                LocalDownload copier = new LocalDownload(new TvsuUNCAuthenticator());
                process.OnCancel = copier.Cancel;
                // PRELOAD updates are not copied, and their status is not changed.
                foreach (Update update in updates.Concat(deferred).Where(u => u.RepositoryType != RepositoryTypes.PRELOAD))
                {
                    UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(update.Id, UpdateTaskStatus.downloading);
                    bool copied = ApplicableUpdatesTask.Copy(copier, update.GetInstallerFiles(), downDelegate, process);
                    // A failed file or a cancel marks the update downloadfailed, and the loop goes
                    // on to the next update.
                    UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(update.Id, copied ? UpdateTaskStatus.downloaded : UpdateTaskStatus.downloadfailed);
                }
            });
            // This process is created only after the download has finished, and Task cancels it
            // before it starts if a cancel arrived during the download.
            if (install)
            {
                yield return new PackageInstallerProcess();
            }
        }
    }
}
