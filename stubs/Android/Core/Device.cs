// The device stand-in: starts the app's [Application] class and MainLauncher activity, keeps the
// activity stack, dialogs, toasts, notifications, the launcher badge, broadcast receivers and the
// network state, takes a user's commands one a line and prints the screen once the UI is idle.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    /// <summary>
    /// Simulates an Android device for the app on one looper thread. Start builds the [Application]
    /// and launches the MainLauncher activity; launches and finishes then run as looper work that
    /// keeps the activity stack and calls the lifecycle methods. Do sends one text command, waits
    /// until the UI is idle and renders the screen as text. The dialogs, toasts, events, receivers,
    /// notifications and crash lists are guarded by locks, because other threads also use them.
    /// </summary>
    public sealed class Device
    {
        readonly List<Activity> stack = new List<Activity>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        readonly SortedDictionary<int, Notification> notifications = new SortedDictionary<int, Notification>();
        readonly List<string> toasts = new List<string>();
        readonly List<(Activity Activity, string Screen)> passed = new List<(Activity, string)>();
        readonly List<string> events = new List<string>();
        (Activity Caller, int RequestCode, Intent Intent)? external;

        Device(Assembly app, string dataDir)
        {
            App = app;
            DataDir = Path.GetFullPath(dataDir);
        }

        public static Device Current { get; private set; }
        public Assembly App { get; }
        public string DataDir { get; }

        /// <summary>The app's own files: .NET on Linux maps the personal folder to $HOME/Documents, when it exists.</summary>
        public string PersonalDir => Path.Combine(DataDir, "Documents");
        public bool NetworkOn { get; private set; } = true;
        public int Badge { get; set; }
        public List<string> Crashes { get; } = new List<string>();
        public Looper Looper => Looper.Main;
        public Application Application { get; private set; }

        public Activity Top => Looper.Run(() => stack.LastOrDefault());

        public IReadOnlyList<Activity> Activities => Looper.Run(() => stack.ToList());

        public IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                    return dialogs.ToList();
            }
        }

        public IReadOnlyDictionary<int, Notification> Notifications => Looper.Run(() => new Dictionary<int, Notification>(notifications));

        /// <summary>
        /// Starts the app as Android does: its data folder is the personal folder, the [Application]
        /// class first, then the MainLauncher activity; at the first start of an install the push
        /// service gets its token.
        /// </summary>
        public static Device Start(Assembly app, string dataDir)
        {
            var device = new Device(app, dataDir);
            Environment.SetEnvironmentVariable("HOME", device.DataDir);
            Directory.CreateDirectory(device.PersonalDir);
            Current = device;
            Android.Content.SharedPreferences.Reset();
            Res.Load(app);
            Looper.Start().Run(device.Launch);
            return device;
        }

        void Launch()
        {
            var appType = App.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var ctor = appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
            Application = (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(appType));
            Application.OnCreate();
            var main = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Application, main), null, -1);
            var tokenFile = Path.Combine(DataDir, "firebase_token");
            if (!File.Exists(tokenFile))
            {
                // Android gets this token from Firebase's servers. Here a random string is made
                // locally and kept in the data folder, so the token service runs only when that
                // file is absent, that is, at the first start of an install.
                File.WriteAllText(tokenFile, Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ":APA91b" + Guid.NewGuid().ToString("N"));
                var service = ServiceFor("com.google.firebase.INSTANCE_ID_EVENT");
                if (service != null)
                    Looper.Post(() => ((Firebase.Iid.FirebaseInstanceIdService)service).OnTokenRefresh());
            }
        }

        /// <summary>Ends every activity, as when the app's process is closed; the data folder stays.</summary>
        public void Stop()
        {
            Looper.Run(() =>
            {
                foreach (var activity in stack.ToList())
                    Remove(activity);
                lock (dialogs)
                    dialogs.Clear();
                receivers.Clear();
            });
            WaitIdle();
        }

        Service ServiceFor(string action)
        {
            var type = App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return type == null ? null : (Service)Activator.CreateInstance(type);
        }

        public void ReportCrash(Exception ex)
        {
            lock (Crashes)
                Crashes.Add(ex.ToString());
            Console.Error.WriteLine("CRASH: " + ex);
        }

        // ---- activities ----

        internal void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
            {
                Looper.Post(() => Launch(intent));
                return;
            }
            // Android would open a camera or gallery app, but none opens here. The caller is
            // paused and the request is held in external until a photo or back command answers it.
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture || intent.Action == Intent.ActionPick)
            {
                Looper.Post(() =>
                {
                    external = (caller, requestCode, intent);
                    Pause(caller);
                });
                return;
            }
            // Any other intent without an activity component is only logged as an event and shown
            // once on the next screen. Android would instead hand it to another app, or throw when
            // no app handles it.
            lock (events)
                events.Add("opened outside the app: " + intent.Action + " " + intent.Data);
        }

        void Launch(Intent intent)
        {
            var previous = stack.LastOrDefault();
            if (previous != null)
            {
                passed.Add((previous, Describe(previous)));
                Pause(previous);
            }
            // The intent's flags and the activity's launch mode are never read. Every launch makes
            // a new instance with the parameterless constructor, passes a null saved state and
            // puts the activity on top of the stack.
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            Resume(activity);
            if (previous != null && !previous.Stopped)
            {
                previous.Stopped = true;
                previous.PerformStop();
            }
        }

        void Pause(Activity activity)
        {
            if (activity == null || !activity.Resumed)
                return;
            activity.Resumed = false;
            activity.PerformPause();
        }

        void Resume(Activity activity)
        {
            activity.Resumed = true;
            activity.PerformResume();
            if (!activity.menuCreated)
                Looper.Post(() => CreateMenu(activity));
        }

        void CreateMenu(Activity activity)
        {
            if (activity.IsFinishing || activity.IsDestroyed)
                return;
            var menu = new Menu();
            activity.menuCreated = true;
            activity.menu = activity.OnCreateOptionsMenu(menu) ? menu : null;
        }

        internal void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            Looper.Post(() => Remove(activity));
        }

        internal void FinishAffinity(Activity activity)
        {
            foreach (var other in Looper.Run(() => stack.ToList()))
                Finish(other);
        }

        void Remove(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            activity.IsFinishing = true;
            bool wasTop = stack.Last() == activity;
            if (wasTop)
                passed.Add((activity, Describe(activity)));
            Pause(activity);
            stack.Remove(activity);
            var next = stack.LastOrDefault();
            if (wasTop && next != null && !next.IsFinishing && !next.Resumed)
            {
                if (next.Stopped)
                {
                    next.Stopped = false;
                    next.PerformRestart();
                    next.PerformStart();
                }
                Resume(next);
            }
            if (!activity.Stopped)
            {
                activity.Stopped = true;
                activity.PerformStop();
            }
            activity.IsDestroyed = true;
            activity.PerformDestroy();
            lock (dialogs)
                dialogs.RemoveAll(d => d.Context == activity);
        }

        // ---- windows, broadcasts, notifications ----

        internal void ShowDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        internal void DismissDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Remove(dialog);
            if (dialog is ProgressDialog progress && !string.IsNullOrEmpty(progress.Message))
                lock (events)
                    events.Add("progress \"" + progress.Message + "\" came and went");
        }

        Dialog TopDialog
        {
            get
            {
                lock (dialogs)
                    return dialogs.LastOrDefault();
            }
        }

        bool ProgressShowing
        {
            get
            {
                lock (dialogs)
                    return dialogs.OfType<ProgressDialog>().Any();
            }
        }

        internal void ShowToast(string text)
        {
            lock (toasts)
                toasts.Add(text);
        }

        internal void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                receivers.RemoveAll(r => r.Receiver == receiver);
        }

        void Broadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Matching uses only the filter's Action, and only receivers registered at run time
            // get the broadcast. Receivers declared in the manifest never receive it here.
            lock (receivers)
                targets = receivers.Where(r => r.Filter.Action == intent.Action).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                Looper.Post(() => receiver.OnReceive(Application, intent));
        }

        internal void Notify(int id, Notification notification)
        {
            lock (notifications)
                notifications[id] = notification;
        }

        // ---- the user's commands ----

        /// <summary>Runs one command, waits until the UI is idle and returns the screen.</summary>
        public string Do(string command)
        {
            Send(command);
            bool idle = WaitIdle();
            return Screen() + (idle ? "" : "(still busy: " + Looper + ")\n");
        }

        /// <summary>Runs one command without waiting.</summary>
        public void Send(string command)
        {
            var words = Split(command);
            if (words.Count == 0)
                return;
            string Arg(int i) => i < words.Count ? words[i] : throw new ArgumentException("usage: see 'help'");
            switch (words[0])
            {
                case "tap": Ui(() => Find(Arg(1)).PerformClick()); break;
                case "type": Ui(() => Type((TextView)Find(Arg(1)), string.Join(" ", words.Skip(2)))); break;
                case "touch": Ui(() => Touch(Find(Arg(1)), words.Count > 2 ? words[2] : "end")); break;
                case "pick": Ui(() => Pick((Spinner)Find(Arg(1)), string.Join(" ", words.Skip(2)))); break;
                case "item": Ui(() => Item((ListView)Find(Arg(1)), string.Join(" ", words.Skip(2)))); break;
                case "menu": Ui(() => Menu(Arg(1))); break;
                case "up": Ui(() => Menu("16908332")); break;
                case "back": Ui(Back); break;
                case "page": Ui(() => Page(int.Parse(Arg(1)))); break;
                case "date": Ui(() => Date(DateTime.Parse(Arg(1)))); break;
                case "dialog": Ui(() => Press(string.Join(" ", words.Skip(1)))); break;
                case "calendar": Ui(() => Calendar(Arg(1), Arg(2))); break;
                case "network": SetNetwork(Arg(1) == "on"); break;
                case "push": Push(words.Skip(1)); break;
                case "photo": Ui(() => Photo(Arg(1))); break;
                case "notification": Ui(() => TapNotification(words.Count > 1 ? int.Parse(words[1]) : 1)); break;
                case "wait": Thread.Sleep(words.Count > 1 ? int.Parse(words[1]) : 1000); break;
                case "show": break;
                default: throw new ArgumentException("unknown command: " + words[0]);
            }
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                        words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
                words.Add(word.ToString());
            return words;
        }

        void Ui(Action action) => Looper.Run(action);

        /// <summary>The view a command names: "id" or "id#n" (the n-th of that id), in the top dialog or the screen.</summary>
        public View Find(string name) => Looper.Run(() =>
        {
            var parts = name.Split('#');
            int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            var matches = Visible().Where(v => StandIn.Screen.IdName(v.Id) == parts[0]).ToList();
            if (index >= matches.Count)
                throw new ArgumentException("no view " + name + " on the screen");
            return matches[index];
        });

        IEnumerable<View> Visible()
        {
            var dialog = TopDialog;
            if (dialog != null)
                return StandIn.Screen.AllViews(dialog.content);
            var top = stack.LastOrDefault();
            if (top == null)
                return Enumerable.Empty<View>();
            var menuViews = top.menu?.Items.Where(i => i.IsVisible && i.ActionView != null).SelectMany(i => StandIn.Screen.AllViews(i.ActionView)) ?? Enumerable.Empty<View>();
            return menuViews.Concat(StandIn.Screen.AllViews(top.ContentRoot));
        }

        static void Type(TextView view, string text)
        {
            if (view.Text.Length > 0)
                view.Text = "";
            foreach (char c in text)
                view.Text = view.Text + c;
        }

        static void Touch(View view, string where)
        {
            float x = where == "start" ? view.Left + 10 : where == "end" ? view.Right - 10 : float.Parse(where);
            view.DispatchTouch(new MotionEvent(MotionEventActions.Down, x, 10));
            view.DispatchTouch(new MotionEvent(MotionEventActions.Up, x, 10));
        }

        static void Pick(Spinner spinner, string choice)
        {
            var rows = spinner.Children.ToList();
            int position = choice.StartsWith("#") ? int.Parse(choice.Substring(1)) : rows.FindIndex(r => StandIn.Screen.Texts(r) == choice);
            if (position < 0 || position >= rows.Count)
                throw new ArgumentException("no option " + choice);
            spinner.SetSelection(position);
        }

        static void Item(ListView list, string choice)
        {
            var rows = list.Children.ToList();
            int position = choice.StartsWith("#") ? int.Parse(choice.Substring(1)) : rows.FindIndex(r => StandIn.Screen.Texts(r) == choice);
            if (position < 0 || position >= rows.Count)
                throw new ArgumentException("no row " + choice);
            list.ClickRow(position);
        }

        void Menu(string id)
        {
            var top = stack.Last();
            int itemId = int.TryParse(id, out var number) ? number : Res.Id("Id", id);
            IMenuItem item = top.menu?.FindItem(itemId);
            if (item == null && itemId == Android.Resource.Id.Home && top is Android.Support.V7.App.AppCompatActivity compat && compat.SupportActionBar?.HomeAsUp == true)
                item = new MenuItem { ItemId = itemId };
            if (item == null)
                throw new ArgumentException("no menu item " + id);
            top.OnOptionsItemSelected(item);
        }

        void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                dialog.Back();
                return;
            }
            if (external != null)
            {
                var (caller, requestCode, _) = external.Value;
                external = null;
                caller.PerformActivityResult(requestCode, Result.Canceled, null);
                Resume(caller);
                return;
            }
            stack.LastOrDefault()?.OnBackPressed();
        }

        void Page(int page)
        {
            var tabs = Visible().OfType<com.refractored.PagerSlidingTabStrip>().FirstOrDefault();
            if (tabs != null)
                tabs.SelectTab(page);
            else
                Visible().OfType<Android.Support.V4.View.ViewPager>().First().CurrentItem = page;
        }

        void Date(DateTime date)
        {
            if (!(TopDialog is DatePickerDialog picker))
                throw new ArgumentException("no date picker open");
            if (!picker.Choose(date))
                ShowToast("(the picker does not offer " + date.ToString("yyyy-MM-dd") + ")");
        }

        void Press(string text)
        {
            if (!(TopDialog is AlertDialog alert) || !alert.Press(text))
                throw new ArgumentException("no dialog button " + text);
        }

        void Calendar(string action, string value)
        {
            var calendar = Visible().OfType<Com.Syncfusion.Calendar.SfCalendar>().First();
            bool done;
            if (action == "month")
                done = calendar.Navigate(value == "next" ? calendar.ShownMonth.AddMonths(1) : value == "prev" ? calendar.ShownMonth.AddMonths(-1) : DateTime.Parse(value + (value.Length == 7 ? "-01" : "")));
            else
                done = calendar.Tap(DateTime.Parse(value));
            if (!done)
                ShowToast("(the calendar does not offer " + value + ")");
        }

        /// <summary>Switches the network; Android broadcasts the change to the registered receivers.</summary>
        public void SetNetwork(bool on)
        {
            if (NetworkOn == on)
                return;
            NetworkOn = on;
            Broadcast(new Intent(Android.Net.ConnectivityManager.ConnectivityAction));
        }

        /// <summary>A push message: "notification=body", or data keys and values in the order given; a word without '=' continues the value before it.</summary>
        public void Push(IEnumerable<string> pairs)
        {
            var data = new Dictionary<string, string>();
            string body = null, key = null;
            foreach (var pair in pairs)
            {
                int eq = pair.IndexOf('=');
                if (eq >= 0)
                    key = pair.Substring(0, eq);
                string value = eq >= 0 ? pair.Substring(eq + 1) : (key == "notification" ? body : data[key]) + " " + pair;
                if (key == "notification")
                    body = value;
                else
                    data[key] = value;
            }
            var service = (Firebase.Messaging.FirebaseMessagingService)ServiceFor("com.google.firebase.MESSAGING_EVENT");
            Looper.OperationStarted();
            Task.Run(() =>
            {
                try { service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data, body)); }
                finally { Looper.OperationCompleted(); }
            });
        }

        /// <summary>Answers the camera or the gallery that the app opened with this image file.</summary>
        void Photo(string file)
        {
            if (external == null)
                throw new ArgumentException("no camera or gallery open");
            var (caller, requestCode, intent) = external.Value;
            external = null;
            Intent data = null;
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
            {
                var output = (Android.Net.Uri)intent.Extras?.Get(Android.Provider.MediaStore.ExtraOutput);
                if (output != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                    File.Copy(Path.GetFullPath(file), output.Path, true);
                }
            }
            else
                data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)));
            caller.PerformActivityResult(requestCode, Result.Ok, data);
            Resume(caller);
        }

        void TapNotification(int id)
        {
            Notification notification;
            lock (notifications)
            {
                if (!notifications.TryGetValue(id, out notification))
                    throw new ArgumentException("no notification " + id);
                if (notification.AutoCancel)
                    notifications.Remove(id);
            }
            if (notification.ContentIntent != null)
                StartActivity(notification.ContentIntent.Intent, null, -1);
        }

        /// <summary>Waits until no UI work is queued or running, no progress dialog shows and no HTTP call is open.</summary>
        public bool WaitIdle(int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (!Looper.Busy && Looper.SinceLastActivity.TotalMilliseconds >= 250 && !ProgressShowing)
                {
                    Thread.Sleep(50);
                    if (!Looper.Busy && Looper.SinceLastActivity.TotalMilliseconds >= 250)
                        return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        // ---- the screen ----

        static string Describe(Activity activity)
        {
            var screen = new Screen();
            screen.Line(0, "== " + activity.GetType().Name + " \"" + activity.Title + "\" ==");
            if (activity.menu != null)
                foreach (var item in activity.menu.Items.Where(i => i.IsVisible))
                {
                    screen.Line(0, "menu " + StandIn.Screen.IdName(item.ItemId) + (item.TitleFormatted == null ? "" : " \"" + item.TitleFormatted + "\""));
                    screen.Views(item.ActionView, 1);
                }
            if (activity is Android.Support.V7.App.AppCompatActivity compat && compat.SupportActionBar?.HomeAsUp == true)
                screen.Line(0, "up button");
            screen.Views(activity.ContentRoot, 0);
            return screen.ToString();
        }

        /// <summary>The screen as text: activities passed through, the top activity, dialogs, toasts, notifications, badge.</summary>
        public string Screen() => Looper.Run(() =>
        {
            var text = new StringBuilder();
            foreach (var (activity, screen) in passed.Where(p => !stack.Contains(p.Activity) && !p.Activity.Shown).GroupBy(p => p.Activity).Select(g => g.Last()))
                text.Append("(passed) ").Append(screen);
            passed.Clear();
            var top = stack.LastOrDefault();
            if (top == null)
                text.AppendLine("== launcher (the app is not running) ==");
            else
            {
                top.Shown = true;
                text.Append(Describe(top));
            }
            if (external != null)
                text.AppendLine("-- outside the app: " + (external.Value.Intent.Action == Android.Provider.MediaStore.ActionImageCapture ? "camera" : "gallery") + ", waiting for a photo");
            foreach (var dialog in Dialogs)
            {
                var screen = new Screen();
                dialog.Describe(screen);
                text.Append("-- ").Append(screen);
            }
            lock (toasts)
            {
                foreach (var toast in toasts)
                    text.AppendLine("-- toast: " + toast);
                toasts.Clear();
            }
            lock (events)
            {
                foreach (var e in events)
                    text.AppendLine("-- " + e);
                events.Clear();
            }
            lock (notifications)
                foreach (var n in notifications)
                    text.AppendLine("-- notification " + n.Key + ": \"" + n.Value.Title + "\" \"" + n.Value.Text + "\"");
            if (Badge > 0)
                text.AppendLine("-- badge: " + Badge);
            if (!NetworkOn)
                text.AppendLine("-- network: off");
            lock (Crashes)
            {
                foreach (var crash in Crashes)
                    text.AppendLine("-- CRASH: " + crash.Split('\n')[0]);
                Crashes.Clear();
            }
            return text.ToString();
        });

        /// <summary>Runs the device on lines of commands until "quit" or the end of input.</summary>
        public static void Run(Assembly app, string dataDir, TextReader input, TextWriter output)
        {
            var device = Start(app, dataDir);
            device.WaitIdle();
            output.Write(device.Screen());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//"))
                    continue;
                output.WriteLine("> " + line.Trim());
                try
                {
                    output.Write(device.Do(line));
                }
                catch (Exception ex)
                {
                    output.WriteLine("?? " + (ex is AggregateException ? ex.InnerException.Message : ex.Message));
                }
                output.Flush();
            }
        }
    }
}
