/*
 * Signs a user in. The UI thread checks connectivity, non-blank fields and email format, then a
 * background task calls the validateUser endpoint with the credentials, and a continuation
 * finishes the work on the UI thread. A successful reply fills App.UserDetails, downloads the
 * common and user-specific tables, saves the user's fields to the user_details preferences, sets
 * HomeActivity.boolIsFromLogin and replaces this task's activities with HomeActivity. The
 * loginResponse field carries the reply from the background task to the continuation. A touch
 * listener on the password box switches its input type and eye icon when the right-hand drawable
 * is tapped.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using RestSharp;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// StateHidden keeps the soft keyboard closed when the screen opens.
    /// </summary>
    [Activity(Label = "Optimize", WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : MyBaseActivity, View.IOnTouchListener
    {
        private EditText passwordEditText, emailEditText;
        /// <summary>
        /// The background task writes this and its continuation reads it.
        /// </summary>
        private APIResponseModel loginResponse;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                RequestWindowFeature(WindowFeatures.NoTitle);
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                SetContentView(Resource.Layout.activity_login);

                App.currentPage = "Login";

                emailEditText = FindViewById<EditText>(Resource.Id.login_email);
                passwordEditText = FindViewById<EditText>(Resource.Id.login_password);
                // ContentDescription holds the state of the visibility toggle, "Normal" or
                // "Selected", which OnTouch reads and flips.
                passwordEditText.ContentDescription = "Normal";
                passwordEditText.SetOnTouchListener(this);

                var btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
                btnLogin.Click += LoginButton_Click;
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnCreate");
            }
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Both inputs are trimmed before validation, so leading or trailing spaces in the
                // password are not sent.
                string uName = (emailEditText.Text).Trim();
                string uPwd = (passwordEditText.Text).Trim();

                // The checks run in order: network, then non-blank user name and password, then
                // email format. The first check that fails shows its toast, and no request is
                // sent.
                if (App.NetworkStatus)
                {
                    if (!string.IsNullOrWhiteSpace(uName) && !string.IsNullOrWhiteSpace(uPwd))
                    {
                        if (GenericMethods.CheckIsValidEmail(uName))
                        {
                            (ApplicationContext as Global).ShowHideProgress(true);

                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    // A device token saved earlier in preferences under
                                    // tokenString takes priority over the in-memory one.
                                    if (!string.IsNullOrEmpty((Android.App.Application.Context as Global).user_details.GetString("tokenString", "")))
                                    {
                                        MyFirebaseIIDService.DeviceToken = (Android.App.Application.Context as Global).user_details.GetString("tokenString", "");
                                    }

                                    // When neither place has a token, one is built from a fixed
                                    // prefix and the user name and then saved, so later logins on
                                    // this device reuse it.
                                    if (string.IsNullOrEmpty(MyFirebaseIIDService.DeviceToken))
                                    {
                                        MyFirebaseIIDService.DeviceToken = string.Format("123456789_" + uName);
                                        (ApplicationContext as Global).user_details.Edit().PutString("tokenString", MyFirebaseIIDService.DeviceToken).Commit();
                                    }


									// The request URL is the base API URL constant followed by
									// validateUser, the device token and a fixed DeviceType of
									// gcm.
									StringBuilder sbURI = new StringBuilder();
                                    sbURI.Append(Constants.Trirriga_API_URL);
                                    sbURI.Append("validateUser");
                                    // The user name and password go in the Basic authorization header only.
                                    sbURI.Append("&DeviceToken=");
                                    sbURI.Append(MyFirebaseIIDService.DeviceToken);
                                    sbURI.Append("&DeviceType=gcm");

                                    // A GET request carries the trimmed credentials for
                                    // authorization. When the reply has Data, it holds the user as
                                    // JSON.
                                    loginResponse = GenericMethods.PostResponseToServer(sbURI.ToString(), null, OptimizeEnums.HttpVerb.GET, true, uName, uPwd);

                                    if (loginResponse != null && loginResponse.Data!=null)
                                    {
                                        // App.UserDetails is set whenever Data comes back, even
                                        // when Status is not Success, and both table downloads
                                        // follow right away.
                                        var user = JsonConvert.DeserializeObject<UserDetails>(loginResponse.Data);
                                        App.UserDetails = new LoginResult { User = user };
                                        GenericMethods.DownloadCommonTables();
                                        GenericMethods.DownloadUserSpecificTables();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here hides the progress indicator on the UI
                                    // thread; the continuation still runs afterwards.
                                    RunOnUiThread(() =>
                                    {
                                        (ApplicationContext as Global).ShowHideProgress(false);
                                    });
                                    (ApplicationContext as Global).LogException(ex, "LoginButton_Click Inner 11");
                                }
                            }).ContinueWith(t =>
                            {
                                try
                                {
                                    // The continuation runs on the UI context captured when the
                                    // button was clicked, so it can start activities and show
                                    // toasts. Only a loaded user with a reply Status of "Success"
                                    // is signed in; otherwise the server's ErrorMessage is shown
                                    // as a toast.
                                    if (App.UserDetails != null)
                                    {
                                        if (loginResponse.Status == "Success")
                                        {
                                            // The password is kept on the user object and saved to
                                            // preferences together with the record and profile
                                            // ids, each in its own committed edit.
                                            App.UserDetails.User.Password = uPwd;

                                            (ApplicationContext as Global).user_details.Edit().PutString("Password", App.UserDetails.User.Password).Commit();
                                            (ApplicationContext as Global).user_details.Edit().PutString("RecordId", App.UserDetails.User.RecordId.ToString()).Commit();
                                            (ApplicationContext as Global).user_details.Edit().PutString("ProfileRecordID", App.UserDetails.User.ProfileRecordID.ToString()).Commit();

                                            // Optional text fields are written only when they are
                                            // not blank, so a blank value leaves in place whatever
                                            // that key held from an earlier login.
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.UserName))
                                                (ApplicationContext as Global).user_details.Edit().PutString("UserName", App.UserDetails.User.UserName).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.FirstName))
                                                (ApplicationContext as Global).user_details.Edit().PutString("FirstName", App.UserDetails.User.FirstName).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.LastName))
                                                (ApplicationContext as Global).user_details.Edit().PutString("LastName", App.UserDetails.User.LastName).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.Name))
                                                (ApplicationContext as Global).user_details.Edit().PutString("Name", App.UserDetails.User.Name).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.Email))
                                                (ApplicationContext as Global).user_details.Edit().PutString("Email", App.UserDetails.User.Email).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.Mobile))
                                                (ApplicationContext as Global).user_details.Edit().PutString("Mobile", App.UserDetails.User.Mobile).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.PasswordExpirationDate))
                                                (ApplicationContext as Global).user_details.Edit().PutString("PasswordExpiry", App.UserDetails.User.PasswordExpirationDate).Commit();
                                            if (!string.IsNullOrWhiteSpace(App.UserDetails.User.ProfileUrl))
                                                (ApplicationContext as Global).user_details.Edit().PutString("ProfileUrl", App.UserDetails.User.ProfileUrl).Commit();

                                            (ApplicationContext as Global).user_details.Edit().PutString("tokenString", MyFirebaseIIDService.DeviceToken).Commit();

                                            // The UTC time is formatted with the invariant
                                            // culture, so the saved text has the same form
                                            // whatever the device locale.
                                            App.LastOptimizeUseDate = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                            (ApplicationContext as Global).user_details.Edit().PutString("LastOptimizeUseDate", App.LastOptimizeUseDate).Commit();


                                            // The flag must be set before StartActivity so
                                            // HomeActivity.OnCreate sees it and fetches its lookup
                                            // lists. FinishAffinity then finishes this activity
                                            // and any below it in the task, so Back from home does
                                            // not return here.
                                            HomeActivity.boolIsFromLogin = true;
                                            StartActivity(new Intent(this, typeof(HomeActivity)));
                                            FinishAffinity();
                                        }
                                        else
                                        {
                                            (ApplicationContext as Global).ShowToastMessageHere(loginResponse.ErrorMessage, false);
                                        }
                                    }
                                    else
                                    {
                                        (ApplicationContext as Global).ShowToastMessageHere(loginResponse.ErrorMessage, false);
                                    }
                                    (ApplicationContext as Global).ShowHideProgress(false);
                                }
                                catch (Exception ex)
                                {
                                    (ApplicationContext as Global).ShowHideProgress(false);

                                    (ApplicationContext as Global).LogException(ex, "LoginButton_Click Inner 22");
                                }
                            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            (ApplicationContext as Global).ShowToastMessageHere("Please enter a valid email address!", true);
                        }
                    }
                    else
                    {
                        (ApplicationContext as Global).ShowToastMessageHere("Please enter valid username and password!", true);
                    }
                }
                else
                {
                    (ApplicationContext as Global).ShowToastMessageHere("Please check your internet connection!", true);
                }
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).ShowHideProgress(false);

                (ApplicationContext as Global).LogException(ex, "LoginButton_Click");
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            try
            {
                // GetCompoundDrawables returns the left, top, right and bottom drawables, so index
                // 2 is the eye icon at the right end.
                var DRAWABLE_RIGHT = 2;

                if (e.Action == MotionEventActions.Up)
                {
                    // A touch counts only when the finger is lifted over the icon: with Right at
                    // 1000 and an icon 64 wide, RawX must be at least 936. If no right drawable is
                    // set, its entry is null, the exception is caught, and the touch is not
                    // consumed.
                    if (e.RawX >= (passwordEditText.Right - passwordEditText.GetCompoundDrawables()[DRAWABLE_RIGHT].Bounds.Width()))
                    {
                        // From "Normal", the input type becomes TextVariationPassword alone and
                        // the VisibilityTrue icon is shown. From "Selected", it goes back to
                        // ClassText with TextVariationPassword and the VisibilityFalse icon.
                        if (passwordEditText.ContentDescription == "Normal")
                        {
                            passwordEditText.InputType = InputTypes.TextVariationPassword;
                            passwordEditText.ContentDescription = "Selected";
                            passwordEditText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.VisibilityTrue, 0);
                        }
                        else
                        {
                            passwordEditText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                            passwordEditText.ContentDescription = "Normal";
                            passwordEditText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.VisibilityFalse, 0);
                        }
                        // Returning true consumes the tap on the icon; any other touch returns
                        // false, so the EditText still handles focus and typing.
                        return true;
                    }
                    return false;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                (ApplicationContext as Global).LogException(ex, "OnTouch");
                return false;
            }
        }
    }
}
