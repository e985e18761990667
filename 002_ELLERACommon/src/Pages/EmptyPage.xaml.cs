/*
 * Code-behind for an invisible page: both constructors load the XAML, but only the one taking an
 * action hides the navigation bar.
 */
using System;
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyPage : BaseContentPage
    {

        public EmptyPage(Action<bool> createPinAction)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public EmptyPage()
        {
            InitializeComponent();            
        }

        public override void OnPageActivated()
        {
            base.OnPageActivated();


            // Runs after the base activation on whichever activity is current at that moment, so
            // the keyboard mode is set anew on every activation.
            PlatformUtil.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }
    }
}
