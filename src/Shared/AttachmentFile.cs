/*
 * Carries a file's raw bytes with its name, extension and people record id.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class AttachmentFile
    {
        public byte[] File { get; set; }
        public string Extension { get; set; }
        public string Name { get; set; }
        public long PeoplerecordId { get; set; }
    }
}
