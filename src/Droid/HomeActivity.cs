/*
 * Builds the home screen as a ViewPager of fragments joined to a tab strip, with the toolbar title
 * following the selected page. On the first creation after a login, OnCreate fills three shared
 * lookup lists in App from the API when they are empty, guided by the static boolIsFromLogin flag
 * that LoginActivity sets. Each OnResume runs the offline time entry operations and then, on a
 * background task, refreshes the due-entry count, posts it to QuickLinksFragment's static badge
 * views and checks the session for this device token. Selecting the second page syncs time entries
 * and then rebuilds the dashboard KPI data on the UI thread.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using com.refractored;
using RestSharp;
using ZenneTia.TordaBex.Optimize.Shared;
using GalaSoft.MvvmLight.Ioc;

namespace ZenneTia.TordaBex.Optimize.Droid
{


    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges stops Android from recreating the
    /// activity on those changes, so OnCreate and its post-login fetch do not rerun; the screen is
    /// also locked to portrait.
    /// </summary>
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HomeActivity : MyHomeActivity, IOnTabReselectedListener, ViewPager.IOnPageChangeListener
    {
        private HomePagerAdapter adapter;
        private ViewPager pager;
        private PagerSlidingTabStrip tabs;
        private TextView profileNameTxtView;
        /// <summary>
        /// LoginActivity sets this to true just before starting this activity; OnCreate reads it
        /// once and then clears it.
        /// </summary>
        public static bool boolIsFromLogin;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.homepage);

                // The badge update in OnResume only runs while currentPage is QuickLinks or
                // Dashboard.
                App.currentPage = "QuickLinks";

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                adapter = new HomePagerAdapter(SupportFragmentManager);
                pager = FindViewById<ViewPager>(Resource.Id.homepager);
                tabs = FindViewById<PagerSlidingTabStrip>(Resource.Id.tabs);
                pager.Adapter = adapter;
                tabs.SetViewPager(pager);
                // Converts 4 dp to pixels for the gap between pages; at a density of 2.625 that is
                // 10.5, which the cast truncates to 10.
                var pageMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Resources.DisplayMetrics);
                pager.PageMargin = pageMargin;
                pager.CurrentItem = 0;
                tabs.OnTabReselectedListener = this;
                tabs.OnPageChangeListener = this;

                #region Notification Bar colour

                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

                #endregion

                Title = "Home";

                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(false);

                // Each list is fetched only when it is null or empty and only right after a login;
                // the calls run synchronously on the UI thread, with a new OptimizeAPIService
                // created and disposed for each.
                if (App.GroupTaskList == null || App.GroupTaskList.Count == 0)
                {
                    if (boolIsFromLogin)
                    {
                        using (OptimizeAPIService objAPIService = new OptimizeAPIService())
                            App.GroupTaskList = objAPIService.GetSyncGroupTask();
                    }
                }
                if (App.TaskTypeList == null || App.TaskTypeList.Count == 0)
                {
                    if (boolIsFromLogin)
                    {
                        using (OptimizeAPIService objAPIService = new OptimizeAPIService())
                            App.TaskTypeList = objAPIService.GetSyncGroupTaskType();
                    }
                }
               if (App.CommonProjectList == null || App.CommonProjectList.Count == 0)
                {
                    if (boolIsFromLogin)
                    {
                        using (OptimizeAPIService objAPIService = new OptimizeAPIService())
                            App.CommonProjectList = objAPIService.GetSyncCommonProjects();
                    }
                }
                // Clearing the flag here, and again in the catch, keeps any later OnCreate from
                // fetching again even if a list is still empty.
                boolIsFromLogin = false;

                ME.Leolin.Shortcutbadger.ShortcutBadger.RemoveCount(this);
            }
            catch (Exception ex)
            {
                boolIsFromLogin = false;
                (ApplicationContext as Global).LogException(ex, "OnCreate");
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                App.currentPage = "QuickLinks";

                // The offline time entry operations run only when online and a user is loaded,
                // keyed by the user's record id and user name.
                if (App.NetworkStatus && App.UserDetails!=null)
                    App.Locator.Main.OperationsForOfflineTimeEntries(App.UserDetails.User.RecordId.ToString(), App.UserDetails.User.UserName);


                // The network work runs on a thread-pool task; any exception inside it is logged
                // as "OnResume Inner 22" and ends the task, skipping the badge update and the
                // session check.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (OptimizeAPIService objAPIService = new OptimizeAPIService())
                        {
                            App.DueEntryCount = new DueTimeEntryCount();

                            DueTimeEntryCount objDueEntryCount;

                            if (App.NetworkStatus)
                            {
                                // The server sends the count as text in Data: "3" parses to 3,
                                // while empty or non-numeric text makes int.Parse throw. The
                                // parsed value is also saved to preferences as a string.
                                objDueEntryCount = objAPIService.GetDueTimeEntryCount();
                                App.UserDetails.User.DueTimeEntryCount = int.Parse(objDueEntryCount.Data);
                                (ApplicationContext as Global).user_details.Edit().PutString("DueTimeEntryCount", App.UserDetails.User.DueTimeEntryCount.ToString()).Commit();
                            }

                            // The update is posted through App.activity and not awaited, so the
                            // session check below may run before or after the badge changes. When
                            // offline, the badge shows the count already on the user object from
                            // an earlier refresh.
                            App.activity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    // IsFinishing refers to this activity. The badge views are
                                    // static fields on QuickLinksFragment, so they are checked for
                                    // null before use.
                                    if (!IsFinishing)
                                    {
                                        if ((App.currentPage == "QuickLinks" || App.currentPage == "Dashboard") && QuickLinksFragment.dueCountLayout != null)
                                        {
                                            // A count of 0 hides the badge with Invisible, which
                                            // keeps its space in the layout; a count of 5 shows
                                            // the badge with the text "5".
                                            if (App.DueEntryCount == null || App.UserDetails.User.DueTimeEntryCount == 0)
                                            {
                                                QuickLinksFragment.dueCountLayout.Visibility = ViewStates.Invisible;
                                            }
                                            else
                                            {
                                                QuickLinksFragment.dueCountLayout.Visibility = ViewStates.Visible;
                                                QuickLinksFragment.dueCountTextView.Text = App.UserDetails.User.DueTimeEntryCount.ToString();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    (ApplicationContext as Global).LogException(ex, "OnResume Inner 11");
                                }
                            });

                            if (App.NetworkStatus)
                            {
                                // Only the literal reply "Error" raises the alert, and only if
                                // NetworkStatus is still true after the call returns; any other
                                // reply is ignored.
                                string checkSessionResult = objAPIService.CheckUserSession(MyFirebaseIIDService.DeviceToken);
                                if (checkSessionResult == "Error" && App.NetworkStatus)
                                {
                                    (ApplicationContext as Global).ShowAlertDialog("Session terminated, Profile is active on another device.", true);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        (ApplicationContext as Global).LogException(ex, "OnResume Inner 22");
                    }
                }).ContinueWith(t =>
                {

                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnResume");
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnDestroy");
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            try
            {
                base.OnRestoreInstanceState(savedInstanceState);
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnRestoreInstanceState");
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                base.OnBackPressed();
                Finish();
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnBackPressed");
            }
        }

        public void OnTabReselected(int position)
        {

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The profile menu item uses a custom action view; its TextView shows the user's
                // initials and opens MyProfileActivity when tapped.
                MenuInflater.Inflate(Resource.Menu.action_menu, menu);
                View view = menu.FindItem(Resource.Id.profileMenuAction).ActionView;
                profileNameTxtView = view.FindViewById<TextView>(Resource.Id.nav_header_user_name);
                GetUserInitials();
                profileNameTxtView.Click += ProfileNameTxtView_Click;

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnCreateOptionsMenu");
                // Returning false means the options menu is not shown.
                return false;
            }
        }

        private void ProfileNameTxtView_Click(object sender, EventArgs e)
        {
            try
            {
                StartActivity(new Android.Content.Intent(this, typeof(MyProfileActivity)));
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "ProfileNameTxtView_Click");
            }
        }

        public void GetUserInitials()
        {
            try
            {
                // Each match is a word's first letter, the rest of its letters and at most one
                // following space, and it is replaced by that first letter alone. For example,
                // "Alpha-Beta Gamma" becomes "A-BG" because the hyphen belongs to no match.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\b[a-zA-Z])[a-zA-Z]* ?");

                // A null Name makes Replace throw; the exception is logged and the text view keeps
                // its old text.
                string result = regex.Replace(App.UserDetails.User.Name, "$1");

                profileNameTxtView.Text = result;
                
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "GetUserInitials");
            }
        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageSelected(int position)
        {
            try
            {
                // Page index 1 is the dashboard; every other index restores the Home title.
                if (position == 1)
                {
					Title = "Dashboard";                    

                    // Deleted entries are fetched before the time entry sync. The continuation is
                    // scheduled on the UI context captured here, because the pager calls this
                    // method on the UI thread.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            using (OptimizeAPIService objAPIService = new OptimizeAPIService())
                            {
                                objAPIService.GetDeletedTimeEntries();
                                App.TimeEntryList = objAPIService.GetSyncTimeEntry();
                            }
                        }
                        catch (Exception ex)
                        {
                            (ApplicationContext as Global).LogException(ex, "OnPageSelected 11");
                        }
                    })
                    .ContinueWith(t =>
                    {
                        try
                        {
                            if (!IsFinishing)
                            {
                                // This also runs when the sync failed, because that failure is
                                // caught inside the task. The chart is rebuilt from the locally
                                // held data for the spinner type selected in the dashboard view
                                // model, and a null ChartData leaves KPIChartDataList null.
                                App.Locator.DashboardVM.GetKPIChartDataLocally.Execute(App.Locator.DashboardVM.SelectedSpinnerType);
                                App.KPIChartDataList = App.Locator.DashboardVM.ChartData?.ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            (ApplicationContext as Global).LogException(ex, "OnPageSelected 22");
                        }
                    }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                    Title = "Home";
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnPageSelected");
            }
        }
    }
}
