/*
 * Supplies the two tabs of the home pager: a fixed title for each position, and a new fragment for
 * each page the pager asks for. Count follows the Titles array. GetItem maps position 0 to the
 * quick-links fragment and every other position to the utilization fragment.
 */
using System;
using Android.Support.V4.App;
using Java.Lang;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class HomePagerAdapter : FragmentPagerAdapter
    {
        readonly string[] Titles = new[] { "Quick Links", "My Utilization" };

        public HomePagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            try
            {
                // An out-of-range position throws IndexOutOfRangeException, which is logged, and
                // null is returned as the title.
                return new Java.Lang.String(Titles[position]);
            }
            catch (System.Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "GetPageTitleFormatted");
                return null;
            }
        }

        public override int Count
        {
            get { return Titles.Length; }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            try
            {

                switch (position)
                {
                    case 0:
                        // Each fragment is given its own position, which it stores in its
                        // Arguments bundle.
                        return QuickLinksFragment.NewInstance(position);

                    default:
                        return MyUtilizationFragment.NewInstance(position);
                }
            }
            catch (System.Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "GetItem");
                return null;
            }
        }             
    }
}
