/*
 * Opens Time Entry on seeded days and checks what the screen shows and what gets saved. It covers
 * a day's rows and total, a new allocated row saved under a culture with a different date
 * separator, the limits on the hours field, and the date picker's range in a zone west of UTC.
 * OpenDay and SeededDay are shared with the edit tests. SeededDay picks the latest weekday whose
 * grouped entries pass a predicate over that day's array, and Max throws when no day matches.
 */
using System;
using System.Globalization;
using System.Linq;
using StandIn;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class TimeEntryTests
    {
        /// <summary>Signs in and opens Time Entry on the given day, through the date picker.</summary>
        internal static Device OpenDay(DateTime day)
        {
            var device = Phone.SignedIn();
            device.Do("tap time_entry_layout_QF");
            device.Do("tap selectedDateText");
            var screen = device.Do("date " + day.ToString("yyyy-MM-dd"));
            // Confirms the picker moved the screen to that day before any test acts on it.
            Assert.Contains("selectedDateText TextView \"" + day.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture) + "\"", screen);
            return device;
        }

        /// <summary>The latest past weekday whose seeded entries match.</summary>
        internal static DateTime SeededDay(Func<Optimize.Server.Store.Entry[], bool> match) =>
            Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001).GroupBy(e => e.Date)
                .Where(g => g.Key.DayOfWeek != DayOfWeek.Saturday && g.Key.DayOfWeek != DayOfWeek.Sunday && match(g.ToArray()))
                .Max(g => g.Key);

        [Fact]
        public void ADay_ShowsItsEntriesAndTheirTotal()
        {
            var day = SeededDay(e => e.Length > 1);
            var screen = OpenDay(day).Screen();
            var entries = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date == day).ToList();
            foreach (var entry in entries)
            {
                Assert.Contains("lblListHeader TextView \"" + entry.ProjectName + "\"", screen);
                Assert.Contains("commentsText EditText \"" + entry.Comment + "\"", screen);
            }
            // One header per seeded entry, so no row is missing or extra.
            Assert.Equal(entries.Count, screen.Split('\n').Count(l => l.Contains("lblListHeader")));
            Assert.Contains("totalHoursText TextView \"" + entries.Sum(e => e.Hours) + " Hrs\"", screen);
        }

        [Fact]
        public void ANewAllocatedRow_IsSavedOnTheServerAndShownWithItsId()
        {
            // A device culture whose date separator is "." must still send the server's dd/MM/yyyy.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-CH");
            // The culture is reset in finally, so threads started later do not inherit it even
            // when an assertion fails.
            try
            {
                ANewAllocatedRow_IsSaved();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        static void ANewAllocatedRow_IsSaved()
        {
            // A day with one entry, so the new row is added beside a single saved row.
            var day = SeededDay(e => e.Length == 1);
            var device = OpenDay(day);
            device.Do("pick projectSpinner Apollo Portal");
            device.Do("pick groupSpinner Testing");
            device.Do("pick taskSpinner Test Execution");
            device.Do("type hoursText 7.5");
            device.Do("type commentsText Sprint demo prep");
            device.Do("tap saveButton");
            // The comment picks out the new entry among all stored entries of that day.
            var saved = Assert.Single(Phone.Store.Entries, e => e.Date == day && e.Comment == "Sprint demo prep");
            Assert.Equal(("Apollo Portal", "Testing", "Test Execution", 7.5f), (saved.ProjectName, saved.TimeEntryTaskGroup, saved.TaskType, saved.Hours));
            // The row must carry the record id that the server assigned.
            Assert.Contains(App.Locator.TimeEntryVM.Items, row => row.TimeEntryList[0].RecordId == saved.RecordId && row.Comments == "Sprint demo prep");
            // The expected total counts only the day's undeleted server entries.
            Assert.Contains("totalHoursText TextView \"" + Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date == day && e.DeletedAt == null).Sum(e => e.Hours) + " Hrs\"", device.Screen());
        }

        [Fact]
        public void Hours_KeepOnePoint_AndTwoDecimals_AndNoMoreThan24ADay()
        {
            // A single 8-hour entry gives a known base for the day's total.
            var day = SeededDay(e => e.Length == 1 && e[0].Hours == 8);
            var device = OpenDay(day);
            device.Do("pick projectSpinner Apollo Portal");
            // The second point is dropped.
            Assert.Contains("hoursText EditText \"2.5\"", device.Do("type hoursText 2..5"));
            // The third decimal is dropped.
            Assert.Contains("hoursText EditText \"1.23\"", device.Do("type hoursText 1.234"));
            // The 1 is kept, since 1 + 8 = 9; the 7 would make 17 + 8 = 25, over 24, so it is
            // refused.
            var screen = device.Do("type hoursText 17");
            Assert.Contains("hoursText EditText \"1\"", screen);
            Assert.Contains("totalHoursText TextView \"9 Hrs\"", screen);

            // After the saved row becomes 10, a 5 typed after the new row's 1 would make the day 25.
            device.Do("type hoursText#1 10");
            // Appends straight to the field on the device's looper, bypassing the type command.
            device.Looper.Run(() => ((Android.Widget.EditText)device.Find("hoursText")).Text += "5");
            screen = device.Do("show");
            Assert.Contains("hoursText EditText \"1\"", screen);
            // 10 + 1 = 11 stays, and the appended 5 is refused.
            Assert.Contains("totalHoursText TextView \"11 Hrs\"", screen);
        }

        /// <summary>
        /// Runs with the zone set to America/Chicago, which is behind UTC.
        /// </summary>
        [Fact]
        public void DatePicker_ReachesTheComingSaturday_WestOfUtc() => Phone.InZone("America/Chicago", () =>
        {
            var device = Phone.SignedIn();
            device.Do("tap time_entry_layout_QF");
            // The coming Saturday: today plus 6 minus the day number, so a Sunday gives six days
            // ahead.
            var saturday = DateTime.Today.AddDays(6 - (int)DateTime.Today.DayOfWeek);
            // The picker's range is expected to end on that Saturday.
            Assert.Contains(" to " + saturday.ToString("yyyy-MM-dd") + ")", device.Do("tap selectedDateText"));
        });
    }
}
