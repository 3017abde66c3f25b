/*
 * Backs a time sheet screen for one day at a time. It builds rows for the selected date from the
 * cached entries in App.TimeEntryList or from the project lists held by App, checks them, and
 * saves or deletes them. Depending on App.NetworkStatus, that work goes either through
 * TimeEntryTrirrigaService or only to the local database. Rows are staged in entryDict and copied
 * into Items, which the save, delete and check methods read. Each row carries its stored TimeEntry
 * as TimeEntryList[0], and ItemFlag 1 marks a row built from a project list that has not been
 * submitted yet. SelectedDate, kept as text and parsed again wherever it is needed, ties together
 * which day is shown, saved or deleted. The day-stepping methods set newDate and AlertMessage, and
 * each method that does work reports exceptions through GenericMethods.SendCrashedMail and falls
 * back to a neutral result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZenneTia.TordaBex.Optimize.Shared.Business.Services;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.Text;
using System.Net.NetworkInformation;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    /// <summary>
    /// Holds the state of one day's entry screen; most bindable properties go through MvvmLight's
    /// Set, which raises PropertyChanged only when the new value differs from the stored one.
    /// </summary>
    public class TimeEntryViewModel : ViewModelBase
    {
        #region Private Variables

        private string projectName = string.Empty;
        /// <summary>
        /// Text from the helping-hand search; ExecuteRefreshCommand matches it first against
        /// project names and then against task names in App.CommonProjectList, and clears it
        /// afterwards.
        /// </summary>
        private string helpingHand;
        private string companyInternal;
        private string projectType;
        private float hour;
        private string taskGroup;
        private string task;
        private RelayCommand refreshCommand;
        private string selectedProject;
        private string selectedDate;
        /// <summary>
        /// Staging list that the row builders append to. Items is assigned new collections copied
        /// from it, never this instance, so a later removal from Items does not reach entryDict;
        /// this is why CancelButton_Click removes the same index from both. Cleanup sets it to
        /// null, and the builders recreate it when they find it null.
        /// </summary>
        public ObservableCollection<TimeEntryCollection> entryDict = new ObservableCollection<TimeEntryCollection>();

        private bool isFromHelpingHand;
        /// <summary>
        /// Public field that also backs IsCopyFromPrevious; writing the field directly changes the
        /// mode ExecuteRefreshCommand reads without raising PropertyChanged.
        /// </summary>
        public bool isCopyFromPrevious;
        bool isEnableWeekend = false;
        private DateTime timeEntryDate;
        private string _alertMessage;
        /// <summary>
        /// Set by SubmitOfflineTimeEntry when an updated row matches a cached entry, and by
        /// SubmitOnlineTimeEntry from each returned status in turn; Cleanup resets it.
        /// </summary>
        public bool isSaved = false;
        /// <summary>
        /// Target day computed by GetNextDate, CopyToNextDay, GetPreviousDate and
        /// CopyFromPreviousDay, each of which resets it to default(DateTime) before working it out.
        /// </summary>
        public DateTime newDate;

        private List<string> projectList;
        private bool isButtonSelected = false;
        private string totalHours = "0";
        private bool isCopyToNext;
        /// <summary>
        /// When set, ExecuteRefreshCommand clears entryDict before loading the entries of
        /// SelectedDate, so rows left from the day shown before are dropped.
        /// </summary>
        public bool isNextDay;
        public bool isPreviousDay;
        #endregion

        #region Public Variables

        /// <summary>
        /// A plain auto-property: assigning a new collection raises no PropertyChanged, unlike the
        /// Set-based properties around it.
        /// </summary>
        public ObservableCollection<TimeEntryCollection> Items { get; set; }
        /// <summary>
        /// Rebuilt by each SubmitOnlineTimeEntry call, and afterwards left holding the last packed
        /// request.
        /// </summary>
        public TrirrigaTimeEntry trirrigaTimeEntry { get; set; }

        /// <summary>
        /// Recomputed by CancelButton_Click: true when the rows in Items differ from the cached
        /// entries for SelectedDate, false when they match.
        /// </summary>
        public bool IsButtonSelected
        {
            get { return isButtonSelected; }
            set
            {
                Set(() => IsButtonSelected, ref isButtonSelected, value);
            }
        }
        public string TotalHours
        {
            get { return totalHours; }
            set
            {
                Set(() => TotalHours, ref totalHours, value);
            }
        }
        public DateTime TimeEntryDate
        {
            get
            {
                return timeEntryDate;
            }
            set
            {
                Set(() => TimeEntryDate, ref timeEntryDate, value);
            }
        }

        public string ProjectName
        {
            get { return projectName; }
            set
            {
                Set(() => ProjectName, ref projectName, value);
            }
        }

        public string HelpingHand
        {
            get { return helpingHand; }
            set
            {
                Set(() => HelpingHand, ref helpingHand, value);
            }
        }

        public string CompanyInternal
        {
            get { return companyInternal; }
            set
            {
                Set(() => CompanyInternal, ref companyInternal, value);
            }
        }

        public string ProjectType
        {
            get { return projectType; }
            set
            {
                Set(() => ProjectType, ref projectType, value);
            }
        }

        public string TaskGroup
        {
            get { return taskGroup; }
            set
            {
                Set(() => TaskGroup, ref taskGroup, value);
            }
        }

        public string Task
        {
            get { return task; }
            set
            {
                Set(() => Task, ref task, value);
            }
        }

        public float Hour
        {
            get { return hour; }
            set
            {
                Set(() => Hour, ref hour, value);
            }
        }

        /// <summary>
        /// Names for the project picker, rebuilt near the end of ExecuteRefreshCommand with the
        /// prompt text at index 0.
        /// </summary>
        public List<string> ProjectList
        {
            get { return projectList; }
            set { Set(ref projectList, value); }
        }
        public string SelectedProject
        {
            get { return selectedProject; }
            set { Set(ref selectedProject, value); }
        }
        /// <summary>
        /// When false, Saturday and Sunday are skipped or refused when stepping between days,
        /// rejected by ValidateTimeEntryData, and replaced by the Friday before when RefreshCommand
        /// picks a default day. Its text form is stored on each saved entry as
        /// WeekEndTimeEntryFlag.
        /// </summary>
        public bool IsEnableWeekend
        {
            get
            {
                return isEnableWeekend;
            }
            set
            {
                Set(() => IsEnableWeekend, ref isEnableWeekend, value);
            }
        }
        /// <summary>
        /// The shown day as text. ExecuteRefreshCommand writes it in the invariant form 'ddd, dd
        /// MMM yyyy', and the other methods parse it back with DateTime.TryParse; text that does
        /// not parse gives default(DateTime) without an error.
        /// </summary>
        public string SelectedDate
        {
            get { return selectedDate; }
            set
            {
                Set(() => SelectedDate, ref selectedDate, value);
            }
        }
        /// <summary>
        /// When true, the next RefreshCommand adds rows for the HelpingHand search instead of
        /// loading the saved entries for SelectedDate; the command then resets it to false.
        /// </summary>
        public bool IsFromHelpingHand
        {
            get { return isFromHelpingHand; }
            set
            {
                Set(() => IsFromHelpingHand, ref isFromHelpingHand, value);
            }
        }
        public bool IsCopyFromPrevious
        {
            get { return isCopyFromPrevious; }
            set
            {
                Set(() => IsCopyFromPrevious, ref isCopyFromPrevious, value);
            }
        }
        /// <summary>
        /// Cleared at the start of each day-stepping method, and set to the reason text when one of
        /// them refuses a step.
        /// </summary>
        public string AlertMessage
        {
            get { return _alertMessage; }
            set
            {
                Set(() => AlertMessage, ref _alertMessage, value);
            }
        }
        /// <summary>
        /// When set, ExecuteRefreshCommand clears entryDict and loads the entries of SelectedDate,
        /// not those of newDate.
        /// </summary>
        public bool IsCopyToNext
        {
            get { return isCopyToNext; }
            set
            {
                Set(() => IsCopyToNext, ref isCopyToNext, value);
            }
        }

        /// <summary>
        /// Filled by GetProjectDetailsFromPicker from the first allocation that matches the picked
        /// project and date; ProjStartDate and ProjEndDate come from the same allocation.
        /// </summary>
        public string ProjectId
        {
            get { return projectId; }
            set
            {
                Set(() => ProjectId, ref projectId, value);
            }
        }
        private string projectId;
        private string projStartDate;

        public string ProjStartDate
        {
            get { return projStartDate; }
            set { Set(() => ProjStartDate, ref projStartDate, value); }
        }
        private string projEndDate;

        public string ProjEndDate
        {
            get { return projEndDate; }
            set { Set(() => ProjEndDate, ref projEndDate, value); }
        }
        #endregion

        #region Constructor
        public TimeEntryViewModel()
        {

        }
        #endregion

        #region RefreshCommand
        /// <summary>
        /// Created on first access and reused afterwards; it has no CanExecute delegate, so it can
        /// run at any time, and it runs ExecuteRefreshCommand.
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new RelayCommand(ExecuteRefreshCommand));

            }
        }

        /// <summary>
        /// Adds one new row for each allocation of the picked project whose allocation period
        /// covers SelectedDate. Nothing changes when App.AllocatedProjectList is null or empty, or
        /// when no allocation matches.
        /// </summary>
        public void GetProjectDetailsFromPicker(string selectedProject)
        {
            try
            {
                if (App.AllocatedProjectList != null && App.AllocatedProjectList.Count != 0)
                {
                    DateTime seldate;
                    DateTime.TryParse(SelectedDate, out seldate);
                    // Both ends are inclusive and compared by date only, so an allocation that
                    // ends on the selected day still counts. The allocation dates are nullable,
                    // and a null one throws here and ends in the catch.
                    List<AllocatedProject> projDetails = App.AllocatedProjectList.Where(x => x.ProjectName == selectedProject && x.AllocationStartDate.Value.Date <= seldate.Date && x.AllocationEndDate.Value.Date >= seldate.Date.Date).ToList();
                    if (projDetails.Count != 0 && projDetails != null)
                    {
                        // With several matching allocations, the id and period fields take the
                        // first one, while a row is still added for every match.
                        ProjectId = projDetails.FirstOrDefault().RecordId.ToString();
                        ProjStartDate = projDetails.FirstOrDefault().AllocationStartDate.ToString();
                        ProjEndDate = projDetails.FirstOrDefault().AllocationEndDate.ToString();
                        if (entryDict == null)
                            entryDict = new ObservableCollection<TimeEntryCollection>();
                        // New rows get ItemFlag 1 and Hours '0', plus a zero-hour TimeEntry
                        // carrying the project's ids, currency, billability and task group for the
                        // later save.
                        for (int i = 0; i < projDetails.Count; i++)
                        {
                            TimeEntryCollection timeEntry = new TimeEntryCollection();

                            timeEntry.Title = projDetails[i].ProjectName;
                            timeEntry.ProjectType = projDetails[i].TaskName;
                            timeEntry.ItemFlag = 1;
                            timeEntry.TimeEntryList = new ObservableCollection<TimeEntry>();
                            timeEntry.Hours = "0";
                            timeEntry.TimeEntryList.Add(new TimeEntry() { ProjectName = projDetails[i].ProjectName, ProjectType = projDetails[i].TaskName, ResourceType = "Person", Currency = projDetails[i].Currency, Billability = projDetails[i].Billability, ProjectRecordId = projDetails[i].RecordId, WorkTaskRecordId = projDetails[i].WorkTaskId, TimeEntryTaskGroup = projDetails[i].TimeEntryTaskGroup, Hours = 0 });
                            entryDict.Add(timeEntry);
                        }
                        if (entryDict != null && entryDict.Count != 0)
                        {
                            // The whole staging list is reversed, not only the new rows: with [A,
                            // B] already present and C added, the order becomes [C, B, A], so the
                            // newest row comes first.
                            entryDict = new ObservableCollection<TimeEntryCollection>(entryDict.Reverse().ToList());
                            Items = (new ObservableCollection<TimeEntryCollection>(entryDict));
                        }
                        else
                            Items = (new ObservableCollection<TimeEntryCollection>());
                    }
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetProjectDetailsFromPicker");
            }
        }


        /// <summary>
        /// Finds the day after selectedDate that may be shown. It stores that day in newDate and
        /// returns true, or sets AlertMessage and returns false.
        /// </summary>
        public bool GetNextDate(string selectedDate)
        {
            try
            {
                AlertMessage = string.Empty;
                DateTime todayDate;
                DateTime.TryParse(selectedDate, out todayDate);
                // Because newDate is reset here, a refused step can leave it at default(DateTime),
                // or at a computed day that then failed the month check.
                newDate = new DateTime();
                // thisFriday is the Friday of the current Sunday-to-Saturday week. On a
                // Wednesday diff is 2, on a Saturday -1, on a Sunday 5.
                int startOfWeek = (int)DayOfWeek.Friday;
                int diff = startOfWeek - (int)DateTime.Now.DayOfWeek;
                DateTime thisFriday = DateTime.Now.Date.AddDays(diff == 0 ? 0 : diff);
                // Worked case on a Wednesday with weekends off. thisFriday is two days ahead, so
                // Monday steps to Tuesday, and last Friday steps to this Monday (+3). This Friday
                // itself is refused as a future date.
                if (todayDate.Date <= thisFriday)
                {
                    if (todayDate.Date < thisFriday)
                    {
                        if (IsEnableWeekend)
                        {
                            newDate = todayDate.AddDays(1);
                        }
                        else
                        {
                            // With weekends off, Friday jumps over the weekend to Monday and a
                            // Saturday start is refused; a Sunday start falls to the last branch
                            // and moves to Monday.
                            if (todayDate.DayOfWeek == DayOfWeek.Friday)
                            {
                                newDate = todayDate.AddDays(3);
                            }
                            else if (todayDate.DayOfWeek == DayOfWeek.Saturday)
                            {
                                AlertMessage = "Please enable weekend time Entry";
                                return false;
                            }
                            else
                            {
                                newDate = todayDate.AddDays(1);
                            }
                        }

                    }
                    else if (todayDate.Date == thisFriday && IsEnableWeekend)
                    {
                        // Only with weekends on may the step go from this Friday to this Saturday.
                        newDate = todayDate.AddDays(1);
                    }
                    else
                    {
                        AlertMessage = "Time entry cannot be filled for future dates!";
                        return false;
                    }
                    bool isValidServerDate = validateServerDate();
                    // The target month must be the current month or one of the two before it,
                    // compared by month number only: in May, March through May pass and February
                    // is refused.
                    if (newDate.Date.Month > (DateTime.Now.Date.Month - 3) && newDate.Date.Month <= DateTime.Now.Date.Month)
                    {
                        // Only a Saturday target skips the validateServerDate result.
                        if (newDate.DayOfWeek <= DayOfWeek.Friday)
                        {
                            if (isValidServerDate)
                                return true;
                            else
                            {
                                AlertMessage = "Time entry cannot be filled for future dates!";
                                return false;
                            }
                        }
                        else
                            return true;
                    }
                    else
                    {
                        AlertMessage = "Time entry cannot be filled for future dates!";
                        return false;
                    }
                }
                else
                {
                    AlertMessage = "Time entry cannot be filled for future dates!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetNextDate");
                return false;
            }
        }

        /// <summary>
        /// Applies the same rules and messages as GetNextDate to currentDate and leaves the allowed
        /// target day in newDate; ExecuteRefreshCommand in copy-to-next mode still loads the
        /// entries of SelectedDate.
        /// </summary>
        public bool CopyToNextDay(string currentDate)
        {
            try
            {
                AlertMessage = string.Empty;
                DateTime todayDate;
                DateTime.TryParse(currentDate, out todayDate);
                newDate = new DateTime();
                // As in GetNextDate, the limit comes from the device clock, not from currentDate,
                // so the same currentDate can be refused now and allowed in a later week.
                int startOfWeek = (int)DayOfWeek.Friday;
                int diff = startOfWeek - (int)DateTime.Now.DayOfWeek;
                DateTime thisFriday = DateTime.Now.Date.AddDays(diff == 0 ? 0 : diff);
                if (todayDate.Date <= thisFriday)
                {
                    if (todayDate.Date < thisFriday)
                    {
                        if (IsEnableWeekend)
                        {
                            newDate = todayDate.AddDays(1);
                        }
                        else
                        {
                            if (todayDate.DayOfWeek == DayOfWeek.Friday)
                            {
                                newDate = todayDate.AddDays(3);
                            }
                            else if (todayDate.DayOfWeek == DayOfWeek.Saturday)
                            {
                                AlertMessage = "Please enable weekend time Entry";
                                return false;
                            }
                            else
                            {
                                newDate = todayDate.AddDays(1);
                            }
                        }
                    }
                    else if (todayDate.Date == thisFriday && IsEnableWeekend)
                    {
                        newDate = todayDate.AddDays(1);
                    }
                    else
                    {
                        AlertMessage = "Time entry cannot be filled for future dates!";
                        return false;
                    }
                    // From here on the month window and the Saturday exception match GetNextDate
                    // exactly.
                    bool isValidServerDate = validateServerDate();
                    if (newDate.Date.Month > (DateTime.Now.Date.Month - 3) && newDate.Date.Month <= DateTime.Now.Date.Month)
                    {
                        if (newDate.DayOfWeek <= DayOfWeek.Friday)
                        {
                            if (isValidServerDate)
                                return true;
                            else
                            {
                                AlertMessage = "Time entry cannot be filled for future dates!";
                                return false;
                            }
                        }
                        else
                            return true;
                    }
                    else
                    {
                        AlertMessage = "Time entry cannot be filled for future dates!";
                        return false;
                    }
                }
                else
                {
                    AlertMessage = "Time entry cannot be filled for future dates!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "CopyToNextDay");
                return false;
            }
        }

        /// <summary>
        /// Finds the day before selectedDate that may be shown. It stores that day in newDate, or
        /// returns false with AlertMessage set when the step is not allowed.
        /// </summary>
        public bool GetPreviousDate(string selectedDate)
        {
            try
            {
                AlertMessage = string.Empty;
                DateTime todayDate;
                DateTime.TryParse(selectedDate, out todayDate);
                newDate = new DateTime();
                // thisSaturday is the Saturday of the current Sunday-to-Saturday week. On a
                // Sunday diff is 6, on a Saturday 0.
                int startOfWeek = (int)DayOfWeek.Saturday;
                int diff = startOfWeek - (int)DateTime.Now.DayOfWeek;
                DateTime thisSaturday = DateTime.Now.Date.AddDays(diff == 0 ? 0 : diff);
                // Any date up to this week's Saturday may step back; later dates are refused as
                // future dates.
                if (todayDate.Date <= thisSaturday)
                {
                    if (IsEnableWeekend)
                    {
                        newDate = todayDate.AddDays(-1);
                    }
                    else
                    {
                        // With weekends off, Monday jumps back to Friday (-3) and a Sunday start
                        // is refused; a Saturday start falls to the last branch and moves to
                        // Friday.
                        if (todayDate.DayOfWeek == DayOfWeek.Monday)
                        {
                            newDate = todayDate.AddDays(-3);
                        }
                        else if (todayDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            AlertMessage = "Please enable weekend time entry!";
                            return false;
                        }
                        else
                        {
                            newDate = todayDate.AddDays(-1);
                        }
                    }
                    // Only a lower month bound is checked, by month number: in May, a target in
                    // March passes and one in February gets the previous-month alert.
                    if (newDate.Month >= (DateTime.Now.Month - 2))
                    {
                        return true;
                    }
                    else
                    {
                        AlertMessage = "Previous month dates cannot be selected!";
                        return false;
                    }
                }
                else
                {
                    AlertMessage = "Time entry cannot be filled for future dates!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetPreviousDate");
                return false;
            }
        }

        /// <summary>
        /// Applies the same rules as GetPreviousDate. The newDate set here is the source day
        /// ExecuteRefreshCommand loads when IsCopyFromPrevious is on.
        /// </summary>
        public bool CopyFromPreviousDay(string currentDate)
        {
            try
            {
                AlertMessage = string.Empty;
                DateTime todayDate;
                DateTime.TryParse(currentDate, out todayDate);
                newDate = new DateTime();
                // As in GetPreviousDate, the Saturday limit comes from the device clock, not from
                // currentDate.
                int startOfWeek = (int)DayOfWeek.Saturday;
                int diff = startOfWeek - (int)DateTime.Now.DayOfWeek;
                DateTime thisSaturday = DateTime.Now.Date.AddDays(diff == 0 ? 0 : diff);
                if (todayDate.Date <= thisSaturday)
                {
                    if (IsEnableWeekend)
                    {
                        newDate = todayDate.AddDays(-1);
                    }
                    else
                    {
                        if (todayDate.DayOfWeek == DayOfWeek.Monday)
                        {
                            newDate = todayDate.AddDays(-3);
                        }
                        else if (todayDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            AlertMessage = "Please enable weekend time entry!";
                            return false;
                        }
                        else
                        {
                            newDate = todayDate.AddDays(-1);
                        }
                    }
                    if (newDate.Month >= (DateTime.Now.Month - 2))
                    {
                        return true;
                    }
                    else
                    {
                        AlertMessage = "Previous month dates cannot be selected!";
                        return false;
                    }
                }
                else
                {
                    AlertMessage = "Time entry cannot be filled for future dates!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetPreviousDate");
                return false;
            }
        }

        /// <summary>
        /// Saves each user-editable row of Items to the local database and to App.TimeEntryList
        /// without contacting the server. New rows are inserted with a temporary id, and existing
        /// rows are updated in place.
        /// </summary>
        public string SubmitOfflineTimeEntry()
        {
            try
            {
                string validateResult = string.Empty;
                for (int index = 0; index < Items.Count; index++)
                {
                    // Only rows whose first entry has SystemManagedTimeEntry null, or 'false' in
                    // any letter case, are saved. Any other value, including an empty string,
                    // skips the row.
                    if (Items[index].TimeEntryList[0].SystemManagedTimeEntry?.ToLower() == "false" || Items[index].TimeEntryList[0].SystemManagedTimeEntry == null)
                    {

                        var timeEntry = new TimeEntry();
                        timeEntry.Billability = Items[index].TimeEntryList[0].Billability;
                        timeEntry.ResourceType = Items[index].TimeEntryList[0].ResourceType;
                        timeEntry.Currency = Items[index].TimeEntryList[0].Currency;
                        // Task group, task type, hours and comment come from the row's editable
                        // fields; the other fields come from its first TimeEntry.
                        timeEntry.TimeEntryTaskGroup = Items[index].TaskGroup;
                        timeEntry.ProjectRecordId = Items[index].TimeEntryList[0].ProjectRecordId;
                        timeEntry.WorkTaskRecordId = Items[index].TimeEntryList[0].WorkTaskRecordId;
                        timeEntry.PeopleRecordId = App.UserDetails.User.RecordId;
                        timeEntry.ProjectName = Items[index].TimeEntryList[0].ProjectName;
                        timeEntry.ProjectType = Items[index].TimeEntryList[0].ProjectType;
                        if (string.IsNullOrEmpty(Items[index].TimeEntryList[0].SystemManagedTimeEntry))
                            timeEntry.SystemManagedTimeEntry = "false";
                        else
                            timeEntry.SystemManagedTimeEntry = Items[index].TimeEntryList[0].SystemManagedTimeEntry;
                        // The entry is dated with the shown day when SelectedDate is set, and with
                        // today otherwise.
                        if (!string.IsNullOrEmpty(SelectedDate))
                        {
                            DateTime selectedDate;
                            DateTime.TryParse(SelectedDate, out selectedDate);
                            timeEntry.Date = selectedDate.Date;
                        }
                        else
                        {
                            timeEntry.Date = DateTime.Now.Date;
                        }
                        timeEntry.LastModifiedDate = DateTime.Now;
                        // float.Parse reads the text in the device culture. Text it cannot read
                        // throws, and the catch then returns with the rows before this one already
                        // saved.
                        timeEntry.Hours = !string.IsNullOrEmpty(Items[index].Hours) ? float.Parse(Items[index].Hours) : 0;
                        timeEntry.Comment = Items[index].Comments;

                        timeEntry.TaskType = Items[index].Task;
                        // An existing mobile id is kept only for a row that is not new (ItemFlag
                        // other than 1). Otherwise a new one is built from the device id,
                        // GetRandomNumber and the current local time as text.
                        if (Items[index].TimeEntryList[0].MobileRecordId != null && Items[index].TimeEntryList[0].MobileRecordId != "" && Items[index].ItemFlag != 1)
                        {
                            timeEntry.MobileRecordId = Items[index].TimeEntryList[0].MobileRecordId;
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(App.deviceUUID);
                            sb.Append(GetRandomNumber().ToString());
                            sb.Append(DateTime.Now.ToString());
                            timeEntry.MobileRecordId = sb.ToString();
                        }
                        // ItemFlag is cleared in both branches, so after this call each row that
                        // was processed counts as existing.
                        if (Items[index].TimeEntryList[0].RecordId != 0 && Items[index].TimeEntryList[0].RecordId != null && Items[index].ItemFlag != 1)
                        {
                            timeEntry.RecordId = Items[index].TimeEntryList[0].RecordId;
                            Items[index].ItemFlag = 0;
                        }
                        else
                        {
                            timeEntry.RecordId = 0;
                            Items[index].ItemFlag = 0;
                        }
                        timeEntry.WeekEndTimeEntryFlag = IsEnableWeekend.ToString();
                        timeEntry.IsOfflineSync = true;
                        // A zero RecordId marks a row that has no stored record yet.
                        if (timeEntry.RecordId == 0)
                        {
                            // Builds a temporary local id from the UTC time to hundredths of a
                            // second, as 16 digits with the year first, which fits a long. The
                            // row's index is added, so rows saved in the same hundredth of a
                            // second still get different ids.
                            timeEntry.RecordId = long.Parse(DateTime.UtcNow.ToString("yyyy MM dd HH mm ss ff").Replace(" ", String.Empty)) + index;
                            OptDatabaseService.DefaultService.InsertUpdateDataInDB(timeEntry);
                            App.TimeEntryList.Add(timeEntry);
                            // Putting the stored entry into the row means the next save of this
                            // row keeps its temporary id and takes the update branch.
                            Items[index].TimeEntryList[0] = timeEntry;
                        }
                        else
                        {
                            timeEntry.RecordId = Items[index].TimeEntryList[0].RecordId;
                            OptDatabaseService.DefaultService.InsertUpdateDataInDB(timeEntry);

                            // Every cached entry with the same RecordId is updated, not only the
                            // first, and isSaved becomes true only when at least one matches.
                            foreach (TimeEntry obj in App.TimeEntryList)
                            {
                                if (obj.RecordId == timeEntry.RecordId)
                                {
                                    obj.ProjectType = timeEntry.ProjectType;
                                    obj.TaskType = timeEntry.TaskType;
                                    obj.TimeEntryTaskGroup = timeEntry.TimeEntryTaskGroup;
                                    obj.Hours = timeEntry.Hours;
                                    obj.Comment = timeEntry.Comment;
                                    obj.IsOfflineSync = false;
                                    validateResult = string.Empty;
                                    isSaved = true;
                                }
                            }
                        }
                    }
                }
                return validateResult;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "SubmitOfflineTimeEntry");
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends all rows of Items to the server in one request; each field of trirrigaTimeEntry
        /// holds one value per row, joined with '|' in the order of Items. Returns empty text,
        /// 'TimeOut' or a save-again message, and sets isSaved.
        /// </summary>
        public string SubmitOnlineTimeEntry()
        {
            List<RequesterReturnModel> requesterReturnModel;
            try
            {
                string validateResult = string.Empty;
                TimeEntryTrirrigaService service = new TimeEntryTrirrigaService();
                trirrigaTimeEntry = new TrirrigaTimeEntry();

                // Items needs at least one row for the first-row branch below to fill the request;
                // ValidateTimeEntryData refuses an empty list.
                for (int index = 0; index < Items.Count; index++)
                {
                    // The first row starts every joined field. IsActive and IsOfflineSync are set
                    // only here, so they describe the whole request rather than each row.
                    if (index == 0)
                    {
                        trirrigaTimeEntry.Billability = Items[index].TimeEntryList[0].Billability;
                        trirrigaTimeEntry.ResourceType = Items[index].TimeEntryList[0].ResourceType;
                        trirrigaTimeEntry.Currency = Items[index].TimeEntryList[0].Currency;
                        trirrigaTimeEntry.TimeEntryTaskGroup = Items[index].TaskGroup;
                        trirrigaTimeEntry.ProjectRecordId = Items[index].TimeEntryList[0].ProjectRecordId.ToString();
                        trirrigaTimeEntry.WorkTaskRecordId = Items[index].TimeEntryList[0].WorkTaskRecordId.ToString();
                        trirrigaTimeEntry.PeopleRecordId = App.UserDetails.User.RecordId.ToString();
                        trirrigaTimeEntry.ProjectName = Items[index].TimeEntryList[0].ProjectName;
                        trirrigaTimeEntry.ProjectType = Items[index].TimeEntryList[0].ProjectType;
                        if (string.IsNullOrEmpty(Items[index].TimeEntryList[0].SystemManagedTimeEntry))
                            trirrigaTimeEntry.SystemManagedTimeEntry = "false";
                        else
                            trirrigaTimeEntry.SystemManagedTimeEntry = Items[index].TimeEntryList[0].SystemManagedTimeEntry;
                        if (Items[index].TimeEntryList[0].MobileRecordId != null && Items[index].TimeEntryList[0].MobileRecordId != "" && Items[index].ItemFlag != 1)
                        {
                            trirrigaTimeEntry.MobileRecordId = Items[index].TimeEntryList[0].MobileRecordId;
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(App.deviceUUID);
                            sb.Append(GetRandomNumber().ToString());
                            sb.Append(DateTime.Now.ToString());
                            trirrigaTimeEntry.MobileRecordId = sb.ToString();
                        }
                        trirrigaTimeEntry.IsActive = true;
                        if (!string.IsNullOrEmpty(SelectedDate))
                        {
                            DateTime selectedDate;
                            DateTime.TryParse(SelectedDate, out selectedDate);
                            // The invariant culture keeps "/" as the separator whatever the
                            // device culture is.
                            trirrigaTimeEntry.Date = selectedDate.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            trirrigaTimeEntry.Date = DateTime.Now.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        }
                        // LastModifiedDate uses the device culture's default date and time text,
                        // unlike Date, which has a fixed format.
                        trirrigaTimeEntry.LastModifiedDate = DateTime.Now.ToString();
                        trirrigaTimeEntry.Hours = !string.IsNullOrEmpty(Items[index].Hours) ? float.Parse(Items[index].Hours).ToString() : "0";
                        // A '|' typed in a comment is replaced by '{0997}' so it cannot be read as
                        // a separator. A null Comments throws here, and the catch returns an empty
                        // string.
                        trirrigaTimeEntry.Comment = Items[index].Comments.Replace("|", "{0997}");
                        trirrigaTimeEntry.TaskType = Items[index].Task;
                        // The same RecordId and ItemFlag rules as in SubmitOfflineTimeEntry apply,
                        // but a new row is sent with RecordId '0' instead of a temporary id.
                        if (Items[index].TimeEntryList[0].RecordId != 0 && Items[index].TimeEntryList[0].RecordId != null && Items[index].ItemFlag != 1)
                        {
                            trirrigaTimeEntry.RecordId = Items[index].TimeEntryList[0].RecordId.ToString();
                            Items[index].ItemFlag = 0;
                        }
                        else
                        {
                            trirrigaTimeEntry.RecordId = "0";
                            Items[index].ItemFlag = 0;
                        }
                        trirrigaTimeEntry.WeekEndTimeEntryFlag = IsEnableWeekend.ToString();
                        trirrigaTimeEntry.IsOfflineSync = false;
                    }
                    else
                    {
                        // Example: two rows with hours '2' and '3.5' give Hours '2|3.5'. If the
                        // first row is stored as 501 and the second is new, RecordId becomes
                        // '501|0'.
                        trirrigaTimeEntry.Billability = trirrigaTimeEntry.Billability + "|" + Items[index].TimeEntryList[0].Billability;
                        trirrigaTimeEntry.ResourceType = trirrigaTimeEntry.ResourceType + "|" + Items[index].TimeEntryList[0].ResourceType;
                        trirrigaTimeEntry.Currency = trirrigaTimeEntry.Currency + "|" + Items[index].TimeEntryList[0].Currency;
                        trirrigaTimeEntry.TimeEntryTaskGroup = trirrigaTimeEntry.TimeEntryTaskGroup + "|" + Items[index].TaskGroup;
                        trirrigaTimeEntry.ProjectRecordId = trirrigaTimeEntry.ProjectRecordId + "|" + Items[index].TimeEntryList[0].ProjectRecordId;
                        trirrigaTimeEntry.WorkTaskRecordId = trirrigaTimeEntry.WorkTaskRecordId + "|" + Items[index].TimeEntryList[0].WorkTaskRecordId;
                        trirrigaTimeEntry.PeopleRecordId = trirrigaTimeEntry.PeopleRecordId + "|" + App.UserDetails.User.RecordId;
                        trirrigaTimeEntry.ProjectName = trirrigaTimeEntry.ProjectName + "|" + Items[index].TimeEntryList[0].ProjectName;
                        trirrigaTimeEntry.ProjectType = trirrigaTimeEntry.ProjectType + "|" + Items[index].TimeEntryList[0].ProjectType;
                        if (string.IsNullOrEmpty(Items[index].TimeEntryList[0].SystemManagedTimeEntry))
                            trirrigaTimeEntry.SystemManagedTimeEntry = trirrigaTimeEntry.SystemManagedTimeEntry + "|false";
                        else
                            trirrigaTimeEntry.SystemManagedTimeEntry = trirrigaTimeEntry.SystemManagedTimeEntry + "|" + Items[index].TimeEntryList[0].SystemManagedTimeEntry;
                        if (Items[index].TimeEntryList[0].MobileRecordId != null && Items[index].TimeEntryList[0].MobileRecordId != "" && Items[index].ItemFlag != 1)
                        {
                            trirrigaTimeEntry.MobileRecordId = trirrigaTimeEntry.MobileRecordId + "|" + Items[index].TimeEntryList[0].MobileRecordId;
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(App.deviceUUID);
                            sb.Append(GetRandomNumber().ToString());
                            sb.Append(DateTime.Now.ToString());
                            trirrigaTimeEntry.MobileRecordId = trirrigaTimeEntry.MobileRecordId + "|" + sb.ToString();
                        }
                        if (!string.IsNullOrEmpty(SelectedDate))
                        {
                            DateTime selectedDate;
                            DateTime.TryParse(SelectedDate, out selectedDate);
                            trirrigaTimeEntry.Date = trirrigaTimeEntry.Date + "|" + selectedDate.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            trirrigaTimeEntry.Date = trirrigaTimeEntry.Date + "|" + DateTime.Now.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        }
                        trirrigaTimeEntry.LastModifiedDate = trirrigaTimeEntry.LastModifiedDate + "|" + DateTime.Now;
                        // Each row adds exactly one value to each joined field, which keeps the
                        // positions aligned. Hours is parsed and printed again, so trailing zeros
                        // such as those in '2.50' are dropped.
                        trirrigaTimeEntry.Hours = trirrigaTimeEntry.Hours + "|" + (!string.IsNullOrEmpty(Items[index].Hours) ? float.Parse(Items[index].Hours).ToString() : "0");
                        trirrigaTimeEntry.Comment = trirrigaTimeEntry.Comment + "|" + Items[index].Comments.Replace("|", "{0997}");
                        trirrigaTimeEntry.TaskType = trirrigaTimeEntry.TaskType + "|" + Items[index].Task;
                        if (Items[index].TimeEntryList[0].RecordId != 0 && Items[index].TimeEntryList[0].RecordId != null && Items[index].ItemFlag != 1)
                        {
                            trirrigaTimeEntry.RecordId = trirrigaTimeEntry.RecordId + "|" + Items[index].TimeEntryList[0].RecordId;
                            Items[index].ItemFlag = 0;
                        }
                        else
                        {
                            trirrigaTimeEntry.RecordId = trirrigaTimeEntry.RecordId + "|0";
                            Items[index].ItemFlag = 0;
                        }
                        trirrigaTimeEntry.WeekEndTimeEntryFlag = trirrigaTimeEntry.WeekEndTimeEntryFlag + "|" + IsEnableWeekend.ToString();
                    }
                }
                // A null list from the service makes the foreach below throw, and the catch
                // returns an empty string.
                requesterReturnModel = service.ProcessTimeSheetEntry(trirrigaTimeEntry, true, null, false);
                // isSaved is set for each returned model in turn, so the last one decides it,
                // while validateResult keeps the last 'TimeOut' or failure text that was set.
                foreach (RequesterReturnModel model in requesterReturnModel)
                {
                    if (model != null && model.Status == "Successful")
                    {
                        isSaved = true;
                    }
                    else if (model != null && model.Status == "TimeOut")
                    {
                        // A timeout leaves isSaved true, and the caller gets 'TimeOut' to tell
                        // this case apart from a plain success.
                        isSaved = true;
                        validateResult = "TimeOut";
                    }
                    else
                    {
                        isSaved = false;
                        if (model != null && model.Status != "Successful")
                            validateResult = "Some of your entries are not saved. Please save again!";
                    }
                }
                return validateResult;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "SubmitTimeEntry");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the current tick count without its first four digits: an 18-digit tick value
        /// keeps its last 14 digits. Calls within the same tick return the same value, and an
        /// exception gives 0.
        /// </summary>
        private long GetRandomNumber()
        {
            try
            {
                string time = System.DateTime.Now.Ticks.ToString();
                time = time.Remove(0, 4);
                return Convert.ToInt64(time);
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "GetRandomNumber");
                return 0;
            }
        }

        /// <summary>
        /// Returns the first problem found as a message, or an empty string when Items can be
        /// submitted. The checks run in this order: no rows, a weekend date without
        /// IsEnableWeekend, then Task, TaskGroup, Hours and Comments for each row.
        /// </summary>
        public string ValidateTimeEntryData()
        {
            try
            {
                string validateResult = string.Empty;
                if (Items == null || Items.Count == 0)
                {
                    validateResult = "No time entries created to submit!";
                    return validateResult;
                }
                if (!string.IsNullOrEmpty(SelectedDate))
                {
                    DateTime selectedDate;
                    // When SelectedDate does not parse, the date is DateTime.MinValue, which is a
                    // Monday, so the weekend check passes.
                    DateTime.TryParse(SelectedDate, out selectedDate);
                    if ((selectedDate.DayOfWeek == DayOfWeek.Saturday || selectedDate.DayOfWeek == DayOfWeek.Sunday) && !IsEnableWeekend)
                    {
                        validateResult = "Please enable weekend time entry!";
                        return validateResult;
                    }
                }

                for (int index = 0; index < Items.Count; index++)
                {
                    validateResult = string.Empty;
                    if (string.IsNullOrEmpty(Items[index].Task))
                    {
                        validateResult = "Please select Task Type for\n" + Items[index].Title;
                    }
                    else if (string.IsNullOrEmpty(Items[index].TaskGroup))
                    {
                        validateResult = " Please select Task Group for\n" + Items[index].Title;
                    }
                    else if (string.IsNullOrEmpty(Items[index].Hours) || string.IsNullOrWhiteSpace(Items[index].Hours) || Items[index].Hours == "0." || Items[index].Hours == "0")
                    {
                        // Reached when Hours is blank or exactly '0' or '0.'; other texts, such as
                        // '0.0', pass this check.
                        validateResult = " Please enter valid hours for \n" + Items[index].Title;
                    }
                    else if (string.IsNullOrEmpty(Items[index].Comments) || string.IsNullOrWhiteSpace(Items[index].Comments))
                    {
                        validateResult = " Please add comments for\n" + Items[index].Title;
                    }
                    else
                    {
                        validateResult = string.Empty;
                    }

                    // The loop stops at the first row with a problem, so only one message comes
                    // back even when several rows are incomplete.
                    if (string.IsNullOrEmpty(validateResult))
                    {

                    }
                    else
                        return validateResult;
                }
                return validateResult;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "ValidateTimeEntryData");
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes one entry on the server and returns the Status of the first returned model,
        /// whatever it is. A null or empty result, or an exception, gives an empty string.
        /// </summary>
        public string DeleteFromTririga(TimeEntry objTimeEntry)
        {
            try
            {
                List<RequesterReturnModel> requesterReturnModel;

                // The service is disposed as soon as the delete call returns.
                using (TimeEntryTrirrigaService service = new TimeEntryTrirrigaService())
                {

                    requesterReturnModel = service.DeleteTimeSheetEntry(objTimeEntry);
                }
                if (requesterReturnModel != null)
                {
                    foreach (RequesterReturnModel model in requesterReturnModel)
                    {
                        if (model.Status == "Successful")
                        {
                            return model.Status;
                        }
                        else
                        {
                            return model.Status;
                        }
                    }
                    return string.Empty;
                }
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeleteFromTririga");
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks the server to delete the comma-separated ids in deletedRecordIds. Returns
        /// 'Successful' once any attempt succeeds, an empty string otherwise, or null after an
        /// exception.
        /// </summary>
        public string MultipleDeleteFromTririga(string deletedRecordIds)
        {
            try
            {
                List<RequesterReturnModel> requesterReturnModel;
                string validateResult = string.Empty;
                TimeEntryTrirrigaService service = new TimeEntryTrirrigaService();
                requesterReturnModel = service.MultipleDeleteTimeSheetEntry(deletedRecordIds, false);
                if (requesterReturnModel != null)
                {
                    foreach (RequesterReturnModel model in requesterReturnModel)
                    {
                        if (model.Status == "Successful")
                        {
                            validateResult = model.Status;
                        }
                        else
                        {
                            // For a failed model the whole request is sent up to two more times,
                            // and setting loopCounter to 2 ends the retries after the first
                            // successful one.
                            for (int loopCounter = 0; loopCounter < 2; loopCounter++)
                            {
                                // Reassigning requesterReturnModel does not affect the outer
                                // foreach, which keeps walking the first list, so each further
                                // failed model in it starts its own retries.
                                requesterReturnModel = service.MultipleDeleteTimeSheetEntry(deletedRecordIds, false);
                                foreach (RequesterReturnModel retryModel in requesterReturnModel)
                                {
                                    if (retryModel.Status == "Successful")
                                    {
                                        validateResult = retryModel.Status;
                                        loopCounter = 2;
                                    }
                                }
                            }

                        }
                    }
                }
                return validateResult;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeleteFromTririga");
                return null;
            }
        }

        /// <summary>
        /// Replaces Items with a copy of itemsToDelete. A null itemsToDelete throws in the
        /// collection constructor, and the catch returns false.
        /// </summary>
        public bool DeletePrevList(List<TimeEntryCollection> itemsToDelete)
        {
            try
            {
                Items = new ObservableCollection<TimeEntryCollection>(itemsToDelete);
                if (Items != null && Items.Count != 0)
                {
                    // Online, saved rows are deleted on the server in one request before anything
                    // is removed locally; offline, they are only marked deleted in the local
                    // database.
                    if (App.NetworkStatus)
                    {
                        // deletedRecordIds starts as '0', and that is what gets sent if every row
                        // is new and Items ends up empty.
                        string deletedRecordIds = "0", returnValue = string.Empty;
                        for (int i = 0; i < Items.Count; i++)
                        {
                            if (Items[i].ItemFlag == 1)
                            {
                                // An unsaved row has nothing to delete on the server; the loop
                                // goes on with the row that moved into its place.
                                Items.RemoveAt(i);
                                i--;
                            }
                            else
                            {
                                // Rows removed at the start leave no gap in the id list: with
                                // [new, 101, 102], the new row goes, i returns to 0, and the list
                                // becomes '101,102'.
                                if (i == 0)
                                {
                                    deletedRecordIds = Items[i].TimeEntryList[0].RecordId.ToString();
                                }
                                else
                                {
                                    deletedRecordIds = deletedRecordIds + "," + Items[i].TimeEntryList[0].RecordId.ToString();
                                }
                            }
                        }
                        returnValue = MultipleDeleteFromTririga(deletedRecordIds);
                        // Local copies are removed only after the server reports success. On any
                        // other result the method returns false, and Items keeps the saved rows.
                        if (returnValue == "Successful")
                        {
                            for (int i = 0; i < Items.Count; i++)
                            {
                                DateTime selectedDate;
                                DateTime.TryParse(SelectedDate, out selectedDate);
                                // Matches by RecordId and by the shown day, and only the first
                                // match is removed from the cache and the database.
                                var deleteObject = App.TimeEntryList.Where(a => a.RecordId == Items[i].TimeEntryList[0].RecordId && a.Date.Date == selectedDate.Date).Select(b => b).ToList();
                                if (deleteObject != null && deleteObject.Count != 0)
                                {
                                    TimeEntry item = deleteObject[0];
                                    App.TimeEntryList.Remove(item);
                                    item.IsActive = false;
                                    item.IsOfflineSync = false;
                                    OptDatabaseService.DefaultService.DeleteDataInDB(item);
                                }
                            }
                            // Clear empties the copy made from itemsToDelete, not the caller's
                            // list, before Items is replaced with a new empty collection.
                            Items.Clear();
                            Items = new ObservableCollection<TimeEntryCollection>();
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        // The backward loop lets RemoveAt run without shifting rows that are still
                        // to be visited.
                        for (int i = Items.Count - 1; i >= 0; i--)
                        {
                            if (Items[i].ItemFlag == 1)
                            {
                                Items.RemoveAt(i);
                            }
                            else
                            {
                                DateTime selectedDate;
                                DateTime.TryParse(SelectedDate, out selectedDate);
                                var deleteObject = App.TimeEntryList.Where(a => a.RecordId == Items[i].TimeEntryList[0].RecordId && a.Date.Date == selectedDate.Date).Select(b => b).ToList();
                                if (deleteObject != null && deleteObject.Count != 0)
                                {
                                    // Offline, the entry leaves App.TimeEntryList but stays in the
                                    // local database, flagged Deleted, inactive and IsOfflineSync,
                                    // and App.isLocallyDeleted is set.
                                    TimeEntry objTimeEntry = deleteObject[0];
                                    objTimeEntry.IsActive = false;
                                    objTimeEntry.IsOfflineSync = true;
                                    objTimeEntry.Deleted = true;
                                    App.isLocallyDeleted = true;
                                    App.TimeEntryList.Remove(objTimeEntry);
                                    OptDatabaseService.DefaultService.InsertUpdateDataInDB(objTimeEntry);
                                }
                            }
                        }
                        Items.Clear();
                        Items = new ObservableCollection<TimeEntryCollection>();
                    }
                }
                // Also reached when itemsToDelete is empty, in which case nothing is deleted and
                // true is returned.
                return true;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "DeletePrevList");
            }
            return false;
        }

        /// <summary>
        /// Derives a time five or six hours behind UTC and compares its date with the device's
        /// local date. GetNextDate, CopyToNextDay and ExecuteRefreshCommand read the result, and an
        /// exception gives false.
        /// </summary>
        public bool validateServerDate()
        {
            try
            {
                DateTime today = DateTime.UtcNow;
                DateTime sTime = (today.IsDaylightSavingTime()) ? today.AddHours(-5) : today.AddHours(-6);
                DateTime mLTime = DateTime.Now;
                if (sTime.Date == mLTime.Date)
                {
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "validateServerDate");
                return false;
            }
        }

        /// <summary>
        /// Calls the MvvmLight base Cleanup and then resets the backing fields directly, so no
        /// PropertyChanged events are raised for the reset values. Items, TotalHours,
        /// IsButtonSelected, TimeEntryDate, newDate and trirrigaTimeEntry keep their values.
        /// </summary>
        public override void Cleanup()
        {
            try
            {
                base.Cleanup();
                projectName = string.Empty;
                helpingHand = string.Empty;
                companyInternal = string.Empty;
                projectType = string.Empty;
                hour = 0;
                taskGroup = string.Empty;
                task = string.Empty;
                selectedProject = string.Empty;
                selectedDate = string.Empty;
                isFromHelpingHand = false;
                // entryDict becomes null; GetProjectDetailsFromPicker and ExecuteRefreshCommand
                // create a new one on their next run, and CancelButton_Click checks for null.
                entryDict = null;
                isCopyFromPrevious = false;
                isEnableWeekend = false;
                _alertMessage = string.Empty;
                isSaved = false;
                projectList = null;
                isCopyToNext = false;
                isNextDay = false;
                isPreviousDay = false;
                projectId = string.Empty;
                projStartDate = string.Empty;
                projEndDate = string.Empty;
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "Cleanup");
            }
        }

        /// <summary>
        /// Removes the row at index from the screen and returns whether it was removed. Online, it
        /// deletes the row's saved entry on the server; offline, it marks that entry deleted
        /// locally. It then recomputes IsButtonSelected.
        /// </summary>
        public bool CancelButton_Click(int index)
        {
            bool resultData = default(bool);
            try
            {
                if (App.NetworkStatus)
                {
                    // A negative index changes no rows, but IsButtonSelected is still recomputed
                    // below.
                    if (index >= 0)
                    {
                        if (Items[index].ItemFlag == 1)
                        {
                            // The same index is removed from entryDict and Items, which keeps them
                            // in step only while both list the rows in the same order.
                            if (entryDict != null && entryDict.Count != 0)
                            {
                                entryDict.RemoveAt(index);
                            }
                            Items.RemoveAt(index);
                            resultData = true;
                        }
                        else
                        {
                            // The cached entry is looked up by RecordId alone, whatever its date.
                            // Without a match nothing is removed and false is returned.
                            var objDeleteData = App.TimeEntryList.Where(x => x.RecordId == Items[index].TimeEntryList[0].RecordId).Select(y => y).ToList();
                            if (objDeleteData != null && objDeleteData.Count != 0)
                            {
                                string result = string.Empty;
                                TimeEntry objTimeEntry = objDeleteData[0];
                                result = DeleteFromTririga(objTimeEntry);
                                if (!string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(result))
                                {
                                    // Only a 'Successful' status removes the row locally; any
                                    // other status leaves Items, the cache and the database
                                    // unchanged.
                                    if (result == "Successful")
                                    {

                                        if (entryDict != null && entryDict.Count != 0)
                                            entryDict.RemoveAt(index);
                                        App.TimeEntryList.Remove(objTimeEntry);
                                        OptDatabaseService.DefaultService.DeleteDataInDB(objTimeEntry);
                                        Items.RemoveAt(index);
                                        resultData = true;
                                    }
                                    else
                                    {
                                        resultData = false;
                                    }
                                }
                                else
                                {
                                    resultData = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Offline, entryDict loses the entry at index before the row is checked. The
                    // row is also removed from Items even when no cached entry matches.
                    if (entryDict != null && entryDict.Count != 0)
                        entryDict.RemoveAt(index);

                    if (index >= 0)
                    {
                        if (Items[index].ItemFlag == 1)
                        {
                            Items.RemoveAt(index);
                            resultData = true;
                        }
                        else
                        {
                            var objDeleteData = App.TimeEntryList.Where(x => x.RecordId == Items[index].TimeEntryList[0].RecordId).Select(y => y).ToList();
                            if (objDeleteData != null && objDeleteData.Count != 0)
                            {
                                TimeEntry objTimeEntry = objDeleteData[0];
                                if (!string.IsNullOrEmpty(SelectedDate))
                                {
                                    DateTime selectedDate;
                                    DateTime.TryParse(SelectedDate, out selectedDate);
                                    // The entry is dated with the shown day before it is stored as
                                    // a deleted, unsynced record.
                                    objTimeEntry.Date = selectedDate.Date;
                                }
                                else
                                {
                                    objTimeEntry.Date = DateTime.Now.Date;
                                }
                                objTimeEntry.IsOfflineSync = true;
                                objTimeEntry.IsActive = false;
                                objTimeEntry.Deleted = true;
                                App.TimeEntryList.Remove(objTimeEntry);
                                App.isLocallyDeleted = true;
                                OptDatabaseService.DefaultService.InsertUpdateDataInDB(objTimeEntry);

                            }
                            Items.RemoveAt(index);
                            resultData = true;
                        }
                    }
                }
                ////Set Button Visibility based on data availablity.
                DateTime selectedDates;
                DateTime.TryParse(SelectedDate, out selectedDates);
                // Dates are compared as ToShortDateString text, which ignores the time of day.
                var savedEntries = App.TimeEntryList.Where(x => x.Date.ToShortDateString() == selectedDates.Date.ToShortDateString()).ToList();
                List<TimeEntryCollection> vmData = Items.ToList();
                // A cached entry counts as unchanged when some row has the same task group, task,
                // hours and comment. Hours text that float.Parse cannot read throws, and
                // IsButtonSelected is then left as it was. Example: one cached 2-hour entry and
                // one row still showing the same values give false; editing the row to 3 hours
                // gives true.
                var tempList = savedEntries.Where(p => !vmData.Any(l => p.TimeEntryTaskGroup == l.TaskGroup && p.TaskType == l.Task && p.Hours == float.Parse(l.Hours) && p.Comment == l.Comments)).ToList();
                if (tempList.Count > 0 || vmData.Count != savedEntries.Count)
                {
                    IsButtonSelected = true;
                }
                else
                {
                    IsButtonSelected = false;
                }
            }
            catch(Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "CancelButton_Click");
            }
            return resultData;
        }

        /// <summary>
        /// Rebuilds Items, either from the helping-hand search or from the saved entries of the
        /// shown day, and then rebuilds ProjectList for that day.
        /// </summary>
        void ExecuteRefreshCommand()
        {
            try
            {
                if (IsFromHelpingHand)
                {
                    if (App.CommonProjectList != null && App.CommonProjectList.Count != 0)
                    {
                        // The text is matched against project names first. Only when none matches
                        // is it tried as a task name, and empty text then adds nothing.
                        var tempList = App.CommonProjectList.Where(x => x.ProjectName == HelpingHand).ToList();
                        if (tempList.Count == 0)
                        {
                            if (!string.IsNullOrEmpty(HelpingHand))
                            {
                                tempList = App.CommonProjectList.Where(x => x.TaskName == HelpingHand).ToList();
                                if (entryDict == null)
                                    entryDict = new ObservableCollection<TimeEntryCollection>();
                                // Rows found this way are new (ItemFlag 1) and are added after the
                                // rows already in entryDict, so existing rows stay on the screen.
                                for (int i = 0; i < tempList.Count; i++)
                                {
                                    TimeEntryCollection timeEntry = new TimeEntryCollection();

                                    timeEntry.Title = tempList[i].ProjectName;
                                    timeEntry.ProjectType = tempList[i].TaskName;
                                    timeEntry.ItemFlag = 1;
                                    timeEntry.TimeEntryList = new ObservableCollection<TimeEntry>();
                                    timeEntry.TimeEntryList.Add(new TimeEntry { ProjectName = tempList[i].ProjectName, ProjectType = tempList[i].TaskName, ResourceType = "Person", Currency = tempList[i].Currency, Billability = tempList[i].Billability, ProjectRecordId = tempList[i].RecordId, WorkTaskRecordId = tempList[i].WorkTaskId, TimeEntryTaskGroup = tempList[i].TimeEntryTaskGroup });
                                    entryDict.Add(timeEntry);
                                }
                            }
                        }
                        else
                        {
                            if (entryDict == null)
                                entryDict = new ObservableCollection<TimeEntryCollection>();
                            for (int i = 0; i < tempList.Count; i++)
                            {
                                TimeEntryCollection timeEntry = new TimeEntryCollection();

                                timeEntry.Title = tempList[i].ProjectName;
                                timeEntry.ProjectType = tempList[i].TaskName;
                                timeEntry.ItemFlag = 1;
                                timeEntry.TimeEntryList = new ObservableCollection<TimeEntry>();
                                timeEntry.TimeEntryList.Add(new TimeEntry { ProjectName = tempList[i].ProjectName, ProjectType = tempList[i].TaskName, ResourceType = "Person", Currency = tempList[i].Currency, Billability = tempList[i].Billability, ProjectRecordId = tempList[i].RecordId, WorkTaskRecordId = tempList[i].WorkTaskId, TimeEntryTaskGroup = tempList[i].TimeEntryTaskGroup });
                                entryDict.Add(timeEntry);
                            }
                        }
                        if (entryDict != null && entryDict.Count != 0)
                        {
                            // As in GetProjectDetailsFromPicker, the whole staging list is
                            // reversed before Items is copied from it.
                            entryDict = new ObservableCollection<TimeEntryCollection>(entryDict.Reverse().ToList());
                            Items = (new ObservableCollection<TimeEntryCollection>(entryDict));
                        }
                        else
                            Items = new ObservableCollection<TimeEntryCollection>();
                    }
                    // Reset so that the next run of the command loads saved entries instead of
                    // searching again; this happens even when App.CommonProjectList is empty.
                    HelpingHand = string.Empty;
                    IsFromHelpingHand = false;
                }
                else
                {
                    DateTime todayDate = DateTime.Now.Date;
                    bool isValidDate = validateServerDate();
                    if (string.IsNullOrEmpty(SelectedDate))
                    {
                        // With no date chosen and weekends off, a Saturday or Sunday falls back to
                        // the Friday before it: Sunday -2, Saturday -1.
                        if (((todayDate.DayOfWeek == DayOfWeek.Saturday || todayDate.DayOfWeek == DayOfWeek.Sunday) && !IsEnableWeekend))
                        {
                            if (todayDate.DayOfWeek == DayOfWeek.Sunday)
                            {
                                DateTime friday = todayDate.AddDays(-2);
                                SelectedDate = friday.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);

                            }
                            else if (todayDate.DayOfWeek == DayOfWeek.Saturday)
                            {
                                DateTime friday = todayDate.AddDays(-1);
                                SelectedDate = friday.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            todayDate = DateTime.Now.Date;
                            // SelectedDate is written in the invariant 'ddd, dd MMM yyyy' form and
                            // read back into todayDate with DateTime.TryParse.
                            SelectedDate = todayDate.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                            DateTime.TryParse(SelectedDate, out todayDate);
                            // When validateServerDate gives false, the previous working day is
                            // used instead: Sunday and Monday go back to Friday, and other days go
                            // to yesterday.
                            if (isValidDate)
                            {
                                todayDate = DateTime.Now.Date;
                                SelectedDate = todayDate.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                                DateTime.TryParse(SelectedDate, out todayDate);
                            }
                            else
                            {
                                if (todayDate.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    DateTime friday = todayDate.AddDays(-2);
                                    SelectedDate = friday.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                                    DateTime.TryParse(SelectedDate, out todayDate);
                                }
                                else if (todayDate.DayOfWeek == DayOfWeek.Monday)
                                {
                                    DateTime friday = todayDate.AddDays(-3);
                                    SelectedDate = friday.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                                    DateTime.TryParse(SelectedDate, out todayDate);
                                }
                                else
                                {
                                    DateTime yesterday = todayDate.AddDays(-1);
                                    SelectedDate = yesterday.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
                                    DateTime.TryParse(SelectedDate, out todayDate);
                                }
                            }
                        }


                    }
                    else
                        DateTime.TryParse(SelectedDate, out todayDate);
                    // Entries come from App.TimeEntryList only; nothing is fetched from the server
                    // here.
                    if (App.TimeEntryList != null && App.TimeEntryList.Count != 0)
                    {
                        List<TimeEntry> projectItems = new List<TimeEntry>();
                        // Each of the three flagged modes clears entryDict before loading.
                        // Copy-from-previous reads entries dated newDate, while copy-to-next and
                        // next-day read the shown day.
                        if (IsCopyFromPrevious)
                        {
                            if (entryDict != null)
                                entryDict.Clear();
                            projectItems = App.TimeEntryList.Where(x => x.Date.Date == newDate.Date).ToList();
                        }
                        else if (IsCopyToNext)
                        {
                            if (entryDict != null)
                                entryDict.Clear();
                            projectItems = App.TimeEntryList.Where(x => x.Date.Date == todayDate.Date).ToList();
                        }
                        else if (isNextDay)
                        {
                            if (entryDict != null)
                                entryDict.Clear();
                            projectItems = App.TimeEntryList.Where(x => x.Date.Date == todayDate.Date).ToList();
                        }
                        else
                        {
                            // In the plain case entryDict is not cleared, so the loaded rows are
                            // added after whatever it already holds.
                            projectItems = App.TimeEntryList.Where(x => x.Date.Date == todayDate.Date).ToList();
                        }
                        if (entryDict == null)
                            entryDict = new ObservableCollection<TimeEntryCollection>();

                        for (int i = 0; i < projectItems.Count; i++)
                        {
                            // Each row keeps the cached TimeEntry object itself as
                            // TimeEntryList[0], so changes made through the row reach the same
                            // object held in App.TimeEntryList.
                            TimeEntryCollection timeEntry = new TimeEntryCollection();

                            timeEntry.Title = projectItems[i].ProjectName;
                            timeEntry.Hours = projectItems[i].Hours.ToString();
                            timeEntry.ProjectType = projectItems[i].ProjectType;
                            timeEntry.Task = projectItems[i].TaskType;
                            timeEntry.TaskGroup = projectItems[i].TimeEntryTaskGroup;
                            timeEntry.Comments = projectItems[i].Comment;
                            timeEntry.SystemManaged = projectItems[i].SystemManagedTimeEntry;
                            timeEntry.TimeEntryList = new ObservableCollection<TimeEntry>();
                            timeEntry.TimeEntryList.Add(projectItems[i]);

                            entryDict.Add(timeEntry);
                        }
                        // Unlike the helping-hand path, these rows are not reversed and keep the
                        // order of App.TimeEntryList.
                        if (entryDict != null && entryDict.Count != 0)
                            Items = new ObservableCollection<TimeEntryCollection>(entryDict);
                        else
                            Items = new ObservableCollection<TimeEntryCollection>();
                    }
                    else
                    {
                        // With an empty cache, the day is shown with no rows.
                        if (entryDict != null)
                            entryDict.Clear();
                        Items = new ObservableCollection<TimeEntryCollection>();
                    }
                }
                if (App.AllocatedProjectList != null && App.AllocatedProjectList.Count != 0)
                {
                    DateTime todayDate;
                    DateTime.TryParse(SelectedDate, out todayDate);

                    // Allocations are filtered by SelectedDate again, inclusive at both ends. A
                    // null allocation date throws, and the catch leaves ProjectList as it was.
                    var projDetails = App.AllocatedProjectList.Where(x => x.AllocationStartDate.Value.Date <= todayDate.Date && x.AllocationEndDate.Value.Date >= todayDate.Date.Date).ToList();
                    // Names are not de-duplicated, so a project with several covering allocations
                    // appears once per allocation.
                    var nameList = projDetails.Select(x => x.ProjectName).ToList();
                    ProjectList = new List<string>(nameList);
                    // Both branches put the 'Select Project' prompt at index 0, so real project
                    // names start at index 1.
                    ProjectList.Insert(0, "Select Project");
                }
                else
                {
                    ProjectList = new List<string>();
                    ProjectList.Insert(0, "Select Project");
                    ProjectList.Insert(1, "No Projects are Allocated!");
                }
            }
            catch (Exception ex)
            {
                GenericMethods.SendCrashedMail(ex, "RefreshCommand");
            }
        }
        #endregion
    }
}
