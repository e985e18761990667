// Stand-in for Xamarin.Forms' Android platform start (Forms.Init): installs what Xamarin.Forms needs
// to run with no native renderer on the made-up device (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            var metrics = activity.Resources.DisplayMetrics;
            // As Android's Forms does: a smallest width of 600dp or more is a tablet.
            Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo(metrics);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            ExpressionSearch.Default = new FieldSearch();
            IsInitialized = true;
        }

        // Finds the views that a RelativeLayout bounds expression reads (fields of its closure).
        sealed class FieldSearch : IExpressionSearch
        {
            public List<T> FindObjects<T>(Expression expression) where T : class
            {
                var visitor = new Visitor();
                visitor.Visit(expression);
                return visitor.Found.OfType<T>().ToList();
            }

            sealed class Visitor : ExpressionVisitor
            {
                public readonly List<object> Found = new List<object>();

                protected override Expression VisitMember(MemberExpression node)
                {
                    if (node.Expression is ConstantExpression constant && node.Member is FieldInfo field)
                        Found.Add(field.GetValue(constant.Value));
                    return base.VisitMember(node);
                }
            }
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
            {
                PixelScreenSize = new Size(metrics.WidthPixels, metrics.HeightPixels);
                ScalingFactor = metrics.Density;
                ScaledScreenSize = new Size(metrics.WidthPixels / ScalingFactor, metrics.HeightPixels / ScalingFactor);
                CurrentOrientation = metrics.WidthPixels > metrics.HeightPixels ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize { get; }

            public override Size ScaledScreenSize { get; }

            public override double ScalingFactor { get; }
        }

        sealed class AndroidTicker : Ticker
        {
            // No frames are drawn, so animations go straight to their end.
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// This gives an empty dictionary here, so none of the Device.Styles keys are defined.
            /// The Android resources provider of Xamarin.Forms fills in those styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties, kept in the app's files folder as Android's Forms keeps them.
        sealed class Deserializer : IDeserializer
        {
            static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = null;
                if (File.Exists(FilePath))
                    using (var stream = File.OpenRead(FilePath))
                        properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                return Task.FromResult(properties ?? new Dictionary<string, object>());
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly HashSet<Timer> timers = new HashSet<Timer>();
            readonly global::Android.Content.Context context;

            public AndroidPlatformServices(global::Android.Content.Context context)
            {
                this.context = context;
            }

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            /// <summary>
            /// The theme is always light here. Android's Forms reads it from the night mode of the
            /// device configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            // Android's text sizes (sp) for the named sizes.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return typeof(Entry).IsAssignableFrom(targetElementType) ? 18 : 14;
                }
            }

            /// <summary>
            /// Every name gives Color.Default here. Android's Forms looks the name up among
            /// Android's colour resources.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false))
                    return new MemoryStream(await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }

            /// <summary>
            /// This returns null here. Android's Forms returns a wrapper over the application's
            /// isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => null;

            public void OpenUriAction(Uri uri)
            {
                context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
            }

            // Runs the callback on the UI thread after each interval while it returns true.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (timers)
                            timers.Remove(timer);
                }));
                lock (timers)
                    timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
                global::Android.Util.Log.Info("ActivityManager", "finish");
            }

            // Measures a control as Android would lay it out: text at about 0.55em a character,
            // wrapped to the width given, inside the control's own padding and minimum size.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                switch (view)
                {
                    case Label l: return MeasureText(l.FormattedText?.ToString() ?? l.Text, l.FontSize, widthConstraint, 0, 0, 0, 0);
                    case Button b: return MeasureText(b.Text, b.FontSize, widthConstraint, 32, 20, 64, 48);
                    case Entry e: return MeasureText(string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, widthConstraint, 8, 26, 48, 48);
                    case Editor e: return MeasureText(string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, widthConstraint, 8, 26, 48, 48);
                    case SearchBar s: return MeasureText(string.IsNullOrEmpty(s.Text) ? s.Placeholder : s.Text, s.FontSize, widthConstraint, 56, 26, 120, 48);
                    case Picker p: return MeasureText(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : p.Title, p.FontSize, widthConstraint, 8, 26, 48, 48);
                    case DatePicker d: return MeasureText(d.Date.ToString(d.Format), d.FontSize, widthConstraint, 8, 26, 48, 48);
                    case TimePicker t: return MeasureText(DateTime.Today.Add(t.Time).ToString(t.Format), t.FontSize, widthConstraint, 8, 26, 48, 48);
                    case Switch _: return new SizeRequest(new Size(60, 48));
                    case Stepper _: return new SizeRequest(new Size(100, 48));
                    case Slider _: return new SizeRequest(new Size(200, 48), new Size(48, 48));
                    case WebView _: return new SizeRequest(new Size(300, 300), new Size(40, 40));
                    default: return new SizeRequest(new Size(40, 40));
                }
            }

            static SizeRequest MeasureText(string text, double fontSize, double widthConstraint, double padWidth, double padHeight, double minWidth, double minHeight)
            {
                var lines = (text ?? "").Split('\n');
                var charWidth = fontSize * 0.55;
                var available = double.IsPositiveInfinity(widthConstraint) ? double.MaxValue : Math.Max(charWidth, widthConstraint - padWidth);
                double width = 0;
                int count = 0;
                foreach (var line in lines)
                {
                    var lineWidth = line.Length * charWidth;
                    width = Math.Max(width, Math.Min(lineWidth, available));
                    // A line wider than the space available wraps. At size 14, 20 characters are
                    // 154 wide, so in 100 of space they take ceil(1.54) = 2 lines. An empty line
                    // still counts as one line.
                    count += Math.Max(1, (int)Math.Ceiling(lineWidth / available));
                }
                var size = new Size(Math.Max(minWidth, width + padWidth), Math.Max(minHeight, count * fontSize * 1.2 + padHeight));
                return new SizeRequest(size, new Size(Math.Min(size.Width, minWidth + padWidth), size.Height));
            }
        }
    }
}
