/*
 * Keeps the app's shared strings in one place: server and file-transfer settings, action names
 * appended to the action URL, page titles, user messages, date patterns and local SQLite queries.
 * Most members are compile-time constants. The server URL, the SFTP settings and SyncDate are
 * computed once, when the class is first used, so changing the environment afterwards has no
 * effect on a running process.
 */
using System;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class Constants
    {
        public const string Local_DB_Filename = "optimize.db3";
        /// <summary>
        /// Evaluated once at type initialisation: midnight on day 1 of the month two months before
        /// the current one, so for any day in month M it is the first of month M-2. It does not
        /// move forward if the process keeps running into a new month.
        /// </summary>
        public static DateTime SyncDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-2);
        /// <summary>
        /// Sent as the date parameter for the group task and task type downloads, so those requests
        /// always ask for every row instead of only the changes since a saved date.
        /// </summary>
        public static DateTime MinDate = DateTime.MinValue;
        /// <summary>
        /// Used with the invariant culture, whose date separator is '/', to write dates into
        /// request URLs; for example, MinDate formats as 01/01/0001 00:00:00.
        /// </summary>
        public static string Sync_Date_Format = "MM/dd/yyyy HH:mm:ss";
        public static string Tririga_Date_Format = "MM/dd/yyyy";

        /// <summary>
        /// Read from the environment on first use, with a fallback when the variable is unset; it
        /// must end with '/' because paths are concatenated to it directly.
        /// </summary>
        public static readonly string Server_URL = Environment.GetEnvironmentVariable("OPTIMIZE_SERVER_URL") ?? "http://203.0.113.10:8001/";
        /// <summary>
        /// Ends in '?action=' so callers append one action name from below and then their own
        /// '&amp;name=value' parameters.
        /// </summary>
        public static readonly string Trirriga_API_URL = Server_URL + "html/en/default/rest/TordaBexSolutionV1?action=";

        public const string KPIChartDataURL = "tables/TimeEntry/GetKPIChartData/";
        /// <summary>
        /// The three SFTP settings are read from the environment in the same way and are used by
        /// ProfileUploadService for both the upload and the download.
        /// </summary>
        public static readonly string FTP_UserName = Environment.GetEnvironmentVariable("OPTIMIZE_SFTP_USER") ?? "<SFTP_USERNAME>";
        public static readonly string FTP_Password = Environment.GetEnvironmentVariable("OPTIMIZE_SFTP_PASSWORD") ?? "<SFTP_PASSWORD>";
        public static readonly string FTP_FTPUrl = Environment.GetEnvironmentVariable("OPTIMIZE_SFTP_HOST") ?? "203.0.113.20";
        /// <summary>
        /// The leading and trailing slashes let a file name be appended directly to form the remote
        /// path.
        /// </summary>
        public const string FTP_FOLDER_NAME = "/Optimize_Prod/";
        public const string TimeEntryDueCountAPI = "tables/TimeEntry/GetTimeEntryDueCount/";
        public const string ValidateLogin = "auth/login/custom/IsValidUser/";
        public const string LogoutAPI = "logoutuser";

        #region Controller API Action\
        /// <summary>
        /// Each action name is appended right after '?action=', so its text must match the server's
        /// action exactly.
        /// </summary>
        public const string LOGIN_ACTION = "validateUser";
        public const string GROUP_TASK_ACTION = "getTaskGroupData";
        public const string Group_TASK_TYPE_ACTION = "getTaskGroupTypeData";
        public const string COMMON_PROJECTS_ACTION = "getProjectData";
        public const string NOTIFICATION_ACTION = "";
        public const string ALLOCATED_PROJECTS_ACTION = "getTaskAllocationData";
        public const string TIME_ENTRY_ACTION = "getAllTimeEntryRecord";
        public const string DUE_TIME_ENTRY_COUNT = "getDueTimeEntry";
        public const string CHECK_USER_SESSION = "checkSession";
        public const string CREATE_TIME_ENTRY_ACTION = "createTimeSheetEntry";
        public const string DELETE_TIME_ENTRY_ACTION = "deleteTimeEntryRecord";
        public const string UPDATE_PASSWORD_ACTION = "updatePassword";
        public const string GET_DELETED_TIME_ENTRY_ACTION = "getuserDeletedTimeEntry";
        #endregion


        #region Alert Sheet Action Title
        public const string TAKE_PHOTO = "Take Photo";
        public const string GALLERY = "Gallery";
        #endregion

        #region Page Name
        public const string Splash_Page = "Splash";
        public const string Login_Page = "Login";
        public const string Dashboard_Page = "Dashboard";
        public const string QuickLinks_Page = "QuickLinks";
        public const string Time_Entry_Page = "Time Entry";
        public const string DueDate_Entry_Page = "Due Date Entry";
        public const string MyReports_Page = "My Reports";
        public const string Profile_Page = "My Profile";
        public const string Helping_Hand_Page = "Helping Hands";
        public const string Company_Internal_Page = "Company Internal";
        public const string Notification_Page = "Notification";

        public const string Home_Tab1_Title = "Quick Links";
        public const string Home_Tab2_Title = "My Utilization";
        #endregion Page Name

        #region Date Format
        public const string SelectDateFormat = "ddd, dd MMM yyyy";
        public const string NotificationDateFormat = "dddd, MMMM dd, yyyy hh:mm tt";
        #endregion Date Format

        #region Validation Messages
        public const string IsValidUser_Success = "Success";
        public const string IsValidUser_InValid = "InValid";
        public const string Session_Expired_Message = "Session terminated, Profile is active on another device.";
        public const string Update_App_Message = "New update is available to download. Please update your app to get the latest features, improvements and bug fixes of Optimize";
        public const string Session_Expired_Title = "Session Expired";
        public const string Password_Change_Title = "Password Changed";
        public const string Due_Entry_Title = "Due Time Entry";
        public const string Invalid_Email_Message = "Please enter a valid email address!";
        public const string Invalid_UserPwd_Message = "Please enter valid username and password!";
        public const string Internet_Failed_Message = "Please check your internet connection!";
        public const string Password_Change_Success_Message = "Password Saved Successfully";
        public const string Save_Unsaved_Changes_Message = "You have unsaved changes! do you want to save?";
        public const string Continue_Unsaved_Changes_Message = "You have unsaved changes. Do you want to continue?";
        public const string Offline_Sync_Message = "Syncing offline data. Please wait!";

        public const string Search_View_Placeholder = "Search your project here";
        public const string Comment_Exceeds_Message = "Comments should not exceed 35 characters";
        public const string Request_Timeout_Message = "Request timed out. Try again";
        public const string Logout_Failed_Message = "Failed to logout. Try again";
        #endregion Validation Messages

        #region Query String
        /// <summary>
        /// Treats the date column as .NET ticks: dividing by 10,000,000 gives seconds, and
        /// subtracting the seconds between year 1 and the Unix epoch gives a value that date()
        /// accepts. Rows are kept from the first of the month two months back, the same window as
        /// SyncDate, though SQLite's 'now' is UTC. Rows with Deleted = 1 are excluded.
        /// </summary>
        public const string Get_Time_Entry_Query = "SELECT * FROM 'TimeEntry' where date(date/10000000 - 62135596800, 'unixepoch') >= date('now', 'start of month', '-2 months') and Deleted != 1";
        public const string Get_Allocated_Projects_Query = "SELECT * FROM 'AllocatedProject'";
        /// <summary>
        /// Gives the newest LastModifiedDate stored for time entries, or NULL when the table is
        /// empty.
        /// </summary>
        public const string Get_Max_Date_Query = "SELECT max(LastModifiedDate) FROM 'TimeEntry'";
        /// <summary>
        /// Selects rows flagged IsOfflineSync = 1; the next query narrows that set to rows that are
        /// also marked deleted.
        /// </summary>
        public const string Get_Offline_Time_Entry_Query = "SELECT * FROM 'TimeEntry' where IsOfflineSync = 1";
        public const string Get_Offline_Deleted_Time_Entry_Query = "SELECT * FROM 'TimeEntry' where IsOfflineSync = 1 and Deleted == 1";
        #endregion Query String

        #region Generic Messages
        /// <summary>
        /// Compared for exact equality with downloaded project names in GetSyncCommonProjects; a
        /// matching project gets the Others label.
        /// </summary>
        public const string Internal_Project_Name_Text = "ZenneTia - Internal";
        /// <summary>
        /// Billability labels that are written onto common projects before they are saved locally.
        /// </summary>
        public const string Billable_Message = "Billable";
        public const string Non_Billable_Message = "Non-Billable";
        public const string Others_Message = "Others";

        public const string Minimum_Char_Required_Text = "Minimum 6 character required!";
        public const string Password_Not_Matched_Text = "New Password and Confirm Password does not match!";
        public const string Password_Missing_Text = "Please Enter Password";
        #endregion Generic Messages
    }
}
