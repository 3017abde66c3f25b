// Stand-in of the text widgets of Android.Widget and Android.Text: TextView, EditText, Button,
// ImageView, switches and the layouts; TextChanged and AfterTextChanged fire synchronously on every
// Text set, re-entrant as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using StandIn;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80,
        NumberFlagDecimal = 0x2000
    }

    public interface IEditable : IEnumerable<char>
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}

namespace Android.Widget
{
    using Android.Text;

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class TextView : View
    {
        string text = "";
        readonly Drawable[] compound = new Drawable[4];
        Color? textColor;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get => text;
            set
            {
                string old = text;
                string now = value ?? "";
                text = now;
                TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, old.Length, now.Length));
                // The Editable handed to AfterTextChanged is a fresh copy of the new text, so
                // changing it leaves Text as it was, unlike an Android EditText, whose watchers
                // get the view's own buffer.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(now)));
            }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        /// <summary>
        /// Null until SetTextColor is called, unlike Android, where the current text color is
        /// always a color, taken from the theme.
        /// </summary>
        public Color? CurrentTextColor => textColor;

        public void SetTextColor(Color color) => textColor = color;

        public Drawable[] GetCompoundDrawables() => compound.ToArray();

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            compound[0] = Load(left);
            compound[1] = Load(top);
            compound[2] = Load(right);
            compound[3] = Load(bottom);
        }

        /// <summary>
        /// Start and end always land on left and right here, unlike Android, which swaps them in a
        /// right-to-left layout.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) =>
            SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);

        static Drawable Load(int id) => id == 0 ? null : Drawable.FromResource(id);

        internal bool IsPassword => (InputType & (InputTypes)0xFFF) == (InputTypes.ClassText | InputTypes.TextVariationPassword);

        internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            Text = Res.Text(Res.Attr(e, "text"));
            Hint = Res.Text(Res.Attr(e, "hint"));
            compound[0] = Load(Res.Ref(Res.Attr(e, "drawableLeft") ?? Res.Attr(e, "drawableStart")));
            compound[2] = Load(Res.Ref(Res.Attr(e, "drawableRight") ?? Res.Attr(e, "drawableEnd")));
            switch (Res.Attr(e, "inputType"))
            {
                case "textPassword": InputType = InputTypes.ClassText | InputTypes.TextVariationPassword; break;
                case "textEmailAddress": InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress; break;
                case "numberDecimal": InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal; break;
                case "number": InputType = InputTypes.ClassNumber; break;
            }
        }

        internal override string Describe()
        {
            if (Id == 0 && string.IsNullOrEmpty(Text) && compound.All(d => d == null))
                return null;
            var line = (Id == 0 ? "-" : Screen.IdName(Id)) + " " + GetType().Name + " \"" + (IsPassword ? new string('*', Text.Length) : Text) + "\"";
            if (string.IsNullOrEmpty(Text) && Hint != null)
                line += " hint=\"" + Hint + "\"";
            if (compound[0] != null)
                line += " left=" + compound[0];
            if (compound[2] != null)
                line += " right=" + compound[2];
            return line + Marks();
        }

        sealed class Editable : List<char>, IEditable
        {
            public Editable(string text) : base(text)
            {
            }

            public override string ToString() => new string(ToArray());
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// Any index is stored as given, unlike Android, which throws when it lies outside the
        /// text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
            Click += (s, e) => Checked = !Checked;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        internal override string Describe() => base.Describe() + (Checked ? " on" : " off");

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>What the view shows: a drawable name, a bitmap or a file.</summary>
        public string Showing { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Showing = drawable?.ToString();

        public void SetImageResource(int resId) => Showing = Drawable.FromResource(resId).ToString();

        public void SetImageURI(Android.Net.Uri uri) => Showing = uri?.ToString();

        internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            var src = Res.Attr(e, "src");
            if (src != null)
                SetImageResource(Res.Ref(src));
        }

        internal override string Describe()
        {
            if (Id == 0 && Showing == null)
                return null;
            return (Id == 0 ? "-" : Screen.IdName(Id)) + " " + GetType().Name + (Showing == null ? "" : " image=" + Showing) + Marks();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// The three gravity setters drop their argument and nothing reads it back, unlike Android,
        /// where gravity places the children.
        /// </summary>
        public void SetGravity(GravityFlags gravity)
        {
        }

        public void SetHorizontalGravity(GravityFlags gravity)
        {
        }

        public void SetVerticalGravity(GravityFlags gravity)
        {
        }

        internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            Orientation = Res.Attr(e, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
        }

        public void SetHorizontalGravity(GravityFlags gravity)
        {
        }

        public void SetVerticalGravity(GravityFlags gravity)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        public Toast(Context context)
        {
        }

        public View View { get; set; }
        public ToastLength Duration { get; set; }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show() => Device.Current.ShowToast(Screen.Texts(View));

        /// <summary>
        /// Does nothing, unlike Android, which hides the toast if it is showing or waiting.
        /// </summary>
        public void Cancel()
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// With no limit set, MinDate and MaxDate allow any date here, unlike Android, whose picker
        /// defaults to the years 1900 to 2100.
        /// </summary>
        public long MinDate { get; set; } = long.MinValue;
        public long MaxDate { get; set; } = long.MaxValue;
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        internal DateTime Date => new DateTime(Year, Month + 1, DayOfMonth);
        // As on Android, the milliseconds are read in the device's time zone.
        internal DateTime Min => MinDate == long.MinValue ? DateTime.MinValue : DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
        internal DateTime Max => MaxDate == long.MaxValue ? DateTime.MaxValue.Date : DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;

        internal bool Allows(DateTime date) => date.Date >= Min && date.Date <= Max;

        /// <summary>
        /// The date is stored without being kept within MinDate and MaxDate, unlike Android, which
        /// clamps it into that range.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }
}
