/*
 * Checks TimeEntryViewModel rules directly, without a device. It covers the order in which
 * ValidateTimeEntryData reports problems and how GetNextDate and GetPreviousDate move a date, skip
 * or refuse weekends, and refuse future or too-old days. Dates are built from today, so each
 * assertion holds on any run day. On a refusal the move methods return false and set AlertMessage;
 * on success they return true and leave the moved date in newDate.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Xunit;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class TimeEntryRulesTests
    {
        /// <summary>
        /// The same invariant date form that SelectedDate holds.
        /// </summary>
        static string Day(DateTime day) => day.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);

        [Fact]
        public void ValidateTimeEntryData_RefusesInItsOrder()
        {
            var vm = new TimeEntryViewModel();
            // With no rows at all, this message comes before any other check.
            Assert.Equal("No time entries created to submit!", vm.ValidateTimeEntryData());
            var row = new TimeEntryCollection { Title = "Apollo Portal" };
            vm.Items = new ObservableCollection<TimeEntryCollection> { row };
            // Today minus its day number minus one is last Saturday; for example, a Wednesday (3)
            // steps back 4 days.
            vm.SelectedDate = Day(DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek - 1));
            Assert.Equal("Please enable weekend time entry!", vm.ValidateTimeEntryData());
            vm.IsEnableWeekend = true;
            Assert.Equal("Please select Task Type for\nApollo Portal", vm.ValidateTimeEntryData());
            row.Task = "Coding";
            // The later messages start with a space, and the exact texts are pinned.
            Assert.Equal(" Please select Task Group for\nApollo Portal", vm.ValidateTimeEntryData());
            row.TaskGroup = "Development";
            // A value that ends in a point is refused as hours.
            row.Hours = "0.";
            Assert.Equal(" Please enter valid hours for \nApollo Portal", vm.ValidateTimeEntryData());
            row.Hours = "7.5";
            Assert.Equal(" Please add comments for\nApollo Portal", vm.ValidateTimeEntryData());
            row.Comments = "Demo";
            // An empty string means every check passed.
            Assert.Equal("", vm.ValidateTimeEntryData());
        }

        [Fact]
        public void NextDay_StopsAtThisWeeksFriday_AndSkipsTheWeekendUnlessItIsOn()
        {
            var vm = new TimeEntryViewModel();
            var today = DateTime.Today;
            // This week's Friday, past which the date may not move forward.
            var friday = today.AddDays(5 - (int)today.DayOfWeek);
            Assert.False(vm.GetNextDate(Day(friday)));
            Assert.Equal("Time entry cannot be filled for future dates!", vm.AlertMessage);
            Assert.False(vm.GetNextDate(Day(friday.AddDays(1))));
            // Last week's Friday moves to Monday, which is friday minus 4, skipping the weekend.
            Assert.True(vm.GetNextDate(Day(friday.AddDays(-7))));
            Assert.Equal(friday.AddDays(-4), vm.newDate);
            Assert.False(vm.GetNextDate(Day(friday.AddDays(-6))));
            Assert.Equal("Please enable weekend time Entry", vm.AlertMessage);
            vm.IsEnableWeekend = true;
            Assert.True(vm.GetNextDate(Day(friday.AddDays(-7))));
            Assert.Equal(friday.AddDays(-6), vm.newDate);
            // The first day of the month two months back.
            var firstOfRange = new DateTime(today.Year, today.Month, 1).AddMonths(-2);
            // From April on, every date here stays within the current year: in April the range
            // starts on 1 February, and two days before that is 30 January.
            if (today.Month >= 4)
            {
                Assert.False(vm.GetNextDate(Day(firstOfRange.AddDays(-2))));
                Assert.Equal("Time entry cannot be filled for future dates!", vm.AlertMessage);
            }
        }

        [Fact]
        public void PreviousDay_SkipsTheWeekendUnlessItIsOn_AndStopsAtTheMonthLimit()
        {
            var vm = new TimeEntryViewModel();
            var today = DateTime.Today;
            // (day number + 6) % 7 counts the days since Monday, so a Wednesday gives 2; 7 more
            // reaches last week's Monday.
            var lastMonday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7);
            Assert.True(vm.GetPreviousDate(Day(lastMonday)));
            // With weekends off, Monday steps back three days to Friday.
            Assert.Equal(lastMonday.AddDays(-3), vm.newDate);
            Assert.False(vm.GetPreviousDate(Day(lastMonday.AddDays(-1))));
            Assert.Equal("Please enable weekend time entry!", vm.AlertMessage);
            Assert.False(vm.GetPreviousDate(Day(today.AddDays(14))));
            Assert.Equal("Time entry cannot be filled for future dates!", vm.AlertMessage);
            vm.IsEnableWeekend = true;
            Assert.True(vm.GetPreviousDate(Day(lastMonday)));
            Assert.Equal(lastMonday.AddDays(-1), vm.newDate);
            if (today.Month >= 4)
            {
                // Stepping back from the first day of the month two months ago is refused.
                Assert.False(vm.GetPreviousDate(Day(new DateTime(today.Year, today.Month, 1).AddMonths(-2))));
                Assert.Equal("Previous month dates cannot be selected!", vm.AlertMessage);
            }
        }
    }
}
