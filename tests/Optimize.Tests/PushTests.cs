/*
 * Checks that the Firebase token is saved at start and sent at sign-in, that push message types
 * turn into notification titles, and that a badge sets the launcher count while a non-numeric
 * badge stops the rest of the message.
 */
using System.IO;
using Xunit;
using ZenneTia.TordaBex.Optimize.Droid;

namespace Optimize.Tests
{
    public class PushTests
    {
        [Fact]
        public void ANewInstallsToken_IsStoredAndSentAtSignIn()
        {
            var device = Phone.Start();
            var token = File.ReadAllText(Path.Combine(Phone.DataDir, "firebase_token"));
            Assert.Equal(token, ((Global)device.Application).user_details.GetString("tokenString", ""));
            // SignedIn starts the app again and deletes files in DataDir, so the token file is
            // read again before comparing.
            Phone.SignedIn();
            Assert.Equal(File.ReadAllText(Path.Combine(Phone.DataDir, "firebase_token")), Phone.Store.Users[0].DeviceToken);
        }

        [Fact]
        public void MessageTypes_NameTheirNotifications_AndANotificationPayloadHasItsOwnTitle()
        {
            var device = Phone.Start();
            Assert.Contains("-- notification 1: \"Session Expired\" \"Signed in elsewhere\"", device.Do("push type=2 message=Signed in elsewhere"));
            // Field order does not matter, and type 1 here comes after the message.
            Assert.Contains("-- notification 1: \"Password Changed\" \"changed\"", device.Do("push message=changed type=1"));
            Assert.Contains("-- notification 1: \"Due Time Entry\" \"due\"", device.Do("push type=7 message=due"));
            // A notification field with no type gets its own title.
            Assert.Contains("-- notification 1: \"Notif from Firebase\" \"hello\"", device.Do("push notification=hello"));
        }

        [Fact]
        public void ABadge_SetsTheLauncherCount_AndOneThatIsNoNumberEndsTheMessage()
        {
            var device = Phone.Start();
            device.Do("push badge=4");
            Assert.Equal(4, device.Badge);
            // A badge that is not a number leaves the count at 4 and shows no notification for the
            // rest of the message.
            device.Do("push badge=many type=2 message=late");
            Assert.Equal(4, device.Badge);
            Assert.Empty(device.Notifications);
        }
    }
}
