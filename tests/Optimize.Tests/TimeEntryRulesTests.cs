using Xunit;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class TimeEntryRulesTests
    {
        [Fact]
        public void ValidateTimeEntryData_RefusesADayWithoutRows()
        {
            Assert.Equal("No time entries created to submit!", new TimeEntryViewModel().ValidateTimeEntryData());
        }
    }
}
