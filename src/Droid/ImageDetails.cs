/*
 * Keeps a file, a directory and a bitmap in static fields, so any code in the process can read or
 * replace them.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Provider;
using Java.IO;
using Android.Runtime;
using Android.Content.PM;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class ImageDetails
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;
    }
}
