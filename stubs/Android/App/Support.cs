// Stand-in of the Android support libraries the app uses: v4 fragments, FragmentPagerAdapter and
// ViewPager (every page made, as Android keeps the neighbour page), v7 AppCompatActivity with its
// Toolbar and ActionBar, and ResourcesCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Views.View View { get; internal set; }
        internal bool Created, ResumedState;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal void Add(Fragment fragment, ViewGroup container)
        {
            fragment.Activity = Activity;
            Fragments.Add(fragment);
            // Unlike the support library, the fragment is created and its view made at once,
            // always with a null saved state and with no OnAttach, OnActivityCreated or OnStart
            // call.
            fragment.OnCreate(null);
            fragment.Created = true;
            fragment.View = fragment.OnCreateView(new LayoutInflater(Activity), container, null);
            if (Activity.Resumed)
                Resume(fragment);
        }

        internal void Resume(Fragment fragment)
        {
            if (fragment.ResumedState)
                return;
            fragment.ResumedState = true;
            fragment.OnResume();
        }

        internal void ResumeAll()
        {
            foreach (var fragment in Fragments.ToList())
                Resume(fragment);
        }

        internal void PauseAll()
        {
            foreach (var fragment in Fragments.ToList().Where(f => f.ResumedState))
            {
                fragment.ResumedState = false;
                fragment.OnPause();
            }
        }

        internal void DestroyAll()
        {
            foreach (var fragment in Fragments.ToList())
            {
                // The support library calls OnDestroyView before OnDestroy; this stub never does.
                fragment.OnDestroy();
                fragment.OnDetach();
            }
            Fragments.Clear();
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragments;

        public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this));

        protected override void OnResume()
        {
            base.OnResume();
            Looper.Main.Post(() =>
            {
                if (Resumed)
                    SupportFragmentManager.ResumeAll();
            });
        }

        protected override void OnPause()
        {
            SupportFragmentManager.PauseAll();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DestroyAll();
        }
    }

    public abstract class FragmentPagerAdapter : Java.Lang.Object
    {
        protected FragmentPagerAdapter(FragmentManager fm)
        {
            FragmentManager = fm;
        }

        internal FragmentManager FragmentManager { get; }

        public abstract int Count { get; }

        public abstract Fragment GetItem(int position);

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }
}

namespace Android.Support.V4.View
{
    using Android.Support.V4.App;

    public class ViewPager : ViewGroup
    {
        FragmentPagerAdapter adapter;
        readonly List<Android.Views.View> pages = new List<Android.Views.View>();
        int current;
        internal readonly List<IOnPageChangeListener> Listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context)
        {
        }

        /// <summary>
        /// Stored only: pages are not spaced by it, unlike Android's ViewPager.
        /// </summary>
        public int PageMargin { get; set; }

        public FragmentPagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                Looper.Main.Post(Populate);
            }
        }

        public int CurrentItem
        {
            get => current;
            set
            {
                // Out-of-range values are dropped here, where Android clamps them to the first or
                // last page; with no adapter any value is taken, where Android ignores the call.
                if (value == current || (adapter != null && (value < 0 || value >= adapter.Count)))
                    return;
                current = value;
                foreach (var listener in Listeners.ToList())
                    listener.OnPageSelected(value);
            }
        }

        internal int PageCount => adapter?.Count ?? 0;

        internal override IEnumerable<Android.Views.View> Children => current < pages.Count && pages[current] != null ? new[] { pages[current] } : Enumerable.Empty<Android.Views.View>();

        void Populate()
        {
            pages.Clear();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var fragment = adapter.GetItem(i);
                var holder = new FrameLayout(Context);
                holder.Parent = this;
                adapter.FragmentManager.Add(fragment, holder);
                if (fragment.View != null)
                    holder.AddView(fragment.View);
                pages.Add(holder);
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => Listeners.Add(listener);

        internal override string Describe() => Screen.IdName(Id) + " ViewPager page " + current + " of " + PageCount;

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// The theme is ignored here; the support library applies it on newer Android versions.
        /// </summary>
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id);

        public static int GetColor(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetColor(id);
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        internal override string Describe() => Screen.IdName(Id) + " Toolbar \"" + (Context as Android.App.Activity)?.Title + "\"";
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V7.Widget;

    public class ActionBar : Java.Lang.Object
    {
        internal bool HomeAsUp;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        /// <summary>
        /// Empty: unlike the support library, this call and SetHomeAsUpIndicator change nothing the
        /// screen shows.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetHomeAsUpIndicator(Drawable indicator)
        {
        }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        internal Toolbar Toolbar { get; private set; }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            Toolbar = toolbar;
            SupportActionBar = new ActionBar();
        }
    }
}
