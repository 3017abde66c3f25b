/*
 * Checks how time entries behave when the network is off and what the app does once it comes back.
 * Rows saved or deleted offline should reach the server. Rows with sixteen-digit ids exist only on
 * the phone and must stay out of the server's delete request. The local table should be rebuilt
 * once twelve hours have passed since the last use, but a refused upload must leave pending
 * offline rows in place. Tests switch the network with device commands and compare Phone.Store
 * with the rows in the local database.
 */
using System;
using System.Linq;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class OfflineTests
    {
        /// <summary>
        /// SingleOrDefault returns null when no row has the id and throws if two do, so each lookup
        /// also checks that the id is unique locally.
        /// </summary>
        static TimeEntry Local(long? recordId) =>
            OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList().SingleOrDefault(e => e.RecordId == recordId);

        [Fact]
        public void RowsSavedAndDeletedOffline_ReachTheServerWhenTheNetworkReturns()
        {
            // Opens a seeded day chosen by the predicate e.Length > 1, using the helpers in
            // TimeEntryTests.
            var day = TimeEntryTests.SeededDay(e => e.Length > 1);
            var device = TimeEntryTests.OpenDay(day);
            // The id is captured before cancelButton#0 removes that row while offline.
            var deleted = App.Locator.TimeEntryVM.Items[0].TimeEntryList[0].RecordId;
            device.Do("network off");
            device.Do("tap cancelButton#0");
            device.Do("pick projectSpinner Apollo Portal");
            device.Do("pick groupSpinner Development");
            device.Do("pick taskSpinner Coding");
            device.Do("type hoursText#0 3");
            device.Do("type commentsText#0 Offline work");
            device.Do("tap saveButton");
            // Nothing reaches the server while offline. Locally, the new row gets a sixteen-digit
            // id.
            Assert.DoesNotContain(Phone.Store.Entries, e => e.Comment == "Offline work");
            Assert.Equal(16, OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList().Single(e => e.Comment == "Offline work").RecordId.ToString().Length);

            // Turning the network on runs the sync behind a progress dialog and returns to Home.
            var screen = device.Do("network on");
            Assert.Contains("progress \"Syncing offline data. Please wait!\" came and went", screen);
            Assert.IsType<HomeActivity>(device.Top);
            var saved = Assert.Single(Phone.Store.Entries, e => e.Comment == "Offline work" && e.Date == day);
            // The server keeps the deleted row and sets its DeletedAt.
            Assert.NotNull(Phone.Store.Entries.Single(e => e.RecordId == deleted).DeletedAt);
            var local = OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList().Where(e => e.Comment == "Offline work");
            // Only one local row with the comment remains, and it carries the server's id, so the
            // row that had the phone-made id was replaced rather than kept alongside it.
            Assert.Equal(saved.RecordId, Assert.Single(local).RecordId);
        }

        [Fact]
        public void RowsDeletedOffline_WithSixteenDigitIds_AreOnlyRemovedFromThePhone()
        {
            var device = Phone.SignedIn();
            device.Do("network off");
            var onServer = Phone.Store.Entries.First(e => e.PeopleRecordId == 1001);
            var local = Local(onServer.RecordId);
            // Marks a row the server knows as deleted and still to be synced, but only in the
            // local database.
            local.Deleted = local.IsOfflineSync = true;
            OptDatabaseService.DefaultService.InsertUpdateDataInDB(local);
            // A row that exists only on the phone, with a sixteen-digit id, also marked deleted
            // and still to be synced.
            const long phoneOnly = 2026121409300000;
            OptDatabaseService.DefaultService.InsertUpdateDataInDB(new TimeEntry { RecordId = phoneOnly, Date = DateTime.Today, Deleted = true, IsOfflineSync = true });

            // Exactly one deleteMultipleTimeEntry request must be made when the network returns.
            var delete = Assert.Single(Phone.Requests(() => device.Do("network on")), r => r.Contains("action=deleteMultipleTimeEntry"));
            Assert.Contains("recordIds=" + onServer.RecordId, delete);
            // The phone-only id must not appear in the request, yet both rows must still leave the
            // local table.
            Assert.DoesNotContain(phoneOnly.ToString(), delete);
            Assert.NotNull(onServer.DeletedAt);
            Assert.Null(Local(onServer.RecordId));
            Assert.Null(Local(phoneOnly));
        }

        [Fact]
        public void TheLocalEntries_AreClearedAndFetchedAgain_TwelveHoursAfterTheLastUse()
        {
            var device = Phone.SignedIn();
            // A local row the server does not have. It shows whether the local table was rebuilt.
            OptDatabaseService.DefaultService.InsertUpdateDataInDB(new TimeEntry { RecordId = 77, Date = DateTime.Today, Comment = "not on the server" });
            // Eleven hours is under the limit, so the round trip through My Report leaves the row
            // in place.
            App.LastOptimizeUseDate = DateTime.UtcNow.AddHours(-11).ToString();
            device.Do("tap my_report_layout_QF");
            device.Do("back");
            Assert.NotNull(Local(77));

            // Thirteen hours is over the limit, so the next round trip clears the table and
            // fetches the user's entries again.
            App.LastOptimizeUseDate = DateTime.UtcNow.AddHours(-13).ToString();
            device.Do("tap my_report_layout_QF");
            device.Do("back");
            Assert.Null(Local(77));
            Assert.NotNull(Local(Phone.Store.Entries.First(e => e.PeopleRecordId == 1001).RecordId));
            // The use stamp is renewed to now and also saved in user_details under
            // LastOptimizeUseDate.
            Assert.True(DateTime.UtcNow - DateTime.Parse(App.LastOptimizeUseDate) < TimeSpan.FromMinutes(1));
            Assert.Equal(App.LastOptimizeUseDate, ((Global)device.Application).user_details.GetString("LastOptimizeUseDate", ""));
        }

        [Fact]
        public void AnUploadTheServerRefuses_KeepsTheOfflineEntries_TwelveHoursAfterTheLastUse()
        {
            var device = Phone.SignedIn();
            const long offline = 2026121409300001;
            // A row waiting for upload, with a sixteen-digit id.
            OptDatabaseService.DefaultService.InsertUpdateDataInDB(new TimeEntry { RecordId = offline, Date = DateTime.Today, Hours = 2, Comment = "Offline work", IsOfflineSync = true });
            App.LastOptimizeUseDate = DateTime.UtcNow.AddHours(-13).ToString();
            device.Do("tap my_report_layout_QF");
            lock (Phone.Store)
                Phone.Store.Users[0].Password = "changed elsewhere";
            device.Do("back");
            // The row is still flagged for upload, so the twelve-hour reset did not discard it.
            Assert.True(Local(offline).IsOfflineSync);
        }
    }
}
