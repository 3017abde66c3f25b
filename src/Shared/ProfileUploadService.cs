/*
 * Uploads a profile image over SFTP, then downloads the same remote file into the app's personal
 * folder and points the logged-in user's ProfileUrl at that local copy. The remote and local names
 * are both the user name followed by '_Profile.png', so each upload replaces the user's previous
 * image. An upload failure returns null. Download failures are swallowed and leave ProfileUrl
 * unchanged.
 */
using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    class ProfileUploadService : IProfileUploadService, IDisposable
    {
        public string _devicePlatform = string.Empty;

        public ProfileSetResponse UploadProfileImage(byte[] myByteArray)
        {
            try
            {
                ProfileSetResponse _profileSetResponse = new ProfileSetResponse();
                _profileSetResponse.Success = false;

                var _fileDetails = new AttachmentFile();
                _fileDetails.File = myByteArray;
                // Example: user name u1 gives the file name u1_Profile.png, written to
                // FTP_FOLDER_NAME followed by that name.
                _fileDetails.Name = App.UserDetails.User.UserName + "_Profile.png";
                _fileDetails.PeoplerecordId = App.UserDetails.User.RecordId;

                var sftp = new SftpClient(Constants.FTP_FTPUrl, Constants.FTP_UserName, Constants.FTP_Password);
                sftp.Connect();
                sftp.WriteAllBytes(Constants.FTP_FOLDER_NAME + _fileDetails.Name, _fileDetails.File);

                // downloadFile catches its own errors, so Success becomes true even when the local
                // copy could not be made.
                downloadFile();

                _profileSetResponse.Success = true;
                sftp.Dispose();
                return _profileSetResponse;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "UploadProfileImage");
                // A failure returns null rather than a response with Success set to false.
                return null;
            }
        }
        public void downloadFile()
        {
            string host = Constants.FTP_FTPUrl;
            string username = Constants.FTP_UserName;
            string password = Constants.FTP_Password;
            var remotePath = string.Format(Constants.FTP_FOLDER_NAME + App.UserDetails.User.UserName + "_Profile.png");

            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), App.UserDetails.User.UserName + "_Profile.png");

            _devicePlatform = "Android";

            using (SftpClient sftp = new SftpClient(host, username, password))
            {
                try
                {
                    sftp.Connect();

                    // FileMode.Create truncates any earlier local copy before the download writes
                    // into it.
                    using (FileStream fileStream = new FileStream(localPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        sftp.DownloadFile(remotePath, fileStream);
                    }

                    // ProfileUrl is updated only after the download finishes without an exception.
                    if (_devicePlatform == "iOS")
                        App.UserDetails.User.ProfileUrl = localPath;
                    else if (_devicePlatform == "Android")
                        App.UserDetails.User.ProfileUrl = localPath;

                    sftp.Disconnect();
                }
                catch (Exception er)
                {

                }
            }
        }
        public void Dispose()
        {

        }
    }
}
