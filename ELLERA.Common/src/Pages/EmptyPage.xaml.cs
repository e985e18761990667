/*
 * Code-behind for the PIN keypad page: both constructors load the XAML and bind a PinEntryViewModel,
 * which creates a PIN when given an action and checks one otherwise; only the one taking an action
 * hides the navigation bar.
 */
using System;
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinEntryPage : BaseContentPage
    {

        public PinEntryPage(Action<bool> createPinAction)
        {
            InitializeComponent();
            BindingContext = new PinEntryViewModel(createPinAction);

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public PinEntryPage()
        {
            InitializeComponent();            
            BindingContext = new PinEntryViewModel(null);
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
