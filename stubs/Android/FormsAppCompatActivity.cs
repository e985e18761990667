// Stand-in for Xamarin.Forms' Android activity: does the platform's part for an app with no native
// renderer (current app, start, page appearing, layout enabled, focus, alerts and action sheets
// held for the device to answer).
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        static readonly object platform = new object();
        static readonly List<object> dialogs = new List<object>();
        static Application application;
        static VisualElement focused;
        bool paused;

        /// <summary>
        /// These values are only stored here. Android's Forms inflates the toolbar and tab layouts
        /// from these resources.
        /// </summary>
        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        // Open alerts (AlertArguments) and action sheets (ActionSheetArguments), the newest last.
        public static IReadOnlyList<object> Dialogs => dialogs;

        public static void Dismiss(object dialog) => dialogs.Remove(dialog);

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            if (FormsAppCompatActivity.application != application)
            {
                if (FormsAppCompatActivity.application != null)
                {
                    FormsAppCompatActivity.application.DescendantAdded -= OnDescendantAdded;
                    FormsAppCompatActivity.application.ModalPushing -= OnModalPushing;
                    FormsAppCompatActivity.application.ModalPushed -= OnModalPushed;
                    FormsAppCompatActivity.application.ModalPopped -= OnModalPopped;
                }
                FormsAppCompatActivity.application = application;
                dialogs.Clear();
                focused = null;
                application.DescendantAdded += OnDescendantAdded;
                application.ModalPushing += OnModalPushing;
                application.ModalPushed += OnModalPushed;
                application.ModalPopped += OnModalPopped;
            }

            MessagingCenter.Unsubscribe<Page, AlertArguments>(platform, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(platform, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(platform, Page.AlertSignalName, (page, args) => dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(platform, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));

            Enable(application.MainPage);
            foreach (var modal in application.MainPage.Navigation.ModalStack)
                Enable(modal);
            application.SendStart();
            TopPage()?.SendAppearing();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            // Resume is sent only after a pause. The first OnResume after LoadApplication sends
            // nothing, because SendStart has already run.
            if (paused)
                application?.SendResume();
            paused = false;
        }

        protected internal override void OnPause()
        {
            application?.SendSleep();
            paused = true;
            base.OnPause();
        }

        static Page TopPage()
        {
            var modals = application.MainPage?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
        }

        static void OnModalPushing(object sender, ModalPushingEventArgs e) => TopPage()?.SendDisappearing();

        static void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            Enable(e.Modal);
            e.Modal.SendAppearing();
        }

        static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            e.Modal.SendDisappearing();
            TopPage()?.SendAppearing();
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        // What a renderer does when it is made for an element: layout and pending alerts may run.
        public static void Enable(Element element)
        {
            if (element == null)
                return;
            foreach (var ve in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>().Where(v => !v.IsPlatformEnabled))
            {
                ((IVisualElementController)ve).FocusChangeRequested += OnFocusChangeRequested;
                ve.IsPlatformEnabled = true;
            }
        }

        // Focus moves to the element asked for (a picker opens its list); one element has it at a time.
        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && focused != element)
            {
                SetFocused(focused, false);
                focused = element;
                SetFocused(element, true);
            }
            else if (!e.Focus && focused == element)
            {
                focused = null;
                SetFocused(element, false);
            }
            // Every request is reported as granted here. On Android, the renderer reports whether
            // its native view actually took focus.
            e.Result = true;
        }

        static void SetFocused(VisualElement element, bool value)
        {
            if (element != null)
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, value);
        }
    }
}
