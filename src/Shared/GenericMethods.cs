/*
 * Provides static request helpers that reach the server through a RestClient, plus date and email
 * parsing helpers. GetResponseFromServer returns a list deserialized from the reply body.
 * PostResponseToServer returns one status model that carries the raw body. Both helpers treat the
 * string 'Unauthorized' as an expired session and raise a dialog on the UI thread through
 * App.activity. The two Download methods drive OptimizeAPIService, which fills the local database
 * and the App caches. Failures become empty lists, default dates or error models instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using RestSharp;
using System.Linq;
using System.Globalization;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    /// <summary>
    /// An instance is needed only to call GetFormattableDate and GetCurrentFormattedDate; every
    /// other member is static.
    /// </summary>
    public class GenericMethods : IDisposable
    {
        /// <summary>
        /// Download Reference Table from Server
        /// </summary>
        public static void DownloadCommonTables()
        {
            // Fills the three App reference lists in order. Each getter catches its own errors and
            // returns a list, possibly empty, so this catch only sees failures outside those
            // calls.
            try
            {
                using (var api = new OptimizeAPIService())
                {
                    // When offline, each getter hands back the existing App list if it has rows,
                    // so these assignments keep the cached data instead of clearing it.
                    App.GroupTaskList = api.GetSyncGroupTask();
                    App.TaskTypeList = api.GetSyncGroupTaskType();
                    App.CommonProjectList = api.GetSyncCommonProjects();
                }
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "DownloadCommonTables");
            }
        }

        /// <summary>
        /// Download User specific tables from Server
        /// </summary>
        public static void DownloadUserSpecificTables()
        {
            try
            {
                using (var api = new OptimizeAPIService())
                {
                    // Deletions are applied first, so their TimeEntry rows are removed before new
                    // and changed entries are pulled. The returned lists are discarded because
                    // these calls act through what they write to the local database, and
                    // App.TimeEntryList is not updated here.
                    api.GetDeletedTimeEntries();
                    api.GetSyncTimeEntry();
                    api.GetSyncAllocatedProjects();
                }
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "DownloadUserSpecificTables");
            }
        }

        /// <summary>
        /// Get response from server
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="DATA"></param>
        /// <param name="api_method"></param>
        /// <param name="tokenRequired"></param>
        /// <returns></returns>
        public static List<T> GetResponseFromServer<T>(string url, string DATA, Optimize.Shared.OptimizeEnums.HttpVerb api_method, bool tokenRequired)
        {
            try
            {
                var result = "Failed";

                RestClient rs = new RestClient();
                rs.EndPoint = url;
                rs.Method = api_method;
                // Only POST requests carry DATA; for GET, PUT and DELETE the argument is ignored.
                if (api_method == OptimizeEnums.HttpVerb.POST)
                    rs.PostData = DATA;

                // Unlike PostResponseToServer, no username or password is passed here.
                result = rs.MakeRequest(tokenRequired, "", "");

                // 'Unauthorized' is a sentinel string from MakeRequest. The session-expired dialog
                // is raised on the UI thread, any error while showing it is swallowed, and the
                // caller gets an empty list.
                if (result == "Unauthorized")
                {
                    App.activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            (Android.App.Application.Context as ZenneTia.TordaBex.Optimize.Droid.Global).ShowAlertDialog(Constants.Session_Expired_Message, true);
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                    return new List<T>();
                }

                // The body is parsed twice: first as status models to spot the server's 'No Record
                // found' reply, then as the requested type. A body that is not a JSON array makes
                // the first parse throw and ends in the catch.
                var APIResponse = JsonConvert.DeserializeObject<List<APIResponseModel>>(result);
                if (APIResponse?.FirstOrDefault()?.Status == "No Record found")
                    return new List<T>();

                return JsonConvert.DeserializeObject<List<T>>(result);
            }
            catch (Exception ex)
            {
                // Any failure, whether from the network or from parsing, yields an empty list, so
                // callers cannot tell a failed request from one that returned no rows.
                return new List<T>();
            }
        }

        /// <summary>
        /// Send Response from Server
        /// </summary>
        /// <param name="url"></param>
        /// <param name="DATA"></param>
        /// <param name="api_method"></param>
        /// <param name="tokenRequired"></param>
        /// <returns></returns>
        public static APIResponseModel PostResponseToServer(string url, string DATA, OptimizeEnums.HttpVerb api_method, bool tokenRequired, string username = "", string password = "")
        {
            try
            {
                var result = "Failed";
                // This success model survives when the parse below throws something other than
                // JsonReaderException, such as for a JSON array body; the method then reports
                // success.
                APIResponseModel aPIResponseModel = new APIResponseModel
                {
                    Status = "Success"
                };
                RestClient rs = new RestClient();
                rs.EndPoint = url;
                rs.Method = api_method;
                if (api_method == OptimizeEnums.HttpVerb.POST)
                    rs.PostData = DATA;

                // Credentials are forwarded for login calls; other callers leave them empty.
                result = rs.MakeRequest(tokenRequired, username, password);

                if (result == "Unauthorized")
                {
                    App.activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            (Android.App.Application.Context as ZenneTia.TordaBex.Optimize.Droid.Global).ShowAlertDialog(Constants.Session_Expired_Message, true);
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                    // A non-empty username marks a login attempt, so 'Unauthorized' is reported as
                    // bad credentials rather than as a permissions error.
                    if (username != "")
                        return new APIResponseModel { Status = "Error", ErrorMessage = "Invalid Login Credentials" };
                    else
                        return new APIResponseModel { Status = "Error", ErrorMessage = "You are not authorized to do this operation" };
                }
                try
                {
                    // The 'Failed' sentinel becomes an error result without any attempt to parse
                    // it.
                    if (result == "Failed" || result == "Unauthorized")
                        return new APIResponseModel { Status = "Error", ErrorMessage = "Failed" };
                    else
                        aPIResponseModel = JsonConvert.DeserializeObject<APIResponseModel>(result);
                }
                catch (Exception ex)
                {
                    // A JSON array is a valid answer for this model; a body that is no JSON at all is a failure.
                    if (ex is JsonReaderException)
                        return new APIResponseModel { Status = "Error", ErrorMessage = "Failed" };
                }
                // Worked cases: a body {"Status":"Error","ErrorMessage":"X"} returns Error with X
                // and no Data. An object with any other status, or a JSON array, returns Success
                // with the whole body in Data. A body of null leaves the model null, throws here
                // and ends as Error with 'Failed'.
                if (aPIResponseModel.Status == "Error")
                    return new APIResponseModel { Status = aPIResponseModel.Status, ErrorMessage = aPIResponseModel.ErrorMessage };
                // Callers receive the unparsed body in Data and deserialize it themselves.
                return new APIResponseModel { Status = "Success", Data = result };
            }
            catch (Exception ex)
            {
                return new APIResponseModel { Status = "Error", ErrorMessage = "Failed" };
            }
        }

        /// <summary>
        /// Check email is valid format or not
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool CheckIsValidEmail(string email)
        {
            try
            {
                // The part before '@' may hold letters, digits, underscores, dots or hyphens. It
                // is followed by one label of word characters or hyphens and then one or more
                // dot-separated parts, each of at least two word characters. A domain that ends in
                // a one-character part therefore fails.
                Match match = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Match(email);
                return match.Success;
            }
            catch (FormatException ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Send crashed mail
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="source"></param>
        public static void SendCrashedMail(Exception exc, string source)
        {
        }

        /// <summary>
        /// Convert Datestring to Datetime
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime GetDatetimeFromDateString(string dateStr)
        {
            DateTime formattableDate = new DateTime();
            try
            {
                // TryParse uses the device's current culture, so the same digits can be read as
                // day-month or as month-day depending on settings. On failure it leaves
                // DateTime.MinValue, which is returned unchanged.
                DateTime.TryParse(dateStr, out formattableDate);
                return formattableDate;
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "getformattableDate");
                return formattableDate.ToUniversalTime();
            }
        }
        /// <summary>
        /// Convert Datestring to Datetime
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime GetDatetimeFromDateStringTest(string dateStr)
        {
            DateTime formattableDate = new DateTime();
            try
            {
                // Unlike GetDatetimeFromDateString, this parses with the invariant culture and
                // converts the result to UTC, treating an unspecified kind as local time. On
                // failure the unconverted default value is returned.
                formattableDate = DateTime.Parse(dateStr, CultureInfo.InvariantCulture).ToUniversalTime();
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "getformattableDate");
            }
            return formattableDate;
        }

        public static DateTime ChangeDateFormat(string dateStr)
        {
            DateTime formattableDate = new DateTime();
            try
            {
                // Formats are tried in order. A slash date with no time matches dd/MM/yyyy before
                // MM/dd/yyyy, so '05/06/…' reads as 5 June, and MM/dd/yyyy applies only when the
                // second number is above 12. A string in Sync_Date_Format has a time and so
                // matches MM/dd/yyyy HH:mm:ss. When nothing matches, the result is
                // DateTime.MinValue.
                string[] formats = {"yyyy-MM-dd HH:mm:ss","yyyy-MM-dd hh:mm:ss", "dd/MM/yyyy", "dd-MM-yyyy" , "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy"};
                DateTime.TryParseExact(dateStr, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out formattableDate);
              return formattableDate;
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "getformattableDate");
                return new DateTime();
            }
        }

        /// <summary>
        /// Convert datestring to datetime with date, month, year, hour, minute (Ex:23/06/2020 10:43 PM)
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public DateTime GetFormattableDate(string dateStr)
        {
            DateTime formattableDate = new DateTime();
            try
            {
                string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd hh:mm:ss" };
                DateTime.TryParseExact(dateStr, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out formattableDate);
                // The parsed value has an unspecified kind, which ToLocalTime treats as UTC, so
                // the time is shifted by the device's offset. A failed parse converts the default
                // value instead.
                return formattableDate.ToLocalTime();
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "getformattableDate");
                return new DateTime();
            }
        }

        /// <summary>
        /// Convert datestring to datetime with date, month, year, hour, minute (Ex:23/06/2020 10:43 PM)
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public DateTime GetCurrentFormattedDate(string dateStr)
        {
            DateTime formattableDate = new DateTime();
            try
            {
                string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd hh:mm:ss" };
                DateTime.TryParseExact(dateStr, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out formattableDate);
                // Parses the same way as GetFormattableDate but skips the time-zone conversion, so
                // the clock time comes back as written.
                return formattableDate;
            }
            catch (Exception ex)
            {
                SendCrashedMail(ex, "getformattableDate");
                return new DateTime();
            }
        }

        #region Common
        public void Dispose()
        {
            try
            {
                // There is nothing to release; disposal only suppresses finalization, which lets
                // the class sit in a using block.
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }
        #endregion Common
    }
}
