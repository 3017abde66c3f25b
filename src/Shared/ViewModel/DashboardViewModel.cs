/*
 * Builds billability chart data from the time entries held in App.TimeEntryList. The command
 * GetKPIChartDataLocally takes a period name and picks a date range from today's date. It totals
 * hours per billability label in that range and replaces ChartData with three rows, which the view
 * sees through change notification. SelectedSpinnerType holds the chosen period and falls back to
 * "LAST WEEK" when unset. The command reads its period from its parameter, not from that property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ZenneTia.TordaBex.Optimize.Shared.ViewModel
{
    public class DashboardViewModel : ViewModelBase
    {
        private ObservableCollection<KPIChartData> chartData;
        private string selectedSpinnerType;
        public DashboardViewModel()
        {
        }


        /// <summary>
        /// Set raises PropertyChanged only when the reference differs, so the command assigns a
        /// fresh collection on each run instead of editing this one.
        /// </summary>
        public ObservableCollection<KPIChartData> ChartData
        {
            get
            {
                return chartData;
            }

            set
            {
                Set(ref chartData, value);
            }
        }

        public string SelectedSpinnerType
        {
            get
            {
                // An unset or empty value is replaced by "LAST WEEK" on first read. This writes
                // the field directly, so no change notification goes out for the default.
                if(string.IsNullOrEmpty(selectedSpinnerType))
                    selectedSpinnerType = "LAST WEEK";

                return selectedSpinnerType;
            }

            set
            {
                Set(() => SelectedSpinnerType, ref selectedSpinnerType, value);
            }
        }

        public RelayCommand<string> _getKPIChartDataLocally;
        public RelayCommand<string> GetKPIChartDataLocally
        {
            get
            {
                // The command is built on first read and cached in the field, so later reads
                // return the same instance.
                return _getKPIChartDataLocally ?? (_getKPIChartDataLocally = new RelayCommand<string>(
                                                              param =>
                                                              {
                                                                  try
                                                                  {
                                                                      List<KPIChartData> KPIChartList = new List<KPIChartData>();


                                                                      // When App.TimeEntryList is null nothing is computed
                                                                      // and ChartData keeps its previous value.
                                                                      if (App.TimeEntryList != null)
                                                                      {
                                                                          float? NonBillable = 0;
                                                                          float? Billable = 0;
                                                                          float? Other = 0;
                                                                          // The parameter is lowercased before matching, so
                                                                          // "Last 3 Months" also takes this branch. A null
                                                                          // parameter throws here and ends in the catch below.
                                                                          if (param.ToLower() == "last 3 months")
                                                                          {


                                                                              DateTime today = DateTime.Today;

                                                                              var firstOfMonth = new DateTime(today.Year, today.Month, 1);

                                                                              // The range starts on the first day of the month
                                                                              // three months before the current one, so it covers
                                                                              // three whole months plus the current month so far.
                                                                              DateTime rangeStart = firstOfMonth.AddMonths(-3);
                                                                              // DayOfWeek counts Sunday as 0 and Saturday as 6, so
                                                                              // this gives 6 on Sunday, 3 on Wednesday and 0 on
                                                                              // Saturday. rangeEnd is therefore the Saturday that
                                                                              // ends the current Sunday-to-Saturday week.
                                                                              int daysToSaturday = (int)DayOfWeek.Saturday - (int)DateTime.Now.DayOfWeek;
                                                                              DateTime rangeEnd = today.AddDays(daysToSaturday);

                                                                              // Both ends are inclusive. The sums below match
                                                                              // Billability exactly and case-sensitively, so
                                                                              // entries with any other label count toward none of
                                                                              // the three totals.
                                                                              List<TimeEntry> TimeEntries = App.TimeEntryList.Where(x => x.Date >= rangeStart && x.Date <= rangeEnd).ToList();
                                                                              // Sum over an empty selection gives 0, so a period
                                                                              // without entries yields zero.
                                                                              NonBillable = TimeEntries.Where(x => x.Billability == "Non-Billable")?.Sum(x => x.Hours);
                                                                              Billable = TimeEntries.Where(x => x.Billability == "Billable")?.Sum(x => x.Hours);
                                                                              Other = TimeEntries.Where(x => x.Billability == "Others")?.Sum(x => x.Hours);
                                                                          } else if (param.ToLower() == "monthly" || param.ToLower() == "last month")
                                                                          {

                                                                              DateTime today = DateTime.Today;

                                                                              var firstOfMonth = new DateTime(today.Year, today.Month, 1);
                                                                              // For both "monthly" and "last month" the range is
                                                                              // the whole previous calendar month. In March it
                                                                              // spans all of February, whether that month has 28
                                                                              // or 29 days. In January it reaches back into
                                                                              // December of the previous year.
                                                                              DateTime firstday = firstOfMonth.AddMonths(-1);
                                                                              // One day before the current month's first day is
                                                                              // the previous month's last day.
                                                                              DateTime lastday = firstOfMonth.AddDays(-1);

                                                                              List<TimeEntry> TimeEntries = App.TimeEntryList.Where(x => x.Date >= firstday && x.Date <= lastday).ToList();

                                                                              NonBillable = TimeEntries.Where(x => x.Billability == "Non-Billable")?.Sum(x => x.Hours);
                                                                              Billable = TimeEntries.Where(x => x.Billability == "Billable")?.Sum(x => x.Hours);
                                                                              Other = TimeEntries.Where(x => x.Billability == "Others")?.Sum(x => x.Hours);

                                                                          } else
                                                                          {



                                                                              // Any other parameter, "last week" included, lands
                                                                              // here. The loop walks back one day at a time to the
                                                                              // Monday of the current week and stays put when
                                                                              // today is Monday.
                                                                              DayOfWeek startOfWeek = DayOfWeek.Monday;
                                                                              DateTime todayDate = DateTime.Today;

                                                                              while (todayDate.DayOfWeek != startOfWeek)
                                                                                  todayDate = todayDate.AddDays(-1);

                                                                              // The previous week runs from the Monday seven days
                                                                              // earlier to the Sunday just before the current
                                                                              // Monday. On a Wednesday this is nine days back
                                                                              // through three days back.
                                                                              DateTime previousWeekStart = todayDate.AddDays(-7);
                                                                              DateTime previousWeekEnd = todayDate.AddDays(-1);


                                                                              List<TimeEntry> TimeEntries = App.TimeEntryList.Where(x => x.Date >= previousWeekStart && x.Date <= previousWeekEnd).ToList();


                                                                              NonBillable = TimeEntries.Where(x => x.Billability == "Non-Billable")?.Sum(x => x.Hours);
                                                                              Billable = TimeEntries.Where(x => x.Billability == "Billable")?.Sum(x => x.Hours);
                                                                              Other = TimeEntries.Where(x => x.Billability == "Others")?.Sum(x => x.Hours);


                                                                          }

                                                                          // Three rows are always added, in the order
                                                                          // Non-Billable, Billable, Others. AvgHours receives
                                                                          // each summed total as it is, with no division by
                                                                          // any count. ChartType is the parameter uppercased,
                                                                          // so "last month" becomes "LAST MONTH".
                                                                          KPIChartList.Add(new KPIChartData()
                                                                          {
                                                                              Billability = "Non-Billable",
                                                                              AvgHours = Convert.ToDouble(NonBillable),
                                                                              ChartType = param.ToUpper()
                                                                          });

                                                                          KPIChartList.Add(new KPIChartData()
                                                                          {
                                                                              Billability = "Billable",
                                                                              AvgHours = Convert.ToDouble(Billable),
                                                                              ChartType = param.ToUpper()
                                                                          });

                                                                          KPIChartList.Add(new KPIChartData()
                                                                          {
                                                                              Billability = "Others",
                                                                              AvgHours = Convert.ToDouble(Other),
                                                                              ChartType = param.ToUpper()
                                                                          });

                                                                          // Assigning a new collection goes through the
                                                                          // ChartData setter, which raises the notification
                                                                          // the chart binds to.
                                                                          ChartData = new ObservableCollection<KPIChartData>(KPIChartList);
                                                                      }

                                                                  } catch (Exception ex)
                                                                  {
                                                                      // Any exception, including one from a null
                                                                      // parameter, is passed to
                                                                      // GenericMethods.SendCrashedMail with the command's
                                                                      // name. ChartData is then left as it was, because
                                                                      // the assignment above is the last step.
                                                                      GenericMethods.SendCrashedMail(ex, "GetKPIChartDataLocally");
                                                                  }
                                                              }));
            }
        }
    }
}
