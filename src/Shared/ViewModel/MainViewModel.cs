/*
 * Syncs time entries saved on the phone with the remote time-sheet service and exposes one
 * bindable text property. OperationsForOfflineTimeEntries reads rows flagged for offline sync from
 * the local database and splits them into deleted and live entries. Deleted ids go to
 * SubmitDeletedOfflineEntryToTrirriga, and live entries go to SubmitOfflineTimeEntryToTrirriga,
 * which packs them into one pipe-delimited TrirrigaTimeEntry. When at least twelve hours have
 * passed since the stored timestamp and the upload succeeded, it clears the local tables and
 * fetches entries back into App.TimeEntryList. The IsUpdateStatusWorking flag stops a second run
 * from starting while one is in progress.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZenneTia.TordaBex.Optimize.Shared.Business.Services;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Shared.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for MainText; it is written only through Set, so bindings get change
        /// notifications.
        /// </summary>
        private string mainText;
        /// <summary>
        /// Re-entry guard for OperationsForOfflineTimeEntries. It is set when a run starts and
        /// cleared on every exit path of that run, including the continuation and the outer catch.
        /// </summary>
        bool IsUpdateStatusWorking = false;

        public MainViewModel()
        {
            // Going through the property rather than the field also raises PropertyChanged for any
            // early binding.
            MainText = "Home Page";
        }

        public string MainText
        {
            get { return mainText; }
            // MvvmLight's Set stores the value and raises PropertyChanged only when the new value
            // differs from the current one.
            set { Set(ref this.mainText, value); }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or observe its failures. Every
        /// exception is therefore caught and mailed here rather than left to propagate to the
        /// caller.
        /// </summary>
        public async void OperationsForOfflineTimeEntries(string recordId, string userName)
        {
            try
            {
                // A run needs a record id, a user name and loaded user details, and no other run
                // in progress. Otherwise it only clears the guard flag.
                if (!string.IsNullOrEmpty(recordId) && !string.IsNullOrEmpty(userName) && App.UserDetails != null && !IsUpdateStatusWorking)
                {
                    IsUpdateStatusWorking = true;
                    bool dataToSync = false;

                    // Only rows with IsOfflineSync = 1 are read. If this list is null or empty,
                    // the else branch handles only the twelve-hour cache reset.
                    List<TimeEntry> offlineEntries = OptDatabaseService.DefaultService.PullFromLocalDBWithQuery<TimeEntry>("SELECT * FROM 'TimeEntry' where IsOfflineSync = 1", "");
                    if (offlineEntries != null && offlineEntries.Count > 0)
                    {
                        dataToSync = true;
                        // No progress dialog is shown on the Splash or Login screens. Elsewhere it
                        // is shown before the background work starts.
                        if (App.currentPage != "Splash" && App.currentPage != "Login")
                        {
                            // Android views may only be touched on the UI thread, so showing the
                            // progress message is marshalled there from wherever this method runs.
                            App.activity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    ((Droid.Global)App.activity.ApplicationContext).ShowHideProgressWithMsg(true, "Syncing offline data. Please wait!");
                                }
                                catch (Exception ex)
                                {
                                    ((Droid.Global)App.activity.ApplicationContext).LogException(ex, "UpdateStatus11");
                                }
                            });
                        }
                        // The network and database work runs on a pool thread, and the
                        // continuation is scheduled on the caller's synchronization context. The
                        // await covers the whole chain, so the code after it runs only once the
                        // continuation has finished.
                        await Task.Factory.StartNew(() =>
                          {
                              try
                              {
                                  // With no network, nothing is uploaded or deleted. The rows keep
                                  // IsOfflineSync = 1 and are picked up by a later run.
                                  if (App.NetworkStatus)
                                  {
                                      // Entries marked Deleted supply only their record ids for
                                      // deletion. The rest are uploaded as whole entries.
                                      List<long?> deletedRecordIds = offlineEntries.Where(x => x.Deleted == true).Select(x => x.RecordId).ToList();
                                      List<TimeEntry> tsEntries = offlineEntries.Where(x => x.Deleted == false).ToList();
                                      if (deletedRecordIds != null && deletedRecordIds.Count > 0)
                                      {

                                          // Ids whose decimal form has exactly 16 digits are only
                                          // removed from the local table. For example,
                                          // 1234567890123456 is deleted locally, while 4567 is
                                          // passed to the server delete on the next call.
                                          List<long?> deletedFromApi = deletedRecordIds.Where(x => x.Value.ToString().Length == 16).ToList();

                                          if (deletedFromApi != null && deletedFromApi.Count > 0)
                                          {
                                              foreach (var item in deletedFromApi)
                                              {
                                                  OptDatabaseService.DefaultService.DeleteDataByPrimaryKeyInDB<TimeEntry>(item);
                                              }
                                          }
                                          // This list can be empty when every deleted id has 16
                                          // digits. In that case the server delete is still
                                          // called, with the id string "0".
                                          SubmitDeletedOfflineEntryToTrirriga(deletedRecordIds.Where(x => x.Value.ToString().Length < 16).ToList());
                                      }
                                      // The result stays empty when there are no live entries to
                                      // upload, so the cache reset below is still allowed in that
                                      // case.
                                      string uploadResult = string.Empty;
                                      if (tsEntries != null && tsEntries.Count > 0) uploadResult = SubmitOfflineTimeEntryToTrirriga(tsEntries);

                                      // The local cache is cleared and the timestamp reset once
                                      // twelve hours have passed since LastOptimizeUseDate, unless
                                      // the upload failed and offline entries are still waiting. The
                                      // timestamp is written and parsed in the invariant culture, so
                                      // a change of the device culture does not break the parse.
                                      if (!string.IsNullOrEmpty(App.LastOptimizeUseDate) && (DateTime.UtcNow - DateTime.Parse(App.LastOptimizeUseDate, CultureInfo.InvariantCulture)).TotalHours >= 12 && App.NetworkStatus && string.IsNullOrEmpty(uploadResult))
                                      {
                                          OptDatabaseService.DefaultService.DeleteAllTableDB<TimeEntry>();
                                          OptDatabaseService.DefaultService.DeleteAllTableDB<DeletedTimeEntry>();
                                          // The timestamp is written back in the invariant culture
                                          // so the DateTime.Parse above can read it on a later
                                          // run. It is also committed to the user_details
                                          // preferences so it survives an app restart.
                                          App.LastOptimizeUseDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                                          ((Droid.Global)App.activity.ApplicationContext).user_details.Edit().PutString("LastOptimizeUseDate", App.LastOptimizeUseDate).Commit();
                                      }

                                      // After pushing local changes, the deleted-entry list is
                                      // requested and the server's entries are loaded into
                                      // App.TimeEntryList. This happens on every networked run,
                                      // whether or not the cache was cleared.
                                      using (OptimizeAPIService api = new OptimizeAPIService())
                                      {
                                          api.GetDeletedTimeEntries();
                                          App.TimeEntryList = api.GetSyncTimeEntry();
                                      }
                                  }
                              }
                              catch (Exception ex)
                              {
                                  // Failures in the background work are mailed and swallowed, so
                                  // the continuation still runs and clears the progress dialog and
                                  // the guard flag.
                                  GenericMethods.SendCrashedMail(ex, "OperationsForOfflineTimeEntries 111");
                              }
                          }).ContinueWith((t) =>
                          {
                              try
                              {
                                  // The Time Entry screen is reset only when offline rows existed.
                                  // That screen may be showing entries that have just been
                                  // uploaded or deleted.
                                  if (dataToSync)
                                  {
                                      // On that page the view model's items, dictionary, selected
                                      // date and weekend switch are emptied, and the current
                                      // activity is finished. Global.isFromDoneButton and
                                      // HomeActivity.boolIsFromLogin are set for whatever runs
                                      // next.
                                      if(App.currentPage == "Time Entry")
                                      {
                                          if (App.Locator.TimeEntryVM.Items != null && App.Locator.TimeEntryVM.Items.Count != 0)
                                              App.Locator.TimeEntryVM.Items.Clear();
                                          if (App.Locator.TimeEntryVM.entryDict != null && App.Locator.TimeEntryVM.entryDict.Count != 0)
                                              App.Locator.TimeEntryVM.entryDict.Clear();
                                          App.Locator.TimeEntryVM.SelectedDate = string.Empty;
                                          App.Locator.TimeEntryVM.IsEnableWeekend = false;
                                          Droid.Global.isFromDoneButton = true;
                                          Droid.HomeActivity.boolIsFromLogin = false;
                                          App.activity.Finish();
                                      }
                                  }
                                  ((Droid.Global)App.activity.ApplicationContext).ShowHideProgress(false);
                                  // The flag is cleared here as well as after the await, so it is
                                  // already clear when the continuation ends.
                                  IsUpdateStatusWorking = false;
                              }
                              catch (Exception ex)
                              {
                                  ((Droid.Global)App.activity.ApplicationContext).ShowHideProgress(false);
                                  IsUpdateStatusWorking = false;
                                  // An exception while resetting the screen still hides the
                                  // progress dialog and frees the guard before it is mailed.
                                  GenericMethods.SendCrashedMail(ex, "OnNetworkStatusChanged 222");
                              }


                          }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        // With nothing to upload, the only work is the twelve-hour reset. Here the
                        // server fetch happens only inside that reset, not on every run.
                        await Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(App.LastOptimizeUseDate) && (DateTime.UtcNow - DateTime.Parse(App.LastOptimizeUseDate, CultureInfo.InvariantCulture)).TotalHours >= 12 && App.NetworkStatus)
                                {
                                    OptDatabaseService.DefaultService.DeleteAllTableDB<TimeEntry>();
                                    OptDatabaseService.DefaultService.DeleteAllTableDB<DeletedTimeEntry>();
                                    App.LastOptimizeUseDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                                    ((Droid.Global)App.activity.ApplicationContext).user_details.Edit().PutString("LastOptimizeUseDate", App.LastOptimizeUseDate).Commit();

                                    using (OptimizeAPIService api = new OptimizeAPIService())
                                    {
                                        api.GetDeletedTimeEntries();
                                        App.TimeEntryList = api.GetSyncTimeEntry();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are mailed and not rethrown, so the empty continuation
                                // and the flag reset after the await still run.
                                GenericMethods.SendCrashedMail(ex, "OperationsForOfflineTimeEntries Inner 99");
                            }
                        }).ContinueWith((t) =>
                        {

                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    // This runs after the awaited chain, including its continuation, so the guard
                    // stays set for the whole sync.
                    IsUpdateStatusWorking = false;
                }
                else
                {
                    IsUpdateStatusWorking = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the background task, such as one from the local query,
                // frees the guard so a later call can run again.
                IsUpdateStatusWorking = false;
                GenericMethods.SendCrashedMail(ex, "OperationsForOfflineTimeEntries");
            }
        }

        /// <summary>
        /// This field is replaced with a new object at the start of each call to
        /// SubmitOfflineTimeEntryToTrirriga.
        /// </summary>
        TrirrigaTimeEntry trirrigaTimeEntry;
        /// <summary>
        /// Each field of the request becomes a column in which item i's value sits at position i,
        /// separated by "|". For example, two items with Hours 2 and 3.5 give Hours "2|3.5". The
        /// first item starts each column and later items append to it, so all columns keep the same
        /// number of segments.
        /// </summary>
        public string SubmitOfflineTimeEntryToTrirriga(List<TimeEntry> Items)
        {
            List<Shared.Business.Services.RequesterReturnModel> requesterReturnObj;
            try
            {
                string uploadResult = string.Empty;
                trirrigaTimeEntry = new TrirrigaTimeEntry();
                // With an empty list no column is set, and the new TrirrigaTimeEntry is sent with
                // its default field values.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (i == 0)
                    {
                        trirrigaTimeEntry.Billability = Items[i].Billability;
                        trirrigaTimeEntry.ResourceType = Items[i].ResourceType;
                        trirrigaTimeEntry.Currency = Items[i].Currency;
                        trirrigaTimeEntry.TimeEntryTaskGroup = Items[i].TimeEntryTaskGroup;
                        trirrigaTimeEntry.ProjectRecordId = Items[i].ProjectRecordId.ToString();
                        trirrigaTimeEntry.WorkTaskRecordId = Items[i].WorkTaskRecordId.ToString();
                        // PeopleRecordId comes from the logged-in user, not from the entry, so
                        // every segment carries the same id.
                        trirrigaTimeEntry.PeopleRecordId = App.UserDetails.User.RecordId.ToString();
                        trirrigaTimeEntry.ProjectName = Items[i].ProjectName;
                        trirrigaTimeEntry.ProjectType = Items[i].ProjectType;
                        // An empty SystemManagedTimeEntry or WeekEndTimeEntryFlag is sent as
                        // "false". This keeps a segment in place for every entry.
                        if (string.IsNullOrEmpty(Items[i].SystemManagedTimeEntry)) trirrigaTimeEntry.SystemManagedTimeEntry = "false";
                        else trirrigaTimeEntry.SystemManagedTimeEntry = Items[i].SystemManagedTimeEntry;
                        if (Items[i].MobileRecordId != null && Items[i].MobileRecordId != "")
                        {
                            trirrigaTimeEntry.MobileRecordId = Items[i].MobileRecordId;
                        }
                        else
                        {
                            // An entry without a MobileRecordId gets one built from the device
                            // UUID, a number derived from the current ticks and the current local
                            // time. This value is sent but not written back to the local row.
                            StringBuilder sb = new StringBuilder();
                            sb.Append(App.deviceUUID);
                            sb.Append(GetRandomNumber().ToString());
                            sb.Append(DateTime.Now.ToString());
                            trirrigaTimeEntry.MobileRecordId = sb.ToString();
                        }
                        // The date is sent as dd/MM/yyyy regardless of device culture.
                        // LastModifiedDate and the generated ids use the culture-dependent
                        // DateTime.Now.ToString() instead.
                        trirrigaTimeEntry.Date = Items[i].Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        trirrigaTimeEntry.LastModifiedDate = DateTime.Now.ToString();
                        // When Hours has an empty string form it is sent as "0", so the Hours
                        // column never has an empty segment.
                        trirrigaTimeEntry.Hours = !string.IsNullOrEmpty(Items[i].Hours.ToString()) ? Items[i].Hours.ToString() : "0";
                        // A literal "|" inside a comment would act as an extra separator and shift
                        // every following column, so it is swapped for "{0997}" before joining.
                        // A null comment is sent as an empty one.
                        trirrigaTimeEntry.Comment = Items[i].Comment?.Replace("|", "{0997}");
                        trirrigaTimeEntry.TaskType = Items[i].TaskType;
                        // A missing or zero RecordId is sent as "0". Non-zero ids are sent as they
                        // are.
                        if (Items[i].RecordId != null && Items[i].RecordId != 0)
                        {
                            trirrigaTimeEntry.RecordId = Items[i].RecordId.ToString();
                        }
                        else
                        {
                            trirrigaTimeEntry.RecordId = "0";
                        }
                        if (string.IsNullOrEmpty(Items[i].WeekEndTimeEntryFlag)) trirrigaTimeEntry.WeekEndTimeEntryFlag = "false";
                        else trirrigaTimeEntry.WeekEndTimeEntryFlag = Items[i].WeekEndTimeEntryFlag;
                    }
                    else
                    {
                        // From the second item on, the same rules as for the first item apply,
                        // with each value appended after a "|".
                        trirrigaTimeEntry.Billability = trirrigaTimeEntry.Billability + "|" + Items[i].Billability;
                        trirrigaTimeEntry.ResourceType = trirrigaTimeEntry.ResourceType + "|" + Items[i].ResourceType;
                        trirrigaTimeEntry.Currency = trirrigaTimeEntry.Currency + "|" + Items[i].Currency;
                        trirrigaTimeEntry.TimeEntryTaskGroup = trirrigaTimeEntry.TimeEntryTaskGroup + "|" + Items[i].TimeEntryTaskGroup;
                        trirrigaTimeEntry.ProjectRecordId = trirrigaTimeEntry.ProjectRecordId + "|" + Items[i].ProjectRecordId;
                        trirrigaTimeEntry.WorkTaskRecordId = trirrigaTimeEntry.WorkTaskRecordId + "|" + Items[i].WorkTaskRecordId;
                        trirrigaTimeEntry.PeopleRecordId = trirrigaTimeEntry.PeopleRecordId + "|" + App.UserDetails.User.RecordId;
                        trirrigaTimeEntry.ProjectName = trirrigaTimeEntry.ProjectName + "|" + Items[i].ProjectName;
                        trirrigaTimeEntry.ProjectType = trirrigaTimeEntry.ProjectType + "|" + Items[i].ProjectType;
                        if (string.IsNullOrEmpty(Items[i].SystemManagedTimeEntry)) trirrigaTimeEntry.SystemManagedTimeEntry = trirrigaTimeEntry.SystemManagedTimeEntry + "|false";
                        else trirrigaTimeEntry.SystemManagedTimeEntry = trirrigaTimeEntry.SystemManagedTimeEntry + "|" + Items[i].SystemManagedTimeEntry;
                        if (Items[i].MobileRecordId != null && Items[i].MobileRecordId != "")
                        {
                            trirrigaTimeEntry.MobileRecordId = trirrigaTimeEntry.MobileRecordId + "|" + Items[i].MobileRecordId;
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(App.deviceUUID);
                            sb.Append(GetRandomNumber().ToString());
                            sb.Append(DateTime.Now.ToString());
                            trirrigaTimeEntry.MobileRecordId = trirrigaTimeEntry.MobileRecordId + "|" + sb.ToString();
                        }
                        trirrigaTimeEntry.Date = trirrigaTimeEntry.Date + "|" + Items[i].Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        // Concatenating DateTime.Now gives the same culture-dependent text as the
                        // explicit ToString() used for the first item.
                        trirrigaTimeEntry.LastModifiedDate = trirrigaTimeEntry.LastModifiedDate + "|" + DateTime.Now;
                        trirrigaTimeEntry.Hours = trirrigaTimeEntry.Hours + "|" + (!string.IsNullOrEmpty(Items[i].Hours.ToString()) ? Items[i].Hours.ToString() : "0");
                        // The null-conditional Replace yields null for a null comment. String
                        // concatenation turns that into an empty segment, so the column count is
                        // kept.
                        trirrigaTimeEntry.Comment = trirrigaTimeEntry.Comment + "|" + Items[i].Comment?.Replace("|", "{0997}");
                        trirrigaTimeEntry.TaskType = trirrigaTimeEntry.TaskType + "|" + Items[i].TaskType;
                        if (Items[i].RecordId != null && Items[i].RecordId != 0)
                        {
                            trirrigaTimeEntry.RecordId = trirrigaTimeEntry.RecordId + "|" + Items[i].RecordId;
                        }
                        else
                        {
                            trirrigaTimeEntry.RecordId = trirrigaTimeEntry.RecordId + "|0";
                        }
                        if (string.IsNullOrEmpty(Items[i].WeekEndTimeEntryFlag)) trirrigaTimeEntry.WeekEndTimeEntryFlag = trirrigaTimeEntry.WeekEndTimeEntryFlag + "|false";
                        else trirrigaTimeEntry.WeekEndTimeEntryFlag = trirrigaTimeEntry.WeekEndTimeEntryFlag + "|" + Items[i].WeekEndTimeEntryFlag;
                    }
                }
                using (Shared.Business.Services.TimeEntryTrirrigaService service = new Shared.Business.Services.TimeEntryTrirrigaService())
                {
                    // An empty string means every entry was saved; "Failed" means some are still
                    // only on the phone.
                    requesterReturnObj = service.ProcessTimeSheetEntry(trirrigaTimeEntry, true, null, true);
                    // A null response or any returned item whose Status is not exactly
                    // "Successful" marks the whole batch as failed. The caller then skips clearing
                    // the local cache.
                    if (requesterReturnObj == null || requesterReturnObj.Any(x => x.Status != "Successful"))
                        uploadResult = "Failed";
                }
                return uploadResult;
            }
            catch (Exception ex)
            {
                // An exception counts as a failed upload, so the offline rows are not cleared by
                // the caller.
                GenericMethods.SendCrashedMail(ex, "SubmitOfflineTimeEntryToTrirriga");
                return "Failed";
            }
        }
        /// <summary>
        /// The record ids are joined with commas and sent in a single delete request; for example,
        /// [101, 205] gives "101,205". An empty list leaves the string as "0", and that value is
        /// sent.
        /// </summary>
        public void SubmitDeletedOfflineEntryToTrirriga(List<long?> recordIds)
        {
            try
            {
                string ids = "0";
                for (int i = 0; i < recordIds.Count; i++)
                {
                    if (i == 0)
                    {
                        ids = recordIds[i].ToString();
                    }
                    else
                    {
                        ids = ids + "," + recordIds[i].ToString();
                    }
                }
                using (Shared.Business.Services.TimeEntryTrirrigaService service = new Shared.Business.Services.TimeEntryTrirrigaService())
                {
                    // The service's return value is ignored. Errors surface only as exceptions,
                    // which are mailed below without being rethrown.
                    service.MultipleDeleteTimeSheetEntry(ids, true);
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "SubmitOfflineTimeEntryToTrirriga");
            }
        }
        /// <summary>
        /// Builds a number from the current tick count by dropping its first four digits. For
        /// example, an 18-digit tick count becomes the number formed by its last 14 digits. Two
        /// calls within the same tick return the same value.
        /// </summary>
        private long GetRandomNumber()
        {
            try
            {
                string ticks = DateTime.Now.Ticks.ToString();
                // Remove(0, 4) throws on a string shorter than four characters; the catch turns
                // that case into 0.
                ticks = ticks.Remove(0, 4);
                return Convert.ToInt64(ticks);
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetRandomNumber");
                // On any failure the generated MobileRecordId gets "0" in place of the
                // tick-derived digits.
                return 0;
            }
        }
    }
}
