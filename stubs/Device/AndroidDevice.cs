// Stand-in for the Android device: starts the app through MainActivity on a UI thread, shows the
// top page as text and takes typed touches (see README). Tests can drive it in-process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Emulator
{
    public sealed class AndroidDevice
    {
        readonly Instrumentation instrumentation = new Instrumentation();
        readonly StringBuilder log = new StringBuilder();
        readonly List<Touchable> touchables = new List<Touchable>();
        readonly HashSet<Cell> appearedCells = new HashSet<Cell>();
        readonly HashSet<Element> rendered = new HashSet<Element>();

        public MobileApp.MainActivity Activity { get; private set; }

        // How long the UI thread must stay idle before the screen is printed, and the longest wait.
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        public string Start(bool phone)
        {
            // Android gives every app its files folder (the app keeps its database there).
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
            var metrics = Resources.System.DisplayMetrics;
            // The screens are fixed. The phone is 1080 by 1920 pixels at density 3, which is 360
            // dp at its smallest side, so Forms.Init makes it a phone. The other screen is 1920 by
            // 1200 at density 1.5, which is 800 dp, so it becomes a tablet.
            metrics.WidthPixels = phone ? 1080 : 1920;
            metrics.HeightPixels = phone ? 1920 : 1200;
            metrics.Density = phone ? 3f : 1.5f;
            // The device's locale, which its apps run in: the seed's practices are US practices.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            Android.Util.Log.Written += OnLog;
            Looper.UncaughtException += OnError;
            using (var ready = new ManualResetEventSlim())
            {
                // The looper thread must set MainLooper before anything posts to it, which is why
                // the code waits on ready.
                new Thread(() => { Looper.PrepareMainLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true, Name = "main" }.Start();
                ready.Wait();
            }
            OnUi(() =>
            {
                Activity = new MobileApp.MainActivity();
                instrumentation.CallActivityOnCreate(Activity, null);
                instrumentation.CallActivityOnResume(Activity);
            });
            return Settle(null);
        }

        public void Stop()
        {
            Android.Util.Log.Written -= OnLog;
            Looper.UncaughtException -= OnError;
            Looper.MainLooper?.Quit();
        }

        void OnLog(string line)
        {
            lock (log)
                log.AppendLine("> " + line);
        }

        void OnError(Exception ex)
        {
            lock (log)
                log.AppendLine("! " + ex.GetType().Name + ": " + ex.Message);
            Console.Error.WriteLine(ex);
        }

        public string Screen() => Settle(null);

        // Runs one command line (tap, type, pick, toggle, answer, back, pause, resume, recreate,
        // show, quit) and returns what was logged and then the screen.
        public string Command(string line)
        {
            var words = (line ?? "").Trim().Split(new[] { ' ' }, 2);
            var verb = words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var args = rest.Split(new[] { ' ' }, 2);
            var value = args.Length > 1 ? args[1] : "";
            string error = null;
            switch (verb)
            {
                case "":
                case "show": break;
                case "tap": error = OnUi(() => Touch(Lookup(rest), t => Tap(t))); break;
                case "type": error = OnUi(() => Touch(Lookup(args[0]), t => Type(t, value))); break;
                case "pick": error = OnUi(() => Touch(Lookup(args[0]), t => Pick(t, value))); break;
                case "toggle": error = OnUi(() => Touch(Lookup(args[0]), t => Toggle(t))); break;
                case "answer": error = OnUi(() => Touch(FindAnswer(rest), t => Tap(t))); break;
                case "back": OnUi(Back); break;
                case "pause": OnUi(() => instrumentation.CallActivityOnPause(Activity)); break;
                case "resume": OnUi(() => instrumentation.CallActivityOnResume(Activity)); break;
                case "recreate": OnUi(Recreate); break;
                case "quit": Stop(); return "";
                default: error = "unknown command: " + verb; break;
            }
            return Settle(error);
        }

        // The number of the first touchable element on the last screen whose text is, or else contains, the text.
        public int Find(string text) => Lookup(text)?.Number ?? 0;

        // Android destroys the activity and creates it again with its saved state.
        void Recreate()
        {
            instrumentation.CallActivityOnPause(Activity);
            instrumentation.CallActivityOnDestroy(Activity);
            Activity = new MobileApp.MainActivity();
            instrumentation.CallActivityOnCreate(Activity, new Bundle());
            instrumentation.CallActivityOnResume(Activity);
        }

        string Settle(string error)
        {
            var end = DateTime.UtcNow + MaxWait;
            do
            {
                // A device lays out on every frame, but here the top page is laid out only between
                // idle waits. The round repeats while the app looks busy, up to MaxWait.
                Looper.MainLooper.WaitIdle(Quiet, MaxWait);
                OnUi(LayoutTop);
                Looper.MainLooper.WaitIdle(Quiet, MaxWait);
            }
            while (OnUi(IsBusy) && DateTime.UtcNow < end);
            var screen = OnUi(Render);
            string logged;
            lock (log)
            {
                logged = log.ToString();
                log.Clear();
            }
            return logged + (error != null ? "! " + error + "\n" : "") + screen;
        }

        static void OnUi(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                if (Looper.MainLooper.Post(() => { try { action(); } finally { done.Set(); } }))
                    done.Wait();
            }
        }

        static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            OnUi(() => { result = func(); });
            return result;
        }

        static Page TopPage()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        static Page ShownPage(Page page)
        {
            while (page is NavigationPage nav && nav.CurrentPage != null)
                page = nav.CurrentPage;
            return page;
        }

        static void LayoutTop()
        {
            if (!Forms.IsInitialized)
                return;
            var size = Device.Info.ScaledScreenSize;
            // The page gets the whole scaled screen, which is 360 by 640 on the phone. No room is
            // kept for the status bar, as a device would keep.
            TopPage()?.Layout(new Rectangle(0, 0, size.Width, size.Height));
        }

        // The app shows it is waiting (a running activity indicator, or a busy page).
        static bool IsBusy()
        {
            var page = ShownPage(TopPage());
            return page != null && (page.IsBusy || page.Descendants().OfType<ActivityIndicator>().Any(a => a.IsRunning && Visible(a)));
        }

        static bool Visible(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement ve && !Shown(ve))
                    return false;
            return true;
        }

        // Hidden, or made fully transparent, an element is not on the screen.
        static bool Shown(VisualElement element) => element.IsVisible && element.Opacity > 0;

        // ---- touches ----

        sealed class Touchable
        {
            public int Number;
            public string Text;
            public object Target;        // the element, toolbar item, cell or dialog
            public ListView List;        // for a list row
            public int Row;
            public string Answer;        // for a dialog button
        }

        Touchable Lookup(string text)
        {
            // A number selects by the numbering of the last screen. Only text that is not a number
            // is matched, first exactly (ignoring case), then by containment.
            if (int.TryParse(text, out var number))
                return touchables.FirstOrDefault(t => t.Number == number);
            return touchables.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? touchables.FirstOrDefault(t => t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        Touchable FindAnswer(string text)
        {
            var dialog = FormsAppCompatActivity.Dialogs.LastOrDefault();
            return touchables.FirstOrDefault(t => t.Target == dialog && dialog != null && string.Equals(t.Answer, text, StringComparison.OrdinalIgnoreCase));
        }

        // A touch goes down and up through the activity, then acts on the control.
        string Touch(Touchable touchable, Func<Touchable, string> act)
        {
            if (touchable == null)
                return "nothing to touch there";
            var dialog = FormsAppCompatActivity.Dialogs.LastOrDefault();
            if (dialog != null && touchable.Target != dialog)
                return "a dialog is open: answer it first";
            var now = Environment.TickCount;
            // Both events carry position 0,0 and the same time. The control acted on is the chosen
            // touchable, not whatever lies under the touch as on a device.
            Activity.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 0, 0, 0));
            Activity.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, 0, 0, 0));
            // The down and up events are dispatched even when the element is disabled; only the
            // action itself is refused.
            if (touchable.Target is VisualElement ve && !ve.IsEnabled)
                return "it is disabled";
            return act(touchable);
        }

        string Tap(Touchable t)
        {
            switch (t.Target)
            {
                case AlertArguments alert:
                    FormsAppCompatActivity.Dismiss(alert);
                    // The result is true only for the Accept button. Cancel gives false, and so
                    // does Back.
                    alert.SetResult(t.Answer == alert.Accept);
                    break;
                case ActionSheetArguments sheet:
                    FormsAppCompatActivity.Dismiss(sheet);
                    sheet.SetResult(t.Answer);
                    break;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Cell cell:
                    ((IListViewController)t.List).NotifyRowTapped(t.Row, cell);
                    break;
                case Button button:
                    var controller = (IButtonController)button;
                    controller.SendPressed();
                    controller.SendReleased();
                    controller.SendClicked();
                    break;
                case Xamarin.Forms.ImageButton imageButton:
                    var imageController = (IButtonController)imageButton;
                    imageController.SendPressed();
                    imageController.SendReleased();
                    imageController.SendClicked();
                    break;
                case Switch _:
                case CheckBox _:
                    return Toggle(t);
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                case VisualElement input:
                    input.Focus();
                    break;
            }
            return null;
        }

        // Types the text into the field and presses the keyboard's Done key, which leaves the field.
        string Type(Touchable t, string text)
        {
            switch (t.Target)
            {
                case InputView input when !input.IsReadOnly:
                    input.Focus();
                    // The whole text is set at once, so TextChanged fires one time rather than
                    // once per key as with a real keyboard.
                    input.Text = text;
                    (input as IEntryController)?.SendCompleted();
                    (input as IEditorController)?.SendCompleted();
                    ((input as SearchBar) as ISearchBarController)?.OnSearchButtonPressed();
                    input.Unfocus();
                    return null;
                case Stepper stepper when double.TryParse(text, out var number):
                    stepper.Value = number;
                    return null;
                case Slider slider when double.TryParse(text, out var number):
                    slider.Value = number;
                    return null;
                default:
                    return "can't type there";
            }
        }

        // Opens the picker, chooses the item (or the date or time) and closes it.
        string Pick(Touchable t, string item)
        {
            switch (t.Target)
            {
                case Picker picker:
                    // An item name is matched first, ignoring case. If no name matches, a number
                    // within range is taken as the index.
                    var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0 && !(int.TryParse(item, out index) && index >= 0 && index < picker.Items.Count))
                        return "no item " + item;
                    picker.Focus();
                    picker.SelectedIndex = index;
                    picker.Unfocus();
                    return null;
                case DatePicker datePicker when DateTime.TryParse(item, out var date):
                    datePicker.Focus();
                    datePicker.Date = date.Date;
                    datePicker.Unfocus();
                    return null;
                case TimePicker timePicker when TimeSpan.TryParse(item, out var time):
                    timePicker.Focus();
                    timePicker.Time = time;
                    timePicker.Unfocus();
                    return null;
                default:
                    return "can't pick " + item + " there";
            }
        }

        string Toggle(Touchable t)
        {
            switch (t.Target)
            {
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return null;
                default:
                    return "can't toggle that";
            }
        }

        // Back closes the keyboard or an open list, else cancels a dialog, else goes to the activity.
        void Back()
        {
            var focused = TopPage()?.Descendants().OfType<VisualElement>().FirstOrDefault(e => e.IsFocused);
            var dialog = FormsAppCompatActivity.Dialogs.LastOrDefault();
            if (focused != null)
                focused.Unfocus();
            else if (dialog is AlertArguments alert)
            {
                FormsAppCompatActivity.Dismiss(alert);
                alert.SetResult(false);
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                FormsAppCompatActivity.Dismiss(sheet);
                sheet.SetResult(null);
            }
            else
                Activity.OnBackPressed();
        }

        // ---- the screen ----

        // Lines are collected first, so that a control covered by another that takes touches (the
        // app's dialogs lay a tappable layer over the page) is shown with no number.
        readonly List<Tuple<int, Touchable, string>> lines = new List<Tuple<int, Touchable, string>>();

        string Render()
        {
            touchables.Clear();
            rendered.Clear();
            lines.Clear();
            var page = ShownPage(TopPage());
            if (page == null)
                return "(no page)\n";
            Line(0, null, "# " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title));
            foreach (var item in page.ToolbarItems.Where(i => i.IsEnabled))
                Line(0, Add(item, item.Text), "(" + item.Text + ")");
            Walk(page, 0, false);
            // A list opened on a picker that is not on view (the app opens hidden pickers with Focus).
            foreach (var picker in page.Descendants().OfType<Picker>().Where(p => p.IsFocused && !rendered.Contains(p)))
                WalkPicker(picker, 0);
            foreach (var dialog in FormsAppCompatActivity.Dialogs)
                WalkDialog(dialog);

            // Numbers are assigned after covered controls are removed, so they count only the
            // controls left. For example, three touchables with the second one covered are shown
            // as [1] and [2].
            var covered = touchables.Where(Covered).ToList();
            touchables.RemoveAll(covered.Contains);
            for (var i = 0; i < touchables.Count; i++)
                touchables[i].Number = i + 1;
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                sb.Append(' ', line.Item1);
                if (line.Item2 != null && line.Item2.Number > 0)
                    sb.Append('[').Append(line.Item2.Number).Append("] ");
                sb.AppendLine(line.Item3);
            }
            return sb.ToString();
        }

        Touchable Add(object target, string text, ListView list = null, int row = 0, string answer = null)
        {
            var t = new Touchable { Target = target, Text = text ?? "", List = list, Row = row, Answer = answer };
            touchables.Add(t);
            return t;
        }

        void Line(int indent, Touchable touchable, string text)
        {
            lines.Add(Tuple.Create(indent, touchable, text));
        }

        // Prints the element and what it holds; inside a touchable container (summary) the plain
        // texts were already joined into the container's line.
        void Walk(Element element, int indent, bool summary)
        {
            if (element is VisualElement ve)
            {
                if (!Shown(ve))
                    return;
                if (!ve.IsPlatformEnabled)
                    FormsAppCompatActivity.Enable(ve);
            }
            rendered.Add(element);
            var text = Describe(element);
            var taps = element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (element is ListView list)
            {
                WalkList(list, indent);
                return;
            }
            if (element is Picker picker)
            {
                WalkPicker(picker, indent);
                return;
            }
            if (taps || IsInput(element))
            {
                var shown = text ?? Summary(element);
                if (shown == "")
                    shown = "(area)";
                Line(indent, Add(element, shown), shown + (element is VisualElement e && !e.IsEnabled ? " (disabled)" : ""));
                if (text == null)
                {
                    foreach (var child in Children(element))
                        Walk(child, indent + 2, true);
                }
                return;
            }
            if (text != null)
            {
                if (!summary)
                    Line(indent, null, text);
                return;
            }
            var inner = element is Frame ? indent + 2 : indent;
            foreach (var child in Children(element))
                Walk(child, inner, summary);
        }

        void WalkPicker(Picker picker, int indent)
        {
            rendered.Add(picker);
            var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
            var title = string.IsNullOrEmpty(picker.Title) ? "picker" : picker.Title;
            var text = "{" + title + ": " + selected + "}" + (picker.IsFocused ? " (open)" : "");
            Line(indent, Add(picker, title), text + (picker.IsEnabled ? "" : " (disabled)"));
            foreach (var item in picker.Items)
                Line(indent + 4, null, "- " + item);
        }

        void WalkList(ListView list, int indent)
        {
            if (list.Header is View header)
                Walk(header, indent, false);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var row = 0; row < items.Count; row++)
            {
                var cell = items[row];
                // Each row is sent ItemAppearing the first time it is rendered, whether or not a
                // device would have scrolled it into view. The appearedCells set keeps it from
                // being sent again on later screens.
                if (appearedCells.Add(cell))
                    ((IListViewController)list).SendCellAppearing(cell);
                switch (cell)
                {
                    case TextCell textCell:
                        var text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail);
                        Line(indent + 2, Add(cell, text, list, row), text);
                        break;
                    case ViewCell viewCell when viewCell.View != null:
                        var summary = Summary(viewCell.View);
                        Line(indent + 2, Add(cell, summary, list, row), summary);
                        Walk(viewCell.View, indent + 4, true);
                        break;
                }
            }
            if (list.Footer is View footer)
                Walk(footer, indent, false);
        }

        void WalkDialog(object dialog)
        {
            if (dialog is AlertArguments alert)
            {
                Line(0, null, "<alert: " + alert.Title + ">");
                if (!string.IsNullOrEmpty(alert.Message))
                    Line(2, null, alert.Message);
                foreach (var button in new[] { alert.Accept, alert.Cancel }.Where(b => b != null))
                    Line(2, Add(alert, button, answer: button), "(" + button + ")");
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                Line(0, null, "<action sheet: " + sheet.Title + ">");
                // The buttons come in this order: the sheet's own buttons, then Destruction, then
                // Cancel. Any that are null are left out.
                foreach (var button in (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null))
                    Line(2, Add(sheet, button, answer: button), "(" + button + ")");
            }
        }

        // A control is covered when a later-drawn element that takes touches (not one it holds,
        // nor a row of the same list) lies over the whole of it, or over the whole screen.
        bool Covered(Touchable t)
        {
            var element = t.Target as VisualElement ?? (t.Target as Cell)?.Parent as VisualElement;
            var bounds = ScreenBounds(element);
            if (bounds == null || !rendered.Contains(element))
                return false;
            foreach (var other in touchables.Skip(touchables.IndexOf(t) + 1))
            {
                var over = other.Target as VisualElement;
                if (over == null || over.InputTransparent || IsWithin(over, element) || ListOf(over) != null && ListOf(over) == ListOf(element))
                    continue;
                var area = ScreenBounds(over);
                var size = Device.Info.ScaledScreenSize;
                // The control also counts as covered when the later element spans the whole
                // screen, such as a full-page layer.
                if (area != null && (area.Value.Contains(bounds.Value) || area.Value.Contains(new Rectangle(Point.Zero, size))))
                    return true;
            }
            return false;
        }

        static bool IsWithin(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e == ancestor)
                    return true;
            return false;
        }

        static ListView ListOf(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is ListView list)
                    return list;
            return null;
        }

        // The element's place on the screen (a list's rows take the list's place); null if not laid out.
        static Rectangle? ScreenBounds(VisualElement element)
        {
            var list = ListOf(element);
            if (list != null)
                element = list;
            // A width below zero counts as not laid out, since Forms sets Width to -1 until the
            // first layout.
            if (element == null || element.Width < 0)
                return null;
            double x = 0, y = 0;
            for (Element e = element; e is VisualElement ve && !(e is Page); e = e.Parent)
            {
                // Offsets add up from the element up to the page, minus the scroll of any
                // ScrollView parent. For example, a button at Y 500 inside a ScrollView scrolled
                // by 200 lands at 300.
                x += ve.X + ve.TranslationX - (e.Parent is ScrollView scroll ? scroll.ScrollX : 0);
                y += ve.Y + ve.TranslationY - (e.Parent is ScrollView scroller ? scroller.ScrollY : 0);
            }
            return new Rectangle(x, y, element.Width, element.Height);
        }

        static IEnumerable<Element> Children(Element element)
        {
            return ((IElementController)element).LogicalChildren.ToList();
        }

        static bool IsInput(Element element)
        {
            return element is Button || element is Xamarin.Forms.ImageButton || element is InputView || element is Switch || element is CheckBox
                || element is DatePicker || element is TimePicker || element is Stepper || element is Slider;
        }

        // The plain texts inside a touchable container, joined.
        static string Summary(Element element)
        {
            var texts = new[] { element }.Concat(element.Descendants())
                .Where(e => (e is Label || e is Image) && Visible((VisualElement)e))
                .Select(Describe).Where(t => t != null);
            return string.Join(" | ", texts);
        }

        // One line for a control, or null for a container.
        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrWhiteSpace(text) ? null : text;
                case Button button:
                    return "(" + (string.IsNullOrWhiteSpace(button.Text) ? ImageName(button) : button.Text.Trim()) + ")";
                case Xamarin.Forms.ImageButton imageButton:
                    return "(" + FileName(imageButton.Source) + ")";
                case Image image:
                    return "(" + FileName(image.Source) + ")";
                case Entry entry:
                    return "Entry \"" + entry.Placeholder + "\": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + (entry.IsFocused ? " (focused)" : "");
                case Editor editor:
                    return "Editor \"" + editor.Placeholder + "\": " + editor.Text + (editor.IsFocused ? " (focused)" : "");
                case SearchBar search:
                    return "SearchBar \"" + search.Placeholder + "\": " + search.Text;
                case Switch toggle:
                    return "<switch: " + (toggle.IsToggled ? "on" : "off") + ">";
                case CheckBox check:
                    return "<checkbox: " + (check.IsChecked ? "on" : "off") + ">";
                case DatePicker date:
                    return "{date: " + date.Date.ToString("yyyy-MM-dd") + "}";
                case TimePicker time:
                    return "{time: " + time.Time.ToString(@"hh\:mm") + "}";
                case Stepper stepper:
                    return "<stepper: " + stepper.Value + ">";
                case Slider slider:
                    return "<slider: " + slider.Value + ">";
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case WebView web:
                    return "(web: " + ((web.Source as UrlWebViewSource)?.Url ?? "page") + ")";
                default:
                    return null;
            }
        }

        // A button drawn as an image (the app's image buttons keep it in a Source property).
        static string ImageName(Button button)
        {
            var source = button.ImageSource ?? button.GetType().GetProperty("Source")?.GetValue(button) as ImageSource;
            return FileName(source);
        }

        static string FileName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return "image";
                default: return source.GetType().Name;
            }
        }
    }
}
