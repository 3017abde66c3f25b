/*
 * Edits one day's time entries held in the shared TimeEntryViewModel. OnCreate first fetches
 * allocated projects, deleted entries and time entries into App on a background task, then loads
 * the selected day on the UI thread. A change of day, project or common project, or a copy, asks
 * the view model to rebuild Vm.Items through RefreshCommand, and a flag set beforehand tells it
 * which case applies. ShowRows then redraws the list and the total. Vm.IsButtonSelected marks
 * unsaved changes: AskToContinue and Leave ask before dropping them, and LoadDay clears the flag.
 * Saving validates first, then goes online or offline depending on App.NetworkStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// One day's time entries: the rows of Vm.Items in an expandable list, allocated, company
    /// internal and helping hands projects to add, and the day saved online or kept offline.
    /// </summary>
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class TimeEntryActivity : MyHomeActivity
    {
        /// <summary>
        /// Only the total-hours binding is kept here, so that OnDestroy can detach it.
        /// </summary>
        List<Binding> bindings = new List<Binding>();
        TextView selectedDateText, totalHoursText;
        Switch weekendSwitch;
        Spinner projectSpinner;
        ExpandableListView timeEntryListView;
        /// <summary>
        /// A shared app-wide view model. Its flags, its dates and Items carry the state between the
        /// handlers below.
        /// </summary>
        TimeEntryViewModel Vm => App.Locator.TimeEntryVM;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_time_entry);

                // Set here and in OnResume, so the app-wide current page names this screen while
                // it is in front.
                App.currentPage = Constants.Time_Entry_Page;

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                Title = Constants.Time_Entry_Page;

                selectedDateText = FindViewById<TextView>(Resource.Id.selectedDateText);
                selectedDateText.Click += SelectedDateText_Click;
                FindViewById<Button>(Resource.Id.previousDayButton).Click += PreviousDayButton_Click;
                FindViewById<Button>(Resource.Id.nextDayButton).Click += NextDayButton_Click;
                weekendSwitch = FindViewById<Switch>(Resource.Id.weekendSwitch);
                weekendSwitch.CheckedChange += WeekendSwitch_CheckedChange;
                projectSpinner = FindViewById<Spinner>(Resource.Id.projectSpinner);
                projectSpinner.ItemSelected += ProjectSpinner_ItemSelected;
                FindViewById<Button>(Resource.Id.companyInternalButton).Click += CompanyInternalButton_Click;
                FindViewById<Button>(Resource.Id.helpingHandsButton).Click += HelpingHandsButton_Click;
                FindViewById<Button>(Resource.Id.copyPreviousButton).Click += CopyPreviousButton_Click;
                FindViewById<Button>(Resource.Id.copyNextButton).Click += CopyNextButton_Click;
                FindViewById<Button>(Resource.Id.saveButton).Click += SaveButton_Click;
                timeEntryListView = FindViewById<ExpandableListView>(Resource.Id.timeEntryListView);
                totalHoursText = FindViewById<TextView>(Resource.Id.totalHoursText);
                // Bound before any rows exist. ShowRows later writes Vm.TotalHours, and the
                // binding carries that text into the view.
                bindings.Add(this.SetBinding(() => Vm.TotalHours, () => totalHoursText.Text));

                ((Global)ApplicationContext).ShowHideProgress(true);
                // The three service calls run in order on a background task while the progress
                // indicator shows. Allocated projects land in App.AllocatedProjectList and time
                // entries in App.TimeEntryList. The result of GetDeletedTimeEntries is not kept
                // here.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (OptimizeAPIService service = new OptimizeAPIService())
                        {
                            App.AllocatedProjectList = service.GetSyncAllocatedProjects();
                            service.GetDeletedTimeEntries();
                            App.TimeEntryList = service.GetSyncTimeEntry();
                        }
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "OnCreate 11");
                    }
                }).ContinueWith(t =>
                {
                    try
                    {
                        // The day loads only if the activity is not finishing, so a screen closed
                        // during the fetch is not redrawn. The progress indicator is hidden either
                        // way.
                        if (!IsFinishing)
                            LoadDay();
                        ((Global)ApplicationContext).ShowHideProgress(false);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).ShowHideProgress(false);
                        ((Global)ApplicationContext).LogException(ex, "OnCreate 22");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnCreate");
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                App.currentPage = Constants.Time_Entry_Page;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnResume");
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                // Detaching stops the total-hours binding writing into this activity's view once
                // it is destroyed.
                foreach (var binding in bindings)
                    binding.Detach();
                bindings.Clear();
                Vm.Cleanup();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnDestroy");
            }
        }

        /// <summary>
        /// Loads the selected day's saved entries afresh; RefreshCommand picks the day when none is
        /// selected.
        /// </summary>
        void LoadDay()
        {
            // The entry dictionary is emptied before the refresh, and IsButtonSelected is set
            // false afterwards. A freshly loaded day therefore counts as unchanged, so
            // AskToContinue and Leave go ahead without asking.
            Vm.entryDict?.Clear();
            Vm.RefreshCommand.Execute(null);
            Vm.IsButtonSelected = false;
            ShowRows();
        }

        /// <summary>
        /// Shows the day and the rows of Vm.Items, every group expanded, and their total.
        /// </summary>
        void ShowRows()
        {
            selectedDateText.Text = Vm.SelectedDate;
            // Setting Checked raises CheckedChange when the state differs, and that handler writes
            // the same value back into Vm.IsEnableWeekend.
            weekendSwitch.Checked = Vm.IsEnableWeekend;
            // A new adapter is made on every redraw. Its position 0 is skipped by
            // ProjectSpinner_ItemSelected.
            projectSpinner.Adapter = new AllocatedProjAdapter();
            // A null Vm.Items becomes an empty collection, which clears the list and gives a total
            // of 0 Hrs. Each group copies its collection's fields and holds that collection's
            // TimeEntryList as its children.
            var rows = new ObservableCollection<ExpandableTableModel<TimeEntry>>((Vm.Items ?? new ObservableCollection<TimeEntryCollection>()).Select(item => new ExpandableTableModel<TimeEntry>(item.TimeEntryList)
            {
                Title = item.Title,
                ProjectType = item.ProjectType,
                Hours = item.Hours,
                Task = item.Task,
                TaskGroup = item.TaskGroup,
                Comments = item.Comments,
                SystemManaged = item.SystemManaged
            }));
            timeEntryListView.SetAdapter(new ExpandableListAdapter(rows));
            // Every group is expanded, so all entries show without tapping.
            for (int i = 0; i < rows.Count; i++)
                timeEntryListView.ExpandGroup(i);
            // Empty hours count as zero, and the sum is cut to two decimals, not rounded. For
            // example, 7.5 and 1.255 sum to 8.755; times 100 gives 875.5, truncated to 875, and
            // divided by 100 gives "8.75 Hrs".
            Vm.TotalHours = (Math.Truncate(rows.Sum(x => string.IsNullOrEmpty(x.Hours) ? 0 : Convert.ToDecimal(x.Hours)) * 100) / 100) + " Hrs";
        }

        /// <summary>
        /// Runs next at once, or after the user agrees to leave unsaved changes behind.
        /// </summary>
        void AskToContinue(Action next)
        {
            // With no unsaved changes the action runs at once, without a dialog.
            if (!Vm.IsButtonSelected)
            {
                next();
                return;
            }
            // Yes runs the action. No only closes the dialog, so the navigation is dropped and the
            // edits stay on screen.
            new AlertDialog.Builder(this)
                .SetMessage(Constants.Continue_Unsaved_Changes_Message)
                .SetPositiveButton("Yes", (s, e) =>
                {
                    try
                    {
                        next();
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "AskToContinue Yes");
                    }
                })
                .SetNegativeButton("No", (s, e) => { })
                .Show();
        }

        void ShowDay(DateTime day)
        {
            // The date is stored as text in Constants.SelectDateFormat with the invariant culture,
            // and LoadDay then loads that day.
            Vm.SelectedDate = day.ToString(Constants.SelectDateFormat, CultureInfo.InvariantCulture);
            LoadDay();
        }

        private void SelectedDateText_Click(object sender, EventArgs e)
        {
            try
            {
                // The date picker opens only after the unsaved-changes check, and the chosen date
                // goes through ShowDay.
                AskToContinue(() => DatePickerFragment.NewInstance(day =>
                {
                    try
                    {
                        ShowDay(day);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "SelectedDateText_Click Inner");
                    }
                }).Show(FragmentManager, DatePickerFragment.TAG));
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SelectedDateText_Click");
            }
        }

        private void PreviousDayButton_Click(object sender, EventArgs e)
        {
            try
            {
                // GetPreviousDate decides whether the move is allowed and leaves the target in
                // Vm.newDate. When the move is refused, Vm.AlertMessage is shown instead.
                if (Vm.GetPreviousDate(Vm.SelectedDate))
                {
                    // Copied into a local before the dialog, so the day shown is the one worked
                    // out at the click, even if Vm.newDate changes while the dialog is open.
                    var day = Vm.newDate;
                    AskToContinue(() => ShowDay(day));
                }
                else
                    ((Global)ApplicationContext).ShowToastMessageHere(Vm.AlertMessage, true);
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "PreviousDayButton_Click");
            }
        }

        private void NextDayButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Works like the previous-day button, with GetNextDate choosing the following day.
                if (Vm.GetNextDate(Vm.SelectedDate))
                {
                    var day = Vm.newDate;
                    AskToContinue(() => ShowDay(day));
                }
                else
                    ((Global)ApplicationContext).ShowToastMessageHere(Vm.AlertMessage, true);
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "NextDayButton_Click");
            }
        }

        private void WeekendSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                // Only the view model flag changes here; the rows are not redrawn.
                Vm.IsEnableWeekend = e.IsChecked;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "WeekendSwitch_CheckedChange");
            }
        }

        private void ProjectSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // Position 0 is the "Select Project" placeholder.
                if (e.Position > 0)
                {
                    // The spinner position is used directly as the index into Vm.ProjectList, so
                    // the placeholder at position 0 lines up with that list's first entry.
                    Vm.GetProjectDetailsFromPicker(Vm.ProjectList[e.Position]);
                    ShowRows();
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "ProjectSpinner_ItemSelected");
            }
        }

        private void CompanyInternalButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the internal project's entries are listed. Passing "Company Meeting" makes
                // ShowCommonProjects take each item's task name.
                ShowCommonProjects(Constants.Company_Internal_Page, "Company Meeting", App.CommonProjectList.Where(x => x.ProjectName == Constants.Internal_Project_Name_Text));
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "CompanyInternalButton_Click");
            }
        }

        private void HelpingHandsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Lists all other common projects, keeping the first of each group so each project
                // name appears once. This param makes ShowCommonProjects take the project name.
                ShowCommonProjects(Constants.Helping_Hand_Page, Constants.Helping_Hand_Page, App.CommonProjectList.Where(x => x.ProjectName != Constants.Internal_Project_Name_Text).GroupBy(x => x.ProjectName).Select(x => x.First()));
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "HelpingHandsButton_Click");
            }
        }

        /// <summary>
        /// Lists the common projects; the chosen one's rows are added to the day. The internal
        /// project lists its tasks ("Company Meeting"), the helping hands projects their names.
        /// </summary>
        void ShowCommonProjects(string title, string param, IEnumerable<Project> projects)
        {
            // The query is turned into a list once, so the positions the dialog shows match the
            // indexes the click handler reads.
            var projectList = new ObservableCollection<Project>(projects);
            Dialog dialog = new Dialog(this);
            dialog.SetContentView(Resource.Layout.common_projects);
            dialog.FindViewById<TextView>(Resource.Id.commonProjectsTitle).Text = title;
            ListView listView = dialog.FindViewById<ListView>(Resource.Id.commonProjectsList);
            listView.Adapter = new CompanyInternalAdapter(projectList, param);
            listView.ItemClick += (s, e) =>
            {
                try
                {
                    // The dialog closes before the view model refreshes and the rows are redrawn.
                    dialog.Dismiss();
                    // HelpingHand and IsFromHelpingHand are set before RefreshCommand, so that
                    // this refresh adds the chosen project's rows to the day. IsFromHelpingHand is
                    // not reset here.
                    Vm.HelpingHand = param == "Company Meeting" ? projectList[e.Position].TaskName : projectList[e.Position].ProjectName;
                    Vm.IsFromHelpingHand = true;
                    Vm.RefreshCommand.Execute(null);
                    ShowRows();
                }
                catch (Exception ex)
                {
                    ((Global)ApplicationContext).LogException(ex, "ShowCommonProjects ItemClick");
                }
            };
            dialog.Show();
        }

        private void CopyPreviousButton_Click(object sender, EventArgs e)
        {
            try
            {
                // CopyFromPreviousDay decides whether copying is allowed. When it refuses, its
                // alert is shown and nothing else happens.
                if (!Vm.CopyFromPreviousDay(Vm.SelectedDate))
                {
                    ((Global)ApplicationContext).ShowToastMessageHere(Vm.AlertMessage, true);
                    return;
                }
                AskToContinue(CopyPrevious);
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "CopyPreviousButton_Click");
            }
        }

        /// <summary>
        /// The shown day's saved entries make way for the previous day's rows.
        /// </summary>
        void CopyPrevious()
        {
            // Stays true when nothing needs deleting, so the copy goes ahead.
            bool deleted = true;
            // Rows with ItemFlag 1 are new and unsaved. The other rows were saved before, and they
            // are deleted to make room for the copy. A null Items gives null, which skips the
            // delete.
            var savedRows = Vm.Items?.Where(x => x.ItemFlag != 1).ToList();
            ((Global)ApplicationContext).ShowHideProgress(true);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (savedRows != null && savedRows.Count != 0)
                        deleted = Vm.DeletePrevList(savedRows);
                }
                catch (Exception ex)
                {
                    ((Global)ApplicationContext).LogException(ex, "CopyPrevious 11");
                }
            }).ContinueWith(t =>
            {
                try
                {
                    ((Global)ApplicationContext).ShowHideProgress(false);
                    // A failed delete stops the copy and keeps the current rows.
                    if (!deleted)
                    {
                        ((Global)ApplicationContext).ShowToastMessageHere("Unable to delete.Please try again!", true);
                        return;
                    }
                    // The flag is raised only around this refresh, so that RefreshCommand loads
                    // the previous day's rows. It is lowered at once so later refreshes load
                    // normally.
                    Vm.IsCopyFromPrevious = true;
                    Vm.RefreshCommand.Execute(null);
                    Vm.IsCopyFromPrevious = false;
                    CopiesAreNew();
                }
                catch (Exception ex)
                {
                    ((Global)ApplicationContext).ShowHideProgress(false);
                    ((Global)ApplicationContext).LogException(ex, "CopyPrevious 22");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void CopyNextButton_Click(object sender, EventArgs e)
        {
            try
            {
                // CopyToNextDay checks whether the copy is allowed and sets Vm.newDate to the
                // target day, which is captured before the dialog.
                if (!Vm.CopyToNextDay(Vm.SelectedDate))
                {
                    ((Global)ApplicationContext).ShowToastMessageHere(Vm.AlertMessage, true);
                    return;
                }
                var day = Vm.newDate;
                AskToContinue(() =>
                {
                    // Uses the same flag pattern as CopyPrevious, with IsCopyToNext.
                    Vm.IsCopyToNext = true;
                    Vm.RefreshCommand.Execute(null);
                    Vm.IsCopyToNext = false;
                    // The date moves to the next day without calling LoadDay, so the copied rows
                    // stay on screen under the new date and are saved there as new entries.
                    Vm.SelectedDate = day.ToString(Constants.SelectDateFormat, CultureInfo.InvariantCulture);
                    CopiesAreNew();
                });
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "CopyNextButton_Click");
            }
        }

        /// <summary>
        /// The copied rows still hold the entries they came from; ItemFlag makes them new entries
        /// of the shown day when saved.
        /// </summary>
        void CopiesAreNew()
        {
            // Every row, copied or not, is marked new before the redraw.
            foreach (var item in Vm.Items)
                item.ItemFlag = 1;
            ShowRows();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Passing no follow-up action means the screen stays open after saving.
                Save(null);
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SaveButton_Click");
            }
        }

        /// <summary>
        /// Validates the day and saves it, online on a background task or offline on the phone,
        /// then reloads it and runs next.
        /// </summary>
        void Save(Action next)
        {
            // A non-empty validation message is shown and stops the save. next does not run, so a
            // Leave that chose to save keeps the screen open.
            string message = Vm.ValidateTimeEntryData();
            if (!string.IsNullOrEmpty(message))
            {
                ((Global)ApplicationContext).ShowToastMessageHere(message, true);
                return;
            }
            // Offline, the entries are stored on the phone and the day reloads at once, all on the
            // UI thread.
            if (!App.NetworkStatus)
            {
                Vm.SubmitOfflineTimeEntry();
                LoadDay();
                next?.Invoke();
                return;
            }
            // Empty means success. The background task writes the service result here before the
            // continuation reads it.
            string result = string.Empty;
            ((Global)ApplicationContext).ShowHideProgress(true);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    result = Vm.SubmitOnlineTimeEntry();
                }
                catch (Exception ex)
                {
                    ((Global)ApplicationContext).LogException(ex, "Save 11");
                }
            }).ContinueWith(t =>
            {
                try
                {
                    ((Global)ApplicationContext).ShowHideProgress(false);
                    // The text "TimeOut" gets the standard timeout message. Any other non-empty
                    // result is shown as it is.
                    if (result == "TimeOut")
                        ((Global)ApplicationContext).ShowToastMessageHere(Constants.Request_Timeout_Message, true);
                    else if (!string.IsNullOrEmpty(result))
                        ((Global)ApplicationContext).ShowToastMessageHere(result, true);
                    // The day reloads unless the activity is finishing. next runs afterwards, and
                    // when called from Leave that is Finish.
                    if (!IsFinishing)
                        LoadDay();
                    next?.Invoke();
                }
                catch (Exception ex)
                {
                    ((Global)ApplicationContext).ShowHideProgress(false);
                    ((Global)ApplicationContext).LogException(ex, "Save 22");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Leaves the screen, asking first whether unsaved changes are to be saved.
        /// </summary>
        void Leave()
        {
            // With no unsaved changes the screen closes at once.
            if (!Vm.IsButtonSelected)
            {
                Finish();
                return;
            }
            new AlertDialog.Builder(this)
                .SetMessage(Constants.Save_Unsaved_Changes_Message)
                .SetPositiveButton("Yes", (s, e) =>
                {
                    try
                    {
                        // Yes saves with Finish as the follow-up, so the screen closes only after
                        // an online save returns or an offline save is stored.
                        Save(Finish);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "Leave Yes");
                    }
                })
                .SetNegativeButton("No", (s, e) =>
                {
                    try
                    {
                        Finish();
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "Leave No");
                    }
                })
                .Show();
        }

        public override void OnBackPressed()
        {
            try
            {
                // Back goes through the same unsaved-changes check as the toolbar item.
                Leave();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnBackPressed");
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    // The one matched toolbar id leaves through Leave. Other items go to the base
                    // class.
                    case 16908332:
                        Leave();
                        return true;
                    default:
                        return base.OnOptionsItemSelected(item);
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnOptionsItemSelected");
                // After the error is logged, the item is still passed to the base class.
                return base.OnOptionsItemSelected(item);
            }
        }
    }
}
