/*
 * Shows the signed-in user's profile from the shared MyProfileViewModel, lets the user replace the
 * profile picture, and logs out. OnCreate runs the view model's profile command, binds five view
 * model properties to text views, and shows the picture path stored in the user_details
 * preferences. Tapping the picture offers camera or gallery, and OnActivityResult resizes the
 * result and uploads it on a background task. On success it stores and shows the new URL back on
 * the UI thread. Logout also runs on a background task and, on success, resets global state and
 * returns to the login screen. The bindings last until OnDestroy detaches them and cleans up the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// The signed-in user's profile: details, the profile picture (camera or gallery, uploaded over
    /// SFTP) and logout.
    /// </summary>
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MyProfileActivity : MyHomeActivity
    {
        /// <summary>
        /// The request codes tell OnActivityResult which picker answered. PictureSize is the width
        /// and the height passed to LoadAndResizeBitmap before the upload.
        /// </summary>
        const int TakePhotoRequest = 0, GalleryRequest = 1, PictureSize = 400;
        /// <summary>
        /// Each binding made in OnCreate is kept here so that OnDestroy can detach it. The view
        /// model outlives the activity, so an attached binding could keep writing into views of a
        /// destroyed screen.
        /// </summary>
        List<Binding> bindings = new List<Binding>();
        TextView nameText, userNameText, emailText, phoneText, passwordExpiryText;
        ImageView profileImageView;
        /// <summary>
        /// The view model comes from the app-wide locator rather than from this activity, which is
        /// why OnDestroy calls Cleanup on it.
        /// </summary>
        MyProfileViewModel Vm => App.Locator.MyProfileVM;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_my_profile);

                // Set here and again in OnResume, so the app-wide current page names this screen
                // whenever it comes back to the front.
                App.currentPage = Constants.Profile_Page;

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                Title = Constants.Profile_Page;

                nameText = FindViewById<TextView>(Resource.Id.profileNameText);
                userNameText = FindViewById<TextView>(Resource.Id.profileUserNameText);
                emailText = FindViewById<TextView>(Resource.Id.profileEmailText);
                phoneText = FindViewById<TextView>(Resource.Id.profilePhoneText);
                passwordExpiryText = FindViewById<TextView>(Resource.Id.profilePasswordExpiryText);
                profileImageView = FindViewById<ImageView>(Resource.Id.profileImageView);
                profileImageView.Click += ProfileImageView_Click;
                FindViewById<Button>(Resource.Id.logoutButton).Click += LogoutButton_Click;

                // The profile command runs before the bindings are made. Each binding then copies
                // its view model property into its text view and follows later changes.
                Vm.GetMyProfileData.Execute(null);
                bindings.Add(this.SetBinding(() => Vm.FirstName, () => nameText.Text));
                bindings.Add(this.SetBinding(() => Vm.UserName, () => userNameText.Text));
                bindings.Add(this.SetBinding(() => Vm.Email, () => emailText.Text));
                bindings.Add(this.SetBinding(() => Vm.PhoneNumber, () => phoneText.Text));
                bindings.Add(this.SetBinding(() => Vm.PasswordExpirationDate, () => passwordExpiryText.Text));

                // A missing ProfileUrl key gives an empty path, which ShowPicture ignores, so the
                // layout's own image stays in place.
                ShowPicture(((Global)ApplicationContext).user_details.GetString("ProfileUrl", ""));
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnCreate");
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                App.currentPage = Constants.Profile_Page;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnResume");
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                // Detaching stops each binding writing into this activity's views, and clearing
                // the list drops the references before the view model is cleaned up.
                foreach (var binding in bindings)
                    binding.Detach();
                bindings.Clear();
                Vm.Cleanup();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnDestroy");
            }
        }

        /// <summary>
        /// Loads the image only when the path is non-empty and names an existing file. Otherwise
        /// the image view keeps whatever it showed before.
        /// </summary>
        void ShowPicture(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                profileImageView.SetImageURI(Android.Net.Uri.FromFile(new Java.IO.File(path)));
        }

        private void ProfileImageView_Click(object sender, EventArgs e)
        {
            try
            {
                new AlertDialog.Builder(this)
                    .SetItems(new[] { Constants.TAKE_PHOTO, Constants.GALLERY }, (s, args) =>
                    {
                        try
                        {
                            // Item 0 is TAKE_PHOTO. Any other choice opens the gallery picker on
                            // the external images store.
                            if (args.Which == 0)
                            {
                                // The camera writes into a new Profile_<guid>.jpg under a Pictures
                                // folder in the personal folder, and Mkdirs creates that folder
                                // when it is missing. The file is kept in ImageDetails._file so
                                // OnActivityResult can read the path back from there.
                                ImageDetails._dir = new Java.IO.File(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Pictures"));
                                ImageDetails._dir.Mkdirs();
                                ImageDetails._file = new Java.IO.File(ImageDetails._dir, string.Format("Profile_{0}.jpg", Guid.NewGuid()));
                                Intent intent = new Intent(MediaStore.ActionImageCapture);
                                intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(ImageDetails._file));
                                StartActivityForResult(intent, TakePhotoRequest);
                            }
                            else
                                StartActivityForResult(new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri), GalleryRequest);
                        }
                        catch (Exception ex)
                        {
                            ((Global)ApplicationContext).LogException(ex, "ProfileImageView_Click Inner");
                        }
                    })
                    .Show();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "ProfileImageView_Click");
            }
        }

        /// <summary>
        /// The chosen picture is resized, uploaded as PNG on a background task, fetched back and
        /// shown.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled or failed picker returns here, leaving the picture and the stored
                // URL unchanged.
                if (resultCode != Result.Ok)
                    return;
                // A camera result is read from the file chosen before the capture. A gallery
                // result gives its path through the returned intent's data URI.
                string path = requestCode == TakePhotoRequest ? ImageDetails._file.AbsolutePath : data.Data.Path;
                // The picture is resized to PictureSize by PictureSize, kept in
                // ImageDetails.bitmap, and encoded as PNG bytes. Only these bytes cross over to
                // the background task.
                ImageDetails.bitmap = path.LoadAndResizeBitmap(PictureSize, PictureSize);
                byte[] picture;
                using (var stream = new MemoryStream())
                {
                    ImageDetails.bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    picture = stream.ToArray();
                }
                // Stays null when the upload throws, so the continuation treats that the same as a
                // failed response and shows the retry message.
                ProfileSetResponse response = null;
                ((Global)ApplicationContext).ShowHideProgress(true);
                // The upload runs off the UI thread while the progress indicator shows. The
                // continuation runs on the calling UI thread's scheduler, so it may touch views.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        IProfileUploadService service = new ProfileUploadService();
                        response = service.UploadProfileImage(picture);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "OnActivityResult 11");
                    }
                }).ContinueWith(t =>
                {
                    try
                    {
                        ((Global)ApplicationContext).ShowHideProgress(false);
                        // On success the profile URL is read from App.UserDetails, written to
                        // user_details with Commit, and shown. The next OnCreate then starts from
                        // that URL.
                        if (response != null && response.Success)
                        {
                            ((Global)ApplicationContext).user_details.Edit().PutString("ProfileUrl", App.UserDetails.User.ProfileUrl).Commit();
                            ShowPicture(App.UserDetails.User.ProfileUrl);
                        }
                        else
                            ((Global)ApplicationContext).ShowToastMessageHere("Unable to upload the profile picture. Please try again!", true);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).ShowHideProgress(false);
                        ((Global)ApplicationContext).LogException(ex, "OnActivityResult 22");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnActivityResult");
            }
        }

        private void LogoutButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Stays null when the logout call throws, and then the failure toast falls back to
                // Constants.Logout_Failed_Message.
                APIResponseModel response = null;
                ((Global)ApplicationContext).ShowHideProgress(true);
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        response = Vm.LogoutCommand();
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).LogException(ex, "LogoutButton_Click 11");
                    }
                }).ContinueWith(t =>
                {
                    try
                    {
                        ((Global)ApplicationContext).ShowHideProgress(false);
                        // Only the exact status text "Success" counts as logged out. Anything else
                        // keeps the user on this screen with a message.
                        if (response != null && response.Status == "Success")
                        {
                            ((Global)ApplicationContext).InitializedAllGlobalVariable();
                            StartActivity(new Intent(this, typeof(LoginActivity)));
                            FinishAffinity();
                        }
                        else
                            ((Global)ApplicationContext).ShowToastMessageHere(string.IsNullOrEmpty(response?.ErrorMessage) ? Constants.Logout_Failed_Message : response.ErrorMessage, true);
                    }
                    catch (Exception ex)
                    {
                        ((Global)ApplicationContext).ShowHideProgress(false);
                        ((Global)ApplicationContext).LogException(ex, "LogoutButton_Click 22");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "LogoutButton_Click");
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // The one matched toolbar id closes this screen. Any other item is left to the
                // base class.
                switch (item.ItemId)
                {
                    case 16908332:
                        Finish();
                        return true;
                    default:
                        return base.OnOptionsItemSelected(item);
                }
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnOptionsItemSelected");
                // After the error is logged, the item is still passed to the base class.
                return base.OnOptionsItemSelected(item);
            }
        }
    }
}
