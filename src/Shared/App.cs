/*
 * Static holder for state the whole app shares: cached lists of tasks, projects, time entries,
 * chart data and allocations, the logged-in user's LoginResult, device and version strings,
 * network status and the current Android activity. Nothing here loads or clears these values;
 * other code sets and reads them directly.
 */
using System;
using System.Collections.Generic;
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public static class App
    {
        public static List<GroupTask> GroupTaskList { get; set; }
        public static List<TaskType> TaskTypeList { get; set; }
        public static List<Project> CommonProjectList { get; set; }
        public static List<TimeEntry> TimeEntryList { get; set; }
        public static List<KPIChartData> KPIChartDataList { get; set; }
        public static List<AllocatedProject> AllocatedProjectList { get; set; }
        private static ViewModelLocator locator;
        public static LoginResult UserDetails { get; set; }
        public static string LastOptimizeUseDate { get; set; }
        public static DueTimeEntryCount DueEntryCount { get; set; }
        public static System.Text.StringBuilder device_detail = new System.Text.StringBuilder();
        /// <summary>
        /// Starts true, so any code that reads it before the network status is set treats the
        /// device as online.
        /// </summary>
        public static bool NetworkStatus = true;
        public static String deviceUUID = string.Empty;
        public static string App_Version = string.Empty;
        public static string App_Build_Version = string.Empty;
        public static Android.App.Activity activity { get; set; }
        public static string currentPage { get; set; }
        /// <summary>
        /// Creates the ViewModelLocator on first read and returns that same instance on every later
        /// read.
        /// </summary>
        public static ViewModelLocator Locator
        {
            get
            {
                if (locator == null)
                {
                    locator = new ViewModelLocator();
                }
                return locator;
            }
        }
        public static bool isLocallyDeleted = false;
    }
}
