/*
 * Holds one server reply: its status, an error message and the raw payload text.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class APIResponseModel
    {
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
        public string Data { get; set; }

    }
}
