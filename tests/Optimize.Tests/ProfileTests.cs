/*
 * Checks the profile screen against the server's record for the user, checks that logout clears
 * local and saved data and returns to Login, and checks that a gallery picture is uploaded at half
 * size and shown. Picture writes a PNG of the requested size into DataDir with SkiaSharp. Only its
 * dimensions matter to these tests.
 */
using System;
using System.IO;
using System.Linq;
using Android.Graphics;
using SkiaSharp;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Returns the path of the written file, named after its size, for example 1600x1200.png.
        /// </summary>
        static string Picture(int width, int height)
        {
            Directory.CreateDirectory(Phone.DataDir);
            var file = System.IO.Path.Combine(Phone.DataDir, width + "x" + height + ".png");
            using (var bitmap = new SKBitmap(width, height))
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            using (var stream = File.Create(file))
                data.SaveTo(stream);
            return file;
        }

        [Fact]
        public void Profile_ShowsTheSignedInUsersDetails()
        {
            var device = Phone.SignedIn();
            var screen = device.Do("tap my_profile_layout_QF");
            var user = Phone.Store.Users[0];
            Assert.Contains("profileNameText TextView \"" + user.FirstName + " " + user.LastName + "\"", screen);
            Assert.Contains("profileEmailText TextView \"" + user.Email + "\"", screen);
            Assert.Contains("profilePhoneText TextView \"" + user.Mobile + "\"", screen);
            Assert.Contains("profilePasswordExpiryText TextView \"" + user.PasswordExpirationDate + "\"", screen);
        }

        [Fact]
        public void Logout_ClearsTheLocalDataAndTheSavedUser_AndShowsLogin()
        {
            var device = Phone.SignedIn();
            device.Do("tap my_profile_layout_QF");
            device.Do("tap logoutButton");
            Assert.IsType<LoginActivity>(device.Top);
            Assert.Single(device.Activities);
            // The server marks the user as signed out, and the saved UserName becomes an empty
            // string rather than missing.
            Assert.False(Phone.Store.Users[0].SignedIn);
            Assert.Empty(OptDatabaseService.DefaultService.db.Table<TimeEntry>().ToList());
            Assert.Empty(OptDatabaseService.DefaultService.db.Table<AllocatedProject>().ToList());
            Assert.Equal("", ((Global)device.Application).user_details.GetString("UserName", null));
        }

        [Fact]
        public void APictureFromTheGallery_IsUploadedReducedAndShown()
        {
            var device = Phone.SignedIn();
            device.Do("tap my_profile_layout_QF");
            device.Do("tap profileImageView");
            device.Do("dialog Gallery");
            var screen = device.Do("photo " + Picture(1600, 1200));
            // The test reads the uploaded file directly at this path.
            var uploaded = "/Optimize_Prod/" + Phone.User + "_Profile.png";
            Assert.True(File.Exists(App.UserDetails.User.ProfileUrl));
            // InJustDecodeBounds reads only the width and height.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(uploaded, options);
            // A 1600 by 1200 picture must arrive as 800 by 600, half on each side with the same
            // aspect.
            Assert.Equal((800, 600), (options.OutWidth, options.OutHeight));
            // The write time must be recent, so a file left by an earlier run does not count.
            Assert.True(File.GetLastWriteTimeUtc(uploaded) > DateTime.UtcNow.AddMinutes(-1));
            Assert.Contains("profileImageView ImageView image=file://" + App.UserDetails.User.ProfileUrl, screen);
        }
    }
}
