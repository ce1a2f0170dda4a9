/*
 * Checks that the update history manager keeps one row per update id in the session's history
 * database, and that a later save replaces the status and extra info. It also checks that
 * exporting writes both a delimited text line and a WMI text record. A second test shows that the
 * installdate column follows the install date stored in the engine database.
 */
using System.Data;
using System.IO;
using System.Linq;
using Tests.Support;
using Tvsu.Beans;
using Tvsu.UpdateHistory;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class UpdateHistoryTests
    {
        [Fact]
        public void T10_SaveInsertsThenUpdates_ExportWritesTextAndWmi()
        {
            Update update = Repository.Package(TvsuProcess.Dir, "t10", "<Severity type=\"Critical\"/>");
            UpdateHistoryManager manager = new UpdateHistoryManager();
            // The second save uses the same id, so it must change the existing row instead of
            // adding one, which the row count of one checks.
            manager.SaveUpdateHistory(update, "Applicable");
            manager.SaveUpdateHistory(update, "InstallFailed", "rc=5");

            DataTable table = new UpdateDatabase(Path.Combine(Repository.Session, "update_history.db")).LoadHistoryTable("select * from updatehistory where id = 't10'");
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal("InstallFailed", table.Rows[0]["status"]);
            Assert.Equal("rc=5", table.Rows[0]["additionalinfo"]);
            Assert.Equal("Critical", table.Rows[0]["severity"]);

            manager.ExportUpdateHistoryToWmi();
            string text = File.ReadAllLines(Path.Combine(Repository.Session, "update_history.txt")).Single(l => l.StartsWith("t10 "));
            // Fields are joined with " %-% ", and the line ends with the separator, so an empty
            // field follows the severity.
            Assert.Equal("t10 %-% Title of t10 %-% InstallFailed %-% rc=5 %-% 1.0.0.0 %-% Critical %-% ", text);
            Assert.Contains("Id=t10; Title=Title of t10; Status=InstallFailed; AdditionalInfo=rc=5", File.ReadAllText(Path.Combine(TvsuProcess.Dir, "wmi.txt")));
        }

        [Fact]
        public void InstallDateComesFromTheUpdateRecords()
        {
            Update update = Repository.Package(TvsuProcess.Dir, "t10dated", "");
            update.InstallDate = new System.DateTime(2026, 1, 2, 3, 4, 5).Ticks;
            // The date is stored through the engine database before the save, and the assertion
            // below expects the history row to carry that stored value.
            global::Tvsu.Engine.DataBase.Instance.ChangeInstallDate(update);
            new UpdateHistoryManager().SaveUpdateHistory(update, "InstallSuccess");
            DataTable table = new UpdateDatabase(Path.Combine(Repository.Session, "update_history.db")).LoadHistoryTable("select * from updatehistory where id = 't10dated'");
            // The column holds the DateTime's default string form, so the expected value is built
            // with ToString on the same DateTime.
            Assert.Equal(new System.DateTime(2026, 1, 2, 3, 4, 5).ToString(), table.Rows[0]["installdate"]);
        }
    }
}
