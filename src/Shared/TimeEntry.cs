/*
 * Defines the locally stored time entry and a parallel type whose members share its names but
 * mostly hold text. TimeEntry is a SQLite row keyed by a nullable RecordId; OptDatabaseService
 * inserts it, reads its latest LastModifiedDate and moves it from an offline key to a server key.
 * TrirrigaTimeEntry keeps every value as a string except IsOfflineSync and IsActive, so its values
 * must be parsed before they fit a TimeEntry.
 */
using SQLite;
using System;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    /// <summary>
    /// Local copy of a time entry. RecordId is the primary key, so an entry made offline needs a
    /// temporary id until the server assigns one (see FindDeleteInsertDataInDB).
    /// </summary>
    public class TimeEntry
    {
        [PrimaryKey]
        public long? RecordId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectType { get; set; }
        public string SystemManagedTimeEntry { get; set; }
        public string TimeEntryTaskGroup { get; set; }
        public string Comment { get; set; }
        public float? Hours { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public long? WorkTaskRecordId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string ResourceType { get; set; }
        public DateTime Date { get; set; }
        public long PeopleRecordId { get; set; }
        public long? TririgaId { get; set; }
        public string TaskType { get; set; }
        public long ProjectRecordId { get; set; }
        public string Currency { get; set; }
        public string Billability { get; set; }
        public string WeekEndTimeEntryFlag { get; set; }
        /// <summary>
        /// Nullable, unlike LastModifiedDate, so an entry can be stored without a mobile update
        /// time.
        /// </summary>
        public DateTime? MobileRecordUpdateDate { get; set; }
        public bool IsOfflineSync { get; set; }
        public bool IsActive { get; set; }
        public string MobileRecordId { get; set; }
        /// <summary>
        /// A flag on the row itself, separate from the DeletedTimeEntry table that records
        /// RecordIds with their change time.
        /// </summary>
        public bool Deleted { get; set; }
    }
    /// <summary>
    /// All-string counterpart of TimeEntry with the same member names; hours, dates and ids arrive
    /// as text, and Deleted is a string rather than a bool.
    /// </summary>
    public class TrirrigaTimeEntry
    {
        public string RecordId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectType { get; set; }
        public string SystemManagedTimeEntry { get; set; }
        public string TimeEntryTaskGroup { get; set; }
        public string Comment { get; set; }
        public string Hours { get; set; }
        public string LastModifiedDate { get; set; }
        public string WorkTaskRecordId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string ResourceType { get; set; }
        public string Date { get; set; }
        public string PeopleRecordId { get; set; }
        public string TririgaId { get; set; }
        public string TaskType { get; set; }
        public string ProjectRecordId { get; set; }
        public string Currency { get; set; }
        public string Billability { get; set; }
        public string WeekEndTimeEntryFlag { get; set; }
        public string MobileRecordUpdateDate { get; set; }
        public bool IsOfflineSync { get; set; }
        public bool IsActive { get; set; }
        public string MobileRecordId { get; set; }
        public string Deleted { get; set; }
    }
}
