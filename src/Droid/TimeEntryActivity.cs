using Android.App;
using Android.Content.PM;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// One day's time entries.
    /// </summary>
    [Activity(Theme = "@style/AppBaseTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class TimeEntryActivity : MyHomeActivity
    {
    }
}
