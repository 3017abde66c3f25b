/*
 * Hosts the app in-process against a REST server on a loopback port, with one shared Store that
 * both the server and the tests read. The assembly attribute runs tests one at a time, because
 * they share that Store, the device data directory, environment variables and the App statics.
 * StartServer runs before any test. Start resets the server data, files and tables and then
 * NewProcess clears the statics. SignedIn builds on Start, and Requests records the app's HTTP
 * traffic through DiagnosticListener events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Optimize.Server;
using StandIn;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Optimize.Tests
{
    /// <summary>
    /// One phone (the device stand-in, its data in the test output) and the REST server stand-in on a
    /// free loopback port, which the app reaches through OPTIMIZE_SERVER_URL; the SFTP server of
    /// stubs/sftp-server.sh.
    /// </summary>
    public static class Phone
    {
        /// <summary>
        /// Default credentials used by SignedIn.
        /// </summary>
        public const string User = "jane.doe@example.com", Password = "Optimize#2026";
        /// <summary>
        /// Device data lives under the test output and is also used as HOME.
        /// </summary>
        public static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "device-data");
        static readonly string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
        /// <summary>
        /// Assigned once at module start. Later resets replace its lists in place, so the server
        /// keeps using the same instance.
        /// </summary>
        public static Store Store { get; private set; }

        /// <summary>
        /// A module initializer runs before any other code in the assembly, so OPTIMIZE_SERVER_URL
        /// is set before the app reads it.
        /// </summary>
        [ModuleInitializer]
        internal static void StartServer()
        {
            Store = Store.Load(seed, DateTime.Today);
            // Port 0 asks for any free port. Once started, the first listed URL gives the base
            // address, with a trailing slash added.
            var server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" }, Store);
            server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("OPTIMIZE_SERVER_URL", server.Urls.First() + "/");
            // These SFTP settings are only defaults, because ?? keeps any value already set in the
            // environment.
            foreach (var (name, value) in new[] { ("OPTIMIZE_SFTP_HOST", "127.0.0.1"), ("OPTIMIZE_SFTP_USER", "optimize"), ("OPTIMIZE_SFTP_PASSWORD", "Optimize-sftp-2026") })
                Environment.SetEnvironmentVariable(name, Environment.GetEnvironmentVariable(name) ?? value);
        }

        /// <summary>Starts the app as after a reboot; unless kept, the install's data and the server's data are new.</summary>
        public static Device Start(bool keepData = false)
        {
            // Any running device is stopped before the next one starts.
            Device.Current?.Stop();
            if (!keepData)
            {
                // The fresh seed is copied list by list into the existing Store under its lock,
                // since the server holds that Store and may read it concurrently.
                var fresh = Store.Load(seed, DateTime.Today);
                lock (Store)
                {
                    Store.Users = fresh.Users;
                    Store.Projects = fresh.Projects;
                    Store.Allocations = fresh.Allocations;
                    Store.Entries = fresh.Entries;
                }
                var personal = Path.Combine(DataDir, "Documents");
                Directory.CreateDirectory(personal);
                foreach (var dir in Directory.GetDirectories(personal))
                    Directory.Delete(dir, true);
                // Every file in DataDir and Documents is deleted except optimize.db3. That
                // database is emptied table by table through OptDatabaseService instead.
                foreach (var file in Directory.GetFiles(DataDir).Concat(Directory.GetFiles(personal)).Where(f => !f.EndsWith("optimize.db3")))
                    File.Delete(file);
                Environment.SetEnvironmentVariable("HOME", DataDir);
                var db = OptDatabaseService.DefaultService;
                db.DeleteAllTableDB<GroupTask>();
                db.DeleteAllTableDB<TaskType>();
                db.DeleteAllTableDB<Project>();
                db.DeleteAllTableDB<AllocatedProject>();
                db.DeleteAllTableDB<TimeEntry>();
                db.DeleteAllTableDB<DeletedTimeEntry>();
            }
            // Statics are reset even when data is kept, so each Start behaves like a new process.
            NewProcess();
            var device = Device.Start(typeof(Global).Assembly, DataDir);
            // The app must settle before the device is returned.
            Assert.True(device.WaitIdle());
            return device;
        }

        /// <summary>What a new process of the app starts with.</summary>
        static void NewProcess()
        {
            // Clears the App caches and the user, turns the network back on, empties the Firebase
            // token, resets the login flag and cleans up both view models.
            App.GroupTaskList = null;
            App.TaskTypeList = null;
            App.CommonProjectList = null;
            App.TimeEntryList = null;
            App.KPIChartDataList = null;
            App.AllocatedProjectList = null;
            App.UserDetails = null;
            App.LastOptimizeUseDate = null;
            App.DueEntryCount = null;
            App.NetworkStatus = true;
            App.currentPage = null;
            App.activity = null;
            MyFirebaseIIDService.DeviceToken = "";
            HomeActivity.boolIsFromLogin = false;
            App.Locator.TimeEntryVM.Cleanup();
            App.Locator.DueDateMyReportVM.Cleanup();
        }

        /// <summary>Starts the app and signs the user in from the Login screen.</summary>
        public static Device SignedIn(string user = User, string password = Password)
        {
            // Start without keepData, so every signed-in test begins from the seed.
            var device = Start();
            device.Do("type login_email " + user);
            device.Do("type login_password " + password);
            device.Do("tap btnLogin");
            Assert.IsType<HomeActivity>(device.Top);
            return device;
        }

        /// <summary>Runs act on a phone set to the given time zone.</summary>
        public static void InZone(string zone, Action act)
        {
            var saved = Environment.GetEnvironmentVariable("TZ");
            // Clearing the cache makes TimeZoneInfo.Local read TZ again. The finally block
            // restores the old value even if act throws, and a saved null removes the variable.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                act();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", saved);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>The app's HTTP requests (method and address) while act runs.</summary>
        public static List<string> Requests(Action act)
        {
            // The observer hears about each DiagnosticListener. Disposing the AllListeners
            // subscription stops new listeners, and observer.Dispose unsubscribes from the HTTP
            // listener. Only then is the list copied, under the same lock the event handler uses.
            var observer = new RequestObserver();
            using (DiagnosticListener.AllListeners.Subscribe(observer))
                act();
            observer.Dispose();
            lock (observer.Requests)
                return observer.Requests.ToList();
        }

        sealed class RequestObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
        {
            readonly List<IDisposable> subscriptions = new List<IDisposable>();
            public readonly List<string> Requests = new List<string>();

            public void OnNext(DiagnosticListener listener)
            {
                // Subscribes only to HttpHandlerDiagnosticListener, and on it only to
                // System.Net.Http.Request events.
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    subscriptions.Add(listener.Subscribe(this, name => name == "System.Net.Http.Request"));
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                // Events can arrive on other threads, hence the lock. A null payload is recorded
                // as an empty string.
                lock (Requests)
                    Requests.Add(value.Value?.ToString() ?? "");
            }

            /// <summary>
            /// Completion and errors from the listeners are ignored.
            /// </summary>
            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void Dispose() => subscriptions.ForEach(s => s.Dispose());
        }
    }
}
