/*
 * Splash entry screen that shows a looping GIF loader and fills shared App state with network
 * status, app version and device details. It registers an application-wide connectivity receiver
 * whose event reruns the online check and, when online, has the main view model process offline
 * time entries for the stored user. OnResume starts a background task on each resume. Every
 * lifecycle method catches all exceptions and logs them through the Global application object
 * instead of rethrowing.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using ZenneTia.TordaBex.Optimize.Shared;
using ZenneTia.TordaBex.Optimize.Shared.ViewModel;
using Android.Content;
using System;
using Android.Graphics;
using System.Text;
using Android.Content.PM;
using Android.Net;
using Android.Media;
using Com.Example.Gifanimationdrawable;
using Android.Telephony;
using System.Security.Cryptography;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Portrait only, and screen size and orientation changes are declared as handled, so rotation
    /// does not recreate the activity and rerun the receiver registration in OnCreate.
    /// </summary>
    [Activity(Label = "Optimize", MainLauncher = true, Theme = "@style/Theme.Splash.Main", ConfigurationChanges = (Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation),ScreenOrientation =ScreenOrientation.Portrait)]
    public class SplashActivity : MyBaseActivity
    {
        /// <summary>
        /// Static so it can be reached without an instance; OnCreate replaces it and OnDestroy sets
        /// it back to null.
        /// </summary>
        public static GifAnimationDrawable loader_anim;
        /// <summary>
        /// Static so it outlives each splash instance, letting a later OnCreate find the previous
        /// receiver and unregister it.
        /// </summary>
        static NetworkStatusBroadcastReceiver networkStatusBroadcastReceiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Window features must be requested before SetContentView adds content, or Android
                // throws.
                RequestWindowFeature(WindowFeatures.NoTitle);
                this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                SetContentView(Resource.Layout.activity_splash);

                App.currentPage = "Splash";

                // Registered on the application context, not this activity, so the receiver
                // outlives the splash screen and keeps syncing offline entries after it is gone;
                // the one an earlier splash registered is unregistered first, so one stays.
                if (networkStatusBroadcastReceiver != null)
                    Application.Context.UnregisterReceiver(networkStatusBroadcastReceiver);
                networkStatusBroadcastReceiver = new NetworkStatusBroadcastReceiver();
                networkStatusBroadcastReceiver.ConnectionStatusChanged += OnNetworkStatusChanged;
                Application.Context.RegisterReceiver(networkStatusBroadcastReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));


                // Sets the initial status directly, so App.NetworkStatus has a value before any
                // connectivity broadcast arrives.
                if (IsOnline()) App.NetworkStatus = true;
                else App.NetworkStatus = false;

                ImageView imageView = FindViewById<ImageView>(Resource.Id.imageView_splash);
                loader_anim = new GifAnimationDrawable(this.Resources.OpenRawResource(Resource.Drawable.Loading_Animation));
                imageView.SetImageDrawable(loader_anim);

                // Flags 0 asks for no extra package data. With a version code of 12 and a version
                // name of "1.4", the label reads "Version: 12 (1.4)".
                PackageInfo info = this.PackageManager.GetPackageInfo(this.PackageName, 0);
                App.App_Version = info.VersionCode.ToString();
                App.App_Build_Version = info.VersionName.ToString();
                StringBuilder _appversion = new StringBuilder();
                _appversion.Append("Version: ");
                _appversion.Append(App.App_Version);
                _appversion.Append(" (");
                _appversion.Append(App.App_Build_Version);
                _appversion.Append(")");
                TextView appversion = FindViewById<TextView>(Resource.Id.appversion);
                appversion.Text = _appversion.ToString();
                // Built only when empty, so the "device / SDK level / model" text is composed at
                // most once while it stays filled.
                if (string.IsNullOrEmpty(App.device_detail.ToString()))
                {
                    App.device_detail = new StringBuilder();
                    App.device_detail.Append(Build.Device.ToString());
                    App.device_detail.Append(" / ");
                    App.device_detail.Append(Build.VERSION.SdkInt.ToString());
                    App.device_detail.Append(" / ");
                    App.device_detail.Append(Build.Model.ToString());
                }

                TelephonyManager telephonyManager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                // Stores the telephony device id as App.deviceUUID.
                App.deviceUUID = telephonyManager.DeviceId;
            }
            catch (Exception ex)
            {
                // Any exception above skips the remaining steps of OnCreate, for example leaving
                // the version label unset.
                Global global_app = (Global)this.ApplicationContext;
                global_app.LogException(ex, "OnCreate");
            }
        }

        /// <summary>
        /// Ignores the event arguments and checks connectivity again on each broadcast.
        /// </summary>
        public void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsOnline())
                {
                    ZenneTia.TordaBex.Optimize.Shared.App.NetworkStatus = true;
                    ViewModelLocator Locator = App.Locator;
                    MainViewModel vm = Locator.Main;
                    // RecordId and UserName come from Global's user_details and default to empty
                    // strings when they were never stored.
                    vm.OperationsForOfflineTimeEntries(((Global)Android.App.Application.Context).user_details.GetString("RecordId", ""), ((Global)Android.App.Application.Context).user_details.GetString("UserName", ""));
                }
                else
                {
                    ZenneTia.TordaBex.Optimize.Shared.App.NetworkStatus = false;
                }
            }
            catch (Exception ex)
            {
                Global global_app = (Global)(this.ApplicationContext);
                global_app.LogException(ex, "OnNetworkStatusChanged");
            }
        }

        /// <summary>
        /// Returns true only when an active network exists and reports itself connected. A null
        /// active network or any exception, which is logged, counts as offline.
        /// </summary>
        public bool IsOnline()
        {
            try
            {
                var cm = (ConnectivityManager)this.GetSystemService(Context.ConnectivityService);
                return cm.ActiveNetworkInfo != null &&
                       cm.ActiveNetworkInfo.IsConnected;
            }
            catch (Exception ex)
            {
                Global global_app = (Global)this.ApplicationContext;
                global_app.LogException(ex, "IsOnline");
                return false;
            }

        }

        protected override void OnStart()
        {
            try
            {
                base.OnStart();
            }
            catch (Exception ex)
            {
                Global global_app = (Global)this.ApplicationContext;
                global_app.LogException(ex, "OnStart");
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // A new task is created on each resume because an AsyncTask instance can be
                // executed only once.
                LoadAnimationAsync loadAnimation = new LoadAnimationAsync();
                // From Honeycomb on, Execute runs tasks one at a time, so the thread pool executor
                // is used to let this task run alongside other tasks. Older versions fall back to
                // Execute.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
                    loadAnimation.ExecuteOnExecutor(AsyncTask.ThreadPoolExecutor);
                else
                    loadAnimation.Execute();
            }
            catch (Exception ex)
            {
                Global global_app = (Global)this.ApplicationContext;
                global_app.LogException(ex, "OnResume");
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                // Drops the static drawable reference once this activity is destroyed. The
                // receiver is not unregistered here, so it keeps listening.
                loader_anim = null;
            }
            catch (Exception ex)
            {
                Global global_app = (Global)this.ApplicationContext;
                global_app.LogException(ex, "OnDestroy");
            }
        }
    }
}
