/*
 * Sends time entry creates and deletes to a REST endpoint under Constants.Server_URL and, for
 * creates, writes whatever the server accepted into the app's in-memory list, the view model's
 * rows and the local database. ProcessTimeSheetEntry, DeleteTimeSheetEntry and
 * MultipleDeleteTimeSheetEntry each build a list of query pairs and hand it to UpdateTririga,
 * which posts it with basic authentication and parses the reply as a list of RequesterReturnModel.
 * A create carries several entries at once as pipe-separated strings, one segment per entry at the
 * same index in every field. ProcessTimeSheetEntry stores the batch in objTimeEntry and
 * UpdateTririga reads it back to rebuild each entry, so a create must go through
 * ProcessTimeSheetEntry on the same instance.
 */
namespace ZenneTia.TordaBex.Optimize.Shared.Business.Services
{
    using ZenneTia.TordaBex.Optimize.Shared.Business.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Linq;
    using RestSharp;
    using RestSharp.Authenticators;
    using Newtonsoft.Json;

    public class TimeEntryTrirrigaService : IDisposable
    {
        private string _url;
        /// <summary>
        /// The batch being created; set by ProcessTimeSheetEntry and read by UpdateTririga when
        /// isDelete is false, where its segments are matched to the reply by MobileID.
        /// </summary>
        private TrirrigaTimeEntry objTimeEntry;
        private bool timeEntryUpdate;

        public TimeEntryTrirrigaService()
        {
            // The base URL is read once here, so later changes to Constants.Server_URL do not
            // reach an existing instance.
            _url = Constants.Server_URL;
        }

        public List<RequesterReturnModel> DeleteTimeSheetEntry(TimeEntry item)
        {
            var queries = new List<KeyValuePair<string, string>>
                          {
                              new KeyValuePair<string,string>("action", "deleteTimeEntryRecord"),
                              new KeyValuePair<string,string>("recordId", Convert.ToString(item.RecordId)),
                          };
            // A single delete passes isOffline as false, so UpdateTririga returns the server reply
            // without touching any local data.
            return UpdateTririga(queries, true);
        }

        public List<RequesterReturnModel> MultipleDeleteTimeSheetEntry(string recordIds, bool isOffline = false)
        {
            var queries = new List<KeyValuePair<string, string>>
                          {
                              new KeyValuePair<string,string>("action", "deleteMultipleTimeEntry"),
                              new KeyValuePair<string,string>("recordIds", recordIds),
                          };
            // recordIds is sent as given; with isOffline true, UpdateTririga also removes local
            // rows depending on each reply row's status.
            return UpdateTririga(queries, true, null, isOffline);
        }

        public List<RequesterReturnModel> ProcessTimeSheetEntry(TrirrigaTimeEntry item, bool isUpdate, List<TimeEntry> myEntries = null, bool isOffline = false)
        {
            string recordId = "0";
            try
            {
                objTimeEntry = item;
                timeEntryUpdate = isUpdate;
                // Hyphens become slashes, so a date such as dd-MM-yyyy is sent as dd/MM/yyyy;
                // other separators pass through unchanged.
                string date = item.Date.Replace("-", "/");
                // Offline batches rewrite the ids sent to the server: each pipe segment exactly 16
                // characters long is sent as 0 and other segments are kept, so
                // 1234567890123456|987 goes out as 0|987. objTimeEntry keeps the original ids, and
                // UpdateTririga compares against those.
                if (isOffline)
                {
                    for (int i = 0; i < item.RecordId.ToString().Split('|').Count(); i++)
                    {
                        if (i == 0)
                        {
                            if (objTimeEntry.RecordId.Split('|')[i].Length == 16)
                                recordId = "0";
                            else
                                recordId = objTimeEntry.RecordId.Split('|')[i];
                        }
                        else
                        {
                            if (objTimeEntry.RecordId.Split('|')[i].Length == 16)
                                recordId += "|0";
                            else
                                recordId = recordId + "|" + objTimeEntry.RecordId.Split('|')[i];
                        }
                    }
                }
                else
                {
                    recordId = Convert.ToString(item.RecordId);
                }

                // Every value is a pipe-joined list with one segment per entry; the comment goes
                // through FormatString, and UpdateTririga later splits that formatted value, not
                // item.Comment, to fill each entry's Comment.
                var queries = new List<KeyValuePair<string, string>>
                          {
                              new KeyValuePair<string,string>("action", "createMultipleTimeSheetEntry"),
                              new KeyValuePair<string,string>("resourceType", Convert.ToString(item.ResourceType)),
                              new KeyValuePair<string,string>("currency", Convert.ToString(item.Currency)),
                              new KeyValuePair<string,string>("timeEntryTaskGroup", Convert.ToString(item.TimeEntryTaskGroup)),
                              new KeyValuePair<string,string>("billability", Convert.ToString(item.Billability)),
                              new KeyValuePair<string,string>("projectRecordId", Convert.ToString(item.ProjectRecordId)),
                              new KeyValuePair<string,string>("workTaskRecordId", Convert.ToString(item.WorkTaskRecordId)),
                              new KeyValuePair<string,string>("peopleRecordId", Convert.ToString(item.PeopleRecordId)),
                              new KeyValuePair<string,string>("date", date),
                              new KeyValuePair<string,string>("workingHours", Convert.ToString(item.Hours)),
                              new KeyValuePair<string,string>("taskType", item.TaskType),
                              new KeyValuePair<string,string>("comment", FormatString(item.Comment)),
                              new KeyValuePair<string,string>("recordId", recordId),
                              new KeyValuePair<string,string>("weekEndTimeEntryFlag", Convert.ToString(item.WeekEndTimeEntryFlag)),
                              new KeyValuePair<string,string>("mobileRecordId", Convert.ToString(item.MobileRecordId))
                          };
                return UpdateTririga(queries, false, myEntries, isOffline);

            }
            catch (Exception ex)
            {
                // Any failure while building the request, for example a null Date or RecordId, is
                // reported by crash mail and the caller gets null instead of a reply list.
                GenericMethods.SendCrashedMail(ex, "ProcessTimeSheetEntry");
                return null;
            }
        }

