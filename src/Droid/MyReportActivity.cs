/*
 * Shows a month calendar of time entries in one of two modes, chosen by the "page_name" intent
 * extra. With "DueDate" it marks past weekdays that have no entry and opens TimeEntryActivity when
 * one is tapped. With any other value it writes each day's summed hours in the cell and binds the
 * view model's total hours into a menu item. On every resume a background task calls
 * OptimizeAPIService and stores the synced entries in App.TimeEntryList. On the UI thread the view
 * model then reloads its data, and ReloadCalendar configures the calendar and refreshes it, which
 * draws each cell in SfCalendar_DrawMonthCell. ReloadCalendar, MonthNavigated and DrawMonthCell
 * all use the same range: from the first of the month two months back to the end of the current
 * month.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Calendar;
using Com.Syncfusion.Calendar.Enums;
using Android.Graphics;
using Java.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Helpers;
using ZenneTia.TordaBex.Optimize.Shared.ViewModel;
using ZenneTia.TordaBex.Optimize.Shared;
using Android.Support.V4.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Content.PM;
using System.Globalization;
using Android.Views.Animations;
using Android.Runtime;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MyReportActivity : MyHomeActivity
    {
        /// <summary>
        /// Holds the bindings made in OnCreateOptionsMenu so they stay referenced while the
        /// activity lives; OnDestroy clears the list.
        /// </summary>
        List<Binding> bindings = new List<Binding>();
        TextView totalHrTxtView;
        SfCalendar sfCalendar;
        LinearLayout mainLayout;
        /// <summary>
        /// Filled from the "page_name" extra in OnCreate; "DueDate" selects due time entry mode,
        /// and every other value, including empty, selects report mode.
        /// </summary>
        string param = string.Empty;
        /// <summary>
        /// Number of days from today to the coming Saturday, set in ReloadCalendar; DrawMonthCell
        /// shows hours only for dates up to today plus this many days. Being static, it is shared
        /// by every instance, and its initial 6 is the value for a Sunday.
        /// </summary>
        public static int dayDifference = 6;
        Drawable upArrow;
        /// <summary>
        /// Both view models are looked up through App.Locator on each access, so their state is
        /// shared with other screens and outlives this activity.
        /// </summary>
        DueDate_MyReportViewModel Vm => App.Locator.DueDateMyReportVM;
        TimeEntryViewModel TEVM => App.Locator.TimeEntryVM;
        /// <summary>
        /// Gates calendar taps: it is set false once a tap opens TimeEntryActivity, so later taps
        /// do nothing, and OnResume sets it back to true.
        /// </summary>
        bool isClicked = true;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_my_report);

                App.currentPage = "Due Date Entry";

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                mainLayout = FindViewById<LinearLayout>(Resource.Id.myreportlayout);
                sfCalendar = mainLayout.FindViewById<SfCalendar>(Resource.Id.sfcalendar);


                param = Intent.Extras.GetString("page_name");

                // Lollipop and later load and color resources through ResourcesCompat with a null
                // theme; older versions use the theme-less Resources overloads. Either way SrcIn
                // keeps the arrow's shape and paints it in colorIcon.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    upArrow = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.abc_ic_ab_back_material, null);

                    upArrow.SetColorFilter(new Color(ResourcesCompat.GetColor(Resources, Resource.Color.colorIcon, null)), PorterDuff.Mode.SrcIn);
                }
                else
                {
                    upArrow = Resources.GetDrawable(Resource.Drawable.abc_ic_ab_back_material);
                    upArrow.SetColorFilter(Resources.GetColor(Resource.Color.colorIcon), PorterDuff.Mode.SrcIn);

                }
                // The tinted arrow replaces the default up indicator, and the next two calls show
                // the home button and let it be pressed, which reaches OnOptionsItemSelected.
                SupportActionBar.SetHomeAsUpIndicator(upArrow);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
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
                // Reset on every resume so returning from TimeEntryActivity makes the calendar
                // tappable again.
                isClicked = true;
                if (param == "DueDate")
                {
                    Title = "Due Time Entry";
                }
                else
                {
                    Title = "My Reports";
                }
                ((Global)Android.App.Application.Context).ShowHideProgress(true);

                // The service calls run off the UI thread while the progress indicator is shown:
                // GetDeletedTimeEntries runs first, then GetSyncTimeEntry replaces
                // App.TimeEntryList. Failures are logged inside the task, so the continuation
                // still runs with whatever list is in place.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (OptimizeAPIService service = new OptimizeAPIService())
                        {
                            service.GetDeletedTimeEntries();

                            App.TimeEntryList = service.GetSyncTimeEntry();
                        }
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "OnResume 11");
                    }
                }).ContinueWith(t =>
                {
                    try
                    {
                        // The continuation is bound to the synchronization context captured in
                        // OnResume on the UI thread, so it may touch views; a finishing activity
                        // is not reloaded.
                        if(!IsFinishing)
                        {
                            // The view model reloads before ReloadCalendar, because every cell
                            // drawn during the refresh reads Vm.MyReportList.
                            Vm.GetTimeEntryData.Execute(null);
                            ReloadCalendar();

                            if (!IsFinishing)
                            {
                                ((Global)Android.App.Application.Context).ShowHideProgress(false);
                            }
                        }                        
                    }
                    catch (Exception ex)
                    {
                        ((Global)Android.App.Application.Context).ShowHideProgress(false);
                        ((Global)ApplicationContext).LogException(ex, "OnResume 22");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());                
            }
            catch (Exception ex)
            {
                if (!IsFinishing)
                {
                    ((Global)Android.App.Application.Context).ShowHideProgress(false);
                }
                ((Global)ApplicationContext).LogException(ex, "OnResume");
            }
        }
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                // Detaches the calendar and nulls the field, so a later ReloadCalendar call skips
                // its body at the null check.
                if (sfCalendar != null)
                {
                    mainLayout.RemoveView(sfCalendar);
                    sfCalendar = null;
                }

                // Vm lives in App.Locator beyond this activity, so its total is emptied here, and
                // Cleanup runs after the bindings list has been cleared.
                if (Vm.TotalHours != null) Vm.TotalHours = string.Empty;

                bindings.Clear();
                upArrow = null;
                Vm.Cleanup();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnDestroy");
            }
        }

        /// <summary>
        /// Turns the calendar into a single-selection month view limited to the range, attaches its
        /// event handlers and styling, then calls Refresh so DrawMonthCell redraws each cell from
        /// the current report list. It runs once per resume, from the OnResume continuation.
        /// </summary>
        void ReloadCalendar()
        {
            try
            {
                App.currentPage = "Due Date Entry";

                if (sfCalendar != null)
                {
                    sfCalendar.ShowNavigationButtons = true;
                    sfCalendar.ViewMode = ViewMode.MonthView;
                    sfCalendar.NavigationEnable = true;
                    sfCalendar.NavigateToMonthOnInActiveDatesSelection = true;
                    sfCalendar.ViewModeChanged += SfCalendar_ViewModeChanged;
                    sfCalendar.MonthNavigated += SfCalendar_MonthNavigated;

                    sfCalendar.NavigationEnable = true;
                    sfCalendar.SelectionMode = SelectionMode.SingleSelection;

                    // Set changes only the year, month and day, so each Calendar keeps the time of
                    // day it had when Instance created it.
                    Java.Util.Calendar startDate = Java.Util.Calendar.Instance;
                    // With a current month of May, tempStart is the 1st of March, tempEnd is the
                    // 1st of June, and lastDayOfMonth is the day before, the 31st of May. Java
                    // Calendar months start at zero, so each .NET month has 1 subtracted before
                    // Set.
                    DateTime tempStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-2);
                    startDate.Set(tempStart.Date.Year, tempStart.Date.Month - 1, tempStart.Date.Day);

                    Java.Util.Calendar endDate = Java.Util.Calendar.Instance;
                    DateTime tempEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
                    DateTime lastDayOfMonth = tempEnd.AddDays(-1);
                    endDate.Set(lastDayOfMonth.Date.Year, lastDayOfMonth.Date.Month - 1, lastDayOfMonth.Date.Day);
                    // DayOfWeek runs from Sunday = 0 to Saturday = 6, so a Wednesday (3) gives 3
                    // and a Saturday gives 0.
                    dayDifference = (int)DayOfWeek.Saturday - (int)DateTime.Now.DayOfWeek;
                    sfCalendar.MinDate = startDate;
                    sfCalendar.MaxDate = endDate;

                    sfCalendar.DrawMonthCell += SfCalendar_DrawMonthCell;
                    sfCalendar.HeaderTextColor = Android.Graphics.Color.Rgb(8, 40, 88);
                    sfCalendar.HeaderTextSize = 14;
                    sfCalendar.HeaderHeight = 70;
                    sfCalendar.HeaderBackgroundColor = Android.Graphics.Color.Rgb(242, 251, 255);
                    sfCalendar.HeaderFontAttributes = Android.Graphics.Typeface.DefaultBold;
                    sfCalendar.VerticalFadingEdgeEnabled = false;

                    MonthViewLabelSetting monthViewLabelSetting = new MonthViewLabelSetting();
                    monthViewLabelSetting.DateFormat = "dd";
                    monthViewLabelSetting.DayFormat = "E";

                    MonthViewSettings monthViewSettings = new MonthViewSettings();
                    // A transparent selection color leaves tapped dates unhighlighted; all cell
                    // coloring comes from DrawMonthCell.
                    monthViewSettings.DateSelectionColor = Android.Graphics.Color.Transparent;
                    monthViewSettings.BorderColor = Android.Graphics.Color.Rgb(193, 204, 218);
                    sfCalendar.SetBackgroundColor(Android.Graphics.Color.Rgb(242, 251, 255));
                    monthViewSettings.DayLabelTextAlignment = Com.Syncfusion.Calendar.Enums.DayLabelTextAlignment.Center;
                    monthViewSettings.DayHeight = 80;
                    // Replaces the border color set a few lines above, so month cells are drawn
                    // without visible borders.
                    monthViewSettings.BorderColor = Android.Graphics.Color.Transparent;

                    
                    monthViewSettings.MonthViewLabelSetting = monthViewLabelSetting;
                    sfCalendar.MonthViewSettings = monthViewSettings;
                    sfCalendar.SetShowHeader(true);

                    // Only due time entry mode reacts to taps. Removing the handler before adding
                    // it keeps a single subscription when this method runs again on a later
                    // resume.
                    if (param == "DueDate")
                    {
                        sfCalendar.CalendarTapped -= SfCalendar_CalendarTapped;
                        sfCalendar.CalendarTapped += SfCalendar_CalendarTapped;
                    }

                    sfCalendar.Refresh();
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "ReloadCalendar");
            }
        }

        private void SfCalendar_MonthNavigated(object sender, SfCalendar.MonthNavigatedEventArgs e)
        {            
            try
            {
                // Only months inside the shown range, from the first of the month two months back
                // to the end of the current month, update the selected month and total.
                DateTime shown = ((Global)ApplicationContext).FromUnixTime(e.P1.TimeInMillis);
                int month = shown.Month;
                DateTime firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                if (shown.Date >= firstOfMonth.AddMonths(-2) && shown.Date < firstOfMonth.AddMonths(1))
                {
                    // The month number is stored before UpdateTotalHours runs; in report mode the
                    // menu text follows Vm.TotalHours through the binding.
                    Vm.SelectedMonth = month;
                    Vm.UpdateTotalHours.Execute(null);
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SfCalendar_MonthChanged");
            }
        }

        /// <summary>
        /// Any change of view mode, for example into year view, is answered by setting month view
        /// again, so the calendar stays in month view.
        /// </summary>
        private void SfCalendar_ViewModeChanged(object sender, SfCalendar.ViewModeChangedEventArgs e)
        {
            try
            {
                if (sfCalendar.ViewMode == ViewMode.YearView)
                    sfCalendar.ViewMode = ViewMode.MonthView;
                else
                    sfCalendar.ViewMode = ViewMode.MonthView;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SfCalendar_ViewModeChanged");
            }
        }

        private void SfCalendar_CalendarTapped(object sender, SfCalendar.CalendarTappedEventArgs e)
        {
            try
            {
                // A tap opens time entry only when all of these hold: taps are enabled, the mode
                // is DueDate, the date's month number is at least the current month number minus
                // 2, the date is before today, no report entry falls on it, and it is a weekday.
                if (isClicked)
                {
                    if (param == "DueDate")
                    {
                        var data = ((Global)ApplicationContext).FromUnixTime(e.P1.TimeInMillis);

                        var month = data.Month;
                        var dow = data.DayOfWeek;

                        if (month >= DateTime.Now.Month - 2 && data.Date < DateTime.Now.Date)
                        {
                            List<TimeEntry> timeEntryList = Vm.MyReportList.Where(x => x.Date == data.Date)?.ToList();
                            if (timeEntryList == null || timeEntryList.Count == 0)
                            {
                                if (dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                                {
                                    // Stored as abbreviated day name, two-digit day, abbreviated
                                    // month and four-digit year in the invariant culture, so the
                                    // text does not depend on the device language. The chosen date
                                    // is handed over through the shared TimeEntryViewModel, not
                                    // through the intent.
                                    TEVM.SelectedDate = data.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);

                                    StartActivity(new Intent(this, typeof(TimeEntryActivity)));
                                    // Cleared after starting the activity, so a quick second tap
                                    // cannot open another TimeEntryActivity before OnResume
                                    // re-enables taps.
                                    isClicked = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SfCalendar_CalendarTapped");
            }
        }

        /// <summary>
        /// Builds the view for one month cell on each draw: a new vertical LinearLayout with the
        /// day number on top and an hours line below it, which is assigned to e.P1.MonthCellView.
        /// </summary>
        private void SfCalendar_DrawMonthCell(object sender, SfCalendar.DrawMonthCellEventArgs e)
        {
            try
            {
                var layout = new LinearLayout(this);
                layout.Orientation = Android.Widget.Orientation.Vertical;

                var data = ((Global)ApplicationContext).FromUnixTime(e.P1.Date.TimeInMillis);

                var month = data.Month;
                var day = data.Day;
                var dow = data.DayOfWeek;

                TextView dayTxtView = new Android.Widget.TextView(this);
                dayTxtView.Text = day.ToString();

                // Turns 28 dp into pixels for a square day label; at a density of 2.0 this gives
                // 56 by 56 pixels.
                var dayTxtvwWidthInPx = pxFromDp(this, 28);
                var dayTxtVwHgtInPx = pxFromDp(this, 28);
                LinearLayout.LayoutParams parms = new LinearLayout.LayoutParams((int)dayTxtvwWidthInPx, (int)dayTxtVwHgtInPx);
                parms.Gravity = GravityFlags.CenterHorizontal;
                dayTxtView.LayoutParameters = parms;
                dayTxtView.TextAlignment = TextAlignment.Center;
                dayTxtView.Gravity = GravityFlags.Center;

                // Days from months outside the selectable range, the three months from rangeDate,
                // are drawn in gray.
                DateTime rangeDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-2);
                if (data.Date < rangeDate || data.Date >= rangeDate.AddMonths(3))
                    dayTxtView.SetTextColor(Android.Graphics.Color.Gray);
                else
                    dayTxtView.SetTextColor(Android.Graphics.Color.Rgb(8, 40, 88));

                // Compares the day text with today's day number and the cell's month with the
                // current month; a match gets the today border drawable and blue text.
                if(dayTxtView.Text== DateTime.Now.Day.ToString() && month== DateTime.Now.Month)
                {
                    dayTxtView.SetBackgroundResource(Resource.Drawable.todayscellborder);
                    dayTxtView.SetTextColor(Android.Graphics.Color.Blue);
                }

                dayTxtView.TextAlignment = TextAlignment.Center;

                TextView hrTxtView = new Android.Widget.TextView(this);
                hrTxtView.Gravity = GravityFlags.Right;
                hrTxtView.TextAlignment = TextAlignment.Center;
                // The right padding of 30 is in raw pixels, not dp.
                hrTxtView.SetPadding(0, 0, 30, 0);

                // When the list has entries, report mode writes daily totals and DueDate mode
                // marks empty days. With a null or empty list, only DueDate mode marks cells.
                if (Vm.MyReportList != null && Vm.MyReportList.Count != 0)
                {
                    if (param != "DueDate" && Vm.MyReportList != null)
                    {
                        // Entries are grouped by date and their Hours summed. For example, entries
                        // of 3 and 4 hours on one date give 7, shown in red because it is under 8,
                        // while a total of 8 or more shows in green. Dates after the coming
                        // Saturday get no total.
                        foreach (var item in Vm.MyReportList.GroupBy(x => x.Date).Select(x => new { Date = x.Key, Hr = x.Sum(y => y.Hours) }))
                        {
                            if (item.Date <= DateTime.Now.Date.AddDays(dayDifference))
                            {
                                if (item.Date.Date == data.Date)
                                {
                                    hrTxtView.Text = item.Hr.ToString();

                                    if (item.Hr < 8 && item.Hr != null)
                                    {
                                        hrTxtView.SetTextColor(Android.Graphics.Color.Rgb(244, 67, 54));
                                    }
                                    else
                                    {
                                        hrTxtView.SetTextColor(Android.Graphics.Color.Rgb(76, 175, 80));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Walks entries up to today in date order. While an entry's date differs
                        // from the cell's date, the cell is marked as a past weekday in range. The
                        // first entry on the cell's date clears the mark and stops the loop. If
                        // the cell is not a past in-range weekday, the first entry also clears it.
                        // So a cell ends up marked only when it qualifies and no entry up to today
                        // falls on it.
                        foreach (var item in Vm.MyReportList.OrderBy(x => x.Date))
                        {
                            if (item.Date <= DateTime.Now.Date)
                            {
                                if (item.Date.Date != data.Date && data.Date < DateTime.Now.Date && data.Date >= rangeDate.Date && dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                                {
                                    dayTxtView.SetBackgroundResource(Resource.Drawable.presetcellorder);
                                    dayTxtView.SetTextColor(Android.Graphics.Color.White);
                                }
                                else
                                {
                                    dayTxtView.Background = null;
                                    dayTxtView.SetTextColor(Android.Graphics.Color.Rgb(8, 40, 88));
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (param == "DueDate")
                    {
                        // With no report entries, DueDate mode marks every past weekday from
                        // rangeDate on whose month number lies within two below the current month
                        // number.
                        if (month >= DateTime.Now.Month - 2 && month <= DateTime.Now.Month)
                        {
                            if (month >= DateTime.Now.Month - 2 && month <= DateTime.Now.Month)
                            {
                                if (data.Date < DateTime.Now.Date && data.Date >= rangeDate.Date && dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                                {
                                    dayTxtView.SetBackgroundResource(Resource.Drawable.presetcellorder);
                                    dayTxtView.SetTextColor(Android.Graphics.Color.White);
                                }
                            }
                        }
                    }
                }

                if (Vm.MyReportList != null && Vm.MyReportList.Count == 0 && param == "DueDate")
                {
                    if (data.Date != data.Date && data.Date < DateTime.Now.Date && data.Date >= rangeDate.Date && dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                    {
                        dayTxtView.Background = null;
                        dayTxtView.SetTextColor(Android.Graphics.Color.Rgb(8, 40, 88));
                    }
                }

                // Matches the calendar background set in ReloadCalendar, so drawn cells blend with
                // it.
                layout.SetBackgroundColor(Android.Graphics.Color.Rgb(242, 251, 255));
                layout.AddView(dayTxtView);
                layout.AddView(hrTxtView);
                layout.SetGravity(GravityFlags.Center);
                // Assigning MonthCellView makes the calendar draw this layout in place of its
                // default cell content.
                e.P1.MonthCellView = layout;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "SfCalendar_DrawMonthCell");
            }
        }

        /// <summary>
        /// Multiplies dp by the display density, so 28 dp at density 3.0 gives 84; if reading the
        /// display metrics throws, it returns 0.
        /// </summary>
        public static float pxFromDp(Context context, float dp)
        {
            try
            {
                return dp * context.Resources.DisplayMetrics.Density;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Finish is called after the base back handling, so back closes the activity the same way
        /// the toolbar item does.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                base.OnBackPressed();
                Finish();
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
                var id = item.ItemId;

                // The single numeric id matched here finishes the activity; every other item goes
                // to the base class.
                switch (id)
                {
                    case 16908332:
                        Finish();
                        return true;                        
                    default:
                        return base.OnOptionsItemSelected(item);
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnOptionsItemSelected");
                // After a logged failure, the base class decides whether the item was handled.
                return base.OnOptionsItemSelected(item);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Only report mode inflates the menu; the action view of its action_Hours item
                // holds the text view that shows the total.
                if (param != "DueDate")
                {
                    MenuInflater.Inflate(Resource.Menu.menu, menu);


                    var actionView = menu.FindItem(Resource.Id.action_Hours).ActionView;
                    totalHrTxtView = (TextView)actionView.FindViewById(Resource.Id.txtVwTotalHours);
                    // Binds Vm.TotalHours to the text view's Text and keeps the binding in the
                    // list until OnDestroy clears it.
                    bindings.Add(this.SetBinding(() => Vm.TotalHours, () => totalHrTxtView.Text));


                    return base.OnCreateOptionsMenu(menu);
                }
                else
                {
                    return base.OnCreateOptionsMenu(menu);
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnCreateOptionsMenu");
                // Returning false after a failure means no options menu is shown.
                return false;
            }
        }
    }
}
