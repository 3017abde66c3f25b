/*
 * Supplies an Android list view with rows built from a list of QuickLinksData, each showing a name
 * and a drawable. The constructor keeps the caller's list, and Count and GetView both index that
 * same list by position. GetView reuses a recycled row when its Tag holds a QuickLinksViewHolder,
 * and otherwise inflates QuickLinkListItem and caches its two child views in a new holder. Each
 * member catches exceptions, logs them through the application's Global object and returns a
 * fallback value.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid.Adapters
{
    class QuickLinksAdapter : BaseAdapter
    {
        /// <summary>
        /// Held by reference, not copied, so changes the caller makes to the list show up on the
        /// next Count or GetView call.
        /// </summary>
        List<QuickLinksData> quickLinksList;

        /// <summary>
        /// INITIALIZE ADAPTER
        /// </summary>
        /// <param name="quickLinksList"></param>
        public QuickLinksAdapter(List<QuickLinksData> quickLinksList)
        {
            this.quickLinksList = quickLinksList;
        }
        /// <summary>
        /// Returns the position itself, implicitly wrapped as a Java object, rather than the list
        /// entry at that position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            try
            {
                return position;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "GetItem");
                return 0;
            }
        }

        public override long GetItemId(int position)
        {
            try
            {
                return position;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "GetItem");
                return 0;
            }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                View v = convertView;
                QuickLinksViewHolder holder = null;

                if (v != null)
                    holder = v.Tag as QuickLinksViewHolder;

                // Runs both when no row is recycled and when a recycled row's Tag is not a holder,
                // so such a view is replaced by a freshly inflated one.
                if (holder == null)
                {
                    holder = new QuickLinksViewHolder();
                    var inflater = (LayoutInflater)App.activity.GetSystemService(Context.LayoutInflaterService);
                    v = inflater.Inflate(Resource.Layout.QuickLinkListItem, parent, false);
                    holder.LinkTitle = v.FindViewById<TextView>(Resource.Id.QuickLinkListItemTitle);
                    holder.LinkImage = v.FindViewById<ImageView>(Resource.Id.QuickLinkListItemImage);
                    v.Tag = holder;
                }
                holder.LinkTitle.Text = quickLinksList[position].Name;
                // Image is treated as an Android resource id and applied as the view's background.
                holder.LinkImage.SetBackgroundResource(quickLinksList[position].Image);
                return v;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "GetView");
                return null;
            }
        }
        public override int Count
        {
            get
            {
                try
                {
                    // A null list throws here and is caught, so Count reports 0.
                    return quickLinksList.Count;
                }
                catch (Exception ex)
                {
                    ((Global)Android.App.Application.Context).LogException(ex, "Count");
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Instance variables used for Quick Link List
    /// </summary>
    public class QuickLinksViewHolder : Java.Lang.Object
    {
        public TextView LinkTitle { get; set; }
        public ImageView LinkImage { get; set; }
    }
    public class QuickLinksData
    {
        public string Name { get; set; }
        public int Image { get; set; }
    }

}
