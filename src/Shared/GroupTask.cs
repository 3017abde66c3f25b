/*
 * SQLite list row keyed by ListId, with its value and parent list id.
 */
using SQLite;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class GroupTask
    {
        [PrimaryKey]
        public long ListId { get; set; }
        public long ParentListId { get; set; }
        public string ListValue { get; set; }
    }
}
