/*
 * Drives the signed-in app through the report screens and checks what they show against the seeded
 * server store for user 1001. It covers the My Reports calendar with a day's hours and the month
 * total, the due-date calendar leading into Time Entry, and the report view model's merging of
 * entries and its total. Screen checks compare the text dump that each device command returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;
using ZenneTia.TordaBex.Optimize.Shared.ViewModel;

namespace Optimize.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Formats a day as the "yyyy-MM" month key that the "calendar month" command takes.
        /// </summary>
        static string Month(DateTime day) => day.ToString("yyyy-MM");

        [Fact]
        public void MyReports_ShowsASeededDaysHoursAndTheMonthTotal() => Phone.InZone("Asia/Kolkata", () =>
        {
            var device = Phone.SignedIn();
            device.Do("tap my_report_layout_QF");
            // The latest seeded date for the user, so the month opened next is sure to contain it.
            var day = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001).Max(e => e.Date);
            var screen = device.Do("calendar month " + Month(day));
            float hours = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date == day).Sum(e => e.Hours);
            Assert.Contains(day.ToString("yyyy-MM-dd ddd") + ": \"" + day.Day + "\"", screen);
            // Only the dump line for that day is checked; the colour code after the hours depends
            // on whether the day's hours reach 8.
            Assert.Contains(" / \"" + hours + "\" " + (hours < 8 ? "#f44336" : "#4caf50"), screen.Split('\n').Single(l => l.Contains(day.ToString("yyyy-MM-dd"))));
            // The expected total adds every seeded entry whose month matches, not just the shown
            // day.
            float total = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date.Month == day.Month).Sum(e => e.Hours);
            Assert.Contains("txtVwTotalHours TextView \"" + total + " Hrs\"", screen);
        });

        [Fact]
        public void DueTimeEntry_TappingADueDayOpensTimeEntryOnThatDate()
        {
            var device = Phone.SignedIn();
            device.Do("tap due_date_layout_QF");
            var day = DateTime.Today.AddDays(-1);
            // Walks back from yesterday to the nearest weekday with no entry for the user, which
            // the due calendar is expected to show as a due cell.
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday || Phone.Store.Entries.Any(e => e.PeopleRecordId == 1001 && e.Date == day))
                day = day.AddDays(-1);
            var screen = device.Do("calendar month " + Month(day));
            Assert.Contains(day.ToString("yyyy-MM-dd ddd") + ": \"" + day.Day + "\" #ffffff bg=presetcellorder", screen);
            device.Do("calendar tap " + day.ToString("yyyy-MM-dd"));
            Assert.IsType<TimeEntryActivity>(device.Top);
            // SelectedDate holds the invariant "ddd, dd MMM yyyy" form of the tapped day.
            Assert.Equal(day.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture), App.Locator.TimeEntryVM.SelectedDate);
        }

        [Fact]
        public void ReportList_MergesTheDaysOfRecentMonths_AndTheTotalIsCutToTwoDecimals()
        {
            var today = DateTime.Today;
            // Only the two entries dated today are expected in the merged list; the ones three
            // months and a year back must be left out.
            App.TimeEntryList = new List<TimeEntry>
            {
                new TimeEntry { Date = today, Hours = 2.333f },
                new TimeEntry { Date = today, Hours = 5.123f },
                new TimeEntry { Date = today.AddMonths(-3), Hours = 8 },
                new TimeEntry { Date = today.AddYears(-1), Hours = 4 }
            };
            var vm = new DueDate_MyReportViewModel();
            vm.GetTimeEntryData.Execute(null);
            var row = Assert.Single(vm.MyReportList);
            Assert.Equal(today, row.Date);
            // 2.333 + 5.123 = 7.456, compared to three decimals.
            Assert.Equal(7.456f, row.Hours.Value, 3);
            // The total is cut, not rounded: 7.456 becomes 7.45, not 7.46.
            Assert.Equal("7.45 Hrs", vm.TotalHours);
        }
    }
}
