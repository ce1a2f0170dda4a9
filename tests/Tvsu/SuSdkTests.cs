/*
 * Drives the SuSdk singleton through its public calls on a copy of a sample repository held in the
 * sandbox. The tests cover search, system properties, readme and license, install, deferred and
 * post-reboot installs, task control and restart. The constructor first clears state left by
 * earlier tests and then points RepositoryLocation at the fresh copy. Results are read back
 * through the SDK, the update history database, EnvironmentManager counters, metrics.log and the
 * .installed marks that package installers leave in ALLUSERSPROFILE. Dispose calls
 * ShutDownApplication before removing the sandbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Tests.Support;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsu.Util;
using Tvt.PackageTrustManager;
using Tvt.Util;
using Xunit;

namespace Tests.Tvsu
{
    /// <summary>The SDK's jobs, from its calls, on a copy of the sample repository.</summary>
    [Collection("Tvsu")]
    public class SuSdkTests : IDisposable
    {
        private const string Product = "SOFTWARE\\Evritra\\System Update";
        private const string Preferences = "Software\\Evritra\\System Update\\Preferences";
        private readonly Sandbox box = new Sandbox();
        private readonly string repo;
        private readonly string programData = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

        public SuSdkTests()
        {
            // Files ending in .db are kept, so the history database survives while everything else
            // in the session folder is removed.
            foreach (string entry in Directory.GetFileSystemEntries(Repository.Session).Where(e => !e.EndsWith(".db")))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
            // Removing the .installed marks clears what installs in earlier tests left behind.
            foreach (string mark in Directory.GetFiles(programData, "*.installed")) File.Delete(mark);
            repo = box.PathIn("repo");
            foreach (string file in Directory.GetFiles(Path.Combine(Sandbox.Root, "stubs", "repository"), "*", SearchOption.AllDirectories))
            {
                // The part of each path below the sample folder is kept, so the copy mirrors the
                // sample tree under repo.
                string target = repo + file.Substring(Path.Combine(Sandbox.Root, "stubs", "repository").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Registry.LocalMachine.DeleteSubKeyTree(Preferences, false);
            Preference("RepositoryLocation", repo);
            // BNeedReboot is static, so a reboot flag set by an earlier test would otherwise carry
            // over.
            ExitWindows.BNeedReboot = false;
        }

        public void Dispose()
        {
            SuSdk.Instance.ShutDownApplication();
            box.Dispose();
        }

        private static void Preference(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Preferences)) key.SetValue(name, value);
        }

        private static string[] Ids(IEnumerable<Update> updates)
        {
            return updates.Select(u => u.Id).ToArray();
        }

        private static Dictionary<string, string> History()
        {
            // Maps each update id to its recorded status, for example b_driver to Applicable after
            // a search.
            var table = new global::Tvsu.UpdateHistory.UpdateDatabase(Path.Combine(Repository.Session, "update_history.db")).LoadHistoryTable("select * from updatehistory");
            return table.Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r["id"], r => (string)r["status"]);
        }

        /// <summary>Appends to a package's installer in the copied repository and mends its CRC.</summary>
        private void AppendToInstaller(string id, string text)
        {
            string installer = Path.Combine(repo, id, "install.sh"), descriptor = Path.Combine(repo, id, id + ".xml");
            // The CRC is taken before appending because the old value is the text to find in the
            // descriptor.
            string crc = CrcGenerator.Crc(installer);
            File.AppendAllText(installer, text);
            File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace(crc, CrcGenerator.Crc(installer)));
        }

        /// <summary>Copies b_driver as a package of its own, with no coreq and the given descriptor changes.</summary>
        private void Clone(string id, params string[] changes)
        {
            Directory.CreateDirectory(Path.Combine(repo, id));
            string installer = Path.Combine(repo, id, "install.sh");
            // Every b_driver in the installer is renamed, so the clone's script and descriptor
            // carry the new id.
            File.WriteAllText(installer, File.ReadAllText(Path.Combine(repo, "b_driver", "install.sh")).Replace("b_driver", id));
            // 0F1845F8 is the text swapped for the clone installer's CRC. Removing the Coreq
            // element frees the clone from a_viewer.
            string xml = File.ReadAllText(Path.Combine(repo, "b_driver", "b_driver.xml")).Replace("b_driver", id)
                .Replace("0F1845F8", CrcGenerator.Crc(installer)).Replace("<Coreq name=\"a_viewer\" version=\"1.0\"/>", "");
            // The changes array is read in pairs of old text and new text, so it needs an even
            // length. For example, visible followed by hide="true" makes the package hidden.
            for (int i = 0; i < changes.Length; i += 2) xml = xml.Replace(changes[i], changes[i + 1]);
            File.WriteAllText(Path.Combine(repo, id, id + ".xml"), xml);
        }

        private Update[] Search(SuSdk sdk, List<string> folders = null)
        {
            // With no list, no folder callback is passed. With a list, each searched folder name
            // is appended to it.
            return sdk.GetApplicableUpdates(folders == null ? null : new Tvt.Helpcenter.LocalRepository.searchingFolderDelegate(folders.Add), null);
        }

        [Fact]
        public void T1_StartsPrintsSearchesAndStops_DisabledSettingStopsAtOnce()
        {
            box.Install();
            // Putting stubs/bin ahead of the existing PATH makes the program find the commands in
            // that folder first.
            box.Env["PATH"] = Path.Combine(Sandbox.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            string output;
            Assert.Equal(0, box.Run(out output, "mono", box.InstallDir + "Tvsu.exe"));
            string[] lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // A normal run prints three lines, and the second one names the operating system.
            Assert.Equal(3, lines.Length);
            Assert.Contains("Linux", lines[1]);
            Assert.True(File.Exists(box.PathIn("programdata", "Evritra", "SystemUpdate", "sessionSE", "Repository", "a_viewer", "readme.txt")));

            // Setting Disable to YES through reg.exe makes the next run print nothing and log a
            // warning instead.
            Assert.Equal(0, box.Run(Path.Combine(Sandbox.Root, "stubs", "bin", "reg.exe"), "add", "HKLM\\" + Preferences, "/v", "Disable", "/t", "REG_SZ", "/d", "YES", "/f"));
            Assert.Equal(0, box.Run(out output, "mono", box.InstallDir + "Tvsu.exe"));
            Assert.Equal("", output.Trim());
            Assert.Contains("[WARNING] The application is disabled", File.ReadAllText(box.PathIn("programdata", "Evritra", "SystemUpdate", "tvsu.log")));
        }

        [Fact]
        public void T2_SystemPropertiesFromTheInventory_InvalidServerRefused()
        {
            SuSdk sdk = SuSdk.Instance;
            SystemProperties properties = sdk.GetSystemProperties();
            // The expected name is PRETTY_NAME from /etc/os-release, with its 12-character prefix
            // and the quotes stripped.
            string os = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            Assert.Equal(os, properties.Os);
            Assert.False(string.IsNullOrEmpty(properties.Mtm));
            Assert.Equal(properties.OsLanguage, sdk.GetMTMProperties().OsLanguage);

            // Pointing SelectionServer at a remote address makes both the property lookup and the
            // search throw HelpCenterInvalidServerException.
            Preference("SelectionServer", "https://updates.example.org/");
            Assert.Throws<HelpCenterInvalidServerException>(() => sdk.GetSystemProperties());
            Assert.Throws<HelpCenterInvalidServerException>(() => Search(sdk));
        }

        [Fact]
        public void T3_SearchFindsApplicableUpdatesAndRecordsThem()
        {
            SuSdk sdk = SuSdk.Instance;
            var folders = new List<string>();
            Update[] found = Search(sdk, folders);
            // All three folders are searched, but c_installed is not returned. b_driver lists
            // a_viewer as its coreq.
            Assert.Equal(new[] { "a_viewer", "b_driver", "c_installed" }, folders);
            Assert.Equal(new[] { "a_viewer", "b_driver" }, Ids(found));
            Assert.Equal(new[] { "a_viewer" }, Ids(found[1].Detector.CoreqUpdates));
            Assert.Equal("Applicable", History()["b_driver"]);
            Assert.Equal(1, EnvironmentManager.Instance.NumberOfCriticalPending);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Product))
                Assert.True(DateTime.Now - DateTime.Parse((string)key.GetValue("LastScanDate")) < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void Search_RemovesUpdatesWithMissingExternalFilesAndDuplicateIds()
        {
            // Ids that differ only in case count as duplicates, so only Dup stays and sorts before
            // the lowercase ids. ext is dropped because its external file is absent, and history
            // records it as NotApplicable.
            Repository.Package(repo, "Dup", "");
            Repository.Package(repo, "dup", "");
            Repository.Package(repo, "ext", "<Files><External><File name=\"tool.exe\" crc=\"00000000\"/></External></Files>");
            Update[] found = Search(SuSdk.Instance);
            Assert.Equal(new[] { "Dup", "a_viewer", "b_driver" }, Ids(found));
            Assert.Equal("NotApplicable", History()["ext"]);
        }

        [Fact]
        public void T4_ReadmeAndLicenseAreCopied()
        {
            SuSdk sdk = SuSdk.Instance;
            Update viewer = Search(sdk)[0];
            // GetReadme and GetLicense return paths to copies whose text comes from the package.
            Assert.StartsWith("Demo viewer 1.0", File.ReadAllText(sdk.GetReadme(viewer)));
            Assert.StartsWith("Demo viewer license", File.ReadAllText(sdk.GetLicense(viewer)));
        }

        [Fact]
        public void T5_InstallCopiesOrdersRunsAndRecords()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] found = Search(sdk);
            long copied = 0;
            // With an empty deferred list, both updates are copied and installed now.
            Update[] done = sdk.InstallUpdates(found, new Update[0], size => copied += size);
            Assert.True(copied > 0);
            Assert.All(done, u => Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, u.Status));
            // b_driver's installer writes the arguments it got into its mark, which shows that
            // /quiet was passed.
            Assert.Equal("installed with /quiet", File.ReadAllText(Path.Combine(programData, "b_driver.installed")).Trim());
            // After the install, only the descriptor remains in a_viewer's local folder.
            Assert.Equal(new[] { "a_viewer.xml" }, Directory.GetFiles(found[0].LocalPath).Select(Path.GetFileName));
            Assert.Equal("InstallSuccess", History()["a_viewer"]);
            Assert.Equal("idle", UpdateTaskListDataBase.Instance.GetUpdateTaskStage());
            string[] metrics = File.ReadAllLines(Path.Combine(Repository.Session, "metrics.log"));
            Assert.Contains("|a_viewer|", metrics[0]);
            // metrics.log has one line per update in install order, with a_viewer first because
            // b_driver needs it.
            Assert.Contains("|InstallUpdate||b_driver|Demo driver|Recommended|success|LOCAL|", metrics[1]);
            Assert.Equal(2, EnvironmentManager.Instance.LastNumberOfUpdatesInstalled);
            Assert.Equal(0, EnvironmentManager.Instance.NumberOfCriticalPending);
            // Installed updates no longer appear in a new search.
            Assert.Empty(Search(sdk));
        }

        [Fact]
        public void ForcedRebootPackage_LeavesTheRestForAfterTheReboot()
        {
            // Making a_viewer force a reboot stops the install after it. Shutdown is asked for
            // with /r /t 0, and a Run entry is left to continue with CONTINUEINSTALL SHOWGUI.
            File.WriteAllText(Path.Combine(repo, "a_viewer", "a_viewer.xml"), File.ReadAllText(Path.Combine(repo, "a_viewer", "a_viewer.xml")).Replace("<Reboot type=\"Default\"/>", "<Reboot type=\"RebootForced\"/>"));
            SuSdk sdk = SuSdk.Instance;
            Update[] done = sdk.InstallUpdates(Search(sdk), null, null);
            Assert.Equal(new[] { UpdateStatus.INSTALL_SUCCESSFUL, UpdateStatus.INSTALL_AFTER_REBOOT }, done.Select(u => u.Status).ToArray());
            Assert.Equal("/r /t 0", File.ReadAllLines(Environment.GetEnvironmentVariable("SHUTDOWN_LOG")).Last());
            using (RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Assert.EndsWith("Tvsu.exe\" CONTINUEINSTALL SHOWGUI", (string)run.GetValue("ContinueAfterReboot"));
            // InstallDeferredUpdates installs the held-back b_driver, and
            // LastNumberOfUpdatesInstalled then counts 2.
            Update[] after = sdk.InstallDeferredUpdates(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT));
            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, after.Single().Status);
            Assert.Equal(2, EnvironmentManager.Instance.LastNumberOfUpdatesInstalled);
        }

        [Fact]
        public void RebootPackage_BiosRunsRightBeforeIt_HiddenUpdatesBeforeItStayInstalled()
        {
            const string visible = "hide=\"false\"", high = "<Priority type=\"High\"/>", forced = "<Reboot type=\"RebootForced\"/>";
            // bios gets BIOS severity and Highest priority, h1 and h2 are hidden, r1 forces a
            // reboot at Middle priority, and z_after drops to Low priority.
            Clone("bios", "<Severity type=\"Recommended\"/>", "<Severity type=\"BIOS\"/>", high, "<Priority type=\"Highest\"/>");
            Clone("h1", visible, "hide=\"true\"");
            Clone("h2", visible, "hide=\"true\"");
            Clone("r1", forced.Replace("RebootForced", "Default"), forced, high, "<Priority type=\"Middle\"/>");
            Clone("z_after", high, "<Priority type=\"Low\"/>");
            SuSdk sdk = SuSdk.Instance;
            Update[] found = Search(sdk);
            // The original two packages are left out, so only the clones are installed.
            Update[] done = sdk.InstallUpdates(found.Where(u => u.Id != "a_viewer" && u.Id != "b_driver").ToArray(), null, null);
            // bios and the hidden h1 and h2 are installed along with r1, while z_after, which sits
            // below r1 in priority, waits for the reboot.
            Assert.Equal(new[] { "bios", "h1", "h2", "r1" }, Ids(done.Where(u => u.Status == UpdateStatus.INSTALL_SUCCESSFUL).OrderBy(u => u.Id)));
            Assert.Equal(UpdateStatus.INSTALL_AFTER_REBOOT, done.Single(u => u.Id == "z_after").Status);
        }

        [Fact]
        public void CoreqRunsFirst_ItsFailureFailsTheUpdateThatNeedsIt()
        {
            // Exit code 7 from a_viewer's installer fails it. b_driver, which needs a_viewer,
            // fails too and leaves no mark.
            AppendToInstaller("a_viewer", "exit 7\n");
            SuSdk sdk = SuSdk.Instance;
            Update[] done = sdk.InstallUpdates(Search(sdk), null, null);
            Assert.Equal(new[] { UpdateStatus.INSTALL_FAILED, UpdateStatus.INSTALL_FAILED }, done.Select(u => u.Status).ToArray());
            Assert.Equal("InstallFailed", History()["b_driver"]);
            Assert.False(File.Exists(Path.Combine(programData, "b_driver.installed")));
            Assert.Equal(0, EnvironmentManager.Instance.LastNumberOfUpdatesInstalled);
        }

        [Fact]
        public void DeferredUpdate_IsCopiedThenInstalledLater()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] found = Search(sdk);
            // b_driver is passed as deferred, so it is only copied and marked DEFERRED until
            // InstallDeferredUpdates runs it.
            sdk.InstallUpdates(new[] { found[0] }, new[] { found[1] }, null);
            Assert.Equal(UpdateStatus.DEFERRED, found[1].Status);
            Update[] deferred = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
            Assert.Equal(new[] { "b_driver" }, Ids(deferred));
            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, sdk.InstallDeferredUpdates(deferred).Single().Status);
            Assert.True(File.Exists(Path.Combine(programData, "b_driver.installed")));
        }

        [Fact]
        public void CancelDuringTheInstall_FailsTheUpdatesLeft_BEServiceResultFileIsWritten()
        {
            AppendToInstaller("a_viewer", "sleep 1\n");
            string result = box.PathIn("result.xml");
            File.WriteAllText(result, "<DownloadAndInstall><InstallResult Progress=\"0\"><Package id=\"a_viewer\" result=\"\"/><Package id=\"b_driver\" result=\"\"/></InstallResult></DownloadAndInstall>");
            // In BEServiceMode, results go into the file named by StrXmlFileForEService. The mode
            // is static, hence the finally that resets it.
            Tvt.XmlHelp.XmlHelp.StrXmlFileForEService = result;
            EnvironmentManager.BEServiceMode = true;
            try
            {
                SuSdk sdk = SuSdk.Instance;
                // The thread waits for the PackageInstallerProcess stage and then cancels, so the
                // cancel arrives while a_viewer's installer sleeps.
                Thread canceler = new Thread(() =>
                {
                    while (sdk.getCurrentTaskProgress().ProcessEvent == null || sdk.getCurrentTaskProgress().ProcessEvent.ProcessName != "PackageInstallerProcess") Thread.Sleep(10);
                    sdk.CancelCurrentTask();
                });
                // The first progress report starts the canceler thread.
                Update[] done = sdk.InstallUpdates(Search(sdk), null, size => { if (!canceler.IsAlive) canceler.Start(); });
                Assert.Equal(UpdateStatus.INSTALL_FAILED, done[1].Status);
                // After the cancel, no task is running and a pause request is refused.
                Assert.True(sdk.PauseCurrentTask(true) == false && !sdk.IsTaskRunning());
                Assert.Contains(File.ReadAllLines(Path.Combine(Repository.Session, "metrics.log")), l => l.Contains("|b_driver|Demo driver|") && l.Contains("|canceled|"));
                // Packages listed in the result file are marked INSTALL_FAIL with a date.
                Assert.Contains("result=\"INSTALL_FAIL\" Date=", File.ReadAllText(result));
            }
            finally
            {
                EnvironmentManager.BEServiceMode = false;
            }
        }

        [Fact]
        public void T6_RecordsDeclineRestoreReloadAndDelete()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] found = Search(sdk);
            Assert.Equal(new[] { "a_viewer", "b_driver" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST).OrderBy(u => u.Id)));
            sdk.DeclineUpdate(found[0]);
            // A declined update still comes back from search, now as DECLINED, and no longer
            // counts as critical pending.
            Assert.Equal(UpdateStatus.DECLINED, Search(sdk)[0].Status);
            Assert.Equal(0, EnvironmentManager.Instance.NumberOfCriticalPending);
            sdk.RestoreDeclinedUpdates(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
            // After restoring and reloading, nothing is declined and both updates are back on the
            // pick list.
            sdk.ReloadUpdateData();
            Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
            Assert.Equal(2, sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST).Length);

            // Setting the status directly in the database makes b_driver a pending install.
            // DeletePauseUpdates removes it and ReloadUpdates brings it back.
            DataBase.Instance.ChangeStatus(found[1], UpdateStatus.INSTALL_PENDING);
            sdk.DeletePauseUpdates();
            Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PENDING));
            sdk.ReloadUpdates(new[] { found[1] });
            Assert.Equal(new[] { "b_driver" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PENDING)));

            // Once b_driver leaves the repository, a new search followed by
            // DeleteExpiredAndNotSupportedUpdates drops it from the pick list.
            Directory.Delete(Path.Combine(repo, "b_driver"), true);
            Search(sdk);
            sdk.DeleteExpiredAndNotSupportedUpdates();
            sdk.ReloadUpdateData();
            Assert.Equal(new[] { "a_viewer" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST)));
        }

        [Fact]
        public void T7_TaskControlWhileATaskRuns()
        {
            SuSdk sdk = SuSdk.Instance;
            Assert.False(sdk.IsTaskRunning());
            bool running = false;
            string process = null;
            // The folder callback runs during the search, so it sees the task running as
            // ApplicableUpdatesProcess.
            sdk.GetApplicableUpdates(folder => { running = sdk.IsTaskRunning(); process = sdk.getCurrentTaskProgress().ProcessEvent.ProcessName; }, null);
            Assert.True(running);
            Assert.Equal("ApplicableUpdatesProcess", process);
            Assert.False(sdk.IsTaskRunning());

            var watch = new System.Diagnostics.Stopwatch();
            bool paused = false;
            // The first report pauses the task and another thread resumes it 500 ms later. The
            // stopwatch checks the wait with 100 ms of slack.
            sdk.InstallUpdates(Search(sdk), null, size =>
            {
                if (paused) return;
                paused = sdk.PauseCurrentTask(true);
                new Thread(() => { Thread.Sleep(500); sdk.PauseCurrentTask(false); }).Start();
                watch.Start();
            });
            Assert.True(paused);
            Assert.True(watch.ElapsedMilliseconds >= 400);
        }

        [Fact]
        public void T8_RestartStartsTheProgramAgainWithItsLastArguments()
        {
            // A shell script with the running executable's file name writes the arguments it gets
            // into a .args file next to it.
            string program = box.PathIn(Path.GetFileName(System.Windows.Forms.Application.ExecutablePath));
            File.WriteAllText(program, "#!/bin/sh\necho \"$*\" > \"$0.args\"\n");
            Sandbox.MakeExecutable(program);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Product))
            {
                // RestartApplication takes the program folder from InstallationDir and the
                // arguments from LastLaunchedArgs.
                key.SetValue("InstallationDir", box.Dir + "/");
                key.SetValue("LastLaunchedArgs", "/CM -search A");
            }
            string folder = Environment.CurrentDirectory;
            try
            {
                SuSdk.RestartApplication();
            }
            finally
            {
                // The working directory is restored and the Product key removed, whatever
                // RestartApplication did.
                Environment.CurrentDirectory = folder;
                Registry.LocalMachine.DeleteSubKeyTree(Product, false);
            }
            // The started program runs on its own, so the .args file is polled for up to 50 x 100
            // ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(program + ".args"); i++) Thread.Sleep(100);
            Assert.Equal("/CM -search A", File.ReadAllText(program + ".args").Trim());
        }
    }
}
