/*
 * Prepares a per-day report of hours and a month total from the time entries in App.TimeEntryList.
 * GetTimeEntryData fills MyReportList with one row per date across a three-month window ending
 * with the current month, then runs UpdateTotalHours. UpdateTotalHours sums the hours for the
 * month number in SelectedMonth within the same window and writes text such as "7.23 Hrs" to
 * TotalHours. SelectedMonth is a plain field, so a caller changes it and then runs
 * UpdateTotalHours to refresh the total. Cleanup resets this state for the next use.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace ZenneTia.TordaBex.Optimize.Shared.ViewModel

{
    public class DueDate_MyReportViewModel:ViewModelBase
    {
        private ObservableCollection<TimeEntry> myReportList;
       
        private string totalHours;
        private RelayCommand getTimeEntryData, updateTotalHours;
        public string TotalHours
        {
            get => totalHours;
            set
            {
                // Returning early on an unchanged value keeps change notifications to real changes
                // only.
                if (value == totalHours) return;
                totalHours = value;
                RaisePropertyChanged(() => TotalHours);
            }
        }

        /// <summary>
        /// A month number from 1 to 12, compared only with entry months. A month outside the
        /// three-month window gives a total of zero. In January, the values 11 and 12 match
        /// November and December of the previous year.
        /// </summary>
        public int SelectedMonth=DateTime.Now.Month;

        public DueDate_MyReportViewModel()
        {
        }

        /// <summary>
        /// This setter notifies on every assignment, even when the same collection is assigned
        /// again.
        /// </summary>
        public ObservableCollection<TimeEntry> MyReportList
        {
            get => myReportList;
            set
            {
                myReportList = value;
                RaisePropertyChanged("MyReportList");
            }
        }

        public RelayCommand GetTimeEntryData
        {
            get
            {
                return getTimeEntryData
                    ?? (getTimeEntryData = new RelayCommand(
                                          () =>
                                          {
                                              try
                                              {

                                                  if (App.TimeEntryList != null && App.TimeEntryList.Count != 0)
                                                  {
                                                      // Keeps entries from the first of the month two months
                                                      // back to the end of the current month, across a year
                                                      // boundary too. Entries are then merged into one row
                                                      // per date with summed hours.
                                                      DateTime firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                                      List<TimeEntry> TimeEntryWithoutDuplicateDate = (from c in (from q in App.TimeEntryList where
                                                                                                                      q.Date >= firstOfMonth.AddMonths(-2) && q.Date < firstOfMonth.AddMonths(1) select q)
                                                                                                       group c by c.Date into g
                                                                                                       select new TimeEntry
                                                      {
                                                          // Grouping on the full Date value merges entries
                                                          // only when their Date values are equal, time part
                                                          // included. Each row keeps just the date and the
                                                          // summed hours, so the other fields of the new
                                                          // TimeEntry stay at their defaults.
                                                          Date = g.Key,
                                                          Hours = g.Sum(y => y.Hours),
                                                      }).ToList();

                                                      MyReportList = new ObservableCollection<TimeEntry>(TimeEntryWithoutDuplicateDate); 
                                                  }
                                                  else
                                                  {
                                                      // A null or empty source still yields an empty
                                                      // collection, so the view is cleared instead of
                                                      // keeping older rows.
                                                      MyReportList = new ObservableCollection<TimeEntry>();
                                                  }

                                                  // Runs the total after the list so both reflect the
                                                  // same data. An exception above skips this call.
                                                  UpdateTotalHours.Execute(null);
                                              }
                                              catch (Exception ex)
                                              {
                                                  GenericMethods.SendCrashedMail(ex, "GetTimeEntryData");
                                              }
                                          }));
            }
        }

        public RelayCommand UpdateTotalHours
        {
            get
            {
                return updateTotalHours
                    ?? (updateTotalHours = new RelayCommand(
                                          () =>
                                          {
                                              try
                                              {
                                                  if (App.TimeEntryList != null && App.TimeEntryList.Count != 0)
                                                  {
                                                      // Groups by date and then sums again, so the result
                                                      // equals the plain sum of hours for entries in
                                                      // SelectedMonth within the report's three months.
                                                      DateTime firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                                      List<TimeEntry> TimeEntryWithoutDuplicateDate = (from c in
                                               (from q in App.TimeEntryList
                                                where q.Date.Month == SelectedMonth && q.Date >= firstOfMonth.AddMonths(-2) && q.Date < firstOfMonth.AddMonths(1)
                                                select q)
                                                           group c by c.Date into g
                                                           select new TimeEntry
                                                           {
                                                               Date = g.Key,
                                                               Hours = g.Sum(y => y.Hours),
                                                           }).ToList();

                                                      // Multiplying by 100, truncating and dividing by 100
                                                      // cuts the total to two decimals without rounding.
                                                      // For example, 7.239 becomes 723.9, then 723, then
                                                      // 7.23, shown as "7.23 Hrs".
                                                      decimal hrs = Math.Truncate(Convert.ToDecimal(TimeEntryWithoutDuplicateDate.Sum(x => x.Hours) * 100)) / 100;
                                                      TotalHours = hrs.ToString() + " Hrs";
                                                  }
                                                  else
                                                  {
                                                      // This matches the text that a zero total would
                                                      // produce in the branch above.
                                                      TotalHours = "0 Hrs";
                                                  }

                                              }
                                              catch (Exception ex)
                                              {
                                                  GenericMethods.SendCrashedMail(ex, "GetTimeEntryData");
                                              }
                                          }));
            }
        }
		/// <summary>
		/// Resets the view model so a later use starts with no rows and the current month.
		/// </summary>
		public override void Cleanup()
		{
            try
            {
                base.Cleanup();
                // Clearing the field instead of the property raises no notification, so bound
                // views keep showing the old list until MyReportList is set again.
                myReportList = null;
                totalHours = string.Empty;
                // The field is already empty from the line above, so this setter returns early and
                // no TotalHours notification goes out.
                TotalHours = string.Empty;
                SelectedMonth = DateTime.Now.Month;
            }
            catch (Exception e)
            {
                GenericMethods.SendCrashedMail(e, "Cleanup");
            }
            
		}
	}
}
