using Android.App;
using Android.Content.PM;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// The signed-in user's profile.
    /// </summary>
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MyProfileActivity : MyHomeActivity
    {
    }
}
