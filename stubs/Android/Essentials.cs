// Stand-in for Xamarin.Essentials' Android-only Platform.Init (the netstandard Essentials has none).
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static global::Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }
}
