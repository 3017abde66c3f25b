/*
 * Synchronises reference and user data between the server and the local SQLite database. Each
 * GetSync method checks App.NetworkStatus. Online, it builds the action URL with a date parameter,
 * fetches rows through GetResponseFromServer, saves each row through
 * OptDatabaseService.DefaultService and returns the data re-read from the database. Offline, it
 * returns the matching App cache when that has rows, and the database otherwise. Group tasks and
 * task types always send MinDate, while the other syncs send the newest stored modification date
 * so that only changes come back. Errors go to SendCrashedMail, and the method returns whatever
 * its list held at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    /// <summary>
    /// Has no fields; every call works through App and the shared database service, so one instance
    /// can make any number of calls.
    /// </summary>
    public class OptimizeAPIService : IDisposable
    {
        /// <summary>
        /// To Fetch Task Group related data from Server
        /// </summary>
        /// <returns></returns>
        public List<GroupTask> GetSyncGroupTask()
        {
            // Returned unchanged if an exception occurs before any assignment, so callers get an
            // empty list rather than null.
            List<GroupTask> _groupTaskList = new List<GroupTask>();
            try
            {
                if (App.NetworkStatus)
                {
                    var groupTask_uri = new StringBuilder();

                    groupTask_uri.Append(Constants.Trirriga_API_URL);
                    groupTask_uri.Append(Constants.GROUP_TASK_ACTION);
                    groupTask_uri.Append("&date=");
                    // MinDate makes the request ask for every group task, for example
                    // date=01/01/0001 00:00:00.
                    groupTask_uri.Append(Constants.MinDate.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));

                    //Api call
                    _groupTaskList = GenericMethods.GetResponseFromServer<GroupTask>(groupTask_uri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);

                    // Update Local Data Base
                    foreach (var item in _groupTaskList)
                    {
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(item);
                    }

                    // The full table is returned rather than just the downloaded rows, so data
                    // from earlier syncs is still there when the server sends nothing or the
                    // request fails.
                    _groupTaskList = OptDatabaseService.DefaultService.db.Table<GroupTask>().ToList();
                }
                else
                {
                    // Fetching from Database
                    if (App.GroupTaskList == null || App.GroupTaskList.Count == 0)
                        _groupTaskList = OptDatabaseService.DefaultService.db.Table<GroupTask>().ToList();
                    else
                        _groupTaskList = App.GroupTaskList;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncGroupTask");
            }
            return _groupTaskList;
        }

        /// <summary>
        /// To Fetch Task Role related data from Server
        /// </summary>
        /// <returns></returns>
        public List<TaskType> GetSyncGroupTaskType()
        {
            List<TaskType> _groupTaskTypeList = new List<TaskType>();
            try
            {
                if (App.NetworkStatus)
                {
                    var _groupTaskTypeUri = new StringBuilder();

                    _groupTaskTypeUri.Append(Constants.Trirriga_API_URL);
                    _groupTaskTypeUri.Append(Constants.Group_TASK_TYPE_ACTION);
                    _groupTaskTypeUri.Append("&date=");
                    // Task types also send MinDate, so every call downloads the whole set.
                    _groupTaskTypeUri.Append(Constants.MinDate.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));

                    //Api call
                    _groupTaskTypeList = GenericMethods.GetResponseFromServer<TaskType>(_groupTaskTypeUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);

                    // Update Local Data Base
                    foreach (var item in _groupTaskTypeList)
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(item);

                    // As with group tasks, the whole local table is returned.
                    _groupTaskTypeList = OptDatabaseService.DefaultService.db.Table<TaskType>().ToList();
                }
                else
                {
                    // Fetching from Database
                    if (App.TaskTypeList == null || App.TaskTypeList.Count == 0)
                        _groupTaskTypeList = OptDatabaseService.DefaultService.db.Table<TaskType>().ToList();
                    else
                        _groupTaskTypeList = App.TaskTypeList;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncGroupTaskType");
            }
            return _groupTaskTypeList;
        }

        /// <summary>
        /// Internal and Helping projects
        /// </summary>
        /// <returns></returns>
        public List<Project> GetSyncCommonProjects()
        {
            List<Project> _commonProjectList = new List<Project>();
            try
            {
                if (App.NetworkStatus)
                {
                    var _commonProjectUri = new StringBuilder();

                    // The newest modification date already stored for projects bounds the request,
                    // so the server returns only rows changed since then.
                    DateTime datetime = OptDatabaseService.DefaultService.GetCommonProjectMaxUpdatedDate();

                    _commonProjectUri.Append(Constants.Trirriga_API_URL);
                    _commonProjectUri.Append(Constants.COMMON_PROJECTS_ACTION);
                    _commonProjectUri.Append("&date=");
                    _commonProjectUri.Append(datetime.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));

                    //Api call
                    _commonProjectList = GenericMethods.GetResponseFromServer<Project>(_commonProjectUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);

                    // Update Local Data Base
                    foreach (var item in _commonProjectList)
                    {
                        // Billability is set before saving. The project whose name exactly equals
                        // the internal project text gets Others, and every other downloaded common
                        // project gets Non-Billable. Rows already stored but not downloaded this
                        // time keep their stored value.
                        if (item.ProjectName == Constants.Internal_Project_Name_Text)
                            item.Billability = Constants.Others_Message;
                        else
                            item.Billability = Constants.Non_Billable_Message;
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(item);
                    }

                    _commonProjectList = OptDatabaseService.DefaultService.db.Table<Project>().ToList();
                }
                else
                {
                    // Fetching from Database
                    if (App.CommonProjectList == null || App.CommonProjectList.Count == 0)
                        _commonProjectList = OptDatabaseService.DefaultService.db.Table<Project>().ToList();
                    else
                        _commonProjectList = App.CommonProjectList;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncCommonProjects");
            }
            return _commonProjectList;
        }

        /// <summary>
        /// To Fetch Allocated Project
        /// </summary>
        /// <returns>Project list are return</returns>
        public List<AllocatedProject> GetSyncAllocatedProjects()
        {
            List<AllocatedProject> _allocatedProjectList = new List<AllocatedProject>();
            try
            {
                if (App.NetworkStatus)
                {
                    var _allocatedProjectUri = new StringBuilder();
                    // Follows the same delta pattern as common projects, using the newest stored
                    // allocation date.
                    DateTime datetime = OptDatabaseService.DefaultService.GetAllocatedProjectMaxUpdatedDate();

                    _allocatedProjectUri.Append(Constants.Trirriga_API_URL);
                    _allocatedProjectUri.Append(Constants.ALLOCATED_PROJECTS_ACTION);
                    _allocatedProjectUri.Append("&date=");
                    _allocatedProjectUri.Append(datetime.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));

                    //Api call
                    _allocatedProjectList = GenericMethods.GetResponseFromServer<AllocatedProject>(_allocatedProjectUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);

                    // Update Local Data Base
                    foreach (var item in _allocatedProjectList)
                    {
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(item);
                    }

                    // Re-reads the table through the SELECT * query, so every stored allocation is
                    // returned, not just this download.
                    _allocatedProjectList = OptDatabaseService.DefaultService.PullFromLocalDBWithQuery<AllocatedProject>(Constants.Get_Allocated_Projects_Query, "");
                }
                else
                {
                    // Fetching from Database
                    if (App.AllocatedProjectList == null || App.AllocatedProjectList.Count == 0)
                        _allocatedProjectList = OptDatabaseService.DefaultService.PullFromLocalDBWithQuery<AllocatedProject>(Constants.Get_Allocated_Projects_Query, "");
                    else
                        _allocatedProjectList = App.AllocatedProjectList;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncAllocatedProjects");
            }
            return _allocatedProjectList;
        }

        /// <summary>
        /// To Fetch last 2 months time entry details
        /// </summary>
        /// <returns></returns>
        public List<TimeEntry> GetSyncTimeEntry()
        {
            List<TimeEntry> _timeEntryList = new List<TimeEntry>();
            try
            {
                if (App.NetworkStatus)
                {
                    var _timeEntryUri = new StringBuilder();
                    DateTime datetime = OptDatabaseService.DefaultService.GetTimeEntryMaxUpdatedDate();

                    _timeEntryUri.Append(Constants.Trirriga_API_URL);
                    _timeEntryUri.Append(Constants.TIME_ENTRY_ACTION);
                    _timeEntryUri.Append("&date=");
                    _timeEntryUri.Append(datetime.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));

                    //Api call
                    _timeEntryList = GenericMethods.GetResponseFromServer<TimeEntry>(_timeEntryUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);

                    // Update Local Data Base
                    foreach (var item in _timeEntryList)
                    {
                        // Rows from the server are cleared of the offline flag, so the
                        // IsOfflineSync = 1 queries do not treat them as offline changes.
                        item.IsOfflineSync = false;
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(item);
                    }

                    // The query limits the result to non-deleted entries from the start of the
                    // month two months back. Older rows stay in the database but are not returned.
                    _timeEntryList = OptDatabaseService.DefaultService.PullFromLocalDBWithQuery<TimeEntry>(Constants.Get_Time_Entry_Query, "");
                }
                else
                {
                    // Fetching from Database
                    if (App.TimeEntryList == null || App.TimeEntryList.Count == 0)
                        _timeEntryList = OptDatabaseService.DefaultService.PullFromLocalDBWithQuery<TimeEntry>(Constants.Get_Time_Entry_Query, "");
                    else
                        _timeEntryList = App.TimeEntryList;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncTimeEntry");
            }
            return _timeEntryList;
        }

        /// <summary>
        /// Works only online. It fetches this user's time entries deleted on the server since the
        /// stored date, saves the newest deletion record and removes each deleted entry from the
        /// local TimeEntry table. Offline it does nothing.
        /// </summary>
        public void GetDeletedTimeEntries()
        {
            try
            {
                if (App.NetworkStatus)
                {
                    var deleteTimeEntryUri = new StringBuilder();
                    DateTime datetime = OptDatabaseService.DefaultService.GetDeletedTimeEntryMaxUpdatedDate();

                    deleteTimeEntryUri.Append(Constants.Trirriga_API_URL);
                    deleteTimeEntryUri.Append(Constants.GET_DELETED_TIME_ENTRY_ACTION);
                    deleteTimeEntryUri.Append("&date=");
                    deleteTimeEntryUri.Append(datetime.ToString(Constants.Sync_Date_Format, CultureInfo.InvariantCulture).Replace("-", "/"));
                    deleteTimeEntryUri.Append("&peopleRecordId=");
                    // Needs a logged-in user; if App.UserDetails or its User is null, the
                    // exception is caught below and nothing is deleted.
                    deleteTimeEntryUri.Append(App.UserDetails.User.RecordId);

                    //API Call
                    var deletedTERecordList = GenericMethods.GetResponseFromServer<DeletedTimeEntry>(deleteTimeEntryUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);
                    // Nothing changes when the reply is empty, which is also what a failed request
                    // returns.
                    if (deletedTERecordList != null && deletedTERecordList.Count > 0)
                    {
                        // Picks the record with the greatest LastModifiedDate, taking the first of
                        // any ties, and saves only that one, with its ID forced to 1. For example,
                        // given three records dated d1 < d2 < d3, only the d3 record is stored.
                        var deletedTE = deletedTERecordList.Where(x => x.LastModifiedDate == deletedTERecordList.Max(y => y.LastModifiedDate)).FirstOrDefault();
                        deletedTE.ID = 1;
                        OptDatabaseService.DefaultService.InsertUpdateDataInDB(deletedTE);
                        foreach (var item in deletedTERecordList)
                        {
                            // The RecordId of each deleted record is used as the TimeEntry primary
                            // key for the local delete.
                            OptDatabaseService.DefaultService.DeleteDataByPrimaryKeyInDB<TimeEntry>(item.RecordId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetSyncAllocatedProjects");
            }
        }

       /// <summary>
       /// To Fetch Due Time Entry Count
       /// </summary>
       /// <returns></returns>
        public DueTimeEntryCount GetDueTimeEntryCount()
        {
            // Unlike the sync methods, this call does not check App.NetworkStatus and sends no
            // date. An empty reply, a failed request or an exception all leave Data as "0";
            // otherwise the first returned record is used.
            DueTimeEntryCount _dueTimeEntryCount = new DueTimeEntryCount();
            try
            {
                var dueTimeEntryUri = new StringBuilder();

                dueTimeEntryUri.Append(Constants.Trirriga_API_URL);
                dueTimeEntryUri.Append(Constants.DUE_TIME_ENTRY_COUNT);

                //API Call
                var dueEntryCounts = GenericMethods.GetResponseFromServer<DueTimeEntryCount>(dueTimeEntryUri.ToString(), null, OptimizeEnums.HttpVerb.GET, true);
                if (dueEntryCounts != null && dueEntryCounts.Count > 0)
                    _dueTimeEntryCount = dueEntryCounts.First();
                else
                    _dueTimeEntryCount.Data = "0";
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetDueTimeEntryCountTaskType");
                _dueTimeEntryCount.Data = "0";
            }
            return _dueTimeEntryCount;
        }

        /// <summary>
        /// To check user session
        /// </summary>
        /// <param name="tokenString"></param>
        /// <returns></returns>
        public string CheckUserSession(string tokenString)
        {
            // Returns the Status of the first reply record, or "Error" when the reply is empty,
            // the request fails or an exception occurs. The device token is appended to the URL
            // without encoding.
            var CheckSessionResult = "Error";
            try
            {
                var CheckSessionUrl = new StringBuilder();
                CheckSessionUrl.Append(Constants.Trirriga_API_URL);
                CheckSessionUrl.Append(Constants.CHECK_USER_SESSION);
                CheckSessionUrl.Append("&userRecordId=");
                CheckSessionUrl.Append(App.UserDetails.User.RecordId);
                CheckSessionUrl.Append("&DeviceToken=");
                CheckSessionUrl.Append(tokenString);

                var aPIResponseModel = GenericMethods.GetResponseFromServer<APIResponseModel>(CheckSessionUrl.ToString(), null, OptimizeEnums.HttpVerb.GET, true);
                if (aPIResponseModel != null && aPIResponseModel.Count > 0)
                {
                    CheckSessionResult = aPIResponseModel.FirstOrDefault().Status;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "CheckUserSession");
            }
            return CheckSessionResult;
        }
        #region Common
        /// <summary>
        /// There is nothing to release; this only suppresses finalization so the service can sit in
        /// a using block.
        /// </summary>
        public void Dispose()
        {
            try
            {
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }
        #endregion Common
    }
}
