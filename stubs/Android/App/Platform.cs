// Stand-in of the smaller platform services the app calls: connectivity (a network state the device
// switches), the telephony device id, Uri, MediaStore intents, and the namespaces the app names in
// using lines.
using System;
using System.Linq;
using System.IO;
using Android.Content;
using StandIn;

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>Null while the device's network is off, as Android answers with no active network.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo() : null;
    }

    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Path => value.StartsWith("file://") ? value.Substring(7) : new System.Uri(value).AbsolutePath;

        public override string ToString() => value;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>The device's IMEI: made once for each device data folder and kept there.</summary>
        public string DeviceId
        {
            get
            {
                var file = Path.Combine(Device.Current.DataDir, "device_id");
                if (!File.Exists(file))
                    File.WriteAllText(file, "35" + string.Concat(Guid.NewGuid().ToByteArray().Select(b => (b % 10).ToString())).Substring(0, 13));
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
    }
}

namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object
    {
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}
