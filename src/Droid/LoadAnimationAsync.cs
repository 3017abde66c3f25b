/*
 * Runs the splash-screen start-up. Before the background work it waits one second and starts the
 * splash loader animation. In the background it restores a signed-in user from the user details
 * stored on the Global application object, and afterwards it opens either the home screen or the
 * login screen. The choice hinges on App.UserDetails, which DoInBackground sets to a filled
 * LoginResult or to null and OnPostExecute then reads. The two methods therefore depend on
 * AsyncTask running them in that order.
 */
using System;
using System.Text;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class LoadAnimationAsync : AsyncTask
    {
        protected override void OnPreExecute()
        {
            try
            {
                base.OnPreExecute();

                // Blocks the UI thread, where OnPreExecute runs, for one second before the loader
                // animation starts.
                System.Threading.Thread.Sleep(1000);
                SplashActivity.loader_anim.Run();
            }
            catch (System.Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnPreExecute");
            }
        }

        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
        {
            try
            {
                // With no stored details object at all, the user is treated as signed out, and
                // that path sleeps four seconds before returning.
                if(((Global)Android.App.Application.Context).user_details != null)
                {
                    // Both RecordId and UserName must be non-empty to restore a session; if either
                    // is missing, the "" default leaves the user signed out.
                    if (string.IsNullOrEmpty(((Global)Android.App.Application.Context).user_details.GetString("RecordId", "")) || string.IsNullOrEmpty(((Global)Android.App.Application.Context).user_details.GetString("UserName", "")))
                    {
                        App.UserDetails = null;
                    }
                    else
                    {
                        App.UserDetails = new LoginResult();                        
                        App.UserDetails.User = new ZenneTia.TordaBex.Optimize.Shared.UserDetails();                        
                        App.UserDetails.User.Password = ((Global)Android.App.Application.Context).user_details.GetString("Password", "");
                        // int.Parse throws FormatException on an empty value, for example when
                        // ProfileRecordID was never stored. The catch then logs it, but
                        // App.UserDetails already holds the new LoginResult, so OnPostExecute
                        // still opens the home screen with the later fields unset.
                        App.UserDetails.User.RecordId = int.Parse(((Global)Android.App.Application.Context).user_details.GetString("RecordId", ""));
                        App.UserDetails.User.ProfileRecordID = int.Parse(((Global)Android.App.Application.Context).user_details.GetString("ProfileRecordID", ""));
                        App.UserDetails.User.UserName = ((Global)Android.App.Application.Context).user_details.GetString("UserName", "");
                        App.UserDetails.User.FirstName = ((Global)Android.App.Application.Context).user_details.GetString("FirstName", "");
                        App.UserDetails.User.LastName = ((Global)Android.App.Application.Context).user_details.GetString("LastName", "");
                        App.UserDetails.User.Name = ((Global)Android.App.Application.Context).user_details.GetString("Name", "");
                        App.UserDetails.User.Email = ((Global)Android.App.Application.Context).user_details.GetString("Email", "");
                        App.UserDetails.User.Mobile = ((Global)Android.App.Application.Context).user_details.GetString("Mobile", "");
                        App.UserDetails.User.PasswordExpirationDate = ((Global)Android.App.Application.Context).user_details.GetString("PasswordExpiry", "");
                        App.UserDetails.User.ProfileUrl = ((Global)Android.App.Application.Context).user_details.GetString("ProfileUrl", "");
                        // The stored push token and last-use date are restored into their static
                        // holders together with the user.
                        MyFirebaseIIDService.DeviceToken = ((Global)Android.App.Application.Context).user_details.GetString("tokenString", "");
                        App.LastOptimizeUseDate = ((Global)Android.App.Application.Context).user_details.GetString("LastOptimizeUseDate", "");

                        // Common tables are downloaded on this background thread, and only for a
                        // restored user, before the home screen opens.
                        GenericMethods.DownloadCommonTables();                        
                    }
                }
                else
                {
                    App.UserDetails = null;
                    System.Threading.Thread.Sleep(4000);
                }

                return null;
            }
            catch (System.Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "DoInBackground");
                return null;
            }
        }

        protected override void OnPostExecute(Java.Lang.Object result)
        {
            try
            {
                base.OnPostExecute(result);

                //check for login
                if (App.UserDetails != null)
                {                  
                    // Marks the home screen as reached from a restored session, not from the login
                    // screen.
                    HomeActivity.boolIsFromLogin = false;
                    App.activity.StartActivity(new Intent(App.activity, typeof(HomeActivity)));
                    // Finish removes the splash activity from the back stack after either screen
                    // has been started.
                    App.activity.Finish();
                }
                else
                {
                    App.activity.StartActivity(new Intent(App.activity, typeof(LoginActivity)));
                    App.activity.Finish();
                }
            }
            catch (System.Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnPostExecute");
            }
        }
    }
}
