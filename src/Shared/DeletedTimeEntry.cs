/*
 * SQLite row pairing a time entry RecordId with a change time, read by
 * GetDeletedTimeEntryMaxUpdatedDate.
 */
using SQLite;
using System;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class DeletedTimeEntry
    {
        [PrimaryKey]
        public int ID { get; set; }
        public long? RecordId { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }
}
