/*
 * Stores one project allocation as a SQLite row: project plan dates, type, currency and
 * billability, task group and task ids, plus an optional allocation window; OptDatabaseService
 * creates its table.
 */
using SQLite;
using System;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class AllocatedProject
    {
        /// <summary>
        /// Keyed by AllocationRecordId, so the same project RecordId can appear in several
        /// allocation rows.
        /// </summary>
        [PrimaryKey]
        public long AllocationRecordId { get; set; }
        public long RecordId { get; set; }
        public string ProjectName { get; set; }
        public DateTime ProjectPlanEnd { get; set; }
        public string ProjectType { get; set; }
        public DateTime ProjectPlanStart { get; set; }
        public string TimeEntryTaskGroup { get; set; }
        public string Currency { get; set; }
        public string Billability { get; set; }
        public DateTime? AllocationStartDate { get; set; }
        public DateTime? AllocationEndDate { get; set; }
        public long? TririgaId { get; set; }
        public long? WorkTaskId { get; set; }
        /// <summary>
        /// Read by GetAllocatedProjectMaxUpdatedDate to find this table's latest change.
        /// </summary>
        public DateTime LastModifiedDate { get; set; }
        public string TaskName { get; set; }
    }
}
