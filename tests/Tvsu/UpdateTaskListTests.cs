/*
 * Exercises the update task list singleton, which keeps a stage and per-package statuses in
 * UpdateTaskList.xml in the session folder. Each test starts with the file deleted and the
 * singleton dropped, and Dispose deletes the list, so no state carries between tests. Reload
 * clears the singleton to act like a new run, which is how the tests reach first-access behaviour.
 * That behaviour covers reading the stage back, asking for a refresh when the list is old, and
 * rechecking saved statuses with DetectInstall.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tests.Support;
using Tvsu.Beans;
using Tvsu.Engine;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class UpdateTaskListTests : IDisposable
    {
        /// <summary>
        /// The constructor deletes this file, so every test begins without a saved list.
        /// </summary>
        private static readonly string File1 = Path.Combine(Repository.Session, "UpdateTaskList.xml");

        public UpdateTaskListTests()
        {
            File.Delete(File1);
            Reload();
        }

        public void Dispose()
        {
            UpdateTaskListDataBase.Instance.DeleteUpdateTaskList();
        }

        /// <summary>Drops the singleton, so the next Instance is a first access of a new run.</summary>
        private static UpdateTaskListDataBase Reload()
        {
            // Depends on a private static field named "instance"; if it is renamed, GetField
            // returns null and this line throws.
            typeof(UpdateTaskListDataBase).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return UpdateTaskListDataBase.Instance;
        }

        private static string StatusOf(string id)
        {
            return UpdateTaskListDataBase.Instance.GetUpdateStatusList().First(i => i.PackageID == id).Status;
        }

        [Fact]
        public void T9_CreateChangeStatusesAndFinishIdle()
        {
            UpdateTaskListDataBase list = UpdateTaskListDataBase.Instance;
            list.CreatUpateTaskListBeforeSchedulerSearch();
            Assert.Equal("checking", list.GetUpdateTaskStage());
            Assert.True(File.Exists(File1));
            Update a = Repository.Package(Repository.SessionPackages, "t9a", ""), b = Repository.Package(Repository.SessionPackages, "t9b", "");
            list.CreateUpdateTaskListBeforeDownloadAndInstall(new[] { a, b });
            Assert.Equal("downloading", list.GetUpdateTaskStage());
            Assert.Equal(new[] { "t9a", "t9b" }, list.GetTaskPendingUpdateList());

            list.ChangeUpdateTaskStatus("t9a", UpdateTaskStatus.installed);
            // A move from installed back to downloading is refused, so the status stays installed.
            list.ChangeUpdateTaskStatus("t9a", UpdateTaskStatus.downloading);
            Assert.Equal("installed", StatusOf("t9a"));
            list.SetUpdateTaskStage(UpdateTaskStage.installing);
            // The stage survives a reload, so it is read back from the file and not only held in
            // memory.
            Assert.Equal("installing", Reload().GetUpdateTaskStage());
            UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus("t9b", UpdateTaskStatus.installfailed);
            // t9a is installed and t9b is install-failed, so no package is pending and the stage
            // falls back to idle.
            Assert.Equal("idle", UpdateTaskListDataBase.Instance.GetUpdateTaskStage());
            // The response form of the stored "installfailed" status is hyphenated.
            Assert.Equal("install-failed", UpdateTaskListDataBase.GetStatusStringForResponse(StatusOf("t9b")));

            UpdateTaskListDataBase.Instance.CreatUpateTaskListBeforeSchedulerSearch();
            // A new scheduler search drops the package statuses, so the list comes back null
            // rather than empty.
            Assert.Null(UpdateTaskListDataBase.Instance.GetUpdateStatusList());
        }

        [Fact]
        public void StatusRules_PendingMovesAnywhere_FinalOnlyToFinal()
        {
            UpdateTaskListDataBase list = UpdateTaskListDataBase.Instance;
            // Pending statuses may move to any status, but a final status may move only to another
            // final one, as the next two lines show.
            Assert.True(list.IsCanChangeStatus("pendingdownload", "installed"));
            Assert.True(list.IsCanChangeStatus("installed", "installfailed"));
            Assert.False(list.IsCanChangeStatus("downloadfailed", "pendinginstall"));
            // A null status counts as pending, while the AC-related ignore status does not.
            Assert.True(list.IsPendingStatus(null));
            Assert.False(list.IsPendingStatus("IgnoredDueToACNotPlugged"));
            Assert.Equal("idle", list.GetUpdateTaskStage());
        }

        [Fact]
        public void ThreeDayOldListAsksForRefreshOnce()
        {
            UpdateTaskListDataBase.Instance.CreatUpateTaskListBeforeSchedulerSearch();
            Assert.False(UpdateTaskListDataBase.Instance.NeedToRefreshUpdateList());
            string old = DateTime.Now.AddDays(-4).ToString();
            // Swaps the stored create time for one four days old and rewrites the file as UTF-16
            // through Encoding.Unicode.
            File.WriteAllText(File1, File.ReadAllText(File1).Replace(UpdateTaskListDataBase.Instance.GetCreateTimeString(), old), System.Text.Encoding.Unicode);
            // Only the first access after a reload reports that a refresh is needed; the next call
            // on the same instance returns false.
            Assert.True(Reload().NeedToRefreshUpdateList());
            Assert.False(UpdateTaskListDataBase.Instance.NeedToRefreshUpdateList());
        }

        [Fact]
        public void FirstAccessRechecksSavedStatusesWithDetectInstall()
        {
            string detect = "<DetectInstall><FileExists><File>%PACKAGEPATH%/installed.flag</File></FileExists></DetectInstall>";
            Update present = Repository.Package(Repository.SessionPackages, "t9present", detect);
            Repository.Package(Repository.SessionPackages, "t9gone", detect);
            // Only t9present gets the flag file, so only its DetectInstall check can pass on
            // reload.
            File.WriteAllText(Path.Combine(present.LocalPath, "installed.flag"), "");
            UpdateTaskListDataBase list = UpdateTaskListDataBase.Instance;
            // t9unknown has no package folder and no detect rule, and the reload marks it
            // installfailed as well.
            list.CreateUpdateTaskListBeforeDownloadAndInstall(new[] { present, Repository.Package(Repository.SessionPackages, "t9gone", detect), new Update(new Tvt.XmlPackageProcessor.Package { Id = "t9unknown" }) });
            // t9gone is saved as installed but has no flag file, so the recheck on reload
            // downgrades it to installfailed.
            list.ChangeUpdateTaskStatus("t9gone", UpdateTaskStatus.installed);

            Reload();
            Assert.Equal("installed", StatusOf("t9present"));
            Assert.Equal("installfailed", StatusOf("t9gone"));
            Assert.Equal("installfailed", StatusOf("t9unknown"));
            // The package folders sit under SessionPackages, outside the list file that the
            // constructor deletes, so they are removed here.
            Directory.Delete(present.LocalPath, true);
            Directory.Delete(Path.Combine(Repository.SessionPackages, "t9gone"), true);
        }
    }
}
