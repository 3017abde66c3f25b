// Stand-in of Android.Content, Android.Content.PM, Android.Content.Res and Android.OS: contexts,
// intents, broadcast receivers, SharedPreferences kept in a file, the package manager reading the
// app's manifest, Build, Bundle and AsyncTask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Resources Resources => Resources.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual string PackageName => PackageManager.Instance.PackageName;

        /// <summary>
        /// Each call gives a new manager; Android hands back the same service object for a context.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case NotificationService: return new Android.App.NotificationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(intent, null, -1);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Current.RegisterReceiver(receiver, filter);
            // This stub always returns null, even where Android would return the current sticky
            // broadcast for the filter.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Device.Current.UnregisterReceiver(receiver);

    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; private set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; private set; }

        Android.OS.Bundle Bundle => Extras ?? (Extras = new Android.OS.Bundle());

        public Intent PutExtra(string name, string value)
        {
            Bundle.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            Bundle.Put(name, value);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>Preferences kept in an XML file under the personal folder, as Android keeps them.</summary>
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly string file;

        SharedPreferences(string file)
        {
            this.file = file;
            // Only string elements are read back; Android's preference file can also hold int,
            // long, float, boolean and set entries.
            if (System.IO.File.Exists(file))
                foreach (var e in XDocument.Load(file).Root.Elements("string"))
                    values[(string)e.Attribute("name")] = e.Value;
        }

        /// <summary>A new process reads the files again.</summary>
        internal static void Reset()
        {
            lock (open)
                open.Clear();
        }

        public static SharedPreferences Get(string name)
        {
            var file = Path.Combine(Device.Current.PersonalDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(file, out var prefs))
                    open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, string>>> changes = new List<Action<Dictionary<string, string>>>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is stored under the key, so GetString returns null instead of the
                // default. Android's PutString with null removes the key.
                changes.Add(v => v[key] = value);
                return this;
            }

            /// <summary>
            /// This stub always returns true after writing the file, and an I/O error throws here;
            /// Android's Commit returns false when the write fails.
            /// </summary>
            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var change in changes)
                        change(prefs.values);
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    // A null value is written as an empty element, so after a Reset it reads back
                    // as "".
                    new XDocument(new XElement("map", prefs.values.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value ?? ""))))
                        .Save(prefs.file);
                }
                return true;
            }

        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
        public string PackageName { get; set; }
    }

    /// <summary>Answers from the app's Properties/AndroidManifest.xml.</summary>
    public class PackageManager : Java.Lang.Object
    {
        static PackageManager instance;
        readonly XElement manifest;

        PackageManager(string file)
        {
            manifest = XDocument.Load(file).Root;
        }

        public static PackageManager Instance => instance ?? (instance = new PackageManager(Path.Combine(Path.GetDirectoryName(StandIn.Res.Dir), "Properties", "AndroidManifest.xml")));

        public string PackageName => (string)manifest.Attribute("package");

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionCode = int.Parse(StandIn.Res.Attr(manifest, "versionCode")),
                VersionName = StandIn.Res.Attr(manifest, "versionName")
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class ResourcesNotFoundException : Exception
    {
        public ResourcesNotFoundException(string message) : base(message)
        {
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Stream OpenRawResource(int id)
        {
            var file = StandIn.Res.File("drawable", StandIn.Res.Name("Drawable", id)) ?? StandIn.Res.File("raw", StandIn.Res.Name("Raw", id));
            if (file == null)
                throw new ResourcesNotFoundException("Resource ID #0x" + id.ToString("x"));
            return System.IO.File.OpenRead(file);
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Android.Graphics.Drawables.Drawable.FromResource(id);

        public Android.Graphics.Color GetColor(int id)
        {
            var value = StandIn.Res.Value("color", StandIn.Res.Name("Color", id));
            if (value == null)
                throw new ResourcesNotFoundException("Resource ID #0x" + id.ToString("x"));
            return Android.Graphics.Color.ParseColor(value);
        }

        public class Theme : Java.Lang.Object
        {
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values; Android reports the device's own density and width.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        Lollipop = 21,
        P = 28
    }

    public static class Build
    {
        public static string Device => "standin";
        public static string Model => "Optimize device stand-in";

        public static class VERSION
        {
            /// <summary>
            /// This is a fixed API level, so any version check in the app takes the Pie branch.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value) => values[key] = value;

        public void PutInt(string key, int value) => values[key] = value;

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>
    /// Runs OnPreExecute on the calling (UI) thread, DoInBackground on the thread pool and
    /// OnPostExecute back on the UI thread.
    /// </summary>
    public abstract class AsyncTask : Java.Lang.Object
    {
        public static readonly Java.Util.Concurrent.IExecutor ThreadPoolExecutor = new Java.Util.Concurrent.PoolExecutor();

        protected virtual void OnPreExecute()
        {
        }

        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);

        protected virtual void OnPostExecute(Java.Lang.Object result)
        {
        }

        public AsyncTask Execute(params Java.Lang.Object[] @params) => ExecuteOnExecutor(ThreadPoolExecutor, @params);

        /// <summary>
        /// The executor is ignored, and every task goes to Task.Run, so tasks run at the same time.
        /// Android's Execute runs tasks one at a time on its serial executor. Running the same task
        /// twice also runs it again here, where Android throws IllegalStateException.
        /// </summary>
        public AsyncTask ExecuteOnExecutor(Java.Util.Concurrent.IExecutor executor, params Java.Lang.Object[] @params)
        {
            OnPreExecute();
            var looper = Looper.Main;
            looper.OperationStarted();
            Task.Run(() =>
            {
                try
                {
                    var result = DoInBackground(@params);
                    looper.Post(() => OnPostExecute(result));
                }
                finally
                {
                    looper.OperationCompleted();
                }
            });
            return this;
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
    }

    sealed class PoolExecutor : Java.Lang.Object, IExecutor
    {
    }
}
