// Stand-in of Syncfusion's SfCalendar (a commercial Android control): keeps MinDate, MaxDate and the
// month shown; on Refresh and on each month change raises DrawMonthCell for every cell of the shown
// month's six-week grid and shows the MonthCellView the app gives back; raises MonthNavigated and
// CalendarTapped as the device drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Calendar.Enums;
using StandIn;
using JavaCalendar = Java.Util.Calendar;

namespace Com.Syncfusion.Calendar.Enums
{
    public enum ViewMode
    {
        MonthView = 0,
        YearView = 1
    }

    public enum SelectionMode
    {
        SingleSelection = 0
    }

    public enum DayLabelTextAlignment
    {
        Center = 1
    }
}

namespace Com.Syncfusion.Calendar
{
    public class MonthViewLabelSetting : Java.Lang.Object
    {
        public string DateFormat { get; set; }
        public string DayFormat { get; set; }
    }

    /// <summary>
    /// Stored only: Draw and the cell grid ignore every one of these settings.
    /// </summary>
    public class MonthViewSettings : Java.Lang.Object
    {
        public int DateSelectionColor { get; set; }
        public int BorderColor { get; set; }
        public DayLabelTextAlignment DayLabelTextAlignment { get; set; }
        public int DayHeight { get; set; }
        public MonthViewLabelSetting MonthViewLabelSetting { get; set; }
    }

    public class MonthCell : Java.Lang.Object
    {
        internal MonthCell(JavaCalendar date)
        {
            Date = date;
        }

        public JavaCalendar Date { get; }
        public View MonthCellView { get; set; }
    }

    public class SfCalendar : ViewGroup
    {
        ViewMode viewMode;
        DateTime shown = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        List<MonthCell> cells = new List<MonthCell>();

        public SfCalendar(Context context) : base(context)
        {
        }

        public event EventHandler<ViewModeChangedEventArgs> ViewModeChanged;
        public event EventHandler<MonthNavigatedEventArgs> MonthNavigated;
        public event EventHandler<CalendarTappedEventArgs> CalendarTapped;
        public event EventHandler<DrawMonthCellEventArgs> DrawMonthCell;

        public bool ShowNavigationButtons { get; set; }
        public bool NavigationEnable { get; set; } = true;
        public bool NavigateToMonthOnInActiveDatesSelection { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public JavaCalendar MinDate { get; set; }
        public JavaCalendar MaxDate { get; set; }
        /// <summary>
        /// The header properties are stored only, and SetShowHeader below does nothing, where
        /// Syncfusion styles, shows or hides the header.
        /// </summary>
        public int HeaderTextColor { get; set; }
        public float HeaderTextSize { get; set; }
        public int HeaderHeight { get; set; }
        public int HeaderBackgroundColor { get; set; }
        public Typeface HeaderFontAttributes { get; set; }
        public MonthViewSettings MonthViewSettings { get; set; }
        internal DateTime ShownMonth => shown;

        public ViewMode ViewMode
        {
            get => viewMode;
            set
            {
                if (viewMode == value)
                    return;
                viewMode = value;
                ViewModeChanged?.Invoke(this, new ViewModeChangedEventArgs());
            }
        }

        public void SetShowHeader(bool show)
        {
        }

        DateTime Min => MinDate?.ToDateTime().Date ?? DateTime.MinValue;
        DateTime Max => MaxDate?.ToDateTime().Date ?? DateTime.MaxValue.Date;

        public void Refresh()
        {
            if (shown < new DateTime(Min.Year, Min.Month, 1) && MinDate != null)
                shown = new DateTime(Min.Year, Min.Month, 1);
            if (shown > Max && MaxDate != null)
                shown = new DateTime(Max.Year, Max.Month, 1);
            Draw();
        }

        /// <summary>Asks the app for each cell of the shown month's grid of six weeks from Sunday.</summary>
        void Draw()
        {
            cells = new List<MonthCell>();
            var first = shown.AddDays(-(int)shown.DayOfWeek);
            for (int i = 0; i < 42; i++)
            {
                var cell = new MonthCell(JavaCalendar.FromDateTime(first.AddDays(i)));
                DrawMonthCell?.Invoke(this, new DrawMonthCellEventArgs(cell));
                if (cell.MonthCellView != null)
                    cell.MonthCellView.Parent = this;
                cells.Add(cell);
            }
        }

        /// <summary>The user moves to another month, within MinDate and MaxDate.</summary>
        internal bool Navigate(DateTime month)
        {
            month = new DateTime(month.Year, month.Month, 1);
            if (!NavigationEnable || month < new DateTime(Min.Year, Min.Month, 1) || month > Max || month == shown)
                return false;
            shown = month;
            Draw();
            MonthNavigated?.Invoke(this, new MonthNavigatedEventArgs(JavaCalendar.FromDateTime(month)));
            return true;
        }

        /// <summary>The user taps a date of the grid.</summary>
        internal bool Tap(DateTime date)
        {
            // Tapping a date of a neighbouring month never moves to that month here, even with
            // NavigateToMonthOnInActiveDatesSelection set, unlike Syncfusion.
            if (date.Date < Min || date.Date > Max)
                return false;
            CalendarTapped?.Invoke(this, new CalendarTappedEventArgs(JavaCalendar.FromDateTime(date.Date)));
            return true;
        }

        internal override IEnumerable<View> Children => cells.Where(c => c.MonthCellView != null).Select(c => c.MonthCellView).ToList();

        internal override void DescribeTree(Screen screen, int depth)
        {
            screen.Line(depth, Screen.IdName(Id) + " SfCalendar " + shown.ToString("MMMM yyyy") + " (" + Min.ToString("yyyy-MM-dd") + " to " + Max.ToString("yyyy-MM-dd") + ")");
            foreach (var cell in cells)
            {
                var date = cell.Date.ToDateTime().Date;
                if (date.Month != shown.Month)
                    continue;
                var texts = cell.MonthCellView == null ? new List<string>() : Screen.AllViews(cell.MonthCellView).OfType<TextView>()
                    .Where(t => t.Visibility == ViewStates.Visible)
                    .Select(t => "\"" + t.Text + "\"" + (t.CurrentTextColor is Color c ? " " + c : "") + (t.Background != null ? " bg=" + t.Background : ""));
                screen.Line(depth + 1, date.ToString("yyyy-MM-dd ddd") + ": " + string.Join(" / ", texts));
            }
        }

        public class ViewModeChangedEventArgs : EventArgs
        {
        }

        public class MonthNavigatedEventArgs : EventArgs
        {
            public MonthNavigatedEventArgs(JavaCalendar p1)
            {
                P1 = p1;
            }

            public JavaCalendar P1 { get; }
        }

        public class CalendarTappedEventArgs : EventArgs
        {
            public CalendarTappedEventArgs(JavaCalendar p1)
            {
                P1 = p1;
            }

            public JavaCalendar P1 { get; }
        }

        public class DrawMonthCellEventArgs : EventArgs
        {
            public DrawMonthCellEventArgs(MonthCell p1)
            {
                P1 = p1;
            }

            public MonthCell P1 { get; }
        }
    }
}
