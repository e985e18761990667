// Stand-in for Android.Content (context, intents, package manager, resources) on a made-up device;
// what an activity would start is written to the log instead.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string WindowService = "window";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService: return new ActivityManager();
                case WindowService: return new WindowManager();
                default: return null;
            }
        }

        public virtual Resources Resources => Resources.System;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual string PackageName => PackageManager.AppPackageName;

        public virtual void StartActivity(Intent intent)
        {
            Log.Info("ActivityManager", "START " + intent);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public override string ToString() => "{act=" + Action + " dat=" + Data + "}";
    }
}

namespace Android.Content.PM
{
    [System.Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    [System.Flags]
    public enum PackageInfoFlags
    {
    }

    // Knows the one installed package: the app, as its AndroidManifest.xml declares it.
    public class PackageManager : Java.Lang.Object
    {
        internal const string AppPackageName = "mobileapp.mobileapp";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package throws InvalidOperationException in this stub, unlike Android,
            // which throws PackageManager.NameNotFoundException.
            if (packageName != AppPackageName)
                throw new System.InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = packageName, VersionName = "1.0" };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // The device's screen; the device program sets its size before the activity starts.
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// The screen is a fixed 1920 by 1200 at density 1.5, unlike Android, which reports the
        /// real display.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1920, HeightPixels = 1200, Density = 1.5f };
    }
}
