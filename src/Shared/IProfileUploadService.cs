namespace ZenneTia.TordaBex.Optimize.Shared
{
    /// <summary>
    /// Uploads the user's profile picture; null when the upload fails.
    /// </summary>
    public interface IProfileUploadService
    {
        ProfileSetResponse UploadProfileImage(byte[] myByteArray);
    }
}
