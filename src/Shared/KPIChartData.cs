/*
 * One chart row: billability hours, average hours and total hours, tagged by chart type and
 * billability.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class KPIChartData
    {
        public string ChartType { get; set; }
        public string Billability { get; set; }
        public double BillabilityHours { get; set; }
        public double AvgHours { get; set; }
        public double TotalHours { get; set; }
    }
}
