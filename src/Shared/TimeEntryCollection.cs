/*
 * A plain data holder for one group of time entries: string labels and ids, a decimal total and an
 * integer flag, plus the entries themselves in an ObservableCollection, which raises change events
 * when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class TimeEntryCollection
    {
        public string Title
        {
            get;
            set;
        }
        public string Hours
        {
            get;
            set;
        }
        public string ProjectType { get; set; }
        public string Task { get; set; }
        public string TaskGroup { get; set; }
        public string Comments { get; set; }
        public string CellId { get; set; }
        public string HeaderId { get; set; }
        public decimal TotalHours { get; set; }
        public int ItemFlag { get; set; }
        public string SystemManaged { get; set; }
        public ObservableCollection<TimeEntry> TimeEntryList
        {
            get; set;
        }
    }

    
}
