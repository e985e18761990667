// Stand-in for Android.App: the activity and its lifecycle, the application context, memory info,
// and Instrumentation, through which the device program drives an activity's lifecycle.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Activity : Context
    {
        public virtual Window Window { get; } = new Window();

        public virtual bool IsInMultiWindowMode => false;

        // The device never finishes its one activity; it only destroys it to recreate it.
        public bool IsFinishing => false;

        // Runs at once on the UI thread, else queues it there (as Android does).
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
        }

        // There is no native view tree: the device acts on the touched control itself.
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            return true;
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnResume(Activity activity) => activity.OnResume();

        public void CallActivityOnPause(Activity activity) => activity.OnPause();

        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
    }

    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            outInfo.TotalMem = 4L * 1024 * 1024 * 1024;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; set; }
        }
    }
}
