// Stand-in of Android.App: the Application, the Activity life cycle (driven by the device), services,
// dialogs (Dialog, AlertDialog, ProgressDialog, DatePickerDialog, DialogFragment), notifications and
// the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; private set; }

        public Application()
        {
            Context = this;
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Service : ContextWrapper
    {
    }

    /// <summary>An activity; the device creates it and calls its life-cycle methods in Android's order.</summary>
    public class Activity : ContextWrapper
    {
        internal ViewGroup content;
        internal bool Stopped, Shown;
        internal Menu menu;
        internal bool menuCreated;
        string title;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        internal bool Resumed { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager => new FragmentManager(this);

        public string Title
        {
            get => title ?? (GetType().GetCustomAttributes(typeof(ActivityAttribute), false).FirstOrDefault() as ActivityAttribute)?.Label;
            set => title = value;
        }

        internal ViewGroup ContentRoot => content;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// The feature is ignored and true is returned; Android applies the feature and throws if
        /// it is requested after content has been set.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures feature) => true;

        public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));

        public virtual void SetContentView(View view)
        {
            content = new FrameLayout(this);
            content.AddView(view);
        }

        public View FindViewById(int id) => content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.Main.IsCurrentThread)
                action();
            else
                Looper.Main.Post(action);
        }

        public override void StartActivity(Intent intent) => Device.Current.StartActivity(intent, this, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(intent, this, requestCode);

        public void Finish() => Device.Current.Finish(this);

        public void FinishAffinity() => Device.Current.FinishAffinity(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Activity;

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }
    }

    public class DialogFragment : Java.Lang.Object
    {
        public Activity Activity { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// The tag is ignored and the fragment is never recorded in the manager; Android adds the
        /// fragment under that tag through a fragment transaction.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            Looper.Main.Post(() =>
            {
                OnCreateDialog(null)?.Show();
            });
        }

    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>A window over the activity; the device lists it and its views while it shows.</summary>
    public class Dialog : Java.Lang.Object
    {
        internal FrameLayout content;

        public Dialog(Context context)
        {
            Context = context;
            content = new FrameLayout(context);
        }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        internal string DialogTitle { get; set; }

        public void SetContentView(int layoutResId) => SetContentView(new LayoutInflater(Context).Inflate(layoutResId, null));

        public void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view);
        }

        public View FindViewById(int id) => content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)content.FindViewById(id);

        public void SetTitle(string title) => DialogTitle = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// This stub ignores the flag, so touches outside never cancel the dialog; Android cancels
        /// a dialog touched outside when this is true.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Device.Current.ShowDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Device.Current.DismissDialog(this);
        }

        /// <summary>The back key: a cancelable dialog goes away.</summary>
        internal virtual bool Back()
        {
            if (Cancelable)
                Dismiss();
            return true;
        }

        internal virtual void Describe(Screen screen)
        {
            screen.Line(0, "dialog" + (string.IsNullOrEmpty(DialogTitle) ? "" : " \"" + DialogTitle + "\""));
            screen.Views(content, 1);
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ThemeHoloLight = 3;
        internal string Message;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;

        internal AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>Presses the button or item with that text; Android dismisses the dialog.</summary>
        internal bool Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button.Text != null)
            {
                Dismiss();
                button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
                return true;
            }
            int index = Items == null ? -1 : Array.FindIndex(Items, i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return false;
            Dismiss();
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(index));
            return true;
        }

        internal override void Describe(Screen screen)
        {
            screen.Line(0, "alert" + (string.IsNullOrEmpty(DialogTitle) ? "" : " \"" + DialogTitle + "\"") + (Message == null ? "" : " \"" + Message + "\""));
            if (Items != null)
                foreach (var item in Items)
                    screen.Line(1, "item \"" + item + "\"");
            if (content.ChildCount > 0)
                screen.Views(content, 1);
            if (Buttons.Count > 0)
                screen.Line(1, "buttons: " + string.Join(" | ", Buttons.Select(b => "[" + b.Text + "]")));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme is ignored in this stub; Android styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.ItemsHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);

            Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.RemoveAll(b => b.Which == which);
                dialog.Buttons.Add((text, which, handler));
                return this;
            }

            /// <summary>
            /// Each call returns the same dialog that the builder has been filling. Android's
            /// Create makes a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// The style is ignored in this stub; Android switches between a spinner and a horizontal
        /// bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public void SetMessage(string message) => Message = message;

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Message = message, DialogTitle = title };
            dialog.SetCancelable(false);
            dialog.Show();
            return dialog;
        }

        internal override void Describe(Screen screen) => screen.Line(0, "progress \"" + Message + "\"");
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;

        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
        }

        public DatePicker DatePicker { get; }

        /// <summary>The user chooses a date and presses OK; the picker keeps to MinDate and MaxDate.</summary>
        internal bool Choose(DateTime date)
        {
            if (!DatePicker.Allows(date))
                return false;
            DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
            Dismiss();
            listener?.OnDateSet(DatePicker, date.Year, date.Month - 1, date.Day);
            return true;
        }

        internal override void Describe(Screen screen)
        {
            screen.Line(0, "date picker " + DatePicker.Date.ToString("yyyy-MM-dd") + " (from " + DatePicker.Min.ToString("yyyy-MM-dd") + " to " + DatePicker.Max.ToString("yyyy-MM-dd") + ")");
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        internal TimePickerDialog(Context context) : base(context)
        {
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent { get; private set; }

        /// <summary>
        /// The request code and flags are ignored, and each call gives a new PendingIntent. Android
        /// returns a matching existing one, and with UpdateCurrent it replaces that one's extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        public NotificationDefaults Defaults { get; set; }
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            /// <summary>
            /// The icon is ignored in this stub. Android rejects a notification that has no valid
            /// small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification object, so later builder calls change a
            /// notification that was already built. Android builds a new one on each call.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Device.Current.Notify(id, notification);
    }
}
