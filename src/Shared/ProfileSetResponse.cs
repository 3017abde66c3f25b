/*
 * Holds a Success flag, an Error message and a Url together.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class ProfileSetResponse
    {
        public string Url { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
