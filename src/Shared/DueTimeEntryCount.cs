/*
 * Holds a single string Data value; App.DueEntryCount keeps one instance.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class DueTimeEntryCount
    {
        public string Data { get; set; }
    }
}
