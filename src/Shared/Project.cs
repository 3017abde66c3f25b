/*
 * Cached project row for a work task, stored in SQLite and also serialized with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class Project
    {
        public long RecordId { get; set; }
        public string ProjectName { get; set; }
        public DateTime ProjectPlanEnd { get; set; }
        public DateTime ProjectPlanStart { get; set; }
        public string TimeEntryTaskGroup { get; set; }
        public string Currency { get; set; }
        public string Billability { get; set; }
        public string ProjectManager { get; set; }
        public string Description { get; set; }
        public long? TririgaId { get; set; }
        /// <summary>
        /// The key is WorkTaskId, not RecordId, so one project RecordId can fill several rows, one
        /// per work task.
        /// </summary>
        [PrimaryKey]
        public long? WorkTaskId { get; set; }
        public string TaskName { get; set; }
        public DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// JsonIgnore only keeps CellId out of JSON; SQLite still stores it as a column.
        /// </summary>
        [JsonIgnore]
        public int CellId { get; set; }
    }
}
