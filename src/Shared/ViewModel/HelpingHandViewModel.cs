using GalaSoft.MvvmLight;

namespace ZenneTia.TordaBex.Optimize.Shared.ViewModel
{
    /// <summary>
    /// View model of the Helping Hands page; the Time Entry view model holds the page's state.
    /// </summary>
    public class HelpingHandViewModel : ViewModelBase
    {
    }
}