        /// <summary>
        /// Posts the query pairs and turns the reply into a result list, updating local state per
        /// entry for creates. The result is the parsed reply when the status is OK with content,
        /// one Failed row when an exception occurs before a reply is parsed, and one TimeOut row
        /// for any other status or an empty body.
        /// </summary>
        private List<RequesterReturnModel> UpdateTririga(IEnumerable<KeyValuePair<string, string>> queries, bool isDelete = false, List<TimeEntry> currentEntries = null, bool isOffline = false)
        {
            string comment = "";

            var client = new RestClient(_url);
            var request = new RestRequest(@"/html/en/default/rest/TordaBexSolutionV1", Method.POST);
            request.AddHeader("ZUMO-API-VERSION", "2.0.0");
            foreach (var query in queries)
            {
                request.AddQueryParameter(query.Key, query.Value);
                // The comment value is kept aside because the reply handling splits it by pipe to
                // give each created entry its own comment.
                if (query.Key == "comment")
                {
                    comment = query.Value;
                }
            }

            //Set Username and Password for Authentication
            var authentication = GetAuthenticationDetails(App.UserDetails.User.UserName, App.UserDetails.User.Password);
            client.Authenticator = new HttpBasicAuthenticator(authentication.Username, authentication.Password);
            // With no cookie container no cookies are kept between requests, so each call relies
            // on the basic authentication header.
            client.CookieContainer = null;
            // RestSharp reads this in milliseconds, so one request may wait up to five minutes.
            client.Timeout = 300000;

            IRestResponse response = null;
            List<RequesterReturnModel> data = null;
            try
            {
                response = client.Execute(request);

                //Check for correct webservice response
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        //Desearlize the webservice data
                        data = JsonConvert.DeserializeObject<List<RequesterReturnModel>>(response.Content);

                        //Check Delete flag. To differentiate from create or delete time entry
                        if (!isDelete)
                        {
                            // One pass per MobileRecordId segment; each reply row is found by
                            // MobileID, so the reply order need not match the batch order.
                            int totalCount = objTimeEntry.MobileRecordId.Split('|').Count();
                            for (int i = 0; i < totalCount; i++)
                            {
                                var chkMobileIdStatus = data.Where(x => x.MobileID == (objTimeEntry.MobileRecordId.Split('|'))[i]).FirstOrDefault();
                                // A missing or unsuccessful reply row keeps that entry out of
                                // every local store; the else branch below only flags its view
                                // model row.
                                if (chkMobileIdStatus != null && chkMobileIdStatus.Status == "Successful")
                                {
                                    //TimeEntry Model
                                    TimeEntry timeEntry = new TimeEntry();
                                    //Trirriga Return record Id
                                    timeEntry.RecordId = chkMobileIdStatus.RecordId;
                                    timeEntry.MobileRecordId = chkMobileIdStatus.MobileID;

                                    //Time Entry Model assignment
                                    if (objTimeEntry.ProjectName != null)
                                        timeEntry.ProjectName = objTimeEntry.ProjectName.Split('|')[i];

                                    if (objTimeEntry.ProjectType != null)
                                        timeEntry.ProjectType = objTimeEntry.ProjectType.Split('|')[i];

                                    if (objTimeEntry.SystemManagedTimeEntry != null)
                                        timeEntry.SystemManagedTimeEntry = objTimeEntry.SystemManagedTimeEntry.Split('|')[i];

                                    if (objTimeEntry.TimeEntryTaskGroup != null)
                                        timeEntry.TimeEntryTaskGroup = objTimeEntry.TimeEntryTaskGroup.Split('|')[i];

                                    // This is the formatted comment captured from the query, so
                                    // apostrophes and double quotes in it are still in their %27
                                    // and %22 form.
                                    timeEntry.Comment = comment.Split('|')[i];

                                    if (objTimeEntry.Hours != null)
                                        timeEntry.Hours = float.Parse(objTimeEntry.Hours.Split('|')[i]);

                                    if (objTimeEntry.WorkTaskRecordId != null)
                                        timeEntry.WorkTaskRecordId = long.Parse(objTimeEntry.WorkTaskRecordId.Split('|')[i]);

                                    if (objTimeEntry.Name != null)
                                        timeEntry.Name = objTimeEntry.Name.Split('|')[i];

                                    if (objTimeEntry.Status != null)
                                        timeEntry.Status = objTimeEntry.Status.Split('|')[i];

                                    if (objTimeEntry.ResourceType != null)
                                        timeEntry.ResourceType = objTimeEntry.ResourceType.Split('|')[i];

                                    //Triggering time conversion to database default time zone
                                    if (!isOffline)
                                    {
                                        var currentDate = DateTime.Now;

                                        var utcDate = currentDate.ToUniversalTime();
                                        var diff = utcDate - currentDate;
                                        // diff is UTC minus local time, and diffUtc is its size in
                                        // hours when diff is negative or at least one hour:
                                        // UTC+5:30 gives diff -5.5 and diffUtc 5.5, UTC-5 gives
                                        // diff 5 and diffUtc 5. Adding 5.5 hours to a midnight
                                        // date and taking Date keeps the same calendar day.
                                        var diffUtc = diff.TotalHours < 1 ? (diff.TotalHours * (-1)) : (diff.TotalHours);

                                        //Date
                                        if (objTimeEntry.Date != null)
                                        {
                                            if (!string.IsNullOrEmpty(App.Locator.TimeEntryVM.SelectedDate))
                                            {
                                                DateTime dt;
                                                // A SelectedDate that fails to parse leaves dt at
                                                // DateTime.MinValue, and that becomes the entry's
                                                // date.
                                                DateTime.TryParse(App.Locator.TimeEntryVM.SelectedDate, out dt);
                                                timeEntry.Date = (dt.AddHours(diffUtc)).Date;
                                            }
                                            else
                                                timeEntry.Date = (DateTime.Now.Date).AddHours(diffUtc).Date;
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (objTimeEntry.Date != null)
                                            {
                                                // Offline entries keep their own per-segment date
                                                // instead of the selected one; if
                                                // GenericMethods.ChangeDateFormat throws, the
                                                // failure is reported, Date stays unset and the
                                                // entry is still saved.
                                                timeEntry.Date = GenericMethods.ChangeDateFormat(objTimeEntry.Date.Split('|')[i]).Date;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            GenericMethods.SendCrashedMail(ex, "UpdateTririga Exception Inner 100");
                                        }

                                    }

                                    //PeopleRecordId
                                    if (objTimeEntry.PeopleRecordId != null)
                                        timeEntry.PeopleRecordId = long.Parse(objTimeEntry.PeopleRecordId.Split('|')[i]);

                                    //Time Entry RecordId
                                    if (objTimeEntry.TririgaId != null)
                                        timeEntry.TririgaId = long.Parse(objTimeEntry.TririgaId.Split('|')[i]);

                                    if (objTimeEntry.TaskType != null)
                                        timeEntry.TaskType = objTimeEntry.TaskType.Split('|')[i];

                                    if (objTimeEntry.ProjectRecordId != null)
                                        timeEntry.ProjectRecordId = long.Parse(objTimeEntry.ProjectRecordId.Split('|')[i]);

                                    if (objTimeEntry.Currency != null)
                                        timeEntry.Currency = objTimeEntry.Currency.Split('|')[i];

                                    if (objTimeEntry.Billability != null)
                                        timeEntry.Billability = objTimeEntry.Billability.Split('|')[i];

                                    if (objTimeEntry.WeekEndTimeEntryFlag != null)
                                        timeEntry.WeekEndTimeEntryFlag = objTimeEntry.WeekEndTimeEntryFlag.Split('|')[i];

                                    if (objTimeEntry.Deleted != null)
                                        timeEntry.Deleted = bool.Parse(objTimeEntry.Deleted.Split('|')[i]);

                                    if (objTimeEntry.MobileRecordUpdateDate != null)
                                        timeEntry.MobileRecordUpdateDate = DateTime.Parse(objTimeEntry.MobileRecordUpdateDate.Split('|')[i]);

                                    //Additional Fields
                                    timeEntry.IsOfflineSync = false; //flag the entry as online entry
                                    timeEntry.IsActive = true;

                                    if (objTimeEntry.MobileRecordId != null)
                                        timeEntry.MobileRecordId = objTimeEntry.MobileRecordId.Split('|')[i];

                                    // The original RecordId segment picks the path: 0 means the
                                    // server created a new record, any other id with isOffline
                                    // means a locally stored entry now has a server id, and
                                    // otherwise an existing online entry was edited.
                                    if (objTimeEntry.RecordId.Split('|')[i] == null || objTimeEntry.RecordId.Split('|')[i] == "0")
                                    {
                                        // restoring the required character removed during the time entry creation
                                        //below code is used to create new time entry
                                        if (objTimeEntry.Comment != null)
                                        {
                                            // A pipe inside a comment would be read as a segment
                                            // separator, so it travels as {0997} and is turned
                                            // back into a pipe here before saving.
                                            timeEntry.Comment = timeEntry.Comment.Replace("{0997}", "|");
                                        }

                                        if (App.TimeEntryList != null)
                                            App.TimeEntryList.Add(timeEntry);

                                        // Items is indexed by the same i as the segments, so the
                                        // view model rows must be in batch order and each must
                                        // hold at least one TimeEntryList element.
                                        if (App.Locator.TimeEntryVM.Items != null)
                                            App.Locator.TimeEntryVM.Items[i].TimeEntryList[0] = timeEntry;

                                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(timeEntry);
                                    }
                                    else if (isOffline) //update an offline entry
                                    {
                                        // restoring the required character removed during the time entry creation
                                        //below code is used to update offline entry
                                        if (objTimeEntry.Comment != null)
                                        {
                                            timeEntry.Comment = timeEntry.Comment.Replace("{0997}", "|");
                                        }

                                        // Saves the entry carrying the server's new RecordId and
                                        // also passes the old local id parsed from the original
                                        // segment.
                                        OptDatabaseService.DefaultService.FindDeleteInsertDataInDB(timeEntry, timeEntry.RecordId.Value, long.Parse(objTimeEntry.RecordId.Split('|')[i]));
                                    }
                                    else //update online entry
                                    {
                                        if (App.TimeEntryList != null)
                                        {
                                            foreach (var obj in App.TimeEntryList)
                                            {
                                                // Matching entries in App.TimeEntryList are patched
                                                // in place by id; only ProjectType, TaskType,
                                                // TimeEntryTaskGroup, Hours and Comment change, and
                                                // here the comment comes from objTimeEntry.Comment,
                                                // not from the formatted query value.
                                                if (obj.RecordId.ToString() == objTimeEntry.RecordId.Split('|')[i])
                                                {
                                                    if (objTimeEntry.ProjectType != null)
                                                        obj.ProjectType = objTimeEntry.ProjectType.Split('|')[i];
                                                    if (objTimeEntry.TaskType != null)
                                                        obj.TaskType = objTimeEntry.TaskType.Split('|')[i];
                                                    if (objTimeEntry.TimeEntryTaskGroup != null)
                                                        obj.TimeEntryTaskGroup = objTimeEntry.TimeEntryTaskGroup.Split('|')[i];
                                                    if (objTimeEntry.Hours != null)
                                                        obj.Hours = float.Parse(objTimeEntry.Hours.Split('|')[i]);
                                                    if (objTimeEntry.Comment != null)
                                                    {
                                                        obj.Comment = objTimeEntry.Comment.Split('|')[i];

                                                        obj.Comment = obj.Comment.Replace("{0997}", "|");
                                                    }
                                                }
                                            }
                                        }

                                        // restoring the required character removed during the time entry creation
                                        //below code is used to update local database
                                        if (objTimeEntry.Comment != null)
                                        {
                                            timeEntry.Comment = timeEntry.Comment.Replace("{0997}", "|");
                                        }
                                        if (App.Locator.TimeEntryVM.Items != null)
                                        {
                                            // The saved row takes the record id already held by
                                            // the view model row rather than the id in the reply,
                                            // and then replaces that row.
                                            timeEntry.RecordId = App.Locator.TimeEntryVM.Items[i].TimeEntryList[0].RecordId;
                                            App.Locator.TimeEntryVM.Items[i].TimeEntryList[0] = timeEntry;
                                        }
                                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(timeEntry);
                                    }
                                }
                                else
                                {
                                    // ItemFlag 1 marks the view model row whose entry the server
                                    // did not report as Successful; nothing is saved for it.
                                    if (App.Locator.TimeEntryVM.Items != null)
                                        App.Locator.TimeEntryVM.Items[i].ItemFlag = 1;
                                }
                            }
                        }
                        else if ((isDelete && isOffline)) //Delete Time Entry if the record is offline
                        {
                            foreach (var obj in data)
                            {
                                if (obj.Status == "Successful")
                                {
                                    OptDatabaseService.DefaultService.DeleteDataByPrimaryKeyInDB<TimeEntry>(obj.RecordId);
                                }
                                else if (obj.Status == "Error" && (obj.RecordId.ToString().Length == 16))
                                {
                                    //This else-if condition will be used to test whether the webservice failed due to the same ID is already exisiting in database or not
                                    //If the Status is failed and the RecordId(DateTicks) with which the updation is failed will be of length 16, then delete the corresponding record from databse
                                    //This occurs because the ID which we are currently using might have already been updated successfully before when something got interrupted during network connection
                                    OptDatabaseService.DefaultService.DeleteDataByPrimaryKeyInDB<TimeEntry>(obj.RecordId);
                                }
                            }
                        }
                        // Creates and offline deletes return the parsed reply here after the local
                        // updates; an online delete returns it without any.
                        return data;
                    }
                }
            }
            catch (Exception)
            {
                //The error condition will define if it is a timeout occurrence or due to any invalid parameters
                //A reply already read keeps the server's results, so entries it created are not reported as failed
                if (data == null)
                    data = new List<RequesterReturnModel> { new RequesterReturnModel { ErrorMessage = response.ErrorMessage, Status = "Failed" } };
            }
            // Because the catch fills data when it is null, only a non-OK status or an empty body
            // reaches this point with data still null, and both are reported as TimeOut.
            if (data == null)
            {
                data = new List<RequesterReturnModel> { new RequesterReturnModel { ErrorMessage = response.ErrorMessage, Status = "TimeOut" } };
            }

