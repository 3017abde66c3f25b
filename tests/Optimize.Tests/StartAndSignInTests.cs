/*
 * Starts the app on the simulated device and checks the launch and sign-in paths. These are the
 * splash screen and version before login, a sign-in that saves the user and task groups, refusals
 * for a wrong password, empty fields, a bad email and no network, and a restart that reuses the
 * saved user. The restart test chains Phone.SignedIn and Phone.Start(keepData: true), so the
 * second start sees the first one's data.
 */
using System.Linq;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;
using ZenneTia.TordaBex.Optimize.Shared;

namespace Optimize.Tests
{
    public class StartAndSignInTests
    {
        [Fact]
        public void Start_WithoutSavedUser_ShowsTheVersionThenLogin()
        {
            var device = Phone.Start();
            var screen = device.Screen();
            Assert.Contains("(passed) == SplashActivity", screen);
            Assert.Contains("appversion TextView \"Version: 1 (1.0)\"", screen);
            Assert.IsType<LoginActivity>(device.Top);
        }

        [Fact]
        public void SignIn_OpensHome_SavesTheUser_AndKeepsTheTaskGroups()
        {
            var device = Phone.SignedIn();
            // The signed-in user is read from the user_details preferences held on the Global
            // application object.
            var prefs = ((Global)device.Application).user_details;
            Assert.Equal("1001", prefs.GetString("RecordId", ""));
            Assert.Equal(Phone.User, prefs.GetString("UserName", ""));
            Assert.Equal(Phone.Password, prefs.GetString("Password", ""));
            // The task groups stored locally must match the server's list as a set; both sides are
            // ordered so row order does not matter.
            Assert.Equal(Phone.Store.TaskGroups.Select(g => g.ListValue).OrderBy(v => v),
                OptDatabaseService.DefaultService.db.Table<GroupTask>().ToList().Select(g => g.ListValue).OrderBy(v => v));
        }

        [Fact]
        public void SignIn_WithAWrongPassword_IsRefusedByTheServer()
        {
            var device = Phone.Start();
            device.Do("type login_email " + Phone.User);
            device.Do("type login_password wrong");
            string screen = null;
            // Phone.Requests records every request sent while the tap runs, so the assertions
            // below can inspect them.
            var requests = Phone.Requests(() => screen = device.Do("tap btnLogin"));
            Assert.Contains("-- toast: Invalid Login Credentials", screen);
            Assert.IsType<LoginActivity>(device.Top);
            Assert.Contains(requests, r => r.Contains("action=validateUser"));
            // Neither the word PASSWORD nor the typed password may appear in any recorded request.
            Assert.DoesNotContain(requests, r => r.Contains("PASSWORD") || r.Contains("wrong"));
        }

        [Fact]
        public void SignIn_RefusesEmptyFields_ABadEmail_AndNoNetwork()
        {
            var device = Phone.Start();
            device.Do("type login_email " + Phone.User);
            // With only the email filled in, the empty-field check fires before the email format
            // is looked at.
            Assert.Contains("-- toast: Please enter valid username and password!", device.Do("tap btnLogin"));
            device.Do("type login_email not-an-email");
            device.Do("type login_password " + Phone.Password);
            Assert.Contains("-- toast: Please enter a valid email address!", device.Do("tap btnLogin"));
            device.Do("type login_email " + Phone.User);
            // The network goes off only once both fields are valid, so the connection toast is the
            // last check reached.
            device.Do("network off");
            Assert.Contains("-- toast: Please check your internet connection!", device.Do("tap btnLogin"));
            Assert.IsType<LoginActivity>(device.Top);
        }

        [Fact]
        public void Start_WithTheSavedUser_OpensHomeWithoutLogin()
        {
            Phone.SignedIn();
            // keepData keeps the preferences saved by the sign-in above, so startup is expected to
            // skip Login.
            var device = Phone.Start(keepData: true);
            Assert.IsType<HomeActivity>(device.Top);
            Assert.DoesNotContain("LoginActivity", device.Screen());
            Assert.Equal(Phone.User, App.UserDetails.User.UserName);
        }
    }
}
