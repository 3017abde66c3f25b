// Stand-ins of the third-party Android bindings the app uses: PagerSlidingTabStrip (com.refractored),
// Clans.Fab's floating action menu, the GIF drawable, ShortcutBadger (the launcher badge, shown on
// the device), Reachability, OxyPlot's Android PlotView (lists the slices of the model it is given)
// and Firebase (push token and messages, delivered by the device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using StandIn;

namespace com.refractored
{
    public interface IOnTabReselectedListener
    {
        void OnTabReselected(int position);
    }

    public class PagerSlidingTabStrip : LinearLayout
    {
        ViewPager pager;

        public PagerSlidingTabStrip(Context context) : base(context)
        {
        }

        public IOnTabReselectedListener OnTabReselectedListener { get; set; }
        public ViewPager.IOnPageChangeListener OnPageChangeListener { get; set; }

        public void SetViewPager(ViewPager pager)
        {
            this.pager = pager;
            pager.AddOnPageChangeListener(new Forwarder(this));
        }

        /// <summary>A tap on a tab: the pager moves there, or the reselect listener hears of it.</summary>
        internal void SelectTab(int position)
        {
            if (pager.CurrentItem == position)
                OnTabReselectedListener?.OnTabReselected(position);
            else
                pager.CurrentItem = position;
        }

        internal override string Describe()
        {
            var titles = Enumerable.Range(0, pager?.PageCount ?? 0).Select(i => pager.Adapter.GetPageTitleFormatted(i)?.ToString() + (i == pager.CurrentItem ? "*" : ""));
            return Screen.IdName(Id) + " tabs: " + string.Join(" | ", titles);
        }

        sealed class Forwarder : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            readonly PagerSlidingTabStrip tabs;

            public Forwarder(PagerSlidingTabStrip tabs)
            {
                this.tabs = tabs;
            }

            public void OnPageScrollStateChanged(int state) => tabs.OnPageChangeListener?.OnPageScrollStateChanged(state);

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) => tabs.OnPageChangeListener?.OnPageScrolled(position, positionOffset, positionOffsetPixels);

            public void OnPageSelected(int position) => tabs.OnPageChangeListener?.OnPageSelected(position);
        }
    }
}

namespace Clans.Fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public string LabelText { get; set; }
        public int ColorNormal { get; set; }
        public int ButtonSize { get; set; }

        /// <summary>
        /// The animate argument is ignored and the button just turns visible, where the library can
        /// animate it in.
        /// </summary>
        public void ShowButtonInMenu(bool animate) => Visibility = ViewStates.Visible;

        internal override string Describe() => "fab \"" + LabelText + "\" color=" + new Android.Graphics.Color(ColorNormal);
    }

    public class FloatingActionMenu : ViewGroup
    {
        public FloatingActionMenu(Context context) : base(context)
        {
        }

        public void AddMenuButton(FloatingActionButton fab) => AddView(fab);

        public void RemoveAllMenuButtons() => RemoveAllViews();

        internal override string Describe() => Screen.IdName(Id) + " FloatingActionMenu";
    }
}

namespace Com.Example.Gifanimationdrawable
{
    /// <summary>An animation drawable made from the frames of a GIF stream.</summary>
    public class GifAnimationDrawable : Android.Graphics.Drawables.AnimationDrawable
    {
        public GifAnimationDrawable(Stream stream)
        {
            using (stream)
            using (var codec = SkiaSharp.SKCodec.Create(stream))
            {
                if (codec == null)
                    throw new IOException("Not a GIF image");
                NumberOfFrames = Math.Max(1, codec.FrameCount);
                Name = "gif " + codec.Info.Width + "x" + codec.Info.Height + ", " + NumberOfFrames + " frames";
            }
        }
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        public static bool ApplyCount(Context context, int badgeCount)
        {
            // Always reports success; ShortcutBadger returns false when the launcher does not
            // support badges.
            Device.Current.Badge = badgeCount;
            return true;
        }

        public static bool RemoveCount(Context context) => ApplyCount(context, 0);
    }
}

namespace Reachability.Net.XamarinAndroid
{
    /// <summary>Answers from the device's network state.</summary>
    public class Reachability
    {
        public Reachability(string host)
        {
        }

        /// <summary>
        /// The host is ignored: the answer is only whether the device's network is on, not whether
        /// that host can be reached.
        /// </summary>
        public bool IsHostReachable(string host) => Device.Current.NetworkOn;
    }
}

namespace OxyPlot.Xamarin.Android
{
    using OxyPlot.Series;

    /// <summary>Draws the model it is given; the device lists each pie slice with its value and colour.</summary>
    public class PlotView : View
    {
        public PlotView(Context context) : base(context)
        {
        }

        public PlotModel Model { get; set; }

        internal override void DescribeTree(Screen screen, int depth)
        {
            screen.Line(depth, "PlotView" + (Model == null ? " (no model)" : ""));
            foreach (var pie in Model?.Series.OfType<PieSeries>() ?? Enumerable.Empty<PieSeries>())
                foreach (var slice in pie.Slices)
                    screen.Line(depth + 1, "slice \"" + slice.Label + "\" " + slice.Value + " " + slice.Fill.ToColor());
        }
    }

    public static class ExtensionMethods
    {
        public static global::Android.Graphics.Color ToColor(this OxyColor color) => global::Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B);
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }

    /// <summary>The install's push token, made at its first start and kept in the device data folder.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            get
            {
                var file = Path.Combine(Device.Current.DataDir, "firebase_token");
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, string notificationBody)
        {
            Data = data;
            notification = notificationBody == null ? null : new Notification(notificationBody);
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string body)
            {
                Body = body;
            }

            public string Body { get; }
        }
    }
}
