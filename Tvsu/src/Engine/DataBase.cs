using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tvsu.Beans;
using Tvsu.Engine.DATABASE;
using Tvsu.Environment;
using Tvsu.Util;

namespace Tvsu.Engine
{
    /// <summary>
    /// The updates the program knows and one record each (status, install and deferred dates),
    /// kept in UpdateDataBase.xml in the session folder. Changing a record changes the update too.
    /// </summary>
    public class DataBase
    {
        /// <summary>Deferred updates are kept this many days.</summary>
        private const int DEFER_DAYS = 30;

        private static DataBase instance;

        private List<UpdateRecord> records = new List<UpdateRecord>();
        private readonly Dictionary<string, Update> updates = new Dictionary<string, Update>();

        private DataBase()
        {
            LoadUpdateData();
        }

        public static DataBase Instance
        {
            get { return instance ?? (instance = new DataBase()); }
        }

        private static string File
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "UpdateDataBase.xml"); }
        }

        /// <summary>The record of the update; a new one, from the update, when it has none.</summary>
        public UpdateRecord GetUpdate(Update update)
        {
            UpdateRecord record = records.FirstOrDefault(r => r.Id == update.Id);
            if (record == null)
            {
                record = new UpdateRecord { Id = update.Id, Status = update.Status, InstallDate = update.InstallDate, DeferredDate = update.DeferredDate };
                records.Add(record);
            }
            return record;
        }

        public void ChangeStatus(Update update, UpdateStatus status)
        {
            update.Status = status;
            GetUpdate(update).Status = status;
            if (status == UpdateStatus.DEFERRED)
            {
                GetUpdate(update).DeferredDate = update.DeferredDate;
            }
            Save();
        }

        public void ChangeInstallDate(Update update)
        {
            GetUpdate(update).InstallDate = update.InstallDate;
            Save();
        }

        /// <summary>The known updates whose record has the status.</summary>
        public IList GetUpdateWithStatus(UpdateStatus status)
        {
            return new ArrayList(updates.Values.Where(u => GetUpdate(u).Status == status).ToList());
        }

        /// <summary>Reads the records again, and the updates of the last search from the session folder.</summary>
        public void LoadUpdateData()
        {
            records = System.IO.File.Exists(File) ? Serializer.Deserialize<List<UpdateRecord>>(System.IO.File.ReadAllText(File)) : new List<UpdateRecord>();
            Dictionary<string, Update> found = new Dictionary<string, Update>();
            Dictionary<Update, string> files = new Dictionary<Update, string>();
            SecondaryDataBase.Instance.GetDataBase(ref found, ref files);
            updates.Clear();
            ReloadUpdates(found.Values.ToArray());
        }

        /// <summary>
        /// Takes these updates as known ones: an update with a record gets its status and dates, a
        /// new one gets a record.
        /// </summary>
        public void ReloadUpdates(Update[] updateArray)
        {
            foreach (Update update in updateArray)
            {
                bool known = records.Any(r => r.Id == update.Id);
                UpdateRecord record = GetUpdate(update);
                if (known)
                {
                    update.Status = record.Status;
                    update.InstallDate = record.InstallDate;
                    update.DeferredDate = record.DeferredDate;
                }
                updates[update.Id] = update;
            }
            Save();
        }

        /// <summary>Drops the updates left pending when an install stopped; the next search brings them back.</summary>
        public void DeletePauseUpdates()
        {
            Delete(r => r.Status == UpdateStatus.INSTALL_PENDING);
        }

        /// <summary>
        /// Drops the records of updates that the last search no longer offers, and of updates
        /// deferred more than DEFER_DAYS ago.
        /// </summary>
        public void DeleteExpiredAndNotSupportedUpdates()
        {
            Dictionary<string, Update> found = new Dictionary<string, Update>();
            Dictionary<Update, string> files = new Dictionary<Update, string>();
            SecondaryDataBase.Instance.GetDataBase(ref found, ref files);
            long expired = DateTime.Now.AddDays(-DEFER_DAYS).Ticks;
            Delete(r => !found.ContainsKey(r.Id) || (r.Status == UpdateStatus.DEFERRED && r.DeferredDate < expired));
        }

        public void ShutDownDataBase()
        {
            Save();
            instance = null;
        }

        private void Delete(Func<UpdateRecord, bool> which)
        {
            foreach (UpdateRecord record in records.Where(which).ToList())
            {
                records.Remove(record);
                updates.Remove(record.Id);
            }
            Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, Serializer.Serialize(records));
        }
    }
}
