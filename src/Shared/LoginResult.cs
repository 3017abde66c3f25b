/*
 * Wraps a UserDetails object; App.UserDetails holds one statically.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class LoginResult
    {
        public UserDetails User { get; set; }
    }
}
