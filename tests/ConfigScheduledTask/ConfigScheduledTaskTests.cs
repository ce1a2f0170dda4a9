/*
 * Runs ConfigScheduledTask.exe under mono, one process per Config call, inside a Sandbox whose
 * install folder is laid out before each test. It then reads what was left behind. That is the
 * task XML and .state files in the sandbox's store folder, plus the log that tvsuShim.exe appends
 * to when started. The helpers share the store's naming scheme, TVT_ plus the task name, so every
 * assertion addresses tasks by that bare name. xUnit builds a new instance per test, so each test
 * gets a fresh install folder and store, deleted by Dispose.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Tests.Support;
using Xunit;

namespace Tests.ConfigScheduledTask
{
    /// <summary>
    /// Runs the built ConfigScheduledTask.exe from a temporary install folder against the
    /// schtasks.exe stand-in, and reads the task store it leaves.
    /// </summary>
    public class ConfigScheduledTaskTests : IDisposable
    {
        /// <summary>
        /// Passed to CREATE and UPDATE as the start time; the tests expect it back unchanged in
        /// both RegistrationInfo/Date and the trigger's StartBoundary.
        /// </summary>
        private const string Time = "2026-12-14T10:30:00";
        /// <summary>
        /// A field initialiser, so install.sh runs once per test instance before any test body.
        /// </summary>
        private readonly Sandbox box = new Sandbox().Install();

        public void Dispose()
        {
            box.Dispose();
        }

        /// <summary>
        /// The executable path becomes the first argument to mono. Exit code 0 is asserted on every
        /// call, including calls that register nothing.
        /// </summary>
        private void Config(params string[] args)
        {
            string[] all = new string[args.Length + 1];
            all[0] = box.InstallDir + "ConfigScheduledTask.exe";
            args.CopyTo(all, 1);
            Assert.Equal(0, box.Run("mono", all));
        }

        private string TaskFile(string name)
        {
            return box.PathIn("store", "TVT_" + name + ".xml");
        }

        /// <summary>
        /// Trimmed so a trailing newline in the state file does not break the comparison with
        /// "enabled" or "disabled".
        /// </summary>
        private string State(string name)
        {
            return File.ReadAllText(box.PathIn("store", "TVT_" + name + ".state")).Trim();
        }

        /// <summary>
        /// Reloads the task file on every call, so it sees the latest run. Task XML elements are in
        /// the Task Scheduler namespace, so the XPath must use the bound prefix t. A missing match
        /// yields null, which the monthly/weekly test relies on.
        /// </summary>
        private XmlNode Select(string name, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(TaskFile(name));
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("t", "http://schemas.microsoft.com/windows/2004/02/mit/task");
            return doc.SelectSingleNode(xpath, ns);
        }

        /// <summary>
        /// The Command text the tasks are expected to hold: the shim's install path wrapped in
        /// double quotes.
        /// </summary>
        private string Shim { get { return "\"" + box.InstallDir + "tvsuShim.exe\""; } }

        /// <summary>
        /// The shim appends here when it runs, so the file existing is the only sign the shim was
        /// started.
        /// </summary>
        private string ShimLog { get { return box.InstallDir + "tvsuShim.log"; } }

        [Fact]
        public void C1_CreateRegistersWeeklyMainTaskAndUserLogOnTask()
        {
            // Day 3 must give exactly one DaysOfWeek child, Wednesday. CREATE also registers a
            // UserLogOn task that starts the same shim.
            Config("CREATE", Time, "3", "-search A");
            Assert.Equal(Time, Select("TVSUUpdateTask", "//t:RegistrationInfo/t:Date").InnerText);
            Assert.Equal(Time, Select("TVSUUpdateTask", "//t:CalendarTrigger/t:StartBoundary").InnerText);
            XmlNode days = Select("TVSUUpdateTask", "//t:ScheduleByWeek/t:DaysOfWeek");
            Assert.Equal(1, days.ChildNodes.Count);
            Assert.Equal("Wednesday", days.FirstChild.LocalName);
            Assert.Equal(Shim, Select("TVSUUpdateTask", "//t:Exec/t:Command").InnerText);
            Assert.Equal("-search A", Select("TVSUUpdateTask", "//t:Exec/t:Arguments").InnerText);
            Assert.Equal("enabled", State("TVSUUpdateTask"));
            Assert.Equal(Shim, Select("TVSUUpdateTask_UserLogOn", "//t:Exec/t:Command").InnerText);
        }

        [Fact]
        public void DayOutsideTheWeekGivesMondayToThursday_TooFewArgumentsRegisterNothing()
        {
            // For day 9 only the range Monday to Thursday is pinned, not one exact day.
            Config("CREATE", Time, "9", "-search A");
            Assert.Contains(Select("TVSUUpdateTask", "//t:DaysOfWeek").FirstChild.LocalName,
                new[] { "Monday", "Tuesday", "Wednesday", "Thursday" });

            // DELETE clears the store first. The later two calls lack arguments (CREATE with only
            // a time, UPDATE with four), and the store must stay free of task files.
            Config("DELETE");
            Config("CREATE", Time);
            Config("UPDATE", Time, "5", "1");
            Assert.Empty(Directory.GetFiles(box.PathIn("store"), "*.xml"));
        }

        [Fact]
        public void C2_UpdateUsesMonthlyTemplateForFrequencyOneElseWeekly()
        {
            // Frequency 1 selects the monthly template, and day 15 goes into DaysOfMonth. UPDATE
            // also registers the UserLogOn task.
            Config("UPDATE", Time, "15", "1", "-search R");
            Assert.Equal("15", Select("TVSUUpdateTask", "//t:ScheduleByMonth/t:DaysOfMonth/t:Day").InnerText);
            Assert.Equal(Time, Select("TVSUUpdateTask", "//t:CalendarTrigger/t:StartBoundary").InnerText);
            Assert.Equal("-search R", Select("TVSUUpdateTask", "//t:Exec/t:Arguments").InnerText);
            Assert.True(File.Exists(TaskFile("TVSUUpdateTask_UserLogOn")));

            // Frequency 2 rewrites the same task with the weekly template. The null check on
            // ScheduleByMonth shows the file is replaced, not merged.
            Config("UPDATE", Time, "2", "2", "-search C");
            Assert.Null(Select("TVSUUpdateTask", "//t:ScheduleByMonth"));
            Assert.Equal("Tuesday", Select("TVSUUpdateTask", "//t:DaysOfWeek").FirstChild.LocalName);
            Assert.Equal("-search C", Select("TVSUUpdateTask", "//t:Exec/t:Arguments").InnerText);
        }

        [Fact]
        public void C3_CreateLoginTaskRunsConfigScheduledTaskItself()
        {
            // Lower case here and upper case in the next test, so command names are matched
            // regardless of case.
            Config("createlogintask");
            Assert.Equal("\"" + box.InstallDir + "ConfigScheduledTask.exe\"", Select("TVSUUpdateTask_Login", "//t:Exec/t:Command").InnerText);
            Assert.Equal("enabled", State("TVSUUpdateTask_Login"));
        }

        [Fact]
        public void C4_DeleteLoginTaskStartsTrustedShimAndDeletesTask()
        {
            // Signing adds the test certificate to this sandbox's trust store, which is what lets
            // the shim count as trusted.
            box.SignTrusted(box.InstallDir + "tvsuShim.exe");
            Config("CREATELOGINTASK");
            Config("DELETELOGINTASK");
            // The shim may still be running after Config returns, so this polls up to 100 times at
            // 100 ms (about 10 s) for its log.
            for (int i = 0; i < 100 && !File.Exists(ShimLog); i++) Thread.Sleep(100);
            Assert.Equal("/CM -search C -action INSTALL -includerebootpackages 1,3,4,5 -noicon -noreboot -nolicense -defaultupdate -schtask",
                File.ReadAllText(ShimLog).Trim());
            Assert.False(File.Exists(TaskFile("TVSUUpdateTask_Login")));
        }

        [Fact]
        public void UnsignedOrAlteredShimNeverStarts_LoginTaskStillDeleted()
        {
            string shim = box.InstallDir + "tvsuShim.exe";
            // The first pass runs with the shim as installed, unsigned.
            DeleteLoginTaskWithoutShim();
            box.SignTrusted(shim);
            byte[] bytes = File.ReadAllBytes(shim);
            // "DOS mode" becomes "dOS mode": the shim still runs but no longer matches its signature.
            bytes[System.Text.Encoding.ASCII.GetString(bytes).IndexOf("DOS mode")] ^= 0x20;
            // The altered bytes are written back after signing, so the second pass runs with a
            // broken signature.
            File.WriteAllBytes(shim, bytes);
            DeleteLoginTaskWithoutShim();
        }

        private void DeleteLoginTaskWithoutShim()
        {
            Config("CREATELOGINTASK");
            Config("DELETELOGINTASK");
            // The log's absence cannot be polled for, so this waits a fixed 1.5 s. It only shows
            // the shim did not start within that time.
            Thread.Sleep(1500);
            Assert.False(File.Exists(ShimLog));
            Assert.False(File.Exists(TaskFile("TVSUUpdateTask_Login")));
        }

        [Fact]
        public void C5_DeleteRemovesAllFourTasks()
        {
            Config("CREATE", Time, "1", "-search A");
            Config("CREATELOGINTASK");
            // Copying the main task under the _Weekly name makes a fourth task present for DELETE
            // to remove.
            File.Copy(TaskFile("TVSUUpdateTask"), TaskFile("TVSUUpdateTask_Weekly"));
            Config("DELETE");
            // No file pattern is given, so .state files must be gone too.
            Assert.Empty(Directory.GetFiles(box.PathIn("store")));
        }

        [Fact]
        public void C6_DisableAndEnableChangeTheMainTaskOnly()
        {
            Config("CREATE", Time, "1", "-search A");
            // Only the main task's state changes; UserLogOn stays enabled.
            Config("DISABLE");
            Assert.Equal("disabled", State("TVSUUpdateTask"));
            Assert.Equal("enabled", State("TVSUUpdateTask_UserLogOn"));
            Config("ENABLE");
            Assert.Equal("enabled", State("TVSUUpdateTask"));
        }
    }
}
