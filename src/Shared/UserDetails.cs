/*
 * Plain record of a user: names, contact details, profile id and URL, password fields and a due
 * time entry count, reached through LoginResult.User.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class UserDetails
    {
        public long RecordId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string PasswordExpirationDate { get; set; }
        public long ProfileRecordID { get; set; }
        public string Password { get; set; }
        public string ProfileUrl { get; set; }
        public int DueTimeEntryCount { get; set; }
    }
}
