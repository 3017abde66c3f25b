// Stand-in of Android.Graphics: Color, drawables (by resource name), Bitmap and BitmapFactory, whose
// decoding and encoding are handed to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;
using StandIn;

namespace Android.Graphics
{
    /// <summary>
    /// Pixels are handled by SkiaSharp. Drawables keep only a resource name or a color and draw
    /// nothing.
    /// </summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Argb(int a, int r, int g, int b) => new Color((a << 24) | (r << 16) | (g << 8) | b);
        public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);
        public static Color Transparent => new Color(0);
        public static Color White => Rgb(255, 255, 255);
        public static Color Gray => Rgb(136, 136, 136);
        public static Color Blue => Rgb(0, 0, 255);

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        /// <summary>
        /// Android's ParseColor also accepts color names such as "red" and requires the leading #.
        /// Here a name fails with a FormatException from Convert.ToUInt32, and bare hex without #
        /// is read as a color.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            if (hex.Length == 6)
                hex = "FF" + hex;
            return new Color(unchecked((int)Convert.ToUInt32(hex, 16)));
        }

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => A == 0 ? "transparent" : A == 255 ? $"#{R:x2}{G:x2}{B:x2}" : $"#{A:x2}{R:x2}{G:x2}{B:x2}";
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn = 5
        }
    }

    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface DefaultBold = new Typeface();
    }

    /// <summary>An image in memory, decoded and encoded by SkiaSharp.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Pixels { get; }

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
            Webp = 2
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            using (var data = Pixels.Encode(skFormat, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public override string ToString() => $"bitmap {Width}x{Height}";
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>As Android: bounds only, or the pixels scaled down by InSampleSize; null when the file is no image.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts = null)
        {
            if (!File.Exists(pathName))
                return null;
            using (var codec = SKCodec.Create(pathName))
            {
                if (codec == null)
                    return null;
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var full = SKBitmap.Decode(codec);
                // As Android's decoder: the sample size is rounded down to a power of two.
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                if (sample == 1)
                    return new Bitmap(full);
                var scaled = full.Resize(new SKImageInfo(Math.Max(1, full.Width / sample), Math.Max(1, full.Height / sample)), new SKSamplingOptions(SKFilterMode.Linear));
                full.Dispose();
                if (opts != null)
                {
                    opts.OutWidth = scaled.Width;
                    opts.OutHeight = scaled.Height;
                }
                return new Bitmap(scaled);
            }
        }

    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable known by its resource name; the device prints the name.</summary>
    public class Drawable : Java.Lang.Object
    {
        internal string Name { get; set; }

        public Rect Bounds { get; set; } = new Rect(0, 0, 0, 0);

        internal static Drawable FromResource(int id)
        {
            var name = Res.Name("Drawable", id) ?? Res.Name("Mipmap", id);
            if (name == null)
                throw new Android.Content.Res.ResourcesNotFoundException("Resource ID #0x" + id.ToString("x"));
            // Every resource drawable gets bounds of 48 by 48, whatever its image. On Android a
            // drawable loaded from resources starts with empty bounds.
            return new Drawable { Name = name, Bounds = new Rect(0, 0, 48, 48) };
        }

        /// <summary>
        /// Both arguments are ignored, so no tint is applied, unlike Android.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public override string ToString() => Name ?? GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public override string ToString() => Color.ToString();
    }

    public class AnimationDrawable : Drawable
    {
        public bool IsRunning { get; private set; }
        public int NumberOfFrames { get; protected set; }

        public virtual void Start() => IsRunning = true;

        public virtual void Run() => Start();

        public override string ToString() => base.ToString() + (IsRunning ? " (running)" : "");
    }
}
