/*
 * Keeps one in-memory update task list, made of a stage, a creation time and a status for each
 * package, and mirrors it to UpdateTaskList.xml in the sessionSE folder under the app data folder.
 * The first access to Instance loads that file if it exists, then re-checks the stored statuses
 * against each package's detect-install rule. Most methods that change the list write the whole
 * record back to disk afterwards. A status may leave the pending group but never return to it.
 * Once no item is pending, the stage becomes idle, which lets the next Create call delete the file
 * and start a fresh list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using Tvsu.Beans;
using Tvsu.Gur;
using Tvsu.Util;
using Tvsu.Egather;
using Tvsu.Util.Log;
using Tvsu.Environment;

namespace Tvsu.Engine
{
    public class UpdateTaskListDataBase
    {
        /// <summary>
        /// Null until the first read of Instance, which creates it once.
        /// </summary>
        static UpdateTaskListDataBase instance = null;
        /// <summary>
        /// The in-memory list. Null means no list exists, either because the file was missing or
        /// unreadable at load or because InitUpdateTaskList dropped it. Every reader checks for
        /// null before use.
        /// </summary>
        private UpateTaskListInfo _UpdateTaskListInfo = null;
        private TvsuLogger tvsuLogger = TvsuLogger.Instance;
        /// <summary>
        /// Computed once when the singleton is built, from the app data folder current at that
        /// moment.
        /// </summary>
        private string UpdateTaskListXmlPath = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "UpdateTaskList.xml");

        private UpdateTaskListDataBase()
        {
        }

        /// <summary>
        /// Loading and re-checking run only when the instance is first created, so later outside
        /// edits to the XML file are never re-read.
        /// </summary>
        public static UpdateTaskListDataBase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UpdateTaskListDataBase();

                    // Loading must come first because the re-check walks the list it produces.
                    instance.InitUpdateTaskListDataBase();
                    instance.ChangeStatusByDetectInstall();
                }
                return instance;
            }
        }

        /// <summary>
        /// The file is parsed into an XDocument and its text deserialized. A missing file leaves
        /// the list null, and a parse or deserialization error is logged and also leaves it null.
        /// </summary>
        private void InitUpdateTaskListDataBase()
        {
            try
            {
                tvsuLogger.Info("InitUpdateTaskListDataBase from file: " + UpdateTaskListXmlPath);

                if (File.Exists(UpdateTaskListXmlPath))
                {
                    XDocument doc = XDocument.Load(UpdateTaskListXmlPath);

                    _UpdateTaskListInfo = Tvsu.Util.Serializer.Deserialize<UpateTaskListInfo>(doc.ToString());

                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("InitUpdateTaskListDataBase exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a stored status to its hyphenated response form. For example, "pendingdownload"
        /// becomes "pending-download" and "IgnoredDueToACNotPlugged" passes through unchanged. Any
        /// other value, including null, yields an empty string.
        /// </summary>
        public static string GetStatusStringForResponse(String status)
        {
            string ret = String.Empty;
            switch (status)
            {               
                case "pendingdownload": ret = "pending-download"; break;
                case "downloading": ret = "downloading"; break;
                case "downloaded": ret = "downloaded"; break;
                case "downloadfailed": ret = "download-failed"; break;
                case "pendinginstall": ret = "pending-install"; break;
                case "installing": ret = "installing"; break;
                case "installed": ret = "installed"; break;
                case "installfailed": ret = "install-failed"; break;
                case "IgnoredDueToACNotPlugged": ret = "IgnoredDueToACNotPlugged"; break;

            }
            return ret;
        }

        /// <summary>
        /// A status is pending unless it is one of four final values. So pendingdownload,
        /// downloading, downloaded, pendinginstall and installing count as pending, and so do null,
        /// empty or unknown strings.
        /// </summary>
        public bool IsPendingStatus(string status)
        {
            if ((status != UpdateTaskStatus.downloadfailed.ToString()) && (status != UpdateTaskStatus.installed.ToString()) && (status != UpdateTaskStatus.installfailed.ToString()) &&
                (status != UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString()))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Saved so the catch block can restore the working directory if an evaluation throws
        /// partway through the loops.
        /// </summary>
        private void ChangeStatusByDetectInstall()
        {
            string startDir = System.Environment.CurrentDirectory;
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {

                    ArrayList needToReEvaDetectInstallupdateList = new ArrayList();
                    ArrayList needToReEvaInstalFailedupdateList = new ArrayList();
                    Dictionary<string, Update> updatePkgDic = new Dictionary<string, Update>();
                    Dictionary<Update, string> UpdateFilePathDic = new Dictionary<Update, string>();
                    // Only updatePkgDic is used here. It is keyed by package ID and supplies the
                    // Update objects that can be evaluated.
                    SecondaryDataBase.Instance.GetDataBase(ref updatePkgDic, ref UpdateFilePathDic);

                    foreach (UpdateStatusItem updatestatus in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        // Installed items are queued for a recheck. Pending items are queued if
                        // the secondary database still knows them, otherwise they are marked
                        // installfailed. Items already at downloadfailed, installfailed or
                        // IgnoredDueToACNotPlugged are left unchanged.
                        if (UpdateTaskStatus.installed.ToString() == updatestatus.Status)
                        {
                            if (updatePkgDic.ContainsKey(updatestatus.PackageID))
                            {
                                needToReEvaDetectInstallupdateList.Add(updatePkgDic[updatestatus.PackageID]);
                            }
                        }
                        else if (IsPendingStatus(updatestatus.Status))
                        {
                            if (updatePkgDic.ContainsKey(updatestatus.PackageID))
                            {
                                needToReEvaInstalFailedupdateList.Add(updatePkgDic[updatestatus.PackageID]);
                            }
                            else
                            {
                                // Each ChangeUpdateTaskStatus call saves the file and may switch
                                // the stage to idle.
                                ChangeUpdateTaskStatus(updatestatus.PackageID, UpdateTaskStatus.installfailed);
                            }
                        }
                    }

                    // The evaluator is built only when at least one package needs checking.
                    if (needToReEvaDetectInstallupdateList.Count > 0 || needToReEvaInstalFailedupdateList.Count > 0)
                    {
                        GUR2 gur = new GUR2();
                        EgatherParser parser = EgatherManager.Egather;
                        string currDir;

                        foreach (Update updateToCheck in needToReEvaDetectInstallupdateList)
                        {
                            currDir = System.Environment.CurrentDirectory;
                            // The rule is evaluated with the working directory set to the
                            // package's local folder, and the previous directory is put back after
                            // each item.
                            System.Environment.CurrentDirectory = updateToCheck.LocalPath;
                            gur.SetXmlDescriptor(updateToCheck);
                            gur.EGatherParser = parser;
                            if (gur.EvaluateDetectInstall() == false)
                            {
                                // installed to installfailed is allowed because both are final
                                // statuses.
                                ChangeUpdateTaskStatus(updateToCheck.Package.Id, UpdateTaskStatus.installfailed);
                            }
                            // If evaluation throws, the remaining items are skipped and the catch
                            // below restores the working directory.
                            System.Environment.CurrentDirectory = currDir;
                        }

                        foreach (Update updateToCheck in needToReEvaInstalFailedupdateList)
                        {
                            currDir = System.Environment.CurrentDirectory;
                            System.Environment.CurrentDirectory = updateToCheck.LocalPath;
                            gur.SetXmlDescriptor(updateToCheck);
                            gur.EGatherParser = parser;
                            if (gur.EvaluateDetectInstall() == true)
                            {
                                // A pending package whose detect-install rule passes is treated as
                                // already installed.
                                ChangeUpdateTaskStatus(updateToCheck.Package.Id, UpdateTaskStatus.installed);
                            }
                            System.Environment.CurrentDirectory = currDir;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("ChangeStatusByDetectInstall exception!" + ex.ToString());
                // Puts back the directory saved before any loop changed it.
                System.Environment.CurrentDirectory = startDir;
            }
        }

        /// <summary>
        /// Serializes the list, parses it into an XDocument and overwrites the file. A null list
        /// writes nothing and leaves any existing file as it is. Errors are only logged, so memory
        /// and disk can then differ.
        /// </summary>
        public void SaveUpdteTaskListDatabase()
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    XDocument doc = XDocument.Parse(Tvsu.Util.Serializer.Serialize<UpateTaskListInfo>(_UpdateTaskListInfo));

                    doc.Save(UpdateTaskListXmlPath);
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("SaveUpdteTaskListDatabase exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Updates only the first item whose PackageID matches. An unknown ID changes nothing but
        /// still runs the completion check and saves.
        /// </summary>
        public void ChangeUpdateTaskStatus(string PackageId, UpdateTaskStatus Status)
        {
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {

                    foreach (UpdateStatusItem updatestatus in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (updatestatus.PackageID.Equals(PackageId))
                        {    
                            //只能从pending状态转为非pending，不可以反转
                            if (!IsCanChangeStatus(updatestatus.Status, Status.ToString()))
                                break;

                            updatestatus.Status = Status.ToString();
                            break;
                        }
                    }

                    // The stage becomes idle whenever no item is pending, even if nothing changed,
                    // and an empty status array counts as complete. Example: with A=installing and
                    // B=installed, setting A to installfailed leaves nothing pending, so the stage
                    // turns idle.
                    bool bComplete = true;
                    foreach (UpdateStatusItem updatestatus in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(updatestatus.Status))
                        {
                            bComplete = false;
                            break;
                        }
                    }

                    if (bComplete)
                    {
                        _UpdateTaskListInfo.Stage = UpdateTaskStage.idle.ToString();
                    }

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("ChangeUpdateTaskStatus exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Examples: installing to installed returns true, installed to installfailed returns true,
        /// and installed to pendinginstall returns false. Any change from a pending status,
        /// including to another pending one, is allowed.
        /// </summary>
        public bool IsCanChangeStatus(string preStatus, string curStatus)
        {
            if (IsPendingStatus(preStatus))
            {
                return true;
            }
            else
            {
                if (!IsPendingStatus(preStatus) && !IsPendingStatus(curStatus))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An idle or file-less list is dropped first. A new list is created only if none remains,
        /// with stage checking and no status items. An unfinished list is kept untouched.
        /// </summary>
        public void CreatUpateTaskListBeforeSchedulerSearch()
        {
            try
            {
                tvsuLogger.Info("CreatUpateTaskListBeforeSchedulerSearch()");
                DeleteUpdateTaskListIfIsIdle();
 
                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();

                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();

                    _UpdateTaskListInfo.Stage = UpdateTaskStage.checking.ToString();

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("CreatUpateTaskListBeforeSchedulerSearch exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// The stage is always set to downloading.
        /// </summary>
        public void CreateUpdateTaskListBeforeDownloadAndInstall(Update[] updatelist)
        {
            try
            {
                tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall");

                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall Init update list");
                    _UpdateTaskListInfo = new UpateTaskListInfo();

                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                }
                _UpdateTaskListInfo.Stage = UpdateTaskStage.downloading.ToString();

                // Status items are built only when the list has none, so an unfinished list
                // resumes with its original packages and statuses, and updatelist is then ignored.
                // Each new item starts as pendingdownload under the Update's Id.
                if (_UpdateTaskListInfo.UpdateStatusList == null)
                {
                    ArrayList updateStatuslist = new ArrayList();
                    foreach (Update updateitem in updatelist)
                    {
                        tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall Add " + updateitem.Id + "to list");
                        UpdateStatusItem Newitem = new UpdateStatusItem();

                        Newitem.PackageID = updateitem.Id;
                        Newitem.Status = UpdateTaskStatus.pendingdownload.ToString();

                        updateStatuslist.Add(Newitem);
                    }

                    _UpdateTaskListInfo.UpdateStatusList = updateStatuslist.ToArray(typeof(UpdateStatusItem)) as UpdateStatusItem[];
                }

                SaveUpdteTaskListDatabase();
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the list's CreateTime is more than three days old, and then resets
        /// CreateTime to now, so calls within the next three days return false.
        /// </summary>
        public bool NeedToRefreshUpdateList()
        {
            bool ret = false;
            try
            {
                string lastModifyTime = GetCreateTimeString();

                if (!String.IsNullOrEmpty(lastModifyTime))
                {
                    DateTime curTime = DateTime.Now;
                    // CreateTime is written with DateTime.Now.ToString() and read back with
                    // DateTime.Parse, both using the current culture. Example: 4.2 days elapsed
                    // gives a refresh, while exactly 3.0 days does not. A parse failure is logged
                    // and returns false.
                    TimeSpan dura = curTime - DateTime.Parse(lastModifyTime);
                    if (dura.TotalDays > 3)
                    {
                        tvsuLogger.Info(System.String.Format("Task pending too long, Task list need to refresh"));
                        ret = true;

                        _UpdateTaskListInfo.CreateTime = curTime.ToString();
                        SaveUpdteTaskListDatabase();
                    }
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("NeedToRefreshUpdateList exception!" + ex.ToString());
            }
            return ret;
        }

        public string GetCreateTimeString()
        {
            string ret = string.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    ret = _UpdateTaskListInfo.CreateTime;
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetCreateTimeString exception!" + ex.ToString());
            }
            return ret;
        }

        public void SetUpdateTaskStage(UpdateTaskStage stage)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.Stage = stage.ToString();

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("SetUpdateTaskStage exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Reports idle when no list exists. Otherwise it returns the stored stage, which may be
        /// null or empty.
        /// </summary>
        public string GetUpdateTaskStage()
        {
            string ret = String.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    ret = _UpdateTaskListInfo.Stage;
                }
                else
                {
                    ret = UpdateTaskStage.idle.ToString();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetUpdateTaskStage exception!" + ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Returns the package IDs of pending items, or an empty array when no list exists.
        /// </summary>
        public string[] GetTaskPendingUpdateList()
        {
            ArrayList ret = new ArrayList();
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem updatestatus in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(updatestatus.Status))
                        {
                            ret.Add(updatestatus.PackageID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetTaskPendingUpdateList exception!" + ex.ToString());
            }
            return ret.ToArray(typeof(String)) as String[];
        }

        public UpdateStatusItem[] GetUpdateStatusList()
        {
            UpdateStatusItem[] ret = null;
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    // This is the live array, so changes to its items alter the record but reach
                    // the file only on the next save.
                    ret = _UpdateTaskListInfo.UpdateStatusList;
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetUpdateStatusList exception!" + ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Clears the fields and drops the list without touching the file.
        /// </summary>
        public void InitUpdateTaskList()
        {

            if(_UpdateTaskListInfo != null)
            {
                _UpdateTaskListInfo.Stage = String.Empty;
                _UpdateTaskListInfo.CreateTime = String.Empty;
                _UpdateTaskListInfo.UpdateStatusList = null;
                _UpdateTaskListInfo = null;
            }
        }

        /// <summary>
        /// With a file present, memory is cleared and the file deleted only when the stage is idle,
        /// and a non-idle list is kept. With no file, memory is cleared, discarding any list that
        /// was never saved.
        /// </summary>
        public void DeleteUpdateTaskListIfIsIdle()
        {
            try
            {
                if (File.Exists(UpdateTaskListXmlPath))
                {
                    if (UpdateTaskStage.idle.ToString().Equals(_UpdateTaskListInfo.Stage))
                    {
                        InitUpdateTaskList();
                        File.Delete(UpdateTaskListXmlPath);
                    }
                }
                else
                {
                    InitUpdateTaskList();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("DeleteUpdateTaskListWhenComplete exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Clears memory and deletes the file whatever the stage.
        /// </summary>
        public void DeleteUpdateTaskList()
        {
            try
            {
                if (File.Exists(UpdateTaskListXmlPath))
                {
                    InitUpdateTaskList();
                    File.Delete(UpdateTaskListXmlPath);
                }
                else
                {
                    InitUpdateTaskList();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("DeleteUpdateTaskList exception!" + ex.ToString());
            }
        }
    }
}
