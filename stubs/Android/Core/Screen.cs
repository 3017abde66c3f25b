// The device's text screen: the views of the top activity (or of a dialog) as lines of text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public sealed class Screen
    {
        readonly StringBuilder text = new StringBuilder();

        public void Line(int depth, string line) => text.Append(new string(' ', 2 * depth)).AppendLine(line);

        /// <summary>Prints a view and what is below it, if it is visible.</summary>
        public void Views(View view, int depth)
        {
            if (view != null && view.Visibility == ViewStates.Visible)
                view.DescribeTree(this, depth);
        }

        public override string ToString() => text.ToString();

        public static string IdName(int id) => id == 0 ? "-" : Res.Name("Id", id) ?? (id == Android.Resource.Id.Text1 ? "text1" : "0x" + id.ToString("x"));

        /// <summary>Every visible view from this one down, in screen order.</summary>
        public static IEnumerable<View> AllViews(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible)
                yield break;
            yield return root;
            foreach (var child in root.Children)
                foreach (var view in AllViews(child))
                    yield return view;
        }

        /// <summary>The visible texts of a view and its children, joined.</summary>
        public static string Texts(View root) =>
            string.Join(" ", AllViews(root).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
    }
}
