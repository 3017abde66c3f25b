// Stand-in of the Java types the Xamarin.Android bindings expose: Java.Lang.Object (which wraps
// .NET values as Xamarin's conversions do), Java.Lang.String, Java.IO.File and Java.Util.Calendar.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Stands in for Java types, keeping .NET values in Object.Value so that Equals, hashing and
    /// ToString go by the wrapped value.
    /// </summary>
    public interface ICharSequence
    {
    }

    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        internal object Value;

        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Object { Value = value };

        public override string ToString() => Value != null ? Value.ToString() : base.ToString();

        public override bool Equals(object obj)
        {
            if (Value == null)
                return ReferenceEquals(this, obj);
            return obj is Object other && Equals(Value, other.Value);
        }

        public override int GetHashCode() => Value != null ? Value.GetHashCode() : base.GetHashCode();

        public void Dispose()
        {
        }
    }

    public class String : Object, ICharSequence
    {
        public String(string value)
        {
            Value = value;
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string AbsolutePath { get; }

        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File dir, string name) : this(System.IO.Path.Combine(dir.AbsolutePath, name))
        {
        }

        /// <summary>
        /// Java's mkdirs returns false when the folder already exists, but this stub returns true
        /// either way.
        /// </summary>
        public bool Mkdirs()
        {
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    /// <summary>Gregorian calendar in the local time zone; months count from 0 as in Java.</summary>
    public class Calendar : Java.Lang.Object
    {
        DateTime local = DateTime.Now;

        public static Calendar Instance => new Calendar();

        public void Set(int year, int month, int day)
        {
            local = new DateTime(year, 1, 1, local.Hour, local.Minute, local.Second, local.Millisecond, DateTimeKind.Local).AddMonths(month).AddDays(day - 1);
        }

        public long TimeInMillis
        {
            get => new DateTimeOffset(local).ToUnixTimeMilliseconds();
            set => local = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
        }

        /// <summary>The date as a .NET local time, for the stand-ins' own use.</summary>
        public DateTime ToDateTime() => local;

        public static Calendar FromDateTime(DateTime value) => new Calendar { local = DateTime.SpecifyKind(value, DateTimeKind.Local) };
    }
}
