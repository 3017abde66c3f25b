/*
 * Same shape as GroupTask: a SQLite list row keyed by ListId with a ParentListId link.
 */
using SQLite;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class TaskType
    {
        [PrimaryKey]
        public long ListId { get; set; }
        public long ParentListId { get; set; }
        public string ListValue { get; set; }
    }
}
