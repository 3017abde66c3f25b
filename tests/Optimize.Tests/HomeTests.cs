/*
 * Drives the signed-in Home screen through the device's text commands and checks four things: the
 * due-count badge, the alert when the session moves to another device, the utilization pie on page
 * 1, and the date ranges DashboardViewModel uses for its charts. Each test calls Phone.SignedIn,
 * which reloads the seeded server data and empties the phone's tables, so expected values can be
 * read straight from Phone.Store and matched against the screen text that device.Do returns. The
 * last test skips the UI and feeds App.TimeEntryList to the view model directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class HomeTests
    {
        [Fact]
        public void QuickLinks_ShowTheServersDueCountOnTheBadge()
        {
            var device = Phone.SignedIn();
            // The expected value is the server's own count for Users[0]. The positive check stops
            // the test from passing when both the badge and the count are zero.
            int due = Phone.Store.DueCount(Phone.Store.Users[0]);
            Assert.True(due > 0);
            // Screen lines take the form of view id, widget type and the quoted text.
            Assert.Contains("due_count_text_QF TextView \"" + due + "\"", device.Screen());
        }

        [Fact]
        public void SessionMovedToAnotherDevice_OkClearsTheUsersDataAndReturnsToLogin()
        {
            var device = Phone.SignedIn();
            Assert.NotEmpty(OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList());
            // Signing the same user in under another device id replaces this phone's session on
            // the server. The lock matches the one Phone.Start holds while it swaps the Store's
            // lists.
            lock (Phone.Store)
                Phone.Store.SignIn(Phone.Store.Users[0], "another-device");
            // Opening My Report and then going back makes the calls that meet the ended session,
            // so the alert appears in the output of the back step.
            device.Do("tap my_report_layout_QF");
            Assert.Contains("-- alert \"Session terminated, Profile is active on another device.\"", device.Do("back"));
            device.Do("dialog OK");
            Assert.IsType<LoginActivity>(device.Top);
            Assert.Single(device.Activities);
            Assert.Empty(OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList());
            Assert.Empty(OptDatabaseService.DefaultService.db.Table<AllocatedProject>().ToList());
            // After OK, the saved RecordId must be the empty string rather than missing, because a
            // missing key would return the null default.
            Assert.Equal("", ((Global)device.Application).user_details.GetString("RecordId", null));
        }

        [Fact]
        public void Utilization_PieShowsLastWeeksSeededHoursByBillability()
        {
            var device = Phone.SignedIn();
            var screen = device.Do("page 1");
            // (DayOfWeek + 6) % 7 counts days since Monday (Sunday 0 gives 6, Monday 1 gives 0),
            // and the extra -7 steps back one week. On a Wednesday, (3 + 6) % 7 = 2, so the result
            // is today - 2 - 7.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) - 7);
            // The week is half-open: its Monday is included and the next Monday is not.
            var lastWeek = Phone.Store.Entries.Where(e => e.PeopleRecordId == 1001 && e.Date >= monday && e.Date < monday.AddDays(7));
            foreach (var billability in lastWeek.GroupBy(e => e.Billability))
                Assert.Contains("slice \"" + billability.Key + "\" " + billability.Sum(e => e.Hours) + " ", screen);
            // The number of slice lines must equal the number of distinct billabilities, so the
            // screen shows no extra or stale slices.
            Assert.Equal(lastWeek.Select(e => e.Billability).Distinct().Count(), screen.Split('\n').Count(l => l.Contains("slice \"")));
        }

        [Fact]
        public void Utilization_WithoutEntriesShowsNoData()
        {
            // Signs in with a second seeded account whose page 1 is expected to be empty.
            var device = Phone.SignedIn("raj.kumar@example.com", "Welcome@123");
            var screen = device.Do("page 1");
            Assert.Contains("noDataTxtView TextView \"No data available\"", screen);
            Assert.DoesNotContain("slice \"", screen);
        }

        [Fact]
        public void ChartRanges_CountOnlyTheEntriesInsideTheirEdges()
        {
            // Hours are powers of two, so every expected sum shows exactly which entries were
            // counted. If no other entry falls into last week, LAST WEEK is 1 + 2 = 3, and the
            // Sunday before (4) and this Monday (8) stay out.
            var today = DateTime.Today;
            var thisMonday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            var entries = new List<TimeEntry>();
            void At(DateTime date, float hours) => entries.Add(new TimeEntry { Date = date, Hours = hours, Billability = "Billable" });
            At(thisMonday.AddDays(-7), 1);          // last week's Monday
            At(thisMonday.AddDays(-1), 2);          // last week's Sunday
            At(thisMonday.AddDays(-8), 4);          // the Sunday before
            At(thisMonday, 8);                      // this week's Monday
            At(firstOfMonth.AddMonths(-1), 16);     // first of last month
            At(firstOfMonth.AddDays(-1), 32);       // last of last month
            At(firstOfMonth.AddMonths(-1).AddDays(-1), 64);
            At(firstOfMonth.AddMonths(-3), 128);    // first of the month three months back
            // 6 - DayOfWeek counts Sunday as the start of the week. On a Sunday (0) this adds 6,
            // and on a Saturday (6) it is today.
            At(today.AddDays(6 - (int)today.DayOfWeek), 256); // the coming Saturday
            At(firstOfMonth.AddMonths(-3).AddDays(-1), 512);
            // This is the day after that Saturday, one step past the closed upper edge of LAST 3
            // MONTHS.
            At(today.AddDays(7 - (int)today.DayOfWeek), 1024);
            // The entries reach the view model through the static App.TimeEntryList, not through
            // the server or the screen.
            App.TimeEntryList = entries;
            var vm = new ZenneTia.TordaBex.Optimize.Shared.ViewModel.DashboardViewModel();
            double Billable(string range)
            {
                // Executing the command with a range label refills ChartData. The test expects
                // AvgHours for Billable to equal the plain sum of hours in that range.
                vm.GetKPIChartDataLocally.Execute(range);
                return vm.ChartData.Single(c => c.Billability == "Billable").AvgHours;
            }
            // LAST WEEK and MONTHLY are half-open ranges, while LAST 3 MONTHS includes both of its
            // edges. Summing float? values yields float?, hence .Value.
            Assert.Equal((double)entries.Where(e => e.Date >= thisMonday.AddDays(-7) && e.Date < thisMonday).Sum(e => e.Hours).Value, Billable("LAST WEEK"));
            Assert.Equal((double)entries.Where(e => e.Date >= firstOfMonth.AddMonths(-1) && e.Date < firstOfMonth).Sum(e => e.Hours).Value, Billable("MONTHLY"));
            Assert.Equal((double)entries.Where(e => e.Date >= firstOfMonth.AddMonths(-3) && e.Date <= today.AddDays(6 - (int)today.DayOfWeek)).Sum(e => e.Hours).Value, Billable("LAST 3 MONTHS"));
        }
    }
}
