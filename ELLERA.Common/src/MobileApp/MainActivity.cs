/*
 * The Android entry activity. On a fresh start it gathers device facts into MobileDeviceData,
 * hands them to the data service provider, initialises Essentials and Forms, and loads a shared
 * XFApp. A static one-shot timer asks XFApp to show PIN entry when it expires; each touch-down and
 * each reload of the auto-logout setting restarts it. A return from the background also asks for
 * the PIN. When the activity is recreated with saved state, it skips that setup and sends
 * ReloadApp. The handler subscribed on the first start then reinitialises on the new activity and
 * reloads the kept XFApp.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using ELLERA.Common;
using ELLERA.Common.Extensions;
using ELLERA.Common.Helpers;
using ELLERA.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Settings = Android.Provider.Settings;

namespace MobileApp
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Static, so the value outlives a recreated activity; LoadPinTimeoutSetting overwrites it
        /// from a number of minutes.
        /// </summary>
        private static double PinTimerTimeoutMS = 3600000;
        /// <summary>
        /// With AutoReset false the timer fires once per Start, and ResetPinTimer starts it again.
        /// </summary>
        private static System.Timers.Timer PinTimer = new System.Timers.Timer() { AutoReset = false };

        /// <summary>
        /// Static, so a recreated activity can reload this same app instance instead of building a
        /// new one.
        /// </summary>
        static ELLERA.Common.XFApp xfApp = null;

        private System.Timers.ElapsedEventHandler _pinTimerElapsed;

        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so the base class uses these layouts.
            ToolbarResource = Resource.Layout.Toolbar;
            TabLayoutResource = Resource.Layout.Tabbs;

            base.OnCreate(bundle);
            PlatformUtil.CurrentActivity = this;

            ActivityManager activityManager = (ActivityManager)Android.App.Application.Context.GetSystemService(Context.ActivityService);
            ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
            ActivityManager.MemoryInfo memInfoAvail = new ActivityManager.MemoryInfo();
            // The TotalMem from this call, in bytes, is sent with the device data.
            activityManager.GetMemoryInfo(memInfoAvail);

            // A non-null bundle means the activity is being recreated. All setup below is skipped,
            // and the ReloadApp handler from the first start takes over.
            if (bundle != null)
            {
                MessagingCenter.Send(this, "ReloadApp", bundle);
                return;
            }

            // Height and width are converted from pixels to dp, and the device id is the Android
            // ID prefixed with AID-.
            var deviceData = new MSLService.MobileDeviceData(Build.VERSION.Release,
                                       ConvertPixelsToDp(Resources.DisplayMetrics.HeightPixels),
                                       ConvertPixelsToDp(Resources.DisplayMetrics.WidthPixels),
                                       memInfoAvail.TotalMem,
                                       getDeviceModel(),
                                       "AID-" + Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId),
                                       "Android",
                                       PlatformUtil.GetApplicationVersion());

            var fhProvider = new FhDataServiceProvider(deviceData);
            XFApp.Init(typeof(XFApp).Assembly, fhProvider);

            Platform.Init(this, bundle);
            Forms.Init(this, bundle);

            xfApp = new XFApp();
            LoadApplication(xfApp);
            SetAppTheme();

            if (bundle == null)
            {
                // System.Timers.Timer fires on a thread-pool thread, so the handler moves to the
                // UI thread before it shows the PIN and rearms the timer.
                _pinTimerElapsed = (s, e) =>
                {
                    this.RunOnUiThread(() =>
                    {
                        XFApp.OnShowPinEntryIfUserIsLoggedIn();
                        LoadPinTimeoutSetting();
                    });
                };
                // The timer is static, so OnDestroy removes this handler when the activity
                // finishes.
                PinTimer.Elapsed += _pinTimerElapsed;

                LoadPinTimeoutSetting();
                // A change to the auto-logout setting reapplies the timeout and restarts the
                // count.
                MessagingCenter.Subscribe<GlobalSettings>(this, GlobalSettings.AutoLogoutSettingChanged, (gs) =>
                {
                    LoadPinTimeoutSetting();
                });

                MessagingCenter.Subscribe<MainActivity, Bundle>(this, "ReloadApp", OnReloadApp);
            }
        }

        public void ReLoadApp(ELLERA.Common.XFApp app)
        {
            LoadApplication(app);
            SetAppTheme();
        }

        /// <summary>
        /// ma is the activity that sent ReloadApp, which can be a newer instance than this one.
        /// Forms is reinitialised on it before xfApp is reloaded.
        /// </summary>
        void OnReloadApp(MainActivity ma, Bundle bundy)
        {
            Platform.Init(ma, bundy);
            Forms.Init(ma, bundy);
            ma.ReLoadApp(xfApp);

            this.RunOnUiThread(() =>
            {
            });
        }

        private void SetAppTheme()
        {
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            // For example, 1920 pixels at density 3.0 gives 640 dp; the cast truncates any
            // fraction.
            var dp = (int)((pixelValue) / Resources.DisplayMetrics.Density);
            return dp;
        }

        public override void OnBackPressed()
        {
        }
        
        // needed to fix a problem where switching between too many apps causes the app to 'reload' with a fresh instance
        bool _IsInBackground = false;

        protected override void OnResume()
        {
            // https://developer.android.com/guide/topics/ui/multi-window
            base.OnResume();

            // Set only by OnPause, so the first resume after creation does not ask for the PIN.
            if (_IsInBackground)
            {
                if ((int)Android.OS.Build.VERSION.SdkInt > 23 /*Marshmallow @ API 23, Android 6.0 https://source.android.com*/ && !IsInMultiWindowMode)
                {
                    // Do work when app is not in MultiWindow Mode & resumed from background
                    XFApp.OnShowPinEntryIfUserIsLoggedIn();
                }
                else
                {
                    // Do work when app is in MultiWindow Mode or on an older Android version & resumed from background
                    XFApp.OnShowPinEntryIfUserIsLoggedIn();
                }
                _IsInBackground = false;
            }
        }

        protected override void OnPause()
        {
            // Any pause counts, so the next resume asks for the PIN.
            _IsInBackground = true;
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // The subscriptions are removed only when the activity is finishing. On a recreation
            // they stay, so the new instance's ReloadApp still reaches the handler.
            if (IsFinishing)
            {
                PinTimer.Elapsed -= _pinTimerElapsed;
                MessagingCenter.Unsubscribe<GlobalSettings>(this, GlobalSettings.AutoLogoutSettingChanged);
                MessagingCenter.Unsubscribe<MainActivity, Bundle>(this, "ReloadApp");
            }
            base.OnDestroy();
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            try
            {
                // The event is dispatched first, and then a touch-down restarts the inactivity
                // timer; moves and releases do not restart it.
                var result = base.DispatchTouchEvent(ev);
                if (ev.ActionMasked == MotionEventActions.Down)
                {
                    ResetPinTimer();
                }

                return result;
            }
            catch (Exception)
            {
                // An exception during dispatch is caught, and the touch is reported as not
                // handled.
                return false;
            }
        }

        private void LoadPinTimeoutSetting()
        {
            // The setting is in minutes, with a default of 60. For example, 15 gives 900000 ms.
            int timeout = GlobalSettings.Singleton.GetAppSetting<int>(GlobalSettings.AutoLogoutSettingKeyName, 60);
            PinTimerTimeoutMS = (double)(timeout * 60 * 1000);
            // A non-positive interval cannot be used, because Timer.Interval throws on values of
            // zero or less.
            if (PinTimerTimeoutMS <= 0)
            {
                PinTimerTimeoutMS = 10000; // Auto logout can't be zero, so we'll fall back to a 10 second timeout
            }
            ResetPinTimer();
        }

        private void ResetPinTimer()
        {
            // Stopping before the Interval changes and starting again makes the full timeout count
            // from now.
            PinTimer.Stop();
            PinTimer.Interval = PinTimerTimeoutMS;
            PinTimer.Start();
        }

		public string getDeviceModel()
		{
			string manuf = Android.OS.Build.Manufacturer;
			string model = Android.OS.Build.Model;
			// Keeps the maker from appearing twice. With manufacturer X, model "X 10" is returned
			// as is, and model "10" becomes "X 10". The check is case-sensitive.
			if (model.StartsWith(manuf))
			{
				return model;
			}
			return manuf + " " + model;
		}
    }
}
