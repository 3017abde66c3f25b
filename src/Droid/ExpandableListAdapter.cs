/*
 * Binds a list of time-entry rows to an Android ExpandableListView: each group header shows a
 * title, hours and a cancel button, and each group has one child row with task-group and task
 * spinners, an hours field and a comments field. Each widget stores its group position in
 * ContentDescription, so the event handlers can find the row they edit. The handlers write edits
 * into the header model list, then call UpdateCell, which copies the row into the shared
 * time-entry view model at the same index, recomputes the day's total hours and decides whether
 * the data differs from the stored entries. Handlers find views in other rows through Tag strings
 * such as "TaskSpinner_" plus the position. The cancel button deletes a row through the view model
 * on a background task and removes it locally in a continuation on the UI thread.
 */
using GalaSoft.MvvmLight.Messaging;
using Reachability;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;
using GalaSoft.MvvmLight;


namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Rows are addressed by position in both _listDataHeader and Vm.Items, so every handler
    /// assumes the two collections have the same length and order.
    /// </summary>
    public class ExpandableListAdapter : BaseExpandableListAdapter
    {


        /// <summary>
        /// These flags belong to the adapter, not to a row, so a selection made in one row changes
        /// which branches UpdateCell takes for any row updated afterwards.
        /// </summary>
        private bool taskTypeIsSelected = false, isTaskValueChanged, isGroupValueChanged, isTextChanged;
        /// <summary>
        /// ListId of the task group looked up most recently by GetChildView or
        /// GroupSpinner_ItemSelected; UpdateCell reuses it to pick a default task, so it reflects
        /// the last row bound or changed, which need not be the row being updated.
        /// </summary>
        private long ParentId;
        /// <summary>
        /// Rebuilt each time a child view is inflated: the sorted, distinct names of group entries
        /// whose ListId is nonzero.
        /// </summary>
        public IList<string> taskGroupList;
        /// <summary>
        /// Rebuilt on every child bind and group change, with the placeholder "Select Task"
        /// inserted at index 0.
        /// </summary>
        public IList<string> taskList;

        /// <summary>
        /// Both fields hold only the most recently created adapter; GetChildView looks up group
        /// positions through groupAdapter even when it binds a recycled view that got its adapter
        /// earlier.
        /// </summary>
        private ArrayAdapter groupAdapter, taskAdapter;

        /// <summary>
        /// Resolved through the app locator on every access rather than cached.
        /// </summary>
        private TimeEntryViewModel
                           Vm => ZenneTia.TordaBex.Optimize.Shared.App.Locator.TimeEntryVM;

        /// <summary>
        /// Scratch value for HoursText_TextChanged: first it is read as the row's previous hours,
        /// to subtract them from the day total, and then it is overwritten with the value left in
        /// the box.
        /// </summary>
        decimal OldHours = new decimal();
        /// <summary>
        /// Blocks repeated cancel taps while a deletion is running; it is cleared in the
        /// continuation, on the non-deletable path and in the outer catch.
        /// </summary>
        bool isCancelClicked = false;
        private ObservableCollection<ExpandableTableModel<TimeEntry>> _listDataHeader =
            new ObservableCollection<ExpandableTableModel<TimeEntry>>();

		/// <summary>
		/// The adapter keeps the caller's collection itself, so its Remove and index assignments
		/// are visible to anyone else holding that collection.
		/// </summary>
		public ExpandableListAdapter(ObservableCollection<ExpandableTableModel<TimeEntry>> listDataHeader)
		{

			_listDataHeader = listDataHeader;
            isCancelClicked = false;

             
        }

        public override int GroupCount
        {
            get
            {
                return _listDataHeader.Count;
            }
        }

        /// <summary>
        /// Every group has exactly one child, the editor row, whenever the list is non-empty;
        /// groupPosition is not used.
        /// </summary>
        public override int GetChildrenCount(int groupPosition)
        {
            if (_listDataHeader.Count != 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Returns the Title at that position; a position outside the list throws.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _listDataHeader[groupPosition].Title;
        }

        /// <summary>
        /// The child is represented only by its position, which is always 0 because each group has
        /// a single child.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        /// <summary>
        /// Ids are plain positions; HasStableIds reports false, so the list view does not treat
        /// them as identities across data changes.
        /// </summary>
        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override bool HasStableIds
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Inflates list_group on first use and caches its views in a holder stored in Tag; a
        /// recycled view reuses the holder from its earlier inflation, so the holder's
        /// groupPosition is not refreshed, and handlers rely on ContentDescription instead.
        /// </summary>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            try
            {
                var holder = new TimeEntryViewHolder();
                holder.groupPosition = groupPosition;
                if (convertView == null)
                {

                    convertView = App.activity.LayoutInflater.Inflate(Resource.Layout.list_group, parent, false);

                    holder.lblListHeader = (TextView)convertView.FindViewById(Resource.Id.lblListHeader);
                    holder.headerHourText = (TextView)convertView.FindViewById(Resource.Id.headerHourText);
                    holder.cancelButton = (ImageView)convertView.FindViewById(Resource.Id.cancelButton);
                    // Removing the handler before adding it keeps at most one subscription on this
                    // button.
                    holder.cancelButton.Click -= CancelButton_Click;
                    holder.cancelButton.Click += CancelButton_Click;
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (TimeEntryViewHolder)convertView.Tag;
                }


                if (_listDataHeader.Count != 0)
                {
                    // HeaderId is set to the position string; CancelButton_Click compares it with
                    // the button's ContentDescription before deleting.
                    _listDataHeader[groupPosition].HeaderId = groupPosition.ToString();
                    holder.lblListHeader.Text = _listDataHeader[groupPosition].Title.ToString();
                   
                    // An empty hours value is written back to the model as "0", so the header and
                    // later reads both see "0".
                    if (String.IsNullOrEmpty(_listDataHeader[groupPosition].Hours))
                    {
                        _listDataHeader[groupPosition].Hours = "0";
                    }
                    holder.headerHourText.Text = _listDataHeader[groupPosition].Hours.ToString();
                    // CancelButton_Click parses this back with int.Parse to know which row to
                    // delete.
                    holder.cancelButton.ContentDescription = (groupPosition.ToString());
                    _listDataHeader[groupPosition].HeaderId = groupPosition.ToString();
                    // HoursText_TextChanged finds this label through FindViewWithTag from the
                    // child row's root view, which works only while the header is attached to the
                    // same view tree.
                    holder.headerHourText.Tag = ("headerHourText_" + _listDataHeader[groupPosition].HeaderId);
                }
                return convertView;
            }
            catch (Exception ex)
            {


                (Android.App.Application.Context as Global).LogException(ex, "GetGroupView");
                return null;
            }
        }

        /// <summary>
        /// Inflates list_item once per new view, wiring handlers and the group adapter at that
        /// time; every bind, fresh or recycled, then re-labels the widgets with the group position
        /// and reloads them from the model.
        /// </summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            try
            {


                var holder = new TimeEntryViewHolder();
                holder.childPosition = childPosition;
                holder.groupPosition = groupPosition;
                if (convertView == null)
                {
                    convertView = App.activity.LayoutInflater.Inflate(Resource.Layout.list_item, parent, false);
                    holder.projectTypeText = convertView.FindViewById<TextView>(Resource.Id.projectTypeText);
                    holder.groupSpinner = convertView.FindViewById<Spinner>(Resource.Id.groupSpinner);
                    holder.taskSpinner = convertView.FindViewById<Spinner>(Resource.Id.taskSpinner);
                    holder.commentsText = convertView.FindViewById<EditText>(Resource.Id.commentsText);
                    holder.hoursText = convertView.FindViewById<EditText>(Resource.Id.hoursText);
                    // Puts the cursor at the end of the freshly inflated field.
                    holder.hoursText.SetSelection(holder.hoursText.Text.Length);
                    // The comments handler is attached only here, when the view is inflated, so a
                    // recycled view keeps a single subscription.
                    holder.commentsText.AfterTextChanged += CommentsText_AfterTextChanged; ;
                    holder.hoursText.TextChanged -= HoursText_TextChanged;
                    holder.hoursText.TextChanged += HoursText_TextChanged; ;

                    // Example: group values "B", "A", "A" with nonzero ids give ["A", "B"];
                    // entries with ListId 0 are left out.
                    taskGroupList = (App.GroupTaskList.Where(x => x.ListId != 0).OrderBy(x => x.ListValue).Select(x => x.ListValue).Distinct().ToList());

                    groupAdapter = new ArrayAdapter<string>(App.activity, Resource.Layout.spinner_textview_layout, taskGroupList);

                    groupAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    holder.groupSpinner.Adapter = groupAdapter;
                    holder.groupSpinner.ItemSelected -= GroupSpinner_ItemSelected;
                    holder.groupSpinner.ItemSelected += GroupSpinner_ItemSelected;
                    holder.taskSpinner.ItemSelected -= TaskSpinner_ItemSelected;
                    holder.taskSpinner.ItemSelected += TaskSpinner_ItemSelected;
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (TimeEntryViewHolder)convertView.Tag;
                }

                // Positions are set again on every bind because a recycled view may now show a
                // different group; the handlers parse them with int.Parse.
                holder.groupSpinner.ContentDescription = (groupPosition.ToString());
                // The tag lets GroupSpinner_ItemSelected locate this row's task spinner from the
                // group spinner.
                holder.groupSpinner.Tag = ("GroupSpinner_" + groupPosition.ToString());
                holder.taskSpinner.ContentDescription = (groupPosition.ToString());
                holder.taskSpinner.Tag = ("TaskSpinner_" + groupPosition.ToString());
                holder.hoursText.ContentDescription = (groupPosition.ToString());
                holder.commentsText.ContentDescription = (groupPosition.ToString());

                if (_listDataHeader.Count != 0)
                {
                    holder.projectTypeText.Text = _listDataHeader[groupPosition].ProjectType;
                    holder.commentsText.Text = _listDataHeader[groupPosition].Comments;
                    holder.hoursText.Text = _listDataHeader[groupPosition].Hours;
                    // A stored "0" is shown as an empty field, while the header label still shows
                    // "0".
                    if (holder.hoursText.Text == "0")
                        holder.hoursText.Text = "";

                    if (String.IsNullOrEmpty(_listDataHeader[groupPosition].TaskGroup))
                    {
                        // Needs Vm.Items to have an entry at this position with at least one
                        // TimeEntry; otherwise the index throws and the catch logs it.
                        _listDataHeader[groupPosition].TaskGroup = Vm.Items[groupPosition].TimeEntryList[0].TimeEntryTaskGroup;
                    }
                    // GroupSpinner_ItemSelected compares the selected value with the stored
                    // TaskGroup, so selecting the stored group here changes nothing in the model.
                    holder.groupSpinner.SetSelection(groupAdapter.GetPosition(_listDataHeader[groupPosition].TaskGroup));

                    // FirstOrDefault yields 0 when no group name matches, and the task list then
                    // holds only tasks whose ParentListId is 0.
                    ParentId = (App.GroupTaskList.Where(x => x.ListValue == _listDataHeader[groupPosition].TaskGroup).Select(x => x.ListId).FirstOrDefault());
                    taskList = App.TaskTypeList.Where(x => x.ParentListId == ParentId).OrderBy(x => x.ListValue).Select(x => x.ListValue).Distinct().ToList();

                    taskList.Insert(0, "Select Task");

                    // The old adapter is detached before the new list is installed.
                    holder.taskSpinner.Adapter = null;
                    taskAdapter = new ArrayAdapter<string>(App.activity, Resource.Layout.spinner_textview_layout, taskList);
                    taskAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    holder.taskSpinner.Adapter = taskAdapter;

                    // Selects the stored task, or the placeholder when none is stored, so the
                    // spinner matches the model.
                    if (!String.IsNullOrEmpty(_listDataHeader[groupPosition].Task))
                    {
                        holder.taskSpinner.SetSelection(taskAdapter.GetPosition(_listDataHeader[groupPosition].Task));
                    }
                    else
                    {
                        holder.taskSpinner.SetSelection(taskAdapter.GetPosition("Select Task"));
                    }
                  

                }
                if (Vm.Items != null && Vm.Items.Count != 0)
                {
                    // "true" locks every input of the row and "false" unlocks it; any other value,
                    // null included, leaves the enabled states as they were, which on a recycled
                    // view is whatever the previous row set.
                    if (Vm.Items[groupPosition]?.TimeEntryList[0]?.SystemManagedTimeEntry?.ToLower() == "true")
                    {
                        holder.groupSpinner.Enabled = false;
                        holder.taskSpinner.Enabled = false;
                        holder.hoursText.Enabled = false;
                        holder.commentsText.Enabled = false;
                    }
                    else if (Vm.Items[groupPosition]?.TimeEntryList[0]?.SystemManagedTimeEntry?.ToLower() == "false")
                    {
                        holder.groupSpinner.Enabled = true;
                        holder.taskSpinner.Enabled = true;
                        holder.hoursText.Enabled = true;
                        holder.commentsText.Enabled = true;
                    }
                }
                return convertView;
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "GetChildView");
                // On error the partly bound view is still returned, so the list keeps a view for
                // this position.
                return convertView;
            }
        }

      
        /// <summary>
        /// Moves the cursor to the end and asks the input method manager to show the soft keyboard
        /// for the field.
        /// </summary>
        void HoursText_Touch(object sender, View.TouchEventArgs e)
        {
            try
            {
                EditText et = (EditText)sender;
                et.SetSelection(et.Text.Length);

                InputMethodManager ime = (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
                ime.ShowSoftInput(et, ShowFlags.Implicit);

            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "HoursText_FocusChange");
            }
        }
        /// <summary>
        /// Keeps the cursor at the end of the hours text whenever focus changes.
        /// </summary>
        void HoursText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                EditText et = (EditText)sender;
                et.SetSelection(et.Text.Length);
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "HoursText_FocusChange");
            }
        }
        void HoursText_Click(object sender, EventArgs e)
        {
            EditText et = (EditText)sender;
            et.SetSelection(et.Text.Length);
        }
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override void RegisterDataSetObserver(DataSetObserver observer)
        {
            base.RegisterDataSetObserver(observer);
        }

        /// <summary>
        /// Runs when a group is picked. If the group differs from the stored one, it clears the
        /// task, rebuilds the task list for the new group, refreshes the sibling task spinner and
        /// calls UpdateCell.
        /// </summary>
        void GroupSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // Cleared on every group selection, even an unchanged one, which steers
                // UpdateCell's default-task and default-group branches.
                taskTypeIsSelected = false;
                Spinner spinner = (Spinner)sender;


                int index = int.Parse(spinner.ContentDescription);
                if (_listDataHeader[index].TaskGroup != spinner.GetItemAtPosition(e.Position).ToString())
                {
                    _listDataHeader[index].TaskGroup = spinner.GetItemAtPosition(e.Position).ToString();
                    _listDataHeader[index].Task = "";
                    ParentId = (App.GroupTaskList.Where(x => x.ListValue == _listDataHeader[index].TaskGroup).Select(x => x.ListId).FirstOrDefault());
                    taskList = App.TaskTypeList.Where(x => x.ParentListId == ParentId).OrderBy(x => x.ListValue).Select(x => x.ListValue).Distinct().ToList();
                    taskList.Insert(0, "Select Task");

                    taskAdapter = new ArrayAdapter<string>(App.activity, Resource.Layout.spinner_textview_layout, taskList);
                    taskAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    // FindViewWithTag searches the whole hierarchy from the root view; if no view
                    // with that tag is attached, the next line throws, the catch logs it, and
                    // UpdateCell is skipped although TaskGroup and Task were already changed.
                    var taskSpinnerControl = (Spinner)spinner.RootView.FindViewWithTag("TaskSpinner_" + index);

                    taskSpinnerControl.Adapter = null;
                    taskSpinnerControl.Adapter = taskAdapter;
                    // Task was cleared just above, so this always lands on the placeholder.
                    if (!String.IsNullOrEmpty(_listDataHeader[index].Task))
                    {
                        taskSpinnerControl.SetSelection(taskAdapter.GetPosition(_listDataHeader[index].Task));
                    }
                    else
                    {
                        taskSpinnerControl.SetSelection(taskAdapter.GetPosition("Select Task"));
                    }
                    UpdateCell(index);
                }
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "GroupSpinner_ItemSelected");
            }

        }
        /// <summary>
        /// A real task sets both task flags and stores the name; the placeholder or an empty item
        /// clears the task. UpdateCell runs in both cases.
        /// </summary>
        void TaskSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                Spinner spinner = (Spinner)sender;
                int index = int.Parse(spinner.ContentDescription);
                if (!String.IsNullOrEmpty(spinner.GetItemAtPosition(e.Position).ToString()) && spinner.GetItemAtPosition(e.Position).ToString() != "Select Task")
                {
                    taskTypeIsSelected = true;
                    isTaskValueChanged = true;
                    _listDataHeader[index].Task = spinner.GetItemAtPosition(e.Position).ToString();
                    UpdateCell(index);



                }
                else
                {
                    _listDataHeader[index].Task = "";
                    UpdateCell(index);
                }
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "TaskSpinner_ItemSelected");
            }
        }
        /// <summary>
        /// Checks each edit of the hours field against the day limit of 24 hours and against two
        /// decimal places, rewrites the field when needed, then stores the result in the row, the
        /// header label and, through UpdateCell, the view model. Each assignment to et.Text raises
        /// this handler again with the new text.
        /// </summary>
        void HoursText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                EditText et = (EditText)sender;

                et.SetSelection(et.Text.Length);
                int index = int.Parse(et.ContentDescription);
                // An unchanged value, such as the one this handler just stored and then re-raised,
                // is ignored.
                if (_listDataHeader[index].Hours != e.Text.ToString())
                {
                    isTextChanged = true;

                    //Allow at most one decimal point
                    if (e.Text.ToString().Count(c => c == '.') <= 1)
                    {

                        //Calculate total hours
						if (e.Text.ToString() != "")
						{
							if (e.Text.ToString().Length == 1 && e.Text.ToString() == ".")
							{
								// A lone "." becomes "0.", and that assignment runs this handler
								// again for the new text.
								et.Text = "0.";
							}

                            var NewValue = Convert.ToDecimal(e.Text.ToString());


                            OldHours = string.IsNullOrEmpty(_listDataHeader[index].Hours) ? new decimal() : decimal.Parse(_listDataHeader[index].Hours);
                            // TotalHours is kept as "<n> Hrs"; removing "Hrs" leaves trailing
                            // white space, which decimal.Parse accepts. Subtracting this row's old
                            // hours gives the total of the other rows.
                            var OldTotal = Decimal.Parse(App.Locator.TimeEntryVM.TotalHours.Replace("Hrs", "")) - OldHours;

                            if (!String.IsNullOrEmpty(e.Text.ToString()))
                            {
                                OldHours = decimal.Parse(e.Text.ToString());
                            }
                            else
                                OldHours = new decimal();

                            
                            var total = OldTotal + NewValue;
                            if (total.ToString() != ".")
                            {
                                // Example: other rows total 20, the row held "3" and the user
                                // types "35": 55 > 24, dropping the last character gives "3" and
                                // 23 ≤ 24, so the box reverts to "3".
                                if (total > 24)
                                {
                                    // Both branches of the conditional drop the last character.
                                    string text = (e.Text.ToString().Length > 2) ? e.Text.ToString().Remove(e.Text.ToString().Length-1) : e.Text.ToString().Remove(e.Text.ToString().Length - 1);

                                    if (!String.IsNullOrEmpty(text))
                                    {
                                        var NewText = decimal.Parse(text);

                                        var total2 = OldTotal + NewText;
                                        // Example: other rows total 20 and "99" is entered: "9"
                                        // still gives 29 > 24, so the first character is also
                                        // dropped and the box is left empty.
                                        if (total2 > 24)
                                            text = text.ToString().Substring(1);
                                    }
                                   

                                    if (!String.IsNullOrEmpty(e.Text.ToString()))
                                    {
                                        if (!String.IsNullOrEmpty(text))
                                            OldHours = decimal.Parse(text.ToString());
                                    }
                                    else
                                        OldHours = new decimal();

                                    et.Text = text;
                                }

                                else
                                {
                                    if(NewValue.ToString().Contains(".")){
                                        // The count includes the dot, so a value over 3 means more
                                        // than two decimals; "1.239" gives 4 and is truncated to
                                        // 1.23.
                                        var fractionLength = NewValue.ToString().Substring(NewValue.ToString().IndexOf(".")).Length;

                                        if (fractionLength > 3)
                                        {
                                            et.Text = (Math.Truncate(NewValue * 100) / 100).ToString();
                                        }
                                    }
                                  
                                }
                              
                            }

                        }


                        // OldHours takes the final box value.
                        if (!String.IsNullOrEmpty(e.Text.ToString()) && !String.IsNullOrEmpty(et.Text))             
                           OldHours = decimal.Parse(et.Text.ToString());
                        else
                            OldHours = new decimal();

                        // The row keeps the box's final text, which may be empty.
                        _listDataHeader[index].Hours = et.Text;

                        // The header label for this row is found by its tag; if it is not
                        // attached, only the model changes.
                        var hourTextControl = (TextView)et.RootView.FindViewWithTag("headerHourText_" + index);
                        if (hourTextControl != null)
                        {
                            if (String.IsNullOrEmpty(et.Text))
                            {
                                hourTextControl.Text = "0";
                            }
                            else
                            {
                                hourTextControl.Text = et.Text;
                            }

                        }

						// Even when the text was rewritten, the value stored above is what
						// UpdateCell copies.
						UpdateCell(index);
                    }
                    else
                    {
                        // A second dot is removed by cutting the last character, which raises this
                        // handler again.
                        et.Text = e.Text.ToString().Remove(e.Text.ToString().Length - 1);
                    }
                }

            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "HoursText_TextChanged");

            }

        }
        /// <summary>
        /// Limits comments to 40 characters, trimming longer text and showing a toast, then stores
        /// the comment and calls UpdateCell.
        /// </summary>
        void CommentsText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            try
            {



                EditText et = (EditText)sender;
                int index = int.Parse(et.ContentDescription);

                isTextChanged = true;
                if (et.Text.Length > 40)
                {
                    (Android.App.Application.Context as Global).ShowToastMessageHere("Comments should not exceed 35 characters", true);
                    // Assigning the trimmed text raises this handler again with 40 characters,
                    // which then passes the check.
                    et.Text = et.Text.Substring(0, 40);

                }

                _listDataHeader[index].Comments = et.Text;
                UpdateCell(index);
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "CommentsText_TextChanged");
            }
        }
        /// <summary>
        /// Copies row index from the header list into Vm.Items, choosing the task and group values
        /// by the adapter-wide flags, then copies the view model values back with nulls turned into
        /// empty strings. It then recomputes every item's hours and the day total, and sets
        /// Vm.IsButtonSelected when the rows differ from the stored entries for the selected date.
        /// Does nothing when Vm.Items is null or empty.
        /// </summary>
        public void UpdateCell(int index)
        {

            decimal FACTOR = 100;
            try
            {
                if (Vm.Items != null && Vm.Items.Count != 0)
                {
                    {


                        // Branch order matters: a real task pick sets both task flags, so only the
                        // third branch copies the task. The second branch replaces the task with
                        // the first task, in alphabetical order, under ParentId, and First throws,
                        // logged by the catch, when that group has no tasks.
                        if (isTaskValueChanged && !taskTypeIsSelected)
                            Vm.Items[index].Task = _listDataHeader[index].Task;
                        else if (taskTypeIsSelected && !isTaskValueChanged)
                        {
                            _listDataHeader[index].Task = (App.TaskTypeList.Where(x => x.ParentListId == ParentId)
                                    .OrderBy(x => x.ListValue)
                                    .Select(x => x.ListValue).Distinct().ToList()).First();
                            Vm.Items[index].Task = _listDataHeader[index].Task;
                        }
                        else if (isGroupValueChanged || isTaskValueChanged)
                            Vm.Items[index].Task = _listDataHeader[index].Task;



                        // With no task picked since the last group selection and no text edited,
                        // the row's group is reset to the alphabetically first value of the whole
                        // GroupTaskList, ListId 0 entries included, and its task is cleared.
                        if (!taskTypeIsSelected && !isGroupValueChanged && !isTextChanged)
                        {
                            {
                                _listDataHeader[index].TaskGroup = (App.GroupTaskList
                                                                                           .OrderBy(x => x.ListValue)
                                                                                           .Select(x => x.ListValue).ToList()).First();
                                Vm.Items[index].TaskGroup = _listDataHeader[index].TaskGroup;
                                _listDataHeader[index].Task = String.Empty;
                                Vm.Items[index].Task = _listDataHeader[index].Task;
                            }
                         }
                        else if (isGroupValueChanged)
                        {
                            Vm.Items[index].TaskGroup = _listDataHeader[index].TaskGroup;

                        }
                        else if (_listDataHeader[index].TaskGroup != null)
                            Vm.Items[index].TaskGroup = _listDataHeader[index].TaskGroup;

                        // Hours and comments are copied on every path.
                        Vm.Items[index].Hours = _listDataHeader[index].Hours;
                        Vm.Items[index].Comments = _listDataHeader[index].Comments;

                        ExpandableTableModel<TimeEntry> tempUpdateCell = _listDataHeader[index];
                        tempUpdateCell.Hours = string.IsNullOrEmpty(Vm.Items[index].Hours) ? String.Empty : Vm.Items[index].Hours;
                        tempUpdateCell.Task = string.IsNullOrEmpty(Vm.Items[index].Task) ? String.Empty : Vm.Items[index].Task;
                        tempUpdateCell.TaskGroup = string.IsNullOrEmpty(Vm.Items[index].TaskGroup) ? String.Empty : Vm.Items[index].TaskGroup;
                        tempUpdateCell.Comments = string.IsNullOrEmpty(Vm.Items[index].Comments) ? String.Empty : Vm.Items[index].Comments;

                        // Assigning through the indexer makes the ObservableCollection raise a
                        // Replace notification even though the same object is stored.
                        _listDataHeader[index] = tempUpdateCell;

                        foreach (TimeEntryCollection item in Vm.Items)
                        {
                            // Empty hours become "0" in the view model so Convert.ToDecimal can
                            // parse every item.
                            if (item.Hours == null || item.Hours == "")
                                item.Hours = "0";

                            item.TotalHours = Convert.ToDecimal(item.Hours);

                        }
						
                        var total = Vm.Items?.Sum(x => x.TotalHours);
                        var y = (total * FACTOR);
                        // Truncates rather than rounds to two decimals: 7.256 becomes 725.6, then
                        // 725, then 7.25, shown as "7.25 Hrs".
                        total = (Math.Truncate(Convert.ToDecimal(y)) / FACTOR);

                        Vm.TotalHours = total.ToString() + " Hrs";

                        DateTime dt;
                        // If SelectedDate does not parse, dt stays DateTime.MinValue and only
                        // records on that date would match.
                        DateTime.TryParse(Vm.SelectedDate, out dt);

                        List<TimeEntry> filteredLastCreatedRecord = App.TimeEntryList.Where(x => (x.Date.ToShortDateString() == dt.Date.ToShortDateString())).ToList();

                        var vmData = new List<TimeEntryCollection>(Vm.Items.ToList());

                        // Stored records that have no view model row equal in group, task, comment
                        // and hours; the hours are compared after float.Parse of the row's text.
                        var data = filteredLastCreatedRecord.Where(p => !vmData.Any(l => p.TimeEntryTaskGroup == l.TaskGroup && p.TaskType == l.Task && p.Hours == (float.Parse(l.Hours)) && p.Comment == l.Comments));

                        // Example: two stored records and three rows give a count mismatch, so the
                        // flag is true; equal counts with every record matched give false.
                        if (data.Count() > 0 || vmData.Count != filteredLastCreatedRecord.Count)
                        {
                            Vm.IsButtonSelected = true;
                        }
                        else
                        {
                            Vm.IsButtonSelected = false;
                        }



                    }

                }
            }
            catch (Exception ex)
            {

                (Android.App.Application.Context as Global).LogException(ex, "UpdateCell");
            }



        }
        /// <summary>
        /// Deletes the row whose index is in the button's ContentDescription, guarded by
        /// isCancelClicked and a progress indicator. The view model does the deletion on a
        /// background task, and the local list and totals are updated afterwards on the UI thread.
        /// </summary>
        void CancelButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (!isCancelClicked)
                {
                    isCancelClicked = true;
                    ((Global)Android.App.Application.Context).ShowHideProgress(true);
                    int index = int.Parse(((ImageView)sender).ContentDescription);

                    // && binds tighter than ||, so the row is deletable when the flag is "false",
                    // or when it is null and HeaderId matches the button's position.
                    if (Vm.Items[index].TimeEntryList[0].SystemManagedTimeEntry?.ToLower() == "false" || Vm.Items[index].TimeEntryList[0].SystemManagedTimeEntry == null
                        && _listDataHeader[index].HeaderId == ((ImageView)sender).ContentDescription)
                        {
                            bool deleted = false;
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {

                                    // Returns false when the deletion did not succeed; the row is
                                    // then kept, and only the progress indicator and a toast
                                    // respond.
                                    var response = Vm.CancelButton_Click(index);
                                    if (!response)
                                    {
                                        App.activity.RunOnUiThread(new Action(() =>
                                        {
                                            try
                                            {
                                                ((Global)Android.App.Application.Context).ShowHideProgress(false);
                                            }
                                            catch (Exception ex)
                                            {
                                                (Android.App.Application.Context as Global).LogException(ex, "CancelButton_Click Inner 11");
                                            }

                                        }));
                                        ((Global)Android.App.Application.Context).ShowToastMessageHere("Unable to delete.Please try again!", true);

                                    }
                                    else
                                    {
                                        // The local entry is removed only after the view model
                                        // reports success, so the two lists keep matching indexes;
                                        // the removal itself is left to the UI thread below.
                                        deleted = true;
                                    }
                                }
                                catch (Exception ex)
                                {

                                    (Android.App.Application.Context as Global).LogException(ex, "CancelButton_Click Inner 1");
                                }
                            }).ContinueWith((t) =>
                            {
                                // The continuation is scheduled on the context captured when the
                                // click ran, so it touches the list and views on the UI thread,
                                // whatever the background outcome.
                                try
                                {
                                    if (deleted)
                                        _listDataHeader.Remove(_listDataHeader[index]);
                                    // Called even when nothing was removed, so the list view
                                    // rebinds every position and the ContentDescription values
                                    // follow the new indexes.
                                    NotifyDataSetChanged();

                                    decimal FACTOR = 100;

                                    if (Vm.Items != null && Vm.Items.Count != 0)
                                    {
                                        foreach (TimeEntryCollection item in Vm.Items)
                                        {
                                            if (item.Hours == null || item.Hours == "")
                                                item.Hours = "0";

                                            item.TotalHours = Convert.ToDecimal(item.Hours);
                                        }

                                        var total = Vm.Items?.Sum(x => x.TotalHours);
                                        var y = (total * FACTOR);
                                        // Same two-decimal truncation as UpdateCell; an empty view
                                        // model leaves TotalHours as an empty string.
                                        total = (Math.Truncate(Convert.ToDecimal(y)) / FACTOR);
                                        Vm.TotalHours = total.ToString() + " Hrs";
                                    }
                                    else
                                        Vm.TotalHours = string.Empty;

                                    ((Global)Android.App.Application.Context).ShowHideProgress(false);
                                    // Cleared only after the local list is updated, so a second
                                    // tap cannot use an index from before the removal.
                                    isCancelClicked = false;
                                }
                                catch (Exception ex)
                                {
                                    ((Global)Android.App.Application.Context).ShowHideProgress(false);
                                    (Android.App.Application.Context as Global).LogException(ex, "CancelButton_Click Inner 2");
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext
                            ());
                        }
                    else
                    {
                        ((Global)Android.App.Application.Context).ShowHideProgress(false);
                        // A system-managed row, or one whose HeaderId does not match, is not
                        // deleted; the guard and the progress indicator are cleared at once.
                        isCancelClicked = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // Any error before the task starts, such as a bad index, clears the guard so the
                // button works again.
                isCancelClicked = false;
                ((Global)Android.App.Application.Context).ShowHideProgress(false);
                (Android.App.Application.Context as Global).LogException(ex, "CancelButton_Click");
            }

        }
    }
}
