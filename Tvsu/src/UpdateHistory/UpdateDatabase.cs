/*
 * Keeps the update history in an SQLite file, one row per update id. The constructor creates the
 * table when it is missing. Insert adds a row only for a new id, Update rewrites every column of
 * the row with the given id, and LoadHistoryTable runs a caller's query into a DataTable. Each
 * call opens and closes its own connection.
 */
using System.Data;
using System.Data.SQLite;

namespace Tvsu.UpdateHistory
{
    /// <summary>One row of the update history.</summary>
    public class UpdateHistory
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string Severity { get; set; }
        /// <summary>
        /// The property name is used as it is spelled; Execute binds it to the additionalinfo
        /// column.
        /// </summary>
        public string AddtionalInfo { get; set; }
        public string InstallDate { get; set; }
    }

    /// <summary>The update history in an SQLite file: one row an update id.</summary>
    public class UpdateDatabase
    {
        private readonly string connectionString;

        public UpdateDatabase(string file)
        {
            connectionString = "Data Source=" + file;
            // A null row leaves the statement without parameters. "if not exists" makes opening an
            // existing file harmless.
            Execute("create table if not exists updatehistory (id text primary key, title text, status text, additionalinfo text, version text, severity text, installdate text)", null);
        }

        /// <summary>Adds the row; false when a row with its id is there already.</summary>
        public bool Insert(UpdateHistory history)
        {
            // With "insert or ignore", a duplicate id changes no row, so ExecuteNonQuery gives 0
            // instead of 1 and no exception is raised.
            return Execute("insert or ignore into updatehistory (id, title, status, additionalinfo, version, severity, installdate) values (@id, @title, @status, @additionalinfo, @version, @severity, @installdate)", history) == 1;
        }

        public void Update(UpdateHistory history)
        {
            // An id that has no row updates nothing, and the call does not report it.
            Execute("update updatehistory set title = @title, status = @status, additionalinfo = @additionalinfo, version = @version, severity = @severity, installdate = @installdate where id = @id", history);
        }

        /// <summary>
        /// The sql text runs as given, with no parameters. Fill opens and closes the connection
        /// itself.
        /// </summary>
        public DataTable LoadHistoryTable(string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, connection))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        private int Execute(string sql, UpdateHistory history)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // All seven parameters are bound whenever a row is given, under the names the SQL
                // text uses.
                if (history != null)
                {
                    command.Parameters.AddWithValue("@id", history.Id);
                    command.Parameters.AddWithValue("@title", history.Title);
                    command.Parameters.AddWithValue("@status", history.Status);
                    command.Parameters.AddWithValue("@additionalinfo", history.AddtionalInfo);
                    command.Parameters.AddWithValue("@version", history.Version);
                    command.Parameters.AddWithValue("@severity", history.Severity);
                    command.Parameters.AddWithValue("@installdate", history.InstallDate);
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
