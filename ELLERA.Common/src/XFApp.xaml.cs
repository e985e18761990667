/*
 * Sets up the Xamarin.Forms application: a NavigationPage root that is also cached in the static
 * mainPage, used by the static navigation helpers. Modal push and pop events tell the affected
 * BaseContentPage instances they were activated or deactivated. Init must run before LoadResource;
 * it records the resource assembly once and the data service provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ELLERA.Common.Services;
using ELLERA.Common.Pages;
using ELLERA.Common.Extensions;

namespace ELLERA.Common
{
    public class XFApp : Application
    {
        // shorten time it takes to map ValueProvider concrete classes
        static internal IDictionary<Type, Type> TypeMap = new Dictionary<Type, Type>();

        /// <summary>
        /// Resolved once when the type is initialized; Single throws unless exactly one runtime
        /// method of DependencyService is named Get.
        /// </summary>
        static internal readonly MethodInfo GetDependency = typeof(DependencyService).GetRuntimeMethods().Single(method => method.Name.Equals("Get"));

        public enum Theme
        {
            Light,
            Dark
        }

        public Theme AppTheme { get; set; }

        public XFApp()
        {
            DesignTimeHelper.TurnOffDesignMode(); // off by default

            // these need to be re-instantiated after design-time "DesignMode" changes to false
            BaseResourceExtension.s_ContentPageWithResources = new BaseContentPage(true);

            MainPage = new NavigationPage(new HomePage());
            // Cached statically so GetTop, GetPrev and the static push, pop and messaging helpers
            // can reach the navigation stack without an instance.
            mainPage = (NavigationPage)MainPage;

            // Deactivates the popped page, then activates whatever is now top of the modal stack.
            ModalPopped += (s, a) => {
                // first notify obsolete to clean up any required stuff
                var prev = a.Modal as BaseContentPage;
                if (prev != null)
                    prev.OnPageDeactivated();

                var now = GetTop();
                if (now != null)
                    now.OnPageActivated();
            };
            // The pushed page is already on top, so the page beneath it is deactivated and the top
            // one activated.
            ModalPushed += (s, a) =>
            {
                // first notify the previous page
                var prev = GetPrev();
                if (prev != null)
                    prev.OnPageDeactivated();

                // now that we've pushed this is the last page
                var now = GetTop();
                if (now != null)
                    now.OnPageActivated();
            };
        }

        /// <summary>
        /// Last modal entry, unwrapped to its current page when it is a NavigationPage. Returns
        /// null for an empty stack or a page that is not a BaseContentPage.
        /// </summary>
        private static BaseContentPage GetTop()
        {
            if (mainPage.Navigation.ModalStack.Count < 1)
                return null;
            var modal = mainPage.Navigation.ModalStack[mainPage.Navigation.ModalStack.Count-1];
            if (modal is NavigationPage)
                return ((NavigationPage)modal).CurrentPage as BaseContentPage;
            return modal as BaseContentPage;
        }

        private static BaseContentPage GetPrev()
        {
            if (mainPage.Navigation.ModalStack.Count < 2)
                return null;
            var modal = mainPage.Navigation.ModalStack[mainPage.Navigation.ModalStack.Count -2];
            if (modal is NavigationPage)
                return ((NavigationPage)modal).CurrentPage as BaseContentPage;
            return modal as BaseContentPage;
        }

        public static async Task PushModalAsync(Page page) {
            await mainPage.Navigation.PushModalAsync(page);
        }
        public static async Task PopModalAsync() {
            await mainPage.Navigation.PopModalAsync();
        }
        /// <summary>
        /// Completes only after the main thread has run a queued callback. A new thread posts a
        /// release to the main thread, and the await resumes once the semaphore, created at count
        /// 0, is released.
        /// </summary>
        public static async Task PostContinuationAsync()
        {
            using (var semaphoreSlim = new SemaphoreSlim(0, 1))
            {
                ThreadStart work = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        semaphoreSlim.Release();
                    });
                };
                var thread = new Thread(work);
                thread.Start();
                await semaphoreSlim.WaitAsync();
            }
        }

        static Assembly _reflectionAssembly;

        public static NavigationPage mainPage;

        internal static IDataServiceProvider dsProvider;

        public static void Init(Assembly assembly, IDataServiceProvider dsProviderImplementation)
        {
            dsProvider = dsProviderImplementation;
            // Stores the assembly only while none is set, so later calls keep the first one;
            // dsProvider is overwritten on every call.
            Interlocked.CompareExchange(ref _reflectionAssembly, assembly, null);
        }

        public static Stream LoadResource(string name)
        {
            // Needs Init first; GetManifestResourceStream returns null when no resource has that
            // name.
            return _reflectionAssembly.GetManifestResourceStream(name);
        }

        public static void OnShowPinEntryIfUserIsLoggedIn()
        {
            // Subscribers must register with sender type NavigationPage and this exact message
            // name to receive it.
            MessagingCenter.Send<NavigationPage>(mainPage, "ShowPinEntryIfUserIsLoggedIn");
        }

    }
}
