// Stand-in of Android's adapter views: ListView, Spinner and ExpandableListView build their rows
// through the adapter in a layout pass posted to the UI thread, and again on NotifyDataSetChanged.
// A Spinner reports ItemSelected (posted) whenever its selection differs from the last one reported.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Views;
using StandIn;

namespace Android.Database
{
    /// <summary>
    /// Adapter views here ask the adapter for a row for every item and every expanded child, not
    /// only those that fit on screen. They rebuild all rows in one pass posted to Looper.Main.
    /// </summary>
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}

namespace Android
{
    /// <summary>The platform's own resources (android.R).</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;

            /// <summary>
            /// Android's simple spinner drop-down layout is a CheckedTextView; this builds a plain
            /// TextView with the Text1 id and reads no layout file.
            /// </summary>
            internal static View Build(Context context, int id) => new Widget.TextView(context) { Id = Id.Text1 };
        }

        public static class Id
        {
            public const int Text1 = 16908308;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        /// <summary>
        /// Registering the same observer twice adds it twice, so it gets OnChanged twice. Android's
        /// adapters throw IllegalStateException for an observer that is already registered.
        /// </summary>
        public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToList())
                observer.OnChanged();
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        int dropDownResource;
        internal readonly List<object> Items;

        public ArrayAdapter(Context context, int resource, System.Collections.IEnumerable objects)
        {
            this.context = context;
            this.resource = resource;
            dropDownResource = resource;
            Items = objects.Cast<object>().ToList();
        }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => new Java.Lang.Object { Value = Items[position] };

        public override long GetItemId(int position) => position;

        public int GetPosition(Java.Lang.Object item) => item == null ? -1 : Items.FindIndex(i => Equals(i, item.Value));

        public void SetDropDownViewResource(int resource) => dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => Row(resource, position, convertView);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Row(dropDownResource, position, convertView);

        View Row(int layout, int position, View convertView)
        {
            var view = convertView ?? new LayoutInflater(context).Inflate(layout, null, false);
            // The first TextView found anywhere in the row gets the text. Android's ArrayAdapter
            // throws IllegalStateException unless the row itself is a TextView or a text view id
            // was given.
            var text = view as TextView ?? (TextView)view.Find(v => v is TextView);
            text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        bool layoutPending;
        readonly Observer observer;

        protected AdapterView(Context context) : base(context)
        {
            observer = new Observer(this);
        }

        internal DataSetObserver DataObserver => observer;

        public override void RequestLayout()
        {
            if (layoutPending)
                return;
            layoutPending = true;
            Looper.Main.Post(() =>
            {
                layoutPending = false;
                Layout();
            });
        }

        internal abstract void Layout();

        internal abstract IAdapter RawAdapter { get; }

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);

        sealed class Observer : DataSetObserver
        {
            readonly AdapterView view;

            public Observer(AdapterView view)
            {
                this.view = view;
            }

            public override void OnChanged() => view.RequestLayout();
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemClickEventArgs : ItemSelectedEventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

    }

    public class ListView : AdapterView
    {
        IListAdapter adapter;
        List<View> rows = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                // The observer stays registered with any adapter set before, so changes in that
                // adapter still relayout this list. Android's ListView unregisters from the old
                // adapter when a new one is set.
                adapter?.RegisterDataSetObserver(DataObserver);
                rows = new List<View>();
                RequestLayout();
            }
        }

        internal override IAdapter RawAdapter => adapter;

        internal override IEnumerable<View> Children => rows.ToList();

        internal override void Layout()
        {
            var old = rows;
            rows = new List<View>();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (row != null)
                    row.Parent = this;
                rows.Add(row);
            }
        }

        /// <summary>A tap on a row, as the user makes it.</summary>
        internal void ClickRow(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, rows[position], position, adapter.GetItemId(position)));

        internal override void DescribeTree(Screen screen, int depth)
        {
            screen.Line(depth, (Id == 0 ? "-" : Screen.IdName(Id)) + " ListView (" + rows.Count + " rows)" + Marks());
            for (int i = 0; i < rows.Count; i++)
            {
                screen.Line(depth + 1, "row " + i);
                if (rows[i] != null)
                    screen.Views(rows[i], depth + 2);
            }
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context)
        {
        }
    }

    public class Spinner : AbsSpinner
    {
        ISpinnerAdapter adapter;
        List<View> rows = new List<View>();
        int selected = -1, next = -1, lastReported = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                adapter?.RegisterDataSetObserver(DataObserver);
                lastReported = -1;
                selected = next = adapter != null && adapter.Count > 0 ? 0 : -1;
                rows = new List<View>();
                RequestLayout();
            }
        }

        internal override IAdapter RawAdapter => adapter;

        internal override IEnumerable<View> Children => rows.ToList();

        public void SetSelection(int position)
        {
            next = position;
            RequestLayout();
        }

        internal override void Layout()
        {
            int count = adapter?.Count ?? 0;
            var old = rows;
            rows = new List<View>();
            for (int i = 0; i < count; i++)
            {
                // Every option is built with GetDropDownView, and the selected one is shown from
                // it. Android shows the selected item with GetView and builds drop-down rows only
                // when the popup opens.
                var row = adapter.GetDropDownView(i, i < old.Count ? old[i] : null, this);
                if (row != null)
                    row.Parent = this;
                rows.Add(row);
            }
            if (count == 0)
                selected = -1;
            else if (next >= 0 && next < count)
                selected = next;
            else if (selected >= count)
                selected = count - 1;
            if (selected != lastReported)
            {
                lastReported = selected;
                int position = selected;
                if (position >= 0)
                    Looper.Main.Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, position < rows.Count ? rows[position] : null, position, adapter.GetItemId(position))));
            }
        }

        internal override void DescribeTree(Screen screen, int depth)
        {
            string Text(View row) => row == null ? "" : Screen.Texts(row);
            var line = (Id == 0 ? "-" : Screen.IdName(Id)) + " Spinner [" + (selected >= 0 && selected < rows.Count ? Text(rows[selected]) : "") + "]" + Marks();
            if (adapter is ArrayAdapter)
            {
                screen.Line(depth, line + " options: " + string.Join(" | ", rows.Select(Text)));
                return;
            }
            screen.Line(depth, line);
            for (int i = 0; i < rows.Count; i++)
            {
                screen.Line(depth + 1, "option " + i);
                if (rows[i] != null)
                    screen.Views(rows[i], depth + 2);
            }
        }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int GroupCount { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract bool HasStableIds { get; }

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToList())
                observer.OnChanged();
        }
    }

    public class ExpandableListView : ListView
    {
        IExpandableListAdapter adapter;
        readonly HashSet<int> expanded = new HashSet<int>();
        List<View> groups = new List<View>();
        List<View> childRows = new List<View>();
        List<(int Group, View Row, bool IsChild)> shown = new List<(int, View, bool)>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public void SetAdapter(IExpandableListAdapter value)
        {
            adapter = value;
            adapter?.RegisterDataSetObserver(DataObserver);
            expanded.Clear();
            groups = new List<View>();
            childRows = new List<View>();
            RequestLayout();
        }

        public bool ExpandGroup(int groupPos)
        {
            bool added = expanded.Add(groupPos);
            RequestLayout();
            return added;
        }

        /// <summary>
        /// With no raw adapter, GetItemAtPosition returns null, and the Adapter property inherited
        /// from ListView is accepted though Layout ignores it. Android's ExpandableListView returns
        /// group and child items there and throws when given a plain list adapter.
        /// </summary>
        internal override IAdapter RawAdapter => null;

        internal override IEnumerable<View> Children => shown.Select(s => s.Row).Where(r => r != null).ToList();

        internal override void Layout()
        {
            var oldGroups = groups;
            var oldChildren = childRows;
            groups = new List<View>();
            childRows = new List<View>();
            shown = new List<(int, View, bool)>();
            int groupCount = adapter?.GroupCount ?? 0;
            for (int g = 0; g < groupCount; g++)
            {
                bool isExpanded = expanded.Contains(g);
                var group = adapter.GetGroupView(g, isExpanded, g < oldGroups.Count ? oldGroups[g] : null, this);
                if (group != null)
                    group.Parent = this;
                groups.Add(group);
                shown.Add((g, group, false));
                if (!isExpanded)
                    continue;
                int children = adapter.GetChildrenCount(g);
                for (int c = 0; c < children; c++)
                {
                    int recycled = childRows.Count;
                    var child = adapter.GetChildView(g, c, c == children - 1, recycled < oldChildren.Count ? oldChildren[recycled] : null, this);
                    if (child != null)
                        child.Parent = this;
                    childRows.Add(child);
                    shown.Add((g, child, true));
                }
            }
        }

        internal override void DescribeTree(Screen screen, int depth)
        {
            screen.Line(depth, (Id == 0 ? "-" : Screen.IdName(Id)) + " ExpandableListView (" + groups.Count + " groups)" + Marks());
            foreach (var (group, row, isChild) in shown)
            {
                screen.Line(depth + 1, (isChild ? "child of " : "group ") + group);
                if (row != null)
                    screen.Views(row, depth + 2);
            }
        }
    }
}
