/*
 * Edits time entries through the Time Entry screen and its view model, then checks the result in
 * the server store and in the app's lists. It covers deleting saved and new rows, copying from the
 * previous day and to the next day, and the unsaved-change prompts. It also covers date limits on
 * copies, retries of a multiple delete, and deleting a day's list online and offline. Days come
 * from TimeEntryTests.SeededDay or from walking back from yesterday, and checks go through Saved,
 * which reads only the user's undeleted server entries for a day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class TimeEntryEditTests
    {
        /// <summary>
        /// Gives the invariant "ddd, dd MMM yyyy" form used by the date text and the view model's
        /// dates.
        /// </summary>
        static string Day(DateTime day) => day.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// An entry with DeletedAt set counts as removed and is left out.
        /// </summary>
        static List<Optimize.Server.Store.Entry> Saved(DateTime day) =>
            Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date == day && e.DeletedAt == null).ToList();

        [Fact]
        public void DeletingASavedRow_RemovesItFromTheServer()
        {
            // More than one entry is needed so that one row remains after the delete.
            var day = TimeEntryTests.SeededDay(e => e.Length > 1);
            var device = TimeEntryTests.OpenDay(day);
            var first = App.Locator.TimeEntryVM.Items[0].TimeEntryList[0];
            // "#0" targets the first row, the same entry that was read into first.
            var screen = device.Do("tap cancelButton#0");
            Assert.DoesNotContain(Saved(day), e => e.RecordId == first.RecordId);
            Assert.Single(Saved(day));
            Assert.Equal(1, screen.Split('\n').Count(l => l.Contains("lblListHeader")));
            // The app's cached list must drop the entry as well, not only the server.
            Assert.DoesNotContain(App.TimeEntryList, e => e.RecordId == first.RecordId);
        }

        [Fact]
        public void DeletingANewRow_LeavesTheOtherNewRows()
        {
            var day = DateTime.Today.AddDays(-1);
            // Walks back to the nearest weekday with nothing saved, so every row on screen is new.
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday || Saved(day).Count > 0)
                day = day.AddDays(-1);
            var device = TimeEntryTests.OpenDay(day);
            device.Do("pick projectSpinner Apollo Portal");
            // The second pick adds its row at the top, so the first header is expected to be
            // Hermes Analytics.
            Assert.Contains("lblListHeader TextView \"Hermes Analytics\"", device.Do("pick projectSpinner Hermes Analytics").Split('\n').First(l => l.Contains("lblListHeader")));
            // Deleting row 0 removes the Hermes Analytics row and must leave Apollo Portal.
            device.Do("tap cancelButton#0");
            device.Do("tap companyInternalButton");
            var rows = device.Do("item commonProjectsList Company Meeting").Split('\n').Where(l => l.Contains("lblListHeader")).Select(l => l.Split('"')[1]);
            // The internal project's row is expected at the top, above the remaining Apollo Portal
            // row.
            Assert.Equal(new[] { Constants.Internal_Project_Name_Text, "Apollo Portal" }, rows);
        }

        [Fact]
        public void CopyingThePreviousDay_SavesCopiesWithNewIds_AndLeavesThatDayAlone()
        {
            var day = DateTime.Today.AddDays(-1);
            // The previous working day: a Monday steps back three days to Friday, any other day
            // steps back one.
            DateTime Previous(DateTime d) => d.AddDays(d.DayOfWeek == DayOfWeek.Monday ? -3 : -1);
            // Needs an empty weekday whose previous working day has entries to copy.
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday || Saved(day).Count > 0 || Saved(Previous(day)).Count == 0)
                day = day.AddDays(-1);
            // Snapshot of the source day, kept to show below that copying leaves it unchanged.
            var original = Saved(Previous(day)).Select(e => (e.RecordId, e.Hours, e.Comment)).ToList();
            var device = TimeEntryTests.OpenDay(day);
            device.Do("tap copyPreviousButton");
            device.Do("tap saveButton");
            var copies = Saved(day);
            // Copies are matched on hours and comment, both sides ordered by comment, because
            // their ids differ.
            Assert.Equal(original.Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment), copies.Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment));
            // No copy may reuse a record id from the source day.
            Assert.DoesNotContain(copies, c => original.Any(o => o.RecordId == c.RecordId));
            Assert.Equal(original, Saved(Previous(day)).Select(e => (e.RecordId, e.Hours, e.Comment)).ToList());
            // After the save, each copy's server id must appear on a row of the view model.
            Assert.All(copies, c => Assert.Contains(App.Locator.TimeEntryVM.Items, row => row.TimeEntryList[0].RecordId == c.RecordId));
        }

        [Fact]
        public void CopyingThePreviousDay_OverANewRow_AsksFirst_AndReplacesTheDaysSavedEntries()
        {
            DateTime Previous(DateTime d) => d.AddDays(d.DayOfWeek == DayOfWeek.Monday ? -3 : -1);
            // Every entry in a group shares one date, so e[0].Date is the day under test.
            var day = TimeEntryTests.SeededDay(e => Saved(Previous(e[0].Date)).Count > 0);
            var device = TimeEntryTests.OpenDay(day);
            var own = Saved(day).Count;
            var copied = Saved(Previous(day)).Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment).ToList();
            Assert.NotEmpty(copied);
            device.Do("pick projectSpinner Apollo Portal");
            // A pending new row makes the copy ask before going on.
            Assert.Contains("-- alert \"" + Constants.Continue_Unsaved_Changes_Message + "\"", device.Do("tap copyPreviousButton"));
            device.Do("dialog No");
            // Answering No leaves the day's saved entries as they were.
            Assert.Equal(own, Saved(day).Count);
            device.Do("tap copyPreviousButton");
            device.Do("dialog Yes");
            device.Do("tap saveButton");
            // After Yes and a save, the day holds exactly the copied entries, so its own entries
            // are replaced.
            Assert.Equal(copied, Saved(day).Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment).ToList());
        }

        [Fact]
        public void CopyingToTheNextDay_ShowsThatDayWithTheRows_AndSavesThemThere()
        {
            // Not a Friday, and the next day lies before today, so the next day is a past weekday.
            var day = TimeEntryTests.SeededDay(e => e[0].Date.DayOfWeek != DayOfWeek.Friday && e[0].Date.AddDays(1) < DateTime.Today);
            var rows = Saved(day).Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment).ToList();
            int before = Saved(day.AddDays(1)).Count;
            var device = TimeEntryTests.OpenDay(day);
            Assert.Contains("selectedDateText TextView \"" + Day(day.AddDays(1)) + "\"", device.Do("tap copyNextButton"));
            device.Do("tap saveButton");
            var next = Saved(day.AddDays(1));
            // The copies are added to whatever the next day already held.
            Assert.Equal(before + rows.Count, next.Count);
            Assert.All(rows, r => Assert.Contains(next, e => (e.Hours, e.Comment) == r));
            // The source day keeps its entries unchanged.
            Assert.Equal(rows, Saved(day).Select(e => (e.Hours, e.Comment)).OrderBy(e => e.Comment).ToList());
        }

        [Fact]
        public void UnsavedChanges_AreAskedAboutOnChangingTheDayAndOnLeaving()
        {
            // A day with one entry, so hoursText without an index is that entry's field.
            var day = TimeEntryTests.SeededDay(e => e.Length == 1);
            var device = TimeEntryTests.OpenDay(day);
            var entry = Saved(day).Single();
            device.Do("type hoursText 3");
            // Changing the date with an unsaved edit asks whether to continue; No stays on the
            // day.
            Assert.Contains("-- alert \"" + Constants.Continue_Unsaved_Changes_Message + "\"", device.Do("tap selectedDateText"));
            device.Do("dialog No");
            // Leaving asks to save instead; Yes saves and returns to Home.
            Assert.Contains("-- alert \"" + Constants.Save_Unsaved_Changes_Message + "\"", device.Do("back"));
            device.Do("dialog Yes");
            Assert.IsType<ZenneTia.TordaBex.Optimize.Droid.HomeActivity>(device.Top);
            // The stored entry is expected to hold the 3 hours typed above.
            Assert.Equal(3, entry.Hours);
        }

        [Fact]
        public void Copies_AreRefusedForFutureDaysAndWeekendsWhenTheyAreOff()
        {
            var vm = new TimeEntryViewModel();
            // This week's Friday: today plus 5 minus the day number, with Sunday as 0, so on a
            // Saturday it gives yesterday.
            var friday = DateTime.Today.AddDays(5 - (int)DateTime.Today.DayOfWeek);
            Assert.False(vm.CopyToNextDay(Day(friday)));
            Assert.Equal("Time entry cannot be filled for future dates!", vm.AlertMessage);
            // friday.AddDays(-6) is the Saturday before. The next-day and previous-day weekend
            // messages differ in wording, and both are pinned exactly.
            Assert.False(vm.CopyToNextDay(Day(friday.AddDays(-6))));
            Assert.Equal("Please enable weekend time Entry", vm.AlertMessage);
            // friday.AddDays(-5) is a Sunday, refused while weekends are off.
            Assert.False(vm.CopyFromPreviousDay(Day(friday.AddDays(-5))));
            Assert.Equal("Please enable weekend time entry!", vm.AlertMessage);
            Assert.False(vm.CopyFromPreviousDay(Day(DateTime.Today.AddDays(14))));
            Assert.Equal("Time entry cannot be filled for future dates!", vm.AlertMessage);
        }

        [Fact]
        public void MultipleDelete_RetriesTwiceOnARefusal_AndReportsAnySuccess()
        {
            Phone.SignedIn();
            var vm = new TimeEntryViewModel();
            string result = null;
            // Id 999 is not on the server: three delete requests are expected, the first plus two
            // retries, and an empty result.
            Assert.Equal(3, Phone.Requests(() => result = vm.MultipleDeleteFromTririga("999")).Count(r => r.Contains("action=deleteMultipleTimeEntry")));
            Assert.Equal("", result);
            var id = Phone.Store.Entries.First(e => e.PeopleRecordId == 1001).RecordId;
            // With one real id and 999, three requests are still expected, and the result is
            // Successful because the real id was deleted.
            Assert.Equal(3, Phone.Requests(() => result = vm.MultipleDeleteFromTririga(id + ",999")).Count(r => r.Contains("action=deleteMultipleTimeEntry")));
            Assert.Equal("Successful", result);
            Assert.NotNull(Phone.Store.Entries.Single(e => e.RecordId == id).DeletedAt);
        }

        [Fact]
        public void DeletePrevList_DeletesOnTheServerOnline_AndMarksTheRowsOffline()
        {
            Phone.SignedIn();
            var vm = App.Locator.TimeEntryVM;
            // The user's two latest dates, newest first.
            var days = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001).Select(e => e.Date).Distinct().OrderByDescending(d => d).Take(2).ToList();
            vm.SelectedDate = Day(days[0]);
            vm.RefreshCommand.Execute(null);
            // Online, the delete reaches both the server and the app's list.
            Assert.True(vm.DeletePrevList(vm.Items.ToList()));
            Assert.Empty(Saved(days[0]));
            Assert.DoesNotContain(App.TimeEntryList, e => e.Date == days[0]);

            // From here on, the view model runs as if offline.
            App.NetworkStatus = false;
            vm.entryDict.Clear();
            vm.SelectedDate = Day(days[1]);
            vm.RefreshCommand.Execute(null);
            var ids = vm.Items.Select(i => i.TimeEntryList[0].RecordId).ToList();
            Assert.True(vm.DeletePrevList(vm.Items.ToList()));
            // Offline, the server still holds every entry of the second day.
            Assert.Equal(ids.Count, Saved(days[1]).Count);
            Assert.DoesNotContain(App.TimeEntryList, e => e.Date == days[1]);
            var local = OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList().Where(e => ids.Contains(e.RecordId)).ToList();
            Assert.Equal(ids.Count, local.Count);
            // The local rows stay in the table, marked both Deleted and IsOfflineSync.
            Assert.All(local, e => Assert.True(e.Deleted && e.IsOfflineSync));
        }
    }
}
