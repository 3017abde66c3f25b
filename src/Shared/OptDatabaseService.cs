/*
 * Wraps one SQLite connection to optimize.db3 as a process-wide singleton that caches task lists,
 * projects, allocations and time entries locally. The static instance opens the file and creates
 * the tables when the type is first used; callers then reach it through DefaultService. After
 * setup, every query and write runs under one static lock, so calls from different threads are
 * serialized. Errors do not propagate: reads return an empty list or a fallback date, writes
 * report through GenericMethods.SendCrashedMail and, where they return bool, return false.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class OptDatabaseService : IDisposable
    {
        string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "optimize.db3");
        /// <summary>
        /// Built by the static initializer; the private constructor keeps it the only instance.
        /// </summary>
        private static OptDatabaseService optDatabaseServiceInstance = new OptDatabaseService();
        public static OptDatabaseService DefaultService
        {
            get
            {
                return optDatabaseServiceInstance;
            }
        }
        /// <summary>
        /// Static, so all calls share this one lock no matter which thread makes them.
        /// </summary>
        static object locker = new object();
        public SQLiteConnection db;
        private OptDatabaseService()
        {
            try
            {
                if (db == null)
                {
                    // The second argument makes sqlite-net store DateTime values as tick counts,
                    // which is how LastModifiedDate columns are written.
                    db = new SQLiteConnection(dbPath, true);
                    // The tables must exist before any query or insert against them.
                    InitializeDBStore();
                }
            }
            catch (Exception ex)
            {
                // If opening fails, db stays null and each later call ends in its own catch block.
                GenericMethods.SendCrashedMail(ex,"OptDatabaseService default constructor");
            }
        }
        /// <summary>
        /// CreateTable adds a missing table and any missing columns, so running it on an existing
        /// file keeps the stored rows.
        /// </summary>
        public void InitializeDBStore()
        {
            try
            {
                db.CreateTable<GroupTask>();
                db.CreateTable<TaskType>();
                db.CreateTable<Project>();
                db.CreateTable<AllocatedProject>();
                db.CreateTable<TimeEntry>();
                db.CreateTable<DeletedTimeEntry>();
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "InitializeDBStore");
            }
        }
        /// <summary>
        /// Runs raw SQL and maps result columns to T by name; any error, including a bad query,
        /// yields an empty list with no crash report, so an empty result can mean no rows or a
        /// failure.
        /// </summary>
        public List<T> PullFromLocalDBWithQuery<T>(string query, params object[] args) where T : new()
        {
            try
            {
                lock (locker)
                {
                    return db.Query<T>(query, args);
                }
            }
            catch (Exception)
            {
                return new List<T>();
            }
        }
        public DateTime GetCommonProjectMaxUpdatedDate()
        {
            try
            {
                lock (locker)
                {
                    // Max runs over the rows on the client; with no rows it throws, so the catch
                    // returns Constants.MinDate for an empty table as well as for an error.
                    return db.Table<Project>().Select(i => i).Max(x=>x.LastModifiedDate);
                }
            }
            catch (Exception)
            {
                return Constants.MinDate;
            }
        }
        public DateTime GetTimeEntryMaxUpdatedDate()
        {
            try
            {
                lock (locker)
                {
                    return db.Table<TimeEntry>().Select(i => i).Max(x => x.LastModifiedDate);
                }
            }
            catch (Exception)
            {
                // Unlike the project query, an empty table or an error here falls back to
                // Constants.SyncDate.
                return Constants.SyncDate;
            }
        }
        public DateTime GetDeletedTimeEntryMaxUpdatedDate()
        {
            try
            {
                lock (locker)
                {
                    return db.Table<DeletedTimeEntry>().Select(i => i).Max(x => x.LastModifiedDate);
                }
            }
            catch (Exception)
            {
                return Constants.SyncDate;
            }
        }
        public DateTime GetAllocatedProjectMaxUpdatedDate()
        {
            try
            {
                lock (locker)
                {
                    return db.Table<AllocatedProject>().Select(i => i).Max(x => x.LastModifiedDate);
                }
            }
            catch (Exception)
            {
                return Constants.SyncDate;
            }
        }
        public bool InsertDataInDB(TimeEntry data)
        {
            try
            {
                lock (locker)
                {
                    // An entry already stored under the same RecordId is left unchanged and the
                    // method still returns true, so true means the entry is present, not that it
                    // was added.
                    var entry = db.Table<TimeEntry>().Where(i => i.RecordId == data.RecordId)?.FirstOrDefault();
                    if(entry == null)
                        db.Insert(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "InsertUpdateDataInDB");
                return false;
            }
        }
        public bool InsertUpdateDataInDB(object data)
        {
            try
            {
                lock (locker)
                {
                    // InsertOrReplace picks the table from data's runtime type and overwrites any
                    // row with the same primary key.
                    db.InsertOrReplace(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "InsertUpdateDataInDB");
                return false;
            }
        }
        public void FindDeleteInsertDataInDB(TimeEntry data, long serverRecordId, long OfflineRecordId)
        {
            try
            {
                lock (locker)
                {
                    // Example: with OfflineRecordId 7 and serverRecordId 1234, the row keyed 7 is
                    // removed and the same entry is written under key 1234.
                    data.RecordId = OfflineRecordId;
                    // Delete matches on the primary key, so the key must be set to the offline id
                    // first; deleting after the reassignment would miss the old row and leave it
                    // in place.
                    db.Delete(data);
                    data.RecordId = serverRecordId;
                    // data keeps serverRecordId afterwards, so the caller's object now carries the
                    // server key.
                    db.InsertOrReplace(data);
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "InsertUpdateDataInDB");
            }
        }
        public bool DeleteDataInDB(object data)
        {
            try
            {
                lock (locker)
                {
                    // Removes the row matching the primary key of data's runtime type.
                    db.Delete(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeleteDBDataAsync");
                return false;
            }
        }
        public bool DeleteDataByPrimaryKeyInDB<T>(object id)where T : class
        {
            try
            {
                lock (locker)
                {
                    // id must fit the primary key type of T, such as long for GroupTask or long?
                    // for TimeEntry.
                    db.Delete<T>(id);
                    return true;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeleteDataByPrimaryKeyInDB");
                return false;
            }
        }
        public bool DeleteAllTableDB<T>() where T : class
        {
            try
            {
                lock (locker)
                {
                    // Empties every row of T's table but keeps the table itself.
                    db.DeleteAll<T>();
                    return true;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeleteDataByPrimaryKeyInDB");
                return false;
            }
        }
        public void Dispose()
        {
            try
            {
                // Only suppresses finalization; db stays open, so DefaultService keeps working
                // after Dispose.
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