            return data;
        }

        /// <summary>
        /// This method will return the authentication returned
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <returns>AuthenticationModel</returns>
        private AuthenticationModel GetAuthenticationDetails(string Username, string Password)
        {
            AuthenticationModel authentication = new AuthenticationModel();
            authentication.Username = Username;
            authentication.Password = Password;
            return authentication;
        }


        /// <summary>
        /// This methed will format the string by removing white spaces and % symbol
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string FormatString(string str)
        {
            // Null or empty becomes empty; otherwise %20 turns into a space, apostrophes into %27
            // and double quotes into %22, so it's "ok"%20now becomes it%27s %22ok%22 now. Pipes
            // are left as they are, so segment boundaries survive.
            if (string.IsNullOrEmpty(str)) str = string.Empty;
            else str = str.Replace("%20", " ").Replace("'", "%27").Replace("\"", "%22");
            return str;
        }

        public void Dispose()
        {
            try
            {
                // Nothing is released here; Dispose only tells the garbage collector to skip
                // finalization, and implementing IDisposable lets callers hold the service in a
                // using block.
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {

            }
        }
    }

    /// <summary>
    /// AuthenticationModel
    /// </summary>
    public class AuthenticationModel
    {
        /// <summary>
        /// This property gets or sets the Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// This property gets or sets the Password
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// RequesterReturnModel
    /// </summary>
    public class RequesterReturnModel
    {
        /// <summary>
        /// RecordId
        /// </summary>
        public long? RecordId { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// ErrorMessage
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// MobileID
        /// </summary>
        public string MobileID { get; set; }
    }
}
