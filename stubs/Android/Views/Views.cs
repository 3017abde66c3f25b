// Stand-in of Android.Views: the View tree built from the layout files, ids, tags, visibility,
// click and touch as Android raises them, menus from Resources/menu, the window and the inflater.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
{
    /// <summary>
    /// Views in this stub are never measured, laid out or drawn: layout requests, padding and
    /// layout parameters change nothing. The tree serves only lookups, events and the text screen.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Right = 5,
        Bottom = 80,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17
    }

    public enum TextAlignment
    {
        Center = 4
    }

    [Flags]
    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float rawX, float rawY)
        {
            Action = action;
            RawX = rawX;
            RawY = rawY;
        }

        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
    }

    public class Window : Java.Lang.Object
    {
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
        }

    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        /// <summary>
        /// A view with no id has Id 0 here, so FindViewById(0) matches any view without an id. On
        /// Android a view with no id has View.NO_ID, which is -1.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool VerticalFadingEdgeEnabled { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup Parent { get; internal set; }
        public int Left => 0;
        public int Right => Context?.Resources.DisplayMetrics.WidthPixels ?? 1080;

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent != null)
                    view = view.Parent;
                return view;
            }
        }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        /// <summary>
        /// A disabled view returns false without raising Click. Android's PerformClick calls the
        /// click listener whether or not the view is enabled.
        /// </summary>
        public bool PerformClick()
        {
            if (!Enabled)
                return false;
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A touch as Android delivers it: the listener first, then Touch, then a click on Up.</summary>
        internal void DispatchTouch(MotionEvent e)
        {
            if (!Enabled)
                return;
            bool consumed = touchListener != null && touchListener.OnTouch(this, e);
            if (!consumed && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                consumed = args.Handled;
            }
            // Any Up that nothing consumed clicks the view, with no Down needed first. Android
            // clicks only when a press that began with Down inside the view ends there.
            if (!consumed && e.Action == MotionEventActions.Up)
                PerformClick();
        }

        public View FindViewById(int id) => Find(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewWithTag(Java.Lang.Object tag) => Find(v => v.Tag != null && v.Tag.Equals(tag));

        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

        /// <summary>The views below this one (rows, pages) that Find and the screen walk through.</summary>
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Drawable.FromResource(resid);

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public virtual void RequestLayout()
        {
        }

        internal virtual void Inflated(XElement e)
        {
            Id = Res.Ref(Res.Attr(e, "id"));
            var tag = Res.Attr(e, "tag");
            if (tag != null)
                Tag = tag;
            ContentDescription = Res.Text(Res.Attr(e, "contentDescription"));
            switch (Res.Attr(e, "visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (Res.Attr(e, "enabled") == "false")
                Enabled = false;
            var background = Res.Attr(e, "background");
            if (background != null && background.StartsWith("@drawable/"))
                Background = Drawable.FromResource(Res.Ref(background));
        }

        /// <summary>The line the device prints for this view, or null for a plain container.</summary>
        internal virtual string Describe()
        {
            if (Id == 0)
                return null;
            return Screen.IdName(Id) + " " + GetType().Name + Marks();
        }

        internal string Marks()
        {
            var marks = "";
            if (!Enabled)
                marks += " disabled";
            if (ContentDescription != null)
                marks += " desc=" + ContentDescription;
            if (Background != null)
                marks += " bg=" + Background;
            return marks;
        }

        /// <summary>Prints this view and what is below it.</summary>
        internal virtual void DescribeTree(Screen screen, int depth)
        {
            var line = Describe();
            if (line != null)
                screen.Line(depth, line);
            foreach (var child in Children)
                screen.Views(child, line != null ? depth + 1 : depth);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        internal override IEnumerable<View> Children => children.ToList();

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved here, and an index past the end appends.
            // In these cases Android's AddView throws IllegalStateException and
            // IndexOutOfBoundsException.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        internal override View Find(Func<View, bool> match)
        {
            if (match(this))
                return this;
            foreach (var child in Children)
            {
                var found = child.Find(match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>Builds views from Resources/layout: each element names the view class it makes.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Type> viewTypes = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = resource == Android.Resource.Layout.SimpleSpinnerDropDownItem
                ? Android.Resource.Layout.Build(context, resource)
                : Build(Res.Xml("layout", resource, "Layout"));
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement e)
        {
            // Only the last part of the element name is matched against View classes of this
            // assembly, so package names are ignored. Tags such as include and merge are looked up
            // as view classes like any other, while Android's inflater treats them specially.
            var name = e.Name.LocalName.Substring(e.Name.LocalName.LastIndexOf('.') + 1);
            if (!viewTypes.TryGetValue(name, out var type))
                throw new InvalidOperationException("Binary XML file: Error inflating class " + e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            view.Inflated(e);
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    group.AddView(Build(child));
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        View ActionView { get; }
        bool IsVisible { get; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
        public View ActionView { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(string title)
        {
            var item = new MenuItem { TitleFormatted = title };
            Items.Add(item);
            return item;
        }

    }

    /// <summary>Reads Resources/menu; an item's actionLayout becomes its ActionView.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            // Only direct item elements are read, with their title, id and actionLayout. Items
            // inside group elements, submenus and other attributes such as visible are skipped,
            // though Android's MenuInflater reads them.
            foreach (var e in Res.Xml("menu", menuRes, "Menu").Elements("item"))
            {
                var item = (MenuItem)menu.Add(Res.Text(Res.Attr(e, "title")));
                item.ItemId = Res.Ref(Res.Attr(e, "id"));
                var layout = Res.Attr(e, "actionLayout");
                if (layout != null)
                    item.ActionView = new LayoutInflater(context).Inflate(Res.Ref(layout), null);
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Returns true and does nothing, whereas Android asks the input method to show the
        /// keyboard.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}
