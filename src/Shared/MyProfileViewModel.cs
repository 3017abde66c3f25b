/*
 * Holds the signed-in user's profile for binding and handles sign-out. GetMyProfileData copies
 * fields from App.UserDetails.User into the bindable properties. LogoutCommand calls the server's
 * logout endpoint and, only when the status is "Success", runs ClearUserSpecificDBCommand to empty
 * the local time-entry, allocated-project and deleted-time-entry tables. Cleanup blanks every
 * property. Each command is created on first access and reused afterwards, and failures inside the
 * commands and Cleanup are reported through GenericMethods.SendCrashedMail rather than thrown.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZenneTia.TordaBex.Optimize.Shared;
using System;
using System.Linq;
using System.Text;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class MyProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bindable properties; each setter goes through Set, which raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        private string userName, email, phoneNumber, passwordExpirationDate, newPassword, confirmPassword, firstName, lastName;
        private RelayCommand getMyProfileData,  clearUserSpecificDBCommand;
        /// <summary>
        /// Holds the latest logout result and is overwritten on every LogoutCommand call.
        /// </summary>
        APIResponseModel response = null;

        public string UserName
        {
            get { return userName; }
            set { Set(ref userName, value); }
        }
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { Set(ref phoneNumber, value); }
        }
        public string Email
        {
            get { return email; }
            set { Set(ref email, value); }
        }
        public string PasswordExpirationDate
        {
            get { return passwordExpirationDate; }
            set { Set(ref passwordExpirationDate, value); }
        }
        public string NewPassword
        {
            get { return newPassword; }
            set { Set(ref newPassword, value); }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { Set(ref confirmPassword, value); }
        }
        public string FirstName
        {
            get { return firstName; }
            set { Set(ref firstName, value); }
        }
        public string LastName
        {
            get { return lastName; }
            set { Set(ref lastName, value); }
        }

        public MyProfileViewModel()
        {
        }

        public RelayCommand GetMyProfileData
        {
            get
            {
                // The ?? assignment builds the command once and returns the same instance on later
                // reads, so every caller and binding shares one command.
                return getMyProfileData ?? (getMyProfileData = new RelayCommand(() =>
                {
                    try
                    {
                        UserName = App.UserDetails.User.UserName;
                        Email = App.UserDetails.User.Email;
                        // A null, empty or whitespace-only expiration date is shown as an empty
                        // string.
                        if (!string.IsNullOrWhiteSpace(App.UserDetails.User.PasswordExpirationDate))
                        {
                            PasswordExpirationDate = App.UserDetails.User.PasswordExpirationDate;
                        }
                        else
                            PasswordExpirationDate = "";

                        // FirstName receives the full display name: first "Ann" and last "Lee"
                        // become "Ann Lee", and two nulls give a single space. LastName is not set
                        // here.
                        PhoneNumber = App.UserDetails.User.Mobile; FirstName = App.UserDetails.User.FirstName + " " + App.UserDetails.User.LastName;
                    }
                    catch (System.Exception ex)
                    {
                        GenericMethods.SendCrashedMail(ex, "GetMyProfileData");
                    }
                }));
            }
        }
        
        public APIResponseModel LogoutCommand()
        {
            try
            {
                StringBuilder postdata = new StringBuilder();
                postdata.Append(Constants.Trirriga_API_URL);
                postdata.Append("logoutuser");
                postdata.Append("&userRecordId=");
                postdata.Append(App.UserDetails.User.RecordId);
                response = GenericMethods.PostResponseToServer(postdata.ToString(), "", OptimizeEnums.HttpVerb.GET, true);
                // Local data is cleared only after the server confirms the logout, so an
                // unsuccessful call leaves the stored entries in place.
                if (response.Status == "Success")
                {
                    ClearUserSpecificDBCommand.Execute(null);
                }
                else  //if failed to logout or timeout occurs
                {
                    // Any non-success status, whatever error text it carried, is returned to the
                    // caller with this same timeout message.
                    response = new APIResponseModel { Status = "Failed", ErrorMessage = "Request timed out. Try again" };
                }
                return response;
            }
            catch (Exception)
            {
                // Exceptions, such as a null response or missing user details, end in the same
                // failure object as an unsuccessful status.
                return new APIResponseModel { Status = "Failed", ErrorMessage = "Request timed out. Try again" };
            }

        }

        public RelayCommand ClearUserSpecificDBCommand
        {
            get
            {
                return clearUserSpecificDBCommand ?? (clearUserSpecificDBCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // The deletions run in this order inside one try, so if one throws, the
                        // tables after it are left as they are.
                        OptDatabaseService.DefaultService.DeleteAllTableDB<TimeEntry>();
                        OptDatabaseService.DefaultService.DeleteAllTableDB<AllocatedProject>();
                        OptDatabaseService.DefaultService.DeleteAllTableDB<DeletedTimeEntry>();
                    }
                    catch (System.Exception ex)
                    {
                        GenericMethods.SendCrashedMail(ex, "ClearUserSpecificDBCommand");
                    }
                }));
            }
        }
        public override void Cleanup()
        {
            try
            {
                // The base call runs first; each property is then set to empty, which raises
                // change notifications so bound views clear as well.
                base.Cleanup();
                UserName = string.Empty;
                PhoneNumber = string.Empty;
                Email = string.Empty;
                PasswordExpirationDate = string.Empty;
                NewPassword = string.Empty;
                ConfirmPassword = string.Empty;
                FirstName = string.Empty;
                LastName = string.Empty;
            }
            catch (System.Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "Cleanup");
            }
        }
    }
}
