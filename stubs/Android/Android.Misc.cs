// Stand-in for the smaller Android namespaces the app names: Util (display metrics, log),
// Graphics (colour), Net (uri), Provider (secure settings) and Widget.
using System;

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }

    // The device's log: what the app opened or dialled, and errors; the device program prints it.
    public static class Log
    {
        public static event Action<string> Written;

        public static int Info(string tag, string msg)
        {
            var line = tag + ": " + msg;
            var written = Written;
            if (written != null)
                written(line);
            else
                Console.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        }

        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        sealed class StringUri : Uri
        {
            readonly string text;

            public StringUri(string text)
            {
                this.text = text ?? throw new ArgumentNullException(nameof(text));
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                return name == AndroidId ? "5a3f0c9e1b2d4e67" : null;
            }
        }
    }
}

namespace Android.Widget
{
    // The app imports this namespace but uses none of its widgets.
    public sealed class Toast : Java.Lang.Object
    {
    }
}
