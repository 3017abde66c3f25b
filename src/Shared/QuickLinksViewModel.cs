/*
 * Exposes one bindable due-entry count, kept as a string, with change notification through Set.
 */
using GalaSoft.MvvmLight;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class QuickLinksViewModel : ViewModelBase
    {
        private string dueEntryCount;

        public string DueEntryCount
        {
            get { return dueEntryCount; }
            set { Set(ref dueEntryCount, value); }
        }
        public QuickLinksViewModel()
        {
        }
        
    }
}
